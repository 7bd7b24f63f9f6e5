namespace GuideMaster
{
    using MyDebug;
    using OpenProtocolInterpreter;
    using OpenProtocolInterpreter.Communication;
    using OpenProtocolInterpreter.Time;
    using System;
    using System.Text;
    using Mid = OpenProtocolInterpreter.Mid;

    /// <summary>
    /// Provides a way to send and receive <see cref="Mid"/>'s (interface messages).
    /// </summary>
    public class Connection
    {
        private readonly string ipAddress;

        public int portNumber;   // 4544 for the controller reserved connection or
                                 // 4545, 4546, 4547 etc for the tools connections.
        public bool isOpen;      // flag that indicates state of connection
        public Async async;      // provides all the functions of connection

        public Connection(string ip, int port)
        {
            this.ipAddress = ip;
            this.portNumber = port;
            this.async = new Async(this);
        }

        public Connection(string ip, int port, bool raw) : this(ip, port)
        {
            // Only this overload sets RawReceive; the other keeps Async's default.
            this.async.RawReceive = raw;
        }

        /// <summary>
        /// Connect and wait until connection will be established.
        /// </summary>
        /// <returns>Returns true if connection was established.</returns>
        public bool Open()
        {
            var isOpen = this.async.Connect(this.ipAddress, this.portNumber);
            // The flag mirrors the connect result. SendRaw drops every message while it is false.
            this.isOpen = isOpen;
            return isOpen;
        }

        /// <summary>
        /// Finalizes TCP connection and clear buffers.
        /// </summary>
        public void Close()
        {
            this.async.Disconnect();
            this.isOpen = false;
        }

        /// <summary>
        /// Sends Mid0001 and waits up to one second for Mid0002.
        /// </summary>
        /// <returns>Mid0002, null if failed.</returns>
        public Mid0002 DoCommunicationStart()
        {
            MyDbg.WriteLine($"DoCommunicationStart(port {portNumber})");
            var data = new Mid0001(5);
            this.SendMid(data);
            MyDbg.WriteLine("  Mid0001 sent");
            var mid = this.GetReply(1000);
            // The indicator also gets null on a timeout.
            Global.menuMain.UpdateSuccessIndicator(mid);
            // Any other reply, and a timeout, count as failure and return null.
            if (mid != null && mid.HeaderData.Mid == 2)
            {
                MyDbg.WriteLine("  got reply");
                return (Mid0002)mid;
            }
            else
            {
                MyDbg.WriteLine("  reply failed");
                return null;
            }
        }

        /// <summary>
        /// Get date and time from the controller as DateTime object.
        /// </summary>
        /// <returns></returns>
        public DateTime GetControllerTime()
        {
            MyDbg.WriteLine("GetControllerTime()");
            var data = new Mid0080();
            this.SendMid(data);
            MyDbg.WriteLine("  Mid0080 sent");
            var mid = this.GetReply(1000);
            Global.menuMain.UpdateSuccessIndicator(mid);
            // This is logged even when the read timed out.
            MyDbg.WriteLine("  got reply");
            if (mid != null && mid.HeaderData.Mid == 81)
            {
                return ((Mid0081)mid).Time;
            }
            else
            {
                // DateTime.MinValue marks failure, so callers must compare against it.
                return DateTime.MinValue;
            }
        }

        /// <summary>
        /// Send date and time to controller to ensure correct timestamps of tightening results.
        /// </summary>
        /// <param name="dt">Send Mid0082.Time timestamps in format "yyyy-MM-dd:HH-mm-ss".</param>
        /// <returns>Returns true if succeeded.</returns>
        public bool SetControllerTime(DateTime dt)
        {
            MyDbg.WriteLine("SetControllerTime()");
            var data = new Mid0082(dt);
            this.SendMid(data);
            MyDbg.WriteLine("  Mid0082 sent");
            var mid = this.GetReply(1000);
            Global.menuMain.UpdateSuccessIndicator(mid);
            MyDbg.WriteLine("  got reply");
            // Only a Mid0005 reply counts as success; any other MID or a timeout returns false.
            if (mid != null && mid.HeaderData.Mid == 5)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Sends Mid0003 and waits up to three seconds for the reply.
        /// </summary>
        /// <returns>Returns the received reply, null if none arrived.</returns>
        public Mid DoCommunicationStop()
        {
            var data = new Mid0003();
            this.SendMid(data);
            // The reply is returned unchecked. It is null on timeout and may be any MID.
            var mid = this.GetReply(3000);
            Global.menuMain.UpdateSuccessIndicator(mid);
            return mid;
        }

        /// <summary>
        /// Sends the text as UTF-8 with no terminator added, unlike SendMid. Returns null when
        /// nothing arrives within the timeout.
        /// </summary>
        public string SendGetRaw(string command, int timeout = 1000)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(command);
            this.SendRaw(bytes);
            var reply = this.GetReplyString(timeout);
            if (reply == null)
            {
                MyDbg.WriteLine("connection.GetReplyString() failed");
                return null;
            }
            else
            {
                return reply;
            }
        }

        /// <summary>
        /// Send <see cref="Mid"/>.
        /// </summary>
        public void SendMid(Mid mid)
        {
            MyDbg.WriteLine($"sending Mid {mid.HeaderData.Mid}");
            Global.detailWindow.AppendSend(mid);

            var bytes = mid.PackBytes();
            // The string form is built only for the log.
            var str = mid.Pack();
            MyDbg.WriteLine("  data: '" + str + "'");

            // Manual add of the end of message NULL Character (0x00)
            Array.Resize(ref bytes, bytes.Length + 1);

            // Array.Resize zero-fills the new slot, so the last byte is the 0x00 terminator.
            this.SendRaw(bytes);
        }

        /// <summary>
        /// </summary>
        /// <param name="msg"></param>
        public void SendRaw(byte[] msg)
        {
            // A closed link drops the message without an error. A following GetReply then just
            // waits out its timeout.
            if (!isOpen) { return; }
            this.async.SendRaw(msg);
        }

        /// <summary>
        /// Wait for the response of <see cref="Mid"/> by reading the stream and unpack by the post protocol assigned MID.
        /// </summary>
        /// <exception cref="TimeoutException"/>
        /// <exception cref="InvalidPostProtocolException"/>
        /// <exception cref="InvalidMidException"/>
        /// <param name="timeout">Time to wait for a message.</param>
        /// <returns>Generic object of generic type responsed by receiver.</returns>
        public T GetReply<T>()
        {
            // int.MaxValue milliseconds is about 24.8 days, so this effectively waits until a
            // message arrives.
            return this.GetReply<T>(int.MaxValue);
        }

        public T GetReply<T>(int timeout)
        {
            var mid = GetReply(timeout, null);
            T mid2;
            try
            {
                // ChangeType returns the reply only when it is null or exactly of type T. Any
                // other MID throws, and default(T) is returned, so a wrong reply looks like a
                // timeout.
                mid2 = (T)Convert.ChangeType(mid, typeof(T));
            }
            catch (Exception e)
            {
                mid2 = default(T);
            }
            return mid2;
        }

        /// <summary>
        /// Wait for the response of <see cref="Mid"/> without timeout. By default, Receive mid has the timeout in seconds.
        /// This method will wait until get a message.
        /// </summary>
        /// <exception cref="InvalidPostProtocolException"/>
        /// <exception cref="InvalidMidException"/>
        /// <returns><see cref="Mid"/> Generic object of generic type responsed by receiver.</returns>
        public Mid GetReply()
        {
            return this.GetReply(int.MaxValue, null);
        }

        /// <summary>
        /// Wait for the response of <see cref="Mid"/> by reading the stream and unpack by the post protocol assigned MID.
        /// </summary>
        /// <exception cref="TimeoutException"/>
        /// <exception cref="InvalidPostProtocolException"/>
        /// <exception cref="InvalidMidException"/>
        /// <param name="timeout">Time to wait for a message.</param>
        /// <returns><see cref="Mid"/> Generic object of generic type responsed by receiver.</returns>
        public Mid GetReply(int timeout)
        {
            return this.GetReply(timeout, null);
        }

        /// <summary>
        /// Wait for the response of <see cref="Mid"/> by reading the stream and unpack by the post protocol assigned MID without timeout. 
        /// By default, Receive mid has the timeout in seconds.
        /// This method will wait until get a message.
        /// </summary>
        /// <exception cref="TimeoutException"/>
        /// <exception cref="InvalidPostProtocolException"/>
        /// <exception cref="InvalidMidException"/>
        /// <param name="timeout">Time to wait for a message.</param>
        /// <param name="checkAbort">Provides a delegate to check for abort.</param>
        /// <returns><see cref="Mid"/> Generic object of generic type responsed by receiver.</returns>
        public Mid GetReply(CheckAbortDelegate checkAbort)
        {
            return this.GetReply(int.MaxValue, checkAbort);
        }

        private Mid GetReply(int timeout, CheckAbortDelegate checkAbort)
        {
            Mid mid;
            if (checkAbort == null)
            {
                // Without an abort check, this is a single blocking read for the whole timeout.
                mid = this.async.ReadMid(timeout);
            }
            else
            {
                // Reads in 100 ms slices so checkAbort is consulted between slices. A 1000 ms
                // timeout allows up to 10 reads. The loop stops on abort, on a message, or when
                // the slices add up to the timeout.
                int checkTimout = 100;
                int wait = 0;
                do
                {
                    mid = this.async.ReadMid(checkTimout);
                    wait += checkTimout;
                } while (!checkAbort() && ((mid == null) && (wait < timeout)));
            }
            // Every result, including null from a timeout or abort, goes to the detail window.
            Global.detailWindow.AppendReceive(mid);
            return mid;
        }

        public string GetReplyString(int timeout)
        {
            // String replies bypass the detail window, unlike GetReply.
            return this.async.ReadString(timeout);
        }
    }
}
