/*
 * Owns the list of execution parameters, loads and saves it as XML in the data folder, and places
 * each parameter's controls into the execution and database views. Load deserializes the list and
 * calls AddObjects on each item. CreateGuiExecution and CreateGuiDatabase then place those
 * controls into the grid, context menu, data-grid columns and filter combo box, picking columns by
 * parameter id. A visibility change on any parameter arrives through ExecutionParam's static event
 * and is applied to every parameter. Text edits are forwarded as TextChanged, and
 * RequiredEntryMissing and ClearFieldsIfSelected check and reset the entered values.
 */
using GuideMaster;
using MsgBoxDialog;

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Xml.Serialization;

using HintTextBox = SolteLor.HintTextBox;

namespace GuideMaster
{
    /// <summary>
    /// The base receives the allowed id range 0 to maxExecutionParameters - 1.
    /// </summary>
    public class ExecutionParamRepository : XmlRepository
    {
        #region Events
        public event EventHandler<EventArgs>? TextChanged;

        #endregion

        #region Fields

        /// <summary>
        /// Load replaces this collection instance, so a reference taken earlier does not see the
        /// loaded items.
        /// </summary>
        public ObservableCollection<ExecutionParam> observableParamList;

        private Settings settings;

        private Grid? grid;

        #endregion

        #region Properties

        /// <summary>
        /// The parameters file path inside the global data folder.
        /// </summary>
        private string FullName => Path.Combine(Global.dataFolderName, Constants.parametersFileName);

        #endregion

        #region Constructors
        /// <summary>
        /// Subscribes to the static event, so a visibility change on any parameter refreshes every
        /// parameter this repository holds.
        /// </summary>
        public ExecutionParamRepository(Settings settings, Grid? grid) : base(0, Constants.maxExecutionParameters - 1)
        {
            observableParamList = new ObservableCollection<ExecutionParam>();
            this.settings = settings;
            this.grid = grid;
            ExecutionParam.IsVisibleChanged += ExecutionParam_IsVisibleChanged;
        }

        private void ExecutionParam_IsVisibleChanged(object? sender, EventArgs e)
        {
            UpdateVisibility();
        }

        #endregion

        #region Public Methods

        public void FocusFirstEmptyTextBox()
        {
            ExecutionParam? param = observableParamList.FirstOrDefault(p => (p.TxtBox != null) && string.IsNullOrEmpty(p.TxtBox.Text));
            if (param != null)
                param.TxtBox?.Focus();
        }

        /// <summary>
        /// The parameter, not the text box, is passed as the event sender.
        /// </summary>
        public void HandleTextChanged(ExecutionParam param) 
        {
            if (TextChanged != null)
            {
                var arg = new EventArgs();
                TextChanged(param, arg);
            }
        }

        public int GetFreeId() => GetLowestFreeId(observableParamList.Select(x => x.Id));

        public void Add(ExecutionParam param)
        {
            observableParamList.Add(param);
        }

        public void Remove(ExecutionParam param)
        {
            observableParamList.Remove(param);
        }

        /// <summary>
        /// Reads the live box text rather than Content. It returns "" when the id is unknown or
        /// AddObjects has not run.
        /// </summary>
        public string GetText(int id)
        {
            ExecutionParam? param = observableParamList.FirstOrDefault(p => p.Id == id);
            if (param != null && param.TxtBox != null)
                return param.TxtBox.Text;
            return "";
        }

        public ExecutionParam? GetExecutionParam(int id)
        {
            return observableParamList.FirstOrDefault(p => p.Id == id);
        }

        // called from MainWindow.cs; sets GuiExecution ControlBox 
        public void CreateGuiExecution()
        {
            // Returns quietly if the execution view or its control box does not exist yet.
            ContextMenu? contextMenuParam = Global.menuExecution?.controlBox?.ParameterContextMenu;
            if (contextMenuParam == null)
                return;

            Grid grid = Global.menuExecution!.controlBox!.ExecutionParamGrid;

            // Clearing first lets repeated calls rebuild the menu without duplicating entries.
            contextMenuParam.Items.Clear();

            MenuItem mi = new MenuItem();
            mi.Header = Global.GetLoc("Settings_Title_Options");
            mi.FontWeight = FontWeights.Bold;
            mi.IsHitTestVisible = false;
            contextMenuParam.Items.Add(mi);

            mi = new MenuItem();
            mi.Header = Global.GetLoc("Settings_Adv_LargeStatusDisplay");
            mi.Margin = new Thickness(4);
            mi.IsCheckable = true;
            mi.StaysOpenOnClick = true;
            mi.Foreground = Global.ProOptBrush;
            // Checking this item writes to Global.settings.BigStatus, and Mi_Checked unchecks it
            // again when CheckPro fails.
            Binding statusBind = new Binding("BigStatus");
            statusBind.Source = Global.settings;
            mi.SetBinding(MenuItem.IsCheckedProperty, statusBind);
            contextMenuParam.Items.Add(mi);
            mi.Checked += Mi_Checked;

            Separator separator = new Separator();
            separator.Margin = new Thickness(0, 4, 0, 4);
            contextMenuParam.Items.Add(separator);

            mi = new MenuItem();
            mi.Header = Global.GetLoc("Settings_Title_Parameters");
            mi.FontWeight = FontWeights.Bold;
            mi.IsHitTestVisible = false;
            contextMenuParam.Items.Add(mi);


            // Cleared so the labels and panels from an earlier call are not added twice.
            grid.Children.Clear();
            foreach (ExecutionParam p in observableParamList)
            {
                // Adding an item with IsChecked set in code does not raise Click, so
                // ContentClicked is not triggered here.
                contextMenuParam.Items.Add(p.ContextMenuItem);
                p.ContextMenuItem!.IsChecked = p.IsVisible;

                System.Windows.Visibility visibility = (p.IsVisible ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
                grid.Children.Add(p.TxtBlock!);
                // The grid row equals the parameter id, so each parameter keeps a fixed row
                // whatever its position in the list.
                Grid.SetRow(p.TxtBlock, p.Id);
                Grid.SetColumn(p.TxtBlock, 0);
                p.TxtBlock!.Visibility = visibility;

                StackPanel sp = new StackPanel();
                Grid.SetRow(sp, p.Id);
                Grid.SetColumn(sp, 1);

                // A WPF element can have only one parent, so the box is detached from the
                // StackPanel an earlier call created before it goes into the new one.
                if (p.TxtBox!.Parent != null && p.TxtBox.Parent.GetType() == typeof(StackPanel))
                    (p.TxtBox.Parent as StackPanel)!.Children.Remove(p.TxtBox);
                sp.Children.Add(p.TxtBox);
                grid.Children.Add(sp);
                p.TxtBox.Visibility = visibility;
                p.TxtBox.ContextMenu = null;

                // Registers the box for barcode input under the key "VAL" plus the id, for example
                // "VAL2".
                Global.barcode.AddElement(p.TxtBox, String.Format("VAL{0}", p.Id), Global.GetLoc("Transfer_Online_Barcode_VAL", p.Name));
                p.TxtBox.GotFocus += TxtBox_GotFocus;
                if (p.TxtBox.IsFocused)
                    p.TxtBox.Focus();

                MyDebug.MyDbg.WriteLine(String.Format(" IsFocused: {0}", p.TxtBox.IsFocused));
            }

            // set headers of online result datagrids
            DataGridTextColumn[] paramColumn = {
                Global.menuExecution.Column_Param0, Global.menuExecution.Column_Param1, Global.menuExecution.Column_Param2,
                Global.menuExecution.Column_Param3, Global.menuExecution.Column_Param4, Global.menuExecution.Column_Param5 };

            foreach (ExecutionParam p in observableParamList)
            {
                // Ids stay within 0..5, matching the six columns; a larger id would throw
                // IndexOutOfRangeException here.
                DataGridTextColumn col = paramColumn[p.Id];
                p.TxtColumnOffline = col;
                col.Header = (p.Name);
                col.Visibility = p.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            }
            SolteLor.Helper.DataGridHelper.AddMyContextMenu(Global.menuExecution.OfflineResults_DataGrid, SolteLor.Helper.DataGridHelper.DataGridContextMenuOptions.ContextMenuAll);
        }

        // called from MainWindow.cs; sets MenuDatabase (results) 
        public void CreateGuiDatabase()
        {
            // Returns if the database view does not exist; otherwise it fills the combo box and
            // column headers the same way as the execution view.
            if (Global.menuDatabase == null)
                return;

            Global.menuDatabase.ParameterComboBox.Items.Clear();
            DataGridTextColumn[] paramColumn = {
                Global.menuDatabase.Column_Param0, Global.menuDatabase.Column_Param1, Global.menuDatabase.Column_Param2,
                Global.menuDatabase.Column_Param3, Global.menuDatabase.Column_Param4, Global.menuDatabase.Column_Param5 };


            foreach (ExecutionParam p in observableParamList)
            {
                DataGridTextColumn col = paramColumn[p.Id];
                p.TxtColumnDatabase = col;
                col.Header = (p.Name);
                col.Visibility = p.IsVisible ? Visibility.Visible : Visibility.Collapsed;
                Global.menuDatabase.ParameterComboBox.Items.Add(p.DatabaseComboBoxItem);
            }
            SolteLor.Helper.DataGridHelper.AddMyContextMenu(Global.menuDatabase.DataGridResults, SolteLor.Helper.DataGridHelper.DataGridContextMenuOptions.ContextMenuAll);
        }

        // dummy handle to make disabled but still look sensitive
        private void Mi_Checked(object sender, RoutedEventArgs e)
        {
            // Lets the option appear active but unchecks it again whenever CheckPro fails, so only
            // Pro users can turn it on.
            MenuItem? self = sender as MenuItem;

            if ((bool)self!.IsChecked)
            {
                if (!Global.CheckPro())
                    self.IsChecked = false;
            }
        }

        /// <summary>
        /// Acts only when Tab is held, so focus from a mouse click keeps its caret. Depending on
        /// TabSelectsTexts, it selects all of the text or none.
        /// </summary>
        private void TxtBox_GotFocus(object sender, RoutedEventArgs e)
        {
            if (!Keyboard.IsKeyDown(Key.Tab))
                return;
            
            TextBox? box = sender as TextBox;
            if (box == null)
                return;

            if (settings.TabSelectsTexts)
            {
                box.SelectionStart = 0;
                box.SelectionLength = box.Text.Length;
            }
            else
            {              
                box.SelectionLength = 0;
            }
        }

        /// <summary>
        /// Only visible, required boxes are checked, and whitespace-only text counts as empty. The
        /// check stops at the first such box after a single warning, so the caller learns only that
        /// one is missing.
        /// </summary>
        public bool RequiredEntryMissing()
        {
            foreach (ExecutionParam p in observableParamList)
            {
                if (p.IsVisible && p.IsRequired && p.TxtBox != null && (p.TxtBox.Text.Trim() == ""))
                {
                    MsgBox.Show(Global.GetLoc("Settings_CustomFields_Req_Required"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Clearing a box raises TextChangedHandler, which empties that parameter's Content and
        /// raises TextChanged. When barcode input is active, focus then moves to the first cleared
        /// box.
        /// </summary>
        public void ClearFieldsIfSelected()
        {
            foreach (ExecutionParam p in observableParamList)
            {
                if (p.ClearAfterMeasure && p.TxtBox != null)
                    p.TxtBox.Text = "";
            }
            if (Global.barcode.BarcodeIsActive)
            {
                ExecutionParam? p = observableParamList.FirstOrDefault(p => p.ClearAfterMeasure && p.TxtBox != null);
                if (p != null)
                    p.TxtBox?.Focus();
            }
        }

        /// <summary>
        /// Returns early on an empty list; otherwise every parameter is updated, not just the one
        /// that changed.
        /// </summary>
        public void UpdateVisibility()
        {
            if (observableParamList == null || observableParamList.Count == 0)
                return;
            foreach (ExecutionParam p in observableParamList)
                SetVisibility(p);
        }

        /// <summary>
        /// Requires AddObjects to have run, because TxtBlock and TxtBox are used without checks.
        /// The columns are optional, since only the CreateGui methods assign them.
        /// </summary>
        private void SetVisibility(ExecutionParam param)
        {
            System.Windows.Visibility visibility = param.IsVisible ? Visibility.Visible : Visibility.Collapsed;
            param.TxtBlock!.Visibility = visibility;
            param.TxtBox!.Visibility = visibility;
            if (param.TxtColumnDatabase != null) 
                param.TxtColumnDatabase.Visibility = visibility;
            if (param.TxtColumnOffline != null)
                param.TxtColumnOffline.Visibility = visibility;
            param.SetContextMenuItemIsCheckedSave(param.IsVisible);
        }

        public void UpdateSettingsCheckBoxes()
        {
        }
        #endregion

        #region File Methods

        /// <summary>
        /// Saves the executionParameters to parameters.xml
        /// </summary>
        /// <returns></returns>
        public bool Save()
        {
            // Writes the whole collection to parameters.xml through the base class.
            return base.MySave(observableParamList, FullName);
        }

        /// <summary>
        /// Loads the executionParameters from parameters.xml, creates GUI objects
        /// </summary>
        /// <returns></returns>
        public bool Load()
        {
            // Any failure, such as a missing file, invalid XML or an exception in AddObjects,
            // leaves an empty list. The method returns true either way, so callers cannot tell a
            // failed load from an empty file.
            var parametersSerializer = new XmlSerializer(typeof(ObservableCollection<ExecutionParam>));
            try
            {
                using TextReader parametersReader = new StreamReader(FullName);
                observableParamList = (ObservableCollection<ExecutionParam>)parametersSerializer.Deserialize(parametersReader)!;
                parametersReader.Close();
                MyDebug.MyDbg.WriteLine(String.Format("loaded {0} ExecutionParams", observableParamList.Count));

                foreach (ExecutionParam p in observableParamList)
                    p.AddObjects();
            }
            catch (Exception)
            {
                MyDebug.MyDbg.WriteLine("Load ExecutionParams: unable to create stream reader '" + FullName + "'");
                observableParamList = new ObservableCollection<ExecutionParam>();
            }
            MyDebug.MyDbg.WriteLine("Load done");
            return true;
        }

        #endregion 
    }
}
