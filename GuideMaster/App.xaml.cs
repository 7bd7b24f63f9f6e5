/*
 * Starts the WPF application. It reads settings and the data folder, points debug output at that
 * folder, handles a second start of the program, picks an optional skin and program variant, and
 * puts the variant's brushes and colours into the application resources. It then shows a splash
 * screen while a background task runs the startup. That task goes back to the UI thread to load
 * the parameters, build the main window and close the splash. The order matters: settings come
 * before every path that is built from the data folder, and resources are set before any window
 * reads them.
 */
using MsgBoxDialog;
using MyDebug;
using AlredorBasics;
using SolteLor;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Windows.Resources;

namespace GuideMaster
{
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            Global.args = e.Args;
            // {Loc key} in the XAML reads the program's texts; set before the first window is built.
            SolteLor.Translations.LocExtension.ResourceManager = GuideMaster.Properties.Resource.ResourceManager;

            // CurrentDataPath from these settings feeds TextBoxHistory, the debug folder and the
            // directory created below, so the settings object must exist first.
            Global.settingsForAll = new SettingsForAll(Constants.pathPartProgramData);
            Global.dataFolderName = Global.settingsForAll.CurrentDataPath;
            TextBoxHistory.DataFolderPath = Global.dataFolderName;
            Basics.CreateDir(Global.dataFolderName);

            // Verzeichnis für die Debug-Files    
            string dataFilesFolder = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            // Debug files go into a subfolder of the data folder, set before the first
            // MyDbg.WriteLine below.
            MyDbg.FolderName = Path.Combine(Global.dataFolderName, Constants.pathPartDebug);

            MyDbg.DebugOutputs = Outputs.Console | Outputs.File;

            // Take care of double starting
            Global.multiStart = new MultiStart(Constants.programName);
            Global.multiStart.WarnMultiStart = true;
            // This runs before any window exists; the window to activate and the message for a
            // second start are only given at the end of startup.
            Global.multiStart.HandleDoubleRunning();

            // A null result means no skin: only then are the splash screen and the main window
            // shown in this method.
            Global.currentEvbeVelSkin = EVBEVEL.Skins.Skin.CreateInstance(e.Args);

            // Logfile inhalt
            MyDbg.WriteLine();
            MyDbg.WriteLine(ConsoleColor.Yellow, "########## Obbetix - GuideMaster ##########");
            MyDbg.WriteLine();
            // Left(…, 19) keeps only the first 19 characters of the build time.
            MyDbg.WriteLine(ConsoleColor.Yellow, string.Format("Version: {0}.{1}.{2}  created: {3}", 
                Global.versionNumber, Global.versionMinor, Global.buildNumber,
                AlredorBasics.ExtensionMethods.Left(Global.lastBuildTime, 19)));
            MyDbg.WriteLine();
            MyDbg.WriteLine("User: '" + Environment.UserName + "'");

            Global.programVariants = new ProgramVariants(e.Args, Constants.defaultProgramVariant);

            // define global brushes
            Current.Resources["ObbetixGreenBrush"] = Global.programVariants.MajorBrush;
            Current.Resources["ObbetixGreenColor"] = Global.programVariants.MajorBrush.Color;
            Current.Resources["TextValueBrush"] = Global.programVariants.TextBrush;

            Global.DarkGreenBrush = Global.programVariants.TextBrush;

            // The MsgBox window icon is only set when the variant has an icon.
            if (Global.programVariants.ProgramIcon != null)
                MsgBox.WindowIcon = Global.programVariants.ProgramIcon.Source;
            Current.Resources["DataGridSelectedRowBackgroundBrush"] = Global.programVariants.SelectedDataGridRowBackgroundBrush;
            Current.Resources["DataGridSelectedRowBackgroundColor"] = Global.programVariants.SelectedDataGridRowBackgroundBrush.Color;

            // Splashscreen
            var splashScreen = new Menus.SplashScreenWindow();
            // Until the main window exists, the splash is MainWindow and the owner of message
            // boxes.
            MainWindow = splashScreen;
            MsgBox.ParentWindow = splashScreen;
            MyDbg.WriteLine("splashScreen.Show()...");
            if (Global.currentEvbeVelSkin == null)
            {
                splashScreen.Show();
            }
            MyDbg.WriteLine("called splashScreen.Show()");

            // Startup work runs off the UI thread so the splash can keep updating. If the task
            // faults, the continuation only logs the exception and startup stops there.
            Task.Factory.StartNew(() =>
            {
                var startup = new Startup(splashScreen);
                startup.ShowVersion();
                startup.DoStartup();

                startup.ShowProgress("Loading params...");

                // LoadParams and the window creation go through Dispatcher.Invoke because WPF
                // windows must be created on the UI thread.
                Dispatcher.Invoke(() =>
                {
                    startup.LoadParams();

                    startup.ShowProgress("Creating menus...");

                    MyDbg.WriteLine("calling new MainWindow()");
                    var mainWindow = new MainWindow();
                    MainWindow = mainWindow;
                    // From here a second start activates this window and shows the localized
                    // message.
                    Global.multiStart.ProgramWindow = mainWindow;
                    Global.multiStart.ActivateWindow = true;
                    Global.multiStart.Message = Global.GetLoc("Main_Program_Started_Twice", "GuideMaster");
                    // #################################### GuideFlex für Demo ausgeblendet #######################
                    // #################################### Dadurch wird auch die Menüstruktur nicht erkennbar
                    if (Global.currentEvbeVelSkin == null)
                    {
                        mainWindow.Show();
                        // With a skin the EVBEVEL window stays the owner set in MainWindow().
                        MsgBox.ParentWindow = mainWindow;
                    }

                    splashScreen.Close();
                });
            }).ContinueWith(t => MyDbg.WriteLine(ConsoleColor.Red, $"startup failed: {t.Exception}"), TaskContinuationOptions.OnlyOnFaulted);
        }

        private void CreateDataDir(string path)
        {
            try
            {
                System.IO.Directory.CreateDirectory(path);
            }
            catch (Exception e)
            {
            }
        }

        private static void SetGlobalExceptionHandler()
        {
            // do nothing, catching the expression causes
            // the debugger to interrupt at the source of the problem
        }

        private static void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            MyDbg.WriteLine("# # # # # # # # # # # # # unhandled exception cought: # # # # # # # # # # # # #");
            MyDbg.WriteLine((e.ExceptionObject as Exception).Message);
        }

        /// <summary>
        /// MyTitleGridStyle (App.xaml): a style cannot set row and column definitions, so the title
        /// grid gets them here: one row per used row, the last one takes the rest; the title in
        /// column 0, the buttons of Part2 in column 1.
        /// </summary>
        private void TitleGrid_Loaded(object sender, RoutedEventArgs e)
        {
            var grid = (System.Windows.Controls.Grid)sender;
            // Loaded can fire more than once, so a grid that already has rows is left alone; this
            // keeps rows and columns from being added twice.
            if (grid.RowDefinitions.Count > 0)
                return;
            // The row count is the highest Grid.Row of any child plus one, and at least 1. For
            // example, children in rows 0 and 2 give 3 rows: rows 0 and 1 are Auto and row 2 is
            // Star.
            int rows = 1;
            foreach (UIElement child in grid.Children)
                rows = Math.Max(rows, System.Windows.Controls.Grid.GetRow(child) + 1);
            for (int i = 0; i < rows; i++)
                grid.RowDefinitions.Add(new System.Windows.Controls.RowDefinition { Height = i < rows - 1 ? GridLength.Auto : new GridLength(1, GridUnitType.Star) });
            // Column 0 has the default Star width and takes the free space for the title, and
            // column 1 sizes to the buttons.
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition());
            grid.ColumnDefinitions.Add(new System.Windows.Controls.ColumnDefinition { Width = GridLength.Auto });
        }
    }
}
