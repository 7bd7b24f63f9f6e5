using System;
using System.Xml.Linq;

namespace RalreTro.Tags {
  /// <summary>
  /// Class for tag &lt;DAT&gt;	Date, yyyy-mm-dd [10 chars]	Date
  /// </summary>
  public class DAT : VxTag {
    public static string Format => "yyyy-MM-dd";

    /// <summary>
    /// Standard constructor
    /// </summary>
    public DAT() { }
    /// <summary>
    /// Constructing from DateTime
    /// </summary>
    public DAT(DateTime dt) : this(Convert(dt)) { }
    /// <summary>
    /// Constructing from string
    /// </summary>
    public DAT(string s) : base(s) { }
    /// <summary>
    /// The custom format with the current culture normally gives e.g. "2024-03-05" for 5 March
    /// 2024.
    /// </summary>
    private static string Convert(DateTime dt) => dt.ToString(Format) ?? "";
  }

  /// <summary>
  /// Class for tag &lt;SYN&gt;	SYN-Element	Synchronization
  /// </summary>
  public class SYN : VxTag {
    public DateTime Time => GetTimeFromTags();
    public SYN() { }
    public SYN(DateTime dt) {
      AddElement(new DAT(dt));
      AddElement(new TIM(dt));
    }
    public SYN(string dat, string tim) {
      AddElement(new DAT(dat));
      AddElement(new TIM(tim));
    }

    public override bool Parse(XElement xe) {
      VxParse.GetAllChilds(xe, AddElement);
      return true;
    }
  }

  /// <summary>
  /// Class for tag &lt;TIM&gt;	Time, hh:mm:ss [8/12 chars]	Time
  /// </summary>
  public class TIM : VxTag {
    public const string Format = "HH:mm:ss";
    public const string FormatMs = "HH:mm:ss.fff";
    /// <summary>
    /// Standard constructor
    /// </summary>
    public TIM() { }
    /// <summary>
    /// Constructing from DateTime
    /// </summary>
    public TIM(DateTime dt) : this(dt, false) { }
    /// <summary>
    /// Constructing from DateTime
    /// </summary>
    public TIM(DateTime dt, bool ms) : this(Convert(dt, ms)) { }
    /// <summary>
    /// Constructing from string
    /// </summary>
    public TIM(string s) : base(s) { }
    /// <summary>
    /// The ms flag adds milliseconds, e.g. "14:03:07" or "14:03:07.250", which gives the 8- or
    /// 12-character form.
    /// </summary>
    private static string Convert(DateTime dt, bool ms) => dt.ToString(ms ? FormatMs : Format) ?? "";
  }

}
