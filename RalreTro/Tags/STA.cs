using System.Collections.Generic;

namespace RalreTro.Tags {
  /// <summary>
  /// Class for tag &lt;STA&gt;	Character string [..3 chars]	Step Status
  /// </summary>
  public class STA : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 3;

    /// <summary>
    /// ctor for parsing
    /// </summary>
    public STA() { }
    /// <summary>
    /// ctor with enum
    /// </summary>
    public STA(ScrewPointStatus status) : base(statusValues[status]) { }
    /// <summary>
    /// ctor with string
    /// </summary>
    public STA(string s) : base(s, MaxLen) { }

    public enum ScrewPointStatus {
      /// <summary>
      /// undefined, no value set
      /// </summary>
      Undefined = 0,
      /// <summary>
      /// IO, okay
      /// </summary>
      Okay = 1,
      /// <summary>
      /// NIO, not okay
      /// </summary>
      NotOkay = 2,
      /// <summary>
      /// LSN, screw point was loosened
      /// </summary>
      Loosened = 3,
      /// <summary>
      /// VNG, not done
      /// </summary>
      NotDone = 4,
      /// <summary>
      /// IMA, manually okay
      /// </summary>
      ManualOkay = 5,
      /// <summary>
      /// NMA, manually not okay
      /// </summary>
      ManualNotOkay = 6
    }

    /// <summary>
    /// The constructor indexes this map directly, so an enum value without an entry throws. All
    /// codes fit the 3-character MaxLen.
    /// </summary>
    private static readonly Dictionary<ScrewPointStatus, string> statusValues = new() { { ScrewPointStatus.Undefined, "" },
      { ScrewPointStatus.Okay, "IO" },
      { ScrewPointStatus.NotOkay, "NIO" },
      { ScrewPointStatus.Loosened, "LSN" },
      { ScrewPointStatus.NotDone, "VNG" },
      { ScrewPointStatus.ManualOkay, "IMA" },
      { ScrewPointStatus.ManualNotOkay, "NMA" } };
  }
}
