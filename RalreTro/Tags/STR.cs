using System.Xml.Linq;

namespace RalreTro.Tags {
  /// <summary>
  /// Class for tag &lt;STR&gt;	STR-Element	Access
  /// </summary>
  public class STR : VxTag {
    public STR() { }
    public STR(bool unlocked) : this(unlocked, 0) { }
    /// <summary>
    /// Channel 0 means no channel, so the KNR element is omitted.
    /// </summary>
    public STR(bool unlocked, int channel) {
      AddElement(new VAL(unlocked));
      if(channel != 0) AddElement(new KNR(channel));
    }
    public override bool Parse(XElement xe) {
      VxParse.GetAllChilds(xe, AddElement);
      return true;
    }
  }
  /// <summary>
  /// Class for tag &lt;STS&gt;	STS-Element	Enable tightening and configuration
  /// </summary>
  public class STS : VxTag {
    public STS() { }

    public override bool Parse(XElement xe) {
      VxParse.GetAllChilds(xe, AddElement);
      return true;
    }
  }

}
