namespace SolteLor.Pipes
{
  /// <summary>
  /// Writes the contents of a file to a <c>StreamString</c>
  /// </summary>
  public class ReadFileToStream
  {
    #region Private fields...

    private string fn;
    private StreamString ss;

    #endregion

    /// <summary>
    /// Sets the necessary fields
    /// </summary>
    public ReadFileToStream(StreamString str, string filename)
    {
      fn = filename;
      ss = str;
    }

    /// <summary>
    /// Reads the contents of the file into the specfied <c>StreamString</c>
    /// </summary>
    public void Start()
    {
      // The whole file is sent as one frame, so WriteString's 65535-byte limit applies. Exceptions
      // from reading the file reach the caller.
      string contents = System.IO.File.ReadAllText(fn);
      ss.WriteString(contents);
    }
  }
}
