using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AlredorBasics;

namespace RalreTro.Tags {
  /// <summary>
  /// Class for tag &lt;NAM&gt;	Character string [..6 chars]	Nominal value / name
  /// </summary>
  public class NAM : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 6;

    /// <summary>
    /// ctor for parsing
    /// </summary>
    public NAM() { }
    /// <summary>
    /// ctor with enum
    /// </summary>
    public NAM(Label label) : this(labelNames[label]) => LabelValue = label;
    /// <summary>
    /// internal ctor with string
    /// </summary>
    private NAM(string s) : base(s, MaxLen) { }


    // this is a subset of all possible parameter set values!
    public enum Label {
      Unknown = -1,
      None = 0,
      TorqueTarget = 1, // MA
      TorqueThreshold = 2, // MS
      TorqueValue = 3, // MI
      TorqueMax = 4, // M+
      TorqueMin = 5, // M-
      AngleTarget = 6, // WA
      AngleValue = 7, // WI
      AngleMax = 8, // W+
      AngleMin = 9, // W-
    }
    /// <summary>
    /// The label, this value represents. Only with valid XML
    /// </summary>
    public Label LabelValue { get; set; }
    /// <summary>
    /// returns the unit of a label
    /// </summary>
    public static UNT.Unit GetUnitFromLabel(Label label) {
      // Labels missing from the dictionary yield Unit.None rather than throwing.
      if(!labelNames.TryGetValue(label, out var id)) return UNT.Unit.None;
      // The first letter of the label code selects the unit, e.g. "MA" -> "M" -> NewtonMeter and
      // "W-" -> "W" -> Angle.
      id = id.Left(1);
      if(!units.TryGetValue(id, out var val)) return UNT.Unit.None;
      return val;
    }
    private static readonly Dictionary<Label, string> labelNames = new() { { Label.Unknown, "?"},
      { Label.None, "" },
      { Label.TorqueTarget, "MA" },
      { Label.TorqueThreshold, "MS" },
      { Label.TorqueValue, "MI" },
      { Label.TorqueMax, "M+" },
      { Label.TorqueMin, "M-" },
      { Label.AngleTarget, "WA" },
      { Label.AngleValue, "WI" },
      { Label.AngleMax, "W+" },
      { Label.AngleMin, "W-" } };


    /// <summary>
    /// Keys are the first characters of label codes. "t" and "p" have no matching label yet, so
    /// they are only reached if such labels are added.
    /// </summary>
    private static readonly Dictionary<string, UNT.Unit> units = new() { { "M", UNT.Unit.NewtonMeter },
      { "W", UNT.Unit.Angle },
      { "t", UNT.Unit.MilliSeconds },
      { "p", UNT.Unit.Pressure } };

    public override bool Parse(XElement xe) {
      base.Parse(xe);
      // An unmatched string gives the default KeyValuePair, whose Key is 0, so unknown text parses
      // as Label.None and not Label.Unknown.
      LabelValue = labelNames.FirstOrDefault(x => x.Value == StringValue).Key;
      return true;
    }
  }
}
