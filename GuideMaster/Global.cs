/*
 * Global.cs holds the application's shared state as static fields and provides helpers that read
 * it. The main window, the menus, the repositories, the connection objects and the settings all
 * live in these fields, so they must be assigned before any helper that reads them is called.
 * Helpers report the connected controller type from settings, route tool lookups to one of two
 * repositories, and push repository collections into every menu grid that shows them. They also
 * localize resource strings and check licenses with optional message boxes. A separate Hardware
 * class ties license validation to a license folder or file.
 */
using GuideMaster.EVBEVEL;
using GuideMaster.EVBEVEL.Skins;
using GuideMaster.Connections;
using GuideMaster.Diagram;
using GuideMaster.ImageAssistant;
using GuideMaster.Properties;
using GuideMaster.RalreTroGui;
using ControllerCore766;
using MsgBoxDialog;
using MyDebug;
using OpenProtocolInterpreter;
using Security;
using BelriRia;
using AlredorBasics;
using SolteLor;
using SolteLor.ButtonMenu;
using SolteLor.ImageGroup;
using TalriZo;
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using GregsStack.InputSimulatorStandard;
using HardwareValidation;
using LicenseControl;

namespace GuideMaster
{
    public static class Global
    {
        public static double defaultTorqueTolerance = 10;
        public static double defaultAngleTolerance = 10;

        private static string _ctu = "CONTROLLER_USER";
        private static string _ctw = "CONTROLLER_PASSWORD";
        private static int _ctp = 22;

        public static string CTU
        {
            get { return _ctu; }
        }

        public static string CTW
        {
            get { return _ctw; }
        }

        public static int CTP
        {
            get { return _ctp; }
        }

        #region Satic members

        public static bool saveButtonEnabled = false;

        /// <summary>
        /// Read by the tightening grids; change it through SetCountInfinite so those grids are
        /// refreshed, since assigning it directly leaves them showing the old state.
        /// </summary>
        public static bool batchSize0IsInfinite = false;

        public static SolidColorBrush WhiteBrush = System.Windows.Media.Brushes.White;
        public static SolidColorBrush TextBoxWarnBrush = System.Windows.Media.Brushes.LightPink;
        public static SolidColorBrush RedBrush = System.Windows.Media.Brushes.Red;
        public static SolidColorBrush IndianRedBrush = System.Windows.Media.Brushes.IndianRed;
        public static SolidColorBrush GreenBrush = System.Windows.Media.Brushes.Green;
        public static SolidColorBrush DarkGreenBrush = System.Windows.Media.Brushes.DarkGreen;
        public static SolidColorBrush GrayBrush = System.Windows.Media.Brushes.Gray;
        public static SolidColorBrush BlackBrush = System.Windows.Media.Brushes.Black;
        public static SolidColorBrush ProOptBrush = System.Windows.Media.Brushes.DarkBlue;

        public static ButtonMenu<EvbevelMenuNumbers> evbevelButtonMenu;
        public static DebugOutput debugOutput;
        public static Skin currentEvbeVelSkin;
        public static MenuTightenings menuTightenings;
        public static MenuSequences menuSequences;
        public static MenuDevices menuDevices;
        public static MenuDevices_Wrench menuDevicesWrench;
        public static MenuDevices_Bluetooth menuDevicesBluetooth;
        public static MenuDevices_BaseStation menuDevicesBaseStation;
        public static MenuDevices_Controller menuDevicesController;
        public static MenuDevices_RalreTro menuDevicesRalreTro;
        public static MenuDevices_TcpIp menuDevicesTcpIp;
        public static DiagramBase graphicsBase;
        public static AssistControl currentAssistControl;
        /// <summary>
        /// Yields null when no assistant control is set or it has no user control, so callers must
        /// handle a null repository.
        /// </summary>
        public static MarkerRepository currentMarkerRepository => currentAssistControl?.AssistantUserControl?.MarkerRepository;
        public static MenuDatabase menuDatabase;
        public static MenuTools menuTools;
        public static MenuSettings menuSettings;
        public static MenuExecution menuExecution;
        public static MenuJobs menuJobs;
        public static ControllerCore controllerCore;
        public static ConnectManager connectManager;

        public static string dataFolderName;

        public static Barcode barcode;
        public static Indicator transferIndicator;
        public static Indicator barcodeIndicator;

        public static bool quitWithoutSave;

        public static IpAddressManager ipAddressManagerController;
        public static IpAddressManager ipAddressManagerRalreTro;

        public static ProgramVariants programVariants;

        public static ButtonMenu<MenuNumbers> buttonMenu;

        public static SettingsForAll settingsForAll;

        public static ImageGroup imageAssistantImageGroup;

        public static TempDir tempDirPdf;

        public static SerialCore serialCore { get; set; }
        public static Settings settings;
        public static string currentDeviceHardwareId;

        public static GmToolRepository gmToolRepository;
        public static GmTighteningRepository gmTighteningRepository;
        public static ExecutionParamRepository executionParamRepository;
        public static GmResultRepository gmResultRepository;
        public static GmControllerRepository gmToolControllerRepository;
        public static GmControllerRepository gmVxControllerRepository;
        public static GmToolRepository controllerToolRepository;
        public static GmTighteningRepository controllerTighteningRepository;

        public static GmJobRepository gmJobRepository;
        public static SequenceElementRepository sequenceElementRepository;

        public static KeyboardSend keyboardSend;
        public static KeyboardWindows keyboardWindows;

        public static MainWindow menuMain;

        public static int currentSerNum;
        public static DateTime? lastConnected;
        public static DateTime currentBuildDate;

        public static SequenceRepository sequenceRepository;

        public static Sequence currentSequence;

        public static PriorityWarning priorityWarning;

        public static MultiStart multiStart;

        public static string[] args;

        public static EvbevelMain evbevelMainWindow;

        public static EVBEVEL.Order evbevelOrder;

        #endregion

        #region Is Any Controller

        /// <summary>
        /// Indicates whether Any Controller is selected
        /// </summary>
        public static bool IsAnyControllerSelected()
        {
            // Requires settings to be assigned; the stored device type is cast to ConnectionType
            // without a range check.
            return IsAnyController((ConnectionType)settings.ConnectedDeviceType);
        }

        /// <summary>
        /// Indicates whether the connection type is Any Controller
        /// </summary>
        public static bool IsAnyController(ConnectionType type)
        {
            // True exactly for the two types that IsToolController and IsXmlController recognise
            // one each, so it is their union.
            return (type == ConnectionType.Controller766) || (type == ConnectionType.RalreTro);
        }

        public static bool IsAnyControllerConnected()
        {
            // The connection flag is checked first, so a selected controller that is not connected
            // yields false.
            if (!DeviceConnected) return false;
            return IsAnyControllerSelected();
        }
        #endregion

        #region Is Xml Controller
        /// <summary>
        /// Indicates whether Tool Controller is selected
        /// </summary>
        public static bool IsToolControllerSelected()
        {
            return IsToolController((ConnectionType)settings.ConnectedDeviceType);
        }

        /// <summary>
        /// Indicates whether the connection type is Tool Controller
        /// </summary>
        public static bool IsToolController(ConnectionType type)
        {
            return type == ConnectionType.Controller766;
        }

        public static bool IsXmlController(ConnectionType type)
        {
            return type == ConnectionType.RalreTro;
        }

        /// <summary>
        /// Indicates whether Xml Controller is selected
        /// </summary>
        public static bool IsXmlControllerSelected()
        {
            return IsXmlController((ConnectionType)settings.ConnectedDeviceType);
        }
        #endregion

        #region Repositories

        public static GmTool GetTool(int toolId)
        {
            // Ids below 1000 are looked up among the tools read from the controller, and all other
            // ids in the program's own tool repository. For example, GetTool(5) returns null while
            // the controller list is null or empty, and GetTool(1200) always goes to
            // gmToolRepository.
            if (toolId < 1000)
            {
                if (controllerToolRepository?.observableGmToolList == null || controllerToolRepository.observableGmToolList.Count == 0)
                {
                    return null;
                }

                return controllerToolRepository.GetTool(toolId);
            }

            return gmToolRepository.GetTool(toolId);
        }

        public static void SetAllTools(GmToolRepository toolRepository)
        {
            // A null repository passes null to every view, which clears the tool grid and the tool
            // combo boxes instead of leaving old tools in them.
            System.Collections.ObjectModel.ObservableCollection<GmTool> toolCollection = null;
            if (toolRepository != null) toolCollection = toolRepository.observableGmToolList;
            // The same collection instance is shared by all four menus, so changes to it show up
            // in each of them.
            menuTools.SetToolGridSource(toolCollection);
            menuSequences.SetToolComboSource(toolCollection);
            menuExecution.SetToolComboSource(toolCollection);
            menuTightenings.SetToolComboSource(toolCollection);
        }

        public static void SetAllTightenings(GmTighteningRepository tighteningRepository)
        {
            // Passing null empties all four tightening grids; the menus listed here must already
            // exist or this throws.
            System.Collections.ObjectModel.ObservableCollection<GmTightening> tighteningCollection = null;
            if (tighteningRepository != null) tighteningCollection = tighteningRepository.observableGmTighteningList;
            menuTightenings.SetTighteningGridSource(tighteningCollection);
            menuSequences.Tightenings.SetTighteningGridSource(tighteningCollection);
            menuExecution.SetTighteningGridSource(tighteningCollection);
            menuJobs.SetTighteningGridSource(tighteningCollection);
        }

        public static void SetAllJobs(GmJobRepository jobRepository)
        {
            // Like SetAllTools: a null repository clears both job grids, otherwise the job and
            // execution menus share one collection.
            System.Collections.ObjectModel.ObservableCollection<GmJob> jobCollection = null;
            if (jobRepository != null) jobCollection = jobRepository.observableGmJobList;
            menuJobs.SetJobGridSource(jobCollection);
            menuExecution.SetJobGridSource(jobCollection);
        }

        #endregion

        #region Device Connection

        public static bool DeviceConnected
        {
            get { return deviceConnected; }
            set
            {
                // Ereignis verschicken bei Änderungen
                if (!deviceConnected & value && DeviceConnect != null)
                {
                    EventArgs e = new EventArgs();
                    DeviceConnect(null, e);
                }
                if (deviceConnected && !value && DeviceDisconnect != null)
                {
                    EventArgs e = new EventArgs();
                    DeviceDisconnect(null, e);
                }

                // The field is updated after the handlers run, so a handler that reads
                // DeviceConnected still sees the previous value.
                deviceConnected = value;
            }
        }

        public static event EventHandler<EventArgs> DeviceConnect;
        public static event EventHandler<EventArgs> DeviceDisconnect;

        public static bool disconnectActive;

        public static bool ControllerHasV6Scripts
        {
            get; set;
        }

        /// <summary>
        /// Device Connection
        /// </summary>
        private static bool deviceConnected;

        #endregion

        public static ConnectionType currentConnectionType;
        public static ControllerDevice currentControllerDevice;

        public static MidInterpreter midInterpreter;
        public static ConnectionRepository connectionRepository;

        /// <summary>
        /// Zentrale Implementierung des Statuszugriffs
        /// </summary>
        public static Details detailWindow;

        public static Wizard wizard;

        public static Password passwordClass;

        /// <summary>
        /// Variable zum Erkennen, wann alle Guis geladen sind.
        /// </summary>
        public const int guisToLoad = 17;

        public static int UniqueCount
        {
            get
            {
                // Post-increment returns the current value and then advances it; the counter
                // starts at 100, so successive reads give 100, 101, 102 and so on.
                return uniqueCount++;
            }
        }
        #region EventHandler

        public static void GuiTransferLoaded(object sender, RoutedEventArgs e)
        {
            // Counts against the constant guisToLoad; guiLoadedCounter starts at 0 and reaches 17
            // after seventeen Loaded events.
            MyDbg.WriteLine($"#################################### loaded {sender}");
            // Only counted; InitAfterAllLoaded runs once at the end of Window_ContentRendered,
            // when every Loaded event has come.
            guiLoadedCounter++;
        }

        #endregion

        #region Controller System

        public static int controllerSystem;
        public static bool controllerLicenseOkay;
        public static bool customMidsAllowed;
        public static bool obsoleteControllerSoftware;
        public static bool allLoaded;
        public static bool contentRendered;
        public static LicenseGui licenseGui;
        /// <summary>
        /// Formate werden in CultureInformationen gehalten.
        /// </summary>
        public static CultureInfo guiCultureInfo;
        #endregion

        /// <summary>
        /// Returns name GmChangeState
        /// </summary>
        /// <returns></returns>
        public static string GetChangeStateName(GmChangeState changeState)
        {
            // The table is rebuilt on every call so the texts follow the current UI culture.
            // Unchanged and DeleteDone map to an empty string; a state not in the table makes the
            // indexer throw KeyNotFoundException.
            var dictionary = new Dictionary<GmChangeState, string>
            {
                {GmChangeState.Unchanged, ""},
                {GmChangeState.Changed,GetLoc("ChangeState_Changed")},
                {GmChangeState.Deleted,GetLoc("ChangeState_Deleted")},
                {GmChangeState.New,GetLoc("ChangeState_New")},
                {GmChangeState.DeleteDone,""}
            };
            return dictionary[changeState];
        }

        /// <summary>
        /// Legt fest, ob die Anzahl der zu verlangenden Schraubvorgänge unendlich ist
        /// </summary>
        /// <param name="ci"></param>
        public static void SetCountInfinite(bool ci)
        {
            // The flag is stored first so the three grids below read the new value when they
            // refresh and redraw batch size 0 accordingly.
            batchSize0IsInfinite = ci;
            menuTightenings.RefreshGrid();
            menuSequences.Tightenings.RefreshTighteningGrid();
            menuExecution.RefreshTighteningGrid();
        }


        public static RalreTroGui.VxConnection vxConnection;
        public static bool firstTelegramReceived;

        /// <summary>
        /// String des Lokalisierungseintrages im Ressourcefile
        /// </summary>
        public static string GetLoc(string name, params object[] args)
        {
            // Resolves against the current UI culture at each call, so a culture change takes
            // effect on the next lookup.
            CultureInfo cultureInfo = CultureInfo.CurrentUICulture;
            return SolteLor.Misc.GetLoc(Resource.ResourceManager, cultureInfo, name, args);
        }

        public static string GetLocL(string name, string language, params object[] args)
        {
            // A null or empty language falls back to the current UI culture; an unknown culture
            // name makes CultureInfo.GetCultureInfo throw.
            CultureInfo cultureInfo = string.IsNullOrEmpty(language) ? CultureInfo.CurrentUICulture : CultureInfo.GetCultureInfo(language);
            return SolteLor.Misc.GetLoc(Resource.ResourceManager, cultureInfo, name, args);
        }

        /// <summary>
        /// Übersetzung von Bool in True/False
        /// </summary>
        /// <param name="b"></param>
        /// <returns>True oder False</returns>
        public static string GetLocBool(bool b)
        {
            // Localises a boolean through the execution status resource texts rather than using
            // bool.ToString.
            if (!b) return GetLoc("Execution_Status_False");
            return GetLoc("Execution_Status_True");
        }

        /// <summary>
        /// Sendet ein Kommando per Serieller Schnittstelle zum Wrench und gibt die Antwort zurück
        /// </summary>
        /// <param name="commandString">Kommando welches gesendet wird</param>
        /// <returns>Antwort des Wrenches</returns>
        public static string SendGet(string commandString)
        {
            // Returns an empty string rather than throwing when no serial core exists or no device
            // is connected, so callers cannot tell an empty answer from a missing link.
            if (serialCore == null) return "";
            if (serialCore.ConnectedDevice == TalriZo.SerialCore.ConnectedDeviceType.None) return "";

            return serialCore.SendGet(commandString, 0);
        }

        /// <summary>
        /// Zeigt Busy-Pointer bis ShowNormalPointer aufgerufen wird
        /// </summary>
        public static void ShowBusyPointer()
        {
            MyDbg.WriteLine("ShowBusyPointer()");
            // OverrideCursor applies to the whole application and stays until ShowNormalPointer
            // sets it back to null.
            Mouse.OverrideCursor = Cursors.Wait;
        }

        public static void ShowNormalPointer()
        {
            MyDbg.WriteLine("ShowNormalPointer()");
            Mouse.OverrideCursor = null;
        }


        public static void BeepPointer()
        {
            MyDbg.WriteLine("BeepPointer()");
            // Blocks the calling thread for 250 ms and then clears the override, which also
            // removes a busy pointer that was set before this call.
            Mouse.OverrideCursor = Cursors.No;
            Thread.Sleep(250);
            Mouse.OverrideCursor = null;
        }

        #region programversionstring

        /// <summary>
        /// Programmversion
        /// </summary>
        /// <returns></returns>
        public static string GetVersionString()
        {
            // Joins the three parts with dots; for example version 3, revision 2 and subrevision
            // 15 give "3.2.15".
            return $"{versionNumber}.{versionMinor}.{buildNumber}";
        }

        public static readonly int versionNumber = Constants.version;
        public static readonly int versionMinor = Constants.revision;
        public static readonly int buildNumber = Constants.subrevision;
        public static readonly string lastBuildTime = BuildDate.buildDate;

        /// <summary>
        /// Programmversion in ihren drei Teilen
        /// </summary>
        public static class AppVersion
        {
            /// <summary>
            /// Exposes the same three fields that GetVersionString formats, under named parts.
            /// </summary>
            public static int VersionMain => versionNumber;
            public static int VersionSub => versionMinor;
            public static int VersionPatch => buildNumber;
        }

        #endregion

        public static void NotYet()
        {
            MsgBox.Show(GetLoc("Main_Req_Text_NotYet"), GetLoc("Main_Req_Title_NotYet"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Stellt sicher, daß die Pro-Feature-Abfrage im Fehlerfall den Aufrufer im Debug-Output ausgibt.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <param name="file"></param>
        /// <param name="line"></param>
        public static bool CheckPro([CallerMemberName] string propertyName = "", [CallerFilePath] string file = "", [CallerLineNumber] int line = 0)
        {
            // Calls ProLicenseIsActive with dialogs on, so a failure shows the license message to
            // the user as well as logging the caller.
            bool result = ProLicenseIsActive();
            if (!result)
            {
                // The caller-info attributes supply the calling member, source file and line, so
                // the log shows which feature asked for Pro.
                MyDbg.WriteLine($"CheckPro() called from {propertyName} {file} {line}");
            }
            return result;
        }

        public static bool ProLicenseIsActive(bool useDialogs = true)
        {
            return LicenseIsActive(LicenseIdentifier.IdentifierNumber.GuideMasterPro, useDialogs);
              
        }

        public static bool DiagramLicenseIsActive(bool useDialogs = true)
        {
            return LicenseIsActive(LicenseIdentifier.IdentifierNumber.GuideMasterDiagram, useDialogs);
             
        }

        /// <summary>
        /// Checks run in a fixed order, and the first failure decides the message. A missing
        /// license GUI returns false without a dialog. After that come validity (error), activation
        /// (warning) and hardware presence (error). The result is true only when all three pass;
        /// useDialogs false suppresses every message but not the result.
        /// </summary>
        private static bool LicenseIsActive(LicenseIdentifier.IdentifierNumber id, bool useDialogs = true)
        {
            if (licenseGui == null)
            {
                return false;
            }

            // The name is only used to fill in the localized message texts below.
            string name = licenseGui.GetName(id);
            LicenseInfo licenseInfo = licenseGui.GetLicenseInfo(id);

            if (licenseInfo == null || !licenseInfo.IsValid)
            {
                if (useDialogs)
                {
                    MsgBox.ShowError(GetLoc("Main_Req_License_NotInstalled", name));
                }
                return false;
            }

            if (!licenseInfo.IsActive)
            {
                if (useDialogs)
                {
                    MsgBox.ShowWarning(GetLoc("Main_Req_License_NotActivated", name));
                }
                return false;
            }

            if (!licenseInfo.HardwareFound)
            {
                if (useDialogs)
                {
                    MsgBox.ShowError(GetLoc("Main_Req_License_NoHardware", name));
                }
                return false;
            }

            return true;
        }

        /// <summary>
        /// Frag nach bei einzelnem Eintrag löschen
        /// </summary>
        public static bool SureToRemoveSingleEntry()
        {
            // Holding either Ctrl key or turning off AskForDelete deletes without asking;
            // otherwise only a Yes answer counts as consent.
            if (!settings.AskForDelete || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) return true;
            return MsgBox.ShowQuestion(GetLoc("Main_Req_Text_DeleteEntry")) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Frag nach bei mehreren Einträgen löschen
        /// </summary>
        public static bool SureToRemoveMultipleEntries()
        {
            // Same rule as for a single entry, with the plural question text.
            if (!settings.AskForDelete || Keyboard.IsKeyDown(Key.LeftCtrl) || Keyboard.IsKeyDown(Key.RightCtrl)) return true;
            return MsgBox.ShowQuestion(GetLoc("Main_Req_Text_DeleteEntries")) == MessageBoxResult.Yes;
        }

        /// <summary>
        /// Prüft ob für Kommandos ein Kommandoport gewählt ist
        /// Wenn nicht, wird ein entsprechender Hinweis ausgeliefert
        /// </summary>
        /// <returns>Kommando OK?</returns>
        public static bool CommandPortRequired()
        {
            // Returns false for a tool controller on a single connection port or an XML controller
            // using the AB port setting; any other selection, including no controller, returns
            // true.
            if ((IsToolControllerSelected() && settings.ConnectionPortType == Settings.ConnectionPorts.Single) || 
                (IsXmlControllerSelected() && settings.UsedVxPorts == Settings.UsedVxPort.AB))
            {
                // The warning is shown only while a device is connected, but the false result is
                // returned either way.
                if (DeviceConnected)
                {
                    MsgBox.Show(GetLoc("Main_Req_Text_RequiresCmdPort"), GetLoc("Main_Req_Title_RequiresCmdPort"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                return false;
            }

            return true;
        }

        /// <summary>
        /// Stellt fest, ob ein MID mit Custom-Feldern gesendet bzw. empfangen werden darf.
        /// Gibt ggf. einen Hinweis aus.
        /// </summary>
        /// <returns></returns>
        public static bool CustomMidsAllowed()
        {
            // The warning is shown every time the flag is false, so repeated calls repeat the
            // message box.
            if (customMidsAllowed) return true;
            MsgBox.Show(GetLoc("Main_Req_Text_ControllerSoftwareTooOld"), GetLoc("Main_Req_Title_ControllerSoftwareTooOld"), MessageBoxButton.OK, MessageBoxImage.Warning);
            return false;
        }

        public static void HandleSerNumStatus(string text, TextBox textBox, TextBlock status)
        {
            // A disabled box shows no status and a white background, whatever its text is.
            if (!textBox.IsEnabled)
            {
                status.Text = "";
                textBox.Background = WhiteBrush;
                return;
            }

            // Checks run from coarse to fine and stop at the first failure: empty, not an integer,
            // not exactly nine characters, failed checksum. Any nine-digit string fits in an int,
            // so it reaches the checksum check. For example, "12345" parses but has five
            // characters, so it gets the digit-count message.
            if (text == "")
            {
                status.Text = GetLoc("SerNumStatus_NoNumber"); // "Keine Nummer";
                status.Style = styleRed;
                textBox.Background = TextBoxWarnBrush;
                return;
            }

            if (!int.TryParse(text, out _))
            {
                status.Text = GetLoc("SerNumStatus_NotANumber"); // "Keine Zahl";
                status.Style = styleRed;
                textBox.Background = TextBoxWarnBrush;
                return;
            }

            if (text.Length != 9)
            {
                status.Text = GetLoc("SerNumStatus_LessThan9Digits"); // "Weniger als 9 Ziffern";
                status.Style = styleRed;
                textBox.Background = TextBoxWarnBrush;
                return;
            }



            // The nine digits are validated with Basics.IsEanValid before the number is marked as
            // okay.
            if (!Basics.IsEanValid(text))
            {
                status.Text = GetLoc("SerNumStatus_ChecksumInvalid"); // "Prüfsumme nicht korrekt";
                status.Style = styleRed;
                textBox.Background = TextBoxWarnBrush;
                return;
            }

            status.Text = GetLoc("SerNumStatus_Okay"); // "in Ordnung";
            status.Style = styleGreen;
            textBox.Background = WhiteBrush;
        }

        public static void RestartAppWithDialog(bool saveAll)
        {
            ShowBusyPointer();
            // The box is opened with Show, not a modal call, so the save and the wait below
            // proceed while it is displayed.
            var box = new MsgBox(GetLoc("Main_Req_Restart"), MessageBoxImage.Information, true);
            box.Show();
            if (saveAll)
            {
                menuMain.SaveAll();
            }

            // Keeps the busy pointer and the restart message visible for two seconds before
            // restarting.
            Thread.Sleep(2000);
            ShowNormalPointer();
            // Set before the restart so the flag is already in place when the running instance
            // closes.
            quitWithoutSave = true;
            SolteLor.Misc.RestartApp();
        }

        /// <summary>
        /// Lässt bei gewähltem Controller nur 7-Bit-ASCII-Eingaben zu
        /// </summary>
        public static void Ascii7OnlyController(object sender, TextCompositionEventArgs e)
        {
            // Input is filtered only while a controller is selected; with other devices every
            // character passes. The sender is not forwarded.
            if (IsAnyControllerSelected())
            {
                SolteLor.Handler.Ascii7Only(null, e);
            }
        }

        public static DataGridLength DataGridLength0
        {
            // Each getter builds a new value on every read.
            get { return new DataGridLength(0); }
        }

        public static DataGridLength DataGridLengthAuto
        {
            // The converter parses "auto" into an auto-sized column width.
            get { return (DataGridLength)new DataGridLengthConverter().ConvertFromString("auto"); }
        }

        public static GridLength GridLength0
        {
            get { return new GridLength(0); }
        }

        public static GridLength GridLengthStar
        {
            // The converter parses "*" into one star of proportional grid space.
            get { return (GridLength)new GridLengthConverter().ConvertFromString("*"); }
        }

        public static GridLength GridLengthAuto
        {
            get { return (GridLength)new GridLengthConverter().ConvertFromString("auto"); }
        }

        /// <summary>
        /// Zeigt den Dialog zum Senden von Kommandos, sofern Pro-Lizenz und Passwort vorliegen
        /// </summary>
        public static void SendCommandDialog(SerialCore serCore, IEnumerable<string> commands, bool showSerNum = true, string serNum = null)
        {
            // Returns without a message when serCore is null. Otherwise CheckPro may show a
            // license dialog, and only after it passes is the password prompt shown, because the
            // conditions short-circuit left to right.
            if (serCore == null || !CheckPro() || !passwordClass.EnterProtected(true)) return;

            var dialog = new SendCmdDialog
            {
                ShowSerNum = showSerNum,
                DefaultSerNum = serNum,
                SendGet = new SendCmdDialog.SendGetDelegate(serCore.SendGet),
                Commands = commands,
                SuccessIndicator = transferIndicator,
                ProgramDataPath = dataFolderName
            };
            dialog.Show();
        }

        /// <summary>
        /// Liefert den lokalisierten Namen einer Verbindungsart
        /// </summary>
        public static string GetConnectionName(ConnectionType connectionType)
        {
            // Connection types not listed here yield an empty string rather than a localized name.
            switch (connectionType)
            {
                case ConnectionType.WrenchViaCable: return GetLoc("Device_Wrench");
                case ConnectionType.BaseStation: return GetLoc("Device_BaseStation");
                case ConnectionType.RfModule: return GetLoc("Device_RfModule");
                case ConnectionType.Bluetooth: return GetLoc("Device_Bluetooth");
                case ConnectionType.Controller766: return GetLoc("Device_Controller");
                case ConnectionType.RalreTro: return GetLoc("Device_XmlController");
                case ConnectionType.TcpIp: return GetLoc("Device_Network");
                case ConnectionType.Global: return GetLoc("Tools_Connection_Global");
                default: return "";
            }
        }

        public static int guiLoadedCounter = 0;

        private static int uniqueCount = 100;

        /// <summary>
        /// These are read from the application resources when Global is first initialised, so
        /// Application.Current must exist by then. A key missing from the resources gives a null
        /// style.
        /// </summary>
        public static Style styleRed = (Style)Application.Current.Resources["TextBlockStyleRed"];
        public static Style styleGreen = (Style)Application.Current.Resources["TextBlockStyleGreen"];
        public static Style styleBlack = (Style)Application.Current.Resources["TextBlockStyleBlack"];
        public static Style textStyleOkay = (Style)Application.Current.Resources["TextBlockValueStyle"];
        public static Style textStyleWarn = (Style)Application.Current.Resources["TextBlockWarnValueStyle"];
        public static Style styleComboBoxItemWithEllipsis = (Style)Application.Current.Resources["ComboBoxItemWithEllipsis"];
    }

    public class Hardware
    {
        /// <summary>
        /// Hardware validation
        /// </summary>
        public HardwareValidation.Validation validation;

        /// <summary>
        /// local Mac, 6 Bytes in a row. Here u can add local MAc.
        /// </summary>
        byte[,] validArray = new byte[,] {
            { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 },
        };

        const string identifier = "GuideMaster";
        const byte sc = 0x97;

        /// <summary>
        /// Without a file name, the local MAC table is registered and the license is read from
        /// Global.dataFolderName, which must be set beforehand. With a file name, only that file is
        /// used and the MAC table is not added.
        /// </summary>
        public Hardware(string fileName = null)
        {
            validation = new HardwareValidation.Validation(identifier);

            if (String.IsNullOrEmpty(fileName))
            {
                validation.AddLocalMacs(validArray, sc);
                validation.SetLicenseFromFolder(Global.dataFolderName);
            }
            else
                validation.SetLicenseFromFile(fileName);
        }

        public bool Check()
        {
            // Passes the validation result through unchanged; the constructor must have loaded the
            // license first.
            return validation.Check();
        }
    }
}
