using OpenProtocolInterpreter;
using OpenProtocolInterpreter.Converters;
using System.Linq;
using System.Xml.Serialization;

namespace ControllerCore766.OpenProtocol
{
    //-----------------------------------------------------------//
    //        MID: Multi-Spindle Status Unsubscribe              //
    //                                                           //
    // Description: This MID is used to unsubscribe to the       //
    // Multi-Spindle status report from the controller.          //
    //-----------------------------------------------------------//

    /// <summary>
    /// This MID is used to unsubscribe to the Multi-Spindle
    /// status report from the controller.
    /// </summary>
    public class Mid4206 : Mid
    {
        /// <summary>
        /// Revision 2 is the default for the parameterless constructor; the other constructor lets
        /// a caller pick an earlier revision.
        /// </summary>
        const int LAST_REVISION = 2;

        /// <summary>
        /// Current MID number.
        /// </summary>
        public const int MID = 4206;

        /// <summary>
        /// Creates a new instance of Mid 
        /// with the last revision number.
        /// </summary>
        public Mid4206() : base(MID, LAST_REVISION) { }

        /// <summary>
        /// Creates a new instance of Mid
        /// with a custom revision.
        /// </summary>
        /// <param name="revision">Revision to use in the MID.</param>
        public Mid4206(int revision) : base(MID, revision) { }
    }
}
