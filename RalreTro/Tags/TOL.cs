using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using MyDebug;
using AlredorBasics;

namespace RalreTro.Tags {
  /// <summary>
  /// Class for tag &lt;TOL&gt;	TOL-Element	Assumption of tightening or configuration
  /// </summary>
  public class TOL : VxTag {
    public bool Released { get; set; }
    public bool Force { get; set; }
    public int Channel { get; set; }
    public TOL() { }
    /// <summary>
    /// Channel -1 is passed; KNR.IsValid decides whether a KNR child is written.
    /// </summary>
    public TOL(bool unlocked) : this(unlocked, -1) { }
    public TOL(bool unlocked, int channel) {
      Released = unlocked;
      Channel = channel;
      AddElement(new VAL(unlocked));
      if(KNR.IsValid(channel)) AddElement(new KNR(channel));
    }
    public TOL(bool unlocked, int channel, bool force) {
      Released = unlocked;
      Channel = channel;
      Force = force;
      // Force is sent as VAL "2" in place of the boolean, so forcing overrides the unlocked
      // argument in the output while Released keeps that argument.
      if(force)
        AddElement(new VAL(2));
      else
        AddElement(new VAL(unlocked));
      if(KNR.IsValid(channel)) AddElement(new KNR(channel));
    }

    public override bool Parse(XElement tolElement) {
      VxParse.GetAllChilds(tolElement, CalledForEveryChild);
      return true;
    }
    private void CalledForEveryChild(VxTag tag) {
      var str = tag.StringValue;
      switch(tag.Name) {
        case "VAL":
          // "2" means forced release. It counts as released even if the boolean parse of "2" is
          // false, which is why Force is ORed in.
          Force = str == "2";
          Released = Parser.ParseBoolInt(str) | Force;
          // A normalized VAL holding only the boolean is stored, so a received "2" is re-emitted
          // as "1".
          AddElement(new VAL(Released));
          break;
        case "KNR":
          // The raw KNR child is replaced by a new one built from the parsed channel number.
          Channel = Parser.ParseInt(str);
          AddElement(new KNR(Channel));
          break;
      }
    }

    public override string GetVars() => $"Released:{Released}, Channel:{Channel}";
  }
  /// <summary>
  /// Class for tag &lt;UCN&gt; Boolean	Upload customer name
  /// </summary>
  public class UCN : VxTagBool {
    public UCN() { }
    public UCN(bool b) : base(b) { }
  }
  /// <summary>
  /// Class for tag &lt;UDR&gt;	UDR-Element
  /// </summary>
  public class UDR : VxTag {
    /// <summary>
    /// Counts only the requests that were added, because the constructor skips flags that are null
    /// or false.
    /// </summary>
    public int RequestCount => elementList.Count;
    public UDR() { }
    public UDR(bool? uwi = null, bool? usi = null, bool? upi = null, bool? ugi = null, bool? ucn = null,
        bool? uid = null, bool? urs = null, bool? ust = null, bool? unt = null) {
      // Only true flags produce a child. Passing false is the same as omitting the flag, so an
      // explicit false is never sent.
      if(uwi == true) AddElement(new UWI(true));
      if(usi == true) AddElement(new USI(true));
      if(upi == true) AddElement(new UPI(true));
      if(ugi == true) AddElement(new UGI(true));
      if(ucn == true) AddElement(new UCN(true));
      if(uid == true) AddElement(new UID(true));
      if(urs == true) AddElement(new URS(true));
      if(ust == true) AddElement(new UST(true));
      if(unt == true) AddElement(new UNT(true));
    }

    public override bool Parse(XElement xe) {
      VxParse.GetAllChilds(xe, AddElement);
      return true;
    }
  }
  /// <summary>
  /// Class for tag &lt;UGI&gt; Boolean	Upload component
  /// </summary>
  public class UGI : VxTagBool {
    public UGI() { }
    public UGI(bool b) : base(b) { }
  }
  /// <summary>
  /// Class for tag &lt;UID&gt; Boolean	Upload screw case ID
  /// </summary>
  public class UID : VxTagBool {
    public UID() { }
    public UID(bool b) : base(b) { }
  }
  /// <summary>
  /// Class for tag &lt;UPI&gt; Boolean	Upload screw case name
  /// </summary>
  public class UPI : VxTagBool {
    public UPI() { }
    public UPI(bool b) : base(b) { }
  }
  /// <summary>
  /// Class for tag &lt;URS&gt; Boolean	Upload serial number
  /// </summary>
  public class URS : VxTagBool {
    public URS() { }
    public URS(bool b) : base(b) { }
  }
  /// <summary>
  /// Class for tag &lt;USI&gt; Boolean	Upload program-dependent subline IO-NIO value
  /// </summary>
  public class USI : VxTagBool {
    public USI() { }
    public USI(bool b) : base(b) { }
  }
  /// <summary>
  /// Class for tag &lt;UST&gt; Boolean
  /// </summary>
  public class UST : VxTagBool {
    public UST() { }
    public UST(bool b) : base(b) { }
  }
  /// <summary>
  /// Class for tag &lt;UWI&gt; Boolean	Upload warning
  /// </summary>
  public class UWI : VxTagBool {
    public UWI() { }
    public UWI(bool b) : base(b) { }
  }
  /// <summary>
  /// Class for tag &lt;UNT&gt; Character string	Unit Status
  /// </summary>
  public class UNT : VxTag {
    /// <summary>
    /// technical maximum length, that of the longest unit name ("Nm/Grad")
    /// </summary>
    public const int MaxLen = 7;

    public bool? BoolValue { get; set; }
    public Unit? UnitValue { get; set; }

    public enum Unit {
      None = 0,
      NewtonMeter = 1,
      Angle = 2,
      MilliSeconds = 3,
      Speed = 4,
      Current = 5,
      Frequency = 6,
      Pressure = 7,
      Gradient = 8
    };

    public UNT() { }
    public UNT(bool b) : base(b ? "1" : "0") => BoolValue = b;
    /// <summary>
    /// The map is indexed directly, so every Unit member needs an entry here.
    /// </summary>
    public UNT(Unit unit) : this(unitNames[unit]) => UnitValue = unit;

    /// <summary>
    /// internal ctor for auto gen classes
    /// </summary>
    private UNT(string s) : base(s, MaxLen) { }

    private static readonly Dictionary<Unit, string> unitNames = new() { { Unit.None, "keine"},
      { Unit.NewtonMeter , "Nm" },
      { Unit.Angle, "Grad" },
      { Unit.MilliSeconds, "ms" },
      { Unit.Speed, "min-1" },
      { Unit.Current, "A" },
      { Unit.Frequency, "Hz" },
      { Unit.Pressure, "mBar" },
      { Unit.Gradient, "Nm/Grad" } };

    private static readonly Dictionary<Unit, int> unitDecimals = new() { { Unit.None, 0 },
      { Unit.NewtonMeter , 2 },
      { Unit.Angle, 1 },
      { Unit.MilliSeconds, 0 },
      { Unit.Speed, 0 },
      { Unit.Current, 3 },
      { Unit.Frequency, 0 },
      { Unit.Pressure, 0 },
      { Unit.Gradient, 4 } };

    public static int GetDecimals(Unit unit) => unitDecimals[unit];

    public override bool Parse(XElement xe) {
      // The parent decides the meaning: under MAR the text is a unit name, otherwise a 0/1 flag. A
      // parentless element makes Parent null, and the name check then throws.
      var parent = xe.Parent;
      base.Parse(xe);
      if(parent.Name == "MAR") {
        // An unknown unit name gives the default key, Unit.None.
        UnitValue = unitNames.FirstOrDefault(x => x.Value == StringValue).Key;
      } else {
        BoolValue = Parser.ParseBoolInt(StringValue);
      }
      return true;
    }
  }


  /// <summary>
  /// Class for tag &lt;VAL&gt;	Number [..6 chars]	Value
  /// </summary>
  public class VAL : VxTag {

    public bool? BoolValue { get; set; }
    public double? DoubleValue { get; set; }
    public VAL() { }
    public VAL(bool b) : base(b ? "1" : "0") => BoolValue = b;
    /// <summary>
    /// This uses the invariant culture, so the decimal separator is always a point, as in the
    /// decimals overload.
    /// </summary>
    public VAL(double value) : base(value.ToString(System.Globalization.CultureInfo.InvariantCulture)) => DoubleValue = value;
    /// <summary>
    /// The value is written with a fixed number of decimals, e.g. 12.5 with 2 decimals gives
    /// "12.50".
    /// </summary>
    public VAL(double value, int decimals) :
        base(value.ToString($"F{decimals}", System.Globalization.CultureInfo.InvariantCulture)) => DoubleValue = value;

    public override bool Parse(XElement xe) {
      var parent = xe.Parent;
      base.Parse(xe);
      // Under MAR the text is a measured number, otherwise a 0/1 flag. Only one of DoubleValue and
      // BoolValue is set.
      if(parent.Name == "MAR") {
        DoubleValue = Parser.ParseDouble(StringValue);
      } else {
        BoolValue = Parser.ParseBoolInt(StringValue);
      }
      return true;
    }
  }
}
