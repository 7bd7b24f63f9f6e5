namespace RalreTro.Tags {
  /// <summary>
  /// Free text limited to 32 characters by MaxLen.
  /// </summary>
  public class STY : VxTag {
    /// <summary>
    /// technical maximum length
    /// </summary>
    public const int MaxLen = 32;
    /// <summary>
    /// ctor for parsing
    /// </summary>
    public STY() { }

    /// <summary>
    /// internal ctor for auto gen classes
    /// </summary>
    public STY(string s) : base(s, MaxLen) { }
  }
}
