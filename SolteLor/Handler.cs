using System.Linq;
using System.Windows.Input;

namespace SolteLor
{
  /// <summary>
  /// PreviewTextInput filters: each sets e.Handled when the typed text holds a character the field
  /// does not take, so the character never reaches the TextBox. The sender is not used (may be
  /// null).
  /// </summary>
  public static class Handler
  {
    /// <summary>
    /// Digits, '.' and ':' as separators and the letters of "am"/"pm" (see TimeTextBox).
    /// </summary>
    public static void TimeOnly(object sender, TextCompositionEventArgs e)
    {
      e.Handled = !e.Text.All(c => char.IsAsciiDigit(c) || ".:apmAPM".Contains(c));
    }

    /// <summary>
    /// 7-bit ASCII characters only (for device displays and controllers).
    /// </summary>
    public static void Ascii7Only(object sender, TextCompositionEventArgs e)
    {
      e.Handled = !e.Text.All(c => c <= 0x7F);
    }

    /// <summary>
    /// Digits only.
    /// </summary>
    public static void PositiveNumberOnly(object sender, TextCompositionEventArgs e)
    {
      e.Handled = !e.Text.All(c => char.IsAsciiDigit(c));
    }

    /// <summary>
    /// Digits and a decimal separator ('.' or ',').
    /// </summary>
    public static void PositiveDecimalOnly(object sender, TextCompositionEventArgs e)
    {
      e.Handled = !e.Text.All(c => char.IsAsciiDigit(c) || c == '.' || c == ',');
    }

    /// <summary>
    /// Digits and the minus sign.
    /// </summary>
    public static void SignedNumberOnly(object sender, TextCompositionEventArgs e)
    {
      e.Handled = !e.Text.All(c => char.IsAsciiDigit(c) || c == '-');
    }

    /// <summary>
    /// Digits and '.' (IPv4 address).
    /// </summary>
    public static void IpAddressOnly(object sender, TextCompositionEventArgs e)
    {
      e.Handled = !e.Text.All(c => char.IsAsciiDigit(c) || c == '.');
    }
  }
}
