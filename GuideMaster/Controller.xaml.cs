/*
 * Device-menu page for a tool controller: it connects over Open Protocol, shows the controller's
 * details and sends option, IP, clock, reboot and update requests. The constructor registers the
 * control in Global, wires up the IP manager and the device connect and disconnect events, and
 * sets initDone last so that selection handlers raised during setup do nothing. ConnectController
 * creates Global.connectionRepository and opens the connection. Each later Open Protocol request
 * takes the control connection from that repository, sends one MID and waits for one reply. Reboot
 * without a connection, software update, data download and the auto reboot time go through script
 * and update helpers, addressed by the IP shown in HostIp_TextBox.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using ControllerCore766.OpenProtocol;
using static ControllerCore766.OpenProtocol.Mid4208;
using GuideMaster;
using GuideMaster.Remote;
using MsgBoxDialog;
using MyDebug;
using OpenProtocolInterpreter;
using OpenProtocolInterpreter.ApplicationController;
using OpenProtocolInterpreter.PLCUserData;
using AlredorBasics;
using SolteLor;
using UserControl = System.Windows.Controls.UserControl;

namespace GuideMaster
{
    /// <summary>
    /// Interaction logic for Controller.xaml
    /// </summary>
    public partial class MenuDevices_Controller : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Stays false until the constructor has finished. Handlers that check it ignore the change
        /// events raised while the constructor sets combo indexes and fills controls.
        /// </summary>
        private bool initDone = false;
        private string tabsString;
        public string TabsString
        {
            set
            {
                // Only a real change sets the field and raises PropertyChanged. CallerMemberName
                // supplies the name "TabsString", so bindings to TabsString refresh.
                if (value != TabsString)
                {
                    tabsString = value;
                    NotifyPropertyChanged();
                }
            }
            get
            {
                return tabsString;
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raises PropertyChanged only when at least one handler is subscribed. An empty
        /// propertyName is passed through unchanged if a caller supplies none and no member name
        /// applies.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] String propertyName = "")
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Command words for the text option message used when custom MIDs are not allowed. An entry
        /// that has no name here (OldTighteningsCount) is not sent as a text option.
        /// </summary>
        private readonly Dictionary<SettingsEntry, string> entryNames = new Dictionary<SettingsEntry, string>()
        {
            {SettingsEntry.AutoRetighten,   "AutoRetighten"},
            {SettingsEntry.AddOk,           "AddOk"},
            {SettingsEntry.BatchSize0Endless, "BatchSize0Endless"},
            {SettingsEntry.Retries,         "Retries"},
            {SettingsEntry.Timeout,         "Timeout"},
            {SettingsEntry.WatchDog,        "WatchDog"},
            {SettingsEntry.Unit,            "Unit"},
        };

        public MenuDevices_Controller()
        {
            // Must come before InitializeComponent and UpdateTransferValues, because
            // UpdateTransferValues reaches the settings grid through Global.menuDevicesController
            // rather than through this.
            Global.menuDevicesController = this;
            InitializeComponent();

            DataContext = this;

            HostIp_TextBox.Text = Global.settings.HostIp;
            // The IP manager gets the host IP box, popup, custom name block, UpdateDeviceStatus as
            // a callback and the menu's disconnect method. It drives IP selection and name lookup
            // for these controls.
            Global.ipAddressManagerController = new IpAddressManager(Global.gmToolControllerRepository, HostIp_TextBox, Popup_TextBox, CustomName_TextBlock,
                                                                        UpdateDeviceStatus, Global.menuDevices.DisconnectDevice, true);
            Global.ipAddressManagerController.AddIpContextMenu();
            UpdateTransferValues();

            HostName.Text = Global.settings.HostName;
            // Setting the index raises ConnectionPortsCombo_SelectionChanged, which returns at
            // once because initDone is still false. No warning appears, no setting is written and
            // nothing is disconnected.
            ConnectionPortsCombo.SelectedIndex = (int)Global.settings.ConnectionPortType;

            Global.DeviceConnect += MenuDevices_Controller_DeviceConnect;
            Global.DeviceDisconnect += MenuDevices_Controller_DeviceDisconnect;

            UpdatePortGadget();
            SetInputHandler();

            // Set last. From here on the combo handlers send changes to the controller and the
            // port-type handler disconnects the device.
            initDone = true;
        }

        /// <summary>
        /// Brings the page to its unconnected state: red "not connected" status, settings grid and
        /// info panel disabled, unit combo refilled and info fields emptied.
        /// </summary>
        public void UpdateTransferValues()
        {
            Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.PaleRed, Global.GetLoc("Device_NotConnected"));

            Global.menuDevicesController.ControllerSettings_Grid.IsEnabled = false;
            InfoPanelController.IsEnabled = false;
            MeasureUnit.FillTorqueCombo(UnitCombo);
            ClearInfos();
        }

        /// <summary>
        /// Adds preview-input filters to the text boxes. Each call adds them again, so this runs
        /// once, from the constructor.
        /// </summary>
        public void SetInputHandler()
        {
            HostName.PreviewTextInput += Handler.Ascii7Only;
            HostPortTextBox.PreviewTextInput += Handler.PositiveNumberOnly;
            TimeoutTextBox.PreviewTextInput += Handler.PositiveNumberOnly;
        }

        public void ClearInfos()
        {
            this.ControllerName.Text = "";
            this.ControllerSerNum.Text = "";
            this.ControllerSoftware.Text = "";
            this.ControllerIpAddress.Text = "";
            this.ControllerMacAddress.Text = "";
            this.ControllerSystem.Text = "";
            this.ControllerLicense.Text = "";
            this.ControllerDateTime.Text = "";
            this.ControllerRebootTime_TextBlock.Text = "";
            this.AutoReboot_TextBox.Time = "";
        }

        /// <summary>
        /// Returns false without changing the status when the IP text fails CheckIpAddress. For the
        /// Multi port type, it also returns false when the stored port is unparsable, 0 or equal to
        /// the command port. For other types it always uses the command port. On success it shows
        /// the connected status and switches the menu buttons.
        /// </summary>
        public bool ConnectController()
        {
            MyDbg.WriteLine("ConnectToController()...");
            string hostIp = HostIp_TextBox.Text;
            if (!IpAddressManager.CheckIpAddress(hostIp)) return false;

            Global.menuDevices.SetDeviceStatusLive(MenuDevices.DeviceStatusColor.Black, Global.GetLoc("Device_Connect_Connecting"));

            // For external addresses the update helper is run first. Its result sets
            // ControllerHasV6Scripts, which SetElement uses to accept the lower "plus" hardware
            // system.
            if (LocalIps.IsExternalIpAddress(hostIp))
                Global.ControllerHasV6Scripts = SystemUpdate.HandleUpdate(hostIp);

            int port;
            if (Global.settings.ConnectionPortType == Settings.ConnectionPorts.Multi)
            {
                // Example: HostPort "4545" parses and is used; "" or "abc" fails TryParse; "0" and
                // the command port number itself are rejected, so Multi always runs on a port
                // other than the command port.
                if (!int.TryParse(Global.settings.HostPort, out port)
                || port == 0 || port == ControllerCore766.Constants.commandPortNumber)
                {
                    Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, Global.GetLoc("Device_ConnectionFailed"));
                    return false;
                }
            }
            else
                port = ControllerCore766.Constants.commandPortNumber;

            // The repository is replaced before the connection is opened, so it exists even when
            // OpenConnection fails. The request methods below only test it for null and then ask
            // it for the control connection.
            Global.connectionRepository = new ConnectionRepository(hostIp, port);

            if (!OpenProtocol.OpenConnection(hostIp, port))
            {
                MyDbg.WriteLine(ConsoleColor.Red, "  OpenConnection() failed");
                ClearInfos();
                Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, Global.GetLoc("Device_ConnectionFailed"));
                return false;
            }

            MyDbg.WriteLine(ConsoleColor.Green, "  opened connection");

            UpdateDeviceStatus();
            Global.menuDevices.SetButtonStatusConnected(true);
            return true;
        }

        /// <summary>
        /// Each element is enabled from the controller's hardware system number, with 2 as the
        /// fallback when v6 scripts are present. With system 0 every element listed here is
        /// disabled, because 0 is below both thresholds.
        /// </summary>
        public void UpdateGuiFromSystem(int system)
        {
            SetElement(ControllerRebootTimePre_TextBlock, system, 6, 2);
            SetElement(ControllerRebootTime_TextBlock, system, 6, 2);
            SetElement(SetControllerIp_Button, system, 4, 2);
            SetElement(AutoReboot_StackPanel, system, 6, 2);
            SetElement(SetControllerTime_Button, system, 3, 2);
        }

        private void MenuDevices_Controller_DeviceConnect(object sender, EventArgs e)
        {
            // Software update has no fallback value, so it needs system 2 or higher and its
            // tooltip shows just "2". Reboot needs 3, or 2 when v6 scripts are present.
            SetElement(SoftwareUpdate_Button, Global.controllerSystem, 2);
            SetElement(RebootController_Button, Global.controllerSystem, 3, 2);
        }

        private void MenuDevices_Controller_DeviceDisconnect(object sender, EventArgs e)
        {
            // With no connection both buttons are enabled again, because their click handlers have
            // their own paths for the not-connected case.
            RebootController_Button.IsEnabled = true;
            SoftwareUpdate_Button.IsEnabled = true;
        }

        /// <summary>
        /// Example: current 5, required 6, plus 2 and ControllerHasV6Scripts true gives enabled;
        /// with the flag false it gives disabled with the tooltip argument "6/2+". When plus is -1
        /// the argument is just the required value, such as "2".
        /// </summary>
        private void SetElement(FrameworkElement fe, int currentSystem, int requiredSystem, int requiredPlusSystem = -1)
        {
            bool isEnabled = currentSystem >= requiredSystem;
            if (!isEnabled && Global.ControllerHasV6Scripts && requiredPlusSystem != -1 && currentSystem >= requiredPlusSystem)
            {
                // requiredPlusSystem is relevant only in special cases that v6 tooling is installed
                isEnabled = true;
            }
            fe.IsEnabled = isEnabled;
            fe.ToolTip = isEnabled ? null : Global.GetLoc("Device_RequiresHardwareSystem", string.Format("{0}{1}", requiredSystem, requiredPlusSystem != -1 ? string.Format("/{0}+", requiredPlusSystem) : ""));
            // Without this, WPF does not show tooltips on disabled elements, and the tooltip is
            // set only on disabled elements.
            ToolTipService.SetShowOnDisabled(fe, true);
        }

        private void UpdateDeviceStatus()
        {
            // A custom name from the IP repository takes precedence over the name the controller
            // reports; the reported name is trimmed.
            string deviceName = string.IsNullOrEmpty(CustomName_TextBlock.Text)
                                    ? ControllerName.Text.Trim()
                                    : CustomName_TextBlock.Text;
            // The port label is the content of the selected ComboBoxItem, so the combo's items
            // must be ComboBoxItem instances with a selection.
            string portType = ((ComboBoxItem)ConnectionPortsCombo.SelectedItem).Content.ToString();
            Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.PaleGreen, Global.GetLoc("Device_ConnectedWith") + " '" + deviceName + "' - " + portType);
        }

        /// <summary>
        /// Clears the v6 flag before UpdateGuiFromSystem(0), so SetElement does not apply any plus
        /// fallback while disabling the system-gated elements. Global.controllerSystem is then
        /// reset to 0.
        /// </summary>
        public void DisconnectController()
        {
            OpenProtocol.CloseConnection();
            Global.ControllerHasV6Scripts = false;
            Global.menuDevices.SetButtonStatusConnected(false);
            Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.PaleRed, Global.GetLoc("Device_NotConnected"));
            UpdateGuiFromSystem(0);
            Global.controllerSystem = 0;
        }

        private void GetIpAddress_Click(object sender, RoutedEventArgs e)
        {
            GetHostIpClick();
        }

        private void HostName_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                Keyboard.ClearFocus();
                GetHostIpClick();
            }
        }

        private void GetHostIpClick()
        {
            // An empty host name only beeps. No DNS lookup is made and the IP box is left
            // unchanged.
            if (String.IsNullOrEmpty(HostName.Text))
            {
                Global.BeepPointer();
                return;
            }

            Global.ShowBusyPointer();
            string hostIp = GetHostIp(HostName.Text);
            // The box may receive the localized "host not found" text instead of an address. The
            // custom name lookup then runs on that text.
            HostIp_TextBox.Text = hostIp;
            CustomName_TextBlock.Text = Global.gmToolControllerRepository.GetNameFromIp(hostIp);
            Global.ShowNormalPointer();
        }

        /// <summary>
        /// Resolves the name through DNS and returns the first address as text. It returns the
        /// localized not-found message on an exception, an empty address list, a string outside 7
        /// to 15 characters, or an address starting with "169.". Only AddressList[0] is examined.
        /// </summary>
        private string GetHostIp(string hostName)
        {
            string notFound = Global.GetLoc("Device_Options_HostNotFound");
            IPHostEntry ipHostEntry;
            try
            {
                ipHostEntry = Dns.GetHostEntry(hostName);
            }
            catch (Exception ex)
            {
                MyDbg.WriteLine("\nDer Host '" + hostName + "' wurde nicht gefunden. Exception: " + ex);
                return notFound;
            }
            MyDbg.WriteLine("Host '" + hostName + "' gefunden (quick)");
            MyDbg.WriteLine("Host name: " + ipHostEntry.HostName);

            MyDbg.WriteLine("Controller766 found (" + ipHostEntry.AddressList.Length + "):");
            if (ipHostEntry.AddressList.Length == 0)
            {
                MyDbg.WriteLine("\nDie Adressliste von Host '" + hostName + "' ist leer.");
                return notFound;
            }
            string hostIp = ipHostEntry.AddressList[0].ToString();
            if (hostIp.Length < 7 || hostIp.Length > 15)
            {
                MyDbg.WriteLine("\nDie Adresse von Host '" + hostName + "' '" + hostIp + "' ist ungültig.");
                return notFound;
            }
            // Addresses beginning with "169." are treated as a failed lookup. This covers the IPv4
            // link-local range 169.254.x.x.
            if (hostIp.Left(4) == "169.")
            {
                MyDbg.WriteLine("\nDie Adresse von Host '" + hostName + "' '" + hostIp + "' ist 'not found'.");
                return notFound;
            }
            MyDbg.WriteLine(hostIp);
            return hostIp;
        }

        private void ConnectionPortsCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!initDone) return;

            ComboBox cb = (ComboBox)sender;
            Settings.ConnectionPorts oldType = Global.settings.ConnectionPortType;
            Settings.ConnectionPorts newType = (Settings.ConnectionPorts)cb.SelectedIndex;
            // The warning runs on a worker task that dispatches the dialog back to the UI thread.
            // So the new type is stored, the port box is updated and the device is disconnected
            // before the user answers.
            if (newType == Settings.ConnectionPorts.Setup)
                System.Threading.Tasks.Task.Run(() => WarnTask(cb, oldType));

            Global.settings.ConnectionPortType = newType;
            UpdatePortGadget();
            Global.menuDevices.DisconnectDevice();
        }

        private void WarnTask(ComboBox cb, Settings.ConnectionPorts old)
        {
            Dispatcher.Invoke((Action)(() =>
            {
                if (MsgBox.Show(Global.GetLoc("Device_Controller_ControlWarnDialog", Global.GetLoc("Device_Connection_Control")),
                            MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
                {
                    // Declining resets the combo to the old index. That raises this handler again,
                    // which stores the old type, updates the port box and disconnects once more.
                    cb.SelectedIndex = (int)old;
                    return;
                }
            }));

        }

        public void UpdatePortGadget()
        {
            if (HostPortTextBox == null) return;    // content not yet loaded

            Brush disabledTextColor = Brushes.Gray;
            Brush enabledTextColor = Brushes.Black;
            // Only the Multi type lets the user edit a port. Other types show an empty, disabled
            // box. HostPort_TextChanged ignores the empty text, so the stored port survives for
            // the next switch back to Multi.
            if (Global.settings.ConnectionPortType == Settings.ConnectionPorts.Multi)
            {
                HostPortTextBox.Text = Global.settings.HostPort;
                HostPortTextBox.IsEnabled = true;
                HostPortTextBoxPre.Foreground = enabledTextColor;
            }
            else
            {
                HostPortTextBox.Text = "";
                HostPortTextBox.IsEnabled = false;
                HostPortTextBoxPre.Foreground = disabledTextColor;
            }
        }

        /// <summary>
        /// Nothing is sent when the dialog is cancelled or when static mode has no IP. A
        /// confirmation lists DHCP or the static values before anything is sent.
        /// </summary>
        public void SetControllerIp_Click(object sender, RoutedEventArgs e)
        {
            IpDialog idc = new IpDialog(true);
            if (idc.Show() != MessageBoxResult.OK)
                return;
            MyDbg.WriteLine($"dhcp: {idc.Dhcp}   ip: '{idc.StaticIp}'");
            if (!idc.Dhcp && string.IsNullOrEmpty(idc.StaticIp))
                return;
            MsgBox cd = new MsgBox(Global.GetLoc("Device_IP_Req_AreYouSure"), Global.GetLoc("Device_IP_Req_Title"),
                                        MessageBoxButton.YesNo, MessageBoxImage.Warning);
            cd.AddBlankLine();
            if (idc.Dhcp)
            {
                cd.AddTextBlock(Global.GetLoc("Device_IP_Req_DHCP"));
            }
            else
            {
                cd.AddListing2(new[] { Global.GetLoc("Device_IP_Req_Static") }, new[] { idc.StaticIp });
                if (idc.Extended)
                {
                    cd.AddListing2(new[] { Global.GetLoc("Device_IP_Req_SubnetMask"), Global.GetLoc("Device_IP_Req_StdGateway"), Global.GetLoc("Device_IP_Req_DnsServer") },
                                    new[] { idc.SubnetMask, idc.Gateway, idc.Dns });
                }
            }
            if (cd.Show() != MessageBoxResult.Yes)
                return;

            // Revision 1 carries only the DHCP or static choice and the IP; revision 2 also
            // carries subnet mask, gateway and DNS server, sent only when the dialog is in
            // extended mode.
            Mid4212 mid;
            if (idc.Dhcp)
                mid = new Mid4212(false, "", revision: 1);
            else
            {
                if (!idc.Extended)
                    mid = new Mid4212(true, idc.StaticIp, revision: 1);
                else
                    mid = new Mid4212(true, idc.StaticIp, idc.SubnetMask, idc.Gateway, idc.Dns, revision: 2);
            }

            Connection conn = Global.connectionRepository.GetControlConnection();
            if (conn == null)
            {
                MyDbg.WriteLine("no connection");
                MsgBox.Show("no connection", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            conn.SendMid(mid);
            Mid reply = conn.GetReply(2000);
            // Success requires a reply with MID 5 within the 2000 passed to GetReply. In Open
            // Protocol, MID 0005 is the command-accepted reply. Any other reply, or no reply,
            // shows the failure box and skips the reboot.
            if (reply == null || reply.HeaderData.Mid != 5)
            {
                MyDbg.WriteLine("GetReply() failed");
                MsgBox.Show(Global.GetLoc("Device_IP_Req_Fail"), Global.GetLoc("Device_IP_Req_Title"), MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            Global.ShowBusyPointer();
            // After an accepted IP change the controller is rebooted through the same Open
            // Protocol connection.
            RebootControllerViaOpenProtocol();
            Global.ShowNormalPointer();
        }

        /// <summary>
        /// When no device is connected, the reboot goes over the script channel to the IP in the
        /// text box, after the not-connected check and a confirmation. When a device is connected,
        /// it goes through Open Protocol.
        /// </summary>
        private void RebootController_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.DeviceConnected)
            {
                if (!RemoteBasics.ContinueIfNotConnected(Global.DeviceConnected))
                    return;

                MessageBoxResult res = MsgBox.Show(Global.GetLoc("Device_Req_Reboot_Text"), Global.GetLoc("Device_Req_Reboot_Title"),
                                            MessageBoxButton.YesNo, MessageBoxImage.Question);
                if (res != MessageBoxResult.Yes) return;

                Global.ShowBusyPointer();
                RebootControllerViaSSH();
                Global.ShowNormalPointer();
                return;
            }

            MessageBoxResult r = MsgBox.Show(Global.GetLoc("Device_Req_Reboot_Text"), Global.GetLoc("Device_Req_Reboot_Title"),
                                        MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (r != MessageBoxResult.Yes) return;

            Global.ShowBusyPointer();
            RebootControllerViaOpenProtocol();
            Global.ShowNormalPointer();
        }

        private void RebootControllerViaSSH()
        {
            // Runs synchronously on the UI thread. If switching USB power off reports success, the
            // call waits 5000 ms before sending the reboot, then disconnects the script session.
            ScriptCommands sc = new ScriptCommands(HostIp_TextBox.Text);
            sc.Connect();
            if (sc.UsbPower(false))
                Thread.Sleep(5000);
            sc.Reboot();
            sc.Disconnect();
        }

        /// <summary>
        /// Sends a Mid0270 on the control connection. Any non-null reply is taken as done and
        /// disconnects the device. The reply's MID is not checked, and a missing repository,
        /// connection or reply only leaves the device as it is.
        /// </summary>
        private void RebootControllerViaOpenProtocol()
        {
            if (Global.connectionRepository == null) return;

            Mid0270 requestStopTool = new Mid0270();
            Connection conn = Global.connectionRepository.GetControlConnection();
            if (conn == null)
            {
                MyDbg.WriteLine("no connection");
                Global.ShowNormalPointer();
                return;
            }

            conn.SendMid(requestStopTool);

            Mid reply = conn.GetReply();
            if (reply == null)
            {
                MyDbg.WriteLine("GetReply() failed");
                Global.ShowNormalPointer();
                return;
            }

            Global.menuDevices.DisconnectDevice();
        }

        private void DownloadData_Click(object sender, RoutedEventArgs e)
        {
            // Only an explicit true counts as zip; an unchecked or indeterminate box downloads in
            // the other format.
            bool zipType = DataDownloadIsZip_CheckBox.IsChecked == true;
            string hostIp = HostIp_TextBox.Text;

            if (!RemoteBasics.ContinueIfNotConnected(Global.DeviceConnected))
                return;

            DataDownload dd = new DataDownload(hostIp);
            dd.DownloadData(zipType);
        }

        private void HostPort_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // Empty text and "0" are not stored, so an incomplete or zero port never replaces the
            // saved HostPort. Every other keystroke stores the text as typed.
            if (String.IsNullOrEmpty(tb.Text) || tb.Text == "0") return;

            Global.settings.HostPort = tb.Text;
        }

        /// <summary>
        /// Flow: file dialog, then classify the file. A .zip or .7z archive is extracted and must
        /// yield either one file, or a .bz2 image plus a script. Any other extension is rejected. A
        /// file without extension is sent directly. One file goes to DirectUpdate, an image with a
        /// script to ScriptUpdate, and the result is shown as a message box.
        /// </summary>
        private void SoftwareUpdate_Click(object sender, RoutedEventArgs e)
        {
            bool ok = false;
            int errorcode = (int)RemoteBasics.ErrorCode.NoError;
            string errorMsg = "";

            string hostIp = HostIp_TextBox.Text;
            if (!RemoteBasics.ContinueIfNotConnected(Global.DeviceConnected))
                return;

            // enables dual old/new script updates
            Global.ControllerHasV6Scripts = SystemUpdate.HandleUpdate(hostIp);

            string tempFolder = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "temp_zip_content");
            Basics.DeleteDir(tempFolder);
            string filename = FileDialog.GetFileNameFromDialogLoad(Global.GetLoc("Device_Controller_Update_SelectUpdateFile"),
                                                                    FileDialog.StdSuffix.Archives | FileDialog.StdSuffix.All);
            if (string.IsNullOrEmpty(filename))
            {
                MyDbg.WriteLine("keine Datei ausgewählt");
                return;
            }

            // prüfe, ob Datei eine Zip-Datei ist,
            // extrahiere in tempFolder
            string scriptFilename = null;
            string ext = Path.GetExtension(filename).ToLower();
            // The folder is cleared and recreated right before extraction, so only the chosen
            // archive's files are counted below. Early returns leave their files there until the
            // next run clears them.
            Basics.DeleteDir(tempFolder);
            Basics.CreateDir(tempFolder);
            if (ext == ".zip" || ext == ".7z")
            {
                MyDbg.WriteLine("ZIP-Archiv");
                try
                {
                    if (ext == ".zip")
                        ZipFile.ExtractToDirectory(filename, tempFolder);   // .net zip folder
                    else if (ext == ".7z")
                        SevenZip.ExtractToDirectory(filename, tempFolder);  // .7z file
                }
                catch (Exception)
                {
                    MsgBox.ShowError(Global.GetLoc("Device_Controller_Update_OpenFailed"));
                    return;
                }
                // update.sh is removed before counting, so an archive holding update.sh plus one
                // image is treated as a single-file update.
                Basics.DeleteFile(System.IO.Path.Combine(tempFolder, "update.sh"));

                // Only files directly in the folder are counted; files inside extracted subfolders
                // are not included.
                string[] fileArray = Directory.GetFiles(tempFolder);
                switch (fileArray.Length)
                {
                    case 1:
                        filename = fileArray[0];
                        break;
                    case 2:
                        // Example: files "rootfs.tar.bz2" and "install.txt" yield the image and
                        // the script. Names are matched with Contains, so ".bz2" or ".txt"
                        // anywhere in a name qualifies, and a name with no dot also counts as a
                        // script.
                        filename = fileArray.FirstOrDefault(s => Path.GetFileName(s).Contains(".bz2"));
                        scriptFilename = fileArray.FirstOrDefault(s => Path.GetFileName(s).Contains(".txt")
                                                                     || !Path.GetFileName(s).Contains("."));
                        if (filename == null || scriptFilename == null)
                        {
                            MsgBox.ShowError(Global.GetLoc("Device_Controller_Update_InvalidFiles"));
                            return;
                        }
                        break;
                    default:
                        MsgBox.ShowError(Global.GetLoc("Device_Controller_Update_InvalidNumber", fileArray.Length));
                        return;
                }
            }
            else if (!String.IsNullOrEmpty(ext))
            {
                MyDbg.WriteLine("Datei mit Endung != zip");
                MsgBox.ShowError(Global.GetLoc("Device_Controller_Update_FileInvalid"));
                return;
            }

            // No script means the image is sent directly. This covers the single-file archive and
            // a chosen file without extension, which is passed on as picked.
            if (String.IsNullOrEmpty(scriptFilename))
            {
                DirectUpdate du = new DirectUpdate();
                ok = du.Update(filename, hostIp, out RemoteBasics.ErrorCode updateErrorCode);
                errorcode = (int)updateErrorCode;
                errorMsg = updateErrorCode.ToString();
            }
            else
            {
                ScriptUpdate su = new ScriptUpdate();
                ok = su.Update(filename, scriptFilename, hostIp, out RemoteBasics.ErrorCode updateErrorCode);
                errorcode = (int)updateErrorCode;
                errorMsg = updateErrorCode.ToString();
            }

            if (ok)
                MsgBox.ShowInfo(Global.GetLoc("Device_Controller_Update_UpdateOkay"));
            else
                MsgBox.ShowError(Global.GetLoc("Device_Controller_Update_UpdateFailed", errorcode, errorMsg));

            Basics.DeleteDir(tempFolder);
        }

        private void UpdateControls()
        {
        }

        private void SetControllerTime_Click(object sender, RoutedEventArgs e)
        {
            if (Global.connectionRepository == null)
            {
                MyDbg.WriteLine("no connectionRepository");
                return;
            }

            Connection conn = Global.connectionRepository.GetControlConnection();
            if (conn == null)
            {
                MyDbg.WriteLine("no connection");
                return;
            }

            Global.ShowBusyPointer();
            // A failed set skips the read-back and leaves the displayed time unchanged.
            if (!conn.SetControllerTime(DateTime.Now))
            {
                Global.ShowNormalPointer();
                return;
            }

            // Waits 300 ms before reading the clock back, and then shows it in the GUI culture, so
            // the field shows the controller's own time rather than the local time that was sent.
            Thread.Sleep(300);
            ControllerDateTime.Text = conn.GetControllerTime().ToString(Global.guiCultureInfo);
            Global.ShowNormalPointer();
        }

        private void SetToDefaults_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowBusyPointer();
            // Changing the combos and text boxes in code raises their change handlers, which send
            // each value to the controller. Setting IsChecked in code raises no Click, so the
            // checkbox values below are sent explicitly.
            RetriesCombo.SelectedIndex = ControllerCore766.Constants.defaultSendGetRetries;
            UnitCombo.SelectedIndex = 0;
            AutoRetightenCheckBox.IsChecked = false;
            SendControllerOption(SettingsEntry.AutoRetighten, false);
            // The infinite flag is first cleared through Global, and whatever
            // Global.batchSize0IsInfinite then holds is used for both the checkbox and the sent
            // option.
            Global.SetCountInfinite(false);
            CountInfiniteCheckBox.IsChecked = Global.batchSize0IsInfinite;
            SendControllerOption(SettingsEntry.BatchSize0Endless, Global.batchSize0IsInfinite == true);
            AddOkCheckBox.IsChecked = false;
            SendControllerOption(SettingsEntry.AddOk, false);
            WatchdogCheckBox.IsChecked = false;
            // The watchdog is sent as an int, 0 for off, matching the 1/0 encoding in
            // WatchdogCheckBox_Click.
            SendControllerOption(SettingsEntry.WatchDog, 0);
            TimeoutTextBox.Text = ControllerCore766.Constants.defaultTimeout.ToString();
            // OldTighteningsCount has no text-option name, so this default reaches the controller
            // only when custom MIDs are allowed.
            OldTightenings_TextBox.Text = ControllerCore766.Constants.defaultOldTightenings.ToString();
            AutoReboot_TextBox.Time = "";
            // The auto reboot fields are cleared only on screen; no script command is sent to the
            // controller here.
            ControllerRebootTime_TextBlock.Text = "";
            Global.ShowNormalPointer();
        }

        private void AutoRetightenCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            // IsChecked is cast straight to bool. This relies on the checkbox being two-state,
            // because a null value would throw.
            SendControllerOption(SettingsEntry.AutoRetighten, (bool)cb.IsChecked);
        }

        private void AddOkCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            SendControllerOption(SettingsEntry.AddOk, (bool)cb.IsChecked);
        }

        private void CountInfinite_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            // The infinite flag is updated in Global before the option is sent and before the
            // views are refreshed, so the tightening grids in the tightenings, sequences and
            // execution views redraw with the new meaning of batch size 0.
            Global.SetCountInfinite(cb.IsChecked == true);

            SendControllerOption(SettingsEntry.BatchSize0Endless, (bool)cb.IsChecked);
            Global.menuTightenings.SetBatchSizeTextBoxTextWithoutNotification(null);
            Global.menuTightenings.RefreshGrid();
            Global.menuSequences.Tightenings.RefreshTighteningGrid();
            Global.menuExecution.RefreshTighteningGrid();
        }

        private void WatchdogCheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            SendControllerOption(SettingsEntry.WatchDog, (bool)cb.IsChecked ? 1 : 0);
        }

        private void RetriesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.initDone) return;
            ComboBox cb = (ComboBox)sender;
            MyDbg.WriteLine($"cb.SelectedValue: {cb.SelectedValue}");
            // The selected index itself is sent as the retry count. SetToDefaults uses the default
            // retry count as the index, so index and value line up.
            SendControllerOption(SettingsEntry.Retries, cb.SelectedIndex);
        }

        private void UnitCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!this.initDone) return;
            ComboBox cb = (ComboBox)sender;
            MyDbg.WriteLine($"cb.SelectedValue: {cb.SelectedValue}");
            // The unit is sent as the index within the list MeasureUnit.FillTorqueCombo built;
            // reordering that list changes what is sent.
            SendControllerOption(SettingsEntry.Unit, cb.SelectedIndex);
        }

        private void TimeoutTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            // Unparsable or empty text leaves i at 0, which is sent as 0. Every edit sends, so
            // typing "30" sends 3 and then 30. This handler does not check initDone.
            int.TryParse(tb.Text, out int i);
            SendControllerOption(SettingsEntry.Timeout, i);
        }

        private void OldTighteningsTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox tb = (TextBox)sender;
            int.TryParse(tb.Text, out int i);
            SendControllerOption(SettingsEntry.OldTighteningsCount, i);
        }

        /// <summary>
        /// Text form of an option for controllers without custom MIDs. Example: cmd "Retries" and
        /// arg "3" give "Option;Retries;3"; bool arguments arrive as "True" or "False". The busy
        /// pointer is set first, and every exit path restores it.
        /// </summary>
        private void SendControllerOptionOld(string cmd, string arg)
        {
            
            string str = $"Option;{cmd};{arg}";
            MyDbg.WriteLine("SendControllerOption() sends: '" + str + "'");
            Global.ShowBusyPointer();
            if (Global.connectionRepository == null)
            {
                MyDbg.WriteLine("no connectionRepository");
                Global.ShowNormalPointer();
                return;
            }

            Connection conn = Global.connectionRepository.GetControlConnection();
            if (conn == null)
            {
                MyDbg.WriteLine("no connection");
                Global.ShowNormalPointer();
                return;
            }

            Mid0240 userData = new Mid0240(str);
            // The user-data MID carries the fixed special station ID and spindle ID 51 in its
            // header.
            userData.HeaderData.StationID = ControllerCore766.Constants.mid0240_SpecialStationId;
            userData.HeaderData.SpindleID = 51;
            conn.SendMid(userData);

            Mid reply = conn.GetReply();
            // The indicator is updated before the null check, so a missing reply also shows as a
            // failure there.
            Global.menuMain.UpdateSuccessIndicator(reply, "SendControllerOptionOld");
            if (reply == null)
            {
                MyDbg.WriteLine("GetReply() failed");
                Global.ShowNormalPointer();
                return;
            }

            MyDbg.WriteLine($"GetReply() got {reply} ({ControllerCore766.MidNames.GetName(reply.HeaderData.Mid)})");
            Global.ShowNormalPointer();
        }

        /// <summary>
        /// Setzt für Controller anliegende Controller-Optionen 
        /// </summary>
        public bool SendControllerOption(SettingsEntry entry, bool arg)
        {
            // Without custom MIDs, the option is sent as text only if entryNames has a command
            // word for it. Either way this path returns true, whatever the send did. With custom
            // MIDs, the Mid4208 result from SendGetNew is returned.
            if (!Global.customMidsAllowed)
            {
                if (entryNames.TryGetValue(entry, out string cmd)) SendControllerOptionOld(cmd, arg.ToString());
                return true;
            }
            
            Mid4208 mid = new Mid4208
            {
                Entry = entry,
                BoolArg = arg
            };
            return SendGetNew(mid);
        }

        /// <summary>
        /// Same routing as the bool overload, with the number sent as IntArg or as its decimal
        /// text; the result is discarded.
        /// </summary>
        public void SendControllerOption(SettingsEntry entry, int arg)
        {
            if (!Global.customMidsAllowed)
            {
                if (entryNames.TryGetValue(entry, out string cmd)) SendControllerOptionOld(cmd, arg.ToString());
                return;
            }

            Mid4208 mid = new Mid4208
            {
                Entry = entry,
                IntArg = arg
            };
            SendGetNew(mid);
        }
        /// <summary>
        /// Same routing for string values: the text goes unchanged into the legacy command or into
        /// StringArg.
        /// </summary>
        private void SendControllerOption(SettingsEntry entry, string arg)
        {
            if (!Global.customMidsAllowed)
            {
                if (entryNames.TryGetValue(entry, out string cmd)) SendControllerOptionOld(cmd, arg);
                return;
            }

            Mid4208 mid = new Mid4208
            {
                Entry = entry,
                StringArg = arg
            };
            SendGetNew(mid);
        }
        private bool SendGetNew(Mid mid)
        {
            return SendGetNew(mid, out _);
        }
        /// <summary>
        /// UpdateSuccessIndicator decides success from the reply and updates the main menu
        /// indicator at the same time. replyMid is set only on success and stays null on every
        /// failure path.
        /// </summary>
        private bool SendGetNew(Mid mid, out Mid replyMid)
        {
            replyMid = null;
            if (Global.connectionRepository == null)
            {
                MyDbg.WriteLine("no connectionRepository");
                return false;
            }

            // Options, IP, clock and reboot requests all use the control connection, registered
            // under the port ConnectController opened. If none is registered, the request is
            // dropped and only logged.
            Connection conn = Global.connectionRepository.GetControlConnection();
            if (conn == null)
            {
                MyDbg.WriteLine("no connection");
                return false;
            }

            conn.SendMid(mid);
            Mid reply = conn.GetReply();
            if (!Global.menuMain.UpdateSuccessIndicator(reply, "SendGetNew"))
            {
                MyDbg.WriteLine("GetReply() failed");
                return false;            
            }

            replyMid = reply;
            return true;
        }

        /// <summary>
        /// Checking sends the time from the time box to the controller; a time the box rejects
        /// unchecks the box and sends nothing. Unchecking switches auto reboot off. A failed call
        /// shows "-" in place of the time. Nothing runs before init or with an invalid IP.
        /// </summary>
        private void AutoRebootCheckBox_Click(object sender, RoutedEventArgs e)
        {
            if (!initDone) return;
            string hostIp = HostIp_TextBox.Text;
            bool ok = IpAddressManager.CheckIpAddress(hostIp);
            if (!ok) return;

            CheckBox cb = (CheckBox)sender;
            if (cb.IsChecked == true)
            {
                TimeTextBox ttb = AutoReboot_TextBox;
                if (!ttb.TimeIsValid)
                {
                    cb.IsChecked = false;
                    return;
                }
                Global.ShowBusyPointer();
                ok = ScriptCommands.SetAutoRebootTime(hostIp, ttb.Hour, ttb.Minute);
                ControllerRebootTime_TextBlock.Text = ScriptCommands.GetTimeString(ttb.Hour, ttb.Minute);
                Global.ShowNormalPointer();
            }
            else
            {
                Global.ShowBusyPointer();
                ok = ScriptCommands.AutoRebootOff(hostIp);
                ControllerRebootTime_TextBlock.Text = Global.GetLoc("Device_AutoRebootOff");
                Global.ShowNormalPointer();
            }

            if (!ok)
                ControllerRebootTime_TextBlock.Text = "-";

            Global.menuMain.UpdateSuccessIndicator(ok, "AutoRebootCheckBox_Click");
        }

        /// <summary>
        /// Changing the time while auto reboot is on switches it off on the controller and unchecks
        /// the box, so the new time takes effect only when the box is checked again. If switching
        /// off fails, the box stays checked.
        /// </summary>
        private void AutoRebootTextBox_TimeChanged(object sender, EventArgs e)
        {
            if (!initDone) return;

            // Only an explicit false returns here; an indeterminate checkbox is handled like a
            // checked one.
            if (AutoReboot_CheckBox.IsChecked == false) return;

            string hostIp = HostIp_TextBox.Text;
            bool ok = IpAddressManager.CheckIpAddress(hostIp);
            if (!ok)
            {
                Global.menuMain.UpdateSuccessIndicator(false, "AutoRebootTextBox_TimeChanged");
                return;
            }

            ok = ScriptCommands.AutoRebootOff(hostIp);
            Global.menuMain.UpdateSuccessIndicator(ok, "AutoRebootTextBox_TimeChanged");
            if (ok)
            {
                AutoReboot_CheckBox.IsChecked = false;
                ControllerRebootTime_TextBlock.Text = Global.GetLoc("Device_AutoRebootOff");
            }
        }

        /// <summary>
        /// Reads the auto reboot time only for a hardware tool controller and only when the script
        /// call succeeds. Otherwise the info shows "-" and the box is unchecked with an empty time.
        /// setInfo and setTextBox choose which of the two displays are written.
        /// </summary>
        internal void GetTimeFromControllerAndSetInfo(bool setInfo, bool setTextBox)
        {
            string str = "-";
            bool isChecked = false;
            string timeStr = "";

            string hostIp = HostIp_TextBox.Text;
            bool ok = IpAddressManager.CheckIpAddress(hostIp);
            if (!ok) return;

            bool isSet;
            string time;
            if (Global.IsToolController(Global.currentConnectionType) && Global.currentControllerDevice == ControllerDevice.Hardware
                && ScriptCommands.GetAutoRebootTime(hostIp, out isSet, out time))
            {
                if (isSet)
                {
                    str = time;
                    timeStr = time;
                    isChecked = true;
                }
                else
                    str = Global.GetLoc("Device_AutoRebootOff");
            }
            if (setInfo)
                ControllerRebootTime_TextBlock.Text = str;

            if (setTextBox)
            {
                AutoReboot_TextBox.Time = timeStr;
                // Resets the background so a colour left by earlier input is cleared when the
                // controller's value is loaded.
                AutoReboot_TextBox.Background = Brushes.Transparent;
                AutoReboot_CheckBox.IsChecked = isChecked;
            }
        }

        /// <summary>
        /// Forwards to the shared positive-number filter, so a control wired to this handler
        /// accepts only what Handler.PositiveNumberOnly allows.
        /// </summary>
        private void TextHandler_NumberOnly(object sender, TextCompositionEventArgs e)
        {
            Handler.PositiveNumberOnly(sender, e);
        }

    }
}
