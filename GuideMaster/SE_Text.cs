#nullable enable
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using AlredorBasics;
using TalriZo;
using System.Linq;
using System.Linq.Expressions;
using OpenProtocolInterpreter;
using OpenProtocolInterpreter.UserInterface;
using MyDebug;
using GuideMaster.Connections;

namespace GuideMaster
{
    /// <summary>
    /// SE_Text (message) is a sequence element that writes a text pattern to LED on Guide.
    /// 
    /// The pattern consist of up to 5 lines of text with each line having:
    /// a 'selected' checkbox
    /// a text description
    /// a color
    /// 
    /// </summary>
    public class SE_Text : SequenceElement
    {
        /// <summary>
        /// Settings for one LED line. An unselected line is left out of both the description and
        /// what is sent.
        /// </summary>
        public struct TextInput
        {
            public bool selected;
            public string text;
            public TextColor.GmTextColors keyColor;

            /// <summary>
            /// This is derived from keyColor and is not stored in XML; the public fields are what
            /// get serialized.
            /// </summary>
            [XmlIgnore()]
            public string localeColor => TextColor.GetLocaleColorName(keyColor, null);

            public TextInput(bool selected)
                : this(selected, "", TextColor.GmTextColors.White)
            {
            }

            public TextInput(bool selected, string text, TextColor.GmTextColors keyColor)
            {
                this.selected = selected;
                this.text = text;
                this.keyColor = keyColor;
            }
        }


        // Lookup table converting local color names to TalriZo colors
        //
        private static Dictionary<TextColor.GmTextColors, TalriZo.Command_MSG.Colors> colorDictionary = new Dictionary<TextColor.GmTextColors, TalriZo.Command_MSG.Colors>()
        {
            { TextColor.GmTextColors.White, Command_MSG.Colors.WhiteOnBlack },
            { TextColor.GmTextColors.Yellow, Command_MSG.Colors.YellowOnBlack },
            { TextColor.GmTextColors.Red, Command_MSG.Colors.RedOnBlack },
            { TextColor.GmTextColors.Green, Command_MSG.Colors.GreenOnBlack },
            { TextColor.GmTextColors.Blue, Command_MSG.Colors.BlueOnBlack }
        };

        TextInput line1;
        TextInput line2;
        TextInput line3;
        TextInput line4;
        TextInput line5;

        private string description;

        // --- Properties ---

        public TextInput Line1
        {
            get { return line1; }
            set
            {
                // ValueType.Equals compares all three fields, so Description is notified only when
                // selection, text or colour really changes. The other line setters follow the same
                // rule.
                if (!line1.Equals(value))
                {
                    line1 = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public TextInput Line2
        {
            get { return line2; }
            set
            {
                if (!line2.Equals(value))
                {
                    line2 = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public TextInput Line3
        {
            get { return line3; }
            set
            {
                if (!line3.Equals(value))
                {
                    line3 = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public TextInput Line4
        {
            get { return line4; }
            set
            {
                if (!line4.Equals(value))
                {
                    line4 = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public TextInput Line5
        {
            get { return line5; }
            set
            {
                if (!line5.Equals(value))
                {
                    line5 = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Indicates whether the message should clear all lines.
        /// 
        /// This is the same effect as stw message (clear), but the Open Protocol specification would create ambiguities 
        /// between blank messages and clear command if we try to send it over Open Protocol, so the Open Protocol 
        /// implementation relies directly on this flag.
        /// </summary>
        public bool ClearAllLines { get; set; }

        // --- class routines ---
        //


        /// <summary>
        /// Default constructor required due to class serialization.
        /// </summary>
        public SE_Text()
        {
            // Serialization also uses this path, so the element type is set even when no lines are
            // given.
            this.ElementType = SequenceElementType.Text;
        }

        /// <summary>
        /// Constructor with 5 parameters
        /// </summary>
        public SE_Text(TextInput t1, TextInput t2, TextInput t3, TextInput t4, TextInput t5)
            : this()
        {
            // These go through the property setters, so each non-default line raises a Description
            // change.
            this.Line1 = t1;
            this.Line2 = t2;
            this.Line3 = t3;
            this.Line4 = t4;
            this.Line5 = t5;
        }

        /// <summary>
        /// Converts locale color names to TalriZo MSG colors
        /// </summary>
        private TalriZo.Command_MSG.Colors GetMsgColor(TextColor.GmTextColors color)
        {
            // Blue is mapped to the PAC colour. Any colour not in the table raises
            // KeyNotFoundException.
            return SE_Text.colorDictionary[color];
        }

        /// <summary>
        /// Get Description as single string
        /// </summary>
        /// <returns></returns>
        public override string GetDescription(string? language = null)
        {
            // The description field is rebuilt on every call; Append depends on it starting empty.
            this.description = "";  //start with clean string
            HandleLine(Line1, "Sequences_Text_Line1", language);
            HandleLine(Line2, "Sequences_Text_Line2", language);
            HandleLine(Line3, "Sequences_Text_Line3", language);
            HandleLine(Line4, "Sequences_Text_Line4", language);
            HandleLine(Line5, "Sequences_Text_Line5", language);

            return this.description;
        }

        /// <summary>
        /// Helper function for Get_Description
        /// </summary>
        private void HandleLine(TextInput line, string localeName, string? language)
        {
            // Unselected lines add nothing. A selected line with empty text is shown as a clear,
            // matching how it is sent.
            if (line.selected == false)
                return;

            String lineName = Global.GetLocL(localeName, language);
            if (string.IsNullOrEmpty(line.text))
            {
                // statement: Line 3 (clear)
                //
                Append(lineName + " " + Global.GetLoc("Sequences_Misc_Clear"));
                return;
            }

            // statement: Line 2 'guess what?' (yellow)
            //
            Append(lineName + " '" + line.text + "'" + " (" + TextColor.GetLocaleColorName(line.keyColor, language) + ")");
        }

        /// <summary>
        /// Helper function for GetDescription()
        /// </summary>
        private void Append(string s, string sep = " ")
        {
            // The separator is added only between entries, so the result never starts with one.
            if (this.description != "")
                this.description = this.description + sep;

            this.description = this.description + s;
        }

        /// <summary>
        /// <para>
        /// Sends the Message item via STw Command.
        /// </para>
        /// <para>
        /// Success must be defined as one where the Guide tool returned an 'OK' reply to each LED command,
        /// thus there is no need to return an extended status.
        /// </para>
        /// </summary>
        /// <returns>true if successfull</returns>
        public override bool SendViaCmd(GmTool tool, bool waitForResult = true)
        {
            bool success = false;

            // The connection is opened before the serial core is fetched, and it is released at
            // the end of this method.
            ConnectEntry connection = Global.connectManager.Connect(tool);
            SerialCore serCore = Global.connectManager.GetSerialCore(tool);

            MyDbg.WriteLine("SE_Text.SendViaCmd()");

            Command_MSG msg;

            // These three arrays are indexed in parallel; index i is Line i+1, which is also the
            // LED line number sent.
            bool[] enabled = new bool[] { this.Line1.selected, this.Line2.selected, this.Line3.selected, this.Line4.selected, this.Line5.selected };
            string[] textToSend = new string[] { this.Line1.text, this.Line2.text, this.Line3.text, this.Line4.text, this.Line5.text };
            TextColor.GmTextColors[] colorToSend = new TextColor.GmTextColors[] { this.Line1.keyColor, this.Line2.keyColor, this.Line3.keyColor, this.Line4.keyColor, this.Line5.keyColor };

            if (this.ClearAllLines)
            {
                msg = new Command_MSG(serCore); // clear all lines, empty parameters for LED, onTime, offTime, blinkTime
                Global.detailWindow.AppendSend(msg, tool);

                // Clear is a MSG command with no line, colour or text parameters.
                success = msg.ExecuteCommand(tool.SerNum);
                Global.detailWindow.AppendReceive(msg, tool, success);

                Global.menuMain.UpdateSuccessIndicator(success);
            }
            else
            {
                #region fix "Message: (first line blank)"

                // Lines are sent in order, and sending stops at the first failed line, so later
                // lines are not attempted. success holds the result of the last command executed.
                for (int i = 0; i < enabled.Length; i++)
                {
                    if (enabled[i] == true)
                    {
                        //  STw instruction guide (MSG, LED line, color, text)

                        if (string.IsNullOrEmpty(textToSend[i]))
                            msg = new TalriZo.Command_MSG(serCore, i + 1);
                        else
                            msg = new TalriZo.Command_MSG(serCore, i + 1, GetMsgColor(colorToSend[i]), Basics.UnicodeToAscii(textToSend[i]));

                        Global.detailWindow.AppendSend(msg, tool);

                        success = msg.ExecuteCommand(tool.SerNum);
                        Global.detailWindow.AppendReceive(msg, tool, success);

                        Global.menuMain.UpdateSuccessIndicator(success);
                        if (success == false)
                            break;
                    }
                }

                #endregion
            }
            // If no line is selected and ClearAllLines is false, no command is sent, success stays
            // false, and the element reports failure.
            this.NewStatus = new ExtendedStatus(success);

            Global.connectManager.Disconnect(connection);

            return success;
        }

        /// <summary>
        /// <para>
        /// Sends the Message item via Open Protocol text display.
        /// </para>
        /// <para>
        /// Success is defined as the controller acknowledging the text with MID 0005.
        /// </para>
        /// </summary>
        /// <param name="connection">Then currrent OpenProtocol connection</param>
        /// <returns>true if successfull</returns>
        public override bool SendViaOpenProtocol(Connection connection, GmTool tool, bool waitForResult = true)
        {
            var textToSend1 = "";
            var textToSend2 = "";
            var textToSend3 = "";
            var textToSend4 = "";
            var textToSend5 = "";

            bool lowerLinesUsed = false;

            // The loop below fills only indices 0, 1, 3 and 4 directly; index 2 (Line 3) is never
            // sent in its own slot, because the message built further down carries only four
            // lines.
            bool[] enabled = new bool[] { this.Line1.selected, this.Line2.selected, this.Line3.selected, this.Line4.selected, this.Line5.selected };
            string[] textToSend = new string[] { this.Line1.text, this.Line2.text, this.Line3.text, this.Line4.text, this.Line5.text };
            // The colour codes come from the enum names (white, yellow, red, green, blue), whatever the GUI language.
            string[] colorCodes = new TextColor.GmTextColors[] { this.Line1.keyColor, this.Line2.keyColor, this.Line3.keyColor, this.Line4.keyColor, this.Line5.keyColor }.Select(c => c.ToString().ToLower()).ToArray();
            var stringArray = new string[] { textToSend1, textToSend2, textToSend3, textToSend4, textToSend5 };

            // With the flag set, every entry keeps its initial "" value, so the message carries
            // four empty lines.
            if (this.ClearAllLines)
            {
                stringArray[0] = "";
                stringArray[2] = "";
                stringArray[3] = "";
                stringArray[4] = "";
            }
            else
            {
                #region fix "Message: (first line blank)"

                for (int i = 0; i < enabled.Length; i++)
                {
                    // Line 3 is skipped here. Its text is placed instead into the first unselected
                    // slot among 0, 1, 3 and 4, prefixed with '#', and lowerLinesUsed stops it
                    // being written more than once.
                    if (i != 2)
                    {
                        if (enabled[i] == true)
                        {
                            // Open Protocol instruction guide (MSG, LED line, color, text):
                            //
                            // * To set/reset a message within a line, you just need to send lines properly. Check some examples:
                            //   >>> "Line1"
                            //   >>> "@rLine Line2"
                            //   >>> "Line3"
                            //   >>> "@gLine Line4"
                            //   >>> "@yLine Line5"
                            // 

                            stringArray[i] = Basics.UnicodeToAscii(textToSend[i]);

                            // A non-white line gets "@c" plus the first letter of its colour
                            // name, e.g. "yellow" and "Hi" give "@cyHi". White text is sent with
                            // no prefix.
                            if (colorCodes[i] != "white")
                                stringArray[i] = "@c" + colorCodes[i].Left(1) + stringArray[i];

                            MyDbg.WriteLine($"setting sendText[{i}] to '{stringArray[i]}'");
                        }
                        else if ((enabled[2] == true) && (lowerLinesUsed == false))  //we don't have a lower space, then use the 3rd line with '#'
                        {
                            stringArray[i] = Basics.UnicodeToAscii(textToSend[2]);

                            if (colorCodes[2] != "white")
                                stringArray[i] = "@c" + colorCodes[2].Left(1) + stringArray[i];

                            // The '#' is added after the colour prefix, so it comes first:
                            // "#@cgText".
                            stringArray[i] = "#" + stringArray[i];

                            MyDbg.WriteLine($"setting sendText[{i}] to '{stringArray[i]}'");
                            lowerLinesUsed = true;
                        }
                    }
                }
                #endregion

            }

            // Global LED parameter on Guide defines which LED should correspond to 1st line, so we dont provide that in send command

            var mid = new OpenProtocolInterpreter.UserInterface.Mid0111(9901, RemovalCondition.WithNothing, stringArray[0], stringArray[1],
                                                                                stringArray[3], stringArray[4]);

            connection.SendMid(mid);
            var rep = connection.GetReply();
            // The indicator is updated with the raw reply, which may be null, before the reply is
            // checked.
            Global.menuMain.UpdateSuccessIndicator(rep);
            // Only a MID 0005 reply counts as success. A null reply or any other MID gives false.
            if (rep != null && rep.HeaderData.Mid == (int)MidType.MID_0005)  // 0005
            {
                this.NewStatus = new ExtendedStatus(true);
                return true;
            }
            this.NewStatus = new ExtendedStatus(false);
            return false;
        }


        /// <summary>
        /// See Base class for definition.
        /// </summary>
        public override void SetToDefault()
        {
            MyDbg.WriteLine($"SE_Text.SetToDefault()");

            // All lines become unselected, empty and white, and a Description change is raised for
            // any line that differed.
            Line1 = new TextInput(false, "", TextColor.GmTextColors.White);
            Line2 = new TextInput(false, "", TextColor.GmTextColors.White);
            Line3 = new TextInput(false, "", TextColor.GmTextColors.White);
            Line4 = new TextInput(false, "", TextColor.GmTextColors.White);
            Line5 = new TextInput(false, "", TextColor.GmTextColors.White);
        }

        /// <summary>
        /// Engine function that transfers text line(s) from an instance to gui controls.
        /// </summary>
        public override void UpdateGuiFromClass()
        {
            Global.menuSequences.Text.CheckLine1.IsChecked = Line1.selected;
            Global.menuSequences.Text.CheckLine2.IsChecked = Line2.selected;
            Global.menuSequences.Text.CheckLine3.IsChecked = Line3.selected;
            Global.menuSequences.Text.CheckLine4.IsChecked = Line4.selected;
            Global.menuSequences.Text.CheckLine5.IsChecked = Line5.selected;

            Global.menuSequences.Text.TextLine1.Text = Line1.text;
            Global.menuSequences.Text.TextLine2.Text = Line2.text;
            Global.menuSequences.Text.TextLine3.Text = Line3.text;
            Global.menuSequences.Text.TextLine4.Text = Line4.text;
            Global.menuSequences.Text.TextLine5.Text = Line5.text;

            Global.menuSequences.Text.ColorLine1.SelectedValue = Line1.keyColor;
            Global.menuSequences.Text.ColorLine2.SelectedValue = Line2.keyColor;
            Global.menuSequences.Text.ColorLine3.SelectedValue = Line3.keyColor;
            Global.menuSequences.Text.ColorLine4.SelectedValue = Line4.keyColor;
            Global.menuSequences.Text.ColorLine5.SelectedValue = Line5.keyColor;
        }

        public override void UpdateClassFromGui()
        {
            // When no value path is set on the first colour box, the GUI is treated as not ready,
            // and no line is copied.
            if (string.IsNullOrEmpty(Global.menuSequences.Text.ColorLine1.SelectedValuePath))
                return;

            // copy gui values

            this.Line1 = new TextInput(Global.menuSequences.Text.CheckLine1.IsChecked.Value, 
                                        Global.menuSequences.Text.TextLine1.Text, 
                                        (TextColor.GmTextColors)Global.menuSequences.Text.ColorLine1.SelectedValue);
            // IsChecked.Value throws if a checkbox is null, and the cast throws if no colour is
            // selected.
            this.Line2 = new TextInput(Global.menuSequences.Text.CheckLine2.IsChecked.Value, 
                                        Global.menuSequences.Text.TextLine2.Text,
                                        (TextColor.GmTextColors)Global.menuSequences.Text.ColorLine2.SelectedValue);
            this.Line3 = new TextInput(Global.menuSequences.Text.CheckLine3.IsChecked.Value, 
                                        Global.menuSequences.Text.TextLine3.Text,
                                        (TextColor.GmTextColors)Global.menuSequences.Text.ColorLine3.SelectedValue);
            this.Line4 = new TextInput(Global.menuSequences.Text.CheckLine4.IsChecked.Value, 
                                        Global.menuSequences.Text.TextLine4.Text,
                                        (TextColor.GmTextColors)Global.menuSequences.Text.ColorLine4.SelectedValue);
            this.Line5 = new TextInput(Global.menuSequences.Text.CheckLine5.IsChecked.Value, 
                                        Global.menuSequences.Text.TextLine5.Text,
                                        (TextColor.GmTextColors)Global.menuSequences.Text.ColorLine5.SelectedValue);
        }
    }
}
