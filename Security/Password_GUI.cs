using MyDebug;
using Security.Properties;
using SolteLor;
using System;
using System.Media;
using System.Windows;

namespace Security
{
    public partial class Password
    {
        /// <summary>
        /// Uses or clears the password
        /// </summary>
        /// <param name="use">use = true, clear = false</param>
        /// <param name="askForPW">Ask for current password</param>
        /// <returns>Success</returns>
        public bool UsePassword(bool use, bool askForPW = false)
        {
            MyDbg.WriteLine($"UsePassword({use}, {askForPW})");
            // Protection cannot be switched on without a stored hash. IsUsed stays unchanged.
            if (use && !ExistsHash())
            {
				// No password stored
				MyDbg.WriteLine("calling msgbox");
                MsgBoxDialog.MsgBox.Show(GetLoc("Enter_Password_Text"), GetLoc("Enter_Password_Title"),
                    MessageBoxButton.OK, MessageBoxImage.Warning);
				return false;
            }

            if (use && askForPW)
            {
                // Ask for current password
                // To have a hash stored, the protection needs to be set IsUsed.
                // So set it temporarily
                bool used = IsUsed;
                // EnterProtected returns true at once while IsUsed is false, so it is set
                // temporarily to force the password check. The old value is restored before the
                // result is checked, so a cancel or a wrong entry leaves the state unchanged.
                IsUsed = true;
                bool checkPw = EnterProtected(true);
                IsUsed = used;
                if (!checkPw)
                {
                    return false;
                }
            }
            IsUsed = use;
            return use;
        }

        /// <summary>
        /// Dialog for setting the password.
        /// </summary>
        public void SetPassword()
        {
            // At every function change, the program asks always to enter the password to clear it.
            // (It is by this already ensured that the user knows the correct password).           

            string requirements = GetLoc("Set_Password_Text");
            if (ShowRequirements)
            {
                requirements += "\n• " + GetLoc("Requirement_CharCount", MinLength);
            }
            MsgBoxDialog.MsgBox mb = new MsgBoxDialog.MsgBox(requirements, GetLoc("Set_Password_Title"),
                MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
            mb.TextBoxPreText1 = GetLoc("Set_Password_Password");
            mb.TextBox1Password = true;
            mb.CheckBoxText1 = GetLoc("Set_Password_Ask_Always");
            mb.CheckBoxChecked1 = AlwaysAsk;
            mb.TextBox1Focus = true;
			mb.Show();
            if (mb.Result == MessageBoxResult.Cancel)
            {
                return;
            }
            // This is saved before the password is validated, so it persists even when the
            // password is empty or too short.
            AlwaysAsk = mb.CheckBoxChecked1;

            // Empty input keeps the stored hash, so this dialog can change AlwaysAsk alone.
            if (!String.IsNullOrEmpty(mb.TextBoxText1))
            {
                // The length check applies even when ShowRequirements hides the requirement text.
                if (mb.TextBoxText1.Length < MinLength)
                {
                    MsgBoxDialog.MsgBox.Show(GetLoc("Password_Too_Short_Text").Replace("%1", $"{MinLength}"), GetLoc("Password_Too_Short_Title"),
                        MessageBoxButton.OK, MessageBoxImage.Warning);
                    return;
                }
                SaveHash(mb.TextBoxText1);
            }
        }

        /// <summary>
        /// Lets user enter password if protection is activated
        /// </summary>
        /// <param name="useDialog">Use dialog to enter. Otherwise only shows a warning.</param>
        /// <returns>
        /// If no protection (IsUsed == false), returns true.<br/>
        /// If protection, returns true if password is correct, or false if password is incorrect or user has cancelled.</returns>
        public bool EnterProtected(bool useDialog = true)
        {
            if (IsUsed)
            {
                // AlreadyAsked is set only after a successful entry. Unless AlwaysAsk is set,
                // later calls then return true without a dialog.
                if (AlwaysAsk || !AlreadyAsked)
                {
                    // Without a dialog a required prompt cannot be answered, so the check fails
                    // with only a beep.
                    if (!useDialog)
                    {
                        Misc.BeepPointer();
                        return false;
                    }
                    MsgBoxDialog.MsgBox mb = new MsgBoxDialog.MsgBox(GetLoc("Enter_Protected_Text"), GetLoc("Enter_Protected_Title"),
                        MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
                    mb.TextBoxPreText1 = GetLoc("Enter_Protected_Password");
                    mb.TextBox1Password = true;
                    mb.TextBox1Focus = true;
                    mb.CheckBoxText1 = GetLoc("Enter_Protected_Forgotten");
                    mb.CheckBoxChecked1 = false;
                    if (mb.Show() != MessageBoxResult.OK)
                    {
                        return false;
                    }
                    string pw = mb.TextBoxText1;
                    if (mb.CheckBoxChecked1)
                    {
                        // hacking safety code
                        long code1 = GetCode1();
                        mb = new MsgBoxDialog.MsgBox(GetLoc("Enter_Forgotten_Text"), GetLoc("Enter_Forgotten_Title"),
                            MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
                        mb.TextBoxPreText1 = GetLoc("Enter_Forgotten_Code1");
                        // Shown read-only. The user must return the matching value of
                        // EncryptShort(code1) in the second box.
                        mb.TextBoxText1 = $"{code1}";
                        mb.TextBox1ReadOnly = true;
                        mb.TextBoxPreText2 = GetLoc("Enter_Forgotten_Code2");
                        if (mb.Show() != MessageBoxResult.OK)
                        {
                            return false;
                        }
                        long code2 = EncryptShort(code1);
                        long code2Entered = ParseLong(mb.TextBoxText2);
                        // ParseLong yields 0 for empty, non-numeric or out-of-range input, so 0
                        // counts as no entry and returns without the wrong-code message.
                        if (code2Entered == 0)
                        {
                            return false;
                        }
    
                        if (code2 != code2Entered)
                        {
                            MsgBoxDialog.MsgBox.Show(GetLoc("Enter_Forgotten_Code2_Wrong_Text"),
                                GetLoc("Enter_Forgotten_Code2_Wrong_Title"),
                                MessageBoxButton.OK, MessageBoxImage.Error);
                            return false;
                        }
                        // Recovery removes the hash and the code and switches protection off, so a
                        // new password must be set.
                        ClearHash();
                        ClearCode1();
                        IsUsed = false;
                        pw = "";
                        MsgBoxDialog.MsgBox.Show(GetLoc("Enter_Forgotten_Code2_Correct_Text"),
                            GetLoc("Enter_Forgotten_Code2_Correct_Title"),
                            MessageBoxButton.OK, MessageBoxImage.Information);
                    }
                    // After a successful recovery IsUsed is false, so the empty pw skips the hash
                    // check and the call returns true.
                    if (IsUsed && !CheckHash(pw))
                    {
                        MsgBoxDialog.MsgBox.Show(GetLoc("Password_Wrong_Text"), GetLoc("Password_Wrong_Title"),
                            MessageBoxButton.OK, MessageBoxImage.Error);
                        return false;
                    }
                    AlreadyAsked = true;
                }
            }
            return true;
        }

        /// <summary>
        /// Converts a string to long. If it is not a number, it returns 0.
        /// </summary>
        /// <param name="s">String for conversion</param>
        /// <returns></returns>
        private long ParseLong(string s)
        {
            long res;
            if (long.TryParse(s, out res))
            {
                return res;
            }
            else
            {
                return 0;
            }
        }
    }
}
