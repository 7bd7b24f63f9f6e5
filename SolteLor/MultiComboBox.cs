/*
 * A ComboBox filled from one string. Setting ContentEntries splits it at ContentSeparator and
 * binds one entry per piece, with Id and Name both set to the piece text. On Loaded, if nothing is
 * selected, DefaultValue is selected by matching an Id.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace SolteLor
{
  public class MultiComboEntry
  {
    public string Id { get; set; }
    public string Name { get; set; }
  }

  public class MultiComboBox : ComboBox
  {
    #region data members :: private

    private string _contentEntries;
    private readonly List<MultiComboEntry> entryList;

    #endregion

    #region data members :: public

    public string ContentEntries
    {
      get
      {
        return _contentEntries;
      }
      set
      {
        _contentEntries = value;
        FillCombo();
      }
    }

    /// <summary>
    /// The split happens in the ContentEntries setter, so a different separator must be set before
    /// ContentEntries.
    /// </summary>
    public string ContentSeparator { get; set; } = ",";

    public string DefaultValue { get; set; }

    #endregion

    public MultiComboBox()
    {
      entryList = new List<MultiComboEntry>();
    }

    protected override void OnInitialized(EventArgs e)
    {
      base.OnInitialized(e);
      Loaded += MultiComboBox_Loaded;
    }

    private void MultiComboBox_Loaded(object sender, RoutedEventArgs e)
    {
      if (SelectedIndex < 0 && DefaultValue != null)
      {
        SelectedValue = DefaultValue;
      }
    }

    private void FillCombo()
    {
      FillList();
      // ItemsSource is cleared before Items.Clear, since Items cannot be changed directly while
      // ItemsSource is set.
      ItemsSource = null;
      Items.Clear();
      ItemsSource = entryList;
      DisplayMemberPath = "Name";
      SelectedValuePath = "Id";
    }

    private void FillList()
    {
      MultiComboEntry mce;
      // Example: "a,b" gives entries a and b; spaces are kept, so "a, b" yields " b".
      string[] entries = ContentEntries.Split(ContentSeparator);
      foreach (string entry in entries)
      {
        mce = new MultiComboEntry();
        mce.Id = entry;
        mce.Name = entry;
        entryList.Add(mce);
      }
    }
  }
}
