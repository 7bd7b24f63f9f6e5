using System;
using System.Windows.Controls;

namespace SolteLor
{
  /// <summary>
  /// Passed with Synonym.SynonymChanged; the new words are read from Synonym.PassValue and
  /// Synonym.FailValue.
  /// </summary>
  public class SynonymChangedEventArgs : EventArgs
  {
  }

  /// <summary>
  /// The words shown for "pass" and "fail" (e.g. "OK"/"NOK"): the user's synonym where one is set,
  /// else the (localized) default.
  /// </summary>
  public static class Synonym
  {
    #region fields

    private static string passSynonym;
    private static string failSynonym;
    private static TextBox passTextBox;
    private static TextBox failTextBox;

    #endregion fields

    #region properties

    public static string PassDefault { get; set; }
    public static string FailDefault { get; set; }

    public static string PassValue { get { return string.IsNullOrWhiteSpace(passSynonym) ? PassDefault : passSynonym; } }
    public static string FailValue { get { return string.IsNullOrWhiteSpace(failSynonym) ? FailDefault : failSynonym; } }

    #endregion properties

    #region events

    /// <summary>
    /// Raised when the user edits a synonym (and by SettingsLoaded).
    /// </summary>
    public static event EventHandler<SynonymChangedEventArgs> SynonymChanged;

    #endregion events

    #region methods

    /// <summary>
    /// Takes the synonyms stored in the settings; empty or null means the default.
    /// </summary>
    public static void SettingsLoaded(string pass, string fail)
    {
      passSynonym = pass;
      failSynonym = fail;
      if (passTextBox != null)
      {
        passTextBox.Text = PassValue;
      }
      if (failTextBox != null)
      {
        failTextBox.Text = FailValue;
      }
      SynonymChanged?.Invoke(null, new SynonymChangedEventArgs());
    }

    /// <summary>
    /// Connects the editor in the settings: the captions name the default words, the text boxes
    /// hold the synonyms and report every change.
    /// </summary>
    public static void InitGuiElements(string caption, TextBlock passPre, TextBlock failPre, TextBox pass, TextBox fail)
    {
      passPre.Text = caption + " '" + PassDefault + "':";
      failPre.Text = caption + " '" + FailDefault + "':";

      passTextBox = pass;
      failTextBox = fail;
      pass.Text = PassValue;
      fail.Text = FailValue;
      pass.TextChanged += PassTextBox_TextChanged;
      fail.TextChanged += FailTextBox_TextChanged;
    }

    /// <summary>
    /// Calls a handler once with the current words, e.g. right after subscribing.
    /// </summary>
    public static void CallSynonymChangedHandler(EventHandler<SynonymChangedEventArgs> handler)
    {
      handler?.Invoke(null, new SynonymChangedEventArgs());
    }

    private static void PassTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      passSynonym = ((TextBox)sender).Text.Trim();
      SynonymChanged?.Invoke(sender, new SynonymChangedEventArgs());
    }

    private static void FailTextBox_TextChanged(object sender, TextChangedEventArgs e)
    {
      failSynonym = ((TextBox)sender).Text.Trim();
      SynonymChanged?.Invoke(sender, new SynonymChangedEventArgs());
    }

    #endregion methods
  }
}
