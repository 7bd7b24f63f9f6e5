/*
 * Gathers the shared enums, lookup tables, version numbers, file names and default option values
 * of the controller core in one static class. The enums give names to protocol and system codes.
 * Two dictionaries map tightening types and torque units to display or command text. The file-name
 * constants are joined to the data path elsewhere by loadSave.GetFullName. Several enums carry
 * alias members that share a value with an earlier member, so the two names are interchangeable
 * when parsing or comparing.
 */
using System;
using System.Collections.Generic;

namespace ControllerCore766
{
    public static class Constants
    {
        public enum ControllerSystem
        {
            Unknown = 0,
            v1 = 1,
            v2 = 2,
            v3 = 3,
            v4 = 4,
        }
        /// <summary>
        /// Flag values are powers of two so they can be combined with |, e.g. Linux | Computer |
        /// System64 gives 4 + 8 + 64 = 76; the alias members below reuse existing bits, so ToString
        /// on such a value may show either name.
        /// </summary>
        [Flags]
        public enum SystemIdentifier
        {
            Unknown = 0,
            IsIdentifier = 1,
            Windows = 2,
            Linux = 4,
            Computer = 8,
            Controller = 16,
            System32 = 32,
            System64 = 64,
            // names used by GuideMaster (MID 0002 system type)
            PcOrHw = IsIdentifier,
            Generic = Controller,
            Bit64 = System64,
            // hardware variants GuideMaster only masks out; their bits are not in the repository,
            // these are the next free ones
            RaspberryPi = 128,
            Guideline = 256,
            Apex = 512,
            Hmi1Core = 1024,
        }
        public const int mid0240_SpecialStationId = 77;
        public enum Mid0240_Types
        {
            ObbetixCmd = 50, //Additional protocol commands
            CsvLine = 51,       //Sending a Standard Data Set as CSV-String
            GetMac = 52,        //always returns own MAC-Address
            ControllerCmd = 53,      //Request or Set System Data
        }
        /// <summary>
        /// Members have no explicit values, so they number by position from Test = 0 up to SetPower
        /// = 10; inserting or reordering a member changes the numbers of all later ones.
        /// </summary>
        public enum ControllerCmd
        {
            Test,
            DisableSave,
            EnableSave,
            Quit,
            PowerOff,
            SaveFile,
            ExecuteFile,
            SetControllerName,
            Reboot,
            SetZone,
            SetPower,
        }
        public enum OldSystemSoftware
        {
            Unknown = 0,
            Windows32 = 132,
            Windows64 = 164,
            Linux32 = 232,
            Linux64 = 264,
        }
        public enum OldSystemHardware
        {
            Unknown = 0,
            Computer = 100,
            Controller = 200,
        }
        public enum MeasuringMode
        {
            Invalid = 0,
            Track = 1,
            Peak = 2,
            Click = 3,
            /// <summary>
            /// Same value as Invalid, so both names compare equal and either one parses to 0.
            /// </summary>
            Undefined = Invalid,    // name used by TalriZo
        }

        public enum TighteningType
        {
            JNT = 0,
            JNA = 1,
            JTA = 2,
            JAT = 3,
        }
        /// <summary>
        /// Has an entry for every TighteningType member, so the indexer succeeds for any defined
        /// type; the field is not readonly, so other code can reassign or edit it.
        /// </summary>
        public static Dictionary<TighteningType, string> tighteningTypeNames = new Dictionary<TighteningType, string>()
        {
            { TighteningType.JNT, "torque only" },
            { TighteningType.JNA, "angle only" },
            { TighteningType.JTA, "torque + angle" },
            { TighteningType.JAT, "angle + torque" },
        };
        public enum Mid12Command
        {
            AutoRetighten = -10,
            AddOk = -11,
            Retries = -12,
            Timeout = -13,
            WatchDog = -14,
            Unit = -15,
            BaseStationZone = -16,
            BaseStationPower = -17,
            BatchSize0Endless = -18,
            BatchSize0Inf = BatchSize0Endless,   // name used by GuideMaster
        }
        public enum Units
        {
            Nm = 0,         //Newton meters  = Msystem: Metric,    Unit of force: Newton,     Unit of distance: meter
            lbf_in = 1,     //in(poundforce) = Msystem: Inch/Pound,Unit of force: poundforce,Unit of distance: inch
            lbf_ft = 2,     //ft(poundforce) = Msystem: Inch/Pound,Unit of force: poundforce,Unit of distance: feet
            /// <summary>
            /// Looking up Unknown in unitCmdList or unitCmdListGui with the indexer throws
            /// KeyNotFoundException, so use TryGetValue or check for it first.
            /// </summary>
            Unknown = -1,   //no unit given (GuideMaster's controller tool list); has no entry in the tables below
        }
        /// <summary>
        /// Plain-text unit names with spaces between parts; unitCmdListGui holds the same three
        /// keys with a middle dot instead, e.g. lbf_ft maps to "ft lb" here and "ft·lb" there.
        /// </summary>
        public static Dictionary<Units, string> unitCmdList = new Dictionary<Units, string>()
        {
            { Units.Nm, "Nm" },
            { Units.lbf_in, "in lb" },
            { Units.lbf_ft, "ft lb" },
        };
        public static Dictionary<Units, string> unitCmdListGui = new Dictionary<Units, string>()
        {
            { Units.Nm, "N·m" },
            { Units.lbf_in, "in·lb" },
            { Units.lbf_ft, "ft·lb" },
        };
        public enum WatchDogLevel
        {
            Off = 0,
            BaseStation = 1,
        }
        public enum AlarmType
        {
            None = 0,
            Init = 1,
            NoNetwork = 2,
            NoBaseStation = 3,
            NoToolReply = 4,
            NoLicense = 5,
        }
        public const int version = 0;
        public const int revision = 1;
        public const int subrevision = 0;
        public const int totalVersion = 1000;

        /// <summary>
        /// Neither path starts with a drive letter or separator, so both are relative as written;
        /// the controller path is a subfolder of the first.
        /// </summary>
        public const string xmlPathWindowsObbetix = @"ProgramData\OBBETIX";
        public const string xmlPathWindowsController = @"ProgramData\OBBETIX\Controller766";

        public const string toolListFileName = "toollist.xml";
        public const string jobListFileName = "joblist.xml";
        public const string jointListFileName = "jointlist.xml";
        public const string optionsFileName = "options.xml";
        public const string statusFileName = "status.xml";
        public const string infosFileName = "infos.xml";
        public const string csvFileName = "upload.csv";

        //Default Option-values:
        public const bool defaultAdditionalOKinMID0062 = false;
        public const int defaultSendGetRetries = 1;
        public const int defaultTimeout = 1500;
        public const bool defaultAutoReTighten = false;
        public const WatchDogLevel defaultWatchDog = WatchDogLevel.Off;
        public const Units defaultUnit = Units.Nm;
        public const bool defaultBatchSize0IsInfinite = false;
        public const int defaultOldTightenings = 0;
        public const int defaultPortNumber = 4545;
        public const int commandPortNumber = 4544;
    }
}
