/*
 * A button that shows LongText when that text fits its width and ShortText otherwise; it chooses
 * on initialization and again on every size change, measuring LongText with the button's own font.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace SolteLor
{
  public class MultiButton : Button
  {
    #region public members

    public string ShortText { get; set; }

    public string LongText { get; set; }

    #endregion

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      AdaptButtonText();
      SizeChanged += MultiButton_SizeChanged;
    }

    private void MultiButton_SizeChanged(object sender, SizeChangedEventArgs e)
    {
      AdaptButtonText();
    }

    private void AdaptButtonText()
    {
      // The margins are taken off ActualWidth; a null LongText measures 0, so LongText is then
      // always chosen.
      double buttonWidth = ActualWidth - Margin.Left - Margin.Right;
      double longTextWidth = Misc.MeasureString(this, LongText);
      if (buttonWidth < longTextWidth)
      {
        Content = ShortText;
      }
      else
      {
        Content = LongText;
      }
    }
  }
}
