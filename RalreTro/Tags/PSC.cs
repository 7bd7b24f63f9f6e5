namespace RalreTro.Tags {
  /// <summary>
  /// Class for tag &lt;PSC&gt;	Character string [..3 chars]	Parameter Set Check
  /// </summary>
  public class PSC : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 3;
    /// <summary>
    /// ctor for parsing
    /// </summary>
    public PSC() { }
    /// <summary>
    /// ctor with parameter
    /// </summary>
    public PSC(bool io) : this(io ? "IO" : "NIO") { }
    /// <summary>
    /// ctor with string
    /// </summary>
    public PSC(string s) : base(s, MaxLen) { }
  }
}
