/*
 * Settings page that copies the shared Global.settings object into its checkboxes, combos and text
 * boxes, and writes user changes back. Each change also calls into the other menus (main,
 * tightenings, execution, devices) so they re-read the new values. The constructor sets the
 * DataContext, registers the page as Global.menuSettings, fills every control once through
 * UpdateTransferValues and then hooks the Settings menu's pre-enter, enter and leave events. Many
 * options are gated by Global.CheckPro: if the check fails, the control is reset to off or to
 * index 0 and the stored value is not raised. The last region edits a list of execution parameters
 * in a DataGrid; every add, delete or focused text edit rebuilds the execution and database views
 * through the repository.
 */
using GuideMaster.Menus.Execution;
using MsgBoxDialog;
using MyDebug;
using AlredorBasics;
using SolteLor;
using SolteLor.ButtonMenu;
using SolteLor.Helper;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO.Compression;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace GuideMaster
    {
    /// <summary>
    /// Interaction logic for Settings.xaml
    /// </summary>
    public partial class MenuSettings : UserControl
        {
        public Brush StwGreen { get; set; }


        /// <summary>
        /// True from the start of the constructor until the menu events are registered. The Click
        /// and SelectionChanged handlers that test it return at once while it is set, so values
        /// assigned during setup do not trigger Pro checks or write back into the settings.
        /// </summary>
        private bool initActive;
        /// <summary>
        /// Set only at the very end of UpdateTransferValues. Language_SelectionChanged ignores
        /// every change before then, so selecting the stored language during setup does not store
        /// it again and does not restart the program.
        /// </summary>
        private bool guiCreated;

        public MenuSettings()
            {
            // Raised before InitializeComponent, because loading the XAML and filling the controls
            // can already fire handlers that test this flag.
            initActive = true;

            InitializeComponent();

            // Set before the design-mode check so XAML bindings resolve in the designer. In design
            // mode the constructor stops here: Global.menuSettings stays unset and no menu events
            // are hooked.
            this.DataContext = Global.settings;

            if (DesignerProperties.GetIsInDesignMode(this))
                {
                return;
                }

            // Must be assigned before the menu events can fire, because PreEnterMenu reaches the
            // password checkbox through Global.menuSettings rather than through this.
            Global.menuSettings = this;
            // Each call subscribes SynonymChanged and LicenseChanged and adds one more license
            // control to LicenseControl_Grid. It is therefore called exactly once, here.
            UpdateTransferValues();

            // register own menu leave method and others
            Global.buttonMenu[MenuNumbers.Settings].PreEnterMenu += PreEnterMenu;
            Global.buttonMenu[MenuNumbers.Settings].LeaveMenu += LeaveMenu;
            Global.buttonMenu[MenuNumbers.Settings].EnterMenu += EnterMenu;

            initActive = false;
            }

        /// <summary>
        /// Clears the parameter grid selection when the menu is left. After the menu is entered
        /// again, GetSelectedParam returns null until the user picks a row, so the parameter text
        /// handlers do nothing.
        /// </summary>
        private void LeaveMenu(object sender, MenuChangeInfo<MenuNumbers> mci)
            {
            MyDbg.WriteLine("Settings.LeaveMenu");

            DataGridParams.SelectedIndex = -1;
            }

        private void EnterMenu(object sender, MenuChangeInfo<MenuNumbers> mci)
            {
            MyDbg.WriteLine("Settings.EnterMenu");
            // Runs on every entry to the menu, so the export file names are recomputed each time
            // the page is shown.
            ExportSettings.UpdateFileNames();
            }

        /// <summary>
        /// Called before the menu switch happens. If no password is in use, the checkbox is forced
        /// to unchecked. The switch is then locked whenever EnterProtected returns false; for
        /// example, a false result sets mci.Locked to true and keeps the current menu.
        /// </summary>
        private void PreEnterMenu(object sender, PreMenuChangeInfo<MenuNumbers> mci)
            {
            if (!Global.passwordClass.IsUsed)
                {
                Global.menuSettings.UsePassword_CheckBox.IsChecked = false;
                }

            mci.Locked = !Global.passwordClass.EnterProtected();
            }

        /// <summary>
        /// update gui depending on Global.settings
        /// </summary>
        public void UpdateTransferValues()
            {
            // setup units and unit combo
            // this is important, before any other unit is changed
            // FillTorqueCombo selects index 0, which the SelectedValue binding writes to GuiUnit,
            // so the stored unit is read first.
            MeasureUnit.GmUnit guiUnit = Global.settings.GuiUnit;
            MeasureUnit.FillTorqueCombo(UnitCombo);
            UnitCombo.SelectedValue = guiUnit;

            // distribute tab header sizes
            // important before setting properties below
            SettingsTab.EqualizeTabs();

            // License
            Global.licenseGui.SelectedDataGridRowBackgroundBrush = Global.programVariants.SelectedDataGridRowBackgroundBrush;
            Global.licenseGui.SelectedDataGridRowTextBrush = Global.programVariants.SelectedDataGridRowTextBrush;
            // The license control is built by licenseGui after both row brushes are assigned, and
            // it is added as a child of the grid.
            LicenseControl_Grid.Children.Add(Global.licenseGui.GetGui(16));

            // Tightening
            EnableFixingDetection.IsChecked = Global.settings.EnableFixingDetection;
            EnableMultiplier.IsChecked = Global.settings.EnableMultiplier;
            AskForDelete_CheckBox.IsChecked = Global.settings.AskForDelete;
            
            // Kept equal to AskForDelete here, in AskForDelete_Click and in ResetToDefaults_Click,
            // so the license control asks for confirmation exactly when the delete setting asks.
            Global.licenseGui.AreYouSureDialog = Global.settings.AskForDelete;

            // Without a Pro licence, barcode use is forced off whatever was stored. No dialog:
            // this runs while the main window is built, at every start.
            if (!Global.ProLicenseIsActive(false))
                {
                Global.settings.BarcodeActive = false;
                }

            // custom fields
            Synonym.InitGuiElements(Global.GetLoc("Settings_Std_SynonymFor"), SynonymPassPre_TextBlock, SynonymFailPre_TextBlock, SynonymPass_TextBox, SynonymFail_TextBox);
            // Subscribing alone would leave the retry label unset until the first change. The
            // direct call right after applies the current fail synonym immediately.
            Synonym.SynonymChanged += SynonymChanged;
            Synonym.CallSynonymChangedHandler(SynonymChanged);

            // license and infos
            UpdateLicense(false);

            // Misc
            ActivateXml_CheckBox.IsChecked = Global.settings.EnableRalreTro;
            FullFrameMode_CheckBox.IsChecked = Global.settings.FullFrameMode;

            // Menu visibility. including tooltips
            this.ControllerSetup_CheckBox.ToolTip = TextEnumeration.Join( TextEnumeration.Format.MultiLine, new string[] {
                Global.GetLoc("Main_Menu_Device"),
                Global.GetLoc("Main_Menu_Tools"),
                (Global.IsAnyControllerSelected() ? Global.GetLoc("Main_Menu_Psets") : Global.GetLoc("Main_Menu_Tightenings")),
                Global.GetLoc("Main_Menu_Jobs"),
                });

            this.WorkerGuidance_CheckBox.ToolTip = TextEnumeration.Join(TextEnumeration.Format.MultiLine, new string[] {
                Global.GetLoc("Main_Menu_Device"),
                Global.GetLoc("Main_Menu_Sequences"),
                Global.GetLoc("Main_Menu_Database"),
                });

            this.Execution_CheckBox.ToolTip = TextEnumeration.Join(TextEnumeration.Format.MultiLine, new string[] {
                Global.GetLoc("Main_Menu_Execution"),
                });

            // Common for all users
            SettingsForAllUsers_CheckBox.IsChecked = Global.settingsForAll.IsCommon;

            // language
            GuiLanguage_LanguageComboBox.ResourceManager = new System.Resources.ResourceManager(typeof(GuideMaster.Properties.Resource));

            // get available cultures and check current culture, eg. "de-CH"
            IEnumerable<System.Globalization.CultureInfo> ciList = Culture.GetAvailableCultures();
            System.Globalization.CultureInfo defaultCi;
            try
                {
                defaultCi = ciList.First(ci => ci.TwoLetterISOLanguageName == System.Globalization.CultureInfo.CurrentCulture.TwoLetterISOLanguageName);
                }
            catch (Exception)
                {
                defaultCi = ciList.First(ci => ci.TwoLetterISOLanguageName == "en");
                }

            // use default when value is empty (fist start) or invalid name
            GuiLanguage_LanguageComboBox.SelectedValue = (Global.settings.GuiLanguage == "" || Global.settings.GuiLanguage is null) ? defaultCi.TwoLetterISOLanguageName : Global.settings.GuiLanguage;
            if (GuiLanguage_LanguageComboBox.SelectedIndex < 0)
                {
                // set to default, e.g. en for programmers ;-)
                MyDbg.WriteLine("unable to set LanguageCombo, using en");
                GuiLanguage_LanguageComboBox.SelectedValue = "en";
                }

            TabSelectsTexts_MenuItem.IsChecked = Global.settings.TabSelectsTexts;

            SetDataGridParamsItemsSource();

            // restore settings
            SettingsTab.SelectedIndex = Global.settings.SelectedSettingsTab;

            // menu visibility
            ControllerSetup_CheckBox.IsChecked = Global.settings.MenuControllerSetup;
            WorkerGuidance_CheckBox.IsChecked = Global.settings.MenuWorkerGuidance;
            Execution_CheckBox.IsChecked = Global.settings.MenuExecution;

            UsePassword_CheckBox.IsChecked = Global.passwordClass.IsUsed;
            UsePassword_CheckBox.Content = Global.passwordClass.UsePasswordText;
            UsePassword_CheckBox.ToolTip = Global.passwordClass.UsePasswordToolTip;

            EditPassword_Button.Content = Global.passwordClass.EnterPasswordText;

            // Subscribed once, because UpdateTransferValues runs once from the constructor.
            Global.licenseGui.LicenseChangedEventHandler += LicenseChanged;

            // Casts the TitleMode enum to a combo index, so the combo items must follow the enum's
            // order. Display_Combo_SelectionChanged casts the index back, and returns early here
            // because initActive is still true.
            Display_Combo.SelectedIndex = (int)Global.settings.TitleMode;


            ShowDetailsCheckBox.IsChecked = Global.settings.ShowDetailWindow;


            HandleExecStop_CheckBox.IsChecked = Global.settings.HandleExecStop;



            guiCreated = true;
            }

        /// <summary>
        /// Only the deactivation of the image assistant license has an effect: it turns
        /// ImageAssistantEnabled off. Activating that license does not turn the option back on.
        /// </summary>
        private void LicenseChanged(object sender, LicenseControl.LicenseChangeInfo ci)
            {
            if (ci.Id == LicenseControl.LicenseIdentifier.IdentifierNumber.GuideMasterImageAssistant && ci.IsActive == false)
                {
                Global.settings.ImageAssistantEnabled = false;
                }
            }

        private void Language_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
            // do nothing if first call
            if (!guiCreated)
                {
                return;
                }

            ComboBox cb = (ComboBox)sender;
            // The new language is stored before the restart request, so the restarted program
            // starts with it.
            Global.settings.GuiLanguage = (string)cb.SelectedValue;
            // restart program
            Global.RestartAppWithDialog(true);
            }

        /// <summary>
        /// Resets all settings to default.
        /// </summary>
        private void ResetToDefaults_Click(object sender, RoutedEventArgs e)
            {
            // Index 0 is the first unit that FillTorqueCombo put into the combo. The SelectedValue
            // binding writes it to GuiUnit. Settings not assigned in this method, such as
            // EnableMultiplier, TitleMode, FullFrameMode and HandleExecStop, keep their values.
            UnitCombo.SelectedIndex = 0;
            Global.settings.AutoConnect = false;

            // Chained assignment: false is stored in the setting and shown by the checkbox. The
            // tightening text boxes and the execution grid then re-read the flag.
            EnableFixingDetection.IsChecked = Global.settings.EnableFixingDetection = false;
            Global.menuTightenings.UpdateVisibilityTigheningTextBoxes();
            Global.menuExecution.RefreshTighteningGrid();

            // One chained assignment sets the checkbox, the setting and the license control's
            // confirmation flag to true together.
            AskForDelete_CheckBox.IsChecked = Global.settings.AskForDelete = Global.licenseGui.AreYouSureDialog = true;

            Global.settings.BarcodeActive = false;

            Global.settings.RetryAfterFail = false;
            Global.settings.RetryWithDialog = false;

            Global.settings.ProOption = false;

            Global.settings.LicenseFile = null;

            // The checkboxes are set directly, because setting IsChecked in code does not raise
            // the Click handlers that would store the flags. The flags are therefore stored just
            // below.
            ControllerSetup_CheckBox.IsChecked = true;
            WorkerGuidance_CheckBox.IsChecked = true;
            Execution_CheckBox.IsChecked = true;

            Global.settings.MenuControllerSetup = true;
            Global.settings.MenuWorkerGuidance = true;
            Global.settings.MenuExecution = true;

            // Called once, after all three menu flags are true, so the main menu is recomputed a
            // single time.
            Global.menuMain.UpdateMenuVisibility();

            Global.settings.MenuExecutionTightenings = true;
            Global.settings.MenuExecutionSequences = true;
            Global.settings.MenuExecutionJobs = true;
            Global.settings.MenuExecutionOffline = true;
            Global.settings.MenuExecutionCurve = true;

            Global.settings.MenuExecutionSelectTool = true;
            // Runs after every execution sub-tab flag and the tool selection flag are set, so
            // UpdateTabs sees the complete reset state.
            Global.menuExecution.UpdateTabs();

            // Uses the default showWarning of true, so a license that expires soon still opens the
            // warning box during a reset.
            UpdateLicense();

            SynonymPass_TextBox.Text = "";
            SynonymFail_TextBox.Text = "";

            Global.settings.OpenWizardOnStartup = true;
            }


        /// <summary>
        /// No initActive guard here. Every click stores the flag, then refreshes both views that
        /// depend on it.
        /// </summary>
        private void EnableFixingDetection_Click(object sender, RoutedEventArgs e)
            {
            CheckBox cb = (CheckBox)sender;

            Global.settings.EnableFixingDetection = cb.IsChecked.Value;
            Global.menuTightenings.UpdateVisibilityTigheningTextBoxes();
            Global.menuExecution.RefreshTighteningGrid();
            }

        private void EnableMultiplier_Click(object sender, RoutedEventArgs e)
            {
            // Returns while the constructor runs, so no Pro dialog appears during setup.
            if (initActive)
                {
                return;
                }

            CheckBox cb = (CheckBox)sender;

            // The Pro check runs on both ticking and unticking. When it fails the checkbox is
            // cleared first, so the value stored below is false; for example, ticking without Pro
            // leaves EnableMultiplier false.
            if (!Global.CheckPro())
                {
                cb.IsChecked = false;
                }

            Global.settings.EnableMultiplier = cb.IsChecked.Value;
            Global.menuTightenings.UpdateVisibilityTigheningTextBoxes();
            Global.menuExecution.RefreshTighteningGrid();
            }

        private void ShowHideBarCodeBorder()
            {
            }

        /// <summary>
        /// Opens the wizard window.
        /// </summary>
        /// <param name="sender"> </param>
        /// <param name="e"> </param>
        private void OpenWizard_Click(object sender, RoutedEventArgs e)
            {
            Global.wizard.Open();
            }

        /// <summary>
        /// Prevents entry of irrelevant characters.
        /// </summary>
        private void Synonym_PreviewTextInput(object sender, TextCompositionEventArgs e)
            {
            if (!Global.CheckPro())
                {
                e.Handled = true;
                return;
                }
            }


        private void SettingsTab_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
            // Guards against the event firing while Global.settings is still null.
            if (Global.settings == null)
                {
                return;
                }

            // An index of -1 is not stored, so the saved tab is never overwritten with an invalid
            // value. The handler reads SettingsTab.SelectedIndex rather than the event args, so a
            // SelectionChanged that bubbles up from a combo inside a tab only re-stores the
            // current tab.
            if (SettingsTab.SelectedIndex < 0)
                {
                return; // empty list or similar
                }

            Global.settings.SelectedSettingsTab = SettingsTab.SelectedIndex;
            }

        /// <summary>
        /// Same pattern in these three handlers: store the new check state, then let the main menu
        /// recompute which menus are visible.
        /// </summary>
        private void ControllerSetup_Click(object sender, RoutedEventArgs e)
            {
            CheckBox cb = (CheckBox)sender;
            Global.settings.MenuControllerSetup = cb.IsChecked.Value;
            Global.menuMain.UpdateMenuVisibility();
            }

        private void WorkerGuidance_Click(object sender, RoutedEventArgs e)
            {
            CheckBox cb = (CheckBox)sender;
            Global.settings.MenuWorkerGuidance = cb.IsChecked.Value;
            Global.menuMain.UpdateMenuVisibility();
            }

        private void Execution_Click(object sender, RoutedEventArgs e)
            {
            CheckBox cb = (CheckBox)sender;
            Global.settings.MenuExecution = cb.IsChecked.Value;
            Global.menuMain.UpdateMenuVisibility();
            }

        private void UpdateTabs_Click(object sender, RoutedEventArgs e)
            {
            Global.menuExecution.UpdateTabs();
            }

        /// <summary>
        /// Reads the setting rather than the checkbox, so it relies on the checkbox's binding
        /// having written ImageAssistantEnabled before Click runs. The big status panel is expanded
        /// exactly when the assistant is enabled.
        /// </summary>
        private void EnableImageAssistant_Click(object sender, RoutedEventArgs e)
            {
            Global.settings.ImageAssistantBigStatusIsExpanded = Global.settings.ImageAssistantEnabled;
            }

        private void UsePassword_Click(object sender, RoutedEventArgs e)
            {
            CheckBox cb = (CheckBox)sender;

            // Only turning the password on is Pro-gated, and the check fails before passwordClass
            // is called. Turning it off always reaches UsePassword.
            if (cb.IsChecked.Value && !Global.CheckPro())
                {
                cb.IsChecked = false;
                return;
                }

            // passwordClass decides the resulting state, and the checkbox shows its return value
            // rather than the user's click.
            cb.IsChecked = Global.passwordClass.UsePassword(cb.IsChecked.Value);
            }

        private void EditPassword_Click(object sender, RoutedEventArgs e)
            {
            Global.passwordClass.SetPassword();
            }

        /// <summary>
        /// Some informations are provided both in Settings and Status form. Either one can update the load.
        /// </summary>
        public void UpdateLicense(bool showWarning = true)
            {
            MyDbg.WriteLine("UpdateLicense()...");

            // The info line always shows the first valid license. The title update at the end also
            // runs when no warning is due.
            Global.licenseGui.UpdateInfoLine(Global.licenseGui.GetFirstValidLicenseInfo());

            // do we have to warn for license expiry?
            if (Global.licenseGui.AnyLicenseExpiresSoon())
                {
                // A warning needs both a license that expires soon and showWarning. The priority
                // warning, when present, is added below the main text in its own brush.
                if (showWarning)
                    {
                    MsgBox box = new MsgBox(Global.GetLoc("Settings_LicenseExpiresSoon"), MessageBoxButton.OK, MessageBoxImage.Warning);
                    box.SetMainTextBlock(Global.GetLoc("Settings_LicenseExpiresSoon"));
                    if (Global.priorityWarning is not null)
                        {
                        box.AddTextBlock(Global.priorityWarning.WarnText).Foreground = Global.priorityWarning.WarnTextBrush;
                        }
                    box.Show();
                    }
                }

            Global.menuMain.UpdateMainTitle();

            MyDbg.WriteLine("UpdateLicense() done");
            }

        private void StartEVBEVEL_Click(object sender, RoutedEventArgs e)
            {
            // Any open EVBEVEL window is closed and its reference cleared before a new one is shown.
            if (!(Global.evbevelMainWindow is null))
                {
                Global.evbevelMainWindow.Close();
                Global.evbevelMainWindow = null;
                }

            EvbevelMain evbevel = new EvbevelMain();
            evbevel.Show();
            }

        #region Title mode

        /// <summary>
        /// While initActive is true, the setup index assignment is ignored.
        /// </summary>
        private void Display_Combo_SelectionChanged(object sender, SelectionChangedEventArgs e)
            {
            if (initActive)
                {
                return;
                }

            ComboBox cb = (ComboBox)sender;
            // Without Pro, the handler detaches itself while it forces index 0, so the reset does
            // not run CheckPro a second time. TitleMode is not written; for example, picking index
            // 2 without Pro shows index 0 and keeps the stored mode.
            if (!Global.CheckPro())
                {
                cb.SelectionChanged -= Display_Combo_SelectionChanged;
                cb.SelectedIndex = 0;
                cb.SelectionChanged += Display_Combo_SelectionChanged;
                return;
                }

            Global.settings.TitleMode = (Settings.DmsTitleMode)cb.SelectedIndex;
            }

        #endregion


        private void ShowDetails_Click(object sender, RoutedEventArgs e)
            {
            CheckBox cb = (CheckBox)sender;

            // Without Pro, both the checkbox and the stored flag are set to false before
            // returning.
            if (!Global.CheckPro())
                {
                cb.IsChecked = false;
                Global.settings.ShowDetailWindow = false;
                return;
                }

            // The window is opened or closed to match the checkbox, and the setting records the
            // same state.
            if (cb.IsChecked.Value)
                {
                Global.detailWindow.Open();
                Global.settings.ShowDetailWindow = true;
                }
            else
                {
                Global.detailWindow.Close();
                Global.settings.ShowDetailWindow = false;
                }
            }


        private void SaveResults_Click(object sender, RoutedEventArgs e)
            {
            Global.menuExecution.SaveResultsClicked();
            }

        private void UseBarcode_Click(object sender, RoutedEventArgs e)
            {
            CheckBox cb = (CheckBox)sender;
            if (cb.IsChecked.Value)
                {
                // Only enabling is Pro-gated. The state goes to Global.barcode rather than
                // straight into the settings. UpdateTransferValues already forced BarcodeActive
                // off when no Pro license is active.
                if (!Global.CheckPro())
                    {
                    cb.IsChecked = false;
                    return;
                    }
                }
            Global.barcode.BarcodeIsActive = cb.IsChecked.Value;
            }

        private void ShowBarcodeList_Click(object sender, RoutedEventArgs e)
            {
            Global.barcode.ShowBarcodeList();
            }

        private void CreateBarcode_Click(object sender, RoutedEventArgs e)
            {
            Global.barcode.ShowCreateDialog("", "");
            }

        private void SynonymChanged(object x, SynonymChangedEventArgs args)
            {
            // The label is the localized retry text, a space, then the current fail synonym. It is
            // rebuilt on every synonym change.
            this.RetryAfterFail_CheckBox.Content = Global.GetLoc("Execution_Control_Retry") + " " + Synonym.FailValue;
            }

        private void ExportProgramData_Click(object sender, RoutedEventArgs e)
            {
            SaveProgramDataAsZip();
            }

        /// <summary>
        /// Activate gui on mouse up on TextBlock
        /// Open TextBloxk based context menu
        /// </summary>
        private void TextBlock_ContextMenu(object sender, MouseButtonEventArgs e)
            {
            Options_ContextMenu.Open(sender);
            }

        /// <summary>
        /// Save all data files from a path as zip file
        /// </summary>
        private void SaveProgramDataAsZip()
            {
            // The suggested name carries the current time, so repeated exports propose different
            // names.
            string zipFileName = $"GuideMaster-ProgramData-{DateTime.Now.ToFileName(false)}.zip";

            string fileName = SolteLor.FileDialog.GetFileNameFromDialogSave(
                title: Global.GetLoc("Settings_Options_ExportProgramData"),
                stdSuffix: SolteLor.FileDialog.StdSuffix.Zip,
                fileName: zipFileName);
            
            MyDbg.WriteLine($"fileName: '{fileName}'");
            
            // A null or empty name means the dialog was cancelled, and nothing is written.
            if (string.IsNullOrEmpty(fileName))
                {
                return;
                }
            
            Global.ShowBusyPointer();
            try
                {
                // Zips the whole data folder. ZipFile.CreateFromDirectory throws when the target
                // file already exists; that exception, like any other, shows the export-failed
                // message.
                System.IO.Compression.ZipFile.CreateFromDirectory(Global.dataFolderName, fileName);
                }
            catch (Exception)
                {
                MsgBox.Show(Global.GetLoc("Misc_ExportFailed"), MessageBoxButton.OK, MessageBoxImage.Warning);
                }
            // The catch does not rethrow, so the normal pointer is restored after success and
            // after failure.
            Global.ShowNormalPointer();
            }

        #region RalreTro

        private void EnableRalreTro_Click(object sender, RoutedEventArgs e)
            {
            CheckBox cb = (CheckBox)sender;
            Global.settings.EnableRalreTro = cb.IsChecked.Value;

            // Enabling shows the device type entry in the main menu and switches the device menu
            // to that type. Disabling hides the entry and moves to WrenchViaCable only if that
            // type is the one currently selected.
            if (Global.settings.EnableRalreTro)
                {
                Global.menuMain.DeviceTypeRalreTro_ComboBoxItem.Visibility = Visibility.Visible;
                Global.menuDevices.SetDeviceType(ConnectionType.RalreTro);
                }
            else
                {
                Global.menuMain.DeviceTypeRalreTro_ComboBoxItem.Visibility = Visibility.Collapsed;
                if (Global.menuDevices.GetSelectedConnectionType() == ConnectionType.RalreTro)
                    {
                    Global.menuDevices.SetDeviceType(ConnectionType.WrenchViaCable) ;
                    }
                }
            }
        #endregion

        private void QuitProgram_Click(object sender, RoutedEventArgs e)
            {
            Application.Current.Shutdown();
            }

        private void FullFrameMode_CheckBox_Click(object sender, RoutedEventArgs e)
            {
            if (initActive)
                {
                return;
                }

            CheckBox cb = (CheckBox)sender;
            Global.settings.FullFrameMode = cb.IsChecked.Value;

            // using extension method to avoid WindowStyle = WindowStyle.None while frame mode
            SolteLor.Misc.EnableFullFrame(Global.menuMain, Global.settings.FullFrameMode);
            }

        private void SettingsForAllUsers_Click(object sender, RoutedEventArgs e)
            {
            CheckBox? checkBox = sender as CheckBox;
            // The save, copy and restart steps are passed as callbacks.
            // settingsForAll.EnableChanged decides whether they run and in which order.
            Global.settingsForAll.EnableChanged(checkBox, Global.menuMain.SaveAll, CopyData, CopyLicenses, Restart);
            }

        private void CopyData()
            {
            // The data path is switched first, so SaveAll, which runs next, writes into the new
            // current location. The history folder, image folder and result database are then
            // copied from the other location.
            Global.dataFolderName = Global.settingsForAll.CurrentDataPath;
            Global.menuMain.SaveAll();
            Global.settingsForAll.CopyOtherDirToCurrent(SolteLor.TextBoxHistory.HistoryFolderName);
            Global.settingsForAll.CopyOtherDirToCurrent(Global.imageAssistantImageGroup.ImageFolderName);
            Global.settingsForAll.CopyOtherFileToCurrent(Constants.gmResultListDatabaseFileName);
            }

        private void CopyLicenses()
            {
            // Copies the license folder from the other location into the current one.
            Global.settingsForAll.CopyOtherDirToCurrent("Licenses");
            }

        private void Restart()
            {
            Global.RestartAppWithDialog(false);
            }

        private void AskForDelete_Click(object sender, RoutedEventArgs e)
            {
            CheckBox? checkBox = sender as CheckBox;
            // Keeps the setting and the license control's confirmation flag equal, as in the other
            // places that set AskForDelete.
            Global.settings.AskForDelete = Global.licenseGui.AreYouSureDialog = checkBox.IsChecked.Value;
            }


        private void HandleExecStop_Click(object sender, RoutedEventArgs e)
            {
            CheckBox cb = (CheckBox)sender;
            // Same Pro pattern as UseBarcode_Click: only ticking is checked, and a failed check
            // stores false.
            if (cb.IsChecked == true)
                {
                if (!Global.CheckPro())
                    {
                    cb.IsChecked = false;
                    Global.settings.HandleExecStop = false;
                    return;
                    }
                }

            Global.settings.HandleExecStop = cb.IsChecked.Value;
            }


        /// <summary>
        /// Select all text in the textbox when you tab to it
        /// </summary>
        private void SynonymPass_TextBox_GotFocus(object sender, RoutedEventArgs e)
            {
            MyDbg.WriteLine("SynonymPass_TextBox_GotFocus");
            // All text is selected only when the Tab key is held while focus arrives. Focus set by
            // a mouse click keeps the normal caret.
            if (!Keyboard.PrimaryDevice.IsKeyDown(Key.Tab))
                {
                return;
                }

            MyDbg.WriteLine("### TAB ###");
            TextBox? tb = sender as TextBox;
            if (tb == null)
                {
                return;
                }
            tb.SelectionStart = 0;
            tb.SelectionLength = tb.Text.Length;
            }

        private void TabSelectsTexts_Click(object sender, RoutedEventArgs e)
            {
            MenuItem? menuItem = sender as MenuItem;
            // Stores the menu item's check state as the TabSelectsTexts setting.
            Global.settings.TabSelectsTexts = menuItem.IsChecked;
            }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
            {
            Global.GuiTransferLoaded(sender, e);
            }


        #region Datagrid Params

        /// <summary>
        /// Sets the items source.
        /// </summary>
        private void SetDataGridParamsItemsSource()
            {
            // Bound to the repository's observable list, so adds and removals in the repository
            // show in the grid without resetting the source.
            DataGridParams.SetItemsSource(Global.executionParamRepository.observableParamList);
            }

        /// <summary>
        /// Adds an Execution param to the GM result. Before inc. the cntr which defines the pos of the custom values in the result files (CSV, DB, XML).
        /// </summary>
        private void AddParam_Click(object sender, RoutedEventArgs e)
            {
            // Equality check: once the list holds maxExecutionParameters entries, a warning is
            // shown and nothing is added.
            if (Global.executionParamRepository.observableParamList.Count == Constants.maxExecutionParameters)
                {
                MsgBox.Show(Global.GetLoc("Settings_Req_MaxParam_Text"), Global.GetLoc("Settings_Req_MaxParam_Title"), MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
                }
            ExecutionParam ep = new ExecutionParam();
            // The new parameter's objects are created before its name and visibility are set. It
            // then gets the localized default name and starts visible.
            ep.AddObjects();

            ep.Name = Global.GetLoc("Misc_Unnamed");
            ep.IsVisible = true;
            Global.executionParamRepository.Add(ep);

            // Clears the selection and rebuilds the execution and database views so the new
            // parameter appears in both.
            DataGridParams.SelectedIndex = -1;
            UpdateGui();
            }

        /// <summary>
        /// Removes selected Execution param from the GM result plus any dependend database objects.
        /// Please note, this method deletes also data check limits (cascade) so this is a fatal action.
        /// </summary>
        private void DeleteParam_Click(object sender, RoutedEventArgs e)
            {
            ExecutionParam? selectedParam = GetSelectedParam();
            if (selectedParam == null)
                {
                return;
                }
            // set coresponding columns not visible
            selectedParam.TxtColumnDatabase.Visibility = Visibility.Collapsed;
            selectedParam.TxtColumnDatabase.Header = "_x";
            selectedParam.TxtColumnOffline.Visibility = Visibility.Collapsed;
            selectedParam.TxtColumnOffline.Header = "_x";
            //refresh the grid
            Global.executionParamRepository.Remove(selectedParam);

            DataGridParams.SelectedIndex = -1;
            UpdateGui();
            }

        /// <summary>
        /// textbox begin input 
        /// </summary>
        private void ParamName_TextChanged(object sender, TextChangedEventArgs e)
            {
            ExecutionParam? selectedParam = GetSelectedParam();
            if (selectedParam == null)
                {
                return;
                }

            TextBox? txtBxParamName = sender as TextBox;
            if (txtBxParamName == null)
                {
                return;
                }

            // Acts only while the box has focus. Text written by the binding when another row is
            // selected does not rebuild the views or rename the headers.
            if (txtBxParamName.IsFocused)
                {
                UpdateGui();

                // CHECK OFFL AND DB HEADER
                selectedParam.UpdateNameInGui();
                }
            }

        private void ParamMinLen_TextChanged(object sender, TextChangedEventArgs e)
            {
            TextBox? txtBxParamMinLen = sender as TextBox;
            if (txtBxParamMinLen == null)
                {
                return;
                }
            // Unlike the other parameter handlers, this one does not need a selected parameter; it
            // only rebuilds the views while the box has focus.
            if (txtBxParamMinLen.IsFocused)
                {
                UpdateGui();
                }
            }

        private void ParamMaxLen_TextChanged(object sender, TextChangedEventArgs e)
            {
            ExecutionParam? selectedParam = GetSelectedParam();
            if (selectedParam == null)
                {
                return;
                }

            TextBox? txtBxParamMaxLen = sender as TextBox;
            if (txtBxParamMaxLen == null)
                {
                return;
                }

            if (txtBxParamMaxLen.IsFocused)
                {
                // Copies the parameter's MaxChars into the length limit of its input box, then
                // rebuilds the views.
                selectedParam.TxtBox.MaxLength = selectedParam.MaxChars;
                UpdateGui();
                }
            }

        /// <summary>
        /// Datagrid selection changed.
        /// </summary>
        private void DataGridParams_SelectedCellsChanged(object sender, SelectedCellsChangedEventArgs e)
            {
            MyDbg.WriteLine("DataGridPsets_SelectedCellsChanged()");

            DataGrid? grid = sender as DataGrid;
            // The detail panel follows the grid: it gets the selected parameter, or null when
            // nothing is selected or the item is not an ExecutionParam.
            CustomFields_Border.DataContext = grid.SelectedItem as ExecutionParam;
            }

        /// <summary>
        /// Retrieves the selected Execution param.
        /// </summary>
        /// <returns> Selected Execution param >. </returns>
        private ExecutionParam? GetSelectedParam()
            {
            return  (ExecutionParam?)DataGridParams.SelectedItem;
            }

        /// <summary>
        /// Updates the GUI.
        /// </summary>
        private void UpdateGui()
            {
            // Rebuilds both views from the repository's current parameter list. Every add, delete
            // and focused text edit above ends here.
            Global.executionParamRepository.CreateGuiExecution();
            Global.executionParamRepository.CreateGuiDatabase();
            }


        #endregion //Datagrid Params


        }
    }
