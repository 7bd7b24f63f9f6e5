using System.Xml.Linq;

namespace RalreTro.Tags {
  /// <summary>
  /// Class for tag &lt;PRO&gt;	PRO-Element	Processdata
  /// </summary>
  public class PRO : VxTag {
    /// <summary>
    /// ctor for parsing
    /// </summary>
    public PRO() { }

    public override bool Parse(XElement xe) {
      // Every child element is parsed and added as it is; no field is extracted.
      VxParse.GetAllChilds(xe, AddElement);
      return true;
    }
  }

}
