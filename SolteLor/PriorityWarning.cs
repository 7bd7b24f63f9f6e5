/*
 * Keeps a list of warnings keyed by identifier and shows their state on a button whose background
 * is a blinking brush. Each add or remove rebuilds WarnText from all entry texts, one per line,
 * and sets WarnTextBrush and the blink colours. The state is Alert if any entry is Alert, Warn
 * otherwise, and Off with the blink stopped once the list is empty.
 */
using SolteLor.Anims;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;

namespace SolteLor
{
  public class PriorityWarning
  {
    internal class WarningDetails
    {
      internal WarnType Type { get; set; }
      internal string Identifier { get; set; }
      internal string Text { get; set; }

      internal WarningDetails(WarnType warnType, string identifier, string warnText)
      {
        Type = warnType;
        Identifier = identifier;
        Text = warnText;
      }
    }

    /// <summary>
    /// Error, Warning and MarkedTask share the values of Alert and Warn, so the switch in Warning
    /// handles them through those cases.
    /// </summary>
    public enum WarnType
    {
      Off,
      Warn,
      Alert,
      Error = Alert,
      Warning = Warn,
      MarkedTask = Warn
    }

    #region fields

    private List<WarningDetails> warningList;
    private Blink animBlink;

    #endregion fields

    #region properties

    public string WarnText { get; private set; }

    public SolidColorBrush WarnTextBrush { get; private set; }

    #endregion properties

    #region methods

    public PriorityWarning(Button button)
    {
      warningList = new List<WarningDetails>();
      // The button's background is set only here; every later change of state goes through
      // animBlink.Start and Stop.
      animBlink = new Blink(Brushes.YellowGreen, Brushes.LightBlue, 1000);
      button.Background = animBlink.AnimBrush;
    }

    public void AddWarning(WarnType warnType, string identifier, string warnText)
    {
      // Removing first keeps identifiers unique, so the lookup in RemWarning always finds the only
      // match.
      RemWarning(identifier);
      WarningDetails wd = new WarningDetails(warnType, identifier, warnText);
      warningList.Add(wd);
      UpdateWarning();
    }

    public void RemWarning(string identifier)
    {
      WarningDetails wd = warningList.FirstOrDefault(wd => wd.Identifier == identifier);
      if (wd == null)
      {
        return;
      }
      warningList.Remove(wd);
      UpdateWarning();
    }

    private void UpdateWarning()
    {
      if (warningList.Count == 0)
      {
        Warning(WarnType.Off);
      }
      else
      {
        // A single Alert among any number of Warn entries makes the whole state Alert, with a 400
        // ms red and yellow blink instead of the 1000 ms one.
        WarnType warnType = warningList.FirstOrDefault(wd => wd.Type == WarnType.Alert) != null ? WarnType.Alert : WarnType.Warn;
        AlredorBasics.TextEnumeration te = new AlredorBasics.TextEnumeration(AlredorBasics.TextEnumeration.Format.Lines);
        foreach (WarningDetails wd in warningList)
        {
          te.Add(wd.Text);
        }
        Warning(warnType, te.GetEnumeration());
      }
    }

    // warnText = null in case of Off
    private void Warning(WarnType warnType, string warnText = null)
    {
      WarnText = warnText;
      switch (warnType)
      {
        case WarnType.Off:
          WarnTextBrush = Brushes.Black;
          animBlink.Stop();
          break;

        case WarnType.Warn:
          WarnTextBrush = Brushes.Tomato;
          animBlink.Start(Brushes.Yellow, Brushes.Gainsboro, 1000);
          break;

        case WarnType.Alert:
          WarnTextBrush = Brushes.Red;
          animBlink.Start(Brushes.OrangeRed, Brushes.Yellow, 400);
          break;
      }
    }

    #endregion methods
  }
}
