using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MyDebug;
using RalreTro.Telegrams;

namespace RalreTro
    {
    /// <summary>
    /// Local TCP listener the controller connects to (base of PortA and PortB). Whole telegrams
    /// (header + SIZ bytes) are read on an own thread and handed to delegateReceived; replies go
    /// back on the same socket with Send().
    /// </summary>
    public class TcpPort
        {
        public delegate void DelegateBool( bool b );
        public delegate void DelegateVoid();
        public delegate void DelegateBytes( byte[] data );

        /// <summary>
        /// true when the controller has connected, false when it has gone
        /// </summary>
        public DelegateBool delegateConnected;
        /// <summary>
        /// called for every telegram received or sent
        /// </summary>
        public DelegateVoid delegateTransfer;
        /// <summary>
        /// one whole telegram: header and XML data
        /// </summary>
        public DelegateBytes delegateReceived;

        public readonly int portNumber;
        public readonly string portName;

        private TcpListener listener;
        private Socket client;
        private Thread thread;
        private volatile bool running;
        private readonly object sendLock = new object();

        /// <summary>
        /// The port listens on every local address; ip, the controller's address, is not
        /// needed for that.
        /// </summary>
        public TcpPort( string ip, string port, string name )
            {
            portNumber = int.Parse( port );
            portName = name;
            }

        //--------------------------------------------------------------------------------------------

        /// <summary>
        /// starts listening and the receive thread
        /// </summary>
        /// <returns>false if the port cannot be opened</returns>
        public bool Start()
            {
            if (running)
                {
                return true;
                }
            try
                {
                listener = new TcpListener( IPAddress.Any, portNumber );
                listener.Start();
                }
            catch (Exception e)
                {
                MyDbg.WriteLine( $"{portName}: cannot listen on port {portNumber}: {e.Message}" );
                listener = null;
                return false;
                }
            running = true;
            thread = new Thread( Run ) { IsBackground = true, Name = portName };
            thread.Start();
            MyDbg.WriteLine( $"{portName}: listening on port {portNumber}" );
            return true;
            }

        /// <summary>
        /// closes the controller's connection and the listener and waits for the thread
        /// </summary>
        public void Stop()
            {
            running = false;
            try { listener?.Stop(); } catch (Exception) { }
            CloseClient();
            if (thread != null && thread != Thread.CurrentThread)
                {
                thread.Join( 2000 );
                }
            thread = null;
            listener = null;
            }

        /// <summary>
        /// sends the telegram on the controller's connection
        /// </summary>
        /// <returns>true if all bytes have been sent</returns>
        public bool Send( VxTelegram telegram )
            {
            byte[] data = telegram.GetDataToSend();
            Socket s = client;
            if (s == null)
                {
                MyDbg.WriteLine( $"{portName}: Send() without connection" );
                return false;
                }
            try
                {
                int sent;
                lock (sendLock)
                    {
                    sent = s.Send( data );
                    }
                delegateTransfer?.Invoke();
                return sent == data.Length;
                }
            catch (Exception e)
                {
                MyDbg.WriteLine( $"{portName}: Send() failed: {e.Message}" );
                return false;
                }
            }

        //--------------------------------------------------------------------------------------------

        /// <summary>
        /// accepts one controller at a time and reads its telegrams until it goes
        /// </summary>
        private void Run()
            {
            while (running)
                {
                Socket s;
                try
                    {
                    s = listener.AcceptSocket();
                    }
                catch (Exception)
                    {
                    break;      // listener stopped
                    }

                client = s;
                MyDbg.WriteLine( $"{portName}: connected with {s.RemoteEndPoint}" );
                delegateConnected?.Invoke( true );

                while (running)
                    {
                    byte[] data = ReceiveTelegram( s );
                    if (data == null)
                        {
                        break;
                        }
                    delegateTransfer?.Invoke();
                    delegateReceived?.Invoke( data );
                    }

                CloseClient();
                MyDbg.WriteLine( $"{portName}: disconnected" );
                delegateConnected?.Invoke( false );
                }
            }

        /// <summary>
        /// reads the header and then as many bytes as SIZ says
        /// </summary>
        /// <returns>the whole telegram or null if the connection is gone or the header is bad</returns>
        private byte[] ReceiveTelegram( Socket s )
            {
            byte[] header = new byte[VxHeader.Size];
            if (!ReceiveAll( s, header ))
                {
                return null;
                }
            VxHeader vh = new VxHeader();
            if (!vh.ParseData( header ))
                {
                MyDbg.WriteLine( $"{portName}: bad header received" );
                return null;
                }
            byte[] data = new byte[VxHeader.Size + vh.SIZ];
            Array.Copy( header, data, VxHeader.Size );
            if (vh.SIZ > 0 && !ReceiveAll( s, data, VxHeader.Size ))
                {
                return null;
                }
            return data;
            }

        /// <summary>
        /// fills the buffer from offset to its end
        /// </summary>
        private static bool ReceiveAll( Socket s, byte[] buffer, int offset = 0 )
            {
            try
                {
                while (offset < buffer.Length)
                    {
                    int n = s.Receive( buffer, offset, buffer.Length - offset, SocketFlags.None );
                    if (n <= 0)
                        {
                        return false;
                        }
                    offset += n;
                    }
                return true;
                }
            catch (Exception e) when (e is SocketException || e is ObjectDisposedException || e is IOException)
                {
                return false;
                }
            }

        private void CloseClient()
            {
            Socket s = client;
            client = null;
            if (s == null)
                {
                return;
                }
            try { s.Shutdown( SocketShutdown.Both ); } catch (Exception) { }
            s.Close();
            }
        }
    }
