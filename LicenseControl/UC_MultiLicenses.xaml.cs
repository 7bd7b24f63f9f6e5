/*
 * Code-behind for a grid of LicenseInfo rows in which the user activates, inspects, deletes, adds
 * and reloads licences. The list arrives through SetLicenseGrid and is bound again after each
 * reload, which asks licenseGui to load the licences anew. Activation changes go through
 * licenseGui.Activate and are stored with SaveActiveLicenses. Deletions remove files on disk,
 * invalidate and deactivate the affected rows, then reload. The initActive flag makes several
 * handlers return early while the XAML is being initialized.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HardwareValidation;
using MsgBoxDialog;
using MyDebug;
using AlredorBasics;
using SolteLor;
using SolteLor.Helper;


namespace LicenseControl
{
  public partial class UC_MultiLicenses : UserControl
  {
    /// <summary>
    /// True only while the constructor runs InitializeComponent, so handlers raised during XAML
    /// loading return without acting.
    /// </summary>
    private readonly bool  initActive;
    /// <summary>
    /// Rows currently bound to the grid. SetLicenseGrid replaces them, and the handlers search them
    /// for dependencies and for rows sharing a file.
    /// </summary>
    private          List<LicenseInfo> licenseInfoList;
    private          LicenseGui        licenseGui;

    public UC_MultiLicenses(LicenseGui licenseGui)
    {
      this.licenseGui  = licenseGui;
      initActive       = true;

      InitializeComponent();

      // Set after InitializeComponent, this replaces the selected-row brush resource with the
      // brush supplied by licenseGui.
      Resources["DataGridSelectedRowBackgroundBrush"] = licenseGui.SelectedDataGridRowBackgroundBrush;

      initActive = false;
    }


    public void SetLicenseGrid(List<LicenseInfo> licenseInfoList)
    {
      this.licenseInfoList = licenseInfoList;
      SetLicenseGrid();
    }


    private void SetLicenseGrid()
    {
      DataGridHelper.SetItemsSource(Licenses_DataGrid, licenseInfoList, null);
    }


    public void RefreshLicenseGrid()
    {
      // The cell handler is detached while Refresh runs, so selection changes raised by the
      // refresh do not reach it, and is attached again afterwards. Before any source is bound,
      // nothing happens.
      if (Licenses_DataGrid.ItemsSource != null)
      {
        Licenses_DataGrid.SelectedCellsChanged -= DataGridPsets_SelectedCellsChanged;
        System.Windows.Data.CollectionViewSource.GetDefaultView(Licenses_DataGrid.ItemsSource).Refresh();
        Licenses_DataGrid.SelectedCellsChanged += DataGridPsets_SelectedCellsChanged;
      }
    }


    private void DataGridPsets_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
    {
      MyDbg.WriteLine("DataGridPsets_SelectedCellsChanged()");
      DataGrid dataGrid = (DataGrid)sender;
      int      count  = e.AddedCells.Count;
    }


    private void Activate_Click(object sender, RoutedEventArgs e)
    {
      if (initActive)
      {
        return;
      }

      CheckBox    checkBox    = (CheckBox)sender;
      LicenseInfo licenseInfo = checkBox.DataContext as LicenseInfo;
      if ((licenseInfo == null) || (licenseInfo.License == null))
      {
        MyDbg.WriteLine("licenseInfo == null || licenseInfo.License == null");
        return;
      }
      // The licence is deactivated first. It is activated again only if the box is checked, every
      // dependency is met and the licence is valid.
      licenseGui.Activate(licenseInfo, false);
      if (checkBox.IsChecked == true)
      {
        // Dependencies are "name:dependsOn" pairs, and only entries naming this licence apply. For
        // "B:A" on licence B, a valid row with identifier A must exist. Otherwise the box is
        // unchecked, a message names A, and the method returns without saving.
        foreach (string dependancy in licenseInfo.License.Dependencies)
        {
          string[] parts = dependancy.Split(':');
          if (parts.Length == 2)
          {
            string name = parts[0];
            string dependsOn = parts[1];
            if (licenseInfo.IdentifierName == name)
            {
              LicenseInfo licenseInfo2 = licenseInfoList.FirstOrDefault(i => (i.IdentifierName == dependsOn) && i.IsValid);
              if ((licenseInfo2 == null) || !licenseInfo2.IsValid)
              {
                checkBox.IsChecked = false;
                MsgBox.Show(LicenseGui.GetLoc("Control_Dependancy", dependsOn), MessageBoxButton.OK, MessageBoxImage.Exclamation);
                return;
              }
            }
          }
        }
        if (licenseInfo.IsValid)
        {
          licenseGui.Activate(licenseInfo, true);
        }
      }
      // Activation state is saved both on checking and on unchecking.
      Misc.ShowBusyPointer();
      licenseGui.SaveActiveLicenses();
      Misc.ShowNormalPointer();
      MyDbg.WriteLine($"Activate {licenseInfo.Name}: {licenseInfo.IsActive}");
    }


    private void Info_Button_Click(object sender, RoutedEventArgs e)
    {
      if (initActive)
      {
        return;
      }
      LicenseInfo licenseInfo = ((Button)sender).DataContext as LicenseInfo;
      // Placeholder rows for licences not yet installed get an info message instead of the details
      // dialog.
      if (licenseInfo.IsDummy)
      {
        MsgBox.ShowInfo("Die Lizenz für '" + licenseInfo.Name + "' wurde noch nicht installiert.");
        return;
      }
      if (licenseInfo.License == null)
      {
        return;
      }
      MyDbg.WriteLine("Info " + licenseInfo.Name);
      MyDbg.WriteLine("Info " + licenseInfo.License.FileName);
      ShowLicense showLicense = new ShowLicense();
      // The path is trimmed before ShowLicense reads the file.
      showLicense.Show(licenseInfo.License.FilePathName.Trim(), licenseGui.LanguageId);
    }


    private void Delete_Button_Click(object sender, RoutedEventArgs e)
    {
      if (initActive)
      {
        return;
      }
      // "Not installed" rows have no licence file to delete.
      if ((((Button)sender).DataContext as LicenseInfo)?.License == null)
      {
        return;
      }
      if (!licenseGui.AreYouSure())
      {
        return;
      }
      Misc.ShowBusyPointer();
      Button btn = (Button)sender;
      LicenseInfo licenseInfo = btn.DataContext as LicenseInfo;
      MyDbg.WriteLine("Delete " + licenseInfo.Name + " " + licenseInfo.License.FilePathName);
      // One file can back several rows, so all rows with the same file path are collected. For
      // example, a file holding three programs gives num 3 and a confirmation that lists their
      // three names.
      List<LicenseInfo> double3 = licenseInfoList.FindAll(bd => (bd.License != null) && (licenseInfo.License != null) && (bd.License.FilePathName == licenseInfo.License.FilePathName));
      int num = double3.Count;
      if (num > 1)
      {
        MsgBox msgBox = new MsgBox(LicenseGui.GetLoc("Control_MultiLicense1", num), MessageBoxButton.YesNo, MessageBoxImage.Exclamation);
        msgBox.AddListing(double3.Select(d => d.Name));
        msgBox.AddTextBlock(LicenseGui.GetLoc("Control_MultiLicense2", num));
        if (msgBox.Show() != MessageBoxResult.Yes)
        {
          Misc.ShowNormalPointer();
          return;
        }
      }
      // Once the file is gone, every row that used it is invalidated and deactivated before the
      // list is reloaded.
      Basics.DeleteFile(licenseInfo.License.FilePathName);
      foreach (LicenseInfo licenseInfo2 in double3)
      {
        licenseInfo2.Invalidate();
        licenseGui.Activate(licenseInfo2, false);
      }
      ReloadLicenses();
      Misc.ShowNormalPointer();
    }


    private void RemoveUnnecessaryLicenses_Click(object sender, RoutedEventArgs e)
    {
      if (!licenseGui.AreYouSure())
      {
        return;
      }
      Misc.ShowBusyPointer();
      // Only rows flagged IsDouble are removed, and each loses its activation before its file is
      // deleted.
      foreach (LicenseInfo item in licenseInfoList.FindAll(l => l.IsDouble))
      {
        item.Invalidate();
        licenseGui.Activate(item, false);
        File.Delete(item.License.FilePathName);
      }
      ReloadLicenses();
      Misc.ShowNormalPointer();
    }


    private void RemoveAllLicenses_Click(object sender, RoutedEventArgs e)
    {
      if (!licenseGui.AreYouSure())
      {
        return;
      }
      Misc.ShowBusyPointer();
      // Every installed row is removed, including inactive ones; "not installed" rows have no file.
      foreach (LicenseInfo item in licenseInfoList.FindAll(l => !l.IsDummy))
      {
        item.Invalidate();
        licenseGui.Activate(item, false);
        File.Delete(item.License.FilePathName);
      }
      ReloadLicenses();
      Misc.ShowNormalPointer();
    }


    private void AddLicense_Button_Click(object sender, RoutedEventArgs e)
    {
      MyDbg.WriteLine("AddLicense_Button_Click");
      // An empty or cancelled selection ends the method before the busy pointer is shown.
      string licenseFilePathName = FileDialog.GetFileNameFromDialogLoad(LicenseGui.GetLoc("Control_SelectLicenseFile"), FileDialog.StdSuffix.Lic);
      if (string.IsNullOrEmpty(licenseFilePathName))
      {
        return;
      }
      Misc.ShowBusyPointer();
      string licenseFileName = Path.GetFileName(licenseFilePathName);
      // A file outside the licence folder is copied into it, while a file already there is used in
      // place.
      if (Path.GetDirectoryName(licenseFilePathName) != licenseGui.LicenseFolder)
      {
        string destLicenseFilePathName = Path.Combine(licenseGui.LicenseFolder, licenseFileName);
        Basics.CopyFile(licenseFilePathName, destLicenseFilePathName);
      }
      ReloadLicenses();
      // Reloading first lets ActivateNewLicenses find the rows loaded from the new file by its
      // name, and the activation is saved afterwards.
      licenseGui.ActivateNewLicenses(licenseFileName);
      licenseGui.SaveActiveLicenses();
      // IsActive raises no change notification, so the rows are bound again to show the activation.
      SetLicenseGrid();
      Misc.ShowNormalPointer();

    }


    private void Options_Click(object sender, RoutedEventArgs e)
    {
      MyDbg.WriteLine("Options_Click");
      ((Button)sender).ContextMenu.Open(sender);
    }


    private void ReloadLicenses_Click(object sender, RoutedEventArgs e)
    {
      Misc.ShowBusyPointer();
      ReloadLicenses();
      Misc.ShowNormalPointer();
    }


    private void ReloadLicenses()
    {
      licenseGui.LoadLicenses();
      SetLicenseGrid();
    }

    /// <summary>
    /// Losing focus clears the row selection.
    /// </summary>
    private void Licenses_DataGrid_LostFocus(object sender, RoutedEventArgs e)
    {
      (sender as DataGrid).SelectedIndex = -1;
    }


    private void Licenses_DataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }


    private void Licenses_DataGrid_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
    {
      if (initActive)
      {
        return;
      }
      DataGrid dataGrid = sender as DataGrid;
      // Highlighting is reset on licenseGui's full list. Then rows whose licence has exactly the
      // same creation time in ticks as the selected one are highlighted. An empty or not-installed
      // selection leaves no row highlighted.
      LicenseInfo licenseInfo = dataGrid.SelectedItem as LicenseInfo;
      List<LicenseInfo> list = licenseGui.GetLicenseList();
      list.ForEach(i => { i.HighlightBackground = false; });

      if ((licenseInfo == null) || (licenseInfo.License == null))
      {
        return;
      }
      list.Where(i => (i.License != null) && (i.License.CreationDate.Ticks == licenseInfo.License.CreationDate.Ticks)).ForEach(i => { i.HighlightBackground = true; });
    }
  }
}
