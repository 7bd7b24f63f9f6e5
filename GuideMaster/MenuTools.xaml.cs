/*
 * Code-behind for the tools page. It shows the active tool repository's list in a data grid and
 * keeps the selected GmTool and its detail editors in step. It lets the user add, copy, delete,
 * import and export tools. Which repository is used follows the connected device type in the
 * settings: wrench-style connections use the global tool repository, and the two controller types
 * use the controller repository. For controllers, edits only set a tool's change state;
 * UpdateController_Click later sends each changed tool as a CSV line in a Mid0240 over the control
 * connection and then clears or removes it, while UpdateControllerUpdateButton shows whether any
 * change is still pending.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SolteLor;
using TalriZo;
using ControllerCore766;
using MsgBoxDialog;
using GuideMaster.Connections;
using OpenProtocolInterpreter;
using OpenProtocolInterpreter.PLCUserData;

namespace GuideMaster
{
    /// <summary>
    /// Zusammenfassung für MenuTools.xaml
    /// </summary>
    public partial class MenuTools : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Set as the last step of the constructor. The change handlers return early while it is
        /// false, so events raised during InitializeComponent and preset setup don't touch a tool.
        /// </summary>
        private readonly bool initDone;
        #region Properties
        public Brush StwGreen { get; set; }

        public List<WrenchConnectionType> WrenchConnectionTypeList { get; set; }
        private GmTool _selectedTool;
        /// <summary>
        /// Raises PropertyChanged only when a different tool is assigned.
        /// </summary>
        public GmTool SelectedTool
        {
            get => _selectedTool;
            set
            {
                if (value != _selectedTool)
                {
                    _selectedTool = value;
                    NotifyPropertyChanged();
                }
            }
        }

        private bool _controllerUpdateRequired;
        /// <summary>
        /// True while a controller is connected and its tool list holds a tool whose ChangeState is
        /// not Unchanged. Set by UpdateControllerUpdateButton and by the send loop in
        /// UpdateController_Click.
        /// </summary>
        public bool ControllerUpdateRequired
        {
            get => _controllerUpdateRequired;
            set
            {
                if (value != _controllerUpdateRequired)
                {
                    _controllerUpdateRequired = value;
                    NotifyPropertyChanged();
                }
            }
        }

        /// <summary>
        /// False whenever no tool is selected.
        /// </summary>
        public bool IpIsVisible => SelectedTool != null && SelectedTool.IpIsVisible;
        /// <summary>
        /// Connection selection is enabled only while no controller is selected; ConnectChanged
        /// raises the notification for this property.
        /// </summary>
        public bool SelectConnectionEnabled => !Global.IsAnyControllerSelected();

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters call this without
        /// arguments.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        #endregion

        #region Public
        internal void GlobalConnectionTypeChanged(ConnectionType type)
        {
        }

        /// <summary>
        /// The list has no change notification, so it is filled before InitializeComponent creates
        /// the bindings that read it through DataContext. Registering in Global.menuTools lets
        /// other pages reach this instance.
        /// </summary>
        public MenuTools()
        {
            Global.menuTools = this;
            DataContext = this;
            // The Bluetooth entry gets a display name built from the localized connection name
            // plus a localized "connect via" text; the other two entries keep what the
            // WrenchConnectionType constructor gives them.
            WrenchConnectionTypeList = new()
            {
                new WrenchConnectionType(ConnectionType.Global),
                new WrenchConnectionType(ConnectionType.Bluetooth) { ConnectName = Global.GetConnectionName(ConnectionType.Bluetooth) + " " + Global.GetLoc("Tools_ConnectVia") + " BluetoothMaster"},
                new WrenchConnectionType(ConnectionType.TcpIp),
            };

            this.InitializeComponent();

            // In the designer the constructor stops here, so history storage, settings and the
            // global menu registry are not touched and initDone stays false.
            if (System.ComponentModel.DesignerProperties.GetIsInDesignMode(this))
                return;

            // Attaches stored input history to the IP address and port boxes, each under its own
            // folder constant.
            TextBoxHistory.Add(IpAddress_TextBox, Constants.historyFolderToolNetworkIps);
            TextBoxHistory.Add(IpPort_TextBox, Constants.historyFolderToolNetworkPorts);

            UpdatePresetValues();
            // Leaving the tools menu clears the grid selection.
            Global.buttonMenu[MenuNumbers.Tools].LeaveMenu += MenuLeave;
            initDone = true;
        }

        /// <summary>
        /// Checks only the controller repository's list: false without a connected controller or
        /// without that list, otherwise true when any tool's state differs from Unchanged.
        /// </summary>
        internal void UpdateControllerUpdateButton()
        {
            if (!Global.IsAnyControllerConnected())
            {
                ControllerUpdateRequired = false;
                return;
            }
            var tools = Global.controllerToolRepository?.observableGmToolList;
            if (tools == null)
            {
                ControllerUpdateRequired = false;
                return;
            }
            GmTool tool = tools.FirstOrDefault(t => t.ChangeState != GmChangeState.Unchanged);
            ControllerUpdateRequired = tool != null;
        }

        void MenuLeave(object sender, ButtonMenu.MenuChangeInfo<MenuNumbers> mci)
        {
            DataGridTools.SelectedIndex = -1;
        }

        /// <summary>
        /// Refreshes the type combo for the display unit, restores the grid's saved column order,
        /// visibility and sort under the given keys, and resets the title and serial-number suffix
        /// text. It returns true in every case.
        /// </summary>
        public bool UpdatePresetValues()
        {
            UpdateToolModelCombo();
            UpdateToolTypeCombo(Global.settings.GuiUnit);

            DataGridTools_SelectedCellsChanged(null, null);
            SolteLor.Helper.DataGridHelper.AddOrderInfo(DataGridTools, "ToolsColumnOrder");
            SolteLor.Helper.DataGridHelper.AddVisibilityInfo(DataGridTools, "ToolsColumnVisibility");
            SolteLor.Helper.DataGridHelper.AddSortInfo(DataGridTools, "SortInfoTools");
            TitleTools.Text = Global.GetLoc("Tools_Title_Tools");
            SerNumPost.Text = "";
            return true;
        }

        /// <summary>
        /// Does nothing without a selected tool. The combo shows FullName and maps SelectedValue to
        /// Name, which is why callers assign a tool's TypeString to SelectedValue. The unit enum is
        /// converted by its numeric value; exceptions are logged and rethrown.
        /// </summary>
        private void UpdateToolTypeCombo(MeasureUnit.GmUnit unit)
        {
            if (GetSelectedTool() == null)
                return;
            try
            {
                var wt = ControllerCore766.Wrench.GetWrenches((ControllerCore766.Constants.Units)unit);
                ToolTypeCombo.ItemsSource = wt;
                ToolTypeCombo.DisplayMemberPath = "FullName";
                ToolTypeCombo.SelectedValuePath = "Name";
            }
            catch (Exception ex)
            {
                MyDebug.MyDbg.WriteLine($"UpdateTypeCombo() Exception: {ex}");
                throw;
            }
        }

        private void UpdateToolModelCombo()
        {
        }

        /// <summary>
        /// Binds the given list to the grid through the helper, which also receives the selection
        /// handler.
        /// </summary>
        public void SetToolGridSource(ObservableCollection<GmTool> tools)
        {
            SolteLor.Helper.DataGridHelper.SetItemsSource(DataGridTools, tools, DataGridTools_SelectedCellsChanged);
        }

        /// <summary>
        /// Syncs SelectedTool and the IsSelected flags of the old and new tool. It then either
        /// clears the editors (no added cell, or the new tool is Locked) or fills them from the
        /// newly selected tool.
        /// </summary>
        private void DataGridTools_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
        {
            MyDebug.MyDbg.WriteLine("##################### DataGridTools_SelectedCellsChanged() called");
            if (sender is not DataGrid dataGrid)
                return;
            SelectedTool = dataGrid.SelectedItem as GmTool;

            // Only the first removed cell is checked, since all cells of a row share the same
            // item.
            if (e.RemovedCells != null && e.RemovedCells.Count > 0)
            {
                if (e.RemovedCells.ElementAt(0).Item is GmTool tool)
                    tool.IsSelected = false;
            }
            if (SelectedTool != null)
                SelectedTool.IsSelected = true;

            // A locked tool stays selected in the grid, but its type selection is cleared.
            if (e == null || e.AddedCells.Count == 0 || ((GmTool)e.AddedCells.ElementAt(0).Item).Locked)
            {
                EnableElements(false);
                return;
            }

            // When CommandPortRequired fails the selection is undone. Setting SelectedIndex to -1
            // raises this handler again with no added cells, which takes the path above.
            if (!Global.CommandPortRequired())
            {
                DataGridTools.SelectedIndex = -1; // Revert
                return;
            }

            var newItem = e.AddedCells.ElementAt(0).Item;
            GmTool wrench = newItem as GmTool;
            MyDebug.MyDbg.WriteLine(
                $"tool.Unit: {wrench!.Unit}   tool.TypeString: {wrench.TypeString}   tool.SerNum: {wrench.SerNum}");
            // The combo is rebuilt for the tool's own unit before its TypeString is selected, so
            // the value is looked up in that unit's wrench list.
            UpdateToolTypeCombo(wrench.Unit);
            ToolTypeCombo.SelectedValue = wrench.TypeString;
            Global.HandleSerNumStatus(wrench.SerNum.ToString(), ToolSerNum, SerNumPost);
            EnableElements(true);
        }

        /// <summary>
        /// Only the disable case acts, by clearing the type combo's selection; passing true changes
        /// nothing here.
        /// </summary>
        private void EnableElements(bool enable)
        {
            if (!enable)
                ToolTypeCombo.SelectedIndex = -1;
        }

        /// <summary>
        /// Adds a blank tool.
        /// </summary>
        private void NewTool_Click(object sender, RoutedEventArgs e)
        {
            NewTool(false);
        }


        /// <summary>
        /// Adds a copy of the selected tool, or a blank one when nothing is selected.
        /// </summary>
        private void CopyTool_Click(object sender, RoutedEventArgs e)
        {
            NewTool(true);
        }

        /// <summary>
        /// Null when the device type maps to no repository or that repository is null.
        /// </summary>
        private ObservableCollection<GmTool> GetCurrentToolList()
        {
            var repo = GetCurrentToolRepository();
            return repo?.observableGmToolList;
        }

        /// <summary>
        /// Maps the stored device type to a repository: the five wrench connection kinds share
        /// Global.gmToolRepository, the two controller kinds use Global.controllerToolRepository,
        /// and any other value gives null. GetImportExportFileName uses the same grouping.
        /// </summary>
        public GmToolRepository GetCurrentToolRepository()
        {
            GmToolRepository repo = null;
            switch ((ConnectionType)Global.settings.ConnectedDeviceType)
            {
                case ConnectionType.WrenchViaCable:
                case ConnectionType.BaseStation:
                case ConnectionType.RfModule:
                case ConnectionType.Bluetooth:
                case ConnectionType.TcpIp:
                    repo = Global.gmToolRepository;
                    break;
                case ConnectionType.Controller766:
                case ConnectionType.RalreTro:
                    repo = Global.controllerToolRepository;
                    break;
            }
            return repo;
        }



        /// <summary>
        /// Adds a new tool next to the selection. Without a selected controller, a list that
        /// already holds three or more tools needs a passing CheckPro check; for example, the
        /// fourth tool needs CheckPro to pass.
        /// </summary>
        private void NewTool(bool copy)
        {
            ObservableCollection<GmTool> toolList = GetCurrentToolList();
            if (toolList == null)
                return;
            if ((toolList.Count >= 3) && !Global.IsAnyControllerSelected() && !Global.CheckPro("NewTool"))
                return;

            if (!Global.CommandPortRequired())
                return;

            MyDebug.MyDbg.WriteLine($"NewTool(copy = {copy})");
            int index = DataGridTools.SelectedIndex;
            GmTool gmTool = new();

            // Controller tools get the highest Id plus one and are marked New, so the next
            // controller update sends them. For example, Ids 1, 4 and 7 give 8. Max throws on an
            // empty list, which the catch turns into Id 1. Other tools take a free Id from the
            // global repository.
            if (Global.IsAnyControllerSelected())
            {
                try
                {
                    gmTool.Id = toolList.Max(r => r.Id) + 1;
                }
                catch (Exception) // No item
                {
                    gmTool.Id = 0 + 1;
                }
                gmTool.ChangeState = GmChangeState.New;
            }
            else
            {
                gmTool.Id = Global.gmToolRepository.GetFreeId();
            }

            // Blank tools take the unit chosen on the settings page. Their port is the controller
            // default for a tool controller, 0 for an XML controller, and left as constructed
            // otherwise.
            if (index < 0 || !copy)
            {
                gmTool.Locked = false;
                gmTool.SerNum = 0;
                gmTool.Type = Wrench.WrenchType.Unknown;
                gmTool.Unit = MeasureUnit.GetSelectedUnit(Global.menuSettings.UnitCombo);
                gmTool.Name = "";
                if (Global.IsToolControllerSelected())
                    gmTool.Port = ControllerCore766.Constants.defaultPortNumber;
                else if (Global.IsXmlControllerSelected())
                    gmTool.Port = 0;
            }
            else
            {
                // The copy replaces the object built above and takes over its Id and, for a
                // controller, its New state.
                GmTool newTool = gmTool;
                gmTool = ((GmTool)DataGridTools.Items[index]).FlatCopy();
                gmTool.Id = newTool.Id;
                gmTool.ChangeState = newTool.ChangeState;
                // The copied name is passed to GetNumbered together with the names already in the
                // list and the pattern shown.
                gmTool.Name = AlredorBasics.Basics.GetNumbered(gmTool.Name, toolList, t => t.Name, " «%1»");
            }

            // Without a selection the tool is appended. Otherwise it is inserted below the
            // selected row, or above it while either Ctrl key is held; for example, a selection at
            // index 2 inserts at 3, or at 2 with Ctrl.
            if (index < 0)
            {
                toolList.Add(gmTool);
            }
            else
            {
                if (!Keyboard.IsKeyDown(Key.LeftCtrl) && !Keyboard.IsKeyDown(Key.RightCtrl))
                    index++;
                toolList.Insert(index, gmTool);
            }

            // Selecting the new tool raises the selection handler, which fills the editors for it.
            DataGridTools.SelectedItem = gmTool;
            DataGridTools.ScrollIntoView(gmTool);
            Global.menuSequences.UpdateAppendSendButtons();
            UpdateControllerUpdateButton();
        }

        /// <summary>
        /// After confirmation, a controller tool not marked New is only set to Deleted, so the next
        /// controller update sends the removal. Tools still marked New, and all tools when no
        /// controller is selected, are removed from the list at once.
        /// </summary>
        private void DeleteTool_Click(object sender, RoutedEventArgs e)
        {
            var toolList = GetCurrentToolList();
            if (!Global.SureToRemoveSingleEntry())
                return;
            var gmTool = GetSelectedTool(sender);
            if (Global.IsAnyControllerSelected() && gmTool.ChangeState != GmChangeState.New)
                gmTool.ChangeState = GmChangeState.Deleted;
            else
                toolList.Remove(gmTool);

            DataGridTools.SelectedIndex = -1;
            Global.menuSequences.UpdateAppendSendButtons();
            UpdateControllerUpdateButton();
        }

        /// <summary>
        /// The sender argument is not used. The result is the item of the first selected cell, or
        /// null with no selection.
        /// </summary>
        public GmTool GetSelectedTool(object sender = null)
        {
            var cells = DataGridTools.SelectedCells;
            if (cells.Count == 0)
                return null;
            return (GmTool)cells.ElementAt(0).Item;
        }

        /// <summary>
        /// Writes the chosen wrench's Type into the selected tool. It does nothing before init
        /// completes or when the combo's selection is null.
        /// </summary>
        private void ToolType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!initDone)
                return;

            var comboBox = sender as ComboBox;
            GmTool tool = GetSelectedTool(sender);
            if (tool != null && comboBox != null)
            {
                var wrench = (Wrench)comboBox.SelectedItem;
                if (wrench != null)
                    tool.Type = wrench.Type;
            }
        }


        private void ToolName_TextChanged(object sender, TextChangedEventArgs e)
        {
        }


        /// <summary>
        /// Re-evaluates the serial-number status display from the typed text.
        /// </summary>
        private void SerNum_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (!initDone)
                return;

            Global.HandleSerNumStatus(((TextBox)sender).Text, ToolSerNum, SerNumPost);
        }


        private void ToolPort_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void ToolPortA_TextChanged(object sender, TextChangedEventArgs e)
        {
        }

        private void ToolPortB_TextChanged(object sender, TextChangedEventArgs e)
        {
        }
        #endregion

        #region Events
        /// <summary>
        /// Sends the pending tool changes to the controller as Mid0240 messages on the control
        /// connection. The first message carries the field names, followed by one CSV line per
        /// changed tool in the same field order.
        /// </summary>
        private void UpdateController_Click(object sender, RoutedEventArgs e)
        {
            // Field order of every data line built below; the format string in the loop must
            // follow it.
            const string fields = "ToolId;Name;Size;Unit;SerNum;Port;PortA;PortB";
            // Refused with a beep while the multistart flag reports a run.
            if (Global.multiStart.AlreadyRunning)
            {
                MyDebug.MyDbg.WriteLine("Multistart, Update disabled");
                Global.BeepPointer();
                return;
            }

            var tools = GetCurrentToolList();

            // No tool may use the controller's command port. The first such tool is named in a
            // stop message and nothing is sent.
            GmTool t = tools.FirstOrDefault(t => t.Port == ControllerCore766.Constants.commandPortNumber);
            if (t != null)
            {
                // If Controller connected by Toolcontroller, the Controller port cannot be removed from tool!!
                MsgBox.Show(Global.GetLoc("Tools_Req_ControlPort_Text").Replace("%1", t.Id.ToString()).Replace("%2", ControllerCore766.Constants.commandPortNumber.ToString()), Global.GetLoc("Tools_Req_ControlPort_Title"), MessageBoxButton.OK, MessageBoxImage.Stop);
                return;
            }
            Global.ShowBusyPointer();
            MyDebug.MyDbg.WriteLine("UpdateController_Click()");

            // Close all unused tool connections before
            if (Global.settings.ConnectionPortType == Settings.ConnectionPorts.Multi)
            {
                Global.connectionRepository.CloseAllUnusedConnections(tools);
            }

            string data;

            // The station and spindle IDs in the header mark the message as a CSV line for the
            // controller.
            Mid0240 mid = new(fields)
            {
                HeaderData =
                {
                    StationID = ControllerCore766.Constants.mid0240_SpecialStationId,
                    SpindleID = (int)ControllerCore766.Constants.Mid0240_Types.CsvLine
                }
            };
            // Send first
            Connection connection = Global.connectionRepository.GetControlConnection();
            connection.SendMid(mid);
            // A missing reply to the field-name line aborts the whole update; in multi-port mode
            // the connections closed above are reopened first.
            Mid midReply = connection.GetReply();
            if (midReply == null)
            {
                MyDebug.MyDbg.WriteLine("GetReply() failed");
                if (Global.settings.ConnectionPortType == Settings.ConnectionPorts.Multi)
                {
                    Global.connectionRepository.OpenAllToolConnections(tools);
                }
                Global.ShowNormalPointer();
                return;
            }
            else
            {
                MyDebug.MyDbg.WriteLine($"GetReply() got {midReply} ({MidNames.GetName(midReply.HeaderData.Mid)})");
            }

            // The pass restarts after each deleted tool, because the foreach cannot go on after
            // its collection changes. Tools already sent are Unchanged by then and are skipped.
            // Example: with A Deleted and B New, pass one sends and removes A, and pass two sends
            // B.
            bool restart;
            do
            {
                restart = false;
                foreach (var tool in tools)
                {
                    if (tool.ChangeState == GmChangeState.Unchanged)
                    {
                        MyDebug.MyDbg.WriteLine($"Tool {tool.Id} is unchanged, ==> continue");
                        continue;
                    }
                    MyDebug.MyDbg.WriteLine($"Tool {tool.Id} is {tool.ChangeState}");

                    // A deleted tool is sent with an empty serial-number field. In the type name
                    // the prefix Wrench766_ is replaced by 766/.
                    var serNum = tool.ChangeState == GmChangeState.Deleted ? "" : tool.SerNum.ToString();
                    data =
                        $"{tool.Id};{tool.Name};{tool.Type.ToString().Replace("Wrench766_", "766/")};{tool.Unit};{serNum};{tool.Port};{tool.PortA};{tool.PortB}";
                    MyDebug.MyDbg.WriteLine($"data: '{data}'");
                    mid = new Mid0240(data)
                    {
                        HeaderData =
                        {
                            StationID = ControllerCore766.Constants.mid0240_SpecialStationId,
                            SpindleID = (int)ControllerCore766.Constants.Mid0240_Types.CsvLine
                        }
                    };

                    connection.SendMid(mid);
                    midReply = connection.GetReply();
                    // A tool with no reply keeps its state and the loop moves on to the next tool.
                    if (midReply == null)
                    {
                        MyDebug.MyDbg.WriteLine("GetReply() failed");
                        continue;
                    }

                    // A deleted tool leaves the list only after its send got a reply.
                    if (tool.ChangeState == GmChangeState.Deleted)
                    {
                        tools.Remove(tool);
                        restart = true;
                        break;
                    }

                    // Acknowledged tools become Unchanged; the flag cleared here is recomputed
                    // below from the tools still pending.
                    tool.ChangeState = GmChangeState.Unchanged;
                    MyDebug.MyDbg.WriteLine($"GetReply() got {midReply} ({MidNames.GetName(midReply.HeaderData.Mid)})");
                    Global.menuTools.ControllerUpdateRequired = false;
                }
            } while (restart);
            // Tools whose send failed keep their state, so the button stays for another attempt.
            UpdateControllerUpdateButton();

            // Open all unused tool connections again
            if (Global.settings.ConnectionPortType == Settings.ConnectionPorts.Multi)
            {
                Global.connectionRepository.OpenAllToolConnections(tools);
            }
            // The devices page's port list is refreshed because tool ports may have changed.
            Global.menuDevices.UpdatePortList();
            DataGridTools.SelectedIndex = -1; // Revert
            Global.ShowNormalPointer();
        }

        private void TextHandler_NumberOnly(object sender, TextCompositionEventArgs e)
        {
            Handler.PositiveNumberOnly(sender, e);
        }

        private void TextHandler_IpAddressOnly(object sender, TextCompositionEventArgs e)
        {
            Handler.IpAddressOnly(sender, e);
        }

        private void TextHandler_Ascii7OnlyController(object sender, TextCompositionEventArgs e)
        {
            Global.Ascii7OnlyController(sender, e);
        }

        private void Content_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var ctr = (System.Windows.Controls.TextBlock)sender;
            SolteLor.ExtensionMethods.Open(ctr.ContextMenu, ctr);
        }

        /// <summary>
        /// Without a connected controller, exporting needs CheckPro. The active repository is saved
        /// to the chosen XML file, and the default file name depends on the device type.
        /// </summary>
        private void ExportTools_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.IsAnyControllerConnected())
                if (!Global.CheckPro("ExportTools_Click"))
                    return;

            string fileName = GetImportExportFileName();
            string name = FileDialog.GetFileNameFromDialogSave($"Save {fileName}", FileDialog.StdSuffix.Xml,
                fileName);
            if (name == null)
            {
                MyDebug.MyDbg.WriteLine("aborted");
                return;
            }
            var repo = GetCurrentToolRepository();
            if (repo == null)
                return;
            Global.ShowBusyPointer();
            repo.Save(name);
            Global.ShowNormalPointer();
        }

        /// <summary>
        /// Loads the file into a fresh repository. The result replaces the active list only if
        /// loading succeeds, the list is not empty and the first tool's Id lies within the active
        /// repository's minId to maxId; each failure shows its own warning.
        /// </summary>
        private void ImportTools_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.IsAnyControllerConnected())
                if (!Global.CheckPro("ImportTools_Click"))
                    return;

            string fileName = GetImportExportFileName();
            string name = FileDialog.GetFileNameFromDialogLoad($"Load {fileName}", FileDialog.StdSuffix.Xml, fileName);
            if (name == null)
            {
                MyDebug.MyDbg.WriteLine("aborted");
                return;
            }

            var repo = GetCurrentToolRepository();
            if (repo == null)
                return;

            Global.ShowBusyPointer();
            GmToolRepository importedRepo = new();
            bool ok = importedRepo.Load(name);
            MyDebug.MyDbg.WriteLine($"Load: {ok}");
            if (!ok)
            {
                Global.ShowNormalPointer();
                MyDebug.MyDbg.WriteLine("load failed");
                MsgBox.Show(Global.GetLoc("Tools_Req_LoadFailed_Text").Replace("%1", name), Global.GetLoc("Tools_Req_LoadFailed_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (importedRepo.observableGmToolList.Count == 0)
            {
                Global.ShowNormalPointer();
                MyDebug.MyDbg.WriteLine("empty list");
                MsgBox.Show(Global.GetLoc("Tools_Req_NoElements_Text").Replace("%1", name), Global.GetLoc("Tools_Req_LoadFailed_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Check if file has min/max Ids from this file belongs (server,pro or lite)
            int importId = importedRepo.observableGmToolList[0].Id;
            // Only the first tool's Id is checked. For example, with a range of 1 to 100, a file
            // whose first Id is 150 is rejected.
            if (importId < repo.minId || importId > repo.maxId)
            {
                Global.ShowNormalPointer();
                MyDebug.MyDbg.WriteLine("Id mismatch");
                MsgBox.Show(Global.GetLoc("Tools_Req_Mismatch_Text").Replace("%1", name), Global.GetLoc("Tightening_Req_LoadFailed_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Set for Controller Update
            AlredorBasics.ExtensionMethods.ForEach(importedRepo.observableGmToolList, t => t.ChangeState = GmChangeState.New);
            // Every imported tool was marked New just above, so a following controller update
            // sends all of them. The imported collection itself becomes the repository's list
            // before SetAllTools receives the repository.
            repo.observableGmToolList = importedRepo.observableGmToolList;
            Global.SetAllTools(repo);
            UpdateControllerUpdateButton();
            Global.ShowNormalPointer();
        }

        /// <summary>
        /// Default file name for the import and export dialogs, grouped like
        /// GetCurrentToolRepository; other device types give an empty name.
        /// </summary>
        private string GetImportExportFileName()
        {
            string fileName = "";
            switch ((ConnectionType)Global.settings.ConnectedDeviceType)
            {
                case ConnectionType.WrenchViaCable:
                case ConnectionType.BaseStation:
                case ConnectionType.RfModule:
                case ConnectionType.Bluetooth:
                case ConnectionType.TcpIp:
                    fileName = "Tools-List";
                    break;
                case ConnectionType.Controller766:
                case ConnectionType.RalreTro:
                    fileName = "Tools-List-Controller";
                    break;
            }
            return fileName;
        }

        /// <summary>
        /// Attaches the helper's full column context menu and opens it at the grid.
        /// </summary>
        private void ColumnControl_Click(object sender, RoutedEventArgs e)
        {
            SolteLor.Helper.DataGridHelper.AddMyContextMenu(DataGridTools, SolteLor.Helper.DataGridHelper.DataGridContextMenuOptions.All);
            SolteLor.ExtensionMethods.Open(DataGridTools.ContextMenu, DataGridTools);
        }

        /// <summary>
        /// Attaches the same menu before the grid's own right-click handling.
        /// </summary>
        private void DataGridTools_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            SolteLor.Helper.DataGridHelper.AddMyContextMenu(DataGridTools, SolteLor.Helper.DataGridHelper.DataGridContextMenuOptions.All);
        }

        /// <summary>
        /// Refreshes the serial-number status when the box's enabled state changes.
        /// </summary>
        private void ToolSerNum_IsEnabledChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!initDone)
                return;
            Global.HandleSerNumStatus(ToolSerNum.Text, ToolSerNum, SerNumPost);
        }
        #endregion

        /// <summary>
        /// Called with the new connection state: adding tools is allowed while connected or when
        /// the connection type is not a controller. Editors are cleared, and both the update button
        /// and the connection selection are recomputed.
        /// </summary>
        public void ConnectChanged(bool connected, ConnectionType connectionType)
        {
            AddNewTool_Button.IsEnabled = connected || !Global.IsAnyController(connectionType);
            EnableElements(false);
            UpdateControllerUpdateButton();
            NotifyPropertyChanged(nameof(SelectConnectionEnabled));
        }

        /// <summary>
        /// Enter in the serial-number box reads the tool's data, like the button.
        /// </summary>
        private void ToolSerNum_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                GetToolData();
            }
        }

        private void GetWrenchData_Click(object sender, RoutedEventArgs e)
        {
            GetToolData();
        }

        /// <summary>
        /// Reads the tool's type and model with the SNR command and its unit with UNT, both
        /// addressed by the tool's serial number. UNT runs only if SNR succeeded, and the tool is
        /// changed only when both succeeded, so cmdUNT is set at the unit assignment. The manager's
        /// connection entry is used if there is one, otherwise the global serial core, and it is
        /// disconnected before the results are applied.
        /// </summary>
        private void GetToolData()
        {
            GmTool tool = GetSelectedTool();
            if (tool == null)
                return;
            ConnectEntry connection = Global.connectManager.Connect(tool);
            SerialCore serCore = connection?.SerCore ?? Global.serialCore;

            Misc.ShowBusyPointer();
            Command_SNR cmdSNR = new(serCore);
            bool ok = cmdSNR.ExecuteCommand(tool.SerNum);
            Global.menuMain.UpdateSuccessIndicator(ok, "GetToolData");
            Command_UNT cmdUNT = null;
            if (ok)
            {
                cmdUNT = new Command_UNT(serCore);
                ok = cmdUNT.ExecuteCommand(tool.SerNum);
                Global.menuMain.UpdateSuccessIndicator(ok, "GetToolData");
            }
            Global.connectManager.Disconnect(connection);
            Misc.ShowNormalPointer();
            if (!ok)
                return;
            tool.Unit = (MeasureUnit.GmUnit)cmdUNT!.Unit;
            tool.Type = cmdSNR.Type;
            tool.Model = cmdSNR.Model;
            // The combo is rebuilt for the unit just read before the new type is selected in it.
            UpdateToolTypeCombo(tool.Unit);
            ToolTypeCombo.SelectedValue = tool.TypeString;
        }

        /// <summary>
        /// Hover highlight; MouseLeave restores light gray.
        /// </summary>
        private void StackPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            (sender as StackPanel)!.Background = Brushes.Yellow;
        }

        private void StackPanel_MouseLeave(object sender, MouseEventArgs e)
        {
            (sender as StackPanel)!.Background = Brushes.LightGray;
        }

        private void WrenchConnectionType_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Opens the command dialog on the tool's connection or the global serial core. The
        /// serial-number prefix flag is true for tools on the Global connection type or with
        /// PrefixSerNum set.
        /// </summary>
        private void SendCmdToTool_Click(object sender, RoutedEventArgs e)
        {
            GmTool tool = GetSelectedTool();
            if (tool == null)
                return;
            Misc.ShowBusyPointer();

            ConnectEntry connection = Global.connectManager.Connect(tool);
            Global.SendCommandDialog(connection?.SerCore ?? Global.serialCore, Constants.wrenchCommands, tool.ConnectType == ConnectionType.Global || tool.PrefixSerNum,
                tool.SerNum.ToString());
            Global.connectManager.Disconnect(connection);
            Misc.ShowNormalPointer();
        }
    }
}
