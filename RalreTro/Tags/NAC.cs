using System.Collections.Generic;

namespace RalreTro.Tags {
  /// <summary>
  /// Class for tag &lt;NAC&gt;	Character string [..64 chars]	Reworking instructions
  /// </summary>
  public class NAC : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 64;

    /// <summary>
    /// ctor for parsing
    /// </summary>
    public NAC() { }
    /// <summary>
    /// ctor with enum
    /// </summary>
    public NAC(ReworkingInstruction status) : base(GetReworkingInstructionText(status)) { }
    /// <summary>
    /// ctor with string
    /// </summary>
    public NAC(string s) : base(s, MaxLen) { }

    public enum ReworkingInstruction {
      /// <summary>
      /// undefined, no value set
      /// </summary>
      Undefined = 0,
      /// <summary>
      /// tightening okay, no reworking required
      /// </summary>
      TighteningOkay = 1,
      /// <summary>
      /// tightening not okay, external reworking is required
      /// </summary>
      TighteningNotOkay = 15,
    }

    /// <summary>
    /// returns the reworking instruction as string, from a provided enum type
    /// </summary>
    public static string GetReworkingInstructionText(ReworkingInstruction code) {
      // Codes without a dictionary entry fall back to the enum name in brackets, e.g.
      // "[TighteningOkay]" for an unmapped value, so the result is never null.
      var ret = instructionTexts.GetValueOrDefault(code, $"[{code}]");
      // Every mapped text carries a trailing "~" that must be stripped before use; the fallback
      // text has none, so the Replace is a no-op there.
      ret = ret.Replace("~", ""); // removes the ~
      return ret;
    }

    /// <summary>
    /// The Undefined entry maps to an empty string, so the enum constructor then sends an empty
    /// element. New enum members need an entry here or they are sent in the bracketed fallback
    /// form.
    /// </summary>
    private static readonly Dictionary<ReworkingInstruction, string> instructionTexts = new() {{ ReworkingInstruction.Undefined, ""},
      { ReworkingInstruction.TighteningOkay, "Schraubverbindung i.O. (keine Nacharbeit)~"},
      { ReworkingInstruction.TighteningNotOkay, "Schraubverbindung n.i.O., externe Nacharbeit~"}};
  }
}
