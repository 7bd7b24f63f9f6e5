/*
 * A sequence step that pauses until one of the chosen tool keys (OK, HOME, MENU, TARE) is pressed
 * or a delay runs out, and records which one ended it. The four key flags and the millisecond
 * delay are copied to and from the sequence menu by UpdateGuiFromClass and UpdateClassFromGui, and
 * GetDescription turns them into a summary line. SendViaCmd sends Command_DKS once, then polls
 * Command_RKS about every 500 ms until a wanted key, the delay or Abort ends the loop, then always
 * sends Command_EKS and stores the outcome in ResultConditionSubType and Result.
 * SendViaOpenProtocol instead passes the keys and delay to the controller in a single MID 0111 and
 * only checks that it was accepted.
 */
using System;
using ControllerCore766;
using SolteLor;
using TalriZo;
using OpenProtocolInterpreter;
using System.Threading;
using System.Windows.Controls.Primitives;
using System.Printing;

namespace GuideMaster
{

    public class SE_Wait : SequenceElement
    {
        bool waitForKeyOKAY;
        bool waitForKeyHOME;
        bool waitForKeyMENU;
        bool waitForKeyTARE;
        int waitForDelayMs;
        /// <summary>
        /// Buffer that GetDescription resets and Append extends; its content only has meaning while
        /// a GetDescription call is running.
        /// </summary>
        string description;
        /// <summary>
        /// Set by Abort and read by the polling loop in SendViaCmd, which clears it at the start of
        /// each run.
        /// </summary>
        bool abortSend;
        #region Properties

        public string Result { get; set; }


        /// <summary>
        /// Like the other four settings, the setter notifies only on a real change and names
        /// "Description" instead of itself, so the displayed summary is rebuilt.
        /// </summary>
        public bool WaitForKeyOKAY
        {
            get { return waitForKeyOKAY; }
            set
            {
                if (value != waitForKeyOKAY)
                {
                    waitForKeyOKAY = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public bool WaitForKeyHOME
        {
            get { return waitForKeyHOME; }
            set
            {
                if (value != waitForKeyHOME)
                {
                    waitForKeyHOME = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public bool WaitForKeyMENU
        {
            get { return waitForKeyMENU; }
            set
            {
                if (value != waitForKeyMENU)
                {
                    waitForKeyMENU = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public bool WaitForKeyTARE
        {
            get { return waitForKeyTARE; }
            set
            {
                if (value != waitForKeyTARE)
                {
                    waitForKeyTARE = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Zero or negative means no time limit: SendViaCmd then uses int.MaxValue ms, and
        /// UpdateGuiFromClass shows an empty field.
        /// </summary>
        public int WaitForDelayMs
        {
            get { return waitForDelayMs; }
            set
            {
                if (value != waitForDelayMs)
                {
                    waitForDelayMs = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }
        #endregion

        public SE_Wait()
            : base()
        {
            ElementType = SequenceElementType.Wait;
        }

        /// <summary>
        /// Only Result is cleared here; ResultConditionSubType is reset at the start of SendViaCmd.
        /// </summary>
        public override void ClearResultValues()
        {
            Result = null;
        }

        /// <summary>
        /// Counts the selected keys to choose between the singular and plural heading, then lists
        /// the key names. Example: OK and TARE set with 5000 ms gives the plural heading, " OK
        /// TARE", then "; " and the WaitFor text with "5s". With no keys, the delay text comes
        /// first with no separator.
        /// </summary>
        public override string GetDescription(string language = null)
        {
            var n = 0;

            description = "";
            if (WaitForKeyOKAY) n++;
            if (WaitForKeyHOME) n++;
            if (WaitForKeyMENU) n++;
            if (WaitForKeyTARE) n++;
            if (n == 1)
                Append(Global.GetLocL("Sequences_WaitForKey", language), " ");
            if (n > 1)
                Append(Global.GetLocL("Sequences_WaitForKeys", language), " ");
            if (WaitForKeyOKAY) Append("OK", " ");
            if (WaitForKeyHOME) Append("HOME", " ");
            if (WaitForKeyMENU) Append("MENU", " ");
            if (WaitForKeyTARE) Append("TARE", " ");
            if (WaitForDelayMs > 0)
            {
                // Integer division drops fractions, so 1500 ms reads "1s" and 999 ms reads "0s".
                Append($"{Global.GetLocL("Sequences_WaitFor", language)} {WaitForDelayMs / 1000}s", "; ");
            }

            return description;
        }
        /// <summary>
        /// The separator goes only between parts, never before the first one.
        /// </summary>
        void Append(string s, string sep = " ")
        {
            if (description != "")
                description += sep;
            description += s;
        }

        /// <summary>
        /// Only raises the flag; the poll loop sees it at its next condition check, after the
        /// current sleep and key read.
        /// </summary>
        public override void Abort()
        {
            MyDebug.MyDbg.WriteLine("SE_Wait.Abort()");
            abortSend = true;
        }

        public override bool SendViaCmd(GmTool tool, bool waitForResult = true)
        {
            abortSend = false;
            ResultConditionSubType = ConditionSubType.Unset;
            Result = null;
            bool success;
            // Every path that leaves this method disconnects ce, including the early failure
            // return.
            var ce = Global.connectManager.Connect(tool);
            var serial = Global.connectManager.GetSerialCore(tool);
            int measuredTime = 0;
            var key = Command_RKS.Keys.NONE;
            var wantedKeys = new System.Collections.Generic.List<Command_RKS.Keys>();

            var cmdNotifyRead = new Command_DKS(serial);
            var cmdReadKey = new Command_RKS(serial);
            var cmdSwitchOffKey = new Command_EKS(serial);

            // A non-positive delay becomes int.MaxValue ms, so only a wanted key or Abort ends the
            // wait.
            int delayTime = WaitForDelayMs;
            if (delayTime <= 0)
                delayTime = int.MaxValue;
            MyDebug.MyDbg.WriteLine($"delayTime: {delayTime}ms");

            // Only membership is tested, so the order of this list does not matter.
            if (WaitForKeyMENU) wantedKeys.Add(Command_RKS.Keys.MENU);
            if (WaitForKeyHOME) wantedKeys.Add(Command_RKS.Keys.HOME);
            if (WaitForKeyTARE) wantedKeys.Add(Command_RKS.Keys.TARE);
            if (WaitForKeyOKAY) wantedKeys.Add(Command_RKS.Keys.OK);

            Global.detailWindow.AppendSend(cmdNotifyRead, tool);
            success = cmdNotifyRead.ExecuteCommand(tool.SerNum);
            Global.detailWindow.AppendReceive(cmdNotifyRead, tool, success); 
            Global.menuMain.UpdateSuccessIndicator(success);
            // If the first command fails, the step ends with false, no Command_EKS, and Result
            // left null.
            if (!success)
            {
                Global.connectManager.Disconnect(ce);
                return false;
            }

            NewStatus = new ExtendedStatus(Global.GetLoc("Execution_Waiting"), ExtendedStatus.Color.Black);

            DateTime startTime = DateTime.Now;
            int waitTime = 0;
            do
            {
                // waitTime is the duration of the previous key read, so the poll period stays near
                // 500 ms: a read of 120 ms gives a 380 ms sleep, one of 600 ms gives the 10 ms
                // floor, and the first pass sleeps 500 ms.
                Thread.Sleep(Math.Max(500 - waitTime, 10));
                var t2 = DateTime.Now;
                
                measuredTime = (int)(t2 - startTime).TotalMilliseconds;

                // Checked before reading, so no key read is sent once the delay has passed.
                if (measuredTime >= delayTime) break;

                Global.detailWindow.AppendSend(cmdReadKey, tool);
                success = cmdReadKey.ExecuteCommand(tool.SerNum);
                Global.detailWindow.AppendReceive(cmdReadKey, tool, success);
                Global.menuMain.UpdateSuccessIndicator(success);
                // On a failed read the loop ends with key holding the previous read, and the
                // switch below maps that value; NONE matches no case and leaves Unset.
                if (!success)
                {
                    Global.detailWindow.Append(Global.GetLoc("Details_Wait_CommandFailed").Replace("%1", cmdReadKey.Name));
                    break;
                }

                key = cmdReadKey.KeyPressed;
                Global.detailWindow.Append(Global.GetLoc("Details_Wait_CommandReturned").Replace("%1", cmdReadKey.Name).Replace("%2", key.ToString()));

                waitTime = (int)(DateTime.Now - t2).TotalMilliseconds;
                measuredTime = (int)(DateTime.Now - startTime).TotalMilliseconds;
            } while (!wantedKeys.Contains(key) && (measuredTime < delayTime && !abortSend));

            if (!abortSend)
            {
                // Time is checked before the key, so a wanted key read after the delay has passed
                // is still reported as Timeout.
                if (measuredTime >= delayTime)
                {
                    ResultConditionSubType = ConditionSubType.Timeout;
                    Global.detailWindow.Append(Global.GetLoc("Details_Wait_Timeout").Replace("%1", (measuredTime / 1000).ToString()));
                }
                else
                {
                    // Only the four key cases set a result; any other key value leaves Unset.
                    switch (key)
                    {
                        case Command_RKS.Keys.OK:
                            ResultConditionSubType = ConditionSubType.Ok;
                            break;
                        case Command_RKS.Keys.HOME:
                            ResultConditionSubType = ConditionSubType.Home;
                            break;
                        case Command_RKS.Keys.MENU:
                            ResultConditionSubType = ConditionSubType.Menu;
                            break;
                        case Command_RKS.Keys.TARE:
                            ResultConditionSubType = ConditionSubType.Tare;
                            break;
                    }

                }
            }


            // Command_EKS is sent on every path past the first command: wanted key, timeout,
            // failed read and abort.
            Global.detailWindow.AppendSend(cmdSwitchOffKey, tool);
            success = cmdSwitchOffKey.ExecuteCommand(tool.SerNum);
            Global.detailWindow.AppendReceive(cmdSwitchOffKey, tool, success);
            Global.menuMain.UpdateSuccessIndicator(success);
            // An aborted run returns false with Result still null, whatever the Command_EKS result
            // was.
            if (abortSend)
            {
                Global.detailWindow.Append(Global.GetLoc("Details_Wait_Abort"));
                Global.connectManager.Disconnect(ce);
                return false;
            }

            // success now holds only the Command_EKS result, so it alone decides the status and
            // the return value.
            NewStatus = new ExtendedStatus(success);
            if (success) { Global.detailWindow.Append($"{Synonym.PassValue}"); }
            else { Global.detailWindow.Append($"{Synonym.FailValue}"); }
            // Stores the enum name, e.g. "Timeout", "Ok" or "Unset".
            Result = ResultConditionSubType.ToString();
            Global.connectManager.Disconnect(ce);
            return success;
        }

        /// <summary>
        /// Sends the selected key names and the delay in whole seconds, and returns true only if
        /// the controller answers with MID 0005, the Open Protocol command-accepted reply.
        /// </summary>
        public override bool SendViaOpenProtocol(Connection connection, GmTool tool, bool waitForResult = true)
        {
            string keys = "";
            if (waitForKeyHOME)
                keys += "HOME ";
            if (waitForKeyMENU)
                keys += "MENU ";
            if (waitForKeyTARE)
                keys += "TARE ";
            if (waitForKeyOKAY)
                keys += "OKAY";

            // Integer seconds: 5000 ms gives "5", and the default -1000 gives "-1".
            string delayStr = (waitForDelayMs / 1000).ToString();
            var mid = new OpenProtocolInterpreter.UserInterface.Mid0111(9902, RemovalCondition.TimeDelayAfterCommandInput, keys, delayStr, "", "");
            connection.SendMid(mid);

            var replyMid = connection.GetReply();
            Global.menuMain.UpdateSuccessIndicator(replyMid);
            if ((replyMid != null) && (replyMid.HeaderData.Mid == (int)MidType.MID_0005))
            {
                NewStatus = new ExtendedStatus(true);
                return true;
            }
            else
            {
                NewStatus = new ExtendedStatus(false);
                return false;
            }
        }

        /// <summary>
        /// Defaults to waiting for OK alone with no time limit.
        /// </summary>
        public override void SetToDefault()
        {
            WaitForDelayMs = -1000;
            WaitForKeyMENU = false;
            WaitForKeyHOME = false;
            WaitForKeyTARE = false;
            WaitForKeyOKAY = true;
        }

        public override void UpdateGuiFromClass()
        {
            Global.menuSequences.Wait.WaitMenu.IsChecked = WaitForKeyMENU;
            Global.menuSequences.Wait.WaitHome.IsChecked = WaitForKeyHOME;
            Global.menuSequences.Wait.WaitTare.IsChecked = WaitForKeyTARE;
            Global.menuSequences.Wait.WaitOk.IsChecked = WaitForKeyOKAY;
            Global.menuSequences.Wait.DelaySeconds.Text = WaitForDelayMs <= 0 ? "" : (WaitForDelayMs / 1000).ToString();
        }

        public override void UpdateClassFromGui()
        {
            // Text that does not parse becomes -1, so the delay is stored as -1000 and means no
            // limit; "5" stores 5000, and "0" stores 0, which also means no limit.
            if (!int.TryParse(Global.menuSequences.Wait.DelaySeconds.Text, out int result))
                result = -1;
            WaitForDelayMs = result * 1000;
            WaitForKeyMENU  = Global.menuSequences.Wait.WaitMenu.IsChecked.Value;
            WaitForKeyHOME  = Global.menuSequences.Wait.WaitHome.IsChecked.Value;
            WaitForKeyTARE  = Global.menuSequences.Wait.WaitTare.IsChecked.Value;
            WaitForKeyOKAY  = Global.menuSequences.Wait.WaitOk.IsChecked.Value;
        }
    }
}
