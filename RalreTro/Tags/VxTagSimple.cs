namespace RalreTro.Tags {
  /// <summary>
  /// A RDM is a RUN, but with only a status
  /// </summary>
  public class RDM : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 1;
    public RDM() { }
    public RDM(string n) : base(n, MaxLen) { }
  }
  public class RDY : VxTagBool {
    public RDY() { }
    public RDY(bool ready) : base(ready) { }
  }
  public class RST : VxTag {
    public RST() { }
  }
  public class RUN : VxTag {
    public RUN() { }
    /// <summary>
    /// The running state is sent as a child VAL element with the value 1 or 0, not as the RUN
    /// element's own value.
    /// </summary>
    public RUN(bool running) => AddElement(new VAL(running));
    public override bool Parse(System.Xml.Linq.XElement xe) {
      VxParse.GetAllChilds(xe, AddElement);
      return true;
    }
  }
  public class SAL : VxTagBool {
    public SAL() { }
    public SAL(bool on) : base(on) { }
  }

  public class SDR : VxTag {

    /// <summary>
    /// If defined then bool switch state for SMG, otherwise null
    /// </summary>
    public bool? ValueSMG => (bool?)this[nameof(SMG)];
    /// <summary>
    /// If defined then bool switch state for SER, otherwise null
    /// </summary>
    public bool? ValueSER => (bool?)GetChildValue(nameof(SER));
    /// <summary>
    /// If defined then bool switch state for SPC, otherwise null
    /// </summary>
    public bool? ValueSPC => (bool?)GetChildValue(nameof(SPC));
    /// <summary>
    /// If defined then bool switch state for SAL, otherwise null
    /// </summary>
    public bool? ValueSAL => (bool?)GetChildValue(nameof(SAL));
    /// <summary>
    /// If defined then bool switch state for SDS, otherwise null
    /// </summary>
    public bool? ValueSDS => (bool?)GetChildValue(nameof(SDS));
    /// <summary>
    /// If defined then bool switch state for SNU, otherwise null
    /// </summary>
    public bool? ValueSNU => (bool?)GetChildValue(nameof(SNU));


    public SDR() { }
    public SDR(bool? smg = null, bool? ser = null, bool? spc = null,
        bool? sal = null, bool? sds = null, bool? snu = null) : this() {
      // A child is added only when a value is given; null means the switch is left out of the
      // message.
      if(smg.HasValue) AddElement(new SMG(smg.Value));
      if(ser.HasValue) AddElement(new SER(ser.Value));
      if(spc.HasValue) AddElement(new SPC(spc.Value));
      if(sal.HasValue) AddElement(new SAL(sal.Value));
      if(sds.HasValue) AddElement(new SDS(sds.Value));
      if(snu.HasValue) AddElement(new SNU(snu.Value));
    }
    /// <summary>
    /// parses all child elements
    /// </summary>
    public override bool Parse(System.Xml.Linq.XElement xe) {
      VxParse.GetAllChilds(xe, AddElement);
      return true;
    }
  }
  public class SDS : VxTagBool {
    public SDS() { }
    public SDS(bool on) : base(on) { }
  }
  public class SER : VxTagBool {
    public SER() { }
    public SER(bool on) : base(on) { }
  }
  public class SMG : VxTagBool {
    public const bool DefaultValue = false;
    public SMG() { }
    public SMG(bool on) : base(on) { }
  }
  public class SNU : VxTagBool {
    public SNU() { }
    public SNU(bool on) : base(on) { }
  }
  public class SPC : VxTagBool {
    public SPC() { }
    public SPC(bool on) : base(on) { }
  }
}
