using MyDebug;
using AlredorBasics;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace SolteLor
{
    /// <summary>
    /// Looks for the user manual PDF in several folders and opens the first language version found.
    /// </summary>
    public class Manual
    {
        private const string manualDirName = "Manual";
        private const string manualBaseName = "Manual";
        private const string manualSuffix = ".pdf";

        public string GuiLanguage { get; set; }
        public string ProgramName { get; set; }

        // ***********************************

        public bool Open()
        {
            MyDbg.WriteLine("open manual...");

            // 1. Search manual in program directory

            var appPath = Basics.ProgramDirectory;

            MyDbg.WriteLine("  appPath 1:  '" + appPath + "'");
            if (TryPath(appPath))
                return true;

            // Second attempt is a fixed installation folder built from ProgramName.
            appPath = @"c:\Program Files\OBBETIX\" + ProgramName + @"\";
            MyDbg.WriteLine("  appPath 2:  '" + appPath + "'");

            if (TryPath(appPath))
                return true;

            // 2. Try: search at App path at last appl. startup
            var registryKey = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Obbetix\" + ProgramName);
            if (registryKey != null)
            {
                var pathNameObj = registryKey.GetValue("AppLocation");
                if (pathNameObj != null)
                    appPath = (string)pathNameObj;
            }

            MyDbg.WriteLine("  appPath 3:  '" + appPath + "'");

            if (TryPath(appPath))
                return true;

            return false;
        }

        // ****************************
        /// <summary>
        /// search Manual with descending order: 
        /// GUI language, then current culture, then English, finally Deutsch;
        /// opens the first one found
        /// </summary>
        /// <param name="appPath"></param>
        /// <returns>true when a manual was found and opened</returns>
        private bool TryPath(string appPath)
        {
            var fileName = "";
            bool OK = false;
            // Order sets priority: GUI language, current culture, English, then German; an unset
            // GuiLanguage is skipped.
            var languages = new string[] { GuiLanguage, CultureInfo.CurrentCulture.TwoLetterISOLanguageName, "en", "de" }; 
            foreach(var  language in languages)
            {
                if (string.IsNullOrEmpty(language))
                    continue;
                // Example: language "en" in folder C:\App gives C:\App\Manual\Manual_EN.pdf.
                fileName = CreatePathAndName(appPath, language.ToUpper());
                MyDbg.WriteLine("  check '" + fileName + "'");

                if (File.Exists(fileName))
                {
                    OK = true;
                    break;
                }
            }
            if (!OK)
                return false;

            // file found, open it
            MyDbg.WriteLine("  using: '" + fileName + "'");
            // Explorer opens the file with whatever program is registered for PDF files.
            var psi = new ProcessStartInfo("explorer", fileName);
            Process.Start(psi);

            return true;
        }

        // -----------------------------
        private string CreatePathAndName(string path, string languageCode)
        {
            return Path.Combine(path, manualDirName, manualBaseName + "_" + languageCode + manualSuffix);
        }
    }
}
