/*
 * Builds the program's global state at launch, step by step, while reporting progress to the
 * splash screen. Settings load first because later steps read them: the GUI culture, the licence
 * language, the connection type and the Pro option. An old licence file named in the settings is
 * then copied into the licence folder, licences are loaded, and a Pro flag from older settings is
 * turned into a licence activation. Last come the tool, tightening, sequence, result and
 * controller repositories and the connection manager. LoadParams is a separate step that reads
 * Global.settings, so it needs DoStartup to have run first.
 */
using ControllerCore766;
using GuideMaster.Menus;
using LicenseControl;
using AlredorBasics;
using SolteLor.ImageGroup;
using SolteLor.Translations;
using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows.Threading;

namespace GuideMaster
{
    public class Startup
    {
        SplashScreenWindow splashScreen;
        Dispatcher dispatcher;

        public Startup(SplashScreenWindow splashScreen)
        {
            this.splashScreen = splashScreen;
            // The splash screen's dispatcher is kept so that progress text from the start-up
            // thread is marshalled to the window's thread.
            this.dispatcher = splashScreen.Dispatcher;
        }

        public void DoStartup()
        {
            MyDebug.MyDbg.WriteLine("DoStartup()...");

            Remote.LocalIps.GetLocalIps();
            Global.controllerCore = new ControllerCore(Global.dataFolderName);
            
            LicenseControl.Pro.CheckProFunc = Global.ProLicenseIsActive;

            ShowProgress("Loading settings...");
            var repo = new SettingsRepository();
            repo.Load();
            Global.settings = repo.settings;
            SolteLor.Helper.DataGridHelper.Storage = Global.settings;

            Global.tempDirPdf = new TempDir(Global.dataFolderName, "TempGuideMasterCertificates", ".pdf", deleteOnDispose: true);

            Global.currentConnectionType = (ConnectionType)Global.settings.ConnectedDeviceType;

            // An unknown or malformed language name in the settings falls back to English instead
            // of stopping start-up.
            try { Global.guiCultureInfo = new CultureInfo(Global.settings.GuiLanguage); }
            catch (Exception) { Global.guiCultureInfo = new CultureInfo("en"); }
            Thread.CurrentThread.CurrentUICulture = Global.guiCultureInfo;

            // Init licences
            var includeFlags = LicenseGui.IncludeFlags.ThisProgram | LicenseGui.IncludeFlags.SubLicences;
            String licenseFolderName = System.IO.Path.Combine(Global.dataFolderName, @"Licenses");
            Global.licenseGui = new LicenseGui(LicenseIdentifier.ProgramNumber.GuideMaster, licenseFolderName, LicenseGui.LicenseGuiType.Multi, includeFlags, languageId: Global.settings.GuiLanguage);
            MyDebug.MyDbg.WriteLine("ggf. alte Lizenz in neuen Ordner kopieren");
            // Copy a Serial File, which was chosen in Settings in previous version into the LicenseFolder
            if (!String.IsNullOrEmpty(Global.settings.LicenseFile))
            {
                MyDebug.MyDbg.WriteLine("  alte Lizenz: '" + Global.settings.LicenseFile + "'");
                MyDebug.MyDbg.WriteLine("  Vergleich '" + System.IO.Path.GetFullPath(Global.settings.LicenseFile) + "' '" + licenseFolderName + "'");
                // The copy is skipped only when the file's full path equals the licence folder
                // path.
                if (!object.Equals(System.IO.Path.GetFullPath(Global.settings.LicenseFile), licenseFolderName))
                {
                    MyDebug.MyDbg.WriteLine("sind nicht gleich, also kopieren");
                    try
                    {
                        MyDebug.MyDbg.WriteLine("  Copy '" + Global.settings.LicenseFile + "' '" + System.IO.Path.Combine(licenseFolderName, System.IO.Path.GetFileName(Global.settings.LicenseFile)) + "'");
                        // File.Copy is called without overwrite, so a target that already exists
                        // throws; that failure, like any other copy error, is only logged.
                        System.IO.File.Copy(Global.settings.LicenseFile, System.IO.Path.Combine(licenseFolderName, System.IO.Path.GetFileName(Global.settings.LicenseFile)));
                    }
                    catch (Exception e)
                    {
                        MyDebug.MyDbg.WriteLine($"copy failed: {e}");
                    }
                }
                Global.settings.LicenseFile = "";       // Do not do this again
            }
            MyDebug.MyDbg.WriteLine("alte Lizenz bearbeitet");

            // Loaded after the copy above, so the old licence file is listed and the ProOption
            // flag below finds it to activate.
            Global.licenseGui.LoadLicenses();

            if (Global.settings.ProOption)
            {
                // Add Pro Option to new ConfigFile
                Global.licenseGui.Activate(LicenseIdentifier.IdentifierNumber.GuideMasterPro, true);
                Global.settings.ProOption = false;
            }

            // Must follow the licence loading and the Pro migration above, because it depends on
            // their result.
            // No dialog here: this runs on the start-up worker thread.
            if (!Global.ProLicenseIsActive(false))
            {
                // Without a Pro licence the image assistant is switched off in the settings, even
                // if it was enabled before.
                Global.settings.ImageAssistantEnabled = false;
            }

            // The image folder root must be set before the ImageGroup below is created.
            ImageGroup.ProgramDataFolderPath = Global.dataFolderName;
            Global.imageAssistantImageGroup = new ImageGroup("ImageAssistant")
            {
                DecodePixelHeight = 0,
                AutoDeleteImageFile = false
            };

            Global.sequenceElementRepository = new SequenceElementRepository();

            ShowProgress("Loading tools...");
            Global.gmToolRepository = new GmToolRepository(1001, Int32.MaxValue);
            Global.gmToolRepository.Load();

            ShowProgress("Loading tightenings...");
            Global.gmTighteningRepository = new GmTighteningRepository(1001, Int32.MaxValue);
            Global.gmTighteningRepository.Load();
            
            ShowProgress("Loading sequences...");
            Global.sequenceRepository = new SequenceRepository(Global.controllerCore);
            Global.sequenceRepository.LoadList(Constants.sequenceListFileName);

            ShowProgress("Loading database...");
            Global.gmResultRepository = new GmResultRepository(1, Int32.MaxValue);

            ShowProgress("Loading controller...");
            Global.gmToolControllerRepository = new GmControllerRepository(Constants.gmToolControllerListFileName);
            Global.gmToolControllerRepository.Load();

            Global.gmVxControllerRepository = new GmControllerRepository(Constants.gmVxControllerListFileName);
            Global.gmVxControllerRepository.Load();

            Global.connectManager = new Connections.ConnectManager();

            MyDebug.MyDbg.WriteLine("DoStartup() done");

        }
        public void LoadParams()
        {
            Global.executionParamRepository = new ExecutionParamRepository(Global.settings, null);
            Global.executionParamRepository.Load();
        }


        public void ShowProgress(String text)
        {
            MyDebug.MyDbg.WriteLine("Progress: " + text);
            // Invoke blocks until the splash screen has taken the text, so messages show up in
            // call order.
            dispatcher.Invoke(() => splashScreen.StatusText = text);
        }

        public void ShowVersion()
        {
            // The text shows the version as main.sub.patch, e.g. "3.2.1".
            string info = $"{Global.AppVersion.VersionMain}.{Global.AppVersion.VersionSub}.{Global.AppVersion.VersionPatch}";
            dispatcher.Invoke(() => splashScreen.VersionText = info);
        }
    }
}
