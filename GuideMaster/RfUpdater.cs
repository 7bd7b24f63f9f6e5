/*
 * Updates module software by staging a chosen file in an Updater folder under the data folder and
 * running the external BSL-Scripter there. Prepare must run first: it empties the folder, copies
 * or unzips the file, and checks the file count, variant, entry address and date. It stores
 * softwarePathName and entryAddress for Update. Update writes the embedded updater resources,
 * patches the script with the file name and address, and runs the exe with the working folder as
 * the current directory. It judges success by comparing the tool's last output line with the
 * patched SET_PC line. Each outcome is shown in the TextBlock in red or green, and CleanUp deletes
 * the folder.
 */
using System;
using System.IO;
using System.Diagnostics;
using static GuideMaster.MenuDevices_BaseStation;
using AlredorBasics;
using System.Linq;
using System.Reflection;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Globalization;

namespace GuideMaster
{
    public class RfUpdater
    {
        #region Members + Ctor

        private readonly String filePathName;
        private readonly String workingFolder;
        private readonly ModuleVariant moduleVariant;
        private readonly TextBlock statusTextBlock;
        private String entryAddress;
        private String softwarePathName;
        /// <summary>
        /// Null means the current directory has not been switched. Cd and Uncd use this field so
        /// the original directory is saved once and restored once.
        /// </summary>
        private String oldCurrentDir;
        private const String scriptName = "script_766.txt";
        private const String exeName = "BSL-Scripter.exe";

        public RfUpdater(String filePathName, ModuleVariant moduleVariant, TextBlock statusTextBlock)
        {
            this.filePathName = filePathName;
            this.moduleVariant = moduleVariant;
            this.statusTextBlock = statusTextBlock;

            // Prepare, Update and CleanUp all act on this one folder, and Prepare wipes its
            // previous contents.
            workingFolder = Path.Combine(Global.dataFolderName, "Updater");
        }

        public void CleanUp()
        {
            // Delete working folder
            Basics.DeleteDir(workingFolder);
        }

        #endregion

        #region Check File

        public Boolean Prepare()
        {
            // Clears the status first so a message from an earlier attempt does not stay visible.
            SetStatusError("");

            // Working folder
            PrepareWorkingFolder(workingFolder);

            // File
            if (!CopyOrUnzipFile(filePathName, workingFolder))
            {
                SetStatusError(Global.GetLoc("Device_RfUpdate_AccessError"));
                return false;
            }
            // Directory.GetFiles lists only the top level. A zip holding several files, or keeping
            // its file in a subfolder, gives a count other than one and is refused.
            String[] files = Directory.GetFiles(workingFolder);
            if (files.Length != 1)
            {
                SetStatusError(Global.GetLoc("Device_RfUpdate_Number"));
                return false;
            }
            softwarePathName = files[0];

            // Replace spaces by underscores
            String tempFileName = Path.GetFileName(softwarePathName);
            // The name is later appended after a space in the script's RX_DATA_BLOCK line. The
            // file on disk and softwarePathName are renamed together so they stay in step.
            String newFileName = tempFileName.Replace(' ', '_');
            if (newFileName != tempFileName)
            {
                File.Move(Path.Combine(workingFolder, tempFileName), Path.Combine(workingFolder, newFileName));
                softwarePathName = Path.Combine(Path.GetDirectoryName(softwarePathName), newFileName);
            }

            // Software variant
            String name = Path.GetFileNameWithoutExtension(newFileName);
            // A name containing CC1200 counts as v6 and is accepted only for V6_AES; any other
            // name counts as v5 and needs V5_NoAES. For example, a CC1200 file with a V5_NoAES
            // module reports a mismatch with "v6" and "v5".
            Boolean isPlus = name.Contains("CC1200");
            if ((isPlus && moduleVariant != ModuleVariant.V6_AES) || (!isPlus && moduleVariant != ModuleVariant.V5_NoAES))
            {
                String fileVariant = isPlus ? "v6" : "v5";
                String moduleVariant2 = moduleVariant == ModuleVariant.V6_AES ? "v6" : "v5";
                SetStatusError(Global.GetLoc("Device_RfUpdate_Mismatch", fileVariant, moduleVariant2));

                return false;
            }

            // Entry address
            entryAddress = GetEntryAddress(softwarePathName);
            if (String.IsNullOrEmpty(entryAddress))
            {
                SetStatusError(Global.GetLoc("Device_RfUpdate_SoftwareError"));
                return false;
            }

            // Version date
            String dateStr = name.Right(6);
            // The date must be exactly six yyMMdd digits; any other text fails TryParseExact, and
            // the file is refused with that text in the message.
            if (!DateTime.TryParseExact(dateStr, "yyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime date))
            {
                SetStatusError(Global.GetLoc("Device_RfUpdate_VersionInvalid", dateStr));

                return false;
            }

            // Ok
            SetStatusOkay(Global.GetLoc("Device_RfUpdate_Ready", $"{date:dd.MM.yyyy}"));
            return true;
        }

        #endregion

        #region Update

        public Boolean Update()
        {
            // RunExe gets bare file names, so it depends on Cd having made the working folder
            // current.
            String scriptPathName = Path.Combine(workingFolder, scriptName);
            String exePathName = Path.Combine(workingFolder, exeName);

            // Save resources
            SaveAllResourceFiles();

            // Update script
            if (!ModifyScript(scriptPathName, Path.GetFileName(softwarePathName), entryAddress, out String lastLine))
            {
                SetStatusError(Global.GetLoc("Device_RfUpdate_ScriptError"));
                return false;
            }

            // Run updater
            List<String> output = new List<String>();
            // RunExe catches exceptions from starting or reading the process, so Uncd runs even
            // when the exe cannot be launched.
            Cd();
            RunExe(exeName, scriptName, output);
            Uncd();

            // Check result
            String line = output.LastOrDefault(s => !String.IsNullOrEmpty(s.Trim()));
            if (String.IsNullOrEmpty(line) || line != lastLine)
            {
                SetStatusError(Global.GetLoc("Device_RfUpdate_Failed"));
                return false;
            }
            SetStatusOkay(Global.GetLoc("Device_RfUpdate_Success"));

            return true;
        }

        /// <summary>
        /// Reads standard output line by line until the stream ends, then waits for exit; standard
        /// error is not redirected. The output list is optional, and lines are collected only when
        /// a list is passed.
        /// </summary>
        private void RunExe(String name, String arg, List<String> output = null)
        {
            MyDebug.MyDbg.WriteLine($"RunExe({name}, {arg})");
            try
            {
                Process process = new Process { StartInfo = new ProcessStartInfo { FileName = name, Arguments = arg, UseShellExecute = false, RedirectStandardOutput = true, CreateNoWindow = true } };
                process.Start();
                while (!process.StandardOutput.EndOfStream)
                {
                    String line = process.StandardOutput.ReadLine();
                    if (line != null)
                    {
                        MyDebug.MyDbg.WriteLine($"Output: '{line}'");
                        output?.Add(line);
                    }
                }
                process.WaitForExit();
            }
            catch (Exception ex)
            {
                MyDebug.MyDbg.WriteLine(ex.Message);
            }
            MyDebug.MyDbg.WriteLine("RunExe() done");
        }

        #endregion

        #region Status

        private void SetStatusError(String text)
        {
            MyDebug.MyDbg.WriteLine("Status: " + text);
            statusTextBlock.Text = text;
            statusTextBlock.Foreground = Global.RedBrush;
        }

        private void SetStatusOkay(String text)
        {
            MyDebug.MyDbg.WriteLine("Status: " + text);
            statusTextBlock.Text = text;
            statusTextBlock.Foreground = Global.GreenBrush;
        }

        #endregion

        #region Helpers

        /// <summary>
        /// Any extension matching .zip, in any case, is extracted into the folder; any other file
        /// is copied under its own name. Any exception makes the method return false, which Prepare
        /// reports as an access error.
        /// </summary>
        private Boolean CopyOrUnzipFile(String filePathName, String destFolder)
        {
            String filePathName2 = Path.Combine(destFolder, Path.GetFileName(filePathName));
            try
            {
                if (Path.GetExtension(filePathName).ToLower() == ".zip")
                {
                    System.IO.Compression.ZipFile.ExtractToDirectory(filePathName, destFolder);
                }
                else
                {
                    File.Copy(filePathName, filePathName2);
                }

            }
            catch (Exception ex)
            {
                return false;
            }

            return true;
        }

        private String GetEntryAddress(String filePathName)
        {
            try
            {
                // Expected: "@8000" in first 16 bytes (not last one)
                // Expected: "8000 xxxx q" in last 16 bytes
                Char[] delimiterChars = { '\n', '\r', ' ' };
                Byte[] startBytes = new Byte[100];
                Byte[] endBytes = new Byte[100];
                using (FileStream fs = File.OpenRead(filePathName))
                {
                    fs.Read(startBytes, 0, 100);
                    fs.Seek(-100, SeekOrigin.End);
                    fs.Read(endBytes, 0, 100);
                    fs.Close();
                }

                // Start must be @8000
                String[] startParts = System.Text.Encoding.Default.GetString(startBytes).Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                if (startParts.Length < 1 || startParts[0] != "@8000")
                    return null;

                // End must be "... q"
                String[] endParts = System.Text.Encoding.Default.GetString(endBytes).Split(delimiterChars, StringSplitOptions.RemoveEmptyEntries);
                if ( endParts.Length < 3 || endParts[endParts.Length-1].ToLower() != "q")
                    return null;

                return endParts[endParts.Length - 2] + endParts[endParts.Length - 3];
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Replaces the last line containing RX_DATA_BLOCK and the last containing SET_PC. If
        /// either is missing, FindLastIndex gives -1 and the indexing throws, so the method returns
        /// false. lastLine returns the exact SET_PC text that Update compares against the tool
        /// output.
        /// </summary>
        private Boolean ModifyScript(String scriptPathName, String filePathName, String address, out String lastLine)
        {
            lastLine = null;
            try
            {
                Int32 index;
                List<String> lines = File.ReadAllLines(scriptPathName).ToList();

                // Software file: third last line
                index = lines.FindLastIndex(s => s.Contains("RX_DATA_BLOCK"));
                lines[index] = "RX_DATA_BLOCK " + filePathName;

                // Entry address: Second last line
                index = lines.FindLastIndex(s => s.Contains("SET_PC"));
                lines[index] = lastLine = "SET_PC 0x" + address;

                File.WriteAllLines(scriptPathName, lines);
            }
            catch (Exception ex)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes and recreates the working folder, so each Prepare starts empty and the one-file
        /// check sees only the newly staged file.
        /// </summary>
        private void PrepareWorkingFolder(String folder)
        {
            Basics.DeleteDir(workingFolder);
            Directory.CreateDirectory(workingFolder);
        }

        /// <summary>
        /// Each resource name under the prefix becomes a file name by removing the prefix. For
        /// example, "GuideMaster.Resources.Updater.BSL-Scripter.exe" is saved as
        /// "BSL-Scripter.exe".
        /// </summary>
        private void SaveAllResourceFiles()
        {
            String resPath = "GuideMaster.Resources.Updater.";

            foreach (String resName in Assembly.GetExecutingAssembly().GetManifestResourceNames().Where(s => s.StartsWith(resPath)))
            {
                String fileName = resName.Replace(resPath, "");
                SaveResourceFile(resName, fileName);
            }
        }

        private void SaveResourceFile(String resName, String fileName)
        {
            // A missing resource is skipped silently, and FileMode.Create overwrites a file of the
            // same name.
            Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resName);
            if (stream == null)
                return;

            Stream stream2 = new FileStream(Path.Combine(workingFolder, fileName), FileMode.Create, FileAccess.Write);
            if (stream2 == null)
                return;

            stream.CopyTo(stream2);
            stream2.Flush();
            stream2.Close();
            stream2.Dispose();
        }

        /// <summary>
        /// Switches the process-wide current directory, which affects the whole application until
        /// Uncd runs. A second Cd before Uncd does nothing, so the first saved directory is kept.
        /// </summary>
        private void Cd()
        {
            if (oldCurrentDir == null)
            {
                oldCurrentDir = Directory.GetCurrentDirectory();
                Directory.SetCurrentDirectory(workingFolder);
            }
        }

        private void Uncd()
        {
            if (oldCurrentDir != null)
            {
                Directory.SetCurrentDirectory(oldCurrentDir);
                oldCurrentDir = null;
            }
        }
        #endregion
    }
}
