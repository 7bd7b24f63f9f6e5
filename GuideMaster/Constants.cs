/*
 * Holds fixed values the program reads directly: the version numbers and their formatted string,
 * controller version thresholds, window size limits, the data folder and file names for persisted
 * lists, size limits for lists, and command string tables. All members are const or static
 * readonly, so nothing here changes at run time.
 */
using System;

namespace GuideMaster
{
    public static class Constants
    {
        public const int version = 2;
        public const int revision = 0;
        public const int subrevision = 72;
        /// <summary>
        /// The three controller thresholds are plain integers: the required minimum is lower than
        /// the recommended one, and the custom MID threshold lies between them.
        /// </summary>
        public const Int32 minRequiredControllerTotalVersion = 1001007;
        public const Int32 minRecommandedControllerTotalVersion = 1003002;
        public const Int32 minCustomMidsAllowedVersion = 1003001;
        /// <summary>
        /// Built once when the type is initialized, because String.Format is not a constant
        /// expression; with the values above it yields "2.0.72".
        /// </summary>
        public static readonly string versionString = String.Format("{0}.{1}.{2}", version, revision, subrevision);

        public const string programName = "GuideMaster";
        public const SolteLor.ProgramVariants.Variants defaultProgramVariant = SolteLor.ProgramVariants.Variants.Obbetix;
        public const int minWindowWidth = 960;
        public const int minWindowHeight = 700;

        // relative path
        public const string pathPartProgramData = @"OBBETIX\GuideMaster";

        // relative path
        public const string pathPartDebug = @"debug";

        // fileNames
        public const string settingsFileName = @"settings.xml";
        /// <summary>
        /// These are bare file names; callers combine them with a folder, as
        /// ExecutionParamRepository.FullName does with parametersFileName and
        /// Global.dataFolderName.
        /// </summary>
        public const string gmToolListFileName = @"gmtoollist.xml";
        public const string gmTighteningListFileName = @"tighteninglist.xml";
        public const string sequenceListFileName = @"sequencelist.xml";
        public const string gmResultListXmlFileName = @"gmresultlist.xml";
        public const string gmResultListDatabaseFileName = @"gmresults.db";
        public const string parametersFileName = @"parameters.xml";
        public const string gmToolControllerListFileName = @"controllerlist.xml";
        public const string gmVxControllerListFileName = @"controllerlist_vx.xml";
        public const string gmJobListFileName = @"gmjoblist.xml";
        public const string gmAssistEntryListFileName = @"assistentrylist.xml";
        public const string pdfCertificateName = @"certificate.pdf";
        public const string settingsForAllUsersName = @"SettingsForAllUsers.txt";
        public const string dialogListFileName = @"dialogs.xml";
        public const string imageFolder = @"Images";
        public const string licenseFolder = @"Licenses";
        public const string historyFolderGlobalNetworkIps = @"GlobalNetworkIps.txt";
        public const string historyFolderGlobalNetworkPorts = @"GlobalNetworkPorts.txt";
        public const string historyFolderToolNetworkIps = @"ToolNetworkIps.txt";
        public const string historyFolderToolNetworkPorts = @"ToolNetworkPorts.txt";

        /// <summary>
        /// Bounds execution parameter ids to 0..5: ExecutionParamRepository passes 0 and
        /// maxExecutionParameters - 1 to its base, ExecutionParam rejects ids outside this range,
        /// and both GUI builders index six-entry column arrays by id, so raising it needs more
        /// columns as well.
        /// </summary>
        public const int maxExecutionParameters = 6;
        public const int maxLightTools = 3;
        public const int maxLightTightenings = 10;
        public const int maxLightSequences = 5;
        public const int maxLightElementsPerSequence = 10;

        public const int aesKeyLength = 16;
        /// <summary>
        /// Only the array reference is read-only; its elements can still be assigned.
        /// </summary>
        public static readonly String[] wrenchCommands = { "BAT", "BEP", "CLK", "CLR", "FLS,R,1", "FLS,R,B,1", "IDN", "LCK", "MMV", "MOD", "MSG", "MSG,3,1,Obbetix", "RDP", "RTC", "SNR", "TSTHello World", "UCK", "UNT", "VER" };
        public static readonly string[] commandsRfModule = { "^" };
    }
}
