using System.Xml.Linq;

namespace RalreTro.Tags {
  public class MNO : VxTagInt {
    public MNO() { }
    public MNO(int io) : base(io) { }
  }

  public class PRG : VxTagInt {
    public PRG() { }
    public PRG(int num) : base(num) { }
  }

  /// <summary>
  /// Class for tag &lt;PRS&gt;	PRS-Element	Program selection
  /// </summary>
  public class PRS : VxTag {
    /// <summary>
    /// A plain value holder that mirrors the PRS children. The nullable and reference fields are
    /// null when the element is absent.
    /// </summary>
    public class ProgramSelection {
      public int prg;
      public int sio;
      public int? mno;
      public int? knr;
      public string tap;
      public string tnr;
      public string var;
      public string nut;

      public ProgramSelection() { }
      public ProgramSelection(ProgramSelection old) {
        prg = old.prg; sio = old.sio; mno = old.mno;
        knr = old.knr; tap = old.tap; tnr = old.tnr;
        var = old.var; nut = old.nut;
      }
      /// <summary>
      /// Shallow copy. All fields are value types or strings, so the copy does not share mutable
      /// state.
      /// </summary>
      public ProgramSelection Clone() => new(this);
    }
    public ProgramSelection programSelection;

    public PRS() => programSelection = new();

    public PRS(ProgramSelection ps) : this(ps.prg, ps.sio, ps.mno, ps.knr, ps.tap, ps.tnr, ps.var, ps.nut) { }

    /// <summary>
    /// PRG and SIO are always emitted, while optional children appear only when non-null. The order
    /// of the AddElement calls sets the element order in the output.
    /// </summary>
    public PRS(int prg, int sio, int? mno = null, int? knr = null, string tap = null, string tnr = null, string var = null, string nut = null) : this() {
      programSelection.prg = prg;
      programSelection.sio = sio;
      programSelection.mno = mno;
      programSelection.knr = knr;
      programSelection.tap = tap;
      programSelection.tnr = tnr;
      programSelection.var = var;
      programSelection.nut = nut;
      AddElement(new PRG(prg));
      AddElement(new SIO(sio));
      if(mno.HasValue) AddElement(new MNO(mno.Value));
      if(knr.HasValue) AddElement(new KNR(knr.Value));
      if(tap != null) AddElement(new TAP(tap));
      if(tnr != null) AddElement(new TNR(tnr));
      if(var != null) AddElement(new VAR(var));
      if(nut != null) AddElement(new NUT(nut));
    }

    public override bool Parse(XElement xe) {
      // A fresh holder stops values from an earlier parse from surviving when a child is missing.
      programSelection = new();
      VxParse.GetAllChilds(xe, CalledForEveryChild);
      return true;
    }

    private void CalledForEveryChild(VxTag tag) {
      AddElement(tag);
      var strVal = tag.StringValue;
      // Non-integer tags give 0 here, so a PRG or SIO child that was not parsed as an integer tag
      // reads as 0.
      var intVal = (tag as VxTagInt)?.IntValue ?? 0;
      // Tags with other names are still added to the element list but leave the holder unchanged.
      switch(tag.Name) {
        case "PRG":
          programSelection.prg = intVal;
          break;
        case "SIO":
          programSelection.sio = intVal;
          break;
        case "MNO":
          programSelection.mno = intVal;
          break;
        case "KNR":
          programSelection.knr = intVal;
          break;
        case "TAP":
          programSelection.tap = strVal;
          break;
        case "TNR":
          programSelection.tnr = strVal;
          break;
        case "VAR":
          programSelection.var = strVal;
          break;
        case "NUT":
          programSelection.nut = strVal;
          break;
      }
    }

    public override string GetVars() {
      var ps = programSelection;
      return $"prg:{ps.prg}, sio:{ps.sio}, mno:{ps.mno}, knr:{ps.knr}, tap:{ps.tap}, tnr:{ps.tnr}, var:{ps.var}, nut:{ps.nut}";
    }
  }

  /// <summary>
  /// Class for tag &lt;SIO&gt;	Integer	Subline IO-/NIO
  /// </summary>
  public class SIO : VxTagInt {
    public SIO() { }
    public SIO(int io) : base(io) { }
  }

  /// <summary>
  /// Class for tag &lt;TAP&gt;	Character string [..32 chars]	Tightening program name
  /// </summary>
  public class TAP : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 32;
    /// <summary>
    /// ctor for parsing
    /// </summary>
    public TAP() { }

    /// <summary>
    /// internal ctor for auto gen classes
    /// </summary>
    public TAP(string s) : base(s, MaxLen) { }
  }

  /// <summary>
  /// Class for tag &lt;TNR&gt;	Character string	Tool name (serial number)
  /// </summary>
  public class TNR : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 16;
    /// <summary>
    /// ctor for parsing
    /// </summary>
    public TNR() { }

    /// <summary>
    /// internal ctor for auto gen classes
    /// </summary>
    public TNR(string s) : base(s, MaxLen) { }
  }
  /// <summary>
  /// Class for tag &lt;VAR&gt;	Character string [..4 chars]	Program version number
  /// </summary>
  public class VAR : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 4;
    /// <summary>
    /// ctor for parsing
    /// </summary>
    public VAR() { }

    /// <summary>
    /// internal ctor for auto gen classes
    /// </summary>
    public VAR(string s) : base(s, MaxLen) { }
  }
}
