// Controller stand-in for the RalreTro tests: a small XML-telegram controller on 127.0.0.1 that
// listens like the controller's port A or connects to the PC's port B, and reads and writes whole
// telegrams (32-byte header + XML) as the tests tell it.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using RalreTro;

/// <summary>
/// A small XML-telegram controller on 127.0.0.1 for the RalreTro tests: it listens like the
/// controller's port A, or connects to the PC's port B, and reads and writes whole telegrams.
/// </summary>
public sealed class VxControllerPeer : IDisposable
{
    private TcpListener listener;
    public Socket Socket { get; private set; }

    public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

    /// <summary>port A role: listens on a free loopback port</summary>
    public static VxControllerPeer Listen()
    {
        var peer = new VxControllerPeer { listener = new TcpListener(IPAddress.Loopback, 0) };
        peer.listener.Start();
        return peer;
    }

    /// <summary>port B role: connects to the PC's listener</summary>
    public static VxControllerPeer Connect(int port)
    {
        var s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        s.Connect(IPAddress.Loopback, port);
        return new VxControllerPeer { Socket = s };
    }

    /// <summary>a port nobody listens on at the moment</summary>
    public static int FreePort()
    {
        var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        int port = ((IPEndPoint)l.LocalEndpoint).Port;
        l.Stop();
        return port;
    }

    public void Accept()
    {
        Socket = listener.AcceptSocket();
        Socket.ReceiveTimeout = 5000;
    }

    /// <summary>reads one telegram: header and SIZ bytes of XML</summary>
    public (VxHeader header, string xml) Read()
    {
        Socket.ReceiveTimeout = 5000;
        byte[] head = ReadExactly(VxHeader.Size);
        var vh = new VxHeader();
        if (!vh.ParseData(head))
            throw new InvalidOperationException("bad header: " + Encoding.ASCII.GetString(head));
        return (vh, Encoding.UTF8.GetString(ReadExactly(vh.SIZ)));
    }

    /// <summary>writes the header and the XML, optionally in two parts with a pause between</summary>
    public void Write(int mid, VxHeader.MessageType typ, string xml, int splitAt = -1, VxHeader.ErrorCode cod = VxHeader.ErrorCode.c00_ok)
    {
        byte[] body = Encoding.UTF8.GetBytes(xml ?? "");
        var vh = new VxHeader(typ) { MID = mid, SIZ = body.Length, COD = cod };
        byte[] data = new byte[VxHeader.Size + body.Length];
        Array.Copy(vh.Data, data, VxHeader.Size);
        Array.Copy(body, 0, data, VxHeader.Size, body.Length);
        if (splitAt <= 0)
        {
            Socket.Send(data);
            return;
        }
        Socket.Send(data, 0, splitAt, SocketFlags.None);
        Thread.Sleep(100);
        Socket.Send(data, splitAt, data.Length - splitAt, SocketFlags.None);
    }

    /// <summary>drops the connection with a reset</summary>
    public void Reset()
    {
        Socket.LingerState = new LingerOption(true, 0);
        Socket.Close();
    }

    private byte[] ReadExactly(int n)
    {
        byte[] buffer = new byte[n];
        int got = 0;
        while (got < n)
        {
            int r = Socket.Receive(buffer, got, n - got, SocketFlags.None);
            if (r <= 0)
                throw new InvalidOperationException("connection closed");
            got += r;
        }
        return buffer;
    }

    public void Dispose()
    {
        try { Socket?.Close(); } catch (Exception) { }
        listener?.Stop();
    }
}
