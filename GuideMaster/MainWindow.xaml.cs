/*
 * Main WPF window that builds the application's shared helpers in the static Global fields,
 * restores the saved window layout and shows menus and device views for the chosen connection
 * type. The constructor sets up helpers that do not need XAML elements first, calls
 * InitializeComponent, and then wires the indicators, watchdogs and optional auto-connect to the
 * named elements. Window_ContentRendered finishes start-up: it fills the button menu, then
 * InitAfterAllLoaded and UpdateGuiFromConnectionType switch repositories, labels and tabs between
 * the tightening view and the Pset view. Watchdog callbacks and transfer results reach the UI
 * through Dispatcher.BeginInvoke. On close the window saves everything unless
 * Global.quitWithoutSave has been set.
 */
using LicenseControl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;
using MsgBoxDialog;
using MyDebug;
using Spire.Pdf;
using GregsStack.InputSimulatorStandard;
using GregsStack.InputSimulatorStandard.Native;
using Microsoft.EntityFrameworkCore;
using BelriRia;
using SolteLor;
using SolteLor.ButtonMenu;
using SolteLor.UserReport;
using TalriZo;
using AlredorBasics;
using OpenProtocolInterpreter;
using ControllerCore766.OpenProtocol;
using RalreTro;
using GuideMaster.Remote;
using Security;
using HardwareValidation;
using GuideMaster.EVBEVEL.Skins;
using System.Runtime.Versioning;
using GuideMaster.ImageAssistant;

namespace GuideMaster
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Gives XAML bindings access to the global settings object; it works because DataContext
        /// is set to this window near the end of the constructor.
        /// </summary>
        public Settings        GlobalSettings { get { return Global.settings; } }
        /// <summary>
        /// Set to true right after InitializeComponent and never changed afterwards; Info_Click
        /// returns at once until it is set, because the dialog it builds reads named elements and
        /// the priority warning.
        /// </summary>
        private readonly bool  guiCreated;
        /// <summary>
        /// True for the whole constructor and cleared only as its last step.
        /// DeviceType_SelectionChanged returns early while it is set, so selection changes raised
        /// during construction are not treated as user input or password-protected actions.
        /// </summary>
        private readonly bool  initActive;
        /// <summary>
        /// License identifiers that UpdateLicenseBlink walks when it is called with null, so each
        /// of the three gets its expiry warning checked at start-up.
        /// </summary>
        private readonly LicenseIdentifier.IdentifierNumber[] identifiers;
        /// <summary>
        /// Concrete delegate type that lets lambdas be passed to Dispatcher.BeginInvoke, which
        /// needs a delegate instance. Inside this class the name hides System.Delegate.
        /// </summary>
        private delegate void  Delegate            ();
        /// <summary>
        /// Second parameterless delegate type, used only to post success-indicator updates to the
        /// dispatcher.
        /// </summary>
        private delegate void  DelegateUpdate      ();
        /// <summary>
        /// Holds the most recent info dialog so LicenseInfoButton_Click can close it before it
        /// opens the license list; it is static and is replaced on each Info_Click.
        /// </summary>
        static MsgBox infoBox;
        /// <summary>
        /// Six menu entries that UpdateGuiFromConnectionType disables when the RfModule connection
        /// type is selected and enables again for every other type.
        /// </summary>
        private readonly MenuNumbers[] buttonsRfModule = new MenuNumbers[] { MenuNumbers.Tools, MenuNumbers.Tightenings, MenuNumbers.Jobs, MenuNumbers.Sequences, MenuNumbers.Execution, MenuNumbers.Database };

        /// <summary>
        /// Order matters here: Global.menuMain is set first because later helpers receive it, and
        /// MsgBox, debug output and culture are configured before InitializeComponent so that
        /// windows created afterwards use them. Code that touches named XAML elements must stay
        /// below InitializeComponent.
        /// </summary>
        public MainWindow()
        {
            // Set before anything else so handlers fired while controls are created see an active
            // initialization.
            initActive  = true;
            identifiers = new LicenseIdentifier.IdentifierNumber[] { LicenseIdentifier.IdentifierNumber.GuideMasterPro, LicenseIdentifier.IdentifierNumber.GuideMasterDiagram, LicenseIdentifier.IdentifierNumber.GuideMasterImageAssistant };
            // Published early because Report, Barcode and the Indicator objects below all receive
            // Global.menuMain.
            Global.menuMain = this;
            MyDbg.WriteLine("MainWindow()...");
            
            // must
            UnhandledException .Add (this,        QuitWithoutSave);
            new Report() .Start(Global.menuMain);

            // Password helper named after the program; MinLength 4 means a password shorter than
            // four characters is expected to be refused by that helper.
            Global.passwordClass                         = new Password("GuideMaster");
            Global.passwordClass.MinLength               = 4;

            // The Open Protocol message interpreter and the serial core are created before any
            // connection can be made, including the optional auto-connect further down.
            Global.midInterpreter                        = Init.InitMidInterpreter();
            Global.serialCore                            = new SerialCore();
            Global.detailWindow                          = new Details();
            Global.wizard                                = new Wizard();

            // Message boxes are owned by this window unless an EVBEVEL skin later reassigns
            // ParentWindow to its own window.
            MsgBox.ParentWindow                          = this;
            MsgBox.Language                              = Global.settings.GuiLanguage;
            MsgBox.BorderBrush                           = (Brush)Application.Current.Resources["ObbetixGreenBrush"];

            MsgBox.TitleText                             = "GuideMaster";

            // The debug output window collects protocol output through CustomAppend, set up a few
            // lines below.
            Global.debugOutput                           = new DebugOutput(1000);
            Global.debugOutput.WinInfo                   = Global.settings.DebugWindowInfo;
            // When the user closes the data window, the "show data transfer" check box in the
            // RalreTro device menu is cleared so it matches the window state.
            Global.debugOutput.WindowClosed              = delegate() { Global.menuDevicesRalreTro.ShowDataTransfer_CheckBox.IsChecked = false; };
            Global.debugOutput.WindowTitle               = "GuideMaster " + Global.GetLoc("Main_DataWindow_Title");
            Global.debugOutput.SelectText                = Global.GetLoc("Main_DataWindow_Lines");
            Global.debugOutput.ClearText                 = Global.GetLoc("Main_DataWindow_Clear");
            Global.debugOutput.BackgroundColor           = Brushes.MidnightBlue;

            // Protocol files go to a "protocol" subfolder of the data folder, and protocol text is
            // sent only to the custom output, which is the debug window's append method.
            MyProt.FolderName                            = System.IO.Path.Combine(Global.dataFolderName, "protocol");
            MyProt.CustomOutput                          = new DelegateOutput(Global.debugOutput.CustomAppend);
            MyProt.DebugOutputs                          = Outputs.Custom;

            // Makes WPF format bound numbers and dates with the current culture instead of the
            // default en-US. WPF allows this metadata override only once per type in a process, so
            // it must not be repeated elsewhere.
            FrameworkElement.LanguageProperty.OverrideMetadata(typeof (FrameworkElement),  new FrameworkPropertyMetadata(XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

            // An unknown or malformed GuiLanguage makes the CultureInfo constructor throw, and the
            // catch falls back to English, so start-up never fails on a bad language setting.
            try
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo(Global.settings.GuiLanguage);
            }
            catch (Exception)
            {
                Thread.CurrentThread.CurrentUICulture = new CultureInfo("en");
            }
            // Execution and connection threads read their texts in the same language.
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture;

            // Default pass and fail texts come from localized resources; SettingsLoaded then
            // applies the user's own synonyms from the settings.
            Synonym.PassDefault                          = Global.GetLoc("Misc_DefaultPass");
            Synonym.FailDefault                          = Global.GetLoc("Misc_DefaultFail");
            Synonym.SettingsLoaded(Global.settings.SynonymPass, Global.settings.SynonymFail);
            // Button menu keyed by the MenuNumbers enum; it is only filled and shown later in
            // CreateNewButtonMenu, after the content has rendered.
            Global.buttonMenu                            = new ButtonMenu<MenuNumbers>();
            Global.buttonMenu.ButtonBrushSelected        = Global.programVariants.MajorBrush;

            Global.keyboardSend                          = new KeyboardSend();
            Global.keyboardWindows                       = new KeyboardWindows();
            // Named XAML elements such as SaveButton, the indicator canvases and ButtonMenu_Grid
            // exist only after this call.
            InitializeComponent();
            guiCreated                                   = true;

            // When another instance is already running, saving is disabled here and in SaveAll.
            // SetShowOnDisabled lets the tooltip explaining this appear even though the button is
            // disabled.
            if (Global.multiStart.AlreadyRunning)
            {
                SaveButton.IsEnabled                     = false;
                SaveButton.ToolTip                       = Global.GetLoc("Main_Program_Started_Twice_Title");
                ToolTipService.SetShowOnDisabled(SaveButton, true);
            }

            // Kept hidden until CreateNewButtonMenu has built the buttons, so an empty menu is
            // never shown.
            ButtonMenu_Grid.Visibility                   = Visibility.Hidden;
            EnableRalreTro_MenuItem.IsChecked               = Global.settings.EnableRalreTroTestGui;
            // The RalreTro entry in the device-type combo box is shown only when that device
            // family is enabled in the settings.
            DeviceTypeRalreTro_ComboBoxItem.Visibility      = Global.settings.EnableRalreTro ? Visibility.Visible : Visibility.Collapsed; 

            // The barcode reader gets its type from the stored integer setting, and its indicator
            // is linked to it so scans can be shown on BarcodeIndicatorCanvas.
            Global.barcode                               = new Barcode(Global.menuMain);
            Global.barcode.Type                          = (Barcode.Types)Global.settings.BarcodeType;
            Global.barcodeIndicator                      = new Indicator(Indicator.Types.Barcode, Global.menuMain, BarcodeIndicatorCanvas);
            Global.barcodeIndicator.VisibleTime          = 1000;
            Global.barcodeIndicator.EnableMode           = Indicator.EnableModes.ModeBarcode;
            Global.barcodeIndicator.ShowDisabledCross    = true;
            Global.barcode.Indicator                     = Global.barcodeIndicator;

            // Transfer indicator that IntUpdateSuccessIndicator updates with each success or
            // failure reported by UpdateSuccessIndicator.
            Global.transferIndicator                     = new Indicator(Indicator.Types.TransferToMid, Global.menuMain, TransferIndicatorCanvas);
            Global.transferIndicator.EnableMode          = Indicator.EnableModes.ModeEnable;
            Global.transferIndicator.IsEnabled           = true;

            // A company logo is optional per program variant; without one the image keeps its XAML
            // defaults.
            if (Global.programVariants.CompanyLogo != null)
                {
                    CompanyLogo_Image.Source             = Global.programVariants.CompanyLogo.Source;
                    CompanyLogo_Image.Height             = Global.programVariants.CompanyLogo.Height;
                }

            // The priority warning must exist before UpdateLicenseBlink, because
            // UpdatePriorityWarning returns without doing anything while Global.priorityWarning is
            // null.
            Global.priorityWarning                       = new PriorityWarning(ProgramInfo_Button);
            UpdateMainTitle();
            // Passing null checks all three identifiers once; later changes arrive one license at
            // a time through LicenseChanged.
            UpdateLicenseBlink(null);
            Global.licenseGui.LicenseChangedEventHandler +=  LicenseChanged;

            // Restores the saved position, size and state. A saved Minimized state is turned into
            // Normal so the program never starts minimized.
            if (Global.settings.WindowDims != null)
            {
                Window.Left                              = Global.settings.WindowDims.left;
                Window.Top                               = Global.settings.WindowDims.top;
                Window.Width                             = Global.settings.WindowDims.width;
                Window.Height                            = Global.settings.WindowDims.height;
                Window.WindowState                       = Global.settings.WindowDims.state == WindowState.Minimized ? WindowState.Normal : Global.settings.WindowDims.state;

                // Coordinates far off-screen, such as the -32000 values Windows reports for a
                // minimized window, are reset to 0,0 so the window opens visible.
                if (Window.Left < -10000  ||  Window.Top < -10000)
                    {
                        Window.Left                      = 0;
                        Window.Top                       = 0;
                    }
            }

            if (Global.settings.FullFrameMode)
            {
                Misc.EnableFullFrame(Global.menuMain, true);
            }

            // Bindings in the XAML resolve against this window, for example the GlobalSettings
            // property.
            DataContext                                  = this;

            // Selects the device view stored as an integer in the settings; initActive is still
            // true, so DeviceType_SelectionChanged ignores any selection change this raises.
            Global.menuDevices.SetDeviceType((ConnectionType)Global.settings.ConnectedDeviceType);
            // The connect button gets one fixed width that fits the longer of its two localized
            // captions, so it does not resize when it toggles.
            SetConnectDisconnectButtonSize();

            UpdateMainGUI       (Global.serialCore.ConnectedDevice);
            UpdateMainGuiValues (Global.serialCore.ConnectedDevice);

            // License check watchdog with an interval of 60*1000*60 = 3,600,000; its callback only
            // posts the actual work to the UI dispatcher.
            WatchDog licenseWd = new WatchDog("LicenseCheck", 60*1000*60, CheckLicense);
            licenseWd.Start();

            // Port watchdog with an interval of 1000 that runs CheckPort to notice a serial port
            // that has closed under an active connection.
            WatchDog portWd = new WatchDog("ComPortCheck", 1000, CheckPort);
            portWd.Start();

            // With AutoConnect the device stored in the settings is connected during construction,
            // before the window content has rendered.
            if (Global.settings.AutoConnect)
                {
                MyDbg.WriteLine("calling ConnectBaseStation()");
                Global.menuDevices.ConnectDevice();
                MyDbg.WriteLine("called ConnectBaseStation()");
                }

            ShowHideMenuDatabase();

            CdcTest();

            // With an EVBEVEL skin, message boxes are owned by the EVBEVEL window instead of this one.
            // Without a skin, the EVBEVEL button in settings is hidden.
            if (Global.currentEvbeVelSkin != null)
                {
                // The skin window is created and shown here; the main window stays open alongside
                // it.
                EvbevelMain evbevelWindow = new EvbevelMain();
                MsgBox.ParentWindow = evbevelWindow;
                evbevelWindow.Title = Global.currentEvbeVelSkin.WindowTitle;
                evbevelWindow.Show();
                }
            else
                {
                Global.menuSettings.EVBEVEL_Button.Visibility  = Visibility.Collapsed;
                }

            // From this point on, device-type selection changes are handled as user actions.
            initActive          = false;
        }

        /// <summary>
        /// Builds the title from the Pro license text, the version, a "  ○" marker when the
        /// settings are shared by all users, and a localized note when another instance is running.
        /// Without shared settings or a second instance the title is "GuideMaster ", the Pro text,
        /// five spaces and the version string. Returns early while the Window element does not
        /// exist yet.
        /// </summary>
        public void UpdateMainTitle()
        {
            if (Window == null)
                return;

            string s             = "";
            string infoMainLine  = Global.licenseGui.GetProText (LicenseIdentifier.IdentifierNumber.GuideMasterPro);
            string common        = Global.settingsForAll.IsCommon ? "  ○" : "";
            string multiStart    = Global.multiStart.AlreadyRunning ? ("     " + Global.GetLoc("Main_Program_Started_Twice_Title")) : "";
            Window.Title         = "GuideMaster " + infoMainLine + "     " + Global.GetVersionString()  +  s + common + multiStart;
        }

        /// <summary>
        /// Only the GuideMasterPro license changes the title, so other identifiers just update
        /// their warning entry.
        /// </summary>
        void LicenseChanged (object sender, LicenseChangeInfo ci)
            {
            if (ci.Id == LicenseIdentifier.IdentifierNumber.GuideMasterPro)
                UpdateMainTitle();
            
            UpdateLicenseBlink (ci);
            }

        /// <summary>
        /// Looks the name up in the application resources and casts the result to Image; a missing
        /// key yields null, and a resource of another type makes the cast throw.
        /// </summary>
        Image GetImageFromLocalResource (string name)
        {
            return (Image)Application.Current.Resources [name];
        }

        /// <summary>
        /// A null change means "refresh everything" and updates each identifier in the identifiers
        /// array; otherwise only the changed license is updated.
        /// </summary>
        void UpdateLicenseBlink(LicenseChangeInfo licenseChangeInfo)
        {
            if (licenseChangeInfo == null)
            {
                foreach (LicenseIdentifier.IdentifierNumber id in identifiers)
                    UpdatePriorityWarning(id);

                return;
            }

            UpdatePriorityWarning(licenseChangeInfo.Id);
        }

        /// <summary>
        /// Keeps at most one warning per license: the old entry is always removed first. No license
        /// info removes the entry by the identifier's name and stops. An invalid or inactive
        /// license leaves no warning. For ExpiresSoon, an error using DaysUntilFinalEndDate is
        /// added when IsPostExpireDate is set, and otherwise a warning using DaysUntilExpireDate,
        /// for example a text built from 5 when five days remain.
        /// </summary>
        private void UpdatePriorityWarning(LicenseIdentifier.IdentifierNumber id)
        {
            if (Global.priorityWarning == null)
                return;

            LicenseInfo licenseInfo = Global.licenseGui.GetLicenseInfo(id);

            if (licenseInfo == null)
            {
                Global.priorityWarning.RemWarning(LicenseIdentifier.GetIdentifierName(id));
                return;
            }

            Global.priorityWarning.RemWarning(licenseInfo.IdentifierName);

            if (!licenseInfo.IsValid  ||  !licenseInfo.IsActive)
                return;

            if (licenseInfo.Status == LicenseInfo.LicenseInfoStatus.ExpiresSoon)
            {
                string licenseName = LicenseIdentifier.GetLicenseName(id);

                if (licenseInfo.IsPostExpireDate)
                    Global.priorityWarning.AddWarning(PriorityWarning.WarnType.Error,   licenseInfo.IdentifierName, LicenseInfo.GetExpireAlertText(licenseName, licenseInfo.DaysUntilFinalEndDate));
                else
                    Global.priorityWarning.AddWarning(PriorityWarning.WarnType.Warning, licenseInfo.IdentifierName, LicenseInfo.GetExpireWarnText(licenseName, licenseInfo.DaysUntilExpireDate));
            }
        }

        public void ShowHideMenuDatabase()
        {
        }

        /// <summary>
        /// The temporary PDF folder is removed at each close attempt, even one that is later
        /// cancelled. Holding either Ctrl key asks whether to quit without saving: Yes sets the
        /// flag and lets the close go on, No cancels the close. Without Ctrl the close goes on and
        /// saving happens in Window_Closed.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            Global.tempDirPdf.Remove();

            if (Keyboard.IsKeyDown(Key.LeftCtrl)  ||  Keyboard.IsKeyDown(Key.RightCtrl))
            {
                if (MsgBox.Show(Global.GetLoc("Main_Req_QuitNoSave"), MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Global.quitWithoutSave = true;
                    return;
                }

                e.Cancel = true;
            }
        }

        /// <summary>
        /// Helper windows are closed and the device is disconnected before saving. Unreferenced
        /// image files are deleted only after SaveAll, so references saved in that call are
        /// counted, and only when this is the sole instance. The debug window closes last so
        /// messages written while saving still reach it.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            Global.detailWindow    .Close();
            Global.keyboardWindows .Close();
            Global.wizard          .Close();
            Global.passwordClass   .Close();

            if (Global.evbevelMainWindow != null)
            {
                Global.evbevelMainWindow.Close();
                Global.evbevelMainWindow = null;
            }

            Global.menuDevices.DisconnectDevice();

            if (!Global.quitWithoutSave)
            {
                SaveAll();
                if (!Global.multiStart.AlreadyRunning)
                    Global.imageAssistantImageGroup.DeleteAllUnreferencedImageFiles();
            }

            Global.debugOutput.Close();
        }

        /// <summary>
        /// Does nothing but log and beep when another instance is running, so two instances cannot
        /// overwrite each other's files. Otherwise each repository saves itself, and the settings
        /// are written through a fresh SettingsRepository that wraps the current Global.settings
        /// object.
        /// </summary>
        public void SaveAll()
        {
            if (Global.multiStart.AlreadyRunning)
            {
                MyDbg.WriteLine("Multistart, Save disabled");
                Global.BeepPointer();
                return;
            }

            Global.gmToolRepository          .Save();
            Global.gmTighteningRepository    .Save();
            Global.gmResultRepository        .Save();
            Global.sequenceRepository        .SaveList(Constants.sequenceListFileName);
            Global.executionParamRepository  .Save();
            Global.gmToolControllerRepository.Save();
            Global.gmVxControllerRepository  .Save();
            Global.licenseGui                .SaveActiveLicenses();

            SettingsRepository settingsRepository = new SettingsRepository();
            settingsRepository.settings           = Global.settings;
            settingsRepository.Save();
        }

        /// <summary>
        /// Watchdog callback; BeginInvoke posts the license update to the UI thread and returns
        /// without waiting for it.
        /// </summary>
        private void CheckLicense()
        {
            Global.menuMain.Dispatcher.BeginInvoke(new Delegate(() => Global.menuSettings.UpdateLicense(false)));
        }

        /// <summary>
        /// Manual license update from the menu; it calls the same method as the watchdog but passes
        /// true.
        /// </summary>
        private void UpdateLicense_Click(object sender, RoutedEventArgs e)
        {
            Global.menuSettings.UpdateLicense(true);
        }

        /// <summary>
        /// Skipped while a disconnect is in progress so it does not start a second one. Only the
        /// serial connection types (cable wrench, base station, RF module) are checked: when the
        /// app believes a device is connected but the port is no longer open, for example after a
        /// cable is unplugged, it disconnects and shows a red lost-connection status.
        /// </summary>
        private void CheckPort()
        {
            if (Global.disconnectActive)
                return;

            Global.menuMain.Dispatcher.BeginInvoke(new Delegate( () =>
                {
                    if ((Global.currentConnectionType == ConnectionType.WrenchViaCable  ||  Global.currentConnectionType == ConnectionType.BaseStation  ||  Global.currentConnectionType == ConnectionType.RfModule)  &&  Global.serialCore != null  &&  Global.serialCore.Port != null  &&  Global.DeviceConnected  &&  !Global.serialCore.Port.IsOpen)
                        {
                        MyDbg.WriteLine($"lost device {Global.currentConnectionType}, disconnecting...");
                        Global.menuDevices.DisconnectDevice();
                        Global.menuDevices.SetDeviceStatus(MenuDevices.DeviceStatusColor.Red, Global.GetLoc("Device_LostConnection"));
                        }
                }));
            }

        /// <summary>
        /// Measures both localized captions with the button's font and adds 30 for padding, so the
        /// width fits whichever caption is longer.
        /// </summary>
        private void SetConnectDisconnectButtonSize()
        {
            string _strC = Global.GetLoc("Device_Connection_Connect");
            string _strD = Global.GetLoc("Device_Connection_Disconnect");

            double sC    = Misc.MeasureString (Global.menuMain.ConnectDisconnect_Button, _strC);
            double sD    = Misc.MeasureString (Global.menuMain.ConnectDisconnect_Button, _strD);
            Global.menuMain.ConnectDisconnect_Button.Width = Math.Max(sC, sD) + 30;
        }

        public void CdcTest()
        {
        }

        /// <summary>
        /// This context menu opens only while both left Ctrl and left Alt are held; in every other
        /// case marking the event handled stops it from opening.
        /// </summary>
        private void Internal_ContextOpening(object sender, ContextMenuEventArgs e)
        {
            if (!Keyboard.IsKeyDown(Key.LeftCtrl)  ||  !Keyboard.IsKeyDown(Key.LeftAlt))
                e.Handled = true;
        }

        /// <summary>
        /// The device type parameter is not used; the method makes the main grid visible and
        /// restores the menu selected in the settings.
        /// </summary>
        public void UpdateMainGUI(SerialCore.ConnectedDeviceType type)
        {
            LocalGrid.Visibility = Visibility.Visible;
            SelectMenuFromSettings();
        }

        /// <summary>
        /// When a password is in use, a saved selection of the Settings menu is changed to None, so
        /// the program never opens on the protected settings page.
        /// </summary>
        private void SelectMenuFromSettings()
        {
            if (Global.settings.SelectedMenu == MenuNumbers.Settings  &&  Global.passwordClass.IsUsed)
                Global.settings.SelectedMenu = MenuNumbers.None;

            Global.buttonMenu.SelectedMenu   = Global.settings.SelectedMenu;
        }

        /// <summary>
        /// Menu entries follow three settings flags: controller setup shows Tools and Tightenings,
        /// worker guidance shows Sequences and Database, execution shows Execution, and Device
        /// appears when either of the first two is on. Jobs also needs a tool controller to be
        /// selected. With an XML controller, Sequences, Execution and Database are disabled.
        /// AssureAvailableMenuEntrySelected then lets the menu move the selection to an available
        /// entry.
        /// </summary>
        public void UpdateMenuVisibility()
        {
            Global.buttonMenu[MenuNumbers.Tools]        .IsVisible = Global.buttonMenu[MenuNumbers.Tightenings] .IsVisible = Global.settings.MenuControllerSetup.Value;
            Global.buttonMenu[MenuNumbers.Sequences]    .IsVisible = Global.buttonMenu[MenuNumbers.Database]    .IsVisible = Global.settings.MenuWorkerGuidance.Value;
            Global.buttonMenu[MenuNumbers.Jobs]         .IsVisible = Global.settings.MenuControllerSetup.Value && Global.IsToolControllerSelected();
            Global.buttonMenu[MenuNumbers.Device]       .IsVisible = Global.settings.MenuControllerSetup.Value || Global.settings.MenuWorkerGuidance.Value;
            Global.buttonMenu[MenuNumbers.Execution]    .IsVisible = Global.settings.MenuExecution.Value;
            ConnectedDeviceType_ComboBox                .IsEnabled = Global.settings.MenuControllerSetup.Value || Global.settings.MenuWorkerGuidance.Value;

            if (Global.IsXmlControllerSelected())
                {
                Global.buttonMenu[MenuNumbers.Sequences].IsEnabled  = false;
                Global.buttonMenu[MenuNumbers.Execution].IsEnabled  = false;
                Global.buttonMenu[MenuNumbers.Database].IsEnabled   = false;
                }

            Global.buttonMenu.AssureAvailableMenuEntrySelected();
        }

        public void UpdateMainGuiValues(SerialCore.ConnectedDeviceType device)
        {
        }

        public void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            Global.GuiTransferLoaded(sender, e);
        }

        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            Global.GuiTransferLoaded(sender, e);
        }

        /// <summary>
        /// A reply counts as success when it exists and is not MID 0004, the Open Protocol
        /// command-error reply. CallerMemberName passes the calling member's name on to the
        /// indicator.
        /// </summary>
        public bool UpdateSuccessIndicator(Mid mid, [CallerMemberName] string propertyName = "")
        {
            bool success = mid != null  &&  (mid.HeaderData.Mid != OpenProtocolInterpreter.Communication.Mid0004.MID);
            UpdateSuccessIndicator(success, propertyName);
            return success;
        }

        /// <summary>
        /// Can be called from any thread: the indicator update is posted to the dispatcher, and the
        /// result is returned at once without waiting for the update to run.
        /// </summary>
        public bool UpdateSuccessIndicator(bool success, [CallerMemberName] string propertyName = "")
        {
            this.Dispatcher.BeginInvoke(new DelegateUpdate(() => IntUpdateSuccessIndicator(success, propertyName)));
            return success;
        }

        /// <summary>
        /// Runs on the UI thread and passes the result and caller name to the transfer indicator.
        /// </summary>
        void IntUpdateSuccessIndicator (bool success, [CallerMemberName] string propertyName = "")
            {
            Global.transferIndicator.Update(success, propertyName);
            }

        /// <summary>
        /// Connect and disconnect share one button; the device menu decides which action applies.
        /// </summary>
        private void ConnectDisconnect_Click  (object sender, RoutedEventArgs e)  { Global.menuDevices.ConnectDisconnectDevice_Clicked();                   }

        /// <summary>
        /// Runs once the window has first rendered, so window sizes are real. The wizard is centred
        /// horizontally over the main window: Left 100, Width 1200 and wizard width 600 give 100 +
        /// (1200 - 600) / 2 = 400; its top is the saved window top plus 70. The button menu is
        /// built before InitAfterAllLoaded, which sets entries in it, and contentRendered is set
        /// last.
        /// </summary>
        private void Window_ContentRendered (object sender, EventArgs e)
        {
            MyDbg.WriteLine("Window_ContentRendered()...");
            MyDbg.WriteLine($"OpenWizardOnStartup == {Global.settings.OpenWizardOnStartup}");
            Global.menuSettings.UpdateLicense(true);

            if (Global.settings.OpenWizardOnStartup)
            {
                Global.settings.WizardWindowDims.left   = (int)Global.menuMain.Left + ((int)Global.menuMain.Width - Global.settings.WizardWindowDims.width) / 2;
                Global.settings.WizardWindowDims.top    =  Global.settings.WindowDims.top + 70;
                Global.wizard.Open();
            }

            if (Global.settings.ShowDetailWindow)
                Global.detailWindow.Open();

            CreateNewButtonMenu();
            AddBarcodeCommands();
            Global.executionParamRepository.CreateGuiExecution();

            // Barcode activation and type are applied from the settings after the execution GUI
            // has been created.
            Global.barcode.BarcodeIsActive               = Global.settings.BarcodeActive;
            Global.barcode.Type                          = (Barcode.Types)Global.settings.BarcodeType;

            Misc.CheckFonts();
            Global.menuSequences.MainWindowContentRendered();
            InitAfterAllLoaded();
            Global.contentRendered = true;
            MyDbg.WriteLine("Window_ContentRendered() done");
        }

        /// <summary>
        /// Registers each menu entry with its localized text and content element; Tightenings is
        /// labelled Psets when any controller is selected. Setting SelectedMenu to None before the
        /// saved value makes the saved value a real change even when it is already the selected
        /// entry.
        /// </summary>
        void CreateNewButtonMenu()
        {
            Global.buttonMenu.SetTextMenu    (MenuNumbers.Device,        Global.GetLoc("Main_Menu_Device"),         GuiDevice);
            Global.buttonMenu.SetTextMenu    (MenuNumbers.Tools,         Global.GetLoc("Main_Menu_Tools"),          GuiTools);
            Global.buttonMenu.SetTextMenu    (MenuNumbers.Tightenings,   Global.IsAnyControllerSelected() ? Global.GetLoc("Main_Menu_Psets") : Global.GetLoc("Main_Menu_Tightenings"),    GuiTightenings);
            Global.buttonMenu.SetTextMenu    (MenuNumbers.Jobs,          Global.GetLoc("Main_Menu_Jobs"),           GuiJobs);
            Global.buttonMenu.SetTextMenu    (MenuNumbers.Sequences,     Global.GetLoc("Main_Menu_Sequences"),      GuiSequences);
            Global.buttonMenu.SetTextMenu    (MenuNumbers.Execution,     Global.GetLoc("Main_Menu_Execution"),      GuiExecution);
            Global.buttonMenu.SetTextMenu    (MenuNumbers.Database,      Global.GetLoc("Main_Menu_Database"),       GuiDatabase);
            Global.buttonMenu.SetSettingsMenu(MenuNumbers.Settings,      Global.GetLoc("Main_Menu_Settings_TT"),    GuiSettings);

            Global.buttonMenu.CreateMenu(ButtonMenu_Grid);
            UpdateMenuVisibility();
            ButtonMenu_Grid.Visibility           = Visibility.Visible;
            Global.buttonMenu.SelectedMenu       = MenuNumbers.None;
            Global.buttonMenu.SelectedMenu       = Global.settings.SelectedMenu;

        }

        /// <summary>
        /// Barcode commands are registered by the execution menu; this wrapper is called only
        /// during Window_ContentRendered.
        /// </summary>
        private void AddBarcodeCommands()
        {
            Global.menuExecution.AddBarcodeCommands();
        }

        public void ActivateSave()
        {
        }

        /// <summary>
        /// Shows the busy pointer while saving, and the 300 sleep on the UI thread keeps it visible
        /// long enough to be noticed even when saving is quick.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            Global.ShowBusyPointer();
            SaveAll();
            Thread.Sleep(300);
            Global.ShowNormalPointer();
        }

        /// <summary>
        /// Opens the manual for the current GUI language and shows a warning box when Open reports
        /// failure.
        /// </summary>
        private void Manual_Click(object sender, RoutedEventArgs e)
        {
            Manual man = new Manual();
            man.ProgramName      = "GuideMaster";
            man.GuiLanguage      = Global.settings.GuiLanguage;

            if (!man.Open())
                MsgBox.Show(Global.GetLoc("Main_Req_Manual_Text"), Global.GetLoc("Main_Req_Manual_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
        }

        /// <summary>
        /// Builds the version dialog: version, process bitness (for example "  (x64, 64-Bit)" in a
        /// 64-bit process) and build date. A red attention block with the warning text is added
        /// only when the priority warning has text. Holding the right mouse button while opening
        /// adds one more line. The license button closes this box through infoBox before showing
        /// the list.
        /// </summary>
        private void Info_Click(object sender, RoutedEventArgs e)
        {
            if (!guiCreated)
                return;

            // The build date is in day.month.year order, so it is parsed with the German culture.
            // It is then shown in the GUI culture.
            CultureInfo           ci    = CultureInfo.CreateSpecificCulture("de");
            DateTime              date  = DateTime.Parse(Global.lastBuildTime, ci);
            string bits = "";
            bits += "  (" + (Environment.Is64BitProcess? "x64, 64" : "x86, 32") + "-Bit)";

            MsgBox m            = new MsgBox(Global.GetLoc("Main_Req_Info_Version") + ": " + Global.GetVersionString() + bits + "\n" + Global.GetLoc("Main_Req_Info_Created") + ": " + date.ToString(Global.guiCultureInfo),
                                              "GuideMaster - " + Global.GetLoc("Main_Req_Info_Title"),
                                              MessageBoxButton.OK,
                                              MessageBoxImage.Information);

            if (!String.IsNullOrEmpty(Global.priorityWarning.WarnText))
            {
                TextBlock attention  = m.AddTextBlock("▲ ▲ ▲ ▲ ▲  " + Global.GetLoc("Main_Info_Attention") + "  ▲ ▲ ▲ ▲ ▲");
                attention.Foreground = Brushes.Red;
                attention.FontWeight = FontWeights.Bold;
                attention.HorizontalAlignment = HorizontalAlignment.Center;

                TextBlock warn       = m.AddTextBlock(Global.priorityWarning.WarnText);
                warn.Foreground      = Global.priorityWarning.WarnTextBrush;
                warn.FontWeight      = FontWeights.Bold;
                warn.HorizontalAlignment = HorizontalAlignment.Center;
            }

            m.AddTextBlock(Global.programVariants.InfoText);

            if (Mouse.RightButton == MouseButtonState.Pressed)
                m.AddTextBlock("programmed by Alex Sample");

            m.AddBlankLine();
            Button buttonLicense = m.AddButton(Global.GetLoc("Main_Req_Info_ShowLicenses"));
            buttonLicense.Click += LicenseInfoButton_Click;

            infoBox = m;
            m.Show();
        }

        /// <summary>
        /// Closes the info dialog first so the two boxes are not shown together, then lists the
        /// third-party components and their authors.
        /// </summary>
        private void LicenseInfoButton_Click(object sender, RoutedEventArgs e)
        {
            infoBox.Close(MessageBoxResult.OK);

            MsgBox m            =
                new MsgBox(Global.GetLoc("Main_Req_Info_Licenses"),
                           "GuideMaster",
                           MessageBoxButton.OK,
                           MessageBoxImage.Information);

            string[] listOfLicenses =
                {
                    // alphabetical order
                    "Asynchronous Pipes (Marc Clifton)",
                    "CsvHelper (Josh Close)",
                    "FreeSpire.Barcode (E-iceblue)",
                    "FreeSpire.PDF (E-iceblue)",
                    "GregsStack.InputSimulatorStandard\n" +
                    "(Michael Noonan, " +
                    "Theodoros Chatzigiannakis, " +
                    "Gregor Sindl)",
                    "Neon.SSH.NET (Renci)",
                    "NullFX.CRC (Steve Whitley)",
                    "OpenProtocolInterpreter (Henrique Dal Bello)",
                    "SharpCompress (Adam Hathcock)",
                };

            m.AddListing(listOfLicenses);
            m.Show();
        }

        /// <summary>
        /// Copies the data folder path to the clipboard and opens it in Explorer.
        /// </summary>
        private void ShowPath_Click(object sender, RoutedEventArgs e)
        {
            Clipboard.SetText(Global.dataFolderName);
            Process.Start("explorer", Global.dataFolderName);
        }

        /// <summary>
        /// Checks the localized resources for the current GUI language through CheckLocale.
        /// </summary>
        private void CheckLoc_Click(object sender, RoutedEventArgs e)
            {
            new CheckLocale(GuideMaster.Properties.Resource.ResourceManager, Global.settings.GuiLanguage).CountBugs();
            }

        private void QuitWithoutSave_Click(object sender, RoutedEventArgs e)
        {
            QuitWithoutSave();
        }

        /// <summary>
        /// Also registered as the unhandled-exception action in the constructor. The flag makes
        /// Window_Closed skip SaveAll and the image cleanup, and Shutdown closes the windows, which
        /// runs that handler.
        /// </summary>
        private void QuitWithoutSave()
        {
            Global.quitWithoutSave = true;
            Application.Current.Shutdown();
        }

        /// <summary>
        /// Lists the optional "look=" and "skin=" start arguments with the values each accepts.
        /// </summary>
        private void ShowArguments_Click(object sender, RoutedEventArgs e)
        {
            MsgBox m = new MsgBox("optional arguments (case insensitive)", null, MessageBoxButton.OK, MessageBoxImage.Information);
            m.AddBlankLine(10);
            m.AddTextBlock("look= (change colors and images)");
            m.AddListing(ProgramVariants.GetArgs());
            m.AddBlankLine(10);
            m.AddTextBlock("skin= (show wheel change GUI)");
            m.AddListing(Skin.GetArgs());
            m.Show();
        }

        private void ResetWrenchTime_Click(object sender, RoutedEventArgs e)
            {
            Global.menuDevicesWrench.ResetWrenchTime();
            }

        /// <summary>
        /// Ignored while the constructor runs. When the password check fails, the combo box is set
        /// back to the index stored in the settings, so the device type only changes after a
        /// successful password entry; otherwise the device menu handles the change.
        /// </summary>
        private void DeviceType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (initActive)
                return;

            if (!Global.passwordClass.EnterProtected())
            {
                ComboBox cb = sender as ComboBox;

                if (cb == null)
                    return;

                cb.SetSelectedIndexSave(Global.settings.ConnectedDeviceType, DeviceType_SelectionChanged);
                return;
            }

            Global.menuDevices.DeviceType_SelectionChanged(sender, e);
        }

        /// <summary>
        /// Debug logging of the selected index when the device combo box closes.
        /// </summary>
        private void Cb_DropDownClosed(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            MyDbg.WriteLine($"Closed  SelectedIndex: {cb.SelectedIndex}  ");
        }

        /// <summary>
        /// Logs the selected index and counts ToggleButtons in the combo box's visual tree, logging
        /// the count only when there is more than one.
        /// </summary>
        private void Cb_DropDownOpened(object sender, EventArgs e)
        {
            ComboBox cb = (ComboBox)sender;
            MyDbg.WriteLine($"Opened  SelectedIndex: {cb.SelectedIndex}  ");
            int num     = FindVisualChilds<ToggleButton>(cb).Count();

            if (num > 1)
                MyDbg.WriteLine(num);
        }

        /// <summary>
        /// Logs the sender type; the cast throws if the sender is not a ComboBoxItem.
        /// </summary>
        private void OnItemClick( object sender, RoutedEventArgs e )
        {
            MyDbg.WriteLine($"<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<< {sender.GetType()} >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>");
            ComboBoxItem item = (ComboBoxItem)sender;
        }

        /// <summary>
        /// Logs the sender type and selected index and hit-tests the current mouse position in the
        /// main window; the cast expects a ComboBox sender.
        /// </summary>
        private void OnButtonClick( object sender, RoutedEventArgs e )
        {
            MyDbg.WriteLine($"<<<<<<<<<<<<<<<<<<<<<<<<<<<<<<< {sender.GetType()} >>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>>");
            ComboBox cb = (ComboBox) sender;
            MyDbg.WriteLine($"  SelectedIndex: {cb.SelectedIndex}  ");

            Point p = Mouse.GetPosition(Global.menuMain);
            var item = Global.menuMain.InputHitTest(p);
        }

        /// <summary>
        /// Walks the direct logical children of depObj, yields those of type T, and for any child
        /// that has visual children continues the search through FindVisualChilds. Results are
        /// produced lazily as the caller enumerates.
        /// </summary>
        public IEnumerable <T> FindLogicalChilds <T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null)  yield return null;

            foreach (object rawChild in LogicalTreeHelper.GetChildren(depObj))
            {
                DependencyObject depChild = rawChild as DependencyObject;

                if (depChild == null)
                {
                    continue;
                }

                T child2 = depChild as T;

                if (child2 != null)
                    yield return child2;

                if (VisualTreeHelper.GetChildrenCount(depChild) > 0)
                {
                    IEnumerable<T> children = FindVisualChilds<T>(depChild);

                    foreach (var child in children)
                        yield return child;
                }
            }
        }

        /// <summary>
        /// Depth-first search of the visual tree in pre-order: a matching child is yielded before
        /// any match among its own descendants. Nothing runs until the result is enumerated.
        /// </summary>
        public IEnumerable<T> FindVisualChilds<T>(DependencyObject depObj) where T : DependencyObject
        {
            if (depObj == null)  yield return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(depObj, i);

                if (child != null  &&  child is T)
                    yield return (T)child;

                foreach (T childOfChild in FindVisualChilds<T>(child))
                    yield return childOfChild;
            }
        }

        /// <summary>
        /// Debug log only.
        /// </summary>
        private void ContextMenu_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MyDbg.WriteLine("ContextMenu_PreviewMouseLeftButtonDown");
        }

        private void Window_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MyDbg.WriteLine("Window_PreviewMouseLeftButtonDown");
        }

        /// <summary>
        /// Stores the menu item's check state in the settings and lets the RalreTro device menu
        /// show or hide its test GUI.
        /// </summary>
        private void EnableRalreTroTestGui_Click(object sender, RoutedEventArgs e)
        {
        MenuItem item = (MenuItem)sender;
        Global.settings.EnableRalreTroTestGui = item.IsChecked;
        Global.menuDevicesRalreTro.EnableTestGui();
        }

        private void CurveTest_Click(object sender, RoutedEventArgs e)
        {
            Global.graphicsBase.CurveTest();
        }
        
        /// <summary>
        /// The same check state shows or hides both the speed text and the double-value check box
        /// in the execution menu.
        /// </summary>
        private void ShowCurveMeasurementsPerSecond_Click(object sender, RoutedEventArgs e)
        {
            Visibility visibility                 = ((MenuItem)sender).IsChecked ? Visibility.Visible : Visibility.Collapsed;
            Global.menuExecution.Speed_TextBlock .Visibility = visibility;
            Global.menuExecution.UseDouble_CheckBox.Visibility = visibility;
        }

        /// <summary>
        /// Returns at once unless the Pro check passes.
        /// </summary>
        private void ActivateDiagram_Click(object sender, RoutedEventArgs e)
        {
            if (!Global.CheckPro()) return;
            MenuItem mu = ((MenuItem)sender);
        }

        /// <summary>
        /// Transfers a license to the controller whose address is currently in the controller
        /// device menu's host IP box.
        /// </summary>
        private void ControllerLicenseUpdate_Click(object sender, RoutedEventArgs e)
            {
                TransferLicense th = new TransferLicense(Global.menuDevicesController.HostIp_TextBox.Text);
                th.Transfer();
            }

        /// <summary>
        /// The address is validated first, and nothing happens when it is not a valid IP. The
        /// analysis runs on the UI thread under the busy pointer, and the results are shown after
        /// the normal pointer is back.
        /// </summary>
        private void ControllerAnalysis_Click(object sender, RoutedEventArgs e)
        {
            string ip = Global.menuDevicesController.HostIp_TextBox.Text;
            if (!IpAddressManager.CheckIpAddress(ip)) return;
            Global.ShowBusyPointer();
            Analysis.AnalyseResults analysis = Analysis.Analyse(ip);
            Global.ShowNormalPointer();
            Analysis.ShowAnalyseResults(analysis);
        }

        /// <summary>
        /// Starts the execution menu's sequence test.
        /// </summary>
        private void SequenceTest_Click( object sender, RoutedEventArgs e )
            {
            Global.menuExecution.SequenceTest();
            }

        /// <summary>
        /// Needs an active assist control. Builds two assist entries with markers and image
        /// references, draws the first one and passes both to a background task.
        /// </summary>
        private void MarkerTest_Click(object sender, RoutedEventArgs e)
            {
            if (Global.currentAssistControl == null)
                return;

            AssistEntry ae1               = new AssistEntry();
            ae1.AddMarker(new Marker(1, 0.2, 0.2, 0.8, 0.2));
            ae1.AddMarker(new Marker(2, 0.2, 0.4, 0.8, 0.4));
            ae1.ImageReferenceName        = @"c:\Users\alex.sample\Documents2\_GuideMaster\images\Rad.jpg";

            AssistEntry ae2 = new AssistEntry();
            ae2.AddMarker(new Marker(5, 0.2, 0.7, 0.8, 0.8));
            ae2.ImageReferenceName        = @"c:\Users\alex.sample\Documents2\_GuideMaster\images\disk.png";

            ae1.InitialDrawAll();
            Task.Run(() => MarkerTestTask(ae1, ae2));
            }

        void MarkerTestTask(AssistEntry ae1, AssistEntry ae2)
            {
            }

        /// <summary>
        /// Test of the connection with id 4545: needs the connection repository and that
        /// connection, then sends an Open Protocol MID 0150 identifier with a fixed test text. The
        /// busy pointer stays for the 300 sleep after sending.
        /// </summary>
        private void VinTest_Click(object sender, RoutedEventArgs e)
        {
            if (Global.connectionRepository == null)
            {
                MyDbg.WriteLine("no connectionRepository");
                return;
            }

            Connection con = Global.connectionRepository.GetConnection(4545);

            if (con == null)
            {
                MyDbg.WriteLine("no connection");
                return;
            }

            Global.ShowBusyPointer();
            OpenProtocolInterpreter.MultipleIdentifiers.Mid0150 mid = new OpenProtocolInterpreter.MultipleIdentifiers.Mid0150("Test-VIN-4545");
            con.SendMid(mid);
            Thread.Sleep(300);
            Global.ShowNormalPointer();
        }

        /// <summary>
        /// Test of exception handling: integer division by zero throws DivideByZeroException at the
        /// division.
        /// </summary>
        private void ExceptionTest_Click(object sender, RoutedEventArgs e)
        {
            int x = 1;
            int y = 0;

            float _z = x/y;
            throw new InvalidOperationException("Test, ob diese Exception global abgefangen wird");
        }

        /// <summary>
        /// The device and database menus are told first, then the connection-type GUI is applied,
        /// and the execution menu last. allLoaded is set only after all of these steps have run.
        /// </summary>
        public void InitAfterAllLoaded()
        {
            Global.menuDevices  .AllLoaded();
            Global.menuDatabase .AllLoaded();
            UpdateGuiFromConnectionType();
            Global.menuExecution.AllLoaded();
            AssistControl.GlobalEnableCheckBox = Global.menuSettings.ActivateImageAssistant_CheckBox; // Loaded too late
            Global.allLoaded = true;
        }

        /// <summary>
        /// Applies the stored connection type to the menus. Cable wrench, base station, RF module,
        /// Bluetooth and TCP/IP use the program's own tool, tightening and job repositories, the
        /// "tightening" wording and a batch-size tooltip with "-1 = ∞". Controller766 and RalreTro
        /// use the controller repositories, the "Pset" wording, the tool reference column and the
        /// update-controller controls. Every type uses the shared job repository.
        /// </summary>
        public void UpdateGuiFromConnectionType()
        {
            ConnectionType cType = (ConnectionType)Global.settings.ConnectedDeviceType;
            bool isEnabled       = ! (cType == ConnectionType.RfModule);

            foreach (var m in buttonsRfModule)
                Global.buttonMenu[m].IsEnabled = isEnabled;

            // Export and import entries get the pro-option brush by default. Only the
            // Controller766 and RalreTro branches below reset them to black, so this must run before
            // the switch.
            Global.menuTightenings.ContextExport_MenuItem.Foreground = (Brush)Application.Current.Resources["ProOptionBrush"];
            // The Tools menu is told about the new connection type between the brush assignments;
            // the Tools export and import brushes are set after that call.
            Global.menuTightenings.ContextImport_MenuItem.Foreground = (Brush)Application.Current.Resources["ProOptionBrush"];
            Global.menuTools      .GlobalConnectionTypeChanged(cType);
            Global.menuTools       .ContextExport_MenuItem.Foreground = (Brush)Application.Current.Resources["ProOptionBrush"];
            Global.menuTools       .ContextImport_MenuItem.Foreground = (Brush)Application.Current.Resources["ProOptionBrush"];

            // A type without a case below changes no device view, but the common updates after the
            // switch still run.
            switch (cType)
            {
                // The cable wrench sets the execution Offline and Curve tabs from their settings
                // flags and hides the Job tab.
                case ConnectionType.WrenchViaCable:
                    Global.menuDevicesWrench        .DeviceInfoTitle.Text                               = Global.GetLoc("Device_Title_InfoAbout") + " " + Global.GetLoc("Device_Wrench");
                    Global.menuDevices.SelectDeviceMenu(MenuDevices.DeviceMenus.Wrench);
                    Global.SetAllTools              (Global.gmToolRepository);
                    Global.SetAllTightenings        (Global.gmTighteningRepository);
                    Global.SetAllJobs               (Global.gmJobRepository);
                    Global.menuExecution            .controlBox.ExecutionToolsCombo.IsEnabled           = true;
                    Global.menuTools.Column_ChangeState.Visibility               = Visibility.Collapsed;
                    Global.menuTightenings.Column_ChangeState.Visibility         = Visibility.Collapsed;
                    Global.menuTightenings.ToolRef_ComboBox.Visibility           = Visibility.Hidden;
                    Global.menuTightenings.SelectTool_Grid.Visibility         = Visibility.Visible;
                    Global.menuExecution            .Offline_TabItem.Visibility         = Global.settings.MenuExecutionOffline == true? Visibility.Visible : Visibility.Collapsed;
                    Global.menuExecution            .Curve_TabItem.Visibility           = Global.settings.MenuExecutionCurve   == true? Visibility.Visible : Visibility.Collapsed;
                    Global.menuTools             .UpdateController_StackPanel.Visibility = Visibility.Collapsed;
                    Global.menuTightenings.UpdateController_Button.Visibility    = Visibility.Collapsed;
                    Global.menuTightenings.BatchSize_Grid.ToolTip                = Global.GetLoc("Tightenings_Column_BatchSize_TT") + " (-1 = ∞)";
                    Global.menuExecution            .Job_TabItem.Visibility             = Visibility.Collapsed;
                    Global.menuExecution            .FixTabVisibility();
                    UseTightening();
                    Global.SetCountInfinite(false);
                    break;

                // Base station and RF module share one device view; the status LED check box is
                // shown only for the RF module.
                case ConnectionType.BaseStation:
                case ConnectionType.RfModule:
                    Global.menuDevicesBaseStation.UpdateInfoBox();
                    Global.menuDevices           .SelectDeviceMenu(MenuDevices.DeviceMenus.BaseStation);
                    Global.menuDevices.GuiDevicesBaseStation.StatusLed_CheckBox.Visibility          = cType == ConnectionType.RfModule? Visibility.Visible : Visibility.Collapsed;
                    Global.SetAllTools              (Global.gmToolRepository);
                    Global.SetAllTightenings        (Global.gmTighteningRepository);
                    Global.SetAllJobs               (Global.gmJobRepository);
                    Global.menuExecution            .controlBox.ExecutionToolsCombo.IsEnabled           = true;
                    Global.menuTools.Column_ChangeState.Visibility               = Visibility.Collapsed;
                    Global.menuTightenings.ToolRef_ComboBox.Visibility           = Visibility.Hidden;
                    Global.menuTightenings.SelectTool_Grid.Visibility         = Visibility.Visible;
                    Global.menuTightenings.Column_ChangeState.Visibility         = Visibility.Collapsed;
                    Global.menuTools             .UpdateController_StackPanel.Visibility = Visibility.Collapsed;
                    Global.menuTightenings.UpdateController_Button.Visibility    = Visibility.Collapsed;
                    Global.menuTightenings.BatchSize_Grid.ToolTip                = Global.GetLoc("Tightenings_Column_BatchSize_TT") + " (-1 = ∞)";
                    Global.menuExecution            .Job_TabItem.Visibility         = Visibility.Collapsed;
                    Global.menuExecution            .Offline_TabItem.Visibility     = Global.settings.MenuExecutionOffline == true? Visibility.Visible : Visibility.Collapsed;
                    Global.menuExecution            .Curve_TabItem.Visibility       = Global.settings.MenuExecutionCurve   == true? Visibility.Visible : Visibility.Collapsed;
                    Global.menuExecution            .FixTabVisibility();
                    UseTightening();
                    Global.SetCountInfinite(false);
                    break;

                // Bluetooth uses its own device info title and device menu, with the same tool and
                // tightening setup as the cable wrench.
                case ConnectionType.Bluetooth:
                    Global.menuDevicesBluetooth.DeviceInfoTitle.Text                                    = Global.GetLoc("Device_Bluetooth");
                    Global.menuDevices.SelectDeviceMenu(MenuDevices.DeviceMenus.Bluetooth);
                    Global.SetAllTools              (Global.gmToolRepository);
                    Global.SetAllTightenings        (Global.gmTighteningRepository);
                    Global.SetAllJobs               (Global.gmJobRepository);
                    Global.menuExecution            .controlBox.ExecutionToolsCombo.IsEnabled           = true;
                    Global.menuTools.Column_ChangeState.Visibility               = Visibility.Collapsed;
                    Global.menuTightenings.ToolRef_ComboBox.Visibility           = Visibility.Hidden;
                    Global.menuTightenings.SelectTool_Grid.Visibility         = Visibility.Visible;
                    Global.menuTightenings.Column_ChangeState.Visibility         = Visibility.Collapsed;
                    Global.menuTools             .UpdateController_StackPanel.Visibility = Visibility.Collapsed;
                    Global.menuTightenings.UpdateController_Button.Visibility    = Visibility.Collapsed;
                    Global.menuTightenings.BatchSize_Grid.ToolTip                = Global.GetLoc("Tightenings_Column_BatchSize_TT") + " (-1 = ∞)";
                    Global.menuExecution            .Job_TabItem.Visibility         = Visibility.Collapsed;
                    Global.menuExecution            .Offline_TabItem.Visibility     = Global.settings.MenuExecutionOffline == true? Visibility.Visible : Visibility.Collapsed;
                    Global.menuExecution            .Curve_TabItem.Visibility       = Global.settings.MenuExecutionCurve   == true? Visibility.Visible : Visibility.Collapsed;
                    Global.menuExecution            .FixTabVisibility();
                    UseTightening();
                    Global.SetCountInfinite(false);
                    break;

                // Controller766 locks the execution tool combo, hides the Offline and Curve tabs,
                // and shows the Job tab only when MenuExecutionJobs is true.
                case ConnectionType.Controller766:
                    Global.menuDevicesController    .DeviceInfoTitle.Text                               = Global.GetLoc("Device_Title_InfoAbout") + " " + Global.GetLoc("Device_Controller");
                    Global.menuDevices.SelectDeviceMenu(MenuDevices.DeviceMenus.Controller);
                    Global.SetAllTools              (Global.controllerToolRepository);
                    Global.SetAllTightenings        (Global.controllerTighteningRepository);
                    Global.SetAllJobs               (Global.gmJobRepository);
                    Global.menuExecution            .controlBox.ExecutionToolsCombo.IsEnabled           = false;
                    Global.menuTools.Column_ChangeState.Visibility               = Visibility.Visible;
                    Global.menuTightenings.Column_ChangeState.Visibility         = Visibility.Visible;
                    Global.menuTightenings.ToolRef_ComboBox.Visibility           = Visibility.Visible;
                    Global.menuTightenings.SelectTool_Grid.Visibility         = Visibility.Hidden;
                    Global.menuTools             .UpdateController_StackPanel.Visibility = Visibility.Visible;
                    Global.menuTightenings.UpdateController_Button.Visibility    = Visibility.Visible;
                    if (Global.settings.MenuExecutionJobs == true)
                        Global.menuExecution        .Job_TabItem.Visibility             = Visibility.Visible;
                    Global.menuExecution            .Offline_TabItem.Visibility     = Visibility.Collapsed;
                    Global.menuExecution            .Curve_TabItem.Visibility       = Visibility.Collapsed;
                    Global.menuExecution            .FixTabVisibility();

                    Global.menuTightenings.BatchSize_Grid.ToolTip                = Global.GetLoc("Tightenings_Column_BatchSize_TT");
                    Global.menuTightenings.ContextExport_MenuItem.Foreground = Brushes.Black;
                    Global.menuTightenings.ContextImport_MenuItem.Foreground = Brushes.Black;
                    Global.menuTools      .ContextExport_MenuItem.Foreground = Brushes.Black;
                    Global.menuTools      .ContextImport_MenuItem.Foreground = Brushes.Black;
                    UsePset();
                    break;

                // RalreTro uses the same controller repositories as Controller766 but always hides
                // the Job tab; its info title ends in "XML".
                case ConnectionType.RalreTro:
                    Global.menuDevicesRalreTro      .DeviceInfoTitle_TextBlock.Text                     = Global.GetLoc("Device_Title_InfoAbout") + " XML";
                    Global.menuDevices.SelectDeviceMenu(MenuDevices.DeviceMenus.RalreTro);
                    Global.SetAllTools              (Global.controllerToolRepository);
                    Global.SetAllTightenings        (Global.controllerTighteningRepository);
                    Global.SetAllJobs               (Global.gmJobRepository);
                    Global.menuExecution            .controlBox.ExecutionToolsCombo.IsEnabled           = false;
                    Global.menuTools.Column_ChangeState.Visibility               = Visibility.Visible;
                    Global.menuTightenings.Column_ChangeState.Visibility         = Visibility.Visible;
                    Global.menuTightenings.ToolRef_ComboBox.Visibility           = Visibility.Visible;
                    Global.menuTightenings.SelectTool_Grid.Visibility         = Visibility.Hidden;
                    Global.menuTools             .UpdateController_StackPanel.Visibility = Visibility.Visible;
                    Global.menuTightenings.UpdateController_Button.Visibility    = Visibility.Visible;
                    Global.menuExecution            .Job_TabItem.Visibility         = Visibility.Collapsed;
                    Global.menuExecution            .Offline_TabItem.Visibility     = Visibility.Collapsed;
                    Global.menuExecution            .Curve_TabItem.Visibility       = Visibility.Collapsed;
                    Global.menuExecution            .FixTabVisibility();

                    Global.menuTightenings.BatchSize_Grid.ToolTip                = Global.GetLoc("Tightenings_Column_BatchSize_TT");
                    Global.menuTightenings.ContextExport_MenuItem.Foreground = Brushes.Black;
                    Global.menuTightenings.ContextImport_MenuItem.Foreground = Brushes.Black;
                    Global.menuTools      .ContextExport_MenuItem.Foreground = Brushes.Black;
                    Global.menuTools      .ContextImport_MenuItem.Foreground = Brushes.Black;
                    UsePset();
                    break;

                // TCP/IP has a fixed "TCP/IP" title and otherwise the same setup as the cable
                // wrench.
                case ConnectionType.TcpIp:
                    Global.menuDevicesTcpIp    .DeviceInfoTitle.Text                                    = "TCP/IP";
                    Global.menuDevices.SelectDeviceMenu(MenuDevices.DeviceMenus.TcpIp);
                    Global.SetAllTools              (Global.gmToolRepository);
                    Global.SetAllTightenings        (Global.gmTighteningRepository);
                    Global.SetAllJobs               (Global.gmJobRepository);
                    Global.menuExecution            .controlBox.ExecutionToolsCombo.IsEnabled           = true;
                    Global.menuTools.Column_ChangeState.Visibility               = Visibility.Collapsed;
                    Global.menuTightenings.ToolRef_ComboBox.Visibility           = Visibility.Hidden;
                    Global.menuTightenings.SelectTool_Grid.Visibility         = Visibility.Visible;
                    Global.menuTightenings.Column_ChangeState.Visibility         = Visibility.Collapsed;
                    Global.menuTools             .UpdateController_StackPanel.Visibility = Visibility.Collapsed;
                    Global.menuTightenings.UpdateController_Button.Visibility    = Visibility.Collapsed;
                    Global.menuTightenings.BatchSize_Grid.ToolTip                = Global.GetLoc("Tightenings_Column_BatchSize_TT") + " (-1 = ∞)";
                    Global.menuExecution            .Job_TabItem.Visibility         = Visibility.Collapsed;
                    Global.menuExecution            .Offline_TabItem.Visibility     = Global.settings.MenuExecutionOffline == true? Visibility.Visible : Visibility.Collapsed;
                    Global.menuExecution            .Curve_TabItem.Visibility       = Global.settings.MenuExecutionCurve   == true? Visibility.Visible : Visibility.Collapsed;
                    Global.menuExecution            .FixTabVisibility();
                    UseTightening();
                    Global.SetCountInfinite(false);
                    break;
            }

            // These shared steps run after the switch so they see the repositories and wording
            // just chosen; SelectedIndex -1 clears the sequence selection in the refreshed grid.
            Global.menuDevices.EnableDisableElementToolsCombo();
            Global.menuSequences.Text            .CheckMax4();
            Global.menuSequences.UpdateSequenceDataGrid(false);
            Global.menuSequences.DataGridSequences.SelectedIndex = -1;
            Global.menuSequences.Condition       .ShowHideKeyRow();
            Global.menuSequences.Action          .ShowHideActions(); 
            Global.menuSequences.UpdateAppendSendButtons();

            // Menu visibility is applied again because the Jobs entry depends on whether a
            // controller is selected.
            Global.menuMain.UpdateMenuVisibility();
            // Tools and tightenings are told the current connection state together with the stored
            // device type.
            Global.menuTools     .ConnectChanged(Global.DeviceConnected, (ConnectionType)Global.settings.ConnectedDeviceType);
            Global.menuTightenings.ConnectChanged(Global.DeviceConnected, (ConnectionType)Global.settings.ConnectedDeviceType);
            Global.menuExecution.FixTabVisibility();
        }

        /// <summary>
        /// Switches all labels to the localized "tightening" terms.
        /// </summary>
        void UseTightening()
            {
            UsePT(Global.GetLoc("Misc_Tightening"), Global.GetLoc("Misc_Tightenings"));
            }

        /// <summary>
        /// Switches all labels to the localized "Pset" terms used for controllers.
        /// </summary>
        void UsePset()
            {
            UsePT(Global.GetLoc("Misc_Pset"),       Global.GetLoc("Misc_Psets"));
            }

        /// <summary>
        /// Writes the plural term to the menu button, the list title, the sequence tab and the
        /// execution text, and the singular term to the context-menu header and tooltip. For a
        /// singular S the header becomes S + "-" + the localized options word, and the export entry
        /// becomes the localized export word, a space and the plural.
        /// </summary>
        void UsePT(string singular, string plural)
            {
            Global.buttonMenu    [MenuNumbers.Tightenings].Name         = plural;
            Global.menuTightenings.TitleDatabase          .Text         = plural;
            Global.menuSequences .TighteningTabItem       .Header       = plural;
            Global.menuExecution .SingleTightenings       .Text         = plural;
            Global.menuTightenings.ContextHeader          .Header       = singular + "-" + Global.GetLoc("Misc_Options");
            Global.menuTightenings.TighteningListContext  .ToolTip      = singular + "-" + Global.GetLoc("Misc_Options");
            Global.menuTightenings.ContextExport_MenuItem .Header       = Global.GetLoc("Misc_Export") + " " + plural;
            Global.menuTightenings.ContextImport_MenuItem .Header       = Global.GetLoc("Misc_Import") + " " + plural;
            }

        public void TestDb()
        {
        }
    }
}
