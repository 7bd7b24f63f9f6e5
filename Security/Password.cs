using NullFX.CRC;
using Security.Properties;
using SolteLor;
using System;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace Security
{
    public partial class Password
    {
        private const int defaultMinLength = 8;

        private Microsoft.Win32.RegistryKey rk;

        public event EventHandler<EventArgs> IsUsedChanged;
        public bool IsUsed { get => GetUsed(); set => SetUsed(value); }
        public int MinLength { get; set; }
        public bool ShowRequirements { get; set; }
        public string UsePasswordText { get => GetLoc("Text_Use_Password"); }
        public string UsePasswordToolTip { get => GetLoc("Text_Use_Password_TT"); }
        public string EnterPasswordText { get => GetLoc("Text_Enter_Password"); }
        private bool AlwaysAsk { get => GetAlways(); set => SetAlways(value); }
        private bool AlreadyAsked { get => GetAsked(); set => SetAsked(value); }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appName">Name of the application</param>
        public Password(string appName)
        {
            rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(
                (@"SOFTWARE\Obbetix\") + appName + (@"\ProgramData"));
            MinLength = defaultMinLength;
            AlreadyAsked = false;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="appName">Name of the application</param>
        /// <param name="languageId">Language ID. E.g. "de", "en"</param>
        public Password(string appName, string languageId)
            : this(appName)
        {
            MsgBoxDialog.MsgBox.Language = languageId;
        }

        /// <summary>
        /// Closes the password object
        /// </summary>
        public void Close()
        {
            rk.Close();
        }

        /// <summary>
        /// Gets the already stored code 1, or otherwise generates a new random code 1
        /// </summary>
        /// <returns>Code 1</returns>
        public long GetCode1()
        {
            long code1 = 0;
            object o = rk.GetValue("code1");

            if (o != null)
            {
                code1 = (long)o;
            }
            if (code1 == 0)
            {
                code1 = RandomNumberGenerator.GetInt32(1000000000, int.MaxValue);
                SaveCode1(code1);
            }
            return code1;
        }

        /// <summary>
        /// Saves code 1
        /// </summary>
        /// <param name="code1">Code 1</param>
        private void SaveCode1(long code1)
        {
            rk.SetValue("code1", code1, Microsoft.Win32.RegistryValueKind.QWord);
        }

        /// <summary>
        /// Clears code 1
        /// </summary>
        public void ClearCode1()
        {
            SaveCode1(0);
        }

        /// <summary>
        /// Sets/saves the always option. If it shall be asked for the password always
        /// </summary>
        /// <param name="always"></param>
        private void SetAlways(bool always)
        {
            rk.SetValue("always", always, Microsoft.Win32.RegistryValueKind.String);
        }

        /// <summary>
        /// Gets the always option. If it shall be asked for the password always
        /// </summary>
        /// <returns></returns>
        private bool GetAlways()
        {
            object o = rk.GetValue("always");
            if (o == null)
                return true;
            return (string)o == "True";
        }

        /// <summary>
        /// Sets/saves if the user has already been ask for the password
        /// </summary>
        /// <param name="asked"></param>
        private void SetAsked(bool asked)
        {
            rk.SetValue("asked", asked, Microsoft.Win32.RegistryValueKind.String);
        }

        /// <summary>
        /// Gets the setting if the user has already been ask for the password
        /// </summary>
        /// <returns></returns>
        private bool GetAsked()
        {
            object o = rk.GetValue("asked");
            if (o == null)
                return false;
            return (string)o == "True";
        }

        /// <summary>
        /// Sets/saves the setting if the password shall be used
        /// </summary>
        /// <param name="use"></param>
        private void SetUsed(bool use)
        {
            rk.SetValue("used", use, Microsoft.Win32.RegistryValueKind.String);
            IsUsedChanged?.Invoke(this, EventArgs.Empty);
        }


        /// <summary>
        /// Gets the setting if the password shall be used
        /// </summary>
        /// <returns></returns>
        private bool GetUsed()
        {
            object o = rk.GetValue("used");
            if (o == null)
                return false;
            return (string)o == "True";
        }

        /// <summary>
        /// Clears the password hash
        /// </summary>
        public void ClearHash()
        {
            rk.SetValue("hash", 0, Microsoft.Win32.RegistryValueKind.QWord);
            rk.DeleteValue("hash");
        }

        /// <summary>
        /// Saves the Hash of the text password
        /// </summary>
        /// <param name="text">Text password</param>
        public void SaveHash(string text)
        {
            long hash = EncryptShort(text);
            rk.SetValue("hash", hash, Microsoft.Win32.RegistryValueKind.QWord);
        }
		
		/// <summary>
		/// Checks if a hash has been stored
		/// </summary>
		/// <returns>If a hash has been stored</returns>
		public bool ExistsHash()
		{
			return rk.GetValue("hash") != null;
		}

        /// <summary>
        /// Checks the text password against the stored hash
        /// </summary>
        /// <param name="text">Text password</param>
        /// <returns>If the password is ok</returns>
        public bool CheckHash(string text)
        {
            object o = rk.GetValue("hash");
            if (o == null)
            {
                // no hash stored, so the password is always ok
                return true;
            }
            long storedHash = (long)o;
            long checkHash = EncryptShort(text);
            MyDebug.MyDbg.WriteLine($"CheckHash: {storedHash == checkHash}");
            if (storedHash != checkHash)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Encrypts a 32 bit algorithm to a max 10 digit algorithm
        /// </summary>
        /// <param name="code">Original 32 bit algorithm</param>
        /// <returns>Max 10 digit algorithm</returns>
        public long EncryptShort(long code)
        {
            return EncryptPw(code.ToString());
        }

        /// <summary>
        /// Encrypts a password to a max 10 digit algorithm
        /// </summary>
        /// <param name="text">Password</param>
        /// <returns>Max 10 digit algorithm</returns>
        public long EncryptShort(string text)
        {
            return EncryptPw(text);
        }

        /// <summary>
        /// Encrypts a password to a long 32 bit algorithm
        /// </summary>
        /// <param name="text">Password</param>
        /// <returns>32 bit algorithm</returns>
        private long EncryptPw(string text)
        {
            if (String.IsNullOrEmpty(text))
            {
                return 0;
            }

            long r = Crc32.ComputeChecksum(Encoding.ASCII.GetBytes(text));
            r = r ^ 0xA3C7419E;
            SwapBits(ref r, 3, 24);
            SwapBits(ref r, 8, 30);
            SwapBits(ref r, 12, 21);
            SwapBits(ref r, 17, 19);
            r = r % 10000000000;
            if (r < 1000000000)
                r += 1000000000;
            return r;
        }

        /// <summary>
        /// Swaps two bits in one integer
        /// </summary>
        /// <param name="x">integer</param>
        /// <param name="b1">bit 1</param>
        /// <param name="b2">bit 2</param>
        private void SwapBits(ref long x, int b1, int b2)
        {
            bool b1hi = (x & (1 << b1)) != 0;
            bool b2hi = (x & (1 << b2)) != 0;
            x = x & (~(1 << b1) | (1 << b2));
            if (b1hi)
            {
                x = x | (1L << b2);
            }
            if (b2hi)
            {
                x = x | (1L << b1);
            }
        }

        /// <summary>
        /// Gets localized name from resource
        /// </summary>
        /// <param name="name">Resource name</param>
        /// <param name="args">Arguments for format specifiers</param>
        /// <returns></returns>
        public static string GetLoc(string name, params object[] args)
        {
            CultureInfo culture = CultureInfo.CurrentUICulture;
            return Misc.GetLoc(Resource.ResourceManager, culture, name, args);
        }
    }
}
