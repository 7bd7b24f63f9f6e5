using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace SolteLor
{
  /// <summary>
  /// Builds export file names from a pattern with placeholders, e.g. "%N_%D_%T" gives
  /// "Sequence1_2024-05-17_14-03-22". Placeholders are '%' and an option letter (Options); date,
  /// time, name, computer and user are filled here, the others by the caller through Values.
  /// </summary>
  public class FileNameCreator
  {
    /// <summary>
    /// What is exported.
    /// </summary>
    public enum AutoExportTypes
    {
      Result,
      AutoExportSequence,
      AutoExportTighteningSequence
    }

    #region fields

    /// <summary>
    /// Option letters; longer ones first, so "%B1" is not read as "%B".
    /// </summary>
    public static readonly string[] Options = { "B1", "B2", "D", "E", "F", "I", "M", "N", "S", "T", "V" };

    #endregion fields

    #region properties

    public AutoExportTypes Type { get; }
    public string Pattern { get; }
    /// <summary>
    /// File suffix without dot (e.g. "xml"); not part of FileName.
    /// </summary>
    public string Suffix { get; }
    /// <summary>
    /// Name of the exported item (option N).
    /// </summary>
    public string Name { get; }
    /// <summary>
    /// Time of options D and T.
    /// </summary>
    public DateTime Time { get; set; } = DateTime.Now;
    /// <summary>
    /// Texts of the options the caller knows (B1, B2, E, F, I, S); missing ones give "".
    /// </summary>
    public Dictionary<string, string> Values { get; } = new Dictionary<string, string>();

    /// <summary>
    /// The file name (without suffix) for Pattern; an empty result gives Name. Characters not
    /// allowed in file names become '_'.
    /// </summary>
    public string FileName { get { return Create(out _); } }

    /// <summary>
    /// Error text if Pattern holds an unknown placeholder, else null.
    /// </summary>
    public string Error
    {
      get
      {
        Create(out string unknown);
        return unknown == null ? null : Misc.GetLoc("FileNameCreator_Error", unknown);
      }
    }

    /// <summary>
    /// "Example: name.suffix" for the editor.
    /// </summary>
    public string Example { get { return Misc.GetLoc("FileNameCreator_Example", FileName + (string.IsNullOrEmpty(Suffix) ? "" : "." + Suffix)); } }

    #endregion properties

    #region methods

    public FileNameCreator(AutoExportTypes type, string suffix, string pattern, string name)
    {
      Type = type;
      Suffix = suffix;
      Pattern = pattern;
      Name = name;
    }

    /// <summary>
    /// Help text of the placeholders: a heading and one line "%X  text" per option.
    /// </summary>
    public static string GetOptionsText()
    {
      StringBuilder sb = new StringBuilder(Misc.GetLoc("FileNameCreator_OptionsText"));
      foreach (string option in Options)
      {
        sb.Append(Environment.NewLine).Append('%').Append(option).Append("  ").Append(Misc.GetLoc("FileNameCreator_Option_" + option));
      }
      return sb.ToString();
    }

    private string Create(out string unknown)
    {
      unknown = null;
      string pattern = Pattern ?? "";
      StringBuilder sb = new StringBuilder();
      int i = 0;
      while (i < pattern.Length)
      {
        if (pattern[i] != '%')
        {
          sb.Append(pattern[i++]);
          continue;
        }
        string option = Options.FirstOrDefault(o => string.CompareOrdinal(pattern, i + 1, o, 0, o.Length) == 0);
        if (option == null)
        {
          // kept as written and reported
          unknown ??= pattern.Substring(i, Math.Min(2, pattern.Length - i));
          sb.Append(pattern[i++]);
          continue;
        }
        sb.Append(GetValue(option));
        i += 1 + option.Length;
      }

      string fileName = sb.ToString().Trim();
      if (fileName == "")
      {
        fileName = Name ?? "";
      }
      char[] invalid = Path.GetInvalidFileNameChars();
      return new string(fileName.Select(c => invalid.Contains(c) ? '_' : c).ToArray());
    }

    private string GetValue(string option)
    {
      switch (option)
      {
        case "D": return Time.ToString("yyyy-MM-dd");
        case "T": return Time.ToString("HH-mm-ss");
        case "N": return Name ?? "";
        case "M": return Environment.MachineName;
        case "V": return Environment.UserName;
        default: return Values.TryGetValue(option, out string value) ? value ?? "" : "";
      }
    }

    #endregion methods
  }
}
