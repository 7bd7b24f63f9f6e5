namespace RalreTro.Tags {

  /// <summary>
  /// Class for tag &lt;CNR&gt;	Character string [..32 chars]	Customer name
  /// </summary>
  public class CNR : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 32;

    /// <summary>
    /// ctor for parsing
    /// </summary>
    public CNR() { }

    /// <summary>
    /// internal ctor for auto gen classes
    /// </summary>
    public CNR(string s) : base(s, MaxLen) { }
  }
  /// <summary>
  /// Class for tag &lt;COM&gt;	Character string [..32 chars]	Component name
  /// </summary>
  public class COM : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 32;

    /// <summary>
    /// ctor for parsing
    /// </summary>
    public COM() { }

    /// <summary>
    /// internal ctor for auto gen classes
    /// </summary>
    public COM(string s) : base(s, MaxLen) { }
  }
  /// <summary>
  /// Class for tag &lt;FAP&gt;	Character string [..32 chars]	Screw point
  /// </summary>
  public class FAP : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 32;

    /// <summary>
    /// ctor for parsing
    /// </summary>
    public FAP() { }

    /// <summary>
    /// internal ctor for auto gen classes
    /// </summary>
    public FAP(string s) : base(s, MaxLen) { }
  }
  /// <summary>
  /// Class for tag &lt;FNR&gt;	Character string [..16 chars]	Christmas tree number
  /// </summary>
  public class FNR : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 16;

    /// <summary>
    /// ctor for parsing
    /// </summary>
    public FNR() { }

    /// <summary>
    /// internal ctor for auto gen classes
    /// </summary>
    public FNR(string s) : base(s, MaxLen) { }
  }
  /// <summary>
  /// Class for tag &lt;SID&gt;	Character string [..32 chars]	Screw case number
  /// </summary>
  public class SID : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 32;

    /// <summary>
    /// ctor for parsing
    /// </summary>
    public SID() => screwCase = new();
    /// <summary>
    /// internal ctor for auto gen classes
    /// </summary>
    public SID(string s) : base(s, MaxLen) => screwCase = new();

    public class ScrewCase {
      public string fap;
      public string fnr;
      public string com;
      public string cnr;
      public string wid;

      public ScrewCase() { }
      public ScrewCase(ScrewCase old) {
        fap = old.fap; fnr = old.fnr; com = old.com;
        cnr = old.cnr; wid = old.wid;
      }
      public ScrewCase Clone() => new(this);
    }

    public ScrewCase screwCase;
    public SID(ScrewCase sc) : this(sc.fap, sc.fnr, sc.com, sc.cnr, sc.wid) { }

    /// <summary>
    /// FAP and FNR are always emitted, even when null; the other children only when non-null.
    /// </summary>
    public SID(string fap, string fnr, string com = null, string cnr = null, string wid = null) {
      screwCase = new() {
        fap = fap,
        fnr = fnr,
        com = com,
        cnr = cnr,
        wid = wid
      };

      AddElement(new FAP(fap));
      AddElement(new FNR(fnr));
      if(com != null) AddElement(new COM(com));
      if(cnr != null) AddElement(new CNR(cnr));
      if(wid != null) AddElement(new WID(wid));
    }

    /// <summary>
    /// parses either the child elements or the plain value
    /// </summary>
    public override bool Parse(System.Xml.Linq.XElement xe) {
      // SID arrives either as a container of screw-case children or as a plain string. In the
      // plain case screwCase keeps whatever it held before.
      if(xe.HasElements) {
        screwCase = new();
        VxParse.GetAllChilds(xe, CalledForEveryChild);
      } else {
        StringValue = xe.Value;
      }
      return true;
    }

    private void CalledForEveryChild(VxTag tag) {
      AddElement(tag);
      var strVal = tag.StringValue;
      // Tags with other names are added but leave the screw case unchanged.
      switch(tag.Name) {
        case "FAP":
          screwCase.fap = strVal;
          break;
        case "FNR":
          screwCase.fnr = strVal;
          break;
        case "COM":
          screwCase.com = strVal;
          break;
        case "CNR":
          screwCase.cnr = strVal;
          break;
        case "WID":
          screwCase.wid = strVal;
          break;
      }
    }

    public override string GetVars() =>
      $"fap:{screwCase.fap}, fnr:{screwCase.fnr}, com:{screwCase.com}, cnr:{screwCase.cnr}, wid:{screwCase.wid}";
  }
  /// <summary>
  /// Class for tag &lt;WID&gt;	Character string [..32 chars]	Warning
  /// </summary>
  public class WID : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 32;

    /// <summary>
    /// ctor for parsing
    /// </summary>
    public WID() { }

    /// <summary>
    /// internal ctor for auto gen classes
    /// </summary>
    public WID(string s) : base(s, MaxLen) { }
  }
}
