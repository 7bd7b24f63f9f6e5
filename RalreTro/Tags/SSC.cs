/*
 * Holds a status code tag as a 64-bit flag set whose decimal text stays in step with the flags:
 * setting SscValue rewrites StringValue, and Parse reads the element text as an unsigned number
 * and assigns it through that setter.
 */
using System;
using System.Xml.Linq;
using AlredorBasics;

namespace RalreTro.Tags {
  /// <summary>
  /// Class for tag &lt;SSC&gt;	Integer	System Status Code
  /// </summary>
  public class SSC : VxTag {
    public SSC() : this(SscBits.None) { }
    public SSC(SscBits bits) => SscValue = bits;

    [Flags]
    public enum SscBits : ulong {
      None = 0,
      LowerWmin = 1,
      LowerWmin_HigherMmax = 2,
      HigherMmax = 4,
      HigherMmax_HigherWmax = 8,
      HigherWmax = 16,
      LowerMmin_HigherWmax = 32,
      LowerMmin = 64,
      LowerMmin_LowerWmin = 128,

      // 2^20 is 1048576

      LowerTmin = 1048576,
      HigherTmin = 2097152,
      JointLoosened = 67108864,
      JointNotDone = 268435456,
      ManualNIO = 1073741824,
      SystemError = 2147483648,

      // 2^42 is 4398046511104

      LowerTGmin = 4398046511104,
      HigherTGmin = 8796093022208,
      LoosenedNotTightened = 70368744177664,
      TightenedNotLoosened = 140737488355328,
      JointNotFinished = 281474976710656,
      WrongTool = 562949953421312,
      TighteningTooFast = 1125899906842624,
      Rehit = 2251799813685248,
      InvalidIdData = 4503599627370496,
      ActionWhileLocked = 18014398509481984,
      GenericTighteningError = 1152921504606846976
    }

    private SscBits sscValue;
    /// <summary>
    /// Every assignment, including the one made by the constructors, refreshes StringValue; for
    /// example LowerWmin | HigherMmax (1 | 4) is written as "5".
    /// </summary>
    public SscBits SscValue { get => sscValue; set { sscValue = value; StringValue = ((ulong)value).ToString(); } }

    public override bool Parse(XElement xe) {
      base.Parse(xe);
      // Going through the setter rewrites StringValue as the decimal form of the parsed number.
      SscValue = (SscBits)Parser.ParseUlong(xe.Value);
      return true;
    }

    /// <summary>
    /// Flags formatting lists the set member names, so 5 prints as "LowerWmin, HigherMmax".
    /// </summary>
    public override string ToString() => $"{Name}: {SscValue}";
  }
}
