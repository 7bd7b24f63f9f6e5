namespace RalreTro.Tags {
  /// <summary>
  /// Class for tag &lt;TSC&gt;	Integer	Tightening Status Code
  /// </summary>
  public class TSC : VxTagInt {
    /// <summary>
    /// parameter less ctor
    /// </summary>
    public TSC() : this(0) { }
    /// <summary>
    /// The base stores the integer; the parameterless constructor defaults it to 0.
    /// </summary>
    public TSC(int code) : base(code) { }
  }
}
