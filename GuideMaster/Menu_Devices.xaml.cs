/*
 * Hosts the device connection panel: the user picks a connection type in the main menu combo box,
 * and the connect button hands off to the matching per-type menu (wrench, base station, RF module,
 * Bluetooth, controller, RalreTro or TCP/IP), all reached through the shared Global object.
 * Connect and disconnect both update the status text, the LED ellipse, the license hardware ids,
 * Global.DeviceConnected and the enabled state of controls in other menus. The type used for a
 * connect is kept in Global.currentConnectionType, so a later disconnect reaches the device that
 * was opened even after the combo selection changed. MenuDevices_TcpIp opens a network entry
 * through the connection manager and routes the shared serial core's send/get calls to that socket
 * until it disconnects.
 */
using GuideMaster.Connections;
using OpenProtocolInterpreter;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using TalriZo;
using AlredorBasics;
using MyDebug;

namespace GuideMaster
{
    /// <summary>
    /// Interaction logic for MenuDevices.xaml
    /// </summary>
    public partial class MenuDevices : UserControl
    {
        /// <summary>
        /// Selects which device sub-panel SelectDeviceMenu shows; unset hides every panel, because
        /// no switch case matches it.
        /// </summary>
        public enum DeviceMenus { unset = -1, Wrench, BaseStation, Controller, Bluetooth, RalreTro, TcpIp };

        public MenuDevices()
        {
            // Registered before InitializeComponent, so code reached during XAML loading can
            // already find this instance through Global.menuDevices.
            Global.menuDevices = this;
            InitializeComponent();

            // adjust tooltip of main menu Connect button
            Global.menuMain.ConnectDisconnect_Button.ToolTip = Global.GetLoc("Device_Connection_Connect") + "/" + Global.GetLoc("Device_Connection_Disconnect");

            // Starts in the closed state, so the main connect button shows the Connect text that
            // ConnectDisconnectDevice_Clicked compares against.
            SetButtonStatusConnected(false);
            Global.menuDevicesController.UpdateGuiFromSystem(0);
            // Until this point the selection handlers return early, so combo events raised while
            // the control is built do not trigger a disconnect or a GUI rebuild.
            initDone = true;
        }


        // called by 'PreloadMenus' after ALL menus have initialized
        public void AllLoaded()
        {
        }


        /// <summary>
        /// Chooses a text style and an LED brush in SetDeviceStatus; Yellow has no case of its own
        /// there and takes the default branch.
        /// </summary>
        public enum DeviceStatusColor { Black, PaleGreen, PaleRed, Red, Yellow };

        public void DeviceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!initDone)
                return;

            ComboBox combo = (ComboBox)sender;
            // The combo index is stored as the device type, so the item order of the combo must
            // match the numeric values of ConnectionType, which GetSelectedConnectionType casts
            // back.
            Global.settings.ConnectedDeviceType = combo.SelectedIndex;
            ConnectionTypeChanged();
        }

        // called from 'MenuSettings' to override ComboBox selection for specific ConnectionType
        public void SetDeviceType(ConnectionType type)
        {
            // Writes the setting before setting the combo index, so a SelectionChanged raised by
            // the next line stores the same value again before ConnectionTypeChanged runs.
            Global.settings.ConnectedDeviceType = (int)type;
            Global.menuMain.ConnectedDeviceType_ComboBox.SelectedIndex = (int)type;
            ConnectionTypeChanged();
        }

        // called after connection has been established or when it is closed
        public void SetButtonStatusConnected(bool connected)
        {
            if (connected)
            {   // connected
                MyDbg.WriteLine(">>>>>>>>>> Content --> 'Trennen'");
                Global.menuMain.ConnectDisconnect_Button.Content = Global.GetLoc("Device_Connection_Disconnect");
                // Controller controls are enabled only when all three hold: a tool-controller type
                // is selected, the port type is not Single, and the controller license is valid;
                // every other connected case disables them like a plain tool.
                if (Global.IsToolController(Global.menuDevices.GetSelectedConnectionType()) && Global.settings.ConnectionPortType != Settings.ConnectionPorts.Single && Global.controllerLicenseOkay)
                {   // controller -> enable controller setting controls
                    Global.menuDevicesController.ControllerSettings_Grid.IsEnabled = true;
                    Global.menuDevicesController.InfoPanelController.IsEnabled = true;
                    EnableOptions(true);
                }
                else
                {   // tool
                    Global.menuDevicesController.ControllerSettings_Grid.IsEnabled = false;
                    Global.menuDevicesController.InfoPanelController.IsEnabled = false;
                    EnableOptions(false);
                }
            }
            else
            {   // closed
                MyDbg.WriteLine(">>>>>>>>>> Content --> 'Verbinden'");
                // This localized text is also the state flag: ConnectDisconnectDevice_Clicked
                // connects only while the button content equals it.
                Global.menuMain.ConnectDisconnect_Button.Content = Global.GetLoc("Device_Connection_Connect");
                Global.menuDevicesController.ControllerSettings_Grid.IsEnabled = false;
                Global.menuDevicesController.InfoPanelController.IsEnabled = false;
                EnableOptions(false);
                Global.menuTightenings.UpdateController_Button.IsEnabled = false;
                Global.menuJobs.UpdateController.IsEnabled = false;
            }

            // Each of these menus is told about the change with the selected connection type, not
            // Global.currentConnectionType.
            Global.menuTools.ConnectChanged(connected, Global.menuDevices.GetSelectedConnectionType());
            Global.menuTightenings.ConnectChanged(connected, Global.menuDevices.GetSelectedConnectionType());
            Global.menuJobs.ConnectChanged(connected, Global.menuDevices.GetSelectedConnectionType());
        }

        private void EnableOptions(bool enable)
        {
        }

        public void EnableDisableElementToolsCombo()
        {
            // With a controller selected, the element tools combo is disabled while the sequences
            // view is on the Tightening tab; without a controller it is always enabled.
            if (Global.IsAnyControllerSelected())
                Global.menuSequences.ElementToolsCombo.IsEnabled = Global.menuSequences.GetCurrentTab() != SequenceElementType.Tightening;
            else
                Global.menuSequences.ElementToolsCombo.IsEnabled = true;
        }

        // called after SELECTING a connection type in the device combobox
        public void ConnectionTypeChanged()
        {
            if (!initDone)
                return;

            // update GUI elements
            Global.ShowBusyPointer();
            // Whatever device is open is closed first; DisconnectDevice uses the stored current
            // type, so the device of the old selection is the one closed.
            DisconnectDevice();
            Global.menuMain.UpdateGuiFromConnectionType();
            Global.ShowNormalPointer();
        }

        // called after PRESSING the Connect/Close button
        public void ConnectDisconnectDevice_Clicked()
        {
            MyDbg.WriteLine("ConnectDisconnectDevice_Clicked()");
            Global.ShowBusyPointer();

            // clear tool and/or sequence selection
            Global.menuSequences.DataGridSequences.SelectedIndex = -1;
            Global.menuTools.DataGridTools.SelectedIndex = -1;

            // The button content doubles as the connection state, so SetButtonStatusConnected must
            // always set exactly these localized strings.
            if (Global.menuMain.ConnectDisconnect_Button.Content as string == Global.GetLoc("Device_Connection_Connect"))
                ConnectDevice();
            else
                DisconnectDevice();

            Global.ShowNormalPointer();
        }

        public void DisconnectDevice()
        {
            MyDbg.WriteLine("DisconnectDevice()");

            // is any device connected?
            if (!Global.DeviceConnected)
            {
                // With nothing connected only the status is reset; the per-type disconnects,
                // license update and flag changes below are skipped.
                Global.menuDevices.SetDeviceStatus(DeviceStatusColor.PaleRed, Global.GetLoc("Device_NotConnected"));
                return;
            }

            // disconnect device
            Global.disconnectActive = true;
            // Uses the type stored by ConnectDevice rather than the combo selection, which may
            // already point to a different type.
            var connType = Global.currentConnectionType;
            SetLedLive(Brushes.Yellow);
            switch (connType)
            {
                // wrench or base/rf connection
                case ConnectionType.WrenchViaCable:
                    Global.menuDevicesWrench.DisconnectWrench();
                    break;

                // Both share the base station menu, matching ConnectDevice, which opens both
                // through ConnectBaseStation.
                case ConnectionType.BaseStation:
                case ConnectionType.RfModule:
                    Global.menuDevicesBaseStation.DisconnectBaseStation();
                    break;

                // special wireless adapter
                case ConnectionType.Bluetooth:
                    Global.menuDevicesBluetooth.DisconnectBluetooth();
                    break;

                // controller
                case ConnectionType.Controller766:
                    Global.menuDevicesController.DisconnectController();
                    break;

                case ConnectionType.RalreTro:
                    Global.menuDevicesRalreTro.DisconnectRalreTro();
                    break;

                case ConnectionType.TcpIp:
                    Global.menuDevicesTcpIp.DisconnectTcpIp();
                    break;
            }

            Global.currentControllerDevice = ControllerDevice.Unknown;

            // update license info about connected hardware
            Global.licenseGui.RemHardwareId(Global.currentDeviceHardwareId);
            Global.currentDeviceHardwareId = null;
            Global.menuSettings.UpdateLicense(false);

            // Status and button go to the closed state after the type-specific disconnect, which
            // for TCP/IP has already set them once.
            Global.menuDevices.SetDeviceStatus(DeviceStatusColor.PaleRed, Global.GetLoc("Device_NotConnected"));
            SetButtonStatusConnected(false);
            Global.menuDevices.ClearInfos();

            Global.DeviceConnected = false;
            Global.menuDevicesController.UpdateGuiFromSystem(0);
            Global.menuSequences?.UpdateAppendSendButtons();
            // disconnectActive stays true for the whole teardown above and is cleared only at the
            // very end.
            Global.disconnectActive = false;
        }

        // select the active grid panel (for wrench or base station, or nothing for bluetooth)
        public void SelectDeviceMenu(DeviceMenus menu)
        {
            // default: nothing selected
            GuiDevicesWrench.Visibility = Visibility.Hidden;
            GuiDevicesBaseStation.Visibility = Visibility.Hidden;
            GuiDevicesController.Visibility = Visibility.Hidden;
            GuiDevicesBluetooth.Visibility = Visibility.Hidden;
            GuiDevicesRalreTro.Visibility = Visibility.Hidden;
            GuiDevicesTcpIp.Visibility = Visibility.Hidden;

            // adjust selection
            switch (menu)
            {
                // Every panel was hidden above, so at most one panel is visible after this switch.
                case DeviceMenus.Wrench: GuiDevicesWrench.Visibility = Visibility.Visible; break;
                case DeviceMenus.BaseStation: GuiDevicesBaseStation.Visibility = Visibility.Visible; break;
                case DeviceMenus.Controller: GuiDevicesController.Visibility = Visibility.Visible; break;
                case DeviceMenus.Bluetooth: GuiDevicesBluetooth.Visibility = Visibility.Visible; break;
                case DeviceMenus.RalreTro: GuiDevicesRalreTro.Visibility = Visibility.Visible; break;
                case DeviceMenus.TcpIp: GuiDevicesTcpIp.Visibility = Visibility.Visible; break;
            }
        }

        // clears all connection information
        public void ClearInfos()
        {
            Global.menuDevicesWrench.ClearInfos();
            Global.menuDevicesBaseStation.ClearInfos();
            Global.menuDevicesController.ClearInfos();
            Global.menuDevicesBluetooth.ClearInfos();
            Global.menuDevicesTcpIp.ClearInfos();
        }

        public void SetDeviceStatusLive(DeviceStatusColor color, string text)
        {
            // Dispatcher.Invoke at Background priority waits until queued work of higher priority,
            // such as layout and rendering, has run, so the text can show up before a blocking
            // connect goes on.
            Global.menuMain.Dispatcher.Invoke(new Action(() => { SetDeviceStatus(color, text); }), DispatcherPriority.Background);
        }

        public void SetDeviceStatus(DeviceStatusColor color, string text)
        {
            SetDeviceStatus(color, text, null);
        }
        /// <summary>
        /// shortText, when given, is shown in the text block while the full text always goes to the
        /// tooltip.
        /// </summary>
        public void SetDeviceStatus(DeviceStatusColor color, string text, string shortText)
        {
            string style;
            SolidColorBrush brush;

            switch (color)
            {
                // Black and PaleGreen share the same style and brush; they differ only in the LED
                // update below.
                case DeviceStatusColor.Black: style = "TextBlockValueStyle"; brush = Brushes.Lime; break;
                case DeviceStatusColor.PaleGreen: style = "TextBlockValueStyle"; brush = Brushes.Lime; break;
                // PaleRed marks "not connected" with the warning style and a dark olive LED.
                case DeviceStatusColor.PaleRed: style = "TextBlockWarnValueStyle"; brush = Brushes.DarkOliveGreen; break;
                case DeviceStatusColor.Red: style = "TextBlockStyleRed"; brush = Brushes.Red; break;
                default: style = "TextBlockStyleBlack"; brush = Brushes.Yellow; break;
            }

            SetDeviceStatusOld(style, text, shortText);

            // Black leaves the LED as it is, so the yellow set by ConnectDevice stays lit while
            // "connecting" is shown.
            if (color != DeviceStatusColor.Black)
                SetLed(brush);
        }

        public void SetLedLive(Brush brush)
        {
            // Sets the fill at once, then again through a Background-priority Invoke that lets the
            // dispatcher process pending rendering.
            SetLed(brush);
            Global.menuMain.Dispatcher.Invoke(new Action(() => { SetLed(brush); }), DispatcherPriority.Background);
        }

        private void SetLed(Brush brush)
        {
            Global.menuMain.ConnectStatusLed_Ellipse.Fill = brush;
        }

        private void SetDeviceStatusOld(string style, string text, string shortText = null)
        {
            Global.menuMain.DeviceStatus_TextBlock.Text = (shortText ?? text);
            Global.menuMain.DeviceStatus_TextBlock.ToolTip = text;
            if (Application.Current != null)
                Global.menuMain.DeviceStatus_TextBlock.Style = (Style)Application.Current.Resources[style];

            // For tool-controller connections every status change also refreshes the controller
            // port list.
            if (Global.IsToolController(Global.currentConnectionType))
                UpdatePortList();
        }

        // lists the available controller ports (from active controller connection)
        public void UpdatePortList()
        {
            // With no connection repository both texts are blank; only the open ports text is
            // written here, the failed ports text is left as it is.
            if (Global.connectionRepository == null)
            {
                Global.menuDevicesController.Ports_TextBlock.Text = "";
                return;
            }

            // successful ports
            List<int> portList = Global.connectionRepository.GetOpenPorts();
            string portText = "";
            // The command port is listed as the word Control first, then the other open ports in
            // ascending order; open ports 7, 3 and the command port give "Control, 3, 7".
            if (portList.Contains(ControllerCore766.Constants.commandPortNumber))
            {
                portList.Remove(ControllerCore766.Constants.commandPortNumber);
                portText = "Control";
            }
            if (portList.Count > 0)
            {
                portList.Sort();
                if (portText != "")
                    portText += ", ";
                portText += string.Join(", ", portList);
            }
            Global.menuDevicesController.Ports_TextBlock.Text = portText;

            // failed ports
            portList = Global.connectionRepository.GetFailedPorts();
            // Failed ports are shown in brackets only when some open port was listed; with no open
            // ports the failed list stays hidden.
            if (portText != "" && portList.Count > 0)
                Global.menuDevicesController.PortFailedText.Text = "(" + string.Join(", ", portList) + ")";
            else
                Global.menuDevicesController.PortFailedText.Text = "";
        }

        public ConnectionType GetSelectedConnectionType()
        {
            return (ConnectionType)Global.settings.ConnectedDeviceType;
        }

        public bool ConnectDevice()
        {
            bool okay = false;
            // Cleared before connecting, so the value handed to AddHardwareId is whatever the
            // type-specific connect left behind.
            Global.currentDeviceHardwareId = null;

            // turn on connection LED (yellow)
            SetLedLive(System.Windows.Media.Brushes.Yellow);

            var connType = GetSelectedConnectionType();

            // remember current connection type
            Global.currentConnectionType = connType;
            Global.currentControllerDevice = ControllerDevice.Unknown;
            // The "SNR" receive ignore is removed on every connect and added back below only for
            // the RF module.
            Global.serialCore.RemoveReceiveIgnore("SNR");

            // connector check
            switch (connType)
            {
                case ConnectionType.WrenchViaCable:
                    // The last used port is offered as preferred and the port actually used is
                    // read back afterwards; it is stored even when the connect failed.
                    Global.serialCore.PreferredPortName = Global.settings.LastUsedComPortWrench;
                    okay = Global.menuDevicesWrench.ConnectWrenchViaCable();
                    Global.settings.LastUsedComPortWrench = Global.serialCore.PortName;
                    break;

                case ConnectionType.BaseStation:
                    Global.serialCore.PreferredPortName = Global.settings.LastUsedComPortBase;
                    okay = Global.menuDevicesBaseStation.ConnectBaseStation();
                    Global.settings.LastUsedComPortBase = Global.serialCore.PortName;
                    break;

                case ConnectionType.RfModule:
                    Global.serialCore.PreferredPortName = Global.settings.LastUsedComPortRf;
                    Global.serialCore.AddReceiveIgnore("SNR");
                    okay = Global.menuDevicesBaseStation.ConnectBaseStation();
                    Global.settings.LastUsedComPortRf = Global.serialCore.PortName;
                    break;

                case ConnectionType.Controller766:
                    okay = Global.menuDevicesController.ConnectController();
                    break;

                case ConnectionType.Bluetooth:
                    okay = Global.menuDevicesBluetooth.ConnectBluetooth();
                    break;

                case ConnectionType.RalreTro:
                    okay = Global.menuDevicesRalreTro.ConnectRalreTro();
                    // The controller device is set only after a successful RalreTro connect.
                    if (okay)
                        Global.currentControllerDevice = ControllerDevice.WindowsPC;
                    break;

                case ConnectionType.TcpIp:
                    // The port setting is text and is parsed here; ConnectTcpIp rejects a result
                    // of zero.
                    okay = Global.menuDevicesTcpIp.ConnectTcpIp(Global.serialCore, Global.settings.TcpIp.IpAddress, Parser.ParseInt(Global.settings.TcpIp.PortNumber));
                    break;
            }

            // On failure DeviceConnected stays false and no hardware id is registered.
            if (!okay)
                return false;

            Global.DeviceConnected = true;
            Global.menuSequences?.UpdateAppendSendButtons();

            // update license info about connected hardware
            Global.licenseGui.AddHardwareId(Global.currentDeviceHardwareId);
            Global.menuSettings.UpdateLicense(false);
            return true;
        }

        private delegate void ConnectionDisconnectedDelegate();

        public void ConnectionLost()
        {
            MyDbg.WriteLine("### ConnectionLost()");
            // BeginInvoke queues the teardown on the UI thread and returns at once, so the "done"
            // line is logged before the disconnect actually runs.
            Global.menuMain.Dispatcher.BeginInvoke(new ConnectionDisconnectedDelegate(() =>
            {
                MyDbg.WriteLine("### ConnectionLost() 2");
                Global.menuDevices.DisconnectDevice();
                // Set after DisconnectDevice, which writes the pale red "not connected" status, so
                // the red "connection lost" text is what remains shown.
                Global.menuDevices.SetDeviceStatus(DeviceStatusColor.Red, Global.GetLoc("Device_ConnectionLost"));
            }));
            MyDbg.WriteLine("### ConnectionLost() done");
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Global.GuiTransferLoaded(sender, e);
        }

        private bool initDone = false;
        private Connection tcpConnection;
    }


    /// <summary>
    /// Interaction logic for TcpIp.xaml
    /// </summary>
    public partial class MenuDevices_TcpIp : UserControl
    {
        public enum AddressMode { Global, Tool };

        public MenuDevices_TcpIp()
        {
            initActive = true;
            Global.menuDevicesTcpIp = this;
            InitializeComponent();
            // Bindings in the XAML resolve against the global settings object.
            DataContext = Global.settings;
            EnableGui(false);
            // Both text boxes keep an input history stored under their own history folders.
            SolteLor.TextBoxHistory.Add(TcpIpAddress_TextBox, Constants.historyFolderGlobalNetworkIps);
            SolteLor.TextBoxHistory.Add(TcpIpPort_TextBox, Constants.historyFolderGlobalNetworkPorts);
            initActive = false;
        }

        public bool ConnectTcpIp(TalriZo.SerialCore serCore, string ipAddress, int portNumber)
        {
            MyDbg.WriteLine("ConnectToController()...");

            // An invalid address is treated as a failed connection.
            if (!IpAddressManager.CheckIpAddress(ipAddress, true))
            {
                Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, Global.GetLoc("Device_ConnectionFailed"));
                return false;
            }

            // Shown through the live variant so "connecting" gets painted before the connection
            // manager call blocks; the port check comes after it, so a zero port briefly shows
            // "connecting" before the failure.
            Global.menuDevices.SetDeviceStatusLive(MenuDevices.DeviceStatusColor.Black, Global.GetLoc("Device_Connect_Connecting"));

            // A port of zero is refused without contacting the connection manager.
            if (portNumber == 0)
            {
                Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, Global.GetLoc("Device_ConnectionFailed"));
                return false;
            }

            // set up connection entry parameters
            connectEntry = Global.connectManager.Connect(ConnectionType.TcpIp, null, ipAddress, portNumber, true) as ConnectEntry_Network;

            if (connectEntry == null)
            {
                MyDbg.WriteLine(ConsoleColor.Red, "  OpenConnection() failed");
                ClearInfos();
                Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, Global.GetLoc("Device_ConnectionFailed"));
                return false;
            }
            MyDbg.WriteLine(ConsoleColor.Green, "  opened connection");

            // route commands of the serial core directly to the ip socket
            connectEntry.IsGlobal = true;
            // From here on every SendGet of the serial core goes through SendGetTcpIp, until
            // DisconnectTcpIp clears the override.
            serCore.OverrideSendGet = SendGetTcpIp;

            Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.PaleGreen, string.Format("{0} '{1}:{2}'", Global.GetLoc("Device_ConnectedWith"), ipAddress, portNumber));
            Global.menuDevices.SetButtonStatusConnected(true);
            EnableGui(true);
            return true;
        }

        public void DisconnectTcpIp()
        {
            // Relies on connectEntry from the last successful ConnectTcpIp; DisconnectDevice
            // reaches this only while a device counts as connected.
            Global.connectManager.Disconnect(connectEntry);
            // The serial core speaks over its own port again.
            Global.serialCore.OverrideSendGet = null;
            Global.menuDevices.SetButtonStatusConnected(false);
            Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.PaleRed, Global.GetLoc("Device_NotConnected"));
            ClearInfos();
            EnableGui(false);
        }

        private void EnableGui(bool enable)
        {
            SendCmd_Button.IsEnabled = enable;
        }

        // clears additional information strings
        public void ClearInfos()
        {
        }

        // sends a command directly to the ip socket and returns the reply
        private string SendGetTcpIp(string command)
        {
            // Returns null without sending when there is no open entry or no command, so callers
            // of the serial core see the same result as an empty reply.
            if (connectEntry == null || connectEntry.connection == null || !connectEntry.connection.isOpen || command == null)
                return null;

            // remove serial number prefix?
            if (!Global.settings.TcpIp.SerNumPrefix)
            {
                // When the setting is off, a leading serial number of nine characters is dropped;
                // a 12-character command keeps its last 3 characters.
                if (command.StartsWithSerialNumber())
                    command = command.Substring(9, command.Length - 9);
            }

            // Every command sent ends in a single carriage return; one that already ends in it is
            // left unchanged.
            if (!command.EndsWith("\r"))
                command += "\r";
            MyDbg.WriteLine("sending: '" + ExtensionMethods.Crlf(command) + "'");

            // Waits for the reply with a timeout value of 1000 passed to the connection; line
            // endings are removed from the reply before it is returned.
            string reply = connectEntry.connection.SendGetRaw(command, 1000);

            MyDbg.WriteLine("received reply: '" + ExtensionMethods.Crlf(reply) + "'");
            reply = ExtensionMethods.NoCrlf(reply);
            return reply;
        }


        private void SendCmd_Click(object sender, RoutedEventArgs e)
        {
            // The tool object only describes the TCP/IP endpoint from the settings, so the
            // connection manager can look up the serial core that belongs to it for the send
            // dialog.
            GmTool tool = new GmTool();
            tool.ConnectType = ConnectionType.TcpIp;
            tool.IpAddress = Global.settings.TcpIp.IpAddress;
            tool.IpPort = Parser.ParseInt(Global.settings.TcpIp.PortNumber);

            // The serial number prefix setting is passed on, so the dialog follows the same prefix
            // rule as SendGetTcpIp.
            Global.SendCommandDialog(Global.connectManager.GetSerialCore(tool), Constants.wrenchCommands, Global.settings.TcpIp.SerNumPrefix, null);
        }

        private ConnectEntry_Network connectEntry;
        bool initActive = false;
    }
}
