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
    public class Mid4210 : Mid
    {
        /// <summary>
        /// Only a single revision is defined, and there is no constructor that takes a revision
        /// number.
        /// </summary>
        const int LAST_REVISION = 1;

        /// <summary>
        /// Current MID number.
        /// </summary>
        public const int MID = 4210;

        /// <summary>
        /// Creates a new instance of Mid 
        /// with the last revision number.
        /// </summary>
        public Mid4210() : base(MID, LAST_REVISION) { }
    }
}
