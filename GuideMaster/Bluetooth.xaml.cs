/*
 * A WPF control that links the program to a Bluetooth module in one of two ways and also runs a
 * Bluetooth LE test panel. For the main link, ConnectBluetooth picks a path from
 * Global.settings.BluetoothTransferMode: it either opens Global.serialCore on a serial port or
 * asks Global.connectManager for a connection. It then reports the status to Global.menuDevices,
 * and DisconnectBluetooth closes the link by the same setting. For this reason
 * RadioHelper_SelectionChanged disconnects before it changes the mode. The test panel uses a
 * DeviceWatcher to fill an observable list bound to a data grid. The user can pair, unpair or
 * connect to an entry, and Connect_Click stores one GATT characteristic in selectedCharacteristic
 * for SendCmd and Notify_Click to use. Watcher and GATT callbacks can arrive off the UI thread, so
 * the control changes they cause go through a dispatcher.
 */
using MsgBoxDialog;
using MyDebug;
using OpenProtocolInterpreter;
using AlredorBasics;
using SolteLor;
using SolteLor.Helper;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Security.Cryptography;
using Windows.Storage.Streams;

namespace GuideMaster
{
    public partial class MenuDevices_Bluetooth : System.Windows.Controls.UserControl
    {
        #region Members

        private bool initDone;

        /// <summary>
        /// Access to class wich provides some basic Bluetooth-functions
        /// </summary>
        SolteLor.Bluetooth bluetooth;
        SolteLor.Helper.RadioHelper radioHelper;

        /// <summary>
        /// The numeric value is stored in the settings and used as the radio button index; only
        /// ComPort and Pipe have buttons and connect paths, and Ip matches no case in
        /// ConnectBluetooth or DisconnectBluetooth.
        /// </summary>
        public enum BluetoothTransferMode
        {
            ComPort,
            Pipe,
            Ip
        }

        #endregion Members


        #region ctor

        /// <summary>
        /// Registers itself in Global.menuDevicesBluetooth first, because GetSelectedComPortName
        /// reaches the combo box through that global rather than through this.
        /// </summary>
        public MenuDevices_Bluetooth()
        {
            Global.menuDevicesBluetooth = this;
            bluetooth = new SolteLor.Bluetooth(SolteLor.Bluetooth.ModuleType.HM_10);
            InitializeComponent();

            // Must follow InitializeComponent, which creates BluetoothPort_ComboBox; the saved
            // port name preselects its entry if that port is still listed.
            CreatePortComboBox(Global.settings.BluetoothComPort);
            // Sending stays disabled until one of the connect paths succeeds.
            EnableGui(false);

            radioHelper = new SolteLor.Helper.RadioHelper();
            radioHelper.SetElements(new RadioButton[] { TransferMode_Com, TransferMode_Pipe });
            // The saved mode is applied before the handler is attached, so restoring it here can't
            // reach RadioHelper_SelectionChanged and trigger a disconnect during construction.
            radioHelper.SelectedIndex = (int)Global.settings.BluetoothTransferMode;
            radioHelper.SelectionChanged += RadioHelper_SelectionChanged;

            initDone = true;
        }
        #endregion ctor

        private void RadioHelper_SelectionChanged(object sender, RadioChangedEventArgs e)
        {
            // Switching mode drops the current connection, so the next connect uses the newly
            // chosen mode. It is closed while the setting still names the mode it was opened in.
            Global.menuDevices.DisconnectDevice();
            Global.settings.BluetoothTransferMode = (BluetoothTransferMode)e.To;
        }

        #region public methods

        /// <summary>
        /// Closes whichever link the current transfer mode uses; in Ip mode neither link is
        /// touched, but the info and the send button are still reset.
        /// </summary>
        public void DisconnectBluetooth()
        {
            switch (Global.settings.BluetoothTransferMode)
            {
                case BluetoothTransferMode.ComPort:
                    Global.serialCore.Disconnect();
                    break;
                case BluetoothTransferMode.Pipe:
                    Global.connectManager.Disconnect(ConnectionType.Bluetooth);
                    break;
            }
            ClearInfos();
            EnableGui(false);
        }
        /// <summary>
        /// Only the send-command button follows the connection state.
        /// </summary>
        private void EnableGui(bool enable)
        {
            if (enable)
            {
                SendCmd_Button.IsEnabled = true;
            }
            else
            {
                SendCmd_Button.IsEnabled = false;
            }
        }
        public void ClearInfos()
        {

        }

        #endregion public methods


        #region ComPort

        /// <summary>
        /// Rebuilds the list and preselects the port the Bluetooth helper reports, not the saved
        /// setting; the sleep holds the busy pointer for at least another 100 ms.
        /// </summary>
        private void UpdateComPortList_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowBusyPointer();
            CreatePortComboBox(bluetooth.GetBluetoothPort());
            System.Threading.Thread.Sleep(100);
            Global.ShowNormalPointer();
        }
        /// <summary>
        /// FindIndex gives -1 when portName isn't in the list, for example a saved port that has
        /// since vanished, and SelectedIndex -1 leaves the box with no selection.
        /// </summary>
        private void CreatePortComboBox(string portName)
        {
            List<SolteLor.Bluetooth.ComPortInfo> ports = bluetooth.GetComPortList();
            int selectedIndex = ports.FindIndex(x => x.Name == portName);
            // WPF refuses an ItemsSource while the Items collection holds entries, and refuses
            // Items.Clear once ItemsSource is set, so direct items are cleared only while no
            // source is bound yet.
            if (BluetoothPort_ComboBox.ItemsSource == null)
            {
                BluetoothPort_ComboBox.Items.Clear();
            }
            BluetoothPort_ComboBox.ItemsSource = ports;
            // Rows show ComPortInfo.Text, while SelectedValue yields ComPortInfo.Name, the port
            // name that the connect path checks against the system's ports.
            BluetoothPort_ComboBox.DisplayMemberPath = "Text";
            BluetoothPort_ComboBox.SelectedValuePath = "Name";
            BluetoothPort_ComboBox.SelectedIndex = selectedIndex;
            BluetoothPort_ComboBox.Width = 108;
        }
        /// <summary>
        /// Reads the selected ComPortInfo; with nothing selected it falls back to the port the
        /// Bluetooth helper reports.
        /// </summary>
        public string GetSelectedComPortName()
        {
            SolteLor.Bluetooth.ComPortInfo port = (SolteLor.Bluetooth.ComPortInfo)Global.menuDevicesBluetooth.BluetoothPort_ComboBox.SelectedItem;
            if (port == null) return bluetooth.GetBluetoothPort();
            return port.Name;
        }

        #endregion ComPort

        #region connect/disconnect/send

        /// <summary>
        /// Dispatches on the saved transfer mode; Ip has no connect path here and returns false
        /// without any message or status change.
        /// </summary>
        public bool ConnectBluetooth()
        {
            switch (Global.settings.BluetoothTransferMode)
            {
                case BluetoothTransferMode.ComPort: return ConnectBluetooth_ComPort(Global.serialCore);
                case BluetoothTransferMode.Pipe: return ConnectBluetooth_Pipe();
            }
            return false;
        }
        /// <summary>
        /// The null-conditional yields null both when the connect manager returns no connection and
        /// when that connection has no SerCore, and both cases are reported as master not found.
        /// Global.menuDevices.ConnectionLost is handed over as the callback for a later loss of the
        /// link.
        /// </summary>
        private bool ConnectBluetooth_Pipe()
        {
            TalriZo.SerialCore serCore;
            // Connect and check if it was ok
            serCore = Global.connectManager.Connect(ConnectionType.Bluetooth, Global.menuDevices.ConnectionLost)?.SerCore;
            if (serCore == null)
            {
                MsgBox.Show(Global.GetLoc("Device_Bluetooth_BluetoothMasterNotFound"));
                Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, Global.GetLoc("Device_Bluetooth_BluetoothMasterNotFound"));
                ClearInfos();
                return false;
            }
            else
            {
                // On success the shared status turns green, the connect buttons switch to the
                // connected state and sending is enabled.
                Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.PaleGreen, Global.GetLoc("Device_Bluetooth_BluetoothMasterConnected"));
                Global.menuDevices.SetButtonStatusConnected(true);
                EnableGui(true);
                return true;
            }
        }
        private bool ConnectBluetooth_ComPort(TalriZo.SerialCore serCore)
        {
            MyDbg.WriteLine("ConnectBluetooth()...");

            // An empty name falls back to the helper's default port; a bare number is prefixed, so
            // "5" becomes "COM5", while "com5" already contains COM after ToUpper and is left as
            // it is.
            string portName = Global.menuDevicesBluetooth.GetSelectedComPortName().Trim();
            if (string.IsNullOrEmpty(portName))
            {
                portName = bluetooth.GetBluetoothPort(); // get default
            }
            else
            {
                if (!portName.ToUpper().Contains("COM"))
                {
                    portName = "COM" + portName; // normalize
                }
            }
            // string[].Contains compares ordinally, so the normalized name must equal one of the
            // system's port names exactly; an empty name or an empty port list also ends here with
            // a message.
            string[] allPortNames = SerialPort.GetPortNames();
            if (string.IsNullOrEmpty(portName) || allPortNames.Length == 0 || !allPortNames.Contains(portName))
            {
                MsgBox.Show(Global.GetLoc("Device_Connection_ComPortNotFound", portName));
                return false;
            }

            // The timeout is set on the passed core before each connect, and the busy pointer
            // covers the connect call, which returns its result synchronously on the UI thread.
            Global.ShowBusyPointer();
            serCore.Timeout = 1000;
            bool ok = serCore.ConnectBluetooth(portName, TalriZo.SerialCore.ConnectedDeviceType.PC, 0);
            Global.ShowNormalPointer();
            // On failure the status turns red and false is returned; success shows the port name
            // in a green status and enables sending.
            if (!ok)
            {
                MsgBox.Show(Global.GetLoc("Device_Connection_ComPortOpenFailed", portName));
                Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, Global.GetLoc("Device_ConnectionFailed"));
                ClearInfos();
                return false;
            }
            Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.PaleGreen, Global.GetLoc("Device_ConnectedWith") + " '" + portName + "'");
            Global.menuDevices.SetButtonStatusConnected(true);
            EnableGui(true);

            MyDbg.WriteLine("ConnectBluetooth() done");
            return true;
        }

        private void SendCmd_Click(object sender, RoutedEventArgs e)
        {
            GmTool tool = new GmTool();
            tool.ConnectType = ConnectionType.Bluetooth;
            // Only ConnectType is set on the tool passed to GetSerialCore. In COM mode the port is
            // Global.serialCore; a pipe entry left from an earlier pipe session would be found first.
            Global.SendCommandDialog(Global.settings.BluetoothTransferMode == BluetoothTransferMode.ComPort ? Global.serialCore : Global.connectManager.GetSerialCore(tool), Constants.wrenchCommands);
        }

        #endregion connect/disconnect/send

        #region from ScanningForBluetoothSmartDevices-sample

        /// <summary>
        /// Data entry class to be used as the datagrid item source
        /// </summary>
        public class BluetoothDeviceEntry : INotifyPropertyChanged
        {
            private string id;

            /// <summary>
            /// Each setter raises PropertyChanged only when the value really changes; Id also
            /// raises it for IdShort because that text is derived from Id.
            /// </summary>
            public string Id
            {
                get
                {
                    return id;
                }
                set
                {
                    if (value != id)
                    {
                        id = value;
                        NotifyPropertyChanged();
                        NotifyPropertyChanged("IdShort");
                    }
                }
            }
            /// <summary>
            /// Returns "-" for a null or empty id, otherwise the result of Right(Id, 17).
            /// </summary>
            public string IdShort
            {
                get
                {
                    if (string.IsNullOrEmpty(Id)) return "-";
                    return AlredorBasics.ExtensionMethods.Right(Id, 17);
                }
            }

            private string name;
            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    if (value != name)
                    {
                        name = value;
                        NotifyPropertyChanged();
                    }
                }
            }

            private bool paired;
            /// <summary>
            /// PairedString has no setter of its own, so Paired's setter raises its change too; an
            /// unpaired entry shows empty text.
            /// </summary>
            public bool Paired
            {
                get
                {
                    return paired;
                }
                set
                {
                    if (value != paired)
                    {
                        paired = value;
                        NotifyPropertyChanged();
                        NotifyPropertyChanged("PairedString");
                    }
                }
            }

            public string PairedString
            {
                get
                {
                    if (!Paired) return "";
                    return "gekoppelt";
                }
            }

            public DeviceInformation DeviceInfo { get; set; }

            /// <summary>
            /// This reads the live pairing state from DeviceInfo. Paired is a separate stored flag
            /// taken from it when the entry is made and changed only by Unpair_Click, so the two can differ.
            /// </summary>
            public bool IsPaired
            {
                get { return this.DeviceInfo.Pairing.IsPaired; }
            }

            /// <summary>
            /// The property was requested from the watcher; a null value casts to a null bool?, and
            /// null == true is false, so an unknown state reads as not connected.
            /// </summary>
            public bool IsConnected
            {
                get
                {
                    return (bool?)this.DeviceInfo.Properties["System.Devices.Aep.IsConnected"] == true;
                }
            }

            /// <summary>
            /// Same null handling as IsConnected: a missing value counts as not connectable.
            /// </summary>
            public bool IsConnectable
            {
                get
                {
                    return (bool?)this.DeviceInfo.Properties["System.Devices.Aep.Bluetooth.Le.IsConnectable"] == true;
                }
            }

            /// <summary>
            /// Built from the live IsPaired, not from the stored Paired flag shown in the grid.
            /// </summary>
            public string StatusString
            {
                get
                {
                    return string.Format("IsPaired: {0}", this.IsPaired);
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            /// <summary>
            /// CallerMemberName fills in the calling property's name, so setters call it without an
            /// argument and only derived properties are named explicitly.
            /// </summary>
            private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
            {
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }

            /// <summary>
            /// Paired starts with the pairing state the watcher reported for the device.
            /// </summary>
            public BluetoothDeviceEntry(DeviceInformation deviceInformation)
            {
                // Going through the setters raises PropertyChanged, but no handler can be attached
                // yet while the constructor runs.
                DeviceInfo = deviceInformation;
                Id = deviceInformation.Id;
                Name = deviceInformation.Name;
                Paired = deviceInformation.Pairing.IsPaired;
            }
        }

        /// <summary>
        /// List of pre-baked services on the Bluetooth board.
        /// </summary>
        public enum TcadServices
        {
            /// <summary>
            /// The values only key the Uuids table: each hundred picks a service, and the values
            /// just above it are that service's characteristics.
            /// </summary>
            Service_GenericAccess = 100,
            Characteristic_GenericAccess_DeviceName = 101,
            Characteristic_GenericAccess_Unknown = 102,
            Service_DeviceInformation = 200,
            Characteristic_DeviceInformation_ManufacturerNameString = 201,
            Characteristic_DeviceInformation_ModelNumberString = 202,
            Service_BatteryService = 300,
            Characteristic_BatteryService_BatteryLevel = 301,
            Service_StwService = 400,
            Characteristic_StwService_StwData = 401,
            Characteristic_StwService_Baudrate = 402,
            Characteristic_StwService_Interface = 403,
            Characteristic_StwService_Command = 404,
            Characteristic_StwService_ConnectedDeviceSerialNumber = 405,
            Characteristic_StwService_Unknown6 = 406,
            Service_SiliconLabsOta = 500,
            Characteristic_SiliconLabsOta_SiliconLabsOtaControl = 501,
            Service_GenericAttribute = 600,
            Characteristic_GenericAttribute_ServiceChanged = 601,
            Characteristic_GenericAttribute_DatabaseHash = 602,
            Characteristic_GenericAttribute_ClientSupportedFeatures = 603,
        }

        /// <summary>
        /// Mapping of enum values above to actual Bluetooth GATT UUIDs.
        /// </summary>
        private Dictionary<TcadServices, string> Uuids = new Dictionary<TcadServices, string>()
        {
            { TcadServices.Service_GenericAccess, "00001800-0000-1000-8000-00805f9b34fb" },
            { TcadServices.Characteristic_GenericAccess_DeviceName, "00002a00-0000-1000-8000-00805f9b34fb" },
            { TcadServices.Characteristic_GenericAccess_Unknown, "00002a01-0000-1000-8000-00805f9b34fb" },
            { TcadServices.Service_DeviceInformation, "0000180a-0000-1000-8000-00805f9b34fb" },
            { TcadServices.Characteristic_DeviceInformation_ManufacturerNameString, "00002a29-0000-1000-8000-00805f9b34fb" },
            { TcadServices.Characteristic_DeviceInformation_ModelNumberString, "00002a24-0000-1000-8000-00805f9b34fb" },
            { TcadServices.Service_BatteryService, "0000180f-0000-1000-8000-00805f9b34fb" },
            { TcadServices.Characteristic_BatteryService_BatteryLevel, "00002a19-0000-1000-8000-00805f9b34fb" },
            { TcadServices.Service_StwService, "59f34e2f-f707-46fd-9215-e39ce24ec802" },
            { TcadServices.Characteristic_StwService_StwData, "fc8c2d62-5b52-4d4a-b081-f79ff4545024" },
            { TcadServices.Characteristic_StwService_Baudrate, "fb5bdca5-297b-4ceb-a163-0b890369ff09" },
            { TcadServices.Characteristic_StwService_Interface, "3b9d4d2c-4cb2-4925-91f8-9f90aeef53a8" },
            { TcadServices.Characteristic_StwService_Command, "0dcc87be-5488-4d5f-804e-7ffc165c3ece" },
            { TcadServices.Characteristic_StwService_ConnectedDeviceSerialNumber, "79a07b1a-6afe-4515-affc-6a6a7e969b27" },
            { TcadServices.Characteristic_StwService_Unknown6, "672e1968-86a3-465f-8a14-b29d8dd68b4c" },
            { TcadServices.Service_SiliconLabsOta, "1d14d6ee-fd63-4fa1-bfa4-8f47b42119f0" },
            { TcadServices.Characteristic_SiliconLabsOta_SiliconLabsOtaControl, "f7bf3564-fb6d-4e53-88a4-5e37e0326063" },
            { TcadServices.Service_GenericAttribute, "00001801-0000-1000-8000-00805f9b34fb" },
            { TcadServices.Characteristic_GenericAttribute_ServiceChanged, "00002a05-0000-1000-8000-00805f9b34fb" },
            { TcadServices.Characteristic_GenericAttribute_DatabaseHash, "00002b2a-0000-1000-8000-00805f9b34fb" },
            { TcadServices.Characteristic_GenericAttribute_ClientSupportedFeatures, "00002b29-0000-1000-8000-00805f9b34fb" },
        };

        /// <summary>
        /// Non-null only while a search runs; StartSearch_Click uses it as the already-searching
        /// test, and DeviceWatcher_Added compares against it to drop events from a watcher that is
        /// no longer current.
        /// </summary>
        private DeviceWatcher deviceWatcher = null;

        /// <summary>
        /// List of all Bluetooth devices that have been found.
        /// </summary>
        private ObservableCollection<BluetoothDeviceEntry> bluetoothDeviceEntries = null;

        /// <summary>
        /// A second click while a watcher exists does nothing.
        /// </summary>
        private void StartSearch_Click(object sender, RoutedEventArgs e)
        {
            if (deviceWatcher == null)
            {
                // Creat observer
                bluetoothDeviceEntries = new ObservableCollection<BluetoothDeviceEntry>();
                // A new collection on each start drops the results of the previous search and
                // rebinds the grid to the empty list.
                BluetoothDevices_DataGrid.ItemsSource = bluetoothDeviceEntries;

                // Additional information to retrieve.
                string[] RequestedProperties = {
                        "System.Devices.Aep.DeviceAddress",
                        "System.Devices.Aep.IsConnected",
                        // Only show devices that are currently connected or has the ability to be connected to.
                        "System.Devices.Aep.Bluetooth.Le.IsConnectable"
                };
                // Selector to find all paired or unpaired devices:
                string deviceSelector = "(System.Devices.Aep.ProtocolId:=\"{bb7bb05e-5972-42b5-94fc-76eaa7084d49}\")";
                // for more details about selectors see https://msdn.microsoft.com/en-us/library/windows/apps/hh780593

                ShowCounter();
                // The AssociationEndpoint kind with this protocol selector enumerates endpoints
                // whether paired or not, and the requested properties are filled into each
                // DeviceInformation so IsConnected and IsConnectable can read them.
                deviceWatcher =
                    DeviceInformation.CreateWatcher(
                        deviceSelector, // Selector to filter by.
                        RequestedProperties, // Requested properties.
                        DeviceInformationKind.AssociationEndpoint);

                // Register event handlers before starting the watcher.
                deviceWatcher.Added += DeviceWatcher_Added;
                deviceWatcher.Updated += DeviceWatcher_Updated;
                deviceWatcher.Removed += DeviceWatcher_Removed;
                deviceWatcher.EnumerationCompleted += DeviceWatcher_EnumerationCompleted;
                deviceWatcher.Stopped += DeviceWatcher_Stopped;

                deviceWatcher.Start();

                // LED colors: yellow while enumerating, lime once the first enumeration pass
                // completes, dark olive after a stop.
                SetLed(Brushes.Yellow);
            }
        }
        /// <summary>
        /// Stopping and dropping the reference lets the next start create a fresh watcher; the list
        /// of found devices stays shown.
        /// </summary>
        private void StopSearch_Click(object sender, RoutedEventArgs e)
        {
            if (deviceWatcher != null)
            {
                deviceWatcher.Stop();
                deviceWatcher = null;
            }
            SetLed(Brushes.DarkOliveGreen);
        }

        /// <summary>
        /// Does the same as StopSearch_Click, except that the LED keeps its current color.
        /// </summary>
        private void BluetoothStop_Click(object sender, RoutedEventArgs e)
        {
            if (deviceWatcher != null)
            {
                deviceWatcher.Stop();
                deviceWatcher = null;
            }
        }

        private void DeviceWatcher_Stopped(DeviceWatcher sender, object args)
        {
            MyDbg.WriteLine("DeviceWatcher_Stopped");
        }

        /// <summary>
        /// Fires after the first pass over existing devices; the watcher keeps reporting changes
        /// until it is stopped.
        /// </summary>
        private void DeviceWatcher_EnumerationCompleted(DeviceWatcher sender, object args)
        {
            MyDbg.WriteLine("DeviceWatcher_EnumerationCompleted");
            SetLed(Brushes.Lime);
        }

        private void DeviceWatcher_Removed(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            MyDbg.WriteLine("DeviceWatcher_Removed");

            // Entries are matched by the watcher's id; an id that was never listed, such as an
            // unnamed device, is ignored.
            BluetoothDeviceEntry entry = bluetoothDeviceEntries.FirstOrDefault(e => e.Id == args.Id);
            if (entry != null)
            {
                // Watcher events arrive on a worker thread, so the bound collection is changed
                // through the main window's dispatcher; Invoke waits, so ShowCounter afterwards
                // sees the new count.
                Global.menuMain.Dispatcher.Invoke(new Action(() => {
                    bluetoothDeviceEntries.Remove(entry);
                }), DispatcherPriority.Background);
                ShowCounter();
            }
        }

        private void DeviceWatcher_Updated(DeviceWatcher sender, DeviceInformationUpdate args)
        {
            MyDbg.WriteLine("DeviceWatcher_Updated");
            BluetoothDeviceEntry entry = bluetoothDeviceEntries.FirstOrDefault(e => e.Id == args.Id);
        }

        async private void DeviceWatcher_Added(DeviceWatcher sender, DeviceInformation args)
        {
            MyDbg.WriteLine("DeviceWatcher_Added");
            MyDbg.WriteLine("    Id: " + args.Id);
            MyDbg.WriteLine("  Name: " + args.Name);

            if (sender == deviceWatcher) // Make sure that the enumeration state hasn't changed.
            {
                // Endpoints without a name are not listed.
                if (!string.IsNullOrEmpty(args.Name))
                {
                    Global.menuMain.Dispatcher.Invoke(new Action(() => {
                        bluetoothDeviceEntries.Add(new BluetoothDeviceEntry(args));
                    }), DispatcherPriority.Background);
                    ShowCounter();
                }
                // Takes the piece after the first '-' in the id; only an id whose piece equals the
                // fixed value below has its GATT services fetched, and that result is only logged.
                string[] parts = args.Id.Split('-');
                string naked_id = parts[1];

                if (naked_id == "84:2e:14:aa:65:13")
                {
                    var device = await BluetoothLEDevice.FromIdAsync(args.Id);

                    var result = await device.GetGattServicesAsync();
                    MyDbg.WriteLine($"result: {result.Services}");
                    if (result.Status == GattCommunicationStatus.Success)
                    {
                        var services = result.Services;
                    }
                }
            }
        }
        /// <summary>
        /// Both helpers can be called from watcher threads, so each one changes its control through
        /// the main window's dispatcher and waits for it.
        /// </summary>
        void ShowCounter()
        {
            Global.menuMain.Dispatcher.Invoke(new Action(() => {
                Count_TextBlock.Text = bluetoothDeviceEntries.Count.ToString();
            }), DispatcherPriority.Background);
        }
        void SetLed(SolidColorBrush brush)
        {
            Global.menuMain.Dispatcher.Invoke(new Action(() => {
                Searching_Ellipse.Fill = brush;
            }), DispatcherPriority.Background);
        }
        /// <summary>
        /// The busy flag stops a second click from starting another pairing while this one awaits;
        /// the handler is async void, so the UI stays responsive in the meantime.
        /// </summary>
        async private void Pair_Click(object sender, RoutedEventArgs e)
        {
            if (pairingIsBusy) { return; }
            pairingIsBusy = true;
            var entry = BluetoothDevices_DataGrid.SelectedItem as BluetoothDeviceEntry;
            if (entry != null)
            {
                MyDbg.WriteLine("pairing...");

                // Setting up pairing arguments
                var pairingRequestedHandler = new TypedEventHandler<DeviceInformationCustomPairing, DevicePairingRequestedEventArgs>(Custom_PairingRequested);

                // Registers Custom_PairingRequested on the entry's custom pairing object before
                // pairing starts; the pairing result is only logged, and the entry's Paired flag
                // is left unchanged.
                var customPairing = entry.DeviceInfo.Pairing.Custom;
                customPairing.PairingRequested += pairingRequestedHandler;

                var result = await entry.DeviceInfo.Pairing.PairAsync(DevicePairingProtectionLevel.None);
                MyDbg.WriteLine($"DevicePairingResult: '{result.Status}'");
            }
            pairingIsBusy = false;
        }

        /// <summary>
        /// Accepts every request without checking its kind or its pin; both are only logged.
        /// </summary>
        private void Custom_PairingRequested(DeviceInformationCustomPairing sender, DevicePairingRequestedEventArgs args)
        {
            MyDbg.WriteLine($"Custom_PairingRequested: '{args.PairingKind}' '{args.Pin}'");
            args.Accept();
        }

        /// <summary>
        /// Re-entry guards for the async pair and unpair clicks, each reset once its await
        /// completes.
        /// </summary>
        private bool pairingIsBusy, unpairingIsBusy;

        /// <summary>
        /// Unpairs the selected entry, with its own busy flag so a pair and an unpair can be in
        /// flight at once.
        /// </summary>
        async private void Unpair_Click(object sender, RoutedEventArgs e)
        {
            if (unpairingIsBusy) { return; }
            unpairingIsBusy = true;
            var entry = BluetoothDevices_DataGrid.SelectedItem as BluetoothDeviceEntry;
            if (entry != null)
            {
                var unpairingResult = await entry.DeviceInfo.Pairing.UnpairAsync();
                MyDbg.WriteLine(unpairingResult.Status);
                // Paired becomes false when the device is now unpaired or already was; any other
                // status, for example Failed, sets it true, and the setter refreshes PairedString
                // in the grid.
                entry.Paired = unpairingResult.Status != DeviceUnpairingResultStatus.Unpaired &&
                                    unpairingResult.Status != DeviceUnpairingResultStatus.AlreadyUnpaired;
            }
            unpairingIsBusy = false;
        }

        /// <summary>
        /// Kept until Disconnect_Click disposes it; Connect_Click overwrites it on each connect.
        /// </summary>
        private BluetoothLEDevice bluetoothLeDevice = null;
        List<GattDeviceService> serviceList;
        List<GattCharacteristic> charcteristicList;

        /// <summary>
        /// Both lists are recreated on each connect and fill with every service and with every
        /// characteristic of the STW service; selectedCharacteristic is set only when the data
        /// characteristic is found.
        /// </summary>
        async private void Connect_Click(object sender, RoutedEventArgs e)
        {
            serviceList = new List<GattDeviceService>();
            charcteristicList = new List<GattCharacteristic>();

            var entry = BluetoothDevices_DataGrid.SelectedItem as BluetoothDeviceEntry;
            if (entry != null)
            {
                // FromIdAsync returns null when no LE device matches the id, which is logged as a
                // failed connect.
                bluetoothLeDevice = await BluetoothLEDevice.FromIdAsync(entry.Id);

                if (bluetoothLeDevice == null)
                {
                    MyDbg.WriteLine("Failed to connect to device.");
                }
                else
                {
                    MyDbg.WriteLine("connected to device");
                    // Note: BluetoothLEDevice.GattServices property will return an empty list for unpaired devices. For all uses we recommend using the GetGattServicesAsync method.
                    // BT_Code: GattServices returns all the GATT services on the device. Services are branch nodes in an ATT Table
                    // and can contain included services (also known as secondary services) and characteristics. Use the GattCharacteristics
                    // property to get a service's characteristics.
                    GattDeviceServicesResult result = await bluetoothLeDevice.GetGattServicesAsync(BluetoothCacheMode.Uncached);

                    if (result.Status == GattCommunicationStatus.Success)
                    {
                        var services = result.Services;
                        MyDbg.WriteLine(string.Format("Found {0} services", services.Count));
                        foreach (var service in services)
                        {
                            serviceList.Add(service);

                            MyDbg.WriteLine($"Service UUID: {service.Uuid}");
                            // Guid.ToString() gives lowercase hyphenated text, so the Uuids table
                            // must hold the same form for these string comparisons to match.
                            if (service.Uuid.ToString() == Uuids[TcadServices.Service_StwService])
                            {
                                MyDbg.WriteLine($"found STWService");

                                GattCharacteristicsResult characteristicResult;
                                characteristicResult = await service.GetCharacteristicsAsync(BluetoothCacheMode.Uncached);
                                if (characteristicResult.Status == GattCommunicationStatus.Success)
                                {
                                    var characteristics = characteristicResult.Characteristics;
                                    MyDbg.WriteLine($"Found {characteristics.Count} characteristics");
                                    foreach (var characteristic in characteristics)
                                    {
                                        charcteristicList.Add(characteristic);
                                        MyDbg.WriteLine($"  Characteristic UUID: {characteristic.Uuid}");
                                        if (characteristic.Uuid.ToString() == Uuids[TcadServices.Characteristic_StwService_StwData])
                                        {
                                            MyDbg.WriteLine($"found Command ({characteristic.UserDescription})");

                                            // This path attaches the handler and writes the Notify
                                            // descriptor directly, without AddValueChangedHandler,
                                            // so subscribedForNotifications and
                                            // registeredCharacteristic keep their previous values.
                                            characteristic.ValueChanged += Characteristic_ValueChanged;

                                            // register notify for characteristic
                                            // BT_Code: Must write the CCCD in order for server to send notifications.
                                            await characteristic.WriteClientCharacteristicConfigurationDescriptorWithResultAsync(
                                                        GattClientCharacteristicConfigurationDescriptorValue.Notify);

                                            // The data characteristic becomes the target of
                                            // SendCmd and Notify_Click.
                                            selectedCharacteristic = characteristic;
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        MyDbg.WriteLine("Device unreachable");
                    }
                }
            }
        }

        GattCharacteristic selectedCharacteristic;

        /// <summary>
        /// Enter in the text box sends, just like the send button.
        /// </summary>
        private void SendText_TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                SendCmd();
            }
        }

        private void Send_Click(object sender, RoutedEventArgs e)
        {
            SendCmd();
        }

        /// <summary>
        /// Appends a carriage return and sends the text as UTF-8 without waiting for an
        /// acknowledgement, so "ABC" goes out as the four bytes 41 42 43 0D. With no characteristic
        /// selected nothing happens, and the result status is only logged.
        /// </summary>
        async private void SendCmd()
        {
            if (selectedCharacteristic != null)
            {
                string cmd = SendText_TextBox.Text + '\r';
                MyDbg.WriteLine("Sending " + cmd.Crlf());

                var Buffer = CryptographicBuffer.ConvertStringToBinary(cmd, BinaryStringEncoding.Utf8);
                var result = await selectedCharacteristic.WriteValueWithResultAsync(Buffer, GattWriteOption.WriteWithoutResponse);
                if (result.Status == GattCommunicationStatus.Success)
                {
                    MyDbg.WriteLine($"Successfully wrote value to device");
                }
                else
                {
                    MyDbg.WriteLine($"Write failed: {result.Status}");
                }
            }
        }

        /// <summary>
        /// Disposing releases this app's BluetoothLEDevice; a click with nothing open only logs.
        /// </summary>
        private void Disconnect_Click(object sender, RoutedEventArgs e)
        {
            if (bluetoothLeDevice == null)
            {
                MyDbg.WriteLine("not connected");
                return;
            }

            bluetoothLeDevice.Dispose();
            bluetoothLeDevice = null;
        }

        private void CreatePort_Click(object sender, RoutedEventArgs e)
        {

        }
        #region notify

        /// <summary>
        /// The characteristic that AddValueChangedHandler attached to, kept so that removal
        /// detaches from that same object even if selectedCharacteristic changes later.
        /// </summary>
        GattCharacteristic registeredCharacteristic;
        bool subscribedForNotifications = false;

        /// <summary>
        /// Toggles the subscription on the selected characteristic. Subscribing prefers Indicate
        /// over Notify when both are supported and writes None when neither is; the handler is
        /// added only after the descriptor write reports success.
        /// </summary>
        async private void Notify_Click(object sender, RoutedEventArgs e)
        {
            if (selectedCharacteristic == null) { return; }
            if  (!subscribedForNotifications)
            {
                // Initialize status
                GattCommunicationStatus status = GattCommunicationStatus.Unreachable;
                var cccdValue = GattClientCharacteristicConfigurationDescriptorValue.None;
                if (selectedCharacteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Indicate))
                {
                    cccdValue = GattClientCharacteristicConfigurationDescriptorValue.Indicate;
                }

                else if (selectedCharacteristic.CharacteristicProperties.HasFlag(GattCharacteristicProperties.Notify))
                {
                    cccdValue = GattClientCharacteristicConfigurationDescriptorValue.Notify;
                }

                try
                {
                    // BT_Code: Must write the CCCD in order for server to send notifications.
                    status = await selectedCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(cccdValue);
                    if (status == GattCommunicationStatus.Success)
                    {
                        AddValueChangedHandler();
                        MyDbg.WriteLine("Successfully subscribed for value changes");
                    }
                    else
                    {
                        MyDbg.WriteLine(string.Format("Error registering for value changes: {0}", status));
                    }
                }
                catch (Exception ex)
                {
                    MyDbg.WriteLine(ex.Message);
                }
            }
            else
            {
                // unsubscribe
                try
                {
                    // BT_Code: Must write the CCCD in order for server to send indications.
                    // We receive them in the ValueChanged event handler.
                    // Note that this sample configures either Indicate or Notify, but not both.
                    var result = await
                            selectedCharacteristic.WriteClientCharacteristicConfigurationDescriptorAsync(
                                GattClientCharacteristicConfigurationDescriptorValue.None);
                    // The flag is cleared only when the device accepts the None write; otherwise
                    // the subscription stays recorded and the next click tries to unsubscribe
                    // again.
                    if (result == GattCommunicationStatus.Success)
                    {
                        RemoveValueChangedHandler();
                        subscribedForNotifications = false;
                        MyDbg.WriteLine("Successfully un-registered for notifications");

                    }
                    else
                    {
                        MyDbg.WriteLine($"Error un-registering for notifications: {result}");
                    }
                }
                catch (UnauthorizedAccessException ex)
                {
                    MyDbg.WriteLine(ex.Message);
                }
            }
        }

        /// <summary>
        /// Each value replaces the answer box's text rather than appending to it; the event comes
        /// off the UI thread, so the box is set through its dispatcher.
        /// </summary>
        private void Characteristic_ValueChanged(GattCharacteristic sender, GattValueChangedEventArgs args)
        {
            MyDbg.WriteLine("Characteristic_ValueChanged");
            var newValue = args.CharacteristicValue;
            string data = RetrieveStringFromUtf8IBuffer(newValue).Crlf();
            Answer_TextBox.Dispatcher.Invoke(() => Answer_TextBox.Text = data, DispatcherPriority.Background);
        }

        #endregion notify

        #endregion from ScanningForBluetoothSmartDevices-sample

        /// <summary>
        /// Relabels the button on every call, but attaches the handler only once, guarded by the
        /// flag.
        /// </summary>
        private void AddValueChangedHandler()
        {
            Notify_Button.Content = "Klappe halten";
            if (!subscribedForNotifications)
            {
                registeredCharacteristic = selectedCharacteristic;
                registeredCharacteristic.ValueChanged += Characteristic_ValueChanged;
                subscribedForNotifications = true;
            }
        }

        /// <summary>
        /// With UTF-8 set, ReadString counts bytes, so passing the buffer length reads the whole
        /// buffer; the using block disposes the reader afterwards.
        /// </summary>
        public string RetrieveStringFromUtf8IBuffer(IBuffer theBuffer)
        {
            using (DataReader reader = DataReader.FromBuffer(theBuffer))
            {
                reader.UnicodeEncoding = UnicodeEncoding.Utf8;
                return reader.ReadString(theBuffer.Length);
            }
        }
        /// <summary>
        /// Detaches from the recorded characteristic and forgets it; the caller clears
        /// subscribedForNotifications itself.
        /// </summary>
        private void RemoveValueChangedHandler()
        {
            Notify_Button.Content = "notify";
            if (subscribedForNotifications)
            {
                registeredCharacteristic.ValueChanged -= Characteristic_ValueChanged;
                registeredCharacteristic = null;
            }
        }
    }
}
