/*
 * Connects to a wrench over the shared serial link, shows its fixed and variable settings, writes
 * each edited setting back as a controller command, and polls the wrench clock in the background.
 * ConnectWrenchViaCable connects, checks the device type and fills the fields, then
 * EnableGui(true) starts the polling task. DisconnectWrench and EnableGui(false) stop that task
 * through the two wait handles. Every handler and the polling task use Global.serialCore. Most
 * handlers report their outcome through Global.menuMain.UpdateSuccessIndicator, and initActive
 * keeps change events raised during construction from sending anything.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using MyDebug;
using ControllerCore766;
using AlredorBasics;
using SolteLor;
using TalriZo;
using System.Threading;
using System.Threading.Tasks;

namespace GuideMaster
{
  /// <summary>
  /// Interaction logic for MenuDevices_Wrench.xaml
  /// </summary>
  public partial class MenuDevices_Wrench : UserControl
  {
    /// <summary>
    /// True only while the constructor runs. Being readonly, it stays false afterwards, so it only
    /// suppresses change events raised by InitializeComponent and the first ClearInfos.
    /// </summary>
    private readonly bool initActive;   // to handle output fields which are not really input fields
    /// <summary>
    /// Shutdown minutes per ShutDownIndex position, e.g. index 3 sends 1800 seconds. The last entry
    /// sends 0, and GetShutDownComboIndex maps a reported 0 back to that last index.
    /// </summary>
    private readonly int[] minuteArrayShutdown = { 5, 10, 15, 30, 45, 60, 150, 0 };

    /// <summary>
    /// the wrench serial number
    /// </summary>
    public string wrenchSerNum = "123456789";
    /// <summary>
    /// Set by ClockPollingTask when its loop exits and awaited by StopTask; AutoReset means each
    /// signal satisfies exactly one wait.
    /// </summary>
    private readonly EventWaitHandle taskDone = new EventWaitHandle(false, EventResetMode.AutoReset);
    /// <summary>
    /// Set by StopTask and consumed by the WaitOne calls in ClockPollingTask; if the loop is not
    /// waiting at that moment, the signal stays set until its next wait.
    /// </summary>
    private readonly EventWaitHandle taskAbort = new EventWaitHandle(false, EventResetMode.AutoReset);
    /// <summary>
    /// One polling cycle: the loop waits this minus 100 ms, then 100 ms more while the LED shows
    /// yellow.
    /// </summary>
    private const int loopMilliSeconds = 2000;
    /// <summary>
    /// How long StopTask blocks its caller waiting for the loop to confirm it has exited.
    /// </summary>
    private const int abortMilliSeconds = 4000;
    /// <summary>
    /// Null means no polling task; StopTask clears it only after the loop confirms its exit.
    /// </summary>
    private Task task = null;

    /// <summary>
    /// konstruktor
    /// </summary>
    public MenuDevices_Wrench()
    {
      initActive = true;
      // Registered before InitializeComponent, so other code reaching Global.menuDevicesWrench
      // finds this instance from the start.
      Global.menuDevicesWrench = this;
      Global.menuDevicesWrench.IsEnabled = false;
      InitializeComponent();
      // With task still null, this only disables the control; StopTask logs and returns.
      EnableGui(false);
      ClearInfos();
      initActive = false;
    }

    /// <summary>
    /// Sets one retry, the wrench device group and a 1000 timeout on the shared serialCore before
    /// connecting. Returns false with a red status if the connection fails or the connected device
    /// is not a wrench, and true once all fields are filled.
    /// </summary>
    public bool ConnectWrenchViaCable()
    {
      Global.ShowBusyPointer();
      Global.serialCore.ConnectRetries = 1;
      Global.serialCore.DeviceGroupMembers = SerialCore.Device_Group_Member.DEVICE_GROUP_WRENCH;
      Global.serialCore.Timeout = 1000;
      bool result = Global.serialCore.Connect();
      Global.ShowNormalPointer();

      if (!result)
      {
        Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, Global.GetLoc("Device_ConnectionFailed"));
        Global.menuDevices.ClearInfos();
        return false;
      }

      MyDbg.WriteLine("+++++++++++++++ Device: " + Global.serialCore.ConnectedDevice);

      if (Global.serialCore.ConnectedDevice != SerialCore.ConnectedDeviceType.DeviceTypeWrench)
      {
        // The connection is to some other device type, so it is closed before reporting failure.
        Global.serialCore.Disconnect();

        Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, Global.GetLoc("Device_ConnectionFailed_NotWrench"));
        Global.menuDevices.ClearInfos();
        return false;
      }

      Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.PaleGreen, Global.GetLoc("Device_ConnectedWith") + " " + Global.GetLoc("Device_Wrench"));

      Global.menuDevices.SetButtonStatusConnected(true);

      // update fixed wrench values
      WrenchPort.Text = Global.serialCore.PortName;
      // Fixed values (serial number, type, hardware, software) are read once per connection, while
      // the variable values below are reread after resets and default changes.
      ReadFixWrenchValuesAndUpdateGui();

      // update variable wrench values
      ReadVariableWrenchValuesAndUpdateGui();

      ReadAndShowDeviceTime();

      // Enabling last starts the polling task only after the initial reads on the shared serial
      // link are done.
      EnableGui(true);
      Global.menuDevicesWrench.IsEnabled = true;
      WrenchPort.Text = Global.serialCore.PortName;
      Global.DeviceConnected = true;

      Global.menuSequences.UpdateAppendSendButtons();
      return true;
    }

    /// <summary>
    /// Disables the control last, which stops the polling task and can block for up to
    /// abortMilliSeconds.
    /// </summary>
    public void DisconnectWrench()
    {
      Global.serialCore.Disconnect();
      ClearInfos();
      EnableGui(false);
    }

    public void ClearInfos()
    {
      WrenchPort.Text = "";
      WrenchType.Text = "";
      WrenchSerNum.Text = "";
      WrenchSoftware.Text = "";
      WrenchHardware_TextBlock.Text = "";
      WrenchIdentification.Text = "";
      DeviceTimeValue.Text = "";
      Password_TextBox.Text = "";
      ExtensionLength_TextBox.Text = "";
      TorqueToleranceHigh.Text = "";
      TorqueToleranceLow.Text = "";
      AngleToleranceHigh.Text = "";
      AngleToleranceLow.Text = "";

      TotalLoads_TextBlock.Text = "";
      TotalClicks_TextBlock.Text = "";
      Load0.Text = "";
      Date0.Text = "";
      Load1.Text = "";
      Date1.Text = "";
      Load2.Text = "";
      Date2.Text = "";
      Load3.Text = "";
      Date3.Text = "";

      // Unit_SelectionChanged ignores the resulting -1, so clearing sends no unit command.
      ShutDownIndex.SelectedIndex = -1;
      Unit.SelectedIndex = -1;
    }

    /// <summary>
    /// Enabling and disabling the control is tied to starting and stopping the clock polling task.
    /// </summary>
    private void EnableGui(bool enable)
    {
      if (enable)
      {
        Global.menuDevicesWrench.IsEnabled = true;
        StartTask();
      }
      else
      {
        Global.menuDevicesWrench.IsEnabled = false;
        StopTask();
      }
    }

    /// <summary>
    /// These three handlers pass each text composition to the matching SolteLor.Handler filter.
    /// </summary>
    public void TextHandler_DoubleOnly(object sender, TextCompositionEventArgs e)
    {
      SolteLor.Handler.PositiveDecimalOnly(sender, e);
    }

    public void TextHandler_UintOnly(object sender, TextCompositionEventArgs e)
    {
      SolteLor.Handler.PositiveNumberOnly(sender, e);
    }

    public void TextHandler_Ascii7Only(object sender, TextCompositionEventArgs e)
    {
      SolteLor.Handler.Ascii7Only(sender, e);
    }

    # region controller configuration

    /// <summary>
    /// Turns the chosen index into seconds and sends it with SDT; nothing is sent during
    /// construction or when no wrench is connected.
    /// </summary>
    private void ShutDownIndex_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (initActive) return;

      if (Global.serialCore.ConnectedDevice != SerialCore.ConnectedDeviceType.DeviceTypeWrench) return;

      ComboBox comboBox = (ComboBox)sender;
      MyDbg.WriteLine("ComboBox_SelectionChanged");
      int selectedIndex = comboBox.SelectedIndex;

      // Example: index 6 gives 150 minutes, so 9000 seconds are sent.
      int seconds = minuteArrayShutdown[selectedIndex] * 60;

      MyDbg.WriteLine(seconds);

      if (Global.serialCore == null) return;
      Command_SDT setSDT = new Command_SDT(Global.serialCore, seconds);
      bool result = setSDT.ExecuteCommand();
      Global.menuMain.UpdateSuccessIndicator(result, nameof(ShutDownIndex_SelectionChanged));
    }

    private void UnlockAll_Click(object sender, RoutedEventArgs e)
    {
      // send UCK and EKS commands to controller
      // UCK
      bool result = (new Command_UCK(Global.serialCore)).ExecuteCommand();

      // EKS
      Command_EKS eks = new Command_EKS(Global.serialCore);
      // The EKS command is executed even when UCK failed, and the indicator shows success only if
      // both succeeded.
      result &= eks.ExecuteCommand();
      Global.menuMain.UpdateSuccessIndicator(result, nameof(UnlockAll_Click));
    }

    private void ResetErrors_Click(object sender, RoutedEventArgs e)
    {
      // Requires a successful password entry before clearing, then sends CLR and ERR with "ALL".
      // The rereading afterwards refreshes the error display.
      if (!Global.passwordClass.EnterProtected(true)) return;
      bool result = (new Command_CLR(Global.serialCore)).ExecuteCommand();
      Command_ERR setERR = new Command_ERR(Global.serialCore, "ALL");
      result &= setERR.ExecuteCommand();
      Global.menuMain.UpdateSuccessIndicator(result, nameof(ResetErrors_Click));
      ReadVariableWrenchValuesAndUpdateGui();
    }

    private void Password_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (initActive) return;

      string text = ((TextBox)sender).Text;

      // Only a complete four-character password is sent; shorter or longer texts send nothing.
      if (text.Length == 4)
      {
        if (!Global.passwordClass.EnterProtected(true))
        {
          // password was wrong, so set old password in text
          ReadVariableWrenchValuesAndUpdateGui();
          return;
        }

        bool result = (new Command_PWD(Global.serialCore, text)).ExecuteCommand();
        Global.menuMain.UpdateSuccessIndicator(result, nameof(Password_TextChanged));
      }
    }

    /// <summary>
    /// Sends the whole box text as IDN on every change, so each keystroke becomes one command.
    /// </summary>
    private void Identification_TextChanged(object sender, TextChangedEventArgs e)
    {
      if (initActive) return;

      if (Global.serialCore.ConnectedDevice != SerialCore.ConnectedDeviceType.DeviceTypeWrench) return;

      string text = ((TextBox)sender).Text;
      Command_IDN setIDN = new Command_IDN(Global.serialCore, text);
      bool result = setIDN.ExecuteCommand();
      Global.menuMain.UpdateSuccessIndicator(result, nameof(Identification_TextChanged));
    }

    /// <summary>
    /// Handles both torque boxes and always sends both limits, low first, then high. Example: high
    /// "15" and low "5" send TLT(5, 15). A high text that is empty, longer than three characters or
    /// not an integer is reported as a failure without sending.
    /// </summary>
    private void TorqueTolerance_TextChanged(object sender, TextChangedEventArgs e)
    {
      bool result = false;
      if (initActive) return;

      if (Global.serialCore.ConnectedDevice != SerialCore.ConnectedDeviceType.DeviceTypeWrench) return;

      string text = TorqueToleranceHigh.Text;
      if (text.Length >= 1 && text.Length <= 3)
      {
        result = int.TryParse(text, out int tt);
        if (result)
        {
          text = TorqueToleranceLow.Text;
          if (text.Length >= 1 && text.Length <= 3)
          {
            result = int.TryParse(text, out int lt);
            if (result)
            {
              result = (new Command_TLT(Global.serialCore, lt, tt)).ExecuteCommand();
            }
          }
        }
      }
      Global.menuMain.UpdateSuccessIndicator(result, nameof(TorqueTolerance_TextChanged));
    }

    /// <summary>
    /// Mirrors TorqueTolerance_TextChanged for the angle boxes, sending TLA with low first, then
    /// high.
    /// </summary>
    private void AngleTolerance_TextChanged(object sender, TextChangedEventArgs e)
    {
      bool result = false;
      if (initActive) return;

      if (Global.serialCore.ConnectedDevice != SerialCore.ConnectedDeviceType.DeviceTypeWrench) return;

      string text = AngleToleranceHigh.Text;
      if (text.Length >= 1 && text.Length <= 3)
      {
        result = int.TryParse(text, out int ht);
        if (result)
        {
          text = AngleToleranceLow.Text;
          if (text.Length >= 1 && text.Length <= 3)
          {
            result = int.TryParse(text, out int lt);
            if (result)
            {
              result = (new Command_TLA(Global.serialCore, lt, ht)).ExecuteCommand();
            }
          }
        }
      }
      Global.menuMain.UpdateSuccessIndicator(result, nameof(AngleTolerance_TextChanged));
    }

    private void Unit_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
      if (initActive) return;

      ComboBox comboBox = (ComboBox)sender;
      int index = comboBox.SelectedIndex;

      if (index >= 0)
      {
        // The combo position is cast directly to Constants.Units, so item order must match the
        // enum order. ReadVariableWrenchValuesAndUpdateGui uses the reverse cast.
        bool result = (new Command_UNT(Global.serialCore, (ControllerCore766.Constants.Units)index)).ExecuteCommand();
        Global.menuMain.UpdateSuccessIndicator(result, nameof(Unit_SelectionChanged));
      }

    }

    private void ExtensionLength_TextChanged(object sender, TextChangedEventArgs e)
    {
      bool result;
      if (initActive) return;

      if (Global.serialCore.ConnectedDevice != SerialCore.ConnectedDeviceType.DeviceTypeWrench) return;

      // If the text does not parse, nothing is sent and failure is shown.
      result = Parser.ParseDouble(((TextBox)sender).Text, out double length);

      if (result) result = new Command_EXL(Global.serialCore, length).ExecuteCommand();

      Global.menuMain.UpdateSuccessIndicator(result, nameof(ExtensionLength_TextChanged));
    }

    private void SetDefaultExtLen_Click(object sender, RoutedEventArgs e)
    {
      // Tag holds the boxed double stored by UpdateExtLenToolTip: the wrench default, or 0.0 when
      // no wrench was given.
      double extLen = (double)((Button)sender).Tag;
      bool result = new Command_EXL(Global.serialCore, extLen).ExecuteCommand();
      Global.menuMain.UpdateSuccessIndicator(result, nameof(SetDefaultExtLen_Click));
      if (result)
      {
        // Updates the box only after the controller accepted the value.
        ExtensionLength_TextBox.Text = extLen.ToString();
      }
    }

    private void SetDefaults_Click(object sender, RoutedEventArgs e)
    {
      // Sends the raw SDJ command; only the exact reply "OK" counts as success. The values are
      // reread so the fields show the restored defaults.
      string val = Global.serialCore.SendGet("SDJ");
      Global.menuMain.UpdateSuccessIndicator(val == "OK", nameof(SetDefaults_Click));
      ReadVariableWrenchValuesAndUpdateGui();
    }

    # endregion controller configuration

    #region controller informations

    private void DeviceTimeSet_Click(object sender, RoutedEventArgs e)
    {
      if (initActive) return;
      // Sends the PC's current local time.
      SetDeviceTime(DateTime.Now);
    }

    /// <summary>
    /// if last reset was a long time ago, the battery died and time was lost
    /// </summary>
    public void ResetWrenchTime()
    {
      // Writes a fixed constant time, which ShowDeviceTime will then flag with the warning style
      // because it is far from the PC clock.
      DateTime time = new DateTime(2019, 11, 1, 8, 0, 0);
      SetDeviceTime(time);
    }

    private void SetDeviceTime(DateTime time)
    {
      // send date and time
      bool result;

      result = (new Command_RTC(Global.serialCore, time)).ExecuteCommand();
      Global.menuMain.UpdateSuccessIndicator(result, nameof(SetDeviceTime));

      // On success the time is read back, so the display shows what the device actually stores.
      if (result)
      {
        // read back and show date and time of device
        ReadAndShowDeviceTime();
      }
      else
      {
        DeviceTimeValue.Text = "???";
        DeviceTimeValue.Style = Global.textStyleWarn;
      }
    }

    private void ReadAndShowDeviceTime()
    {
      Command_RTC readTime = new Command_RTC(Global.serialCore);
      bool result = readTime.ExecuteCommand();
      Global.menuMain.UpdateSuccessIndicator(result, nameof(ReadAndShowDeviceTime));
      // The command's Date is shown whether or not the read succeeded.
      ShowDeviceTime(readTime.Date);
    }

    /// <summary>
    /// Uses the warning style when device time differs from PC time by more than ten minutes either
    /// way. Example: at PC time 12:00, a device time of 11:45 is flagged, while 12:05 is not.
    /// </summary>
    private void ShowDeviceTime(DateTime time)
    {
      DeviceTimeValue.Text = time.ToString(Global.guiCultureInfo);
      DateTime timeMin = DateTime.Now.AddMinutes(-10.0);
      DateTime timeMax = DateTime.Now.AddMinutes(+10.0);
      DeviceTimeValue.Style = (time < timeMin || time > timeMax) ? Global.textStyleWarn : Global.textStyleOkay;
    }

    /// <summary>
    /// read fix values from controller and update labels
    /// </summary>
    public void ReadFixWrenchValuesAndUpdateGui()
    {
      // Each field is updated only when its command succeeds. Global.currentDeviceHardwareId
      // receives the serial number text, or null when SNR fails.
      bool result;

      // SNR
      Command_SNR sn = new Command_SNR(Global.serialCore);
      result = sn.ExecuteCommand();
      Global.menuMain.UpdateSuccessIndicator(result, nameof(ReadFixWrenchValuesAndUpdateGui));
      if (result)
      {
        WrenchSerNum.Text = sn.SerNum.ToString();
        WrenchType.Text = sn.DeviceType;
        WrenchHardware_TextBlock.Text = string.Format("v{0}", sn.HwId);
        Global.currentDeviceHardwareId = sn.SerNum.ToString();
      }
      else
      {
        Global.currentDeviceHardwareId = null;
      }

      // VER
      Command_VER version = new Command_VER(Global.serialCore);
      result = version.ExecuteCommand();
      Global.menuMain.UpdateSuccessIndicator(result, nameof(ReadFixWrenchValuesAndUpdateGui));
      if (result)
      {
        // Formats as Version.Revision.SubRevision followed by RevisionString in parentheses.
        WrenchSoftware.Text = string.Format("{0}.{1}.{2} ({3})", version.Version, version.Revision, version.SubRevision, version.RevisionString);
      }

    }

    public void ReadVariableWrenchValuesAndUpdateGui()
    {
      MyDbg.WriteLine("UpdateWrenchValues()");

      // Nothing is read unless a wrench is connected. Most commands below ignore their
      // ExecuteCommand result and show whatever values the command object holds.
      if (Global.serialCore.ConnectedDevice != SerialCore.ConnectedDeviceType.DeviceTypeWrench) return;

      // SDT
      Command_SDT sdt = new Command_SDT(Global.serialCore);
      sdt.ExecuteCommand();
      // The handler is detached so that showing the device's setting does not send an SDT command
      // straight back.
      ShutDownIndex.SelectionChanged -= ShutDownIndex_SelectionChanged;
      ShutDownIndex.SelectedIndex = GetShutDownComboIndex(sdt.Seconds);
      ShutDownIndex.SelectionChanged += ShutDownIndex_SelectionChanged;

      // PWD
      Command_PWD pwd = new Command_PWD(Global.serialCore);
      pwd.ExecuteCommand();
      // show password without shoing warning dialog
      Password_TextBox.SetTextSave(pwd.Password, new TextChangedEventHandler(Password_TextChanged));

      // IDN
      Command_IDN idn = new Command_IDN(Global.serialCore);
      idn.ExecuteCommand();
      // Trimmed because the identification may come back with surrounding whitespace.
      WrenchIdentification.Text = idn.Ident.Trim();

      // TLT
      Command_TLT cttTorqueTolerances = new Command_TLT(Global.serialCore);
      cttTorqueTolerances.ExecuteCommand();
      TorqueToleranceHigh.Text = cttTorqueTolerances.ToleranceHigh.ToString();
      TorqueToleranceLow.Text = cttTorqueTolerances.ToleranceLow.ToString();

      // TLA
      Command_TLA ctaAngleTolerances = new Command_TLA(Global.serialCore);
      ctaAngleTolerances.ExecuteCommand();
      AngleToleranceHigh.Text = ctaAngleTolerances.ToleranceHigh.ToString();
      AngleToleranceLow.Text = ctaAngleTolerances.ToleranceLow.ToString();

      // set and return current unit
      Command_UNT unit = new Command_UNT(Global.serialCore);
      unit.ExecuteCommand();
      // Reverse of the enum-to-index cast in Unit_SelectionChanged.
      Unit.SelectedIndex = (int)unit.Unit;

      // update tool tip
      Command_SNR sn = new Command_SNR(Global.serialCore);
      sn.ExecuteCommand();
      // Combines the size from SNR with the current unit to get the extension limits and default
      // for the tooltips and the default button.
      Wrench wrench = new Wrench(sn.Size, unit.Unit);
      UpdateExtLenToolTip(wrench);

      // EXL  always in [mm] - get from controller
      Command_EXL exl = new Command_EXL(Global.serialCore);
      exl.ExecuteCommand();
      ExtensionLength_TextBox.Text = exl.ExtensionLength.ToString();

      // "LOC"
      Command_LOC loc = new Command_LOC(Global.serialCore);
      bool locResult = loc.ExecuteCommand();

      // "CLC"
      Command_CLC clc = new Command_CLC(Global.serialCore);
      clc.ExecuteCommand();

      // If LOC fails, the loads field shows the CLC click count and the clicks field shows "?".
      if (locResult)
      {
        TotalLoads_TextBlock.Text = loc.Loads.ToString();
        TotalClicks_TextBlock.Text = clc.Clicks.ToString();
      }
      else
      {
        TotalLoads_TextBlock.Text = clc.Clicks.ToString();
        TotalClicks_TextBlock.Text = "?";
      }

      // get measurement IDs and fill tables
      Command_TLV tlv = new Command_TLV(Global.serialCore);
      tlv.ExecuteCommand();
      // Rows 0 to 3 each combine the load with the display text for its unit index from
      // unitCmdListGui.
      Load0.Text = string.Format("{0} {1}", tlv.LoadArray[0], ControllerCore766.Constants.unitCmdListGui[tlv.UnitArray[0]]);
      Load1.Text = string.Format("{0} {1}", tlv.LoadArray[1], ControllerCore766.Constants.unitCmdListGui[tlv.UnitArray[1]]);
      Load2.Text = string.Format("{0} {1}", tlv.LoadArray[2], ControllerCore766.Constants.unitCmdListGui[tlv.UnitArray[2]]);
      Load3.Text = string.Format("{0} {1}", tlv.LoadArray[3], ControllerCore766.Constants.unitCmdListGui[tlv.UnitArray[3]]);
      Date0.Text = tlv.DateArray[0].ToShortDateString(Global.guiCultureInfo);
      Date1.Text = tlv.DateArray[1].ToShortDateString(Global.guiCultureInfo);
      Date2.Text = tlv.DateArray[2].ToShortDateString(Global.guiCultureInfo);
      Date3.Text = tlv.DateArray[3].ToShortDateString(Global.guiCultureInfo);
      // Each cell shows the short date, and its tooltip shows the long date plus time.
      Date0.ToolTip = tlv.DateArray[0].ToLongDateString(Global.guiCultureInfo) + " " + tlv.DateArray[0].ToLongTimeString();
      Date1.ToolTip = tlv.DateArray[1].ToLongDateString(Global.guiCultureInfo) + " " + tlv.DateArray[1].ToLongTimeString();
      Date2.ToolTip = tlv.DateArray[2].ToLongDateString(Global.guiCultureInfo) + " " + tlv.DateArray[2].ToLongTimeString();
      Date3.ToolTip = tlv.DateArray[3].ToLongDateString(Global.guiCultureInfo) + " " + tlv.DateArray[3].ToLongTimeString();

      // ERR
      Command_ERR err = new Command_ERR(Global.serialCore);
      err.ExecuteCommand();
      // Any error state shows the controller's result text with the warning style; NO_ERRORS shows
      // "-".
      if (err.Error != Command_ERR.Errors.NO_ERRORS)
      {
        WrenchErrors_TextBlock.Text = err.ResultString;
        WrenchErrors_TextBlock.Style = Global.textStyleWarn;
      }
      else
      {
        WrenchErrors_TextBlock.Text = "-";
        WrenchErrors_TextBlock.Style = Global.textStyleOkay;
      }
    }

    /// <summary>
    /// Returns the first entry whose duration covers the given seconds, which rounds up. Example:
    /// 700 seconds is above 600 but within 900, so index 2. Zero gives the last index, and values
    /// above 9000 find no entry and fall back to index 2.
    /// </summary>
    private int GetShutDownComboIndex(int seconds)
    {
      int index = 2;
      if (seconds == 0)
      {
        index = minuteArrayShutdown.Length - 1;
      }
      else
      {
        for (int i = 0; i < minuteArrayShutdown.Length; i++)
        {
          if (seconds <= minuteArrayShutdown[i] * 60)
          {
            index = i;
            break;
          }
        }
      }
      return index;
    }


    /// <summary>
    /// With no wrench, plain tooltips and a 0.0 default are used. Otherwise the tooltips show the
    /// min–max range and default in mm. The default is stored in the button's Tag for
    /// SetDefaultExtLen_Click.
    /// </summary>
    private void UpdateExtLenToolTip(Wrench wrench)
    {
      string extLenToolTip, txtBtnToolTip;
      double defaultExtLen;

      if (wrench is null)
      {
        extLenToolTip = Global.GetLoc("Device_Wrench_ExtensionLengthLong");
        txtBtnToolTip = Global.GetLoc("Device_Wrench_SetExtensionLength_TT");
        defaultExtLen = 0.0;
      }
      else
      {
        extLenToolTip = string.Format("{0}   {1} - {2}mm   {3} {4}mm", Global.GetLoc("Device_Wrench_ExtensionLengthLong"), wrench.MinExtLen, wrench.MaxExtLen, Global.GetLoc("Device_Wrench_ExtensionLengthDefault"), wrench.DefaultExtLen);
        txtBtnToolTip = string.Format("{0}   {1}mm", Global.GetLoc("Device_Wrench_SetExtensionLength_TT"), wrench.DefaultExtLen);
        defaultExtLen = wrench.DefaultExtLen;
      }

      ExtensionLengthPre_TextBlock.ToolTip = extLenToolTip;
      ExtensionLength_TextBox.ToolTip = extLenToolTip;
      ExtensionLengthPost_TextBlock.ToolTip = extLenToolTip;

      SetDefaultExtLen_Button.ToolTip = txtBtnToolTip;
      SetDefaultExtLen_Button.Tag = defaultExtLen;
    }

    #endregion controller informations

    #region task

    /// <summary>
    /// Runs ClockPollingTask on the thread pool; a second call while a task exists only logs.
    /// </summary>
    public void StartTask()
    {
      if (task == null)
      {
        MyDbg.WriteLine("  calling Task.Run()");
        task = Task.Run(() => ClockPollingTask(null));
      }
      else
      {
        MyDbg.WriteLine("  Task already running");
      }
    }

    /// <summary>
    /// Signals abort and blocks up to four seconds for the loop's confirmation. On timeout the task
    /// field is kept, so StartTask will not start a second loop while the first may still be
    /// running.
    /// </summary>
    public void StopTask()
    {
      if (task == null)
      {
        MyDbg.WriteLine("  task not running");
        return;
      }
      MyDbg.WriteLine("stopping Task...");
      taskAbort.Set();
      if (!taskDone.WaitOne(abortMilliSeconds))
      {
        MyDbg.WriteLine(ConsoleColor.Red, "stopping task timed out");
        return;
      }
      MyDbg.WriteLine("stopped Task");
      task = null;
    }

    /// <summary>
    /// Runs off the UI thread until taskAbort is signalled, then signals taskDone. Each cycle waits
    /// 1900 ms. While the Device menu is selected, it turns the LED yellow, reads the clock, waits
    /// 100 ms and turns the LED dark olive green. Both waits break out as soon as abort is set.
    /// </summary>
    public void ClockPollingTask(object obj)
    {
      while (true)
      {
        if (taskAbort.WaitOne(loopMilliSeconds - 100)) break;
        if (Global.buttonMenu.SelectedMenu == MenuNumbers.Device)
        {
          SetLedLive(Brushes.Yellow);
          UpdateTime();
          if (taskAbort.WaitOne(100)) break;
          SetLedLive(Brushes.DarkOliveGreen);
        }
      }
      taskDone.Set();
    }

    /// <summary>
    /// Reads the clock only while a wrench is connected and, unlike ReadAndShowDeviceTime, shows it
    /// only when the read succeeded.
    /// </summary>
    private void UpdateTime()
    {
      if (Global.serialCore.ConnectedDevice == TalriZo.SerialCore.ConnectedDeviceType.DeviceTypeWrench)
      {
        Command_RTC readTime = new Command_RTC(Global.serialCore);
        bool result = readTime.ExecuteCommand(0);
        if (result)
        {
          ShowDeviceTimeLive(readTime.Date);
        }
      }
    }

    #endregion task

    #region threading methods
    /// <summary>
    /// Gives the lambdas a concrete delegate type, since Dispatcher.BeginInvoke takes a Delegate.
    /// </summary>
    private delegate void WatchDelegate();

    private void ShowDeviceTimeLive(DateTime time)
    {
      // Queues the update on the main window's dispatcher without waiting, because this runs on
      // the polling thread; the time value is captured by the lambda.
      Global.menuMain.Dispatcher.BeginInvoke((WatchDelegate)(() => ShowDeviceTime(time)));
    }

    private void SetLedLive(SolidColorBrush brush)
    {
      Global.menuMain.Dispatcher.BeginInvoke((WatchDelegate)(() => SearchLed_Ellipse.Fill = brush));
    }

    #endregion threading methods

    private void ResetWrench_Click(object sender, RoutedEventArgs e)
    {
      Global.ShowBusyPointer();
      // Sends RST without checking the reply, then disconnects through the devices menu.
      Global.serialCore.SendGet("RST");
      Global.menuDevices.DisconnectDevice();
      Global.ShowNormalPointer();
    }

    private void SendCmd_Click(object sender, RoutedEventArgs e)
    {
      // Opens the command dialog on the shared serial link with the wrench command list.
      Global.SendCommandDialog(Global.serialCore, Constants.wrenchCommands, false);
    }
  }
}
