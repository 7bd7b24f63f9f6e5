using System.Collections.Generic;
using RalreTro.Tags;

namespace RalreTro
    {
    /// <summary>
    /// Code tables of the ERR and MSG tags and the hook that hands device info (SNR, VEN, VNR, SBZ)
    /// to the main program.
    /// </summary>
    public static class VxGlobal
        {
        /// <summary>
        /// class of an error or message (ECL, MCL)
        /// </summary>
        public enum ErrorClass
            {
            Message_General = 0,
            }

        /// <summary>
        /// error code of this side (ERC)
        /// </summary>
        public enum StwErrorCode
            {
            noCode = 0,
            }

        /// <summary>
        /// message code of this side (MGC)
        /// </summary>
        public enum StwMessageCode
            {
            noCode = 0,
            }

        private static readonly Dictionary<StwErrorCode, string> errorTexts = new Dictionary<StwErrorCode, string>
            {
                {StwErrorCode.noCode, "no error"},
            };

        private static readonly Dictionary<StwMessageCode, string> messageTexts = new Dictionary<StwMessageCode, string>
            {
                {StwMessageCode.noCode, "no message"},
            };

        /// <summary>
        /// set by the main program; gets every tag that notifies (SNR, VEN, VNR, SBZ)
        /// </summary>
        public static DelegateVxTag notifyMain;

        //--------------------------------------------------------------------------------------------

        /// <summary>
        /// text for an error code, at most 64 characters; an unknown code gives its number
        /// </summary>
        public static string GetStwErrorText( StwErrorCode code )
            => errorTexts.TryGetValue( code, out string text ) ? text : $"error {(int)code}";

        /// <summary>
        /// text for a message code, at most 64 characters; an unknown code gives its number
        /// </summary>
        public static string GetStwMessageText( StwMessageCode code )
            => messageTexts.TryGetValue( code, out string text ) ? text : $"message {(int)code}";

        /// <summary>
        /// hands the tag to the main program, if it has set notifyMain
        /// </summary>
        public static void NotifyMain( VxTag tag )
            {
            notifyMain?.Invoke( tag );
            }
        }
    }
