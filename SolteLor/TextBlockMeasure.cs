using System.Windows.Controls;
using System.Windows.Media;

namespace SolteLor
{
  /// <summary>
  /// Extension forms of Misc.MeasureString/MeasureStringExt for a TextBlock (Misc itself is not
  /// static, so it cannot hold extension methods).
  /// </summary>
  public static class TextBlockMeasure
  {
    /// <summary>
    /// Width of the text (null: the TextBlock's own text) in the TextBlock's font.
    /// </summary>
    public static double MeasureString(this TextBlock tb, string text = null)
    {
      return Misc.MeasureString(tb, text);
    }

    /// <summary>
    /// Formatted text (size, baseline, ...) of the text (null: the TextBlock's own text) in the
    /// TextBlock's font.
    /// </summary>
    public static FormattedText MeasureStringExt(this TextBlock tb, string text = null)
    {
      return Misc.MeasureStringExt(tb, text);
    }
  }
}
