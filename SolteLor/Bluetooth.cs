/*
 * Lists serial ports through WMI Win32_PnPEntity queries and marks the port whose caption matches
 * the identifiers of the module type given to the constructor. GetComPortList starts from
 * SerialPort.GetPortNames, adds the caption, description and manufacturer of the matching PnP
 * entry, flags the preferred port and sorts by number. GetBluetoothPort searches all working
 * devices for the same identifiers and returns only the port name. GetCom0ComList and GetComList
 * turn PnP entries into ComPortInfo items and filter them by Com0ComFlags. WMI query failures are
 * logged and treated as if no entries were found.
 */
using MyDebug;
using AlredorBasics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.IO.Ports;

namespace SolteLor
{
    public class Bluetooth
    {
        public const int ComboBoxWidth = 108;
        /// <summary>
        /// Bit flags combined with OR; All sets every bit, so with the list filters any entry
        /// passes, because each entry is either public or not.
        /// </summary>
        [Flags]
        public enum Com0ComFlags { IsPublic = 1, IsPrivate = 2, IsBus = 4, All = 255, }
        public enum ModuleType { Unknown, Wrench766, Wrench714, SmartCheck, HM_10 }
        /// <summary>
        /// Selects which identifier list the port searches use; it is set only in the constructor.
        /// </summary>
        private ModuleType PreferredModuleType { get; set; }

        public Bluetooth(ModuleType preferredType)
        {
            this.PreferredModuleType = preferredType;
        }

        private static string[] preferredIdentifiersUnknown = new string[] { "xxxxxxx" };
        private static string[] preferredIdentifiers766 = new string[] { "CNCB100766 (", "(COM_ALREDOR766 <-> " };
        private static string[] preferredIdentifiers714 = new string[] { "CNCB100714 (", "(COM_ALREDOR714 <-> " };
        private static string[] preferredIdentifiersSmartCheck = new string[] { "CNCB100564 (", "(COM_STWxxx <-> " };
        /// <summary>
        /// Each list is tried in order, and the first identifier found in a caption decides the
        /// port, whose name is the text after the identifier up to the next closing bracket. For
        /// example, with "CNCB100766 (" a caption ending in "CNCB100766 (COM9)" gives "COM9".
        /// </summary>
        private static Dictionary<ModuleType, string[]> preferredIdentifiers = new Dictionary<ModuleType, string[]>
        {
            { ModuleType.Unknown, preferredIdentifiersUnknown },
            { ModuleType.Wrench766, preferredIdentifiers766 },
            { ModuleType.Wrench714, preferredIdentifiers714 },
            { ModuleType.SmartCheck, preferredIdentifiersSmartCheck},
            // no caption of its own is known, so like Unknown it gives no preferred port
            { ModuleType.HM_10, preferredIdentifiersUnknown }
        };

        /// <summary>
        /// Normalizes a port name: null or empty falls back to GetBluetoothPort, then whitespace is
        /// trimmed, letters are uppercased and a bare number gets the prefix. For example, " 5 "
        /// becomes "COM5" and "com3" becomes "COM3"; a name already containing COM anywhere is not
        /// prefixed.
        /// </summary>
        public string FixComPortName(string port)
        {
            if (string.IsNullOrEmpty(port))
            {
                port = GetBluetoothPort();
            }
            port = port.Trim().ToUpper();
            if (!port.Contains("COM")) port = "COM" + port;
            return port;
        }

        public class ComPortInfo
        {
            public int Number { get; set; }
            public string Name { get; set; }
            public string Description { get; set; }
            public string Manufacturer { get; set; }
            /// <summary>
            /// Display line for a list: the name is padded with figure spaces to six characters so
            /// the text after it lines up, e.g. "COM3" gets two. Preferred ports show a diamond and
            /// others a run of narrow spaces in its place. TargetDevice, when AddInfos has set it,
            /// replaces the description and manufacturer.
            /// </summary>
            public string Text
            {
                get
                {
                    if (string.IsNullOrEmpty(TargetDevice))
                    {
                        return Name.PadRight(6, '\u2007') + " " + (Preferred ? "♦" : "\u2004\u2005\u200A") + " " + Description + " (" + Manufacturer + ")";
                    }
                    return Name.PadRight(6, '\u2007') + " " + (Preferred ? "♦" : "\u2004\u2005\u200A") + " " + TargetDevice;
                }
            }
            public string Caption { get; set; }
            public bool Preferred { get; set; }
            public bool IsCom0ComBus { get; set; }
            /// <summary>
            /// Last segment of DeviceID; the list methods derive IsPublic and Com0ComId from it.
            /// </summary>
            public string Com0ComName { get; set; }
            public bool IsPublic { get; set; }
            public int Com0ComId { get; set; }
            public string DeviceID { get; set; }
            public string TargetDevice { get; set; }
            public bool IsBluetoothMaster { get; set; }
        }

        /// <summary>
        /// Queries PnP entries whose caption contains COM0COM and keeps those matching at least one
        /// requested flag. The three flag tests are joined by OR, so an entry matching several
        /// flags is still added once.
        /// </summary>
        public List<ComPortInfo> GetCom0ComList(Com0ComFlags flags)
        {
            var mos = new List<ManagementObject>();
            var com0comList = new List<ComPortInfo>();
            try
            {
                var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%COM0COM%'");
                if (searcher != null)
                {
                    var queryCollection = searcher.Get();
                    if (queryCollection != null) mos = queryCollection.Cast<ManagementObject>().ToList();
                    searcher.Dispose();
                }
            }
            catch (Exception ex)
            {
                // On a failed query mos stays empty, so an empty list is returned.
                MyDebug.MyDbg.WriteLine($"GetComPortList Exception: {ex}");
            }

            foreach (var mo in mos)
            {
                var item = new ComPortInfo();

                PropertyData[] a = new PropertyData[50];
                mo.Properties.CopyTo(a, 0);
                var pdc = mo.Properties;
                var psc = mo.SystemProperties;

                item.Description = mo.GetPropertyValue("Description").ToString();
                item.Manufacturer = mo.GetPropertyValue("Manufacturer").ToString();
                item.Caption = mo.GetPropertyValue("Caption").ToString();
                item.DeviceID = mo.GetPropertyValue("DeviceID").ToString();
                item.Name = GetNameFromBrackets(item.Caption);

                // Bus entries are recognised by a DeviceID starting with ROOT, public ones by a
                // last DeviceID segment starting with CNCB; every other entry counts as private.
                item.IsCom0ComBus = item.DeviceID.StartsWith("ROOT");
                item.Com0ComName = GetCom0ComName(item.DeviceID);
                item.Com0ComId = AlredorBasics.Parser.ParseInt(item.Com0ComName.Right(6));
                item.IsPublic = item.Com0ComName.StartsWith("CNCB");
                // Flags with value 0 select nothing.
                if ((flags.HasFlag(Com0ComFlags.IsPublic) && item.IsPublic) ||
                    (flags.HasFlag(Com0ComFlags.IsPrivate) && !item.IsPublic) ||
                    (flags.HasFlag(Com0ComFlags.IsBus) && item.IsCom0ComBus))
                {
                    com0comList.Add(item);
                }
            }
            return com0comList;
        }

        /// <summary>
        /// Same filtering as GetCom0ComList, but read from the Win32_PnPEntity entries whose
        /// caption names a COM port.
        /// </summary>
        public List<ComPortInfo> GetComList(Com0ComFlags flags)
        {
            var mos = new List<ManagementObject>();
            var comList = new List<ComPortInfo>();
            try
            {
                string classname = "Win32_PnPEntity";
                // Matches any caption containing "(COM", the form in which a port name appears in
                // brackets.
                string query = @"SELECT * FROM " + classname + @" WHERE Caption like '%(COM%'";
                var scope = "root\\CIMV2";
                var searcher = new ManagementObjectSearcher(scope, query);
                if (searcher != null)
                {
                    var queryCollection = searcher.Get();
                    if (queryCollection != null) mos = queryCollection.Cast<ManagementObject>().ToList();
                    searcher.Dispose();
                }
            }
            catch (Exception ex)
            {
                MyDebug.MyDbg.WriteLine($"GetComPortList Exception: {ex}");
            }

            foreach (var mo in mos)
            {
                var item = new ComPortInfo();

                PropertyData[] a = new PropertyData[50];
                mo.Properties.CopyTo(a, 0);
                var pdc = mo.Properties;
                var psc = mo.SystemProperties;

                item.Name = mo.GetPropertyValue("Name").ToString();
                item.Description = mo.GetPropertyValue("Description").ToString();
                item.Manufacturer = mo.GetPropertyValue("Manufacturer").ToString();
                item.Caption = mo.GetPropertyValue("Caption").ToString();
                item.DeviceID = mo.GetPropertyValue("DeviceID").ToString();
                // The bracketed part of the caption replaces the WMI Name, e.g. "Serial (COM4)"
                // gives "COM4"; it is "" if the caption has no brackets.
                item.Name = GetNameFromBrackets(item.Caption);

                item.IsCom0ComBus = item.DeviceID.StartsWith("ROOT");
                item.Com0ComName = GetCom0ComName(item.DeviceID);
                item.Com0ComId = AlredorBasics.Parser.ParseInt(item.Com0ComName.Right(6));
                item.IsPublic = item.Com0ComName.StartsWith("CNCB");
                if ((flags.HasFlag(Com0ComFlags.IsPublic) && item.IsPublic) ||
                    (flags.HasFlag(Com0ComFlags.IsPrivate) && !item.IsPublic) ||
                    (flags.HasFlag(Com0ComFlags.IsBus) && item.IsCom0ComBus))
                {
                    comList.Add(item);
                }
            }
            return comList;
        }

        /// <summary>
        /// Returns the text after the last backslash, e.g. "A\B\C1" gives "C1", or "" when there is
        /// no backslash.
        /// </summary>
        private string GetCom0ComName(string s)
        {
            var p = s.LastIndexOf('\\');
            if (p == -1) return "";
            return s.Substring(p + 1);
        }
        /// <summary>
        /// Returns the text between the first '(' and the first ')', or "" if either bracket is
        /// missing.
        /// </summary>
        private string GetNameFromBrackets(string s)
        {
            var p1 = s.IndexOf('(');
            var p2 = s.IndexOf(')');
            if (p1 == -1 || p2 == -1) return "";
            return s.Substring(p1 + 1, p2 - p1 - 1);
        }

        /// <summary>
        /// Builds the list from the names the system reports, so only existing ports get entries.
        /// WMI data, limited to devices without configuration errors, only adds details and the
        /// preferred mark.
        /// </summary>
        public List<ComPortInfo> GetComPortList()
        {
            var mos = new List<ManagementObject>();
            var comPortNames = SerialPort.GetPortNames();
            var comportList = new List<ComPortInfo>();
            try
            {
                var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE Caption like '%(COM%' AND ConfigManagerErrorCode = 0");
                if (searcher != null)
                {
                    var queryCollection = searcher.Get();
                    if (queryCollection != null) mos = queryCollection.Cast<ManagementObject>().ToList();
                    searcher.Dispose();
                }
            }
            catch (Exception ex)
            {
                MyDebug.MyDbg.WriteLine($"GetComPortList Exception: {ex}");
            }

            foreach (string name in comPortNames)
            {
                var item = new ComPortInfo();
                item.Name = name.ToUpper();
                // Number drives the final sort: "COM12" gives 12, so it sorts after COM2, unlike a
                // text sort.
                item.Number = Parser.ParseInt(item.Name.Replace("COM", ""));
                item.Description = "";
                item.Manufacturer = "";
                item.Caption = "";
                comportList.Add(item);
            }
            string preferredPort = null;
            ManagementObject preferredMo = null;
            string identifier = null;
            // Identifiers are tried in list order, and the first one found in any entry wins.
            // identifier is kept because the port name is cut out right after it.
            foreach (var id in preferredIdentifiers[PreferredModuleType])
            {
                preferredMo = mos.Find(m => m.GetPropertyValue("Caption").ToString().Contains(id));  // hier kann Absturz sein, während des Bluetooth einschaltvorgangs!!!!
                if (preferredMo != null) { identifier = id; break; }
            }
            if (preferredMo != null)
            {
                preferredPort = GetPortNameFromPreferredCaption(preferredMo.GetPropertyValue("Caption").ToString(), identifier);
            }
            foreach (var ci in comportList)
            {
                // The brackets around the name keep COM1 from matching a caption for COM10.
                var mo = mos.Find(m => m.GetPropertyValue("Caption").ToString().Contains("(" + ci.Name + ")"));
                if (mo != null)
                {
                    ci.Description = mo.GetPropertyValue("Description").ToString();
                    ci.Manufacturer = mo.GetPropertyValue("Manufacturer").ToString();
                    ci.Caption = mo.GetPropertyValue("Caption").ToString();
                    AddInfos(ci);
                }
                // Set for every port, so only the port named exactly preferredPort is marked, and
                // none is marked when no identifier matched.
                ci.Preferred = !string.IsNullOrEmpty(preferredPort) && ci.Name == preferredPort;
            }
            comportList.Sort((a, b) => a.Number.CompareTo(b.Number));
            return comportList;
        }

        /// <summary>
        /// Sets TargetDevice from a known identifier in the caption. The checks run in order, so a
        /// later match overrides an earlier one, and ports with no match keep TargetDevice null.
        /// </summary>
        private void AddInfos(ComPortInfo ci)
        {
            if (ci.Caption == null) return;
            if (ci.Caption.Contains("CNCB100766")) ci.TargetDevice = "Manoskop 766 (Bluetooth)";
            if (ci.Caption.Contains("CNCB100714")) ci.TargetDevice = "Manoskop 714 (Bluetooth)";
            if (ci.Caption.Contains("CNCB100564")) ci.TargetDevice = "SmartCheck (Bluetooth)";
        }

        /// <summary>
        /// Searches every PnP device without configuration errors, not only ports. It returns the
        /// port from the first caption containing the earliest identifier in the list, or "" on a
        /// query failure or when nothing matches.
        /// </summary>
        public string GetBluetoothPort()
        {
            var mos = new List<ManagementObject>();
            try
            {
                var searcher = new ManagementObjectSearcher("SELECT * FROM Win32_PnPEntity WHERE ConfigManagerErrorCode = 0");
                mos = searcher.Get().Cast<ManagementObject>().ToList();
                searcher.Dispose();
            }
            catch (Exception ex)
            {
                MyDebug.MyDbg.WriteLine($"GetBluetoothPort Exception: {ex}");
                return "";
            }
            foreach (var id in preferredIdentifiers[PreferredModuleType])
            {
                foreach (var mo in mos)
                {
                    // Caption can be absent, so it is read as an object and null-checked before
                    // ToString.
                    var ob = mo["Caption"];
                    if (ob != null)
                    {
                        var caption = ob.ToString();
                        if (caption.Contains(id))
                        {
                            return GetPortNameFromPreferredCaption(caption, id);
                        }
                    }
                }
            }
            return "";
        }

        /// <summary>
        /// Cuts out the text from the end of identifier up to the next ')', e.g. "(COM_ALREDOR766
        /// &lt;-&gt; " in "...(COM_ALREDOR766 &lt;-&gt; COM7)" gives "COM7". Returns "" if the
        /// caption is null or if the identifier or the closing bracket is missing.
        /// </summary>
        private string GetPortNameFromPreferredCaption(string caption, string identifier)
        {
            if (caption == null) return "";
            MyDbg.WriteLine($"caption: '{caption}'");
            var p = caption.IndexOf(identifier);
            if (p < 0) return "";
            p += identifier.Length;
            var p2 = caption.IndexOf(')', p);
            if (p2 < 0) return "";
            string portName = caption.Substring(p, p2 - p);
            MyDbg.WriteLine($"portName: '{portName}'");
            return portName;
        }
    }
}
