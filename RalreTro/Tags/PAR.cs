using System.Xml.Linq;

namespace RalreTro.Tags {
  /// <summary>
  /// Class for tag &lt;PAR&gt;	PAR-Element	Parameter Record
  /// </summary>
  public class PAR : VxTag {
    /// <summary>
    /// ctor for parsing
    /// </summary>
    public PAR() { }

    public override bool Parse(XElement xe) {
      // Every child element is parsed and added as it is; no field is extracted.
      VxParse.GetAllChilds(xe, AddElement);
      return true;
    }
  }

}
