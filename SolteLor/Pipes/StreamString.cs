using System;
using System.IO;
using System.Text;

namespace SolteLor.Pipes
{
  /// <summary>
  /// Wrapper around the reading and writing of strings to .NET streams.
  /// </summary>
  public class StreamString
  {
    private readonly Stream ioStream;
    /// <summary>
    /// Both ends must use the same encoding. This one is UTF-16 little-endian, and GetBytes adds no
    /// byte order mark.
    /// </summary>
    private readonly UnicodeEncoding streamEncoding;

    /// <summary>
    /// Initializes new instance of <c>StreamString</c> using specified <paramref name="ioStream"/>.
    /// </summary>
    /// <param name="ioStream">String Stream</param>
    public StreamString(Stream ioStream)
    {
      this.ioStream = ioStream;
      streamEncoding = new UnicodeEncoding();
    }


    //***********************************************************************
    /// <summary>
    /// Reads a string from the underlying stream.
    /// </summary>
    /// <returns>String read from stream.</returns>
    public string ReadString()
    {
      int read;
      int bytesForIndication;
      int bytesForString;
      byte[] inBuffer;


      // 1st byte: MSB of indication
      read = ioStream.ReadByte();

      // -1: connection closed
      if (read == -1)
        return null;

      // The length prefix is big-endian. For example, bytes 0x01 0x2C give 256 + 44 = 300 bytes,
      // which is 150 UTF-16 chars.
      bytesForIndication = read * 256;

      // 2nd byte: LSB of indication
      read = ioStream.ReadByte();

      // -1: connection closed
      if (read == -1)
        return null;

      bytesForIndication += read;


      // now read bytesForIndication bytes...
      bytesForString = bytesForIndication;

      // indication: number of BYTES, not chars!
      inBuffer = new byte[bytesForString];

      int offset = 0;
      while (offset < bytesForString)
      {
        int n = ioStream.Read(inBuffer, offset, bytesForString - offset);

        // 0: connection closed
        if (n <= 0)
          return null;

        offset += n;
      }

      // decode and return
      return streamEncoding.GetString(inBuffer);
    }

    /// <summary>
    /// Writes a string to the underlying stream.
    /// </summary>
    /// <param name="outString">String to be written to stream.</param>
    /// <returns>Number of bytes written to stream.</returns>
    //***********************************************************************
    public int WriteString(string outString)
    {
      byte[] outBuffer;
      int len;


      // encode to UTF16
      outBuffer = streamEncoding.GetBytes(outString);

      // NOTE:
      // length = number of bytes, NOT chars!
      len = outBuffer.Length;

      // indication has only 2 bytes, so cut accordingly
      if (len > UInt16.MaxValue)
      {
        // Anything past 65535 bytes is not sent; the prefix cannot express more.
        len = UInt16.MaxValue;
      }

      // write length of expected bytes = number of bytes to receive in addition
      ioStream.WriteByte((byte)(len / 256));
      // The high byte goes first, matching the order ReadString expects.
      ioStream.WriteByte((byte)(len & 255));

      // write the bytes we have to send
      ioStream.Write(outBuffer, 0, len);

      // flush what we have written
      ioStream.Flush();

      // return num of encoded bytes plus the 2 indication bytes
      return outBuffer.Length + 2;
    }
  }
}
