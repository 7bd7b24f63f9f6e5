/*
 * Drives the device page for a RalreTro unit: it connects over XML ports A and B, over the Open
 * Protocol port C, or over all three, depending on settings.UsedVxPorts, and then sends hand-built
 * test telegrams from its buttons. Each telegram is a Command telegram with an AT container filled
 * with tags such as PID, SID, UDR, STR, TOL and PRS, whose values come from fixed samples or from
 * the channel, program and name text boxes. Sends go through the shared vxConnection, which
 * ConnectRalreTro creates and DisconnectRalreTro closes and nulls; every send handler checks it
 * for null first and only logs when it is missing. Tags reported by the device come back through
 * VxGlobal.notifyMain and are queued onto the main window's dispatcher before their values are
 * shown. The initActive flag keeps guarded change handlers quiet while the constructor fills the
 * controls.
 */
using GuideMaster.RalreTroGui;
using SolteLor;
using MyDebug;
using AlredorBasics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using RalreTro;
using RalreTro.Telegrams;
using RalreTro.Tags;
using OpenProtocolInterpreter.Job;
using static GuideMaster.Global;
using ControllerCore766;
using ControllerCore766.OpenProtocol;
using static ControllerCore766.OpenProtocol.Mid4208;

namespace GuideMaster
{
    /// <summary>
    /// Interaction logic for RalreTro.xaml
    /// </summary>
    public partial class MenuDevices_RalreTro : UserControl
    {
        /// <summary>
        /// The instance is registered in Global before its controls exist, and initActive is raised
        /// so the handlers guarded by it ignore the changes made here; it is lowered only at the
        /// very end.
        /// </summary>
        public MenuDevices_RalreTro()
        {
            Global.menuDevicesRalreTro = this;
            initActive = true;
            InitializeComponent();

            // The host IP comes from the saved settings, while the port boxes are changed below
            // only by the porta and portb command-line arguments.
            HostIp_TextBox.Text = settings.VxHostIp;

            ipAddressManagerRalreTro = new IpAddressManager(Global.gmVxControllerRepository, HostIp_TextBox, Popup_TextBox, CustomName_TextBlock,
                UpdateDeviceStatus, menuDevices.DisconnectDevice, false);
            ipAddressManagerRalreTro.AddIpContextMenu();

            // EnableTestGui must run before the checkbox states are copied from settings below:
            // with the test GUI off it forces settings.SendKeepAlive to true and
            // ShowDataTransferXml and ShowDataTransferTel to false, so the following assignments
            // read back those forced values and the hidden checkboxes match the settings.
            EnableTestGui();

            // Parameter "porta"
            string argPorta = Basics.GetArgument(args, "porta");
            // An empty or missing argument leaves the box text unchanged.
            if (!string.IsNullOrEmpty(argPorta))
                PortA_TextBox.Text = argPorta;
            // Parameter "portb"
            string argPortb = Basics.GetArgument(args, "portb");
            if (!string.IsNullOrEmpty(argPortb))
                PortB_TextBox.Text = argPortb;

            SendKeepAlive_CheckBox.IsChecked = settings.SendKeepAlive; 
            // The combo index is the numeric value of Settings.UsedVxPort, and
            // UsedPorts_ComboBox_SelectionChanged casts the index back the same way, so the combo
            // items must follow the enum order; while initActive is true this selection does not
            // cause a disconnect.
            UsedPorts_ComboBox.SelectedIndex = (int) settings.UsedVxPorts;
            // Called without an argument, the LEDs and settings grid follow the current
            // DeviceConnected state.
            EnableVxPortLeds();
            // The debug window opens at start when DebugWindowInfo contains "true" in any letter
            // case, e.g. "True"; a null value leaves it closed.
            if (settings.DebugWindowInfo != null && settings.DebugWindowInfo.Contains("true", StringComparison.InvariantCultureIgnoreCase))
            {
                ShowDataTransfer_CheckBox.IsChecked = true;
                debugOutput.Open();
            }
            ShowDataTransferXml_CheckBox.IsChecked = settings.ShowDataTransferXml;
            ShowDataTransferTel_CheckBox.IsChecked = settings.ShowDataTransferTel;
            ShowKeepAlive_CheckBox.IsChecked = settings.ShowKeepAlive;

            // From here on, tags reported by the Vx layer are routed to NotifyFromVx.
            VxGlobal.notifyMain = new DelegateVxTag(NotifyFromVx);

            initActive = false;
        }

        /// <summary>
        /// True only while the constructor runs; the UsedPorts, PortA text and Retries handlers
        /// return early while it is set, so loading values does not disconnect the device or send
        /// controller options.
        /// </summary>
        private bool initActive;

        private void UpdateDeviceStatus()
        {
        }

        private delegate void Delegate();

        /// <summary>
        /// BeginInvoke queues UpdateGuiFromVx on the main window's dispatcher and returns without
        /// waiting, so the text blocks are written only on that dispatcher's thread, whatever
        /// thread raised the notification.
        /// </summary>
        private void NotifyFromVx(VxTag tag)
        {
            (menuMain as MainWindow).Dispatcher.BeginInvoke(new Delegate(() => UpdateGuiFromVx(tag)));
        }

        private void UpdateGuiFromVx(VxTag tag)
        {
            // Only the four tag names below change the GUI; any other tag is ignored.
            switch (tag.Name)
            {
                case "SBZ":
                    SstName_TextBlock.Text = tag.StringValue;
                    break;
                case "VEN":
                    // The vendor tag is read through the VEN type to show its FullName rather than
                    // its raw string value.
                    Vendor_TextBlock.Text = (tag as VEN).FullName;
                    break;
                case "SNR":
                    SerNum_TextBlock.Text = tag.StringValue;
                    break;
                case "VNR":
                    Version_TextBlock.Text = tag.StringValue;
                    break;
            }
        }

        /// <summary>
        /// Verbindung zum RalreTro herstellen
        /// </summary>
        /// <returns>Erfolg</returns>
        public bool ConnectRalreTro()
        {
            string hostname = HostIp_TextBox.Text;
            int portA = Parser.ParseInt(PortA_TextBox.Text);
            int portB = Parser.ParseInt(PortB_TextBox.Text);
            // Port B defaults to port A plus 10 when it parses to 0, e.g. A 4545 gives B 4555;
            // with port A at 0 this yields 10, and the zero check below still rejects the
            // connection because port A is 0.
            if(portB == 0)
                portB = portA + 10;
            MyDebug.MyDbg.WriteLine("ConnectToRalreTro_Click()...");
            // The connection object is created before any check, so the port-C block can drive its
            // LEDs even when ports A and B are not used; the constructor takes port B before port
            // A.
            vxConnection = new VxConnection(hostname, portB, hostname, portA);

            // Ports A and B are opened only in modes AB and ABC; in mode C the IP and port checks
            // below are skipped.
            if (settings.UsedVxPorts == Settings.UsedVxPort.AB || settings.UsedVxPorts == Settings.UsedVxPort.ABC)
            {
                // neue Verbindung zum RalreTro herstellen
                if (!IpAddressManager.CheckIpAddress(hostname, true))
                {
                    // A host rejected by CheckIpAddress fails before the connecting status is
                    // shown and before Open is called.
                    menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, GetLoc("Device_ConnectionFailed"));
                    return false;
                }

                menuDevices.SetDeviceStatusLive(MenuDevices.DeviceStatusColor.Black, GetLoc("Device_Connect_Connecting"));
                if (portA == 0 || portB == 0)
                {
                    menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, GetLoc("Device_ConnectionFailed"));
                    return false;
                }
                // On failure the connection is dropped and the info cleared, which leaves
                // vxConnection null, so the send buttons only log.
                if (! vxConnection.Open())
                {
                    MyDebug.MyDbg.WriteLine(ConsoleColor.Red, "  OpenConnection() failed");
                    vxConnection = null;
                    ClearInfos();
                    menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, GetLoc("Device_ConnectionFailed"));
                    return false;
                }
                else
                    MyDebug.MyDbg.WriteLine(ConsoleColor.Green, "  opened connection on PortA and PortB");
            }

            // TCP-Port C for RalreTro
            if (settings.UsedVxPorts == Settings.UsedVxPort.C || settings.UsedVxPorts == Settings.UsedVxPort.ABC)
            {
                // The port-C LED shows Try while opening, then Fail or Tcp depending on the
                // outcome.
                vxConnection.ledConnectC.Mode = Led.Status.Try;
                // Port C uses the fixed commandPortNumber constant, not the port text boxes.
                const int port = ControllerCore766.Constants.commandPortNumber;
                // A new ConnectionRepository for the host and port C replaces the previous one on
                // every connect attempt, even when the open then fails.
                connectionRepository = new ConnectionRepository(hostname, port);
                if (! OpenProtocol.OpenConnection(hostname, port))
                {
                    vxConnection.ledConnectC.Mode = Led.Status.Fail;
                    MyDebug.MyDbg.WriteLine(ConsoleColor.Red, "  OpenConnection() failed");
                    // Ports A and B opened above are closed again, the device counts as not connected.
                    vxConnection.Close();
                    vxConnection = null;
                    ClearInfos();
                    menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, GetLoc("Device_ConnectionFailed"));
                    return false;
                }
                else
                    vxConnection.ledConnectC.Mode = Led.Status.Tcp;
                MyDebug.MyDbg.WriteLine(ConsoleColor.Green, "  opened connection on PortC");
            }

            menuDevices.SetButtonStatusConnected(true); // Connect-Button umbenennen
            // Reached only when every port the mode requires has opened; passing true explicitly
            // enables the settings grid in modes ABC and C without depending on DeviceConnected.
            EnableVxPortLeds(true);
            return true;
        }

        public void DisconnectRalreTro()
        {
            // Precondition: vxConnection is non-null, i.e. ConnectRalreTro has created it. The Open
            // Protocol link is closed before the XML connection is closed and dropped.
            OpenProtocol.CloseConnection();
            vxConnection.ledConnectC.Mode = Led.Status.None;
            vxConnection.Close();
            vxConnection = null;
            ClearInfos();

            menuDevices.SetButtonStatusConnected(false); // Connect-Button umbenennen
            menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.PaleRed, GetLoc("Device_NotConnected"));

            // Besides ClearInfos, the device info text blocks are blanked here and the LEDs and
            // settings grid are set for the disconnected state.
            SstName_TextBlock.Text = "";
            Vendor_TextBlock.Text = "";
            SerNum_TextBlock.Text = "";
            Version_TextBlock.Text = "";
            License_TextBlock.Text = "";
            EnableVxPortLeds(false);

            Timeout_TextBox.Text = "";
            Retries_ComboBox.SelectedIndex = -1;
        }

        public void UpdateInfoBox()
        {
        }

        /// <summary>
        /// die Buttons zum Testen ein- oder ausblenden
        /// </summary>
        public void EnableTestGui()
        {
            // Test mode shows the right-hand test panel, the diagnostic checkboxes and the main
            // window's big number; otherwise they are hidden and their settings are forced, so
            // hidden options cannot stay at other values: keep-alive on, XML and telegram display
            // off.
            if (settings.EnableRalreTroTestGui)
            {
                Right_Border.Visibility = Visibility.Visible;
                SendKeepAlive_CheckBox.Visibility = Visibility.Visible;
                ShowDataTransferXml_CheckBox.Visibility = Visibility.Visible;
                ShowDataTransferTel_CheckBox.Visibility = Visibility.Visible;
                menuMain.BigNumber_TextBlock.Visibility = Visibility.Visible;
            }
            else
            {
                Right_Border.Visibility = Visibility.Collapsed;
                SendKeepAlive_CheckBox.IsChecked = true;
                settings.SendKeepAlive = true;
                SendKeepAlive_CheckBox.Visibility = Visibility.Collapsed;
                ShowDataTransferXml_CheckBox.IsChecked = false;
                settings.ShowDataTransferXml = false;
                ShowDataTransferXml_CheckBox.Visibility = Visibility.Collapsed;
                ShowDataTransferTel_CheckBox.IsChecked = false;
                settings.ShowDataTransferTel = false;
                ShowDataTransferTel_CheckBox.Visibility = Visibility.Collapsed;
                menuMain.BigNumber_TextBlock.Visibility = Visibility.Collapsed;
            }
        }

        private void ReadFixValuesAndUpdateGui()
        {
        }

        private void ReadVariableValuesAndUpdateGui()
        {
        }

        public void ClearInfos()
        {
        }

        #region Buttons

        private void Test_Button_Click(object sender, RoutedEventArgs e)
        {
            // Only logs an SSC tag built from a bit value; nothing is sent.
            MyDebug.MyDbg.WriteLine(new SSC((SSC.SscBits) 5));
        }

        private void KeepAlive_Button_Click(object sender, RoutedEventArgs e)
        {
            MyDebug.MyDbg.WriteLine("KeepAlive_Button_Click()");
            // The keep-alive telegram goes straight to distantConnection.Send instead of through
            // SendGetDistant, so both vxConnection and its distantConnection must exist.
            VxTelegram tel = new Tel_KeepAlive();
            MyDebug.MyDbg.WriteLine($"XmlHeader: {tel.Header}");
            if (vxConnection == null || vxConnection.distantConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
                vxConnection.distantConnection.Send(tel);
        }

        private void Init_Button_Click(object sender, RoutedEventArgs e)
        {
            // The telegram is logged even without a connection, so its XML can be inspected
            // offline.
            Tel_Init tel = new Tel_Init();
            MyDebug.MyDbg.WriteLine($"XML-Ergebnis für {tel.Name}:\n{tel}");
            if (vxConnection == null )
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            vxConnection.SendGetDistant(tel);
        }

        private void Init_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            // Tooltip handlers build a fresh telegram each time the tooltip opens and only display
            // its container; nothing is sent.
            Tel_Init tel = new Tel_Init();
            (sender as Button).ToolTip = tel.container;
        }

        private void SendKeepAlive_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            // IsChecked is a nullable bool, and the cast assumes a two-state checkbox.
            settings.SendKeepAlive = (bool)cb.IsChecked;
        }

        private VxTelegram GetWorkPiece()
        {
            // Fixed sample values; each call creates and logs a new PID.
            PID pid = new PID("Bezeichnung", "ID-1", "Steuercode");
            MyDebug.MyDbg.WriteLine(pid);

            // Every command built in this control is a Command telegram with an AT container, and
            // tags are added in call order.
            VxTelegram tel = new VxTelegram(VxHeader.MessageType.Command, VxTelegram.ContainerType.AT);
            tel.AddTag(pid);
            return tel;
        }

        private void WorkPiece_Button_Click(object sender, RoutedEventArgs e)
        {
            VxTelegram tel = GetWorkPiece();
            if (vxConnection == null || vxConnection.distantConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            vxConnection.SendGetDistant(tel);
        }

        private void WorkPiece_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            (sender as Button).ToolTip = GetWorkPiece().container;
        }

        private VxTelegram GetScrewCase()
        {
            // Fixed sample values, built and logged anew on each call, exactly as in GetWorkPiece.
            SID sid= new SID("Sitzbank", "47a", "123456");
            MyDebug.MyDbg.WriteLine(sid);

            VxTelegram tel = new VxTelegram(VxHeader.MessageType.Command, VxTelegram.ContainerType.AT);
            tel.AddTag(sid);
            return tel;
        }

        private void ScrewCase_Button_Click(object sender, RoutedEventArgs e)
        {
            VxTelegram tel = GetScrewCase();
            if (vxConnection == null || vxConnection.distantConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            vxConnection.SendGetDistant(tel);
        }

        private void ScrewCase_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            (sender as Button).ToolTip = GetScrewCase().container;
        }

        private void GetDataButton_Click(object sender, RoutedEventArgs e)
        {
            // One request with every flag set except ucn; counter data has its own button that
            // sets ucn alone.
            UDR udr = new UDR(
                uwi: true, usi: true, upi: true, ugi: true, ucn: false, uid: true, urs: true);
            VxTelegram tel = new VxTelegram(VxHeader.MessageType.Command, VxTelegram.ContainerType.AT);
            tel.AddTag(udr);
            MyDebug.MyDbg.WriteLine(udr);

            if (vxConnection == null || vxConnection.distantConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            vxConnection.SendGetDistant(tel);
        }

        private void GetData_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            Button bu = sender as Button;
            UDR udr = new UDR(
                uwi: true, usi: true, upi: true, ugi: true, ucn: false, uid: true, urs: true);
            VxTelegram tel = new VxTelegram(VxHeader.MessageType.Command, VxTelegram.ContainerType.AT);
            tel.AddTag(udr);
            // The tooltip shows only the UDR tag; the telegram built here is not used.
            bu.ToolTip = udr;
        }

        private void GetDataButtonUCN_Click(object sender, RoutedEventArgs e)
        {
            // Only ucn is passed, so every other flag takes the default parameter value of the UDR
            // constructor.
            UDR udr = new UDR(
                ucn: true);
            VxTelegram tel = new VxTelegram(VxHeader.MessageType.Command, VxTelegram.ContainerType.AT);
            tel.AddTag(udr);
            MyDebug.MyDbg.WriteLine(udr);

            if (vxConnection == null || vxConnection.distantConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            vxConnection.SendGetDistant(tel);
        }

        private void GetDataUCN_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            Button bu = sender as Button;
            UDR udr = new UDR(
                ucn: true);
            VxTelegram tel = new VxTelegram(VxHeader.MessageType.Command, VxTelegram.ContainerType.AT);
            tel.AddTag(udr);
            bu.ToolTip = $"Zählerstände abfragen (CNT)\n{udr}";
        }

        private void GetDataButtonUST_Click(object sender, RoutedEventArgs e)
        {
            // Same pattern as the UCN request, with only ust passed.
            UDR udr = new UDR(
                ust: true);
            VxTelegram tel = new VxTelegram(VxHeader.MessageType.Command, VxTelegram.ContainerType.AT);
            tel.AddTag(udr);
            MyDebug.MyDbg.WriteLine(udr);

            if (vxConnection == null || vxConnection.distantConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            vxConnection.SendGetDistant(tel);
        }

        private void GetDataUST_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            Button bu = sender as Button;
            UDR udr = new UDR(
                ust: true);
            VxTelegram tel = new VxTelegram(VxHeader.MessageType.Command, VxTelegram.ContainerType.AT);
            tel.AddTag(udr);
            bu.ToolTip = udr;
        }

        private void ShowDataTransfer_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            // This box opens or closes the debug output window directly and is not stored in
            // settings, whereas the XML, telegram and keep-alive boxes below only store their flag
            // in settings.
            MyDebug.MyDbg.WriteLine("ShowDebug_CheckBox_Click()");
            CheckBox cb = (CheckBox)sender;
            if ((bool)cb.IsChecked)
                debugOutput.Open();
            else
                debugOutput.Close();
        }

        private void ShowDataTransferXml_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            settings.ShowDataTransferXml = (bool)cb.IsChecked;
        }

        private void ShowDataTransferTel_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            settings.ShowDataTransferTel = (bool)cb.IsChecked;
        }

        private void ShowKeepAlive_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox cb = (CheckBox)sender;
            settings.ShowKeepAlive = (bool)cb.IsChecked;
        }

        private void UsedPorts_ComboBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignored while the constructor sets the initial index; otherwise the device is
            // disconnected before the mode changes, so a connection opened under the old mode is
            // not kept under the new one.
            if (initActive) return;
            menuDevices.DisconnectDevice();
            ComboBox cb = (ComboBox)sender;
            settings.UsedVxPorts = (Settings.UsedVxPort) cb.SelectedIndex;
            EnableVxPortLeds();
        }

        private void EnableVxPortLeds(bool? connected = null)
        {
            // DeviceConnected is read only when no explicit state is passed.
            if (connected == null)
                connected = DeviceConnected;
            // The settings grid is enabled only when port C is in use and connected: mode ABC with
            // connected true gives enabled, while mode AB always gives disabled. A mode outside
            // these three leaves every control as it was.
            switch (settings.UsedVxPorts)
            {
                case Settings.UsedVxPort.AB:
                    PortALed.IsEnabled = true; ActiveALed.IsEnabled = true;
                    PortBLed.IsEnabled = true; ActiveBLed.IsEnabled = true;
                    PortCLed.IsEnabled = false; ActiveCLed.IsEnabled = false;
                    Settings_Grid.IsEnabled = false;
                    break;
                case Settings.UsedVxPort.ABC:
                    PortALed.IsEnabled = true; ActiveALed.IsEnabled = true;
                    PortBLed.IsEnabled = true; ActiveBLed.IsEnabled = true;
                    PortCLed.IsEnabled = true; ActiveCLed.IsEnabled = true;
                    Settings_Grid.IsEnabled = (bool) connected;
                    break;
                case Settings.UsedVxPort.C:
                    PortALed.IsEnabled = false; ActiveALed.IsEnabled = false;
                    PortBLed.IsEnabled = false; ActiveBLed.IsEnabled = false;
                    PortCLed.IsEnabled = true; ActiveCLed.IsEnabled = true;
                    Settings_Grid.IsEnabled = (bool) connected;
                    break;
            }
        }

        private void MidError_Button_Click(object sender, RoutedEventArgs e)
        {
            // This is the same start tag that Start1 builds for channel 1.
            VxTag element = new STR(true, 1);
            VxTelegram tel = new VxTelegram(VxHeader.MessageType.Command, VxTelegram.ContainerType.AT);
            tel.AddTag(element);
            MyDebug.MyDbg.WriteLine(element);

            if (vxConnection == null || vxConnection.distantConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            // The MID count on the distant connection is reset to 2 before the telegram is sent.
            vxConnection.distantConnection.ResetMidCount(2);
            vxConnection.SendGetDistant(tel);
        }

        private void MidError_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
        }

        private VxTelegram GetRevError()
        {
            VxTag element = new STR(true, 1);
            VxTelegram tel = new VxTelegram(VxHeader.MessageType.Command, VxTelegram.ContainerType.AT);
            tel.AddTag(element);
            // The header's REV is overwritten after the tag is added, replacing the value the
            // constructor set with 202.
            tel.Header.REV = 202;
            return tel;
        }

        private void RevError_Button_Click(object sender, RoutedEventArgs e)
        {
            VxTelegram tel = GetRevError();
            if (vxConnection == null || vxConnection.distantConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            vxConnection.SendGetDistant(tel);
        }

        private void RevError_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            (sender as Button).ToolTip = $"{GetRevError().Header}\n{GetRevError().container}";
        }

        private VxTelegram GetPnrError()
        {
            VxTag element = new STR(true, 1);
            VxTelegram tel = new VxTelegram(VxHeader.MessageType.Command, VxTelegram.ContainerType.AT);
            tel.AddTag(element);
            // The PNR is looked up in the container's element list, and its Version is set to 22
            // only if the container holds one; otherwise the plain start telegram is returned.
            PNR pnr = tel.container.elementList.FirstOrDefault(x => x.Name == "PNR") as PNR;
            if (pnr != null)
                pnr.Version = 22;
            return tel;
        }

        private void PnrError_Button_Click(object sender, RoutedEventArgs e)
        {
            VxTelegram tel = GetPnrError();
            if (vxConnection == null || vxConnection.distantConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            vxConnection.SendGetDistant(tel);
        }

        private void PnrError_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            (sender as Button).ToolTip = GetPnrError().container;
        }

        private void TimePlus_Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private void TimeMinus_Button_Click(object sender, RoutedEventArgs e)
        {
        }

        private VxTelegram GetTighten1()
        {
            VxTelegram tel = new VxTelegram(VxHeader.MessageType.Command, VxTelegram.ContainerType.AT);
            // Tag order: SYN with the current local time, PID, SID, the PRS from the program
            // boxes, and last a release TOL from the channel box when GetTOL returns one.
            tel.AddTag(new SYN(DateTime.Now));
            PID pid = new PID("T5", "123456789");
            tel.AddTag(pid);
            SID sid = new SID("Gelenkwelle", "SF036");
            tel.AddTag(sid);
            tel.AddTag(GetPRS());
            if (GetTOL(true) is TOL tol)
                tel.AddTag(tol);
            return tel;
        }

        private void Tighten1_Button_Click(object sender, RoutedEventArgs e)
        {
            VxTelegram tel = GetTighten1();
            if (vxConnection == null || vxConnection.distantConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            vxConnection.SendGetDistant(tel);
        }

        private void Tighten1_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            (sender as Button).ToolTip = GetTighten1().container;
        }


        private void PortA_TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (initActive) return;
            TextBox tb = (TextBox)sender;
            if (string.IsNullOrEmpty(PortB_TextBox.Text))
            {
                // Only a hint while port B is empty. It shows the port B that ConnectRalreTro will
                // use, e.g. A 4545 shows 4555.
                PortB_TextBox.HintText = (Parser.ParseInt(tb.Text) + 10).ToString();
            }
        }

        #region Lock

        private void LockNew_Button_Click(object sender, RoutedEventArgs e)
        {
            // Lock requests pass release false; Unlock and UnlockForce pass true, and UnlockForce
            // also sets force.
            VxTelegram tel = CreateLock(false);
            MyDebug.MyDbg.WriteLine($"XML-Ergebnis für {tel.Name}:\n{tel}");
            if (vxConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            vxConnection.SendGetDistant(tel);
        }

        private void LockNew_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            Button bu = sender as Button;
            VxTelegram tel = CreateLock(release: false);
            bu.ToolTip = tel.container;
        }

        private void Unlock_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            Button bu = sender as Button;
            VxTelegram tel = CreateLock(true);
            bu.ToolTip = tel.container;
        }
        private void UnlockForce_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            Button bu = sender as Button;
            VxTelegram tel = CreateLock(release: true, force: true);
            bu.ToolTip = "erzwungenes Freigeben\n" + tel.container;
        }

        private void Unlock_Button_Click(object sender, RoutedEventArgs e)
        {
            VxTelegram tel = CreateLock(true);
            MyDebug.MyDbg.WriteLine($"XML-Ergebnis für {tel.Name}:\n{tel}");
            if (vxConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            vxConnection.SendGetDistant(tel);
        }

        private void UnlockForce_Button_Click(object sender, RoutedEventArgs e)
        {
            VxTelegram tel = CreateLock(true, true);
            MyDebug.MyDbg.WriteLine($"XML-Ergebnis für {tel.Name}:\n{tel}");
            if (vxConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            vxConnection.SendGetDistant(tel);
        }

        private VxTelegram CreateLock(bool release, bool force = false)
        {
            VxTelegram tel = new VxTelegram(VxHeader.MessageType.Command, VxTelegram.ContainerType.AT);
            // A TOL is added only when GetTOL returns one; if the channel box holds text but no
            // number that parses, the telegram goes out with an empty container.
            if (GetTOL(release, force) is TOL tol)
                tel.AddTag(tol);
            return tel;
        }

        private TOL GetTOL(bool release, bool force = false)
        {
            // Spaces are removed before splitting, so "1, 2" becomes "1,2".
            string chString = Channel_TextBox.Text.Replace(" ", "");
            TOL tol = null;
            if (string.IsNullOrEmpty(chString))
            {
                // Empty channel text yields a single TOL with channel -1.
                tol = new TOL(release, -1, force);
            }
            else
            {
                // Each parsed entry replaces the previous TOL, so "1,2" results in channel 2 only;
                // entries that fail to parse are skipped, and if none parse the result stays null.
                foreach (string s in chString.Split(','))
                {
                    if (Parser.ParseInt(s, out int ch))
                        tol = new TOL(release, ch, force);
                }
            }
            return tol;
        }
        #endregion

        private void Start1_Button_Click(object sender, RoutedEventArgs e)
        {
            if (vxConnection == null || vxConnection.distantConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            vxConnection.SendGetDistant(GetStartStopTelegram(true));
        }

        private void Start1_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            (sender as Button).ToolTip = GetStartStopTelegram(true).container;
        }

        private void Stop1_Button_Click(object sender, RoutedEventArgs e)
        {
            if (vxConnection == null || vxConnection.distantConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            vxConnection.SendGetDistant(GetStartStopTelegram(false));
        }

        private void Stop1_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            (sender as Button).ToolTip = GetStartStopTelegram(false).container;
        }

        private VxTelegram GetStartStopTelegram(bool b)
        {
            VxTelegram tel = new VxTelegram(VxHeader.MessageType.Command, VxTelegram.ContainerType.AT);
            List<int> chl = GetChannels();
            // Empty or unparsable channel text sends one STR without a channel; otherwise there is
            // one STR per listed channel, e.g. "1,3" gives two tags, for channels 1 and 3.
            if (chl.Count == 0)
            {
                tel.AddTag(new STR(b));
            }
            else
            {
                foreach (int ch in chl)
                {
                    tel.AddTag(new STR(b, ch));
                }
            }

            return tel;
        }

        private List<int> GetChannels()
        {
            string chString = Channel_TextBox.Text.Replace(" ", "");
            List<int> chl = new List<int>();
            if (!string.IsNullOrEmpty(chString))
            {
                foreach (string s in chString.Split(','))
                {
                    // Entries that fail to parse are dropped and duplicates are kept, so "1,1"
                    // gives two entries.
                    if (Parser.ParseInt(s, out int ch))
                    {
                        chl.Add(ch);
                    }
                }
            }
            return chl;
        }

        private void RetriesCombo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initActive) return;
            ComboBox cb = (ComboBox)sender;
            MyDebug.MyDbg.WriteLine($"cb.SelectedValue: {cb.SelectedValue}");
            // The combo's index, not its displayed value, is sent as the error-retries option
            // through the controller menu.
            menuDevicesController.SendControllerOption(SettingsEntry.ErrorRetries, cb.SelectedIndex);
        }

        private void TimeoutTextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // A failed TryParse leaves timeoutInMillis at 0, so empty or non-numeric text sends 0.
            int.TryParse(((TextBox)sender).Text, out int timeoutInMillis);
            menuDevicesController.SendControllerOption(SettingsEntry.TimeoutResult, timeoutInMillis);
        }

        #region PRS

        /// <summary>
        /// Select a PRS
        /// </summary>
        private void SelectProgram_Button_Click(object sender, RoutedEventArgs e)
        {
            // The box contents are read when the button is clicked, not when the tooltip was
            // shown.
            SendPrs(GetPRS());
        }

        private void SendPrs(PRS prs)
        {
            VxTelegram tel = new VxTelegram(VxHeader.MessageType.Command, VxTelegram.ContainerType.AT);
            tel.AddTag(prs);
            MyDebug.MyDbg.WriteLine(prs);
            if (vxConnection == null || vxConnection.distantConnection == null)
            {
                MyDebug.MyDbg.WriteLine("no xmlConnection");
                return;
            }
            vxConnection.SendGetDistant(tel);
        }

        private void SelectProgram_ToolTip_Opening(object sender, ToolTipEventArgs e)
        {
            (sender as Button).ToolTip = GetPRS().ToString();
        }

        private PRS GetPRS()
        {
            int? ch = null;
            string name = null;
            string stamp = null;

            // The program set and SIO values come from Parser.ParseInt of their boxes.
            int pset = Parser.ParseInt(Pset_TextBox.Text);
            int sio = Parser.ParseInt(SIO_TextBox.Text);
            // The whole channel box is parsed here as one number, unlike GetChannels and GetTOL,
            // which split on commas; when this parse fails, knr is passed as null.
            bool okCh = Parser.ParseInt(Channel_TextBox.Text, out int channelparsed);
            // Empty name or number boxes give null, so tap and tnr are passed as null rather than
            // as empty strings.
            if (!string.IsNullOrEmpty(Name_TextBox.Text))
                name = Name_TextBox.Text;
            if (!string.IsNullOrEmpty(Number_TextBox.Text))
                stamp = Number_TextBox.Text;
            if (okCh)
                ch = channelparsed;

            return new PRS(pset, sio, knr: ch, tap: name, tnr: stamp);
        }
        #endregion        
        #endregion
    }
}
