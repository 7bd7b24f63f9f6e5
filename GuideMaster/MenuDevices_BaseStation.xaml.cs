/*
 * A WPF control that connects to an RF base station or RF module through the shared
 * Global.serialCore, shows the device's fixed and adjustable settings, and writes user changes
 * back as device commands. ConnectBaseStation sets up and opens the link, rejects other device
 * types, then fills the controls with ReadFixValuesAndUpdateGui and
 * ReadVariableValuesAndUpdateGui. The second read sets currentModuleVariant, which later decides
 * whether the "^L" strings are sent on connect and disconnect and which variant the firmware
 * updater receives. The initActive flag keeps the power, zone and encryption handlers from sending
 * commands while the constructor fills the controls. A firmware update takes two steps: selecting
 * and preparing a file, then running it.
 */
using MyDebug;
using MsgBoxDialog;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace GuideMaster
{
    public partial class MenuDevices_BaseStation : UserControl
    {
        /// <summary>
        /// True only while the constructor runs; the power, zone and encryption handlers return at
        /// once while it is set, so filling the combos does not send commands.
        /// </summary>
        private bool initActive;
        /// <summary>
        /// Set only by ReadVariableValuesAndUpdateGui and reset to Unkonwn on disconnect; any value
        /// other than V5_NoAES, including the initial Unkonwn, causes the "^L" strings to be sent.
        /// </summary>
        private ModuleVariant currentModuleVariant;
        /// <summary>
        /// Created by SelectUpdateFile_Click and consumed and set back to null by DoUpdate_Click;
        /// null means no prepared update.
        /// </summary>
        private RfUpdater updater;

        private delegate void DelegateUpdater();

        public enum ModuleVariant
        {
            Unkonwn = 0,
            V5_NoAES = 1,
            V6_AES = 2,
        }

        public MenuDevices_BaseStation()
        {
            // Must come before EnableGui, which reaches this control through
            // Global.menuDevicesBaseStation rather than through this.
            Global.menuDevicesBaseStation = this;

            initActive = true;

            InitializeComponent();

            UpdateZoneCombo();
            // UpdateRFValues indexes items 0 and 7, so the TransmissionPower combo must already
            // hold at least eight items from the XAML.
            UpdateRFValues();

            EncryptionNotAvailable_StackPanel.Visibility = Visibility.Hidden;
            Enabled_CheckBox.IsChecked = false;

            EnableGui(false);

            DeviceInfoTitle_TextBlock.Text = GetCurrentDeviceName();

            initActive = false;
        }

        /// <summary>
        /// Returns true only if the serial connection opens and the device reports one of the two
        /// RF gateway types; on either failure it sets a red status and clears the fields.
        /// </summary>
        public bool ConnectBaseStation()
        {
            Global.ShowBusyPointer();

            Global.serialCore.ConnectRetries = 1;
            // A base-station connection selects the Wrench group; any other selected connection
            // type selects GatewayOrRfModule.
            Global.serialCore.DeviceGroupMembers = (Global.menuDevices.GetSelectedConnectionType() == ConnectionType.BaseStation) ? TalriZo.SerialCore.Device_Group_Member.Wrench : TalriZo.SerialCore.Device_Group_Member.GatewayOrRfModule;
            Global.serialCore.Timeout = 1000;

            bool result = Global.serialCore.Connect();

            SoftwareUpdateStatus_TextBlock.Text = "";

            Global.ShowNormalPointer();
            
            if (!result)
            {
                Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, Global.GetLoc("Device_ConnectionFailed"));
                ClearInfos();
                return false;
            }

            MyDbg.WriteLine(string.Format("+++++++++++++++ Device: {0}", Global.serialCore.ConnectedDevice));

            if ((Global.serialCore.ConnectedDevice != TalriZo.SerialCore.ConnectedDeviceType.RFgatewayOrRFbasestation) &&
                (Global.serialCore.ConnectedDevice != TalriZo.SerialCore.ConnectedDeviceType.RFgatewayOrRFmodule))
            {
                // The port was opened by Connect, so it is closed again before the non-RF device
                // is rejected.
                Global.serialCore.Disconnect();
                
                Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, Global.GetLoc("Device_ConnectionFailed_NotBase"));
                ClearInfos();
                return false;
            }
            else
            {
                Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.PaleGreen, Global.GetLoc("Device_ConnectedWith") + " " + GetCurrentDeviceName());
                UpdateInfoBox();
            }

            Global.menuDevices.SetButtonStatusConnected(true);
            PortInfo.Text = Global.serialCore.PortName;

            // The control is enabled before the reads so their results land in active controls.
            EnableGui(true);
            ReadFixValuesAndUpdateGui();

            // Must run before the variant check below, because it sets currentModuleVariant from
            // the KC query: if KC succeeds the variant is V6_AES and "^L1" is sent, otherwise
            // V5_NoAES and nothing is sent.
            ReadVariableValuesAndUpdateGui();

            if (currentModuleVariant != ModuleVariant.V5_NoAES)
            {
                Global.SendGet("^L1");
            }

            Global.DeviceConnected = true;

            Global.menuSequences.UpdateAppendSendButtons();

            return true;
        }

        public void DisconnectBaseStation()
        {
            // The send-and-close step must come first: it reads currentModuleVariant, which the UI
            // reset then sets back to Unkonwn.
            IntDisconnectBaseStation();

            IntUpdateAfterDisconnect();
        }

        private void IntDisconnectBaseStation()
        {
            if (currentModuleVariant != ModuleVariant.V5_NoAES)
            {
                Global.SendGet("^L0");
            }

            Global.serialCore.Disconnect();

            EncryptionNotAvailable_StackPanel.Visibility = Visibility.Hidden;
        }
        private void IntUpdateAfterDisconnect()
        {
            currentModuleVariant = ModuleVariant.Unkonwn;

            UpdateInfoBox();
            EnableGui(false);
            ClearInfos();

            SoftwareUpdateStatus_TextBlock.Text = "";
        }

        /// <summary>
        /// Any connection type other than BaseStation or RfModule produces the combined "base
        /// station/RF module" label.
        /// </summary>
        public string GetCurrentDeviceName()
        {
            string deviceName = "";

            switch (Global.menuDevices.GetSelectedConnectionType())
            {
                case ConnectionType.BaseStation:
                    deviceName = Global.GetLoc("Device_BaseStation");
                    break;

                case ConnectionType.RfModule:
                    deviceName = Global.GetLoc("Device_RfModule");
                    break;

                default:
                    deviceName = Global.GetLoc("Device_BaseStation") + "/" + Global.GetLoc("Device_RfModule");
                    break;
            }

            return deviceName;
        }

        public void UpdateInfoBox()
        {
            DeviceInfoTitle_TextBlock.Text = Global.GetLoc("Device_Title_InfoAbout") + " " + GetCurrentDeviceName();

            // The paired-wrench serial number is shown only when an RF module is connected, and is
            // hidden for every other ConnectedDevice value.
            Visibility pairedWrenchInfosVisibility = (Global.serialCore.ConnectedDevice == TalriZo.SerialCore.ConnectedDeviceType.RFgatewayOrRFmodule) ? Visibility.Visible : Visibility.Hidden;

            PairedSerNumPre_TextBlock.Visibility = pairedWrenchInfosVisibility;
            PairedSerNum_TextBlock.Visibility = pairedWrenchInfosVisibility;
        }

        /// <summary>
        /// Appends a region tag by frequency band: 868 gives " (EU)", 915 gives " (US)", and
        /// anything below 800 or from 1000 up gives an empty string.
        /// </summary>
        private string GetFrequencyInfo(double freq)
        {
            if (freq < 800) return "";
            else if (freq < 900) return " (EU)";
            else if (freq < 1000) return " (US)";
            else return "";
        }
        private void EnableGui(bool enable)
        {
            // Enables or disables the whole control, so every child control follows this state.
            if (enable)
            {
                Global.menuDevicesBaseStation.IsEnabled = true;
            }
            else
            {
                Global.menuDevicesBaseStation.IsEnabled = false;
            }
        }
        /// <summary>
        /// Runs two independent queries, MC and ID; if one fails, the other can still fill its
        /// fields, and a failed MC leaves PairedSerNum_TextBlock unchanged.
        /// </summary>
        private void ReadFixValuesAndUpdateGui()
        {
            MyDbg.WriteLine("trying to send ^");

            TalriZo.Command__MC cmd = new TalriZo.Command__MC(Global.serialCore);

            if (cmd.ExecuteCommand())
            {
                MyDbg.WriteLine("success");

                FrequencyInfo.Text = string.Format("{0} MHz{1}", cmd.FrequencyMHz, GetFrequencyInfo(cmd.FrequencyMHz));
                // The build revision is appended only when it differs from "000"; for example,
                // revision "012" gives "<date> (012)".
                SoftwareInfo.Text = cmd.BuildDate.ToShortDateString() + ((cmd.BuildRevision != "000") ? " (" + cmd.BuildRevision + ")" : "");
                PairedSerNum_TextBlock.Text = cmd.WrenchSerialNumber.ToString();
            }
            else
            {
                FrequencyInfo.Text = "-";
                SoftwareInfo.Text = "-";
            }

            MyDbg.WriteLine("trying to send ^USN");

            TalriZo.Command__ID cmd_id = new TalriZo.Command__ID(Global.serialCore);

            if (cmd_id.ExecuteCommand())
            {
                MyDbg.WriteLine("success");

                // The hardware id is also stored globally; it becomes null when the ID query
                // fails.
                Global.currentDeviceHardwareId = cmd_id.HardwareId;
                HardwareId.Text = cmd_id.HardwareId;
            }
            else
            {
                Global.currentDeviceHardwareId = null;
                HardwareId.Text = "-";
            }
        }
        /// <summary>
        /// Queries power, zone, status LED and encryption key state in turn; each failure clears
        /// and disables only its own control, so a partly supported device still shows the rest.
        /// </summary>
        private void ReadVariableValuesAndUpdateGui()
        {
            bool result;

            MyDbg.WriteLine("Sendeleistung auslesen...");

            TalriZo.Command__TP cmd_tp = new TalriZo.Command__TP(Global.serialCore);
            MyDbg.WriteLine("sending '" + cmd_tp.CommandString + "'");
            result = cmd_tp.ExecuteCommand();
            MyDbg.WriteLine(string.Format("success:  {0}", result));
            MyDbg.WriteLine("received '" + cmd_tp.ResultString + "'");
            MyDbg.WriteLine(string.Format("received '{0}'", cmd_tp.Power));
            if (result)
            {
                // The device reports power as 1 to 8, and the combo index is power minus one; for
                // example, power 3 selects index 2. TransmissionPower_SelectionChanged applies the
                // reverse mapping.
                TransmissionPower.SelectedIndex = cmd_tp.Power - 1;
                TransmissionPower.IsEnabled = true;
            }
            else
            {
                TransmissionPower.SelectedIndex = -1;
                TransmissionPower.IsEnabled = false;
            }

            MyDbg.WriteLine("Zonen auslesen...");

            // MC is queried again here, this time for zone support and addresses.
            TalriZo.Command__MC cmd_mc = new TalriZo.Command__MC(Global.serialCore);
            result = cmd_mc.ExecuteCommand();
            if (result && cmd_mc.ZonesSupported)
            {
                // Index 0 is the "unset" item added by UpdateZoneCombo; it stays selected when the
                // connected device is neither RF type.
                int zoneIndexToSelect = 0;
                if (Global.serialCore.ConnectedDevice == TalriZo.SerialCore.ConnectedDeviceType.RFgatewayOrRFbasestation)
                {
                    zoneIndexToSelect = TalriZo.Zones.GetZone(cmd_mc.HardwareAddress, cmd_mc.RfModuleAddress);
                }
                else if (Global.serialCore.ConnectedDevice == TalriZo.SerialCore.ConnectedDeviceType.RFgatewayOrRFmodule)
                {
                    zoneIndexToSelect = TalriZo.Zones.GetZone(cmd_mc.HardwareAddress);
                }

                Zone_ComboBox.SelectedIndex = zoneIndexToSelect;
                Zone_ComboBox.IsEnabled = true;
            }
            else
            {
                Zone_ComboBox.SelectedIndex = -1;
                Zone_ComboBox.IsEnabled = false;
            }

            TalriZo.Command__LS cmd_ls = new TalriZo.Command__LS(Global.serialCore);
            result = cmd_ls.ExecuteCommand();
            if (result)
            {
                StatusLed_CheckBox.IsEnabled = true;
                StatusLed_CheckBox.IsChecked = cmd_ls.Enabled;
            }
            else
            {
                StatusLed_CheckBox.IsEnabled = false;
                StatusLed_CheckBox.IsChecked = false;
            }

            TalriZo.Command__KC cmd_kc = new TalriZo.Command__KC(Global.serialCore);
            result = cmd_kc.ExecuteCommand();
            if (result)
            {
                Enabled_CheckBox.IsChecked = cmd_kc.Enabled;
                Encryption_StackPanel.IsEnabled = true; ;
                EncryptionNotAvailable_StackPanel.Visibility = Visibility.Hidden;
                // Success of the KC query is the only test of whether the module supports
                // encryption; it sets the variant used on disconnect and for updates.
                currentModuleVariant = ModuleVariant.V6_AES;
            }
            else
            {
                Encryption_StackPanel.IsEnabled = false;
                EncryptionNotAvailable_StackPanel.Visibility = Visibility.Visible;
                currentModuleVariant = ModuleVariant.V5_NoAES;
            }
        }
        /// <summary>
        /// Builds the zone list as one localized "unset" item followed by MinZone to MaxZone
        /// inclusive; the Zones helpers in the zone handlers take this combo index.
        /// </summary>
        private void UpdateZoneCombo()
        {
            MyDbg.WriteLine("UpdateZoneCombo()");

            Zone_ComboBox.Items.Clear();

            ComboBoxItem item = new ComboBoxItem();
            item.Content = Global.GetLoc("Device_Base_ZoneUnset");
            Zone_ComboBox.Items.Add(item);


            for (int i = TalriZo.Zones.MinZone; i <= TalriZo.Zones.MaxZone; i++)
            {
                item = new ComboBoxItem();
                item.Content = i.ToString();
                Zone_ComboBox.Items.Add(item);
            }
        }
        public void UpdateRFValues()
        {
            MyDbg.WriteLine("UpdateRFValues()");

            ((ComboBoxItem)TransmissionPower.Items[0]).Content = "1" + " (" + Global.GetLoc("Device_Base_TransmissionPowerMin") + ")";
            ((ComboBoxItem)TransmissionPower.Items[7]).Content = "8" + " (" + Global.GetLoc("Device_Base_TransmissionPowerMax") + ")";
            // Selection is cleared so that no power appears selected until a device has been read.
            TransmissionPower.SelectedIndex = -1;
        }

        /// <summary>
        /// Resets the displayed values and disables the control; the status LED checkbox and the
        /// encryption panels are left as they are.
        /// </summary>
        public void ClearInfos()
        {
            PortInfo.Text = "";
            SoftwareInfo.Text = "";
            HardwareId.Text = "";
            FrequencyInfo.Text = "";
            PairedSerNum_TextBlock.Text = "";

            TransmissionPower.SelectedIndex = -1;
            Zone_ComboBox.SelectedIndex = -1;
            Enabled_CheckBox.IsChecked = false;
            Key_TextBox.Text = "";


            EnableGui(false);
        }

        private string GetZoneInfoText(int zone)
        {
            switch (zone)
            {
                case 0:
                    return "unset";

                default:
                    return zone.ToString();
            }
        }
        /// <summary>
        /// Writes the chosen power as index plus one (index 4 sends power 5) and reports the result
        /// through the main menu's success indicator.
        /// </summary>
        private void TransmissionPower_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initActive)
            {
                return;
            }

            if (Global.serialCore.ConnectedDevice == TalriZo.SerialCore.ConnectedDeviceType.None)
            {
                return;
            }

            int idx = ((ComboBox)sender).SelectedIndex;

            TalriZo.Command__TP cmd = new TalriZo.Command__TP(Global.serialCore, idx + 1);
            MyDbg.WriteLine("sending '" + cmd.CommandString + "'");
            bool result = cmd.ExecuteCommand();
            MyDbg.WriteLine(result.ToString());
            MyDbg.WriteLine("received '" + cmd.ResultString + "'");

            Global.menuMain.UpdateSuccessIndicator(result, "TransmissionPower_SelectionChanged");
        }
        /// <summary>
        /// For a base station, two ZO writes are sent, first the hardware address and then the base
        /// zone address, both derived from the combo index. Because &amp;= evaluates both sides,
        /// both writes are always sent, and success is reported only if both succeed. For an RF
        /// module one write is sent; for any other device type result stays false.
        /// </summary>
        private void Zone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool result = false;

            if (initActive)
            {
                return;
            }

            if (Global.serialCore.ConnectedDevice == TalriZo.SerialCore.ConnectedDeviceType.None)
            {
                return;
            }

            int idx = ((ComboBox)sender).SelectedIndex;

            if (Global.serialCore.ConnectedDevice == TalriZo.SerialCore.ConnectedDeviceType.RFgatewayOrRFbasestation)
            {
                int hardwareAddress = TalriZo.Zones.GetBaseStationHardwareAddress(idx);
                int zoneAddress = TalriZo.Zones.GetZoneAddress(idx);

                TalriZo.Command__ZO cmd = new TalriZo.Command__ZO(Global.serialCore, TalriZo.Command__ZO.ZoneCmdType.WRITE_WRENCH, hardwareAddress);
                MyDbg.WriteLine("sending '" + cmd.CommandString + "'");
                result = cmd.ExecuteCommand();
                MyDbg.WriteLine("received '" + cmd.ResultString + "'");

                cmd = new TalriZo.Command__ZO(Global.serialCore, TalriZo.Command__ZO.ZoneCmdType.WRITE_RF_BASEZONE, zoneAddress);
                MyDbg.WriteLine("sending '" + cmd.CommandString + "'");
                result &= cmd.ExecuteCommand();
                MyDbg.WriteLine("received '" + cmd.ResultString + "'");
            }
            else if (Global.serialCore.ConnectedDevice == TalriZo.SerialCore.ConnectedDeviceType.RFgatewayOrRFmodule)
            {
                int zoneAddress = TalriZo.Zones.GetZoneAddress(idx);

                TalriZo.Command__ZO cmd = new TalriZo.Command__ZO(Global.serialCore, TalriZo.Command__ZO.ZoneCmdType.WRITE_RF_MODULE_ZONE, zoneAddress);
                MyDbg.WriteLine("sending '" + cmd.CommandString + "'");
                result = cmd.ExecuteCommand();
                MyDbg.WriteLine("received '" + cmd.ResultString + "'");
            }

            Global.menuMain.UpdateSuccessIndicator(result, "Zone_SelectionChanged");
        }

        /// <summary>
        /// Sends the new encryption on/off state; if the command fails, the checkbox goes back to
        /// its previous state.
        /// </summary>
        private void AesEnabled_Click(object sender, RoutedEventArgs e)
        {
            if (initActive)
            {
                return;
            }


            if (Global.serialCore.ConnectedDevice == TalriZo.SerialCore.ConnectedDeviceType.None)
            {
                return;
            }

            
            bool result;

            CheckBox checkBox = (CheckBox)sender;

            // IsChecked is a nullable bool, so this cast needs it to hold a value.
            bool selected = (bool)(checkBox.IsChecked);

            TalriZo.Command__KC cmd = new TalriZo.Command__KC(Global.serialCore, selected);
            MyDbg.WriteLine("sending '" + cmd.CommandString + "'");
            result = cmd.ExecuteCommand();
            MyDbg.WriteLine("received '" + cmd.ResultString + "'");

            Global.menuMain.UpdateSuccessIndicator(result, "AesEnabled_Click");

            if (!result)
            {
                // The handler is removed while the box is reset and re-added afterwards, so the
                // revert cannot run this method again.
                checkBox.Click -= AesEnabled_Click;
                checkBox.IsChecked = !selected;
                checkBox.Click += AesEnabled_Click;
            }
        }

        private void Key_DoubleClicked(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// The key must be exactly Constants.aesKeyLength characters and is sent only after the
        /// user confirms with Yes. On success the key text in the box is replaced by a localized
        /// message; on failure the entered text stays.
        /// </summary>
        private void SetKey_Click(object sender, RoutedEventArgs e)
        {
            string key = Key_TextBox.Text;

            if (key == null || key.Length != Constants.aesKeyLength)
            {
                MsgBox.Show(Global.GetLoc("Device_Base_AesKey_16Chars"), button: MessageBoxButton.OK, icon: MessageBoxImage.Warning);
                return;
            }

            MessageBoxResult messageBoxResult = MsgBox.Show(Global.GetLoc("Device_Base_AesKey_Warning"), button: MessageBoxButton.YesNo, icon: MessageBoxImage.Question);
            if (messageBoxResult == MessageBoxResult.No)
            {
                MyDbg.WriteLine("user hit no");

                return;
            }

            TalriZo.Command__KC cmd_kc = new TalriZo.Command__KC(Global.serialCore, key);
            MyDbg.WriteLine("sending key command");
            bool result = cmd_kc.ExecuteCommand();
            MyDbg.WriteLine("received '" + cmd_kc.ResultString + "'");

            if (result)
            {
                Key_TextBox.Text = Global.GetLoc("Device_Base_AesKey_Set");
            }
        }

        /// <summary>
        /// An RF module gets only the RF module command list; any other device gets those commands
        /// plus the wrench commands, with the final flag set to true.
        /// </summary>
        private void SendCmd_Click(object sender, RoutedEventArgs e)
        {
            if (Global.serialCore.ConnectedDevice == TalriZo.SerialCore.ConnectedDeviceType.RFgatewayOrRFmodule)
            {
                Global.SendCommandDialog(Global.serialCore, Constants.commandsRfModule, false);
            }
            else
            {
                Global.SendCommandDialog(Global.serialCore, Constants.commandsRfModule.Concat(Constants.wrenchCommands), true);
            }
        }

        private void SelectUpdateFile_Click(object sender, RoutedEventArgs e)
        {
            // The start button stays disabled until a new file has been prepared successfully;
            // cancelling the dialog leaves it disabled.
            StartUpdate_Button.IsEnabled = false;
            SoftwareUpdateStatus_TextBlock.Text = "";

            Global.ShowBusyPointer();

            string fileNameUpdate = SolteLor.FileDialog.GetFileNameFromDialogLoad(Global.GetLoc("Device_Base_SelectUpdateFile"), SolteLor.FileDialog.StdSuffix.Zip | SolteLor.FileDialog.StdSuffix.All);

            if (string.IsNullOrEmpty(fileNameUpdate))
            {
                Global.ShowNormalPointer();
                return;
            }

            // The variant read at connect time is passed to the updater; after a disconnect it is
            // Unkonwn.
            updater = new RfUpdater(fileNameUpdate, currentModuleVariant, SoftwareUpdateStatus_TextBlock);

            bool prepareResult = updater.Prepare();

            StartUpdate_Button.IsEnabled = prepareResult;

            Global.ShowNormalPointer();
        }

        /// <summary>
        /// Does nothing unless SelectUpdateFile_Click created an updater. It sends "&amp;B" over
        /// the open link, disconnects through the devices menu, waits one second, then runs the
        /// update and cleanup on the calling thread, so the UI is blocked until they return.
        /// </summary>
        private void DoUpdate_Click(object sender, RoutedEventArgs e)
        {
            if (updater == null)
            {
                return;
            }

            Global.ShowBusyPointer();

            Global.serialCore.Send("&B");
            Global.menuDevices.DisconnectDevice();

            Thread.Sleep(1000);

            updater.Update();
            updater.CleanUp();

            StartUpdate_Button.IsEnabled = false;

            // Cleared so a new file must be selected and prepared before the next update.
            updater = null;

            Global.ShowNormalPointer();
        }
        /// <summary>
        /// Unlike the other setting handlers, this one checks neither initActive nor the connection
        /// state. If the command fails, the box is set to unchecked whatever value the user chose.
        /// </summary>
        private void StatusLed_CheckBox_Click(object sender, RoutedEventArgs e)
        {
            CheckBox checkBox = sender as CheckBox;

            TalriZo.Command__LS cmd = new TalriZo.Command__LS(Global.serialCore, checkBox.IsChecked.Value);
            bool result = cmd.ExecuteCommand();
            Global.menuMain.UpdateSuccessIndicator(result, "StatusLed_CheckBox_Click");

            if (!result)
            {
                checkBox.IsChecked = false;
            }
        }
    }
}
