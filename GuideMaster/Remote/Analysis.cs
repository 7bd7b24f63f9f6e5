/*
 * Gathers a controller's state over SFTP and SSH into an AnalyseResults object and shows it as a
 * colored name/value listing. Analyse connects, probes marker files, and reads the MAC address,
 * host name, version files and license file names. It then disconnects, queries the auto-reboot
 * setting by address and derives SystemVersion from the probe results. ShowAnalyseResults walks
 * the result's public properties by reflection and uses UseColorAttribute and SystemAttribute to
 * pick each value's color and label suffix. An unreachable target yields a result with connected
 * false, which the display turns into an error message.
 */
using MsgBoxDialog;
using AlredorBasics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Media;

namespace GuideMaster.Remote
{
    public class Analysis : RemoteBasics
    {
        private Analysis(string ipAddress) { }

        /// <summary>
        /// Marks a result property for colored display. A bool value is green when true and red
        /// when false. A string value is green when its length reaches MinLengthForGreen: a
        /// 17-character MacAddress passes the limit 7, an empty one does not. Properties without
        /// this attribute are shown black.
        /// </summary>
        public class UseColorAttribute : Attribute
        {
            public UseColorAttribute(int minLengthForGreen = 0)
            {
                MinLengthForGreen = minLengthForGreen;
            }

            public int MinLengthForGreen { get; }
        }

        /// <summary>
        /// The number is appended in parentheses to the property's label, e.g. "CanSetIp (4)". The
        /// flags tagged 3 and 4 are the pairs Analyse combines to raise SystemVersion to 3 or 4.
        /// </summary>
        public class SystemAttribute : Attribute
        {
            public SystemAttribute(int system)
            {
                System = system;
            }

            public int System { get; }
        }

        public class AnalyseResults
        {
            /// <summary>
            /// A field rather than a property, so the reflection loop in ShowAnalyseResults never
            /// lists it. It stays false when Analyse cannot connect.
            /// </summary>
            public bool connected;

            /// <summary>
            /// Every string property starts non-null, so the listing shows each one even when it
            /// was never read. ProgramVersion "?" and Updated "no" stay visible when their reads
            /// fail.
            /// </summary>
            public AnalyseResults()
            {
                VersionFileContent = "";
                ProgramVersion = "?";
                Updated = "no";
                AutoRebootTime = "";
                DhcpcdConf = "";
                HostName = "";
                IpAddress = "";
                MacAddress = "";
                LicenseFile = "";
            }

            /// <summary>
            /// These minimum lengths feed the generic green/red rule, but HostName and LicenseFile
            /// get their own checks in ShowAnalyseResults, which replace it.
            /// </summary>
            [UseColor(18)]
            public string HostName { get; internal set; }
            [UseColor(7)]
            public string IpAddress { get; internal set; }
            [UseColor(7)]
            public string MacAddress { get; internal set; }

            [System(3)]
            [UseColor(0)]
            public bool CanUseSudo { get; internal set; }
            [System(3)]
            [UseColor(0)]
            public bool HidesIpV6 { get; internal set; }
            [System(4)]
            [UseColor(0)]
            public bool CanSetIp { get; internal set; }
            [System(4)]
            [UseColor(0)]
            public bool CanToggleIp { get; internal set; }
            [System(6)]
            [UseColor(0)]
            public bool CanAutoReboot { get; internal set; }
            [System(6)]
            [UseColor(0)]
            public bool CanBz2Update { get; internal set; }

            public bool VersionFileExists { get; internal set; }
            [UseColor(1)]
            public string VersionFileContent { get; internal set; }
            public int VersionFileNumber { get; internal set; }
            /// <summary>
            /// Derived at the end of Analyse: 2 by default, 3 or 4 from the capability flags, or
            /// the version file's number when that file exists.
            /// </summary>
            public int SystemVersion { get; internal set; }

            // im System /home/stw/controller766/ steht die Version des letzten Programm-Starts

            [UseColor(3)]
            public string ProgramVersion { get; internal set; }

            public bool AutoRebootIsActive { get; internal set; }
            [UseColor(4)]
            public string AutoRebootTime { get; internal set; }

            // /etc/dhcpcd.conf

            public string DhcpcdConf { get; internal set; }

            // vorhandene Lizenzdateien

            [UseColor(0)]
            public string LicenseFile { get; internal set; }

            public string Updated { get; internal set; }
        }

        /// <summary>
        /// On a failed connection it returns the partly filled result instead of throwing, with
        /// connected false and only IpAddress set beyond the defaults.
        /// </summary>
        public static AnalyseResults Analyse(string ipAddress)
        {
            MyDebug.MyDbg.WriteLine("Analyse Target...");
            AnalyseResults analyseResults = new AnalyseResults();
            analyseResults.IpAddress = ipAddress;
            ErrorCode errorCode = ErrorCode.NoError;

            Analysis ser = new Analysis(ipAddress);
            if (!ser.ConnectSftpSsh(ipAddress, ref errorCode))
            {
                MyDebug.MyDbg.WriteLine("Analyse connect failed");
                return analyseResults;
            }
            analyseResults.connected = true;

            // Upper-cased and stripped of line ends so it keeps the 17-character form
            // "AA:BB:CC:DD:EE:FF" that ShowAnalyseResults slices for the MAC suffix.
            analyseResults.MacAddress = ser.ReadDistantTextFile("/sys/class/net/eth0/address").ToUpper().NoCrlf();
            // Baseline value; the derivation after disconnecting may raise it.
            analyseResults.SystemVersion = 2;
            if (ser.RunCommand("echo $HOSTNAME", ref errorCode))
            {
                // The echo output ends with a newline, removed here so the 18-character host-name
                // check in ShowAnalyseResults can match.
                analyseResults.HostName = ser.sshCommand.Result.Replace("\n","");
            }
            analyseResults.CanUseSudo = ser.DistantFileExists("/etc/sudoers.d/010_stw-nopasswd");
            // Needs both the sysctl drop-in file and the noipv6 option in the DHCP config; either
            // one alone gives false.
            analyseResults.HidesIpV6 = ser.DistantFileExists("/etc/sysctl.d/40-ipv6.conf") && ser.DistantFileContains("/etc/dhcpcd_stw_dhcp.conf", "noipv6");
            analyseResults.CanSetIp = ser.DistantFileExists("/etc/dhcpcd_stw_dhcp.conf");
            analyseResults.CanToggleIp = ser.DistantFileExists("/etc/stw-swap-net.sh");
            analyseResults.CanAutoReboot = ser.DistantFileExists("/home/stw/install/autoreboot.sh");
            analyseResults.CanBz2Update = ser.DistantFileExists(v6ScriptPathFile);
            analyseResults.VersionFileExists = ser.DistantFileExists("/home/stw/stw_system_version.txt");

            // die Analysieren des Versions-File wird benötigt, es verwendet werden VersionFileContent und VersionFileNumber

            if (analyseResults.VersionFileExists)
            {
                analyseResults.VersionFileContent = ser.ReadDistantTextFile("/home/stw/stw_system_version.txt");
                analyseResults.VersionFileNumber = Parser.ParseInt(analyseResults.VersionFileContent);
            }

            // Removes the version file of an earlier run, so the file read below can only be one
            // written by this version command.
            ser.DeleteDistantFile("/home/stw/controller766/version.txt");

            if (ser.RunCommand("/home/stw/controller766/Controller766 version", ref errorCode))
            {
                // Padded to nine digits and cut into three groups of three: "1002003" becomes
                // "001002003" and then "1.2.3". A longer text only has its first nine characters
                // used.
                string temp = ser.ReadDistantTextFile("/home/stw/controller766/version.txt").PadLeft(9, '0');
                int v1 = Parser.ParseInt(temp.Substring(0, 3));
                int v2 = Parser.ParseInt(temp.Substring(3, 3));
                int v3 = Parser.ParseInt(temp.Substring(6, 3));
                analyseResults.ProgramVersion = string.Format("{0}.{1}.{2}", v1, v2, v3);
            }

            try
            {
                // A read failure is ignored and leaves the default "no".
                analyseResults.Updated = ser.sftpClient.ReadAllText(updatedPathFile);               
            }
            catch (Exception) { }

            // Stays when the file cannot be opened or is empty. Otherwise only its first line is
            // kept, cut to 20 characters by LeftWithEllipsis.
            analyseResults.DhcpcdConf = "<not found>";
            try
            {
                System.IO.StreamReader sr = ser.sftpClient.OpenText("/etc/dhcpcd.conf");
                if (sr != null)
                {
                    string s = sr.ReadLine();
                    if (s != null)
                    {
                        analyseResults.DhcpcdConf = s.LeftWithEllipsis(20);
                    }
                }
            }
            catch (Exception)
            {
                // nichts tun
            }
            analyseResults.LicenseFile = GetLicenseFileNames(ser);

            // The connection is closed before the auto-reboot query, which takes only the address.
            ser.DisconnectSftpSsh();

            bool isActive;
            string time;
            if (ScriptCommands.GetAutoRebootTime(ipAddress, out isActive, out time))
            {
                analyseResults.AutoRebootIsActive = isActive;
                analyseResults.AutoRebootTime = time;
            }
            // Later checks override earlier ones. With all four flags set and no version file the
            // result is 4, and an existing version file replaces either value.
            if (analyseResults.CanUseSudo && analyseResults.HidesIpV6)
            {
                analyseResults.SystemVersion = 3;
            }
            if (analyseResults.CanSetIp && analyseResults.CanToggleIp)
            {
                analyseResults.SystemVersion = 4;
            }
            if (analyseResults.VersionFileExists)
            {
                analyseResults.SystemVersion = analyseResults.VersionFileNumber;
            }
            MyDebug.MyDbg.WriteLine("Analyse Target done");
            return analyseResults;
        }

        /// <summary>
        /// Returns "not found" when the directory can't be listed or holds no *.alredor file.
        /// Otherwise it returns the file names, CRLF-separated.
        /// </summary>
        private static string GetLicenseFileNames(Analysis analysis)
        {
            string notFound = "not found";
            IEnumerable<Renci.SshNet.Sftp.SftpFile> files;
            try
            {
                // Any listing failure, such as a missing directory or denied access, ends in "not
                // found".
                files = analysis.sftpClient.ListDirectory("/home/stw/controller766");
            }
            catch (Exception)
            {
                return notFound;
            }
            // The suffix match is case-sensitive. The filter runs lazily, when the count and the
            // loop below enumerate it.
            files = files.Where(f => f.Name.EndsWith(".alredor"));
            if (files.Count() == 0)
            {
                return notFound;
            }

            var listing = new TextEnumeration(TextEnumeration.Format.nonEmptyStringsCrLfSep);
            foreach (Renci.SshNet.Sftp.SftpFile file in files)
            {
                listing.Add(file.Name);
            }
            return listing.GetEnumeration();
        }

        /// <summary>
        /// Builds three parallel lists, holding a label, a text and a brush per property, and hands
        /// them to the message box as one listing.
        /// </summary>
        public static void ShowAnalyseResults(AnalyseResults analyseResults)
        {
            var leftNames = new List<string>();
            var rightValues = new List<string>();
            var rightBrushes = new List<SolidColorBrush>();

            var mb = new MsgBox("Controller Analysis", MessageBoxButton.OK, MessageBoxImage.Information);

            // Takes the last four hex digits of the MAC: "AA:BB:CC:DD:EE:FF" gives "EEFF". When
            // the MAC is missing or not 17 characters long, the host name's last four characters
            // are used instead, so the host-name check below compares that name with itself.
            string mac = String.IsNullOrEmpty(analyseResults.MacAddress) || analyseResults.MacAddress.Length != 17 ? analyseResults.HostName.Right(4) : analyseResults.MacAddress.Substring(12, 2) + analyseResults.MacAddress.Substring(15);
            string macSuffix = mac.ToUpper();

            if (analyseResults.connected)
            {
                // GetProperties lists public properties only, so the connected field is skipped;
                // properties whose value is null are left out of the listing.
                foreach (PropertyInfo propertyInfo in analyseResults.GetType().GetProperties())
                {
                    object value = propertyInfo.GetValue(analyseResults);
                    if (value != null)
                    {
                        bool addCrlf = true;
                        var sysAttribute = propertyInfo.GetCustomAttribute<SystemAttribute>();
                        string sysString = sysAttribute != null ? string.Format(" ({0})", sysAttribute.System) : "";
                        SolidColorBrush col = Brushes.Black;
                        var useColAttribute = propertyInfo.GetCustomAttribute<UseColorAttribute>();
                        if (useColAttribute != null)
                        {
                            // Only bool and string values get colored; values of any other type,
                            // such as the int version numbers, keep black.
                            if (value.GetType() == typeof(bool))
                            {
                                col = (bool)value ? Brushes.DarkGreen : Brushes.Red;
                            }
                            if (value.GetType() == typeof(string))
                            {
                                string s = (string)value;
                                col = s.Length >= useColAttribute.MinLengthForGreen ? Brushes.DarkGreen : Brushes.Red;
                                if (propertyInfo.Name == nameof(AnalyseResults.LicenseFile))
                                {
                                    col = Brushes.Red;
                                    // Green only when ".alredor" occurs exactly once and the text
                                    // contains the MAC suffix, ignoring case, e.g. a single file
                                    // whose name contains "abcd".
                                    if ((s.Count(".alredor") == 1) && (s.Contains(macSuffix, StringComparison.InvariantCultureIgnoreCase)))
                                    {
                                        col = Brushes.DarkGreen;
                                    }
                                    // The license text is shown unchanged instead of going through
                                    // Crlf().
                                    addCrlf = false;
                                }
                                if (propertyInfo.Name == nameof(AnalyseResults.ProgramVersion))
                                {
                                    // A version starting with zero, e.g. "0.9.1", is red. The
                                    // default "?" is green because only the first character is
                                    // tested.
                                    col = s.StartsWith('0') ? Brushes.Red : Brushes.DarkGreen;
                                }
                                if (propertyInfo.Name == nameof(AnalyseResults.HostName))
                                {
                                    col = Brushes.Red;
                                    string suffix = analyseResults.HostName.Right(4).ToUpper();
                                    // Green only for an 18-character name: the 14-character prefix
                                    // plus four hex digits equal to the MAC suffix, e.g. the
                                    // prefix plus "EEFF" with a MAC ending in EE:FF.
                                    if (s.Length == 18 && suffix == macSuffix && int.TryParse(suffix, System.Globalization.NumberStyles.HexNumber, null, out _) && s.StartsWith("Controller766-"))
                                    {
                                        col = Brushes.DarkGreen;
                                    }
                                    addCrlf = false;
                                }
                            }
                        }

                        string val = value.ToString();
                        // Every value except LicenseFile and HostName goes through Crlf() before
                        // display.
                        if (addCrlf)
                        {
                            val = val.Crlf();
                        }

                        leftNames.Add(propertyInfo.Name + sysString);
                        rightValues.Add(val);
                        rightBrushes.Add(col);
                    }
                }
                mb.AddListing2(leftNames, rightValues, null, rightBrushes);
            }
            else
            {
                // Without a connection no properties are listed, only a failure line naming the
                // address.
                mb.Icon = MessageBoxImage.Error;
                mb.AddTextBlock("connect to " + analyseResults.IpAddress + " failed");
            }
            mb.Show();
        }
    }
}
