/*
 * Decides whether the current machine is licensed for a program and describes the result as a
 * LicenseInfo. A license comes from an .stw file, given directly or found by scanning a folder;
 * the file is AES-decrypted, parsed either as keyword-headed lines or as XML, and filtered by
 * program identifier. IntCheck matches local network interface addresses against an internal list
 * built from an XOR-masked byte table and against the license's list, then tries extra hardware
 * ids registered by the caller. GetLicenseInfo combines that match with the revision and dates to
 * pick status, warn level and localized text. Each decryption attempt resets the access-denied
 * flag, and each load replaces the license field.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Collections.Generic;
using System.Net.NetworkInformation;
using System.Globalization;
using System.Xml.Serialization;

using AlredorBasics;

namespace HardwareValidation
{
    public class Validation
    {
        /// <summary>
        /// Filled only by AddLocalMacs with uppercase hex strings, compared exactly against the
        /// local interface addresses.
        /// </summary>
        private List<string> validList;                 // current product lists stored inside Validation.dll
        /// <summary>
        /// Entries are normalized by AddHardwareId and are only consulted while a license is
        /// loaded.
        /// </summary>
        private List<string> hardwareIdList;		    // hardware ids of mobile devices like tablets

        private const string licenseSuffix = "stw";     // STW license files have this Suffix
        /// <summary>
        /// The old line-based format is recognized by this text at the start of the decrypted file.
        /// </summary>
        private const string licenseKeyword = "STW-LICENSE-MAC";

        enum LicensePlace {
            Unknown,
            Internal,       // internal license inside Validation.dll
            License,        // license found inside license manager file (*.stw)
        }

        private string programName;
        private string programPart;

        private License license;            // set either from validation file or from file dir search

        /// <summary>
        /// Reset at the start of each DecryptStw call, so in a folder scan it reflects the last
        /// file tried.
        /// </summary>
        private bool unauthorizedAccess;    // flag used to know if the last try to access a license failed due to missing rights

        // create a Validation instance from a program name
        public Validation(string programName)
        {
            // Only the first two dot-separated parts are kept. For example, 'Prog.Part.X' gives
            // programName 'Prog' and programPart 'Part'; without a dot, programPart stays null.
            string[] ss = programName.Split('.');
            this.programName = ss[0];
            if (ss.Length > 1)
                programPart = ss[1];
            validList = new List<string>();
            hardwareIdList = new List<string>();
        }

        // create a Validation instance with both a file name and a program name
        public Validation(string fileName, string licenseIdentifier) : this(licenseIdentifier)
        {
            // The full identifier filters the file's program list here, whereas SetLicenseFromFile
            // later filters by programName alone.
            license = GetLicenseFromFile(fileName, licenseIdentifier);
        }

        // create a Validation instance with a valid array and a path and a program name
        public Validation(byte[,] validArray, byte validKey, string path, string licenseIdentifier) : this(licenseIdentifier)
        {
            // The internal address list and the folder search are independent; IntCheck consults
            // both later.
            AddLocalMacs(validArray, validKey);
            license = GetLicenseFromDir(path, licenseIdentifier);
        }

        public bool SetLicenseFromFile(string fileName)
        {
            // Overwrites the current license even with null, so a failed load discards any license
            // loaded earlier.
            license = GetLicenseFromFile(fileName, programName);
            return license != null;
        }

        public bool SetLicenseFromFolder(string path)
        {
            // Works like SetLicenseFromFile but takes the first matching .stw file in the folder.
            license = GetLicenseFromDir(path, programName);
            return license != null;
        }

        /// <summary>
        /// check license and return true if license is valid
        /// </summary>
        /// <returns>license is valid</returns>
        public bool Check()
        {
            // Evaluates with the current culture and without handleAll; Expired, AccessDenied and
            // NotAvailable all give false.
            return GetLicenseInfo()._isValid;
        }

        /// <summary>
        /// Add a hardwareId to validate against, skip if already there
        /// </summary>
        /// <param name="s">the Id of the hardware, e.g. the ethernet address</param>
		/// <returns>true if ok, false if invalid argument</returns>
        public bool AddHardwareId(string s)
        {
            MyDebug.MyDbg.WriteLine("Validation AddHardwareId(" + s + ")");

            if (String.IsNullOrEmpty(s)) {
                return false;
            }

            // Example: 'aa:bb-cc dd' becomes 'AABBCCDD'. RemHardwareId uses the same
            // normalization, so removal matches what was added.
            s = s.Replace(" ", "").Replace(":", "").Replace("-", "").ToUpper();
            // A repeated id is reported as success but stored only once.
            if (!hardwareIdList.Exists(x => x == s))
                hardwareIdList.Add(s);
            return true;
        }

        /// <summary>
        /// Remove a hardwareId to validate against, return false if id not found
        /// </summary>
        /// <param name="s">the Id of the hardware, e.g. the ethernet address</param>
		/// <returns>true if ok, false if invalid argument</returns>
        public bool RemHardwareId(string s)
        {
            MyDebug.MyDbg.WriteLine("Validation RemHardwareId(" + s + ")");

            if (String.IsNullOrEmpty(s)) {
                return false;
            }

            s = s.Replace(" ", "").Replace(":", "").Replace("-", "").ToUpper();
            // Returns false when the normalized id was not in the list.
            return hardwareIdList.Remove(s);
        }

        public LicenseInfo GetLicenseInfo(string language)
        {
            return GetLicenseInfo(language, false);
        }

        public LicenseInfo GetLicenseInfo()
        {
            return GetLicenseInfo(null, false);
        }

        public LicenseInfo GetLicenseInfoAll(string language)
        {
            return GetLicenseInfo(language, true);
        }

        /// <summary>
        /// Checks cases in a fixed order, and the first match wins: internal address match, access
        /// denied on the last read, no usable license, no hardware match, permanent, then
        /// date-based. Only Internal, Permanent, ExpiresSoon and ValidUntil set _isValid; the other
        /// outcomes leave it false. handleAll skips the hardware-match requirement, so licenses not
        /// bound to this machine still get date-based states.
        /// </summary>
        private LicenseInfo GetLicenseInfo(string language, bool handleAll)
        {
            LicenseInfo info = new LicenseInfo(this);
            info._license = license;

            // Runs before the license checks because an internal address match counts as valid
            // even when no license file was loaded.
            bool hardwareFound = IntCheck(out LicensePlace licensePlace);
            if (hardwareFound && licensePlace == LicensePlace.Internal) {
                info._validity = GetLoc("License_Internal", language) ?? "";
                info._status = LicenseInfo.LicenseInfoStatus.Internal;
                info._warnLevel = LicenseInfo.LicenseWarnLevel.Okay;
                info._isValid = true;
                info._hardwareFound = hardwareFound;
                info._holdsMac = true;
                return info;
            }
            else if (unauthorizedAccess) {
                info._validity = GetLoc("License_AccessDenied", language);
                info._status = LicenseInfo.LicenseInfoStatus.AccessDenied;
                info._warnLevel = LicenseInfo.LicenseWarnLevel.Error;
                return info;
            }
            else if (license == null || license.Revision == License.RevisionType.Unknown) {
                info._validity = GetLoc("License_NotAvailable", language);
                info._status = LicenseInfo.LicenseInfoStatus.NotAvailable;
                info._warnLevel = LicenseInfo.LicenseWarnLevel.Warn;
                return info;
            }

            // Entries of exactly 12 characters, the hex form of a 6-byte physical address, count
            // as network addresses; entries of any other length count as device ids. A license may
            // hold both kinds.
            info._holdsMac = license.MacAddresses.Exists(s => s.Length == 12);
            info._holdsDevice = license.MacAddresses.Exists(s => s.Length != 12);

            // Licenses holding a device id pass this step without a local match; the later
            // branches then judge them by date and leave _hardwareFound false.
            if (!handleAll && !info._holdsDevice && !hardwareFound) {
                info._validity = GetLoc("License_NotAvailable", language);
                info._status = LicenseInfo.LicenseInfoStatus.NotAvailable;
                info._warnLevel = LicenseInfo.LicenseWarnLevel.Warn;
                return info;
            }

            // Simple licenses come from the old format, which carries no dates.
            if (license.Revision == License.RevisionType.Simple || license.ExpireDate == null) {
                info._validity = GetLoc("License_Permanent", language);
                info._status = LicenseInfo.LicenseInfoStatus.Permanent;
                info._warnLevel = LicenseInfo.LicenseWarnLevel.Okay;
                info._isValid = true;
                info._hardwareFound = hardwareFound;
                return info;
            }

            DateTime now = DateTime.Now;
            // If set, FinalEndDate replaces ExpireDate as the hard limit and WarnDate replaces it
            // as the warning threshold. Example: with WarnDate 14 days before and FinalEndDate 14
            // days after ExpireDate, a check 7 days after ExpireDate gives ExpiresSoon (still
            // valid), while 15 days after gives Expired. The text always shows ExpireDate.
            if (now > (license.FinalEndDate ?? license.ExpireDate)) {
                info._validity = GetLoc("License_Expired", language) + " " + license.ExpireDate.Value.ToShortDateString();
                info._status = LicenseInfo.LicenseInfoStatus.Expired;
                info._warnLevel = LicenseInfo.LicenseWarnLevel.Error;
            }
            else if (now > (license.WarnDate ?? license.ExpireDate)) {
                info._validity = GetLoc("License_ExpiresSoon", language) + " " + license.ExpireDate.Value.ToShortDateString();
                info._status = LicenseInfo.LicenseInfoStatus.ExpiresSoon;
                info._warnLevel = LicenseInfo.LicenseWarnLevel.Warn;
                info._isValid = true;
                info._hardwareFound = hardwareFound;
            }
            else {
                info._validity = GetLoc("License_ValidUntil", language) + " " + license.ExpireDate.Value.ToShortDateString();
                info._status = LicenseInfo.LicenseInfoStatus.ValidUntil;
                info._warnLevel = LicenseInfo.LicenseWarnLevel.Okay;
                info._isValid = true;
                info._hardwareFound = hardwareFound;
            }

            return info;
        }

        /// <summary>
        /// Get the status text for status and language (or the current language if language is empty)
        /// </summary>
        /// <param name="status">license status</param>
        /// <param name="date">end date for multi use licenses</param>
        /// <param name="language">language two-letter code; use current language if empty</param>
        /// <returns>localized text</returns>
        public static string GetLicenseStatusText(LicenseInfo.LicenseInfoStatus status, DateTime date, string language = null)
        {
            // Builds the same texts as GetLicenseInfo from a given status and date, but appends
            // the date in long form instead of the short form GetLicenseInfo uses.
            string locale;
            bool isDate = false;

            if (String.IsNullOrEmpty(language)) {
                language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            }

            switch (status) {
                case LicenseInfo.LicenseInfoStatus.Internal:
                    locale = "License_Internal";
                    break;
                case LicenseInfo.LicenseInfoStatus.NotAvailable:
                    locale = "License_NotAvailable";
                    break;
                case LicenseInfo.LicenseInfoStatus.Permanent:
                    locale = "License_Permanent";
                    break;
                case LicenseInfo.LicenseInfoStatus.Expired:
                    locale = "License_Expired";
                    isDate = true;
                    break;
                case LicenseInfo.LicenseInfoStatus.ExpiresSoon:
                    locale = "License_ExpiresSoon";
                    isDate = true;
                    break;
                case LicenseInfo.LicenseInfoStatus.ValidUntil:
                    locale = "License_ValidUntil";
                    isDate = true;
                    break;
                case LicenseInfo.LicenseInfoStatus.AccessDenied:
                    locale = "License_AccessDenied";
                    break;
                default:
                    // A value outside the listed cases yields '?' without any resource lookup.
                    return "?";
            }

            string text = GetLoc(locale, language);

            if (isDate) {
                // Only Expired, ExpiresSoon and ValidUntil append the date; for other statuses the
                // date argument is ignored.
                text += " " + date.ToLongDateString(language);
            }

            return text;
        }

        /// <summary>
        /// Public wrapper that discards where the match was found; LicenseInfo.UpdateHardwareFound
        /// calls it.
        /// </summary>
        public bool IntCheck()
        {
            LicensePlace licensePlace;
            return IntCheck(out licensePlace);
        }

        /// <summary>
        /// Returns at the first match. Within each interface the internal list is checked before
        /// the license list, so an address in both reports Internal. PhysicalAddress.ToString
        /// yields uppercase hex without separators, the form in which both lists are compared.
        /// </summary>
        private bool IntCheck(out LicensePlace licensePlace)
        {
            // go through the network interfaces
            foreach (NetworkInterface netInterface in NetworkInterface.GetAllNetworkInterfaces()) {
                PhysicalAddress address = netInterface.GetPhysicalAddress();
                string add = address.ToString();
                // Interfaces without a physical address give an empty string and are skipped.
                if (!String.IsNullOrEmpty(add)) {
                    if (validList.Contains(add)) {
                        licensePlace = LicensePlace.Internal;
                        return true;
                    }
                    if (license != null && license.MacAddresses.Contains(add)) {
                        licensePlace = LicensePlace.License;
                        return true;
                    }
                }
            }

            if (license != null) {
                // sometimes another device is used, a tablet for example. Use the additionally set hardware ids
                foreach (string p in hardwareIdList) {
                    // Hardware ids are matched only against the license list, never against the
                    // internal list, and always report License.
                    if (license.MacAddresses.Contains(p)) {
                        licensePlace = LicensePlace.License;
                        return true;
                    }
                }
            }

            // Reached when nothing matched, including when there is no license and no internal
            // match.
            licensePlace = LicensePlace.Unknown;
            return false;
        }

        public static string GetLoc(string name, string language, params object[] args)
        {
            if (String.IsNullOrEmpty(language)) {
                language = CultureInfo.CurrentCulture.TwoLetterISOLanguageName;
            }
            // An unknown language code makes the CultureInfo constructor throw
            // CultureNotFoundException, which is not caught here.
            CultureInfo cultureInfo = new CultureInfo(language, true);
            return Basics.GetLoc(Properties.Resource.ResourceManager, cultureInfo, name, args);
        }

        // add local macs from 2-dim array to internal list
        public void AddLocalMacs(byte[,] validArray, byte validKey)
        {
            // A null table leaves the internal list unchanged.
            if (validArray == null)
                return;

            // Each row becomes one address string: every byte is XORed with validKey and written
            // as two uppercase hex digits, so a 6-byte row gives 12 characters. Example: byte 0x5A
            // with key 0x0F gives 0x55, written '55'.
            for (int i = 0; i < validArray.GetLength(0); i++) {
                string macString = "";
                for (int j = 0; j < validArray.GetLength(1); j++) {
                    macString += String.Format("{0:X2}", validArray[i, j] ^ validKey);
                }
                // Rows are appended without a duplicate check, and repeated calls keep adding to
                // the list.
                validList.Add(macString);
            }
        }

        // load license from folder containing *.stw license files
        private License GetLicenseFromDir(string path, string licenseIdentifier)
        {
            // A missing path or identifier yields null without touching the file system.
            if (String.IsNullOrEmpty(path)) {
                return null;
            }
            if (String.IsNullOrEmpty(licenseIdentifier)) {
                return null;
            }
            try {
                // Only the top folder is scanned, and the first file that decrypts and matches the
                // identifier wins; files that fail are skipped. Directory.GetFiles does not
                // guarantee an order, so with several matching files the choice is not fixed.
                foreach (string fn in Directory.GetFiles(path, "*." + licenseSuffix, SearchOption.TopDirectoryOnly)) {
                    License license = GetLicenseFromFile(fn, licenseIdentifier);
                    if (license != null) {
                        return license;
                    }
                }
            }
            catch (Exception) {
                // file not found
            }
            // Reached when no file matched or the folder could not be listed.
            return null;
        }

        // load license from file, either decrypt it the old way, or read xml
        private License GetLicenseFromFile(string fileName, string licenseIdentifier)
        {
            bool dataBeyondEnd = false;
            License license;

            // The identifier is checked before any file is read.
            if (String.IsNullOrEmpty(licenseIdentifier))
                return null;

            string decrypted = ReadAndDecryptFile(fileName);
            if (String.IsNullOrEmpty(decrypted))
                return null;

            // Text starting with the keyword takes the old line format; everything else is treated
            // as XML.
            if (decrypted.Left(licenseKeyword.Length) == licenseKeyword) {
                license = GetLicenseFromOld(decrypted, licenseIdentifier);
            }
            else {
                // acutal xml content may not be read as complete file, so check the end
                const string checkString = "</License>\n";
                // This search depends on carriage returns having been removed earlier. A closing
                // tag not followed by a newline yields null.
                int xmlEnd = decrypted.IndexOf(checkString);
                if (xmlEnd == -1)
                    return null;
                int currentLength = decrypted.Length;
                // Example: 500 characters with the tag at index 480 give 480 + 11 = 491, so the
                // last 9 characters are cut and DataBeyondEnd is set.
                int calculatedLength = xmlEnd + checkString.Length;
				MyDebug.MyDbg.WriteLine(String.Format("currentLength: {0}   calculatedLength: {1}", currentLength, calculatedLength));
                if (currentLength > calculatedLength) {
                    decrypted = decrypted.Left(calculatedLength);
                    dataBeyondEnd = true;
                }
                license = GetLicenseFromXml(decrypted, licenseIdentifier);
            }

            if (license == null)
                return null;

            // The path is recorded only after a successful parse, so License.FileName names the
            // file that produced the license.
            license.FilePathName = fileName;
            license.DataBeyondEnd = dataBeyondEnd;

            return license;
        }

        // read license from xml string
        private License GetLicenseFromXml(string xmlString, string licenseIdentifier)
        {
            License license = License.DecodeXml(xmlString);
            if (license == null) {
                return null;
            }

            // '*' accepts a license for any program; otherwise the identifier must appear exactly
            // in Programs.
            if (licenseIdentifier != "*" && !license.Programs.Contains(licenseIdentifier)) {
                return null;
            }
            return license;
        }

        // read license from old format (decrypted string)
        private License GetLicenseFromOld(string decrypted, string licenseIdentifier)
        {
            License license = new License();

            // Expected layout: the keyword on the first line, then lines holding an address
            // followed by comma-separated program names.
            string[] values = decrypted.Split('\n');
            if (values.Length < 2)
                return null;
            // The whole first line, trimmed and uppercased, must equal the keyword, so extra text
            // after it rejects the file.
            if (values[0].Trim().ToUpper() != licenseKeyword)
                return null;

            for (int i = 1; i < values.Length; i++) {
                // All spaces are removed before splitting, and lines with fewer than two fields,
                // such as blank lines, are skipped. The first field is the address; the rest are
                // program names.
                string[] strings = values[i].Trim().Replace(" ", "").Split(',');
                if (strings.Length >= 2) {
                    string progName = licenseIdentifier;
                    var programs = new List<string>(strings);
                    programs.RemoveAt(0);
                    if (progName == "*" || programs.Contains(progName)) {
                        string exMac = strings[0].Replace("-", "").ToUpper();
                        // Dashes are removed and the address is uppercased. An address is added
                        // for each matching line, so a repeated address appears more than once in
                        // MacAddresses.
                        license.MacAddresses.Add(exMac);
                        // if the same mac address appears multiple times, the contained programs of the valid entry sum up
                        foreach (string p in programs) {
                            if (!license.Programs.Contains(p)) {
                                license.Programs.Add(p);
                            }
                        }
                    }
                }
            }

            // A file with no line for the requested program yields null, so a folder scan moves on
            // to the next file.
            if (license.MacAddresses.Count == 0)
                return null;

            // Simple makes GetLicenseInfo report the license as permanent. The creator and
            // customer fields get '?' and DateTime.MinValue because this format carries no such
            // data.
            license.Revision = License.RevisionType.Simple;
            license.CreationDate = DateTime.MinValue;
            license.CreatorMac = "?";
            license.CreatorName = "?";
            license.CreatorProgram = "?";
            license.Customer = new Customer();
            license.Customer.CreationDate = DateTime.MinValue;

            return license;
        }

        // read and decrypt complete file, substitute CR on the fly
        private string ReadAndDecryptFile(string fileName)
        {
            // An empty name returns null before DecryptStw runs, so the access flag keeps its
            // previous value.
            if (String.IsNullOrEmpty(fileName))
                return null;

            string decrypted = null;
            try {
                decrypted = DecryptStw(fileName);
                if (String.IsNullOrEmpty(decrypted))
                    return null;
                // Carriage returns are stripped so the line split in GetLicenseFromOld and the
                // newline-terminated tag search in GetLicenseFromFile work for CRLF files.
                decrypted = decrypted.Replace("\r", "");
            }
            catch (Exception) {
                // no valid license file
            }
            // Any exception during decryption leaves the result null.
            return decrypted;
        }

        // try to read license file, decrypt it and return string
        private string DecryptStw(string sourceFileName)
        {
            string result = null;
            // Reset on every attempt so the flag describes only this file.
            unauthorizedAccess = false;

            byte[] valid = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
            byte[] INITk = new byte[16];
            // The 16-byte AES key is derived by XORing each byte of the table with 0x7d.
            for (int i = 0; i < valid.Length; i++)
                INITk[i] = (byte)(valid[i] ^ 0x7d);
            try {
                using (FileStream fs = new FileStream(sourceFileName, FileMode.Open, FileAccess.Read)) {
                    using (Aes aesAlgorithm = Aes.Create()) {
                        // The first IV-length bytes of the file (16 for AES) are the IV. The rest
                        // is ciphertext, decrypted with the Aes defaults: CBC mode with PKCS7
                        // padding.
                        var IV = new byte[aesAlgorithm.IV.Length];
                        fs.Read(IV, 0, IV.Length);
                        using (CryptoStream stream = new CryptoStream(fs, aesAlgorithm.CreateDecryptor(INITk, IV), CryptoStreamMode.Read)) {
                            using (StreamReader streamReader = new StreamReader(stream)) {
                                // StreamReader decodes the plaintext as UTF-8 unless a byte order
                                // mark indicates otherwise.
                                result = streamReader.ReadToEnd();
                            }
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Only a missing access right sets the flag; other failures, such as a missing
                // file or bad padding, just return null.
                if (ex.GetType() == typeof(UnauthorizedAccessException)) {
                    unauthorizedAccess = true;
                }
            }
            return result;
        }
    }
}
