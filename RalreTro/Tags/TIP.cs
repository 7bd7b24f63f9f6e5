using System.Xml.Linq;

namespace RalreTro.Tags {
  /// <summary>
  /// Class for tag &lt;TIP&gt;	TIP-Element	Tightening Identification
  /// </summary>
  public class TIP : VxTag {
    /// <summary>
    /// ctor for parsing
    /// </summary>
    public TIP() { }

    public override bool Parse(XElement xe) {
      // Every child element is parsed and added as it is; no field is extracted.
      VxParse.GetAllChilds(xe, AddElement);
      return true;
    }
  }

}
