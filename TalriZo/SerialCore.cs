using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Text;
using System.Threading;
using AlredorBasics;
using MyDebug;

namespace TalriZo
{
    /// <summary>
    /// Serial transport to a wrench, base station or RF module: CR-terminated ASCII lines,
    /// prefixed with the unit's 9-digit serial number. A receive thread puts every received line
    /// into a ReceivedCommandRepository; SendGet takes the reply from there. OverrideSendGet
    /// routes the same lines to another transport (TCP, pipe).
    /// </summary>
    public class SerialCore
    {
        /// <summary>
        /// What answered on the port.
        /// </summary>
        public enum ConnectedDeviceType
        {
            None,
            PC,
            DeviceTypeWrench,
            RFgatewayOrRFbasestation,
            RFgatewayOrRFmodule,
        }

        /// <summary>
        /// What Connect looks for: a wrench on the cable, a base station serving wrenches, or an
        /// RF module (gateway).
        /// </summary>
        public enum Device_Group_Member
        {
            DEVICE_GROUP_WRENCH,
            Wrench,
            GatewayOrRfModule,
        }

        private const int BaudRate = 115200;

        private readonly ReceivedCommandRepository receivedCommands = new ReceivedCommandRepository();
        private readonly List<string> receiveIgnores = new List<string>();
        private readonly object sendLock = new object();
        private Thread receiveThread;
        private volatile bool clearLine;

        public SerialPort Port { get; private set; }
        public string PortName { get; private set; }
        /// <summary>
        /// Port tried first by Connect; the others follow in the order of SerialPort.GetPortNames.
        /// </summary>
        public string PreferredPortName { get; set; }
        /// <summary>
        /// Attempts per port in Connect.
        /// </summary>
        public int ConnectRetries { get; set; } = 1;
        /// <summary>
        /// Time to wait for a reply in ms.
        /// </summary>
        public int Timeout { get; set; } = 1000;
        public string EndOfCommandString { get; set; } = "\r";
        public Device_Group_Member DeviceGroupMembers { get; set; } = Device_Group_Member.DEVICE_GROUP_WRENCH;
        public ConnectedDeviceType ConnectedDevice { get; private set; } = ConnectedDeviceType.None;
        /// <summary>
        /// Gets the serial-prefixed line (without CR) and returns the reply instead of the serial port.
        /// </summary>
        public Func<string, string> OverrideSendGet { get; set; }


        public SerialCore()
        {
        }


        /// <summary>
        /// Scans the ports (preferred one first), opens each and identifies the device: "SNR" for a
        /// wrench, "^" for a base station or RF module, the one asked for by DeviceGroupMembers first.
        /// </summary>
        /// <returns>true if a device answered; ConnectedDevice and PortName tell which and where</returns>
        public bool Connect()
        {
            Disconnect();

            List<string> portNames = new List<string>();
            if (!string.IsNullOrEmpty(PreferredPortName)) portNames.Add(PreferredPortName);
            portNames.AddRange(SerialPort.GetPortNames().Where(p => p != PreferredPortName));

            foreach (string portName in portNames)
            {
                for (int i = 0; i < Math.Max(1, ConnectRetries); i++)
                {
                    if (!Open(portName)) break;

                    ConnectedDevice = Identify();
                    if (ConnectedDevice != ConnectedDeviceType.None)
                    {
                        MyDbg.WriteLine($"SerialCore: {ConnectedDevice} on {portName}");
                        return true;
                    }
                    Close();
                }
            }
            MyDbg.WriteLine(ConsoleColor.Red, "SerialCore: no device found");
            return false;
        }


        /// <summary>
        /// Opens the given (Bluetooth) COM port without a scan or identification and takes the
        /// given device type; the serial number (0: none) is not checked here.
        /// </summary>
        public bool ConnectBluetooth(string portName, ConnectedDeviceType deviceType, int serNum)
        {
            Disconnect();
            if (!Open(portName)) return false;

            ConnectedDevice = deviceType;
            return true;
        }


        public void Disconnect()
        {
            Close();
            ConnectedDevice = ConnectedDeviceType.None;
        }


        /// <summary>
        /// Received lines starting with the text (after a serial number) are dropped, e.g. "SNR"
        /// broadcasts on an RF module.
        /// </summary>
        public void AddReceiveIgnore(string text)
        {
            lock (receiveIgnores)
            {
                if (!receiveIgnores.Contains(text)) receiveIgnores.Add(text);
            }
        }


        public void RemoveReceiveIgnore(string text)
        {
            lock (receiveIgnores)
            {
                receiveIgnores.Remove(text);
            }
        }


        /// <summary>
        /// Writes the text as it is (no serial number, no CR), e.g. "&amp;B".
        /// </summary>
        public void Send(string text)
        {
            if (Port == null || !Port.IsOpen) return;
            Port.Write(text);
        }


        public string SendGet(string cmd, int serNum = 0)
        {
            return SendGet(cmd, serNum, true);
        }


        /// <summary>
        /// Sends the command and waits Timeout ms for the reply. The serial number addresses a
        /// wrench behind a base station, RF module or another transport; serial number 0 and a
        /// wrench on the port itself take no prefix.
        /// </summary>
        /// <returns>the reply without CR and without the echoed serial number, or null</returns>
        public string SendGet(string cmd, int serNum, bool verbose)
        {
            if (cmd == null) return null;
            string prefix = (serNum > 0 && ConnectedDevice != ConnectedDeviceType.DeviceTypeWrench) ? serNum.ToString("D9") : "";
            string line = prefix + cmd;
            string reply;

            lock (sendLock)
            {
                if (OverrideSendGet != null)
                {
                    reply = OverrideSendGet(line);
                }
                else
                {
                    if (Port == null || !Port.IsOpen) return null;
                    receivedCommands.Clear();
                    clearLine = true;
                    try
                    {
                        Port.Write(line + EndOfCommandString);
                    }
                    catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is TimeoutException)
                    {
                        MyDbg.WriteLine(ConsoleColor.Red, $"SerialCore: sending '{line}' failed: {ex.Message}");
                        return null;
                    }
                    reply = receivedCommands.GetReceiveCmd(Timeout)?.Command;
                }
            }

            if (reply != null && prefix != "" && reply.StartsWith(prefix)) reply = reply.Substring(prefix.Length);
            if (verbose) MyDbg.WriteLine($"SerialCore: '{line}' -> '{reply}'");
            return reply;
        }


        private ConnectedDeviceType Identify()
        {
            ConnectedDeviceType baseType = (DeviceGroupMembers == Device_Group_Member.GatewayOrRfModule) ?
                ConnectedDeviceType.RFgatewayOrRFmodule : ConnectedDeviceType.RFgatewayOrRFbasestation;

            if (DeviceGroupMembers == Device_Group_Member.DEVICE_GROUP_WRENCH)
            {
                if (new Command_SNR(this).ExecuteCommand()) return ConnectedDeviceType.DeviceTypeWrench;
                if (new Command__MC(this).ExecuteCommand()) return baseType;
            }
            else
            {
                if (new Command__MC(this).ExecuteCommand()) return baseType;
                if (new Command_SNR(this).ExecuteCommand()) return ConnectedDeviceType.DeviceTypeWrench;
            }
            return ConnectedDeviceType.None;
        }


        private bool Open(string portName)
        {
            Close();
            try
            {
                Port = new SerialPort(portName, BaudRate, Parity.None, 8, StopBits.One);
                Port.Encoding = Encoding.ASCII;
                Port.WriteTimeout = Math.Max(Timeout, 100);
                Port.Open();
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is InvalidOperationException || ex is ArgumentException)
            {
                MyDbg.WriteLine(ConsoleColor.Red, $"SerialCore: cannot open {portName}: {ex.Message}");
                Port = null;
                return false;
            }
            PortName = portName;
            receivedCommands.Clear();
            receiveThread = new Thread(ReceiveLoop) { IsBackground = true, Name = "SerialCore receive " + portName };
            receiveThread.Start(Port);
            return true;
        }


        /// <summary>
        /// Closing the port ends the receive thread's pending read.
        /// </summary>
        private void Close()
        {
            if (Port != null)
            {
                try
                {
                    Port.Close();
                }
                catch (IOException)
                {
                }
            }
            receiveThread?.Join(1000);
            receiveThread = null;
        }


        /// <summary>
        /// Collects received bytes into lines (CR ends a line, LF is dropped) and adds the lines of
        /// one read that no receive ignore matches together, so the waiting command takes the youngest.
        /// </summary>
        private void ReceiveLoop(object portObject)
        {
            Stream stream = ((SerialPort)portObject).BaseStream;
            byte[] buffer = new byte[256];
            StringBuilder line = new StringBuilder();

            while (true)
            {
                int count;
                try
                {
                    count = stream.Read(buffer, 0, buffer.Length);
                }
                catch (Exception ex) when (ex is IOException || ex is InvalidOperationException || ex is ObjectDisposedException || ex is OperationCanceledException)
                {
                    break;
                }
                if (count <= 0) break;
                // A piece of a line left from before the last command was sent belongs to no reply.
                if (clearLine) { clearLine = false; line.Clear(); }

                List<string> lines = new List<string>();
                for (int n = 0; n < count; n++)
                {
                    char c = (char)buffer[n];
                    if (c == '\n') continue;
                    if (c != '\r')
                    {
                        line.Append(c);
                        continue;
                    }

                    string s = line.ToString();
                    line.Clear();
                    string body = s.StartsWithSerialNumber() ? s.Substring(9) : s;
                    bool ignore;
                    lock (receiveIgnores)
                    {
                        ignore = receiveIgnores.Any(i => body.StartsWith(i));
                    }
                    if (!ignore) lines.Add(s);
                }
                if (lines.Count > 0) receivedCommands.Add(lines.ToArray());
            }
        }
    }
}
