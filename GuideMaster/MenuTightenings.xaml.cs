using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SolteLor;
using ControllerCore766.OpenProtocol;
using MsgBoxDialog;
using OpenProtocolInterpreter;

namespace GuideMaster
{
    /// <summary>
    /// Zusammenfassung für MenuTightenings.xaml:
    /// Verschraubungen (Schlüssel, Ids ab 1001) bzw. Psets (Controller, Ids 1-999) bearbeiten.
    /// </summary>
    public partial class MenuTightenings : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Readonly, so it becomes true only at the end of the constructor and never goes back to
        /// false.
        /// </summary>
        private readonly bool initDone;
        /// <summary>
        /// Solange true, schreiben die Auswahl-Handler der Combos und das Batch-Feld nichts zurück.
        /// </summary>
        private bool fillActive;

        #region Properties
        private GmTightening _selectedTightening;
        /// <summary>
        /// Follows the grid selection and is null while no row is selected, which is why every edit
        /// handler checks it for null.
        /// </summary>
        public GmTightening SelectedTightening
        {
            get => _selectedTightening;
            set
            {
                // Setting the same tightening again raises no notification.
                if (value != _selectedTightening)
                {
                    _selectedTightening = value;
                    NotifyPropertyChanged();
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion

        #region Public
        public MenuTightenings()
        {
            // Other code reaches this screen through Global.menuTightenings (SetAllTightenings,
            // UpdateGuiFromConnectionType, GmTightening.ChangeStateSet).
            Global.menuTightenings = this;
            // Bindings of this control resolve against this instance, so changes to
            // SelectedTightening reach them through PropertyChanged.
            DataContext = this;

            this.InitializeComponent();

            // The designer must not reach settings or Global menus.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;

            fillActive = true;
            MeasureType.FillCombo(Type_ComboBox);
            MeasureMode.FillCombo(Mode_ComboBox);
            MeasureUnit.FillTorqueCombo(Unit_ComboBox);
            fillActive = false;

            SolteLor.Helper.DataGridHelper.AddOrderInfo(DataGridTightenings, "TighteningsColumnOrder");
            SolteLor.Helper.DataGridHelper.AddVisibilityInfo(DataGridTightenings, "TighteningsColumnVisibility");
            SolteLor.Helper.DataGridHelper.AddSortInfo(DataGridTightenings, "SortInfoTightenings");

            // The fix and multiplier fields take their visibility from the settings before the
            // control is first shown.
            UpdateVisibilityTigheningTextBoxes();
            // No row is selected yet, so the edit panel, Copy and Delete start disabled.
            EnableElements(false);
            // Leaving the menu clears the grid selection.
            Global.buttonMenu[MenuNumbers.Tightenings].LeaveMenu += MenuLeave;
            // This is set last. Handlers raised while the XAML loads see false and return early.
            initDone = true;
        }

        public void SetTighteningGridSource(ObservableCollection<GmTightening> tightenings)
        {
            // The Update button is re-evaluated because the change states of the new list decide
            // whether it is enabled.
            SolteLor.Helper.DataGridHelper.SetItemsSource(DataGridTightenings, tightenings, DataGridTightenings_SelectedCellsChanged);
            UpdateControllerUpdateButton();
        }

        public void SetToolComboSource(ObservableCollection<GmTool> tools)
        {
            // Both combos share one collection, so a tool added to or removed from it shows in
            // both.
            ToolRef_ComboBox.ItemsSource = tools;
            SelectTool_ComboBox.ItemsSource = tools;
        }

        public void RefreshGrid()
        {
            DataGridTightenings.Items.Refresh();
        }

        /// <summary>
        /// List of the current device type: the controller's psets or the local tightenings.
        /// Device types not listed give null.
        /// </summary>
        public ObservableCollection<GmTightening> GetCurrentTighteningList()
        {
            return GetCurrentTighteningRepository()?.observableGmTighteningList;
        }

        /// <summary>
        /// The repository is picked from the stored device type, not from whether a device is
        /// connected. Each caller in this class returns early on null.
        /// </summary>
        public GmTighteningRepository GetCurrentTighteningRepository()
        {
            GmTighteningRepository repo = null;
            switch ((ConnectionType)Global.settings.ConnectedDeviceType)
            {
                case ConnectionType.WrenchViaCable:
                case ConnectionType.BaseStation:
                case ConnectionType.RfModule:
                case ConnectionType.Bluetooth:
                case ConnectionType.TcpIp:
                    repo = Global.gmTighteningRepository;
                    break;
                case ConnectionType.Controller766:
                case ConnectionType.RalreTro:
                    repo = Global.controllerTighteningRepository;
                    break;
            }
            return repo;
        }

        /// <summary>
        /// Writes the batch size box without storing it in the tightening. Null shows the batch
        /// size of the selected tightening, e.g. after the batch-0 option changed.
        /// </summary>
        public void SetBatchSizeTextBoxTextWithoutNotification(string text)
        {
            // The earlier value is restored rather than set to false, so a call made while a fill
            // is active leaves it active.
            bool before = fillActive;
            fillActive = true;
            // Writing Text raises TextChanged, and with fillActive set BatchSize_TextChanged
            // stores nothing. This keeps "∞" from ever being parsed into the tightening.
            BatchSize_TextBox.Text = text ?? GetBatchSizeText(SelectedTightening);
            fillActive = before;
        }

        /// <summary>
        /// Fix and multiplier fields and columns follow the settings.
        /// </summary>
        public void UpdateVisibilityTigheningTextBoxes()
        {
            // Only visibility changes. Hidden fields and columns keep their values.
            Visibility fix = Global.settings.EnableFixingDetection ? Visibility.Visible : Visibility.Collapsed;
            Visibility mul = Global.settings.EnableMultiplier ? Visibility.Visible : Visibility.Collapsed;
            Fix_StackPanel.Visibility = fix;
            Column_TorqueFix.Visibility = fix;
            Column_AngleFix.Visibility = fix;
            Multiplier_StackPanel.Visibility = mul;
            Column_TorqueMul.Visibility = mul;
            Column_AngleMul.Visibility = mul;
        }

        public void ConnectChanged(bool connected, ConnectionType connectionType)
        {
            // New stays enabled while connected, or when the connection type is not a controller.
            AddNewTightening_Button.IsEnabled = connected || !Global.IsAnyController(connectionType);
            // The selection is cleared and editing is disabled explicitly, so the panel is off
            // even if no selection event fires.
            DataGridTightenings.SelectedIndex = -1;
            EnableElements(false);
            UpdateControllerUpdateButton();
        }
        #endregion

        #region Grid
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Global.GuiTransferLoaded(sender, e);
        }

        void MenuLeave(object sender, ButtonMenu.MenuChangeInfo<MenuNumbers> mci)
        {
            DataGridTightenings.SelectedIndex = -1;
        }

        private void DataGridTightenings_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            // SelectedTightening must be set first, because the combo selection and the batch text
            // below both read it.
            SelectedTightening = DataGridTightenings.SelectedItem as GmTightening;

            // Selecting the combos raises SelectionChanged. Under fillActive the handlers do not
            // write the shown values back into the same tightening.
            fillActive = true;
            if (SelectedTightening != null)
            {
                MeasureType.Select(Type_ComboBox, SelectedTightening.Type);
                MeasureMode.Select(Mode_ComboBox, SelectedTightening.Mode);
            }
            fillActive = false;
            // With no selection this writes "", and the combos keep showing their last values
            // behind the disabled panel.
            SetBatchSizeTextBoxTextWithoutNotification(null);

            // A locked tightening cannot be edited.
            EnableElements(SelectedTightening != null && !SelectedTightening.Locked);
        }

        private void EnableElements(bool enable)
        {
            TighteningEditPanel.IsEnabled = enable;
            CopyTightening_Button.IsEnabled = enable;
            DeleteTightening_Button.IsEnabled = enable;
        }

        /// <summary>
        /// 0 shows "∞" while batch size 0 counts as endless; a negative size (endless for the
        /// wrench) stays as number, as the tooltip "-1 = ∞" tells.
        /// </summary>
        private static string GetBatchSizeText(GmTightening tightening)
        {
            // Worked values: BatchSize 12 gives "12". BatchSize 0 gives "∞" only when
            // batchSize0IsInfinite is set, else "0". BatchSize -1 gives "-1".
            if (tightening == null)
                return "";
            if (tightening.BatchSize == 0 && Global.batchSize0IsInfinite)
                return "∞";
            return tightening.BatchSize.ToString();
        }

        private void ColumnControl_Click(object sender, RoutedEventArgs e)
        {
            // The menu is built again before it opens, so the button works even if the right-click
            // path has not run.
            SolteLor.Helper.DataGridHelper.AddMyContextMenu(DataGridTightenings, SolteLor.Helper.DataGridHelper.DataGridContextMenuOptions.All);
            SolteLor.ExtensionMethods.Open(DataGridTightenings.ContextMenu, DataGridTightenings);
        }

        private void DataGridTightenings_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Builds the menu on button down, before the grid opens its ContextMenu.
            SolteLor.Helper.DataGridHelper.AddMyContextMenu(DataGridTightenings, SolteLor.Helper.DataGridHelper.DataGridContextMenuOptions.All);
        }
        #endregion

        #region New Copy Delete
        private void NewTightening_Click(object sender, RoutedEventArgs e)
        {
            NewTightening(false);
        }

        private void CopyTightening_Click(object sender, RoutedEventArgs e)
        {
            NewTightening(true);
        }

        private void NewTightening(bool copy)
        {
            GmTighteningRepository repo = GetCurrentTighteningRepository();
            if (repo == null)
                return;
            // CheckPro below is reached only when the list is full and no controller is selected,
            // because && stops at the first false part.
            ObservableCollection<GmTightening> list = repo.observableGmTighteningList;
            // Without a selected controller, more than maxLightTightenings pass only with Pro.
            if ((list.Count >= Constants.maxLightTightenings) && !Global.IsAnyControllerSelected() && !Global.CheckPro("NewTightening"))
                return;

            if (!Global.CommandPortRequired())
                return;

            MyDebug.MyDbg.WriteLine($"NewTightening(copy = {copy})");
            // The index is read before the insert and refers to the grid's selected row.
            int index = DataGridTightenings.SelectedIndex;
            // The free id is taken before the entry is added, so a copy never shares its source's
            // id.
            int id = repo.GetFreeId();
            GmTightening tightening;

            // With no row selected, a copy request also falls back to a blank tightening.
            if (index < 0 || !copy)
            {
                tightening = new GmTightening(id);
                tightening.Name = "";
                // A blank tightening takes its unit from the unit chosen in the settings menu.
                tightening.Unit = MeasureUnit.GetSelectedUnit(Global.menuSettings.UnitCombo);
            }
            else
            {
                tightening = new GmTightening(id, (GmTightening)DataGridTightenings.Items[index]);
                // The copy is unlocked so it can be edited. EnableElements keeps locked entries
                // read-only.
                tightening.Locked = false;
                // The name gets a number in « » so it differs from names already in the list.
                tightening.Name = AlredorBasics.Basics.GetNumbered(tightening.Name, list, t => t.Name, " «%1»");
            }

            if (Global.IsAnyControllerSelected())
            {
                tightening.tighteningType = GmTightening.GmTighteningType.Pset;
                // Not known to the controller yet, so it goes out with the next update.
                tightening.ChangeState = GmChangeState.New;
            }
            else
            {
                tightening.tighteningType = GmTightening.GmTighteningType.Tightening;
            }

            if (index < 0)
            {
                list.Add(tightening);
            }
            else
            {
                // Holding Ctrl inserts before the selected row. Otherwise the new entry goes after
                // it.
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                    index++;
                // Worked example: with row 2 selected the entry goes to position 3, or to position
                // 2 with Ctrl held.
                list.Insert(index, tightening);
            }

            Global.menuMain.ActivateSave();
            // Selecting the new row runs the selection handler, which fills the edit fields and
            // enables them.
            DataGridTightenings.SelectedItem = tightening;
            DataGridTightenings.ScrollIntoView(tightening);
            Global.menuSequences.UpdateAppendSendButtons();
            UpdateControllerUpdateButton();
        }

        private void DeleteTightening_Click(object sender, RoutedEventArgs e)
        {
            var list = GetCurrentTighteningList();
            // Locked tightenings do not get here, since EnableElements leaves Delete disabled for
            // them.
            GmTightening tightening = SelectedTightening;
            if (list == null || tightening == null)
                return;

            // The controller has no message to delete a pset, so only psets not sent yet can go.
            if (Global.IsAnyControllerSelected() && tightening.ChangeState != GmChangeState.New)
            {
                MyDebug.MyDbg.WriteLine($"Pset {tightening.Id} is known to the controller and cannot be deleted");
                Global.BeepPointer();
                return;
            }

            if (!Global.SureToRemoveSingleEntry())
                return;

            list.Remove(tightening);
            Global.menuMain.ActivateSave();
            // Clearing the selection disables the edit panel, because the removed entry is no
            // longer in the list.
            DataGridTightenings.SelectedIndex = -1;
            Global.menuSequences.UpdateAppendSendButtons();
            UpdateControllerUpdateButton();
        }
        #endregion

        #region Edit
        private void Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The same guard is used by all edit handlers. Nothing is written before init ends,
            // during a fill, or without a selection.
            if (!initDone || fillActive || SelectedTightening == null)
                return;
            SelectedTightening.Type = MeasureType.Selected(Type_ComboBox);
        }

        private void Mode_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!initDone || fillActive || SelectedTightening == null)
                return;
            MeasureMode.GmMeasureMode mode = MeasureMode.Selected(Mode_ComboBox);
            // An Invalid mode leaves the stored mode unchanged.
            if (mode != MeasureMode.GmMeasureMode.Invalid)
                SelectedTightening.Mode = mode;
        }

        private void BatchSize_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!initDone || fillActive || SelectedTightening == null)
                return;
            // Incomplete input such as "-" is not stored.
            if (int.TryParse(BatchSize_TextBox.Text, out int batchSize))
                SelectedTightening.BatchSize = batchSize;
        }

        private void ClearTool_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedTightening != null)
                SelectedTightening.ToolRef = 0;
        }

        private void TextHandler_SignedNumberOnly(object sender, TextCompositionEventArgs e)
        {
            Handler.SignedNumberOnly(sender, e);
        }

        private void TextHandler_DecimalOnly(object sender, TextCompositionEventArgs e)
        {
            Handler.PositiveDecimalOnly(sender, e);
        }

        private void TextHandler_Ascii7OnlyController(object sender, TextCompositionEventArgs e)
        {
            Global.Ascii7OnlyController(sender, e);
        }
        #endregion

        #region Controller
        private void UpdateControllerUpdateButton()
        {
            var list = GetCurrentTighteningList();
            // Enabled only with a connected controller and at least one entry that is New or
            // otherwise changed.
            UpdateController_Button.IsEnabled = Global.IsAnyControllerConnected()
                                                && list != null
                                                && list.Any(t => t.ChangeState != GmChangeState.Unchanged);
        }

        /// <summary>
        /// Sends every pset that is not Unchanged as Mid4205. Only a MID 0005 reply counts as
        /// accepted and sets the pset Unchanged; otherwise it keeps its state for the next try.
        /// </summary>
        private void UpdateController_Click(object sender, RoutedEventArgs e)
        {
            if (Global.multiStart.AlreadyRunning)
            {
                MyDebug.MyDbg.WriteLine("Multistart, Update disabled");
                Global.BeepPointer();
                return;
            }

            if (!Global.CustomMidsAllowed())
                return;

            var list = GetCurrentTighteningList();
            if (list == null)
                return;

            Connection connection = Global.connectionRepository.GetControlConnection();
            if (connection == null)
            {
                MyDebug.MyDbg.WriteLine("no connection");
                return;
            }

            Global.ShowBusyPointer();
            MyDebug.MyDbg.WriteLine("UpdateController_Click()");
            bool allOk = true;
            // Iterates over a copy, so a change to the collection during the sends does not break
            // the loop.
            foreach (GmTightening t in list.ToList())
            {
                if (t.ChangeState == GmChangeState.Unchanged)
                    continue;

                // The angle casts drop the fraction, e.g. 45.7 becomes 45. Torque values are
                // converted to decimal.
                Mid4205 mid4205 = new Mid4205(
                    t.Id,
                    t.Name ?? "",
                    RotationDirection.Default,
                    t.BatchSize,
                    (decimal)t.TorqueMin,
                    (decimal)t.TorqueMax,
                    (decimal)t.TorqueTarget,
                    (int)t.AngleMin,
                    (int)t.AngleMax,
                    (int)t.AngleTarget,
                    (decimal)t.TorqueSnug,
                    (decimal)t.TorqueFix,
                    (decimal)t.AngleFix,
                    (decimal)t.ExtLen,
                    1);
                // The same fields GetPsetsNew reads back.
                mid4205.ToolReference = t.ToolRef;
                mid4205.TighteningType = (int)t.Type;
                mid4205.MeasuringMode = (int)t.Mode;
                mid4205.Unit = (int)t.Unit;

                if (mid4205.Validate(out IEnumerable<string> errors))
                {
                    MyDebug.MyDbg.WriteLine($"Pset {t.Id} invalid: {string.Join("; ", errors)}");
                    MsgBox.ShowError($"{t.Id} {t.Name}:\n" + string.Join("\n", errors));
                    allOk = false;
                    continue;
                }

                connection.SendMid(mid4205);
                // One reply is awaited per pset, so psets are sent strictly one after another.
                Mid reply = connection.GetReply(1000);
                Global.menuMain.UpdateSuccessIndicator(reply, "UpdateController_Click");
                // In Open Protocol, MID 0005 is the command-accepted reply. Any other reply, or
                // none, keeps the pset's change state.
                if (reply == null || reply.HeaderData.Mid != (int)MidType.MID_0005)
                {
                    MyDebug.MyDbg.WriteLine(ConsoleColor.Red, $"sending Mid4205 (pset {t.Id}) to controller - reply failed");
                    allOk = false;
                    continue;
                }

                // Only a confirmed send clears the change state.
                t.ChangeState = GmChangeState.Unchanged;
            }

            MyDebug.MyDbg.WriteLine($"UpdateController_Click() done, all ok: {allOk}");
            // The button turns off only once every pset has been confirmed.
            UpdateControllerUpdateButton();
            Global.ShowNormalPointer();
        }
        #endregion

        #region Import Export
        private void ExportTightenings_Click(object sender, RoutedEventArgs e)
        {
            // Without a connected controller, import and export depend on CheckPro.
            if (!Global.IsAnyControllerConnected())
                if (!Global.CheckPro("ExportTightenings_Click"))
                    return;

            var repo = GetCurrentTighteningRepository();
            if (repo == null)
                return;

            string fileName = GetImportExportFileName();
            string name = FileDialog.GetFileNameFromDialogSave($"Save {fileName}", FileDialog.StdSuffix.Xml, fileName);
            // Null means the dialog was cancelled.
            if (name == null)
            {
                MyDebug.MyDbg.WriteLine("aborted");
                return;
            }
            Global.ShowBusyPointer();
            // Writes the whole repository of the current device type.
            repo.Save(name);
            Global.ShowNormalPointer();
        }

        private void ImportTightenings_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.IsAnyControllerConnected())
                if (!Global.CheckPro("ImportTightenings_Click"))
                    return;

            var repo = GetCurrentTighteningRepository();
            if (repo == null)
                return;

            string fileName = GetImportExportFileName();
            string name = FileDialog.GetFileNameFromDialogLoad($"Load {fileName}", FileDialog.StdSuffix.Xml, fileName);
            if (name == null)
            {
                MyDebug.MyDbg.WriteLine("aborted");
                return;
            }

            Global.ShowBusyPointer();
            // Loading into a separate repository leaves the current list untouched when the file
            // fails or is rejected.
            GmTighteningRepository importedRepo = new GmTighteningRepository();
            bool ok = importedRepo.Load(name);
            MyDebug.MyDbg.WriteLine($"Load: {ok}");
            // Each early return restores the normal pointer before showing its message.
            if (!ok)
            {
                Global.ShowNormalPointer();
                MsgBox.Show(Global.GetLoc("Tightening_Req_LoadFailed_Text").Replace("%1", name), Global.GetLoc("Tightening_Req_LoadFailed_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (importedRepo.observableGmTighteningList.Count == 0)
            {
                Global.ShowNormalPointer();
                MsgBox.Show(Global.GetLoc("Tightening_Req_NoElements_Text").Replace("%1", name), Global.GetLoc("Tightening_Req_LoadFailed_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Every imported id must lie in the target range (psets 1-999, tightenings from 1001).
            if (importedRepo.observableGmTighteningList.Any(t => t.Id < repo.minId || t.Id > repo.maxId))
            {
                Global.ShowNormalPointer();
                MsgBox.Show(Global.GetLoc("Tightening_Req_Mismatch_Text").Replace("%1", name), Global.GetLoc("Tightening_Req_LoadFailed_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            bool isPset = Global.IsAnyControllerSelected();
            foreach (GmTightening t in importedRepo.observableGmTighteningList)
            {
                // The entry type follows the current selection, not what the file held.
                t.tighteningType = isPset ? GmTightening.GmTighteningType.Pset : GmTightening.GmTighteningType.Tightening;
                // Set for Controller Update
                if (isPset)
                    t.ChangeState = GmChangeState.New;
            }
            // The list is replaced, not merged, so entries missing from the file are gone.
            repo.observableGmTighteningList = importedRepo.observableGmTighteningList;
            Global.SetAllTightenings(repo);
            Global.menuMain.ActivateSave();
            UpdateControllerUpdateButton();
            Global.ShowNormalPointer();
        }

        private string GetImportExportFileName()
        {
            // Pset and tightening exports get different default file names.
            return Global.IsAnyControllerSelected() ? "Psets-List-Controller" : "Tightenings-List";
        }
        #endregion
    }
}
