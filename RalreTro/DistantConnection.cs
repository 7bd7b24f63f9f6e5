using System;
using System.IO;
using System.Net.Sockets;
using AlredorBasics;
using RalreTro.Telegrams;
using MyDebug;
using System.Threading;

namespace RalreTro
    {
    public class DistantConnection
        {
        private readonly string ipAddress;
        private readonly int portNumber;
        private Socket client;
        private readonly Action activity = null;
        public readonly string portName;

        public event EventHandler<EventArgs> MessageSent;

        static readonly Mutex sendGetMutex = new Mutex();

        public bool IsOpen { get; private set; }

        private int midCount;
        private int MidCount
            {
            // usable values are between 1 and 9999
            get { return midCount; }
            // Wraps to 1 instead of 0, so MIDs always stay within 1..9999. For example, setting
            // 10000 stores 1.
            set { midCount = value > Constants.maxMidCount ? 1 : value; }
            }

        public DistantConnection(string ip, int port, Action act, string name)
            {
            ipAddress = ip;
            portNumber = port;
            activity = act; // for inactivity timeout monitoring
            portName = name;
            ResetMidCount();
            }

        public void ResetMidCount(int count = 1) => MidCount = count;

        /// <summary>
        /// Pure helper that leaves the counter untouched: NextMid(9999) returns 1 and NextMid(5)
        /// returns 6.
        /// </summary>
        public int NextMid(int mid) 
            => (++mid > Constants.maxMidCount) ? 1 : mid;

        /// <summary>
        /// opens the socket connection and generates a new class instance
        /// </summary>
        /// <returns>true to indicate success, otherwise false</returns>
        public bool Open()
            {
            client = new Socket(SocketType.Stream, ProtocolType.Tcp);
            try
                {
                client.Connect(ipAddress, portNumber);
                // A successful Connect is checked again with a zero-byte non-blocking send. IsOpen
                // can end up false even though true is returned.
                IsOpen = IsConnected( client );
                } 
            catch( Exception ex )
                {
                MyDbg.WriteLine( $"Exception: {ex}" );
                IsOpen = false;
                return false;
                }
            return true;
            }

        /// <summary>
        /// closes the distant port and its socket connection, and removes the handle to the distant port
        /// </summary>
        public void Close()
            {
            try
                {
                // Shutdown throws if the socket is already broken; that exception is swallowed so
                // Close always clears the state.
                client.Shutdown( SocketShutdown.Both );
                client.Disconnect( false );
                }
            catch( Exception )
                {
                // nothing to be done here 
                }
            client = null;
            IsOpen = false;
            }


        



        /// <summary>
        /// Sends a message that contains an XML segment that is to be answered, and waits for the reply
        /// For any other messages, use the Send() method
        /// If TYP and SIZ are not set, they will be updated with the correct values
        /// This method does not throw any exceptions, errors are signalled by MyDebug.WriteLine() method only
        /// </summary>
        /// <returns>the reply including all header fields or null in case of a problem</returns>
        public byte[] SendGet( VxTelegram telegram )
            {
            telegram.GetContent();
            // SendGet only handles telegram types that expect a reply; anything else is refused
            // before the mutex is taken, so no release is needed on this path.
            if (telegram.Header.TYP != VxHeader.MessageType.RequestWithReply &&
                telegram.Header.TYP != VxHeader.MessageType.KeepAliveMessage)
                {
                    MyDbg.WriteLine( "SendGet(): request without reply requires call to Send()");
                return null;
                }

            // One static mutex serialises SendGet and Send across all connections, so MID
            // numbering and the request/reply pairing cannot interleave between threads.
            sendGetMutex.WaitOne();
            // Leftovers must be drained before sending, otherwise the header read below would pick
            // up an old reply and the MID check would fail.
            ClearReceiveBuffer(); // if we had a timeout, there may be leftover data from the last poll

            // prepare telegram with correct header data
            telegram.Header.MID = MidCount++;

            // send the telegram
            byte[] dataToSend = telegram.GetDataToSend();
            telegram.GetContent();
            if (!IntSend( dataToSend ))
                {
                    MyDbg.WriteLine( "IntSend() failed" );
                sendGetMutex.ReleaseMutex();
                return null;
                }

            byte[] data = ReceiveTelegramData(); // does all error handling, proper data or null
            if (data == null)
                {
                    MyDbg.WriteLine("Receive() failed");
                sendGetMutex.ReleaseMutex();
                return null;
                }

            // check if we got the correct answer
            VxHeader repliedHeader = new VxHeader();
            if (!repliedHeader.ParseData( data ))
                {
                    MyDbg.WriteLine( "repliedHeader.ParseData() failed" );
                sendGetMutex.ReleaseMutex();
                return null;
                }

            // A mismatch means the tool's counter and ours have drifted apart. The mutex is
            // released first because Send takes it again, and the Mutex is reentrant only on the
            // owning thread.
            if (telegram.Header.MID != repliedHeader.MID)
                {
                    MyDbg.WriteLine( $"MIDs dont't match: MID sent: {telegram.Header.MID}, received: {repliedHeader.MID}" );
                sendGetMutex.ReleaseMutex();
                // in this case we must reset the xTool's ID counter
                Send( new Tel_RST() );
                return null;
                }

            // do we support the version of the distant xml?
            if (!VxParse.XmlVersionOkay( repliedHeader.REV ))
                {
                MyDbg.WriteLine(  $"unsupported XML version: {repliedHeader.REV}" );
                sendGetMutex.ReleaseMutex();
                return null;
                }

            sendGetMutex.ReleaseMutex();
            return data;
            }

        /// <summary>
        /// Sends a message without XML segment, or that does not need a reply
        /// For the other messages, use the SendGet() method
        /// If TYP and SIZ are not set, they will be updated with the correct values
        /// This method does not throw any exceptions, errors are signalled by MyDebug.WriteLine() method only
        /// </summary>
        /// <returns>true if all bytes have been sent, otherwise false</returns>
        public bool Send( VxTelegram telegram )
            {
            if (telegram.Header.TYP == VxHeader.MessageType.RequestWithReply)
                {
                MyDbg.WriteLine( "request with reply requires call to SendGet()" );
                }

            sendGetMutex.WaitOne();

            // prepare telegram with correct header data
            telegram.Header.MID = MidCount++;

            bool sret = IntSend( telegram.GetDataToSend() );

            sendGetMutex.ReleaseMutex();
            return sret;
            }

        

        /// <summary>
        /// sends the given bytes and returns true if all bytes have been sent
        /// otherwise returns false
        /// </summary>
        /// <param name="msg">the bytes to send</param>
        /// <returns></returns>
        private bool IntSend( byte[] msg )
            {
            // The activity callback runs between the two checks and may close the connection, so
            // the check is repeated afterwards.
            if (client == null || !client.Connected)
                {
                return false;
                }


            // Call yet unknown derived class activity, if any
            activity?.Invoke();

            if (client == null || !client.Connected)
                {
                return false;
                }

            int sentBytes;
            try
                {
                sentBytes = client.Send( msg );
                }
            catch (Exception e)
                {
                MyDbg.WriteLine( $"Exception on Send: {e.Message}" );
                return false;
                }
            CallMessageSentEventHandler();

            // A short send counts as failure. Nothing retries the remaining bytes.
            return (sentBytes == msg.Length );
            }

        /// <summary>
        /// gets rid of unfinished transmission leftovers
        /// </summary>
        private void ClearReceiveBuffer()
            {
            MyDbg.WriteLine( $"{"ClearReceiveBuffer()-----------------------------------------------------------------------------------------"}" );
            // randomly, the distant port page has junk left in the buffer, which needs to be cleared
            int recBytes;
            int totalRecBytes = 0;
            byte[] recBuffer = new byte[1000];

            if (client == null)
                {
                return;
                }

            // remember timeout value and then set it to minimum to clear leftovers from the last telegram
            int rto = client.ReceiveTimeout;
            // A 1 ms timeout makes Receive throw almost at once when nothing is queued; that throw
            // is counted as 0 bytes and ends the drain loop.
            client.ReceiveTimeout = 1;

            do
                {
                    MyDbg.WriteLine( "calling client.Receive()..." );
                try
                    {
                    recBytes = client.Receive( recBuffer, 1000, SocketFlags.None );
                    }
                catch (Exception)
                    {
                    recBytes = 0;
                    }
                    MyDbg.WriteLine( $"client.Receive() returned {recBytes} bytes" );
                totalRecBytes += recBytes;

                
                } while (recBytes > 0);
                MyDbg.WriteLine( $"loop done" );
            
            // restore normal timeout
            client.ReceiveTimeout = rto;

            if (totalRecBytes > 0)
                {
                MyProt.WriteLine( ConsoleColor.Red, $"cleared {totalRecBytes} byte from distant PortA receive buffer" );
                }

                MyDbg.WriteLine( $"ClearReceiveBuffer() done -----------------------------------------------------------------------------------------" );

            }

        /// <summary>
        /// receives a xTool XML telegram
        /// returns the received bytes or null in case of failure
        /// this method does not throw any exceptions, error are signalled via the MyDebug.WriteLine() method
        /// if received data does not correspond to header of data (i.e. wrong length), null will be returned
        /// </summary>
        /// <returns>raw data received or null</returns>
        private byte[] ReceiveTelegramData()
            {
            MyDbg.WriteLine( $"Receive() ..." );

            // try to receive 32 bytes first
            byte[] headerBuffer = new byte[VxHeader.Size];
            if (client == null)
                {
                return null;
                }

            // this one must be set, otherwise it's going to be forever
            client.ReceiveTimeout = 3000;

            int recBytes = 0;
            try
                {
                // A single Receive call may return fewer than VxHeader.Size bytes, so it is
                // repeated until the header is complete or the peer has closed.
                int n;
                do
                    {
                    n = client.Receive( headerBuffer, recBytes, VxHeader.Size - recBytes, SocketFlags.None );
                    recBytes += n;
                    } while (n > 0 && recBytes < VxHeader.Size);
                    MyDbg.WriteLine( $"received {recBytes} bytes from distant {portName} (Header)" );
                }
            catch (Exception e)
                {
                    MyDbg.WriteLine( $"Exception on Header-Receive: {e}" );
                return null;
                }

            if (recBytes != VxHeader.Size)
                {
                    MyDbg.WriteLine( $"received {recBytes} bytes, not {VxHeader.Size}" );
                return null;
                }

            // get SIZ from the header
            VxHeader header = new VxHeader();
            if (!header.ParseData( headerBuffer ))
                {
                    MyDbg.WriteLine( "header.ParseData() failed" );
                return null;
                }

            // a SIZ field of 0 is allowed, the only thing is to return this header data
            if (header.SIZ == 0)
                {
                // A header-only reply with SIZ 0 is returned as is, without any XML part.
                return headerBuffer;
                }

            // if we have a SIZ field <> 0, it represents the length of the remaining XML reply data
            long expectedBytes = header.SIZ;
            // SIZ is widened to long before use; a negative value can never describe a body.
            if (expectedBytes < 0)
                {
                    MyDbg.WriteLine( $"invalid SIZ field: {expectedBytes}" );
                return null;
                }

            byte[] recBuffer;
            using (MemoryStream received = new MemoryStream())
                {
                // put header in front of the XML data
                received.Write( headerBuffer, 0, VxHeader.Size );

                // the XML data are read in portions, so memory only grows with data actually received
                byte[] chunk = new byte[1000];
                long totalXmlBytes = 0;
                try
                    {
                    while (totalXmlBytes < expectedBytes)
                        {
                        // Reads at most the bytes still missing, so the next telegram is never
                        // consumed. For example, SIZ 2500 gives reads of 1000, 1000 and 500.
                        int toRead = (int)Math.Min( chunk.Length, expectedBytes - totalXmlBytes );
                        recBytes = client.Receive( chunk, toRead, SocketFlags.None );
                        if (recBytes <= 0)
                            {
                            break;
                            }
                        received.Write( chunk, 0, recBytes );
                        totalXmlBytes += recBytes;
                        }
                        MyDbg.WriteLine( $"received {totalXmlBytes} bytes from distant {portName} (XML data)" );
                    }
                catch (Exception e)
                    {
                        MyDbg.WriteLine( $"Exception on XML-Receive: {e}" );
                    return null;
                    }

                // A break on 0 bytes (peer closed) leaves the total short, and that is treated as
                // failure.
                if (totalXmlBytes != expectedBytes)
                    {
                        MyDbg.WriteLine( $"received {totalXmlBytes} bytes of XML data, not {expectedBytes}" );
                    return null;
                    }

                recBuffer = received.ToArray();
                }

                MyDbg.WriteLine( $"received {recBuffer.Length} bytes from distant {portName} (total)" );

            return recBuffer;
            }

        private void CallMessageSentEventHandler()
            {
            if (MessageSent != null)
                {
                var args = new EventArgs();
                MessageSent( this, args );
                }
            }

        private bool IsConnected( Socket socket )
            {
            // The blocking mode is only switched for the probe and is restored in finally.
            bool blockingState = socket.Blocking;
            bool ret = false;
            try
                {
                byte[] tmp = new byte[1];

                socket.Blocking = false;
                // A zero-length send tests the connection state without putting any data on the
                // wire.
                socket.Send( tmp, 0, SocketFlags.None );
                        MyDbg.WriteLine( "Connected!" );
                ret = true;
                }
            catch (SocketException e)
                {
                // error 10035 == WSAEWOULDBLOCK
                if (e.NativeErrorCode.Equals( 10035 ))
                    {
                        MyDbg.WriteLine( "Still Connected, but the Send would block" );
                    }
                else
                    {
                        MyDbg.WriteLine( $"Disconnected: error code {e.NativeErrorCode}!" );
                    }
                }
            finally
                {
                socket.Blocking = blockingState;
                }
            return ret;
            }
        }
    }
