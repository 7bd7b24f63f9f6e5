/*
 * Represents the If, Else and EndIf markers that structure a sequence, with a subtype such as
 * Pass, Fail or a key name that qualifies an If. Its description is built from two lookup tables:
 * one holds localization keys, and the other mixes keys with literal text. It exchanges its state
 * with the Condition radio buttons of the sequence editor and sends nothing to a tool, since both
 * send methods return false.
 */
using SolteLor;
using MyDebug;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using OpenProtocolInterpreter;

namespace GuideMaster
{
    [Serializable]
    public class SE_Condition : SequenceElement
    {
        public enum ConditionType
        {
            If,
            Else,
            EndIf
        }

        private ConditionType condType;
        private ConditionSubType condSubType;

        /// <summary>
        /// Localization keys for the three condition types, looked up by GetConditionTypeString.
        /// </summary>
        Dictionary<ConditionType, string> conditionTypes = new Dictionary<ConditionType, string>()
        {
            {ConditionType.If, "Sequences_Condition_If" },
            {ConditionType.Else, "Sequences_Condition_Else" },
            {ConditionType.EndIf, "Sequences_Condition_EndIf" }
        };

        /// <summary>
        /// Entries starting with "Sequences_Condition_" are localization keys, and the others are
        /// shown as written. The Pass and Fail entries come from Synonym and are refreshed in
        /// GetDescription.
        /// </summary>
        Dictionary<ConditionSubType, string> conditionSubTypes = new Dictionary<ConditionSubType, string>()
        {
            {ConditionSubType.Pass, Synonym.PassValue },
            {ConditionSubType.Fail, Synonym.FailValue },
            {ConditionSubType.Low, "Low" },
            {ConditionSubType.High, "High" },
            {ConditionSubType.Ok, "OK" },
            {ConditionSubType.Home, "HOME" },
            {ConditionSubType.Menu, "MENU" },
            {ConditionSubType.Tare, "TARE" },
            {ConditionSubType.Timeout, "Sequences_Condition_Timeout" },
            {ConditionSubType.Fixed, "Sequences_Condition_Fixed" }
        };
        private string GetConditionTypeString(ConditionType type, string language)
        {
            return Global.GetLocL(conditionTypes[type], language);
        }
        /// <summary>
        /// Passes only values with the "Sequences_Condition_" prefix through Global.GetLocL; for
        /// example, Home yields "HOME" unchanged while Timeout is localized. A subtype missing from
        /// the table throws KeyNotFoundException.
        /// </summary>
        private string GetConditionSubTypeString(ConditionSubType type, string language)
        {
            string localizationCode = conditionSubTypes[type];
            if (localizationCode.StartsWith("Sequences_Condition_"))
                return Global.GetLocL(localizationCode, language);
            else
                return localizationCode;
        }

        /// <summary>
        /// Changes raise "Description" because the description text is built from both properties.
        /// </summary>
        public ConditionType CondType
        {
            get { return condType; }
            set
            {
                if (value != condType)
                {
                    condType = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public ConditionSubType CondSubType
        {
            get { return condSubType; }
            set
            {
                if (value != condSubType)
                {
                    condSubType = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public SE_Condition()
        {
            ElementType = SequenceElementType.Condition;
        }

        /// <summary>
        /// Writes the backing fields directly, so no Description change is raised during
        /// construction.
        /// </summary>
        public SE_Condition(ConditionType type, ConditionSubType subType) : this()
        {
            condType = type;
            condSubType = subType;
        }

        /// <summary>
        /// The Pass and Fail entries are re-read from Synonym on every call, so the description
        /// uses the current synonym values rather than those held when the instance was created.
        /// Only an If gets its subtype appended, for example "If" followed by "HOME"; Else and
        /// EndIf show the type alone.
        /// </summary>
        public override string GetDescription(string language = null)
        {
            MyDbg.WriteLine("GetDescription");
            conditionSubTypes[ConditionSubType.Pass] = Synonym.PassValue;
            conditionSubTypes[ConditionSubType.Fail] = Synonym.FailValue;

            string description = GetConditionTypeString(CondType, language);
            if (CondType == ConditionType.If)
            {
                description += " " + GetConditionSubTypeString(CondSubType, language);
            }
            return description;
        }

        // implementation of base class

        public override bool SendViaCmd(GmTool tool, bool waitForResult = true)
        {
            // do nothing
            return false;
        }

        /// <summary>
        /// Reports false to the caller, as SendViaCmd does.
        /// </summary>
        public override bool SendViaOpenProtocol(Connection connection, GmTool tool, bool waitForResult = true)
        {
            // do nothing
            return false;
        }

        /// <summary>
        /// Sets If with subtype Fail through the fields, bypassing the setters, so bound views
        /// receive no Description change.
        /// </summary>
        public override void SetToDefault()
        {
            condType = ConditionType.If;
            condSubType = ConditionSubType.Fail;
        }

        public override void UpdateGuiFromClass()
        {
            switch (CondType)
            {
                case ConditionType.If:
                    Global.menuSequences.Condition.RadioIf.IsChecked = true;
                    // Only an If selects a subtype radio button. Low and High have no case here,
                    // so for those the subtype buttons keep their previous state.
                    switch (CondSubType)
                    {
                        case ConditionSubType.Pass:
                            Global.menuSequences.Condition.RadioPass.IsChecked = true;
                            break;
                        case ConditionSubType.Fail:
                            Global.menuSequences.Condition.RadioFail.IsChecked = true;
                            break;
                        case ConditionSubType.Fixed:
                            Global.menuSequences.Condition.RadioFixed.IsChecked = true;
                            break;
                        case ConditionSubType.Ok:
                            Global.menuSequences.Condition.RadioOK.IsChecked = true;
                            break;
                        case ConditionSubType.Home:
                            Global.menuSequences.Condition.RadioHOME.IsChecked = true;
                            break;
                        case ConditionSubType.Menu:
                            Global.menuSequences.Condition.RadioMENU.IsChecked = true;
                            break;
                        case ConditionSubType.Tare:
                            Global.menuSequences.Condition.RadioTARE.IsChecked = true;
                            break;
                        case ConditionSubType.Timeout:
                            Global.menuSequences.Condition.RadioTimeout.IsChecked = true;
                            break;
                    }
                    break;
                case ConditionType.Else:
                    Global.menuSequences.Condition.RadioElse.IsChecked = true;
                    break;
                case ConditionType.EndIf:
                    Global.menuSequences.Condition.RadioEndIf.IsChecked = true;
                    break;
            }
        }

        public override void UpdateClassFromGui()
        {
            // The subtype is read only when If is checked, and the first checked subtype button
            // wins. For Else and EndIf the stored subtype is left as it was, and if no type button
            // is checked, nothing changes.
            if (Global.menuSequences.Condition.RadioIf.IsChecked.Value)
            {
                CondType = ConditionType.If;
                if (Global.menuSequences.Condition.RadioPass.IsChecked.Value)
                    CondSubType = ConditionSubType.Pass;
                else if (Global.menuSequences.Condition.RadioFail.IsChecked.Value)
                    CondSubType = ConditionSubType.Fail;
                else if (Global.menuSequences.Condition.RadioFixed.IsChecked.Value)
                    CondSubType = ConditionSubType.Fixed;
                else if (Global.menuSequences.Condition.RadioOK.IsChecked.Value)
                    CondSubType = ConditionSubType.Ok;
                else if (Global.menuSequences.Condition.RadioHOME.IsChecked.Value)
                    CondSubType = ConditionSubType.Home;
                else if (Global.menuSequences.Condition.RadioMENU.IsChecked.Value)
                    CondSubType = ConditionSubType.Menu;
                else if (Global.menuSequences.Condition.RadioTARE.IsChecked.Value)
                    CondSubType = ConditionSubType.Tare;
                else if (Global.menuSequences.Condition.RadioTimeout.IsChecked.Value)
                    CondSubType = ConditionSubType.Timeout;
            }
            else if (Global.menuSequences.Condition.RadioElse.IsChecked.Value)
                CondType = ConditionType.Else;
            else if (Global.menuSequences.Condition.RadioEndIf.IsChecked.Value)
                CondType = ConditionType.EndIf;
        }
    }
}
