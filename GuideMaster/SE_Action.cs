/*
 * Represents one action step of a sequence, such as lock, unlock, disable or enable keys, or
 * clear, and carries it out on a tool over either the serial command link or Open Protocol.
 * SendViaCmd connects through Global.connectManager and builds one command object per step, which
 * it passes to SendIt; SendIt logs the exchange and updates NewStatus. SendViaOpenProtocol does
 * the same with MID objects through SendGetOP. After a successful lock, both paths also send the
 * optional LockText to the tool's display, split on ';' into one or three lines.
 * UpdateGuiFromClass and UpdateClassFromGui copy the state to and from the Action radio buttons in
 * the sequence editor.
 */
using SolteLor;
using OpenProtocolInterpreter;
using TalriZo;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using MyDebug;
using GuideMaster.Connections;
using OpenProtocolInterpreter.Tool;
using OpenProtocolInterpreter.UserInterface;
using System.Windows;

namespace GuideMaster
{
    [Serializable]
    public class SE_Action : SequenceElement
    {
        public enum ActionType
        {
            Lock,
            Unlock,
            DisableKeys,
            EnableKeys,
            Clear,
            RedoTightening,
            StopSequence,
            CallOperator
        }
        private ActionType actType;
        
        private string lockText;

        /// <summary>
        /// Maps each of the eight ActionType values to a localization key. GetActionTypeString
        /// indexes this table directly, so a value missing from it would throw
        /// KeyNotFoundException.
        /// </summary>
        Dictionary<ActionType, string> actionTypes = new Dictionary<ActionType, string>()
        {
            {ActionType.Lock,"Sequences_Action_Lock" },
            {ActionType.Unlock,"Sequences_Action_Unlock" },
            {ActionType.DisableKeys,"Sequences_Action_DisableKeys" },
            {ActionType.EnableKeys,"Sequences_Action_EnableKeys" },
            {ActionType.Clear,"Sequences_Action_Clear" },
            {ActionType.RedoTightening,"Sequences_Action_Redo" },
            {ActionType.StopSequence,"Sequences_Action_Stop" },
            {ActionType.CallOperator,"Sequences_Action_Call" }
        };

        private string GetActionTypeString(ActionType type, string language)
        {
            return Global.GetLocL(actionTypes[type], language);
        }

        /// <summary>
        /// Both setters raise the change event for "Description" rather than for their own name,
        /// because GetDescription is built from ActType and LockText. Assigning the current value
        /// raises nothing.
        /// </summary>
        public ActionType ActType
        {
            get { return actType; }
            set
            {
                if (value != actType)
                {
                    actType = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public string LockText
        {
            get { return lockText; }
            set
            {
                if (value != lockText)
                {
                    lockText = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public SE_Action()
        {
            ElementType = SequenceElementType.Action;
            
        }

        /// <summary>
        /// Chains to the parameterless constructor so ElementType is set before the type and tool
        /// id are assigned.
        /// </summary>
        public SE_Action(ActionType type, int toolId) : this()
        {
            ActType = type;
            ToolId = toolId;
        }

        /// <summary>
        /// Returns the localized name of the action. Only a Lock with non-empty LockText gets the
        /// text appended in single quotes; for example, LockText "Stop" gives the lock name
        /// followed by 'Stop'.
        /// </summary>
        public override string GetDescription(string language = null)
        {
            string description = GetActionTypeString(ActType, language);
            if (ActType == ActionType.Lock)
            {
                if (!String.IsNullOrEmpty(LockText))
                {
                    description += " '" + LockText + "'";
                }
            }

            return description;
        }

        /// <summary>
        /// Connects to the tool first and disconnects at the end, whatever the action type. Only
        /// Clear, Lock, Unlock, DisableKeys and EnableKeys send commands; RedoTightening,
        /// StopSequence and CallOperator send nothing and return false.
        /// </summary>
        public override bool SendViaCmd(GmTool tool, bool waitForResult = true)
        {
            bool retVal = false;

            ConnectEntry ce = Global.connectManager.Connect(tool);
            SerialCore sc = Global.connectManager.GetSerialCore(tool);

            // Clear first tries Command_SDJ and sends Command_CLR only if that fails. The combined
            // outcome sets the success indicator and a green pass or red fail status.
            if (ActType == ActionType.Clear)
            {
                StwCommand cmd = new Command_SDJ(sc);
                Global.detailWindow.AppendSend(cmd,tool);
                retVal = cmd.ExecuteCommand(tool.SerNum);
                Global.detailWindow.AppendReceive(cmd,tool, retVal);
                if (!retVal)
                {
                    cmd = new Command_CLR(sc);
                    Global.detailWindow.AppendSend(cmd, tool);
                    retVal = cmd.ExecuteCommand(tool.SerNum);
                    Global.detailWindow.AppendReceive(cmd, tool, retVal);
                }
                Global.menuMain.UpdateSuccessIndicator(retVal, "SendViaCmd");
                if(retVal)
                {
                    NewStatus = new ExtendedStatus(Synonym.PassValue, ExtendedStatus.Color.Green);
                }
                else
                {
                    NewStatus = new ExtendedStatus(Synonym.FailValue, ExtendedStatus.Color.Red);
                }
            }

            // Exactly one command is chosen for each of these four types. For Lock, the key
            // command goes first, and the display text is sent only if that command succeeded.
            if (ActType == ActionType.Lock || ActType == ActionType.Unlock
                || ActType == ActionType.DisableKeys || ActType == ActionType.EnableKeys)
            {
                StwCommand cmd = null;
                MyDbg.WriteLine($"ActionType = {ActType}");
                if (ActType == ActionType.Lock)
                {
                    cmd = new Command_LCK(sc);
                }
                else if (ActType == ActionType.Unlock)
                {
                    cmd = new Command_UCK(sc);
                }
                else if (ActType == ActionType.DisableKeys)
                {
                    cmd = new Command_D3K(sc);
                }
                else if (ActType == ActionType.EnableKeys)
                {
                    cmd = new Command_EKS(sc);
                }
                MyDbg.WriteLine("created cmd");

                retVal = SendIt(tool, cmd);

                if (retVal && ActType == ActionType.Lock)
                {
                    if (!String.IsNullOrEmpty(LockText))
                    {
                        string text = LockText;
                        // Semicolons divide the text into display lines. One part is shown on row
                        // 3 in red. Three parts such as "A;B;C" put B on row 3 in red and A on row
                        // 2 and C on row 4 in yellow. Two parts, or more than three, send no
                        // message, so retVal keeps the lock result.
                        string[] splitText = text.Split(';');

                        if (splitText.Length == 1) // 1-line command
                        {
                            cmd = new Command_MSG(sc, 3, Command_MSG.Colors.RedOnBlack, text);
                            retVal = SendIt(tool, cmd);
                        }
                        else if (splitText.Length == 3) // 3-line command
                        {
                            // Each SendIt overwrites retVal and NewStatus, so the value returned
                            // reflects the last message sent.
                            cmd = new Command_MSG(sc, 3, Command_MSG.Colors.RedOnBlack, splitText[1]);
                            retVal = SendIt(tool, cmd);
                            cmd = new Command_MSG(sc, 2, Command_MSG.Colors.YellowOnBlack, splitText[0]);
                            retVal = SendIt(tool, cmd);
                            cmd = new Command_MSG(sc, 4, Command_MSG.Colors.YellowOnBlack, splitText[2]);
                            retVal = SendIt(tool, cmd);
                        }
                    }
                }
            }
            Global.connectManager.Disconnect(ce);

            return retVal;
        }

        /// <summary>
        /// Shared send path for the serial commands: logs the command and its reply in the detail
        /// window, updates the success indicator and NewStatus from the result, and returns that
        /// result.
        /// </summary>
        private bool SendIt(GmTool tool, StwCommand cmd)
        {
            Global.detailWindow.AppendSend(cmd, tool);
            bool retVal = cmd.ExecuteCommand(tool.SerNum);
            Global.detailWindow.AppendReceive(cmd,tool, retVal);
            Global.menuMain.UpdateSuccessIndicator(retVal, "SendIt");
            NewStatus = new ExtendedStatus(retVal);
            return retVal;
        }

        /// <summary>
        /// Only Lock and Unlock have an Open Protocol form, sent as Mid0042 and Mid0043. Every
        /// other action type returns false without touching the connection.
        /// </summary>
        public override bool SendViaOpenProtocol(Connection connection, GmTool tool, bool waitForResult = true)
        {
            if(ActType == ActionType.Lock || ActType == ActionType.Unlock)
            {
                bool retVal;

                OpenProtocolInterpreter.Mid sendMid;
                if (ActType == ActionType.Lock)
                {
                    sendMid = new Mid0042();
                }
                else
                {
                    sendMid = new Mid0043();
                }

                retVal = SendGetOP(connection, sendMid);

                if (retVal && ActType == ActionType.Lock)
                {
                    if (!String.IsNullOrEmpty(LockText))
                    {
                        string text = LockText;
                        string[] splitText = text.Split(';');

                        // Uses the same split rule as SendViaCmd, but all lines go into a single
                        // Mid0111. In the one-line case the text fills the first text field. In
                        // the three-line case the middle part goes first with the same prefix, and
                        // the outer parts follow with the other prefix.
                        if (splitText.Length == 1) // 1-line command
                        {
                            sendMid = new Mid0111(9901, RemovalCondition.WhenRemovingSocket, "#@cr" + text, "", "", "");
                            retVal = SendGetOP(connection, sendMid);
                        }
                        else if (splitText.Length == 3) // 3-line command
                        {
                            sendMid = new Mid0111(9901, RemovalCondition.WhenRemovingSocket, "#@cr" + splitText[1], "@cy" + splitText[0], "@cy" + splitText[2], "");
                            retVal = SendGetOP(connection, sendMid);
                        }
                    }
                }

                return retVal;
            }
            return false;
        }

        /// <summary>
        /// Sends the MID and waits for the reply on the same connection. Only a non-null reply
        /// whose header is MID 0005 counts as success, and NewStatus is set to pass or fail to
        /// match.
        /// </summary>
        private bool SendGetOP(Connection connection, OpenProtocolInterpreter.Mid mid)
        {
            connection.SendMid(mid);
            mid = connection.GetReply();
            Global.menuMain.UpdateSuccessIndicator(mid, "SendGetOP");
            if (mid != null && mid.HeaderData.Mid == (int)MidType.MID_0005)
            {
                NewStatus = new ExtendedStatus(Synonym.PassValue, ExtendedStatus.Color.Green);
                return true;
            }
            else
            {
                NewStatus = new ExtendedStatus(Synonym.FailValue, ExtendedStatus.Color.Red);
                return false;
            }
        }

        /// <summary>
        /// Resets only the action type; LockText keeps whatever value it had.
        /// </summary>
        public override void SetToDefault()
        {
            ActType = ActionType.Lock;
        }

        public override void UpdateGuiFromClass()
        {
            switch (ActType)
            {
                case ActionType.Lock:
                    Global.menuSequences.Action.RadioLock.IsChecked = true;
                    // When LockText is null, the box shows the configured WrenchLockedText
                    // instead; an empty LockText is shown as empty.
                    Global.menuSequences.Action.LockText_TextBox.Text = (LockText == null) ? Global.settings.WrenchLockedText : LockText;
                    break;
                case ActionType.Unlock:
                    Global.menuSequences.Action.RadioUnlock.IsChecked = true;
                    break;
                case ActionType.DisableKeys:
                    Global.menuSequences.Action.RadioDisableKeys.IsChecked = true;
                    break;
                case ActionType.EnableKeys:
                    Global.menuSequences.Action.RadioEnableKeys.IsChecked = true;
                    break;
                case ActionType.RedoTightening:
                    Global.menuSequences.Action.RadioRedo.IsChecked = true;
                    break;
                case ActionType.Clear:
                    Global.menuSequences.Action.RadioClear.IsChecked = true;
                    break;
                case ActionType.StopSequence:
                    Global.menuSequences.Action.RadioStop.IsChecked = true;
                    break;
                case ActionType.CallOperator:
                    Global.menuSequences.Action.RadioOperator.IsChecked = true;
                    break;
            }
        }

        public override void UpdateClassFromGui()
        {
            // The first checked radio button wins, and if none is checked, ActType keeps its
            // previous value. IsChecked.Value throws if a button's state is null.
            if (Global.menuSequences.Action.RadioLock.IsChecked.Value)
                ActType = ActionType.Lock;
            else if (Global.menuSequences.Action.RadioUnlock.IsChecked.Value)
                ActType = ActionType.Unlock;
            else if (Global.menuSequences.Action.RadioDisableKeys.IsChecked.Value)
                ActType = ActionType.DisableKeys;
            else if (Global.menuSequences.Action.RadioEnableKeys.IsChecked.Value)
                ActType = ActionType.EnableKeys;
            else if (Global.menuSequences.Action.RadioClear.IsChecked.Value)
                ActType = ActionType.Clear;
            else if (Global.menuSequences.Action.RadioRedo.IsChecked.Value)
                ActType = ActionType.RedoTightening;
            else if (Global.menuSequences.Action.RadioStop.IsChecked.Value)
                ActType = ActionType.StopSequence;
            else if (Global.menuSequences.Action.RadioOperator.IsChecked.Value)
                ActType = ActionType.CallOperator;
            // LockText is read from the text box only for Lock, so switching to another type keeps
            // the old text stored.
            if (ActType == ActionType.Lock)
            {
                LockText = Global.menuSequences.Action.LockText_TextBox.Text;
            }
        }
    }
}
