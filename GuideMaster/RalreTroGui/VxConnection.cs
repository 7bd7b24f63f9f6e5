/*
 * Links this program to an XML controller over two TCP channels: it opens an outgoing connection
 * (port A) to send requests and waits for replies, and it listens locally (port B) for telegrams
 * the controller sends, answering each request there. Every telegram at port B must carry XML
 * revision 201 and the next MID in sequence; a wrong MID makes both sides restart their count
 * through an RST with MID 0. A keep-alive object sends periodic keep-alives on port A and raises a
 * watchdog when port B falls silent. Connection and traffic state are shown on six LED ellipses,
 * and the shared flag Global.firstTelegramReceived records whether the current link has answered a
 * request yet.
 */
using MyDebug;
using System;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;
using RalreTro;
using RalreTro.Tags;
using RalreTro.Telegrams;

namespace GuideMaster.RalreTroGui
{
    /// <summary>
    /// Holds no socket after construction; Open creates both channels and Close stops them, and
    /// SendGetDistant returns null until Open has assigned distantConnection.
    /// </summary>
    public class VxConnection
    {
	
        private readonly string localIpAddress;
        private readonly string distantIpAddress;

        private readonly int localPortNumber;
        private readonly int distantPortNumber;

        /// <summary>
        /// Built with two callbacks: the first sends keep-alives on port A, the second reports a
        /// silent port B. RestartCyclic is called after each message sent on port A, and
        /// RestartTimeout after each valid telegram at port B.
        /// </summary>
        private RalreTro.KeepAlive vxKeepAlive;
        /// <summary>
        /// MID of the last telegram taken at port B, where 0 means nothing has been received since
        /// the last reset; the next expected MID is derived from it through
        /// distantConnection.NextMid.
        /// </summary>
        public int lastReceivedMid = 0;

        /// <summary>
        /// Null until Open runs; the keep-alive callback and SendGetDistant check for that.
        /// </summary>
        public DistantConnection distantConnection = null;
        public RalreTro.PortB xmlPortB = null;

        /// <summary>
        /// A LEDs show the outgoing connection, B LEDs the local listener; each pairs a connect
        /// state with an activity state.
        /// </summary>
        private readonly RalreTro.Led ledConnectA;
        private readonly RalreTro.Led ledActivityA;
        private readonly RalreTro.Led ledConnectB;
        private readonly RalreTro.Led ledActivityB;
        public readonly RalreTro.Led ledConnectC;
        public readonly RalreTro.Led ledActivityC;

        public VxConnection(string localIp, int localPort, string distantIp, int distantPort)
        {
            localIpAddress = localIp;
            distantIpAddress = distantIp;
            localPortNumber = localPort;
            distantPortNumber = distantPort;
            lastReceivedMid = 0;

            // Created but not started here; the watchdog starts only after the first request at
            // port B has been answered.
            vxKeepAlive = new RalreTro.KeepAlive(KeepAliveCyclicTimedOut, KeepAliveTimeoutTimedOut);

            // Each Led gets its UI ellipse and LedChange, which it calls with the ellipse and a
            // colour string whenever its Mode changes.
            ledConnectA = new Led(Global.menuDevicesRalreTro.PortALed_Ellipse, LedChange);
            ledActivityA = new Led(Global.menuDevicesRalreTro.ActivityALed_Ellipse, LedChange);
            ledConnectB = new Led(Global.menuDevicesRalreTro.PortBLed_Ellipse, LedChange);
            ledActivityB = new Led(Global.menuDevicesRalreTro.ActivityBLed_Ellipse, LedChange);
            ledConnectC = new Led(Global.menuDevicesRalreTro.PortCLed_Ellipse, LedChange);
            ledActivityC = new Led(Global.menuDevicesRalreTro.ActivityCLed_Ellipse, LedChange);
        }

        public bool Open()
        {
            Global.firstTelegramReceived = false;

            // The listener starts before the outgoing connection, so when the outgoing open fails,
            // Close stops the listener again.
            xmlPortB = new RalreTro.PortB(localIpAddress, localPortNumber.ToString());
            xmlPortB.Start();
            xmlPortB.delegateConnected = SetConnectedLedB;
            xmlPortB.delegateTransfer = SetTransferLedB;
            xmlPortB.delegateReceived = ReceivedDataAtPortB;

            distantConnection = new RalreTro.DistantConnection(distantIpAddress, distantPortNumber, ActivityA, "PortA");
            // Try is shown for the duration of the blocking Open, then replaced by Tcp or Fail.
            ledConnectA.Mode = Led.Status.Try;
            bool success = distantConnection.Open();
            if (success)
            {
                ledConnectA.Mode = Led.Status.Tcp;
                // Subscribed only once the connection is open, so every later send on port A
                // restarts the keep-alive cycle.
                distantConnection.MessageSent += MessageSentToDistantPortA;
            }
            else
            {
                // Close leaves ledConnectA at None, so Fail is set afterwards to remain visible.
                Close();
                ledConnectA.Mode = Led.Status.Fail;
            }

            return success;
        }

        private void MessageSentToDistantPortA(object o, EventArgs m)
        {
            vxKeepAlive.RestartCyclic();
        }

        private bool SendInitTelegram()
        {
            RalreTro.Telegrams.Tel_Init telegram = new RalreTro.Telegrams.Tel_Init();
            RalreTro.Telegrams.VxTelegram responseTelegram = SendGetDistant(telegram);
            // Any parsed response counts as success, even one whose COD is an error, because
            // SendGetDistant returns such telegrams instead of null.
            bool success = responseTelegram != null;
            ledConnectA.Mode = success ? Led.Status.Xml : Led.Status.Fail;
            return success;
        }

        /// <summary>
        /// Passed to DistantConnection in Open as its activity callback.
        /// </summary>
        public void ActivityA()
        {
            ledActivityA.Mode = Led.Status.Transfer;
        }

        delegate void OPDelegate();

        /// <summary>
        /// LEDs can change from network or timer threads, so the fill is set through the main
        /// window's dispatcher. BeginInvoke is asynchronous, so this returns before the colour
        /// changes. BrushConverter accepts names such as "Red" or hex strings such as "#FF00FF00";
        /// an unknown string throws inside the dispatcher call.
        /// </summary>
        void LedChange(object led, string color)
        {
            Ellipse ellipse = (Ellipse)led;
            BrushConverter bc = new BrushConverter();

            Global.menuMain.Dispatcher.BeginInvoke(new OPDelegate(() =>
            {
                ellipse.Fill = (Brush)bc.ConvertFromString(color);
            }));
        }

        private void ReceivedDataAtPortB(byte[] data)
        {
            MyDbg.WriteLine("Received Data @ PortB");
            ledActivityB.Mode = Led.Status.Transfer;

            RalreTro.VxHeader vh = new RalreTro.VxHeader();
            bool success = vh.ParseData(data);
            if (success)
            {
                // Keep-alives are logged only when ShowKeepAlive is set, because they arrive
                // continuously.
                if (vh.TYP != RalreTro.VxHeader.MessageType.M31_KeepAlive || Global.settings.ShowKeepAlive)
                {
                    MyProt.WriteLine(ConsoleColor.Magenta, $"received XML-Telegram @PortB: {vh}");
                }

                // Only revision 201 is accepted. A request with another revision gets a c05 reply;
                // other message types are dropped without a reply, and neither the MID nor the
                // watchdog is touched.
                if (vh.REV != 201)
                {
                    MyProt.WriteLine(ConsoleColor.Red, $"Telegramm mit nicht unterstützter XML-Version {vh.REV}");
                    if (vh.TYP == RalreTro.VxHeader.MessageType.M10_Request)
                    {
                        RalreTro.Telegrams.Tel_Reply telr = new RalreTro.Telegrams.Tel_Reply(vh.MID, RalreTro.VxHeader.ErrorCode.c05_auskesselXmlVersion);
                        SendReply(telr);
                    }
                    return;
                }

                // The expected MID is computed from the previous value before lastReceivedMid is
                // overwritten with the new one.
                int expectedMid = distantConnection.NextMid(lastReceivedMid);
                lastReceivedMid = vh.MID;
                if (vh.MID != expectedMid)
                {
                    MyProt.WriteLine(ConsoleColor.Red, $"Telegramm mit fehlerhafter MID: empfangen: {vh.MID}, erwartet: {expectedMid}");

                    if (vh.TYP == RalreTro.VxHeader.MessageType.M10_Request)
                    {
                        RalreTro.Telegrams.Tel_Reply telr = new RalreTro.Telegrams.Tel_Reply(vh.MID, RalreTro.VxHeader.ErrorCode.c01_invalidMid);
                        SendReply(telr);
                    }

                    // After a mismatch both directions restart: the local expectation goes back to
                    // 0, and the RST resets the outgoing count, so the next incoming telegram is
                    // checked against NextMid(0).
                    lastReceivedMid = 0;
                    SendRstWithMid0();

                    return;
                }

                // Only telegrams that passed the version and MID checks keep the watchdog from
                // firing.
                vxKeepAlive.RestartTimeout();

                if (vh.TYP == RalreTro.VxHeader.MessageType.M11_Response)
                {
                    // Responses get no reply telegram, so their content is only parsed and logged.
                    success = HandleReceivedData(data, null);
                }

                if (vh.TYP == RalreTro.VxHeader.MessageType.M31_KeepAlive)
                {
                    // Keep-alives are answered with c00 and their payload is not parsed; verbose
                    // is off to keep the log quiet.
                    RalreTro.Telegrams.Tel_Reply replyTelegram = new RalreTro.Telegrams.Tel_Reply(vh.MID, RalreTro.VxHeader.ErrorCode.c00_ok);
                    success = SendReply(replyTelegram, false);
                }

                if (vh.TYP == RalreTro.VxHeader.MessageType.M10_Request)
                {
                    // The reply starts as c00; HandleReceivedData and the parser it calls can
                    // overwrite COD before the reply is sent.
                    RalreTro.Telegrams.Tel_Reply replyTelegram = new RalreTro.Telegrams.Tel_Reply(vh.MID, RalreTro.VxHeader.ErrorCode.c00_ok);
                    success = HandleReceivedData(data, replyTelegram);
                    // A code the parser has set (XML syntax, XML version) stays in the reply.
                    if (!success && replyTelegram.Header.COD == RalreTro.VxHeader.ErrorCode.c00_ok) replyTelegram.Header.COD = RalreTro.VxHeader.ErrorCode.c04_internalXmlError;
                    // A reply is sent whether or not handling succeeded, so every request with a
                    // valid header, revision and MID gets an answer.
                    success = SendReply(replyTelegram);
                    MyProt.WriteLine(ConsoleColor.Magenta, $"replied to received telegram (success: {success})\n");

                    // The first successfully answered request marks the link as live and starts
                    // the watchdog once. Open, Close and a new port B connection clear the flag, so
                    // a new link goes through this again.
                    if (success && !Global.firstTelegramReceived)
                    {
                        ledConnectB.Mode = Led.Status.Xml;
                        Global.menuDevices.SetDeviceStatusLive(MenuDevices.DeviceStatusColor.PaleGreen, Global.GetLoc("Device_ConnectedWith") + " XML-Controller");
                        vxKeepAlive.Start();
                        MyDbg.WriteLine("started KeepAlive watchdog");
						Global.firstTelegramReceived = true;
                    }
                }
			}
            else
            {
                // Data with an unparsable header gets no reply and changes neither the MID nor the
                // watchdog.
                MyProt.WriteLine(ConsoleColor.Red, "unbekannte Daten am lokalen PortB empfangen");
            }
        }
		
		/// <summary>
		/// in derzeitiger Implementation nur zum versenden von Antworten 
		/// </summary>
        private bool SendReply(RalreTro.Telegrams.VxTelegram vt, bool verbose = true)
        {
            // Used for every reply on port B; keep-alive replies pass verbose false to skip the
            // two log lines. Returns the result of xmlPortB.Send.
            if (verbose)
            {
                MyProt.WriteLine(ConsoleColor.Cyan, $"sending reply telegram: {vt}");
            }
            bool success = xmlPortB.Send(vt);
            if (verbose)
            {
                MyProt.WriteLine(ConsoleColor.Cyan, $"sent reply telegram (success: {success})");
            }
            return success;
        }

		/// <summary>
 		/// CallBack von PortB - tcpListen geht live
		/// </summary>
        private void SetConnectedLedB(bool ledOn)
        {
            // Called by PortB with true when a controller connects and false when it disconnects.
            MyProt.WriteLine(ConsoleColor.Magenta, $"PortB connected: {ledOn}");
            if (ledOn)
            {
                // A controller that connects again starts its MIDs at 1, and its first answered
                // request marks the link as live again.
                lastReceivedMid = 0;
                Global.firstTelegramReceived = false;
                ledConnectB.Mode = Led.Status.Tcp;
                // A new connection on port B triggers an init telegram on port A; its result only
                // changes ledConnectA.
                SendInitTelegram();
            }
            else
            {
                // Disconnect clears both B LEDs and stops the watchdog; the MID and the live flag
                // are reset on the next connect instead.
                ledConnectB.Mode = Led.Status.None;
                ledActivityB.Mode = Led.Status.None;
                vxKeepAlive.Stop();
            }
        }

        private void SetTransferLedB()
        {
            ledActivityB.Mode = Led.Status.Transfer;
        }

        public void Close()
        {
			// Cleared first, so a later Open or reconnect starts the watchdog again after its
			// first answered request.
			Global.firstTelegramReceived = false;
											  

            if (vxKeepAlive != null)
            {
                vxKeepAlive.Stop();
            }
            // ledConnectA shows Try while the connection closes and None once it is closed.
            ledConnectA.Mode = Led.Status.Try;
            // The null checks cover Close being called before Open or after a failed Open.
            if (distantConnection != null)
            {
                distantConnection.Close();
            }
            ledConnectA.Mode = Led.Status.None;
            if (xmlPortB != null)
            {
                xmlPortB.Stop();
            }
        }

        /// <summary>
        /// Returns true for an empty payload and false for a bad header, a SIZ that does not fit or
        /// XML that does not parse. The parsed telegram is only logged.
        /// </summary>
        private bool HandleReceivedData(byte[] data, RalreTro.Telegrams.Tel_Reply replyTelegram)
        {
            MyDbg.WriteLine("HandleReceivedData()...");
            RalreTro.VxHeader vh = new RalreTro.VxHeader();
            bool success = vh.ParseData(data);
            if (!success)
            {
                MyProt.WriteLine(ConsoleColor.Red, $"error in header");
                replyTelegram.Header.COD = VxHeader.ErrorCode.c99_other;
                return false;
            }
            // An empty payload returns true before the SIZ range check, so a header with SIZ 0 is
            // valid even if extra bytes follow.
            if (vh.SIZ == 0)
            {
                if (vh.TYP != RalreTro.VxHeader.MessageType.M31_KeepAlive || Global.settings.ShowKeepAlive)
                {
                    MyProt.WriteLine(ConsoleColor.Magenta, $"no XML data");
                }
                return true;
            }

            // SIZ must fit in the bytes after the header: with 100 bytes received, SIZ may be at
            // most 100 − VxHeader.Size.
            if (vh.SIZ < 0 || vh.SIZ > data.Length - VxHeader.Size)
            {
                MyProt.WriteLine(ConsoleColor.Red, $"error in header: SIZ {vh.SIZ} exceeds received data length {data.Length}");
                return false;
            }

            // The payload is decoded as UTF-8, starting right after the fixed-size header.
            string xml = System.Text.Encoding.UTF8.GetString(data, VxHeader.Size, vh.SIZ);

            if (Global.settings.ShowDataTransferXml)
            {
                MyProt.WriteLine(ConsoleColor.Magenta, $"XML-Daten:");
                MyProt.WriteLine(ConsoleColor.Yellow, xml);
            }

            // The parser gets the reply telegram so it can set an error code, and
            // CalledForEveryChild for each child tag; a null result counts as failure.
            RalreTro.Tags.VxTag parsedTag = RalreTro.VxParse.ParseTags(xml, replyTelegram, CalledForEveryChild);
            if (parsedTag == null)
                return false;

            // The telegram is only built for the log and is not returned.
            RalreTro.Telegrams.VxTelegram tel = new RalreTro.Telegrams.VxTelegram(vh.TYP);
            tel.AddTag(parsedTag);

            if (Global.settings.ShowDataTransferTel)
            {
                MyProt.WriteLine(ConsoleColor.Magenta, $"Telegramm-Daten:");
                MyProt.WriteLine(ConsoleColor.Magenta, tel);
            }

            return true;
        }

        /// <summary>
        /// Logs tags as they are parsed. Only PNR and GRP get extra output; a GRP is searched for
        /// ERR, MSG and PCL children, and each one found is written to the protocol.
        /// </summary>
        private void CalledForEveryChild(RalreTro.Tags.VxTag tag, params object[] args)
        {
            MyDbg.WriteLine($"received {tag}");
            switch (tag.Name)
            {
                case "PNR":
                    {
                        MyDbg.WriteLine("--------- PNR ---------");
                        break;
                    }
                case "GRP":
                    {
                        MyDbg.WriteLine("--------- GRP ---------");
                        GRP group = tag as GRP;
                        ERR error = group.GetChild("ERR") as ERR;
                        if (error != null)
                        {
                            // A missing or non-ComesGoes EST value is logged as Undefined.
                            VxTagComesGoes.ComesGoes comesGoes = error["EST"] is VxTagComesGoes.ComesGoes ? (VxTagComesGoes.ComesGoes)error["EST"] : VxTagComesGoes.ComesGoes.Undefined;
                            // Errors that come are written in a colour other than red; all other
                            // error states are written in red.
                            MyProt.WriteLine(comesGoes == VxTagComesGoes.ComesGoes.Comes ? (ConsoleColor)30 : ConsoleColor.Red, $"received error {new EST(comesGoes)}: class {error["ECL"]}, code {error["ERC"]}, '{error["ERT"]}', channel {error["KNR"]}");
                        }
                        MSG msg = group.GetChild("MSG") as MSG;
                        if (msg != null)
                        {
                            VxTagComesGoes.ComesGoes comesGoes = msg["MGS"] is VxTagComesGoes.ComesGoes ? (VxTagComesGoes.ComesGoes)msg["MGS"] : VxTagComesGoes.ComesGoes.Undefined;
                            MyProt.WriteLine(ConsoleColor.Yellow, $"received message {new MSG(comesGoes)}: class {msg["MCL"]}, code {msg["MGC"]}, '{msg["MGT"]}', channel {msg["KNR"]}");
                        }
                        PCL paramChange = group.GetChild("PCL") as PCL;
                        if (paramChange != null)
                        {
                            MyProt.WriteLine(ConsoleColor.Yellow, $"received param change: program {paramChange["PRG"]}, user {paramChange["USR"]}, channel {paramChange["KNR"]}");
                        }
                        break;
                    }
            }
        }

        /// <summary>
        /// Sends a telegram on port A and waits for the reply. Returns null without a connection,
        /// with no answer, or with a bad header, an oversized SIZ or XML that does not parse. A
        /// reply with an error COD is still returned, and c01 also sends an RST to resynchronise
        /// MIDs.
        /// </summary>
        public RalreTro.Telegrams.VxTelegram SendGetDistant(RalreTro.Telegrams.VxTelegram sendTelegram)
        {
            if (distantConnection == null)
            {
                MyDbg.WriteLine("distantConnection == null");
                return null;
            }

            MyProt.WriteLine(ConsoleColor.Cyan, "sende Telegram an distant " + distantConnection.portName);
            // The timestamps are only used to report how long the call waited when no answer came.
            DateTime startTime = DateTime.Now;
            byte[] data = distantConnection.SendGet(sendTelegram);
            DateTime endTime = DateTime.Now;
            if (data == null)
            {
                MyProt.WriteLine(ConsoleColor.Red, $"nach {Math.Round((endTime - startTime).TotalMilliseconds)}ms keine Antwort empfangen ");
                return null;
            }
            MyProt.WriteLine(ConsoleColor.Cyan, "Antwort vom distant " + distantConnection.portName + " empfangen");

            RalreTro.Telegrams.VxTelegram responseTelegram = new RalreTro.Telegrams.VxTelegram(RalreTro.VxHeader.MessageType.M11_Response);
            if (!responseTelegram.Header.ParseData(data))
            {
                MyProt.WriteLine(ConsoleColor.Red, "error in header");
                return null;
            }
            MyProt.WriteLine(ConsoleColor.Cyan, $"received XML; Header: {responseTelegram.Header}");

            if (responseTelegram.Header.COD != RalreTro.VxHeader.ErrorCode.c00_ok)
            {
                MyProt.WriteLine(ConsoleColor.Red, $"Reply error: {responseTelegram.Header.COD}");
                if (responseTelegram.Header.COD == RalreTro.VxHeader.ErrorCode.c01_invalidMid)
                {
                    // After an invalid-MID reply the outgoing count restarts at 0, just as it does
                    // after a mismatch at port B.
                    SendRstWithMid0();
                }
            }

            // An empty payload returns the header-only telegram before the SIZ range check.
            if (responseTelegram.Header.SIZ == 0)
            {
                MyProt.WriteLine(ConsoleColor.Cyan, "no XML data\n");
                return responseTelegram;
            }

            if (responseTelegram.Header.SIZ < 0 || responseTelegram.Header.SIZ > data.Length - VxHeader.Size)
            {
                MyProt.WriteLine(ConsoleColor.Red, $"error in header: SIZ {responseTelegram.Header.SIZ} exceeds received data length {data.Length}");
                return null;
            }

            string xml = System.Text.Encoding.UTF8.GetString(data, VxHeader.Size, responseTelegram.Header.SIZ);

            if (Global.settings.ShowDataTransferXml)
            {
                MyProt.WriteLine(ConsoleColor.Cyan, "XML-Daten:");
                MyProt.WriteLine(ConsoleColor.Yellow, xml);
            }

            // This overload fills responseTelegram directly and reports success as a bool.
            if (!RalreTro.VxParse.ParseTags(xml, responseTelegram))
            {
                MyProt.WriteLine(ConsoleColor.Red, "Parse() failed");
                return null;
            }

            if (Global.settings.ShowDataTransferTel)
            {
                MyProt.WriteLine(ConsoleColor.Cyan, "Telegramm-Daten:");
                MyProt.WriteLine(ConsoleColor.Cyan, responseTelegram);
            }

            return responseTelegram;
        }

        private void SendRstWithMid0()
        {
            RalreTro.Telegrams.Tel_RST rstTelegram = new RalreTro.Telegrams.Tel_RST();
            // The count is reset before sending so the RST itself goes out with MID 0.
            distantConnection.ResetMidCount(0);
            MyProt.WriteLine(ConsoleColor.Cyan, $"sending RST mit MID=0");
            distantConnection.Send(rstTelegram);
            MyProt.WriteLine(ConsoleColor.Cyan, $"sent RST mit MID=0");
        }

        /// <summary>
        /// Cyclic keep-alive callback: sends a keep-alive on port A and discards the response.
        /// Nothing is sent when SendKeepAlive is off or before Open.
        /// </summary>
        private void KeepAliveCyclicTimedOut()
        {
            if (distantConnection == null)
            {
                return;
            }

            if (Global.settings.SendKeepAlive)
            {
                Tel_KeepAlive keepAliveTelegram = new Tel_KeepAlive();
                distantConnection.SendGet(keepAliveTelegram);
            }
        }

        /// <summary>
        /// Watchdog callback for a silent port B: it logs the timeout and sets the B activity LED
        /// to Fail, but the connections stay open. The protocol entry is written only when
        /// SendKeepAlive is on.
        /// </summary>
        private void KeepAliveTimeoutTimedOut()
        {
            MyDbg.WriteLine(ConsoleColor.Red, $"KeepAlive watchdog timed out");
            if (Global.settings.SendKeepAlive)
            {
                MyProt.WriteLine(ConsoleColor.Red, $"KeepAlive watchdog timed out");
            }
            ledActivityB.Mode = Led.Status.Fail;
        }
    }
}
