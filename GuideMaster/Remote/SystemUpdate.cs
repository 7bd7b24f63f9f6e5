/*
 * Checks a remote controller over SFTP and SSH for missing or outdated configuration files and
 * scripts, and installs newer copies from embedded resources once the user agrees. HandleUpdate
 * drives the whole sequence: it connects, calls UpdateRequired, asks a yes/no question, calls
 * Update and then disconnects. UpdateRequired stores one flag per area in instance fields, and
 * Update acts only on those flags, so both must run in that order on the same instance. For the
 * two scripts, a script_version= line is read from both the remote file and the embedded resource
 * and the versions are compared. Configuration files are staged in the install directory and
 * applied by running runroot.sh on the device, while each script is replaced through a temporary
 * _new copy.
 */
using System;
using System.IO;
using System.Reflection;
using TalriZo;
using AlredorBasics;
using MyDebug;
using MsgBoxDialog;
using System.Windows;


namespace GuideMaster.Remote
{
    /// <summary>
    /// The constructor is private, so instances are created only through HandleUpdate.
    /// </summary>
    public class SystemUpdate : RemoteBasics
    {
        /// <summary>
        /// A file name appended to this prefix gives the embedded resource name, e.g. "root.sh"
        /// becomes GuideMaster.Resources.Controller.root.sh.
        /// </summary>
        const string resourcePath = "GuideMaster.Resources.Controller.";

        const string installPath ="/home/stw/install/";
        const string installFilesPath = "/home/stw/install/files/";
        const string autoRebootScriptName = "autoreboot.sh";
        const string v6ScriptName = "setup766controller.sh";
        const string sudoEnableScriptResName = "GuideMaster.Resources.Controller.enablesudo.sh";
        const string sudoEnablePathFile = "/etc/sudoers.d/010_stw-nopasswd";
        const string sudoEnableScriptPathFile = "/home/stw/install/enablesudo.sh";
        const string setDhcpPathFile = "/etc/dhcpcd_stw_dhcp.conf";
        const string setStaticIpPathFile = "/etc/dhcpcd_stw_static.conf";
        const string updatePath = "/home/stw/cotroller766/update";

        /// <summary>
        /// Set at the end of UpdateRequired; Update returns false while it is still false.
        /// </summary>
        bool updateRequiredCalled = false;
        /// <summary>
        /// Flags filled by UpdateRequired and read by Update. The sudo, IPv6 and IP-setting items
        /// share one upload-and-run step, and each of the two script flags triggers its own script
        /// replacement.
        /// </summary>
        bool updateRequiredForSudoUse = false;
        bool updateRequiredForSetIp = false;
        bool updateRequiredForHideIpV6 = false;
        bool updateRequiredForV6Script = false;
        bool updateRequiredForAutoRebootScript = false;
        /// <summary>
        /// True when any of the flags above is set; Update writes its marker file only in that
        /// case.
        /// </summary>
        bool updateRequired = false;

        readonly string ipAddress;
        /// <summary>
        /// Passed by ref to the base-class helpers, which fill it, and set directly by Update when
        /// UpdateRequired has not run first.
        /// </summary>
        ErrorCode errorCode;


        private SystemUpdate(string ipAddress)
        {
            this.ipAddress = ipAddress;
        }

        /// <summary>
        /// Returns true when nothing needs updating or the update succeeded. It returns false when
        /// the connection fails, the user declines or the update fails.
        /// </summary>
        public static bool HandleUpdate(string ipAddress)
        {
            bool success = false;
            var update = new SystemUpdate(ipAddress);
            if (update.Connect())
            {
                if (update.UpdateRequired(out string info))
                {
                    if (MsgBox.ShowQuestion(Global.GetLoc("Device_Controller_Update_InstallNow")) == MessageBoxResult.Yes)
                    {
                        if (update.Update())
                        {
                            success = true;
                            MsgBox.ShowInfo(Global.GetLoc("Device_Controller_Update_Success"));
                        }
                        else MsgBox.ShowError(Global.GetLoc("Device_Controller_Update_Fail"));
                    }
                }
                else success = true;
                // Reached only after a successful Connect, so a failed connection is never torn
                // down here.
                update.Disconnect();
            }
            return success;
        }

        bool Connect()
        {
            return ConnectSftpSsh(ipAddress, ref errorCode);
        }

        void Disconnect()
        {
            DisconnectSftpSsh();
        }

        /// <summary>
        /// All checks look at whether remote files exist or contain certain text, except the two
        /// scripts, which are compared by version. text receives one line per pending item.
        /// </summary>
        private bool UpdateRequired(out string text)
        {
            var teEnum = new TextEnumeration(TextEnumeration.Format.Line);

            updateRequiredForSudoUse = !DistantFileExists(sudoEnablePathFile);
            updateRequiredForHideIpV6 = !DistantFileExists("/etc/sysctl.d/40-ipv6.conf");

            updateRequiredForSetIp = !DistantFileExists(setDhcpPathFile);

            updateRequiredForV6Script = UpdateRequiredFromResource(v6ScriptName, out string infoV6);

            updateRequiredForAutoRebootScript = UpdateRequiredFromResource(autoRebootScriptName, out string infoAutoReboot);

            // A DHCP configuration without the text noipv6 marks both the IPv6 item and the
            // IP-setting item as required; the |= keeps any true value set by the existence checks
            // above.
            bool upDateIpRequired = !DistantFileContains(setDhcpPathFile, "noipv6");
            updateRequiredForHideIpV6 |= upDateIpRequired;
            updateRequiredForSetIp |= upDateIpRequired;

            if (updateRequiredForSudoUse) teEnum.Add("enable sudo");
            if (updateRequiredForHideIpV6) teEnum.Add("hide ipv6");
            if (updateRequiredForSetIp) teEnum.Add("set ip");
            if (updateRequiredForV6Script) teEnum.Add(infoV6);
            if (updateRequiredForAutoRebootScript) teEnum.Add(infoAutoReboot);
            text = teEnum.GetEnumeration();
            // This lets Update check that this method ran first on the same instance.
            updateRequiredCalled = true;

            updateRequired = updateRequiredForSudoUse 
                || updateRequiredForHideIpV6
                || updateRequiredForSetIp
                || updateRequiredForV6Script
                || updateRequiredForAutoRebootScript;
            return updateRequired;
        }

        /// <summary>
        /// Derives both locations from a bare name, e.g. autoreboot.sh maps to
        /// GuideMaster.Resources.Controller.autoreboot.sh and /home/stw/install/autoreboot.sh.
        /// </summary>
        private bool UpdateRequiredFromResource(string name, out string infoText)
        {
            string resName = resourcePath + name;
            string distantFilePathName = Path.Combine(installPath, name);
            return UpdateRequiredFromResource(resName, distantFilePathName, out infoText);
        }

        /// <summary>
        /// A missing remote file always requires an update, with only the file name as info text.
        /// Otherwise an update is required only when the resource's total version is strictly
        /// higher, with info text such as "name   1.2.3 → 1.2.4".
        /// </summary>
        private bool UpdateRequiredFromResource(string resName, string distantFilePathName, out string infoText)
        {
            infoText = "";
            if (!sftpClient.Exists(distantFilePathName))
            {
                infoText = Path.GetFileName(distantFilePathName);
                MyDbg.WriteLine("update required, '" + distantFilePathName + "' does not exist");
                return true;
            }
            // A remote file without a usable version line yields -1, so even an unreadable
            // resource, which yields 0, counts as newer.
            int totalVerDist = GetTotalVersionFromDistantFile(distantFilePathName, out string distVersion);
            int totalVer = GetTotalVersionFromResource(resName, out string newVersion);
            MyDbg.WriteLine($"update required from '{resName}' ({newVersion}) to '{distantFilePathName}' ({distVersion}): {totalVer > totalVerDist}");
            if (totalVer > totalVerDist)
            {
                infoText = Path.GetFileName(distantFilePathName) + "   " + distVersion + " → " + newVersion;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uploads run in a fixed order, and the first failure returns false at once, leaving
        /// earlier uploads in place on the device.
        /// </summary>
        public bool Update()
        {
            // The directories are created before the order check, so they exist even when the call
            // is then rejected.
            CreateDistantDirectory(installPath);
            CreateDistantDirectory(installFilesPath);

            if (!updateRequiredCalled)
            {
                MyDbg.WriteLine("Aufruf von Update() ohne vorherigen Aufruf von UpdateRequired()");
                errorCode = ErrorCode.UpdateWitoutRequired;
                return false;
            }

            bool doUpload = false;
            if (updateRequiredForSudoUse)
            {
                if (!UploadFileFromResource(name: "010_stw-nopasswd")) return false;
                doUpload = true;
            }

            if (updateRequiredForHideIpV6)
            {
                if (!UploadFileFromResource(name: "40-ipv6.conf")) return false;
                doUpload = true;
            }

            if (updateRequiredForSetIp)
            {
                if (!UploadFileFromResource(name: "dhcpcd_stw_dhcp.conf")) return false;
                if (!UploadFileFromResource(name: "dhcpcd_stw_static.conf")) return false;
                doUpload = true;
            }

            // The configuration files above are only staged. This block uploads both helper
            // scripts and runs runroot.sh once for all staged files.
            if (doUpload)
            {
                if (!UploadScriptFromResource(name: "root.sh")) return false;
                if (!UploadScriptFromResource(name: "runroot.sh")) return false;
                // Path.Combine yields the command line "/home/stw/install/runroot.sh
                // /home/stw/install/ " followed by Global.CTW.
                if (!RunCommand(Path.Combine(installPath, "runroot.sh /home/stw/install/ " + Global.CTW), ref errorCode)) return false;
            }

            // Because of the short-circuit &&, a script is uploaded only when its flag is set.
            if (updateRequiredForV6Script && !UploadScriptFromResource(v6ScriptName)) return false;
            if (updateRequiredForAutoRebootScript && !UploadScriptFromResource(autoRebootScriptName)) return false;
            
            // Writes the current date as day.month.year to a marker file; any exception there
            // makes Update return false.
            if (updateRequired)
            {
                try
                {
                    sftpClient.WriteAllText(updatedPathFile, DateTime.Now.ToString("dd.MM.yyyy"));
                }
                catch (Exception) { return false; }
            }
            return true;
        }

        /// <summary>
        /// Returns the total version from the first line whose version parses to zero or more, or
        /// -1 when no line does.
        /// </summary>
        private int GetTotalVersionFromDistantFile(string filePathName, out string dotVersion)
        {
            dotVersion = "-";
            var lines = sftpClient.ReadLines(filePathName);
            foreach (var line in lines)
            {
                int totalVersion = GetVersionFromLine(line, out dotVersion);
                if (totalVersion >= 0) return totalVersion;
            }
            return -1;
        }

        /// <summary>
        /// Scans the embedded resource in the same way, but a missing resource, an unreadable
        /// stream or no version line yields 0 instead of -1.
        /// </summary>
        private int GetTotalVersionFromResource(string resName, out string dotVersion)
        {
            dotVersion = "-";
            
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resName);

            if (stream == null)
            {
                MyDbg.WriteLine("get '" + resName + "' resource failed");
                return 0;
            }

            StreamReader reader;
            try
            {
                reader = new StreamReader(stream);
            }
            catch (Exception)
            {
                return 0;
            }
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                int totalVersion = GetVersionFromLine(line, out dotVersion);
                if (totalVersion >= 0) return totalVersion;
            }
            return 0;
        }

        /// <summary>
        /// Handles lines such as script_version="1.2.3" by splitting on '=' and removing spaces and
        /// quotes, which gives dotVersion 1.2.3 and its total version from
        /// Parser.ParseTotalVersion3. A line without the key, or with more than one '=', returns
        /// -1.
        /// </summary>
        private int GetVersionFromLine(string line, out string dotVersion)
        {
            dotVersion = "-";
            if (line.Contains("script_version="))
            {
                var parts = line.Split('=');
                if (parts.Length != 2) return -1;
                string s = parts[1].Replace(" ", "").Replace("\"", "");
                dotVersion = s;
                return Parser.ParseTotalVersion3(s);
            }
            return -1;
        }

        /// <summary>
        /// Uploads the script and runs it over SSH with Global.CTW as its argument; an exception
        /// from the run sets ScriptExecuteFailed.
        /// </summary>
        private bool UpdateSudoEnable(string resName, string distantFilePath)
        {

            bool success = UploadScriptFromResource(resName, distantFilePath);

            MyDbg.WriteLine($"Resource upload success: {success}");

            if (!success) return false;
            try
            {
                sshCommand = sshClient.RunCommand(distantFilePath + " " + Global.CTW);
            }
            catch (Exception)
            {
                errorCode = ErrorCode.ScriptExecuteFailed;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Uploads the resource as a plain file to the install directory under its own name.
        /// </summary>
        bool UploadFileFromResource(string name)
        {
            string resName = resourcePath + name;
            string distantFilePath = Path.Combine(installPath, name);
            return UploadFileFromResource(resName, distantFilePath, true, ref errorCode);
        }

        private bool UploadScriptFromResource(string name)
        {
            string resName = resourcePath + name;
            string distantFilePath = Path.Combine(installPath, name);
            return UploadScriptFromResource(resName, distantFilePath);
        }

        /// <summary>
        /// Replaces a script through a temporary copy: it uploads to name_new, marks it executable,
        /// deletes the old file and then renames the copy. If the upload or the executable step
        /// fails, the existing script stays in place.
        /// </summary>
        private bool UploadScriptFromResource(string resName, string distantFilePath)
        {
            bool success;
            string tmpDistantFilePath = distantFilePath + "_new";
            success = UploadFileFromResource(resName, tmpDistantFilePath, true, ref errorCode);
            MyDbg.WriteLine($"Resource upload success: {success}");
            if (!success) return false;
            success = SetExecutionAttribute(tmpDistantFilePath, ref errorCode);
            if (!success) return false;
            DeleteDistantFile(distantFilePath);
            success = RenameDistantFile(tmpDistantFilePath, distantFilePath, ref errorCode);
            if (!success) return false;
            MyDbg.WriteLine($"Skript-Update fertig");
            return true;
        }
    }
}
