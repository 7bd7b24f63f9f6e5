using System.Collections.Generic;

namespace RalreTro.Tags {
  /// <summary>
  /// Class for tag &lt;PAP&gt;	Character string [..3 chars]	Tightening method
  /// </summary>
  public class PAP : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 3;

    /// <summary>
    /// ctor for parsing
    /// </summary>
    public PAP() { }
    /// <summary>
    /// ctor with enum
    /// </summary>
    public PAP(TighteningMethod method) : base(methodNames[method]) { }
    /// <summary>
    /// ctor with string
    /// </summary>
    public PAP(string s) : base(s, MaxLen) { }


    public enum TighteningMethod {
      /// <summary>
      /// undefined, no value set
      /// </summary>
      Undefined = 0,
      /// <summary>
      /// AD, torque tightening to defined moment
      /// </summary>
      Torque = 1,
      /// <summary>
      /// AW, angle tightening to defined angle
      /// </summary>
      Angle = 2,
      /// <summary>
      /// ADW, combination of torque and angle
      /// </summary>
      TorqueAngle = 3,
      /// <summary>
      /// AF, grooving
      /// </summary>
      Grooving = 4,
      /// <summary>
      /// AZ, waiting time
      /// </summary>
      Waiting = 5,
      /// <summary>
      /// AX, shutdown
      /// </summary>
      Shutdown = 6
    }

    /// <summary>
    /// The constructor indexes this map directly, so an enum value without an entry throws
    /// KeyNotFoundException. Codes such as "ADW" must stay within MaxLen of 3.
    /// </summary>
    private static readonly Dictionary<TighteningMethod, string> methodNames = new() { { TighteningMethod.Undefined, ""},
      { TighteningMethod.Torque, "AD" },
      { TighteningMethod.Angle, "AW" },
      { TighteningMethod.TorqueAngle, "ADW" },
      { TighteningMethod.Grooving, "AF" },
      { TighteningMethod.Waiting, "AZ" },
      { TighteningMethod.Shutdown, "AX"} };
  }
}
