using OpenProtocolInterpreter;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using MyDebug;
using OpenProtocolInterpreter.Communication;
using AlredorBasics;
using System.Drawing;

namespace GuideMaster
{
    /// <summary>
    /// Open Protocol client over TCP. Incoming text is split into messages, and each goes to the
    /// action registered for its MID number or is queued for ReadString and ReadMid.
    /// </summary>
    public class Async
    {
        // State object for receiving data from remote device.  
        public class StateObject
        {
            // Client socket.  
            public Socket workSocket = null;
            // Size of receive buffer.  
            public const int BufferSize = 256;
            // Receive buffer.  
            public byte[] buffer = new byte[BufferSize];
            // Received data string.  
            public StringBuilder sb = new StringBuilder();
        }

        private readonly System.Net.Sockets.Socket client;
        public bool RawReceive { get; set; }
        // ManualResetEvent instances signal completion.  
        private readonly EventWaitHandle connectDone = new EventWaitHandle(false, EventResetMode.AutoReset);
        private readonly EventWaitHandle sendDone = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// One per connection, like its queue. Manual reset keeps it signalled while the queue
        /// holds entries, and ReadString resets it only when the queue becomes empty.
        /// </summary>
        private readonly EventWaitHandle midReceivedHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        private readonly List<string> midReceiveList;
        private readonly List<MidAction> midActionList;
        private readonly Mutex midReceiveListMutex;
        private readonly Connection connection;
        // Start of a message whose rest comes with the next receive event.
        private string receiveRest = "";

        public Async(Connection connection)
        {
            this.connection = connection;
            midReceiveList = new List<string>();
            midActionList = new List<MidAction>();
            client = new System.Net.Sockets.Socket(SocketType.Stream, ProtocolType.Tcp);
            midReceiveListMutex = new Mutex();
        }

        public bool TestAction()
        {
            MyDbg.WriteLine("----------------- TestAction -----------------");
            return true;
        }

        public bool Connect(string ip, int port)
        {
            MyDbg.WriteLine($"trying to connect to {ip} port {port}");
            try
            {
                client.BeginConnect(ip, port, new AsyncCallback(ConnectCallback), client);
            }
            catch (Exception e)
            {
                MyDbg.WriteLine(ConsoleColor.Red, $"client.BeginConnect failed: \n{e}");
                return false;
            }
            // A failed connect is only logged in ConnectCallback, so the caller then sees the 3000
            // ms timeout and false.
            if (!connectDone.WaitOne(3000))
            {
                MyDbg.WriteLine(ConsoleColor.Red, "client.BeginConnect() timed out");
                return false;
            }
            MyDbg.WriteLine("starting asynchronous reception");
            // Start to receive objects from connection
            Receive(client);
            return true;
        }

        public void Disconnect()
        {
            // With reuseSocket false this socket cannot connect again, and it is created only once
            // in the constructor.
            client.Disconnect(false);
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.  
                Socket client = (Socket)ar.AsyncState;

                // Complete the connection.  
                client.EndConnect(ar);

                MyDbg.WriteLine($"Socket connected to {client.RemoteEndPoint.ToString()}");

                // Signal that the connection has been made.  
                connectDone.Set();
            }
            catch (Exception e)
            {
                MyDbg.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Returns without sending when the socket is not connected. The outcome of the send is
        /// only logged in SendCallback.
        /// </summary>
        public void SendRaw(byte[] msg) 
        {
            if (!client.Connected)
                return;
            if (Global.vxConnection != null)
            {
                Global.vxConnection.ledActivityC.Mode = RalreTro.Led.Status.Transfer;
            } 
            // Begin sending the data to the remote device.  
            try
            {
                client.BeginSend(msg, 0, msg.Length, 0, new AsyncCallback(SendCallback), client);
            }
            catch (Exception)
            {
            }
        }

        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.  
                Socket client = (Socket)ar.AsyncState;
                // Complete sending the data to the remote device.  
                int bytesSent = client.EndSend(ar);
                MyDbg.WriteLine($"Sent {bytesSent} bytes to server.");
                // Signal that all bytes have been sent.  
                sendDone.Set();
            }
            catch (Exception e)
            {
                MyDbg.WriteLine(e.ToString());
            }
        }

        private void Receive(Socket client)
        {
            try
            {
                // Create the state object.  
                StateObject state = new StateObject();
                state.workSocket = client;

                // Begin receiving the data from the remote device.  
                client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                    new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception e)
            {
                MyDbg.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// Data arrives in chunks of up to 256 bytes. Chunks are collected while Available reports
        /// pending bytes, and the batch is parsed once none are left. A zero-byte read while the
        /// socket is still connected means the peer closed the connection, and it is reported as
        /// lost; after Disconnect it is not.
        /// </summary>
        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the state object and the client socket   
                // from the asynchronous state object.  
                StateObject state = (StateObject)ar.AsyncState;
                Socket client = state.workSocket;

                // Read data from the remote device.  
                int bytesRead = client.EndReceive(ar);

                if (bytesRead > 0)
                {
                    if (Global.vxConnection != null)
                    {
                        Global.vxConnection.ledActivityC.Mode = RalreTro.Led.Status.Transfer;
                    }
                    // There might be more data, so store the data received so far.  
                    state.sb.Append(Encoding.ASCII.GetString(state.buffer, 0, bytesRead));

                    // Get the rest of the data.  
                    if (client.Available > 0)
                    {
                        client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                            new AsyncCallback(ReceiveCallback), state);
                    }
                    else
                    {
                        var data = state.sb.ToString();
                        // The state object is reused for the next receive, so the builder is
                        // emptied before the batch is passed on.
                        state.sb.Clear();
                        AddReceivedData(data);

                        client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                            new AsyncCallback(ReceiveCallback), state);
                    }
                }
                else if (client.Connected)
                {
                    Global.menuDevices.ConnectionLost();
                }
            }
            catch (Exception e)
            {
                MyDbg.WriteLine("##### Verbindung getrennt 1 #####");
                // Any exception here, including EndReceive on a closed socket, is reported as a
                // lost connection.
                Global.menuDevices.ConnectionLost();
            }
        }

        // der Empfangsstrom kann über mehrere Aufrufe von ReceiveCallback() kommen
        private void AddReceivedData(string s)
        {
            // In raw mode the whole batch is queued as it is, without splitting it into messages.
            if (RawReceive)
            {
                midReceiveListMutex.WaitOne();
                midReceiveList.Add(s);
                midReceivedHandle.Set();
                midReceiveListMutex.ReleaseMutex();
                return;
            }
            // Each message starts with a four-digit length and a four-digit MID number in a
            // 20-character header. The length leaves out the terminating character, so a message
            // takes length + 1 characters. For example, two messages of length 20 plus one stray
            // character are cut after 21 and 42 characters, and the last character waits for the
            // next receive event.
            s = receiveRest + s;
            receiveRest = "";
            while (s.Length >= 20 + 1)
            {
                // An unreadable header ends parsing, and the rest of the batch is dropped.
                if (!int.TryParse(s.Left(4), out var length) 
                    || length < 20)
                {
                    break;
                }
                if (!int.TryParse(s.Substring(4, 4), out var midNr) 
                    || midNr <= 0)
                {
                    break;
                }
                if (length > s.Length - 1)
                {
                    // received mid is too short, kept until the next receive event completes it
                    MyDbg.WriteLine(ConsoleColor.Red, $"  mismatch: {length} >= {s.Length}");
                    receiveRest = s;
                    break;
                }
                // define mid and remaining string
                var mid = s.Left(length + 1);
                s = s.Substring(length + 1);
                // handle mid
                MyDbg.WriteLine($@"async received Mid {midNr:D4}: '{mid}'");
                var midAction = midActionList.FirstOrDefault(a => a.MidNr == midNr);
                if (midAction != null) 
                {
                    // action defined
                    Mid retMid = null;
                    // ParseMidString returns null on failure, so AppendReceive and the action can
                    // be given null. Exceptions from either are caught here and the loop goes on.
                    try
                    {
                        retMid = ParseMidString(mid);
                        Global.detailWindow.AppendReceive(retMid, null);
                        // Actions run on the socket callback thread. The next receive is posted
                        // only after every message in the batch has been handled.
                        midAction.Action(connection, retMid);
                    }
                    catch (Exception e)
                    {
                    }
                }
                else 
                {
                    // no action defined
                    midReceiveListMutex.WaitOne();
                    midReceiveList.Add(mid);
                    midReceivedHandle.Set();
                    midReceiveListMutex.ReleaseMutex();
                }
            }
            // A start shorter than a header also waits for the rest of its message.
            if (s.Length <= 20)
                receiveRest = s;
        }

        /// <summary>
        /// Returns the oldest queued string, or null when nothing arrives within timeout
        /// milliseconds.
        /// </summary>
        public string ReadString(int timeout)
        {
            string str = null;

            bool success = midReceivedHandle.WaitOne(timeout);
            MyDbg.WriteLine($"  success: {success}");
            if (!success) return null;

            midReceiveListMutex.WaitOne();

            if (midReceiveList.Count == 0)
            {
                MyDbg.WriteLine($"  midReceiveList is empty, this should never happen");
            }
            else
            {
                str = midReceiveList[0];
                midReceiveList.RemoveAt(0);
            }
            // The reset happens inside the mutex, so an entry added between the count check and
            // the reset cannot leave the handle unsignalled.
            if (midReceiveList.Count == 0)
            {
                midReceivedHandle.Reset();
            }
            midReceiveListMutex.ReleaseMutex();
            return str;
        }

        public Mid ReadMid(int timeout)
        {
            MyDbg.WriteLine($"  ReadMid()...");
            var str = ReadString(timeout);
            if (str == null)
                return null;
            var mid = ParseMidString(str);
            if (mid != null)
            {
                MyDbg.WriteLine($"  ReadMid(): read and parsed reply from controller, Mid: '{mid.HeaderData.Mid}'");
            }
            else
            {
                MyDbg.WriteLine($"  ReadMid(): reply from controller failed");
            }
            return mid;
        }

        private Mid ParseMidString(string str) 
        {
            try
            {
                return Global.midInterpreter.Parse(str);
            }
            catch (Exception e)
            {
                MyDbg.WriteLine($"  Parse() exception: {e}");
                return null;
            }
        }

        // manage mid actions
        public class MidAction
        {
            public Connection Connection { get; set; }
            public int MidNr { get; set; }
            public MidActionDelegate Action { get; set; }
            public MidAction(Connection connection, int midNr, MidActionDelegate action)
            {
                Connection = connection;
                MidNr = midNr;
                Action = action;
            }
        }

        /// <summary>
        /// Keeps at most one action per MID number, and a second registration replaces the first.
        /// </summary>
        public void AddMidAction(int midNr, MidActionDelegate action)
        {
            var midAction = midActionList.FirstOrDefault(a => a.MidNr == midNr);
            if (midAction != null)
            {
                MyDbg.WriteLine($"AddMidAction({midNr}) called twice, replacing old entry");
                midActionList.Remove(midAction);
            }
            midAction = new MidAction(connection, midNr, action);
            midActionList.Add(midAction);
        }

        public void RemMidAction(int midNr) 
        {
            var midAction = midActionList.FirstOrDefault(a => a.MidNr == midNr);
            if (midAction == null)
            {
                MyDbg.WriteLine($"RemMidAction({midNr}): mid not found");
                return;
            }
            midActionList.Remove(midAction);
        }

    }
}
