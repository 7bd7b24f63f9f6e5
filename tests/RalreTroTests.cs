/*
 * Builds telegrams, reads them back and drives both TCP directions against a controller peer, then
 * checks the keep-alive timing and the LED colours. Split is the common check on any telegram: a
 * header that parses and whose SIZ matches the bytes after it, followed by the UTF-8 XML body. Msg
 * wraps inner tags in the same root and MSL_MSG frame that the telegrams produce, so hand-written
 * input goes through the same parser. The device info test sets the static VxGlobal.notifyMain and
 * always resets it to null in finally, so later tests see no stale callback.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using RalreTro;
using RalreTro.Tags;
using RalreTro.Telegrams;
using Xunit;

/// <summary>
/// RalreTro (010): telegrams, parsing, port A and port B against a controller peer on 127.0.0.1,
/// keep-alive supervision and the LEDs. One class, so the tests that use the static
/// VxGlobal.notifyMain and the shared SendGet lock never run side by side.
/// </summary>
public class RalreTroTests
{
    /// <summary>
    /// MSL_MSG sits in no namespace under this prefixed root; the assertions reach it with an
    /// unqualified Element("MSL_MSG").
    /// </summary>
    private const string Root = "<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<root:ROOT xmlns:root=\"urn:test\">\n";

    /// <summary>
    /// The default PNR "21" is the value Tel_Init writes; the parse tests pass "0201" as a second
    /// accepted value and "22" as a refused one.
    /// </summary>
    private static string Msg(string inner, string pnr = "21")
        => Root + $"  <MSL_MSG>\n    <PNR>{pnr}</PNR>\n{inner}\n  </MSL_MSG>\n</root:ROOT>\n";

    /// <summary>
    /// Asserting SIZ == data.Length - VxHeader.Size means a received telegram must hold exactly one
    /// header and its body, with no trailing bytes.
    /// </summary>
    private static (VxHeader header, string xml) Split(byte[] data)
    {
        var vh = new VxHeader();
        Assert.True(vh.ParseData(data));
        Assert.Equal(data.Length - VxHeader.Size, vh.SIZ);
        return (vh, Encoding.UTF8.GetString(data, VxHeader.Size, vh.SIZ));
    }

    //------------------------------------------------------------------------------------------------
    // build a telegram

    [Fact]
    public void Telegrams_GiveHeaderAndXml()
    {
        // Tel_Init must give its children in exactly this order; a reordered builder fails the
        // sequence check even when every tag is present.
        var (init, initXml) = Split(new Tel_Init().GetDataToSend());
        Assert.Equal(VxHeader.MessageType.RequestWithReply, init.TYP);
        Assert.Equal(201, init.REV);
        XElement msl = XDocument.Parse(initXml).Root.Element("MSL_MSG");
        Assert.Equal(new[] { "PNR", "RST", "LSN", "SYN", "SDR", "PDC" }, msl.Elements().Select(e => e.Name.LocalName));
        Assert.Equal("21", msl.Element("PNR").Value);
        Assert.Equal(6, msl.Element("SDR").Elements().Count());

        var (tol, tolXml) = Split(new Tel_TOL(true, 2).GetDataToSend());
        Assert.Equal(10, (int)tol.TYP);
        XElement t = XDocument.Parse(tolXml).Root.Element("MSL_MSG").Element("TOL");
        Assert.Equal("1", t.Element("VAL").Value);
        Assert.Equal("2", t.Element("KNR").Value);

        var (pnr, pnrXml) = Split(new Tel_PNR().GetDataToSend());
        Assert.Equal(VxHeader.MessageType.RequestWithoutReply, pnr.TYP);
        Assert.Equal(new[] { "PNR" }, XDocument.Parse(pnrXml).Root.Element("MSL_MSG").Elements().Select(e => e.Name.LocalName));

        // header only: MID, SIZ, REV, TYP, COD as ASCII digits, the rest reserved
        Assert.Equal("00000000000002013100000000000000", Encoding.ASCII.GetString(new Tel_KeepAlive().GetDataToSend()));
        // Read against the keep-alive line, the 32 characters split into widths 4, 8, 4, 2 and 2,
        // then 12 reserved zeros: MID 17 becomes 0017, SIZ 0, REV 201 becomes 0201, TYP 11, COD 01
        // for c01_invalidMid.
        Assert.Equal("00170000000002011101000000000000", Encoding.ASCII.GetString(new Tel_Reply(17, VxHeader.ErrorCode.c01_invalidMid).GetDataToSend()));
    }

    [Fact]
    public void Telegram_ValueWithXmlCharacters_ReadsBackAsText()
    {
        var tel = new VxTelegram(VxHeader.MessageType.RequestWithReply);
        // The & and < characters must be escaped when the tag is rendered and unescaped by the
        // parser, or the round trip fails or yields entity text.
        tel.AddTag(new PID("Achse A&B <links>", "1"));
        VxTag root = VxParse.ParseTags(tel.GetContent(), null, null);
        Assert.NotNull(root);
        Assert.Equal("Achse A&B <links>", ((PID)root.GetChild("PID")).workPiece.prt);
    }

    /// <summary>
    /// renders as an empty element, but first lets another thread build and render a telegram
    /// </summary>
    private class OtherThreadTag : VxTag
    {
        public string other;
        public override string GetContent()
        {
            // The second telegram is built and rendered entirely while the outer telegram is
            // partway through rendering, because Join waits for it before base.GetContent runs.
            var t = new Thread(() => other = new Tel_TOL(true, 2).GetContent());
            t.Start();
            t.Join();
            return base.GetContent();
        }
    }

    [Fact]
    public void Telegrams_BuiltOnTwoThreadsAtOnce_KeepTheirIndent()
    {
        // the port B thread builds a telegram while this one is inside MSL_MSG
        var tel = new VxTelegram(VxHeader.MessageType.RequestWithReply);
        var tag = new OtherThreadTag();
        tel.AddTag(tag);
        Assert.NotNull(VxParse.ParseTags(tel.GetContent(), null, null));
        // The text built on the other thread must equal a TOL built on its own, so the indentation
        // state cannot be shared between threads; the outer telegram must still parse.
        Assert.Equal(new Tel_TOL(true, 2).GetContent(), tag.other);
    }

    [Fact]
    public void Header_ParseData_RefusesShortOrNonDigitHeaders()
    {
        byte[] good = new Tel_Reply(42, VxHeader.ErrorCode.c99_other).GetDataToSend();
        var vh = new VxHeader();
        Assert.True(vh.ParseData(good));
        Assert.Equal((42, VxHeader.MessageType.ReplyMessage, VxHeader.ErrorCode.c99_other), (vh.MID, vh.TYP, vh.COD));

        // 31 bytes is one less than the 32-character header, so ParseData has to reject it.
        Assert.False(new VxHeader().ParseData(good.Take(31).ToArray()));
        byte[] bad = (byte[])good.Clone();
        // Index 5 falls inside SIZ, which covers positions 4 to 11, so a non-digit there must make
        // ParseData return false.
        bad[5] = (byte)'x';    // inside SIZ
        Assert.False(new VxHeader().ParseData(bad));
    }

    //------------------------------------------------------------------------------------------------
    // parse

    [Fact]
    public void ParseTags_GivesTypedTags()
    {
        VxTag root = VxParse.ParseTags(new Tel_TOL(true, 2).GetContent(), null, null);
        Assert.Equal("MSL_MSG", root.Name);
        var tol = Assert.IsType<TOL>(root.GetChild("TOL"));
        Assert.True(tol.Released);
        Assert.Equal(2, tol.Channel);

        // Here VAL 2 is expected to set both Force and Released, while VAL 1 in the telegram above
        // sets only Released.
        root = VxParse.ParseTags(Msg("<TOL><VAL>2</VAL><KNR>3</KNR></TOL><PDC><CIO>1</CIO><CNO>5</CNO></PDC>", "0201"), null, null);
        tol = (TOL)root.GetChild("TOL");
        Assert.True(tol.Force && tol.Released);
        Assert.Equal(5, ((PDC)root.GetChild("PDC")).ValueCNO);

        // a measurement in gradient or pressure comes back with its own unit
        foreach (UNT.Unit unit in new[] { UNT.Unit.Gradient, UNT.Unit.Pressure })
        {
            var tel = new VxTelegram(VxHeader.MessageType.RequestWithReply);
            // Gradient and pressure are passed in unchanged, and UNT must hand back that same unit
            // instead of a default.
            tel.AddTag(new MAR(NAM.Label.TorqueValue, unit, 12.5));
            Assert.Equal(unit, ((UNT)VxParse.ParseTags(tel.GetContent(), null, null).GetChild("MAR").GetChild("UNT")).UnitValue);
        }
    }

    [Theory]
    [InlineData("<TOL><VAL>1</VAL></MSL_MSG>", "21", VxHeader.ErrorCode.XmlSyntaxError)]
    [InlineData(null, "21", VxHeader.ErrorCode.XmlSyntaxError)]
    [InlineData("<TOL><VAL>1</VAL></TOL>", "22", VxHeader.ErrorCode.XmlVersionError)]
    public void ParseTags_BadInput_SetsReplyCode(string inner, string pnr, VxHeader.ErrorCode expected)
    {
        // A null inner gives a root with no MSL_MSG at all; the other two rows feed a mismatched
        // end tag and an unknown PNR.
        string xml = inner == null ? Root + "<OTHER/></root:ROOT>" : Msg(inner, pnr);
        var reply = new Tel_Reply(1, VxHeader.ErrorCode.c00_ok);
        // On failure ParseTags returns null and records the error on the reply passed in, and that
        // reply's header COD then carries the same number.
        Assert.Null(VxParse.ParseTags(xml, reply, null));
        Assert.Equal(expected, reply.Error);
        Assert.Equal((int)expected, (int)Split(reply.GetDataToSend()).header.COD);
    }

    //------------------------------------------------------------------------------------------------
    // device info

    [Fact]
    public void DeviceInfo_ReachesNotifyMain()
    {
        var seen = new List<VxTag>();
        // Each device info child is expected to reach notifyMain separately and in document order.
        VxGlobal.notifyMain = seen.Add;
        try
        {
            // a comment between the children must not end the walk
            VxParse.ParseTags(Msg("<GRP><SNR>4711</SNR><!-- device --><VEN>DES</VEN><VNR>2.1.0</VNR><SBZ>Station 3</SBZ></GRP>"), null, null);
            Assert.Equal(new[] { "SNR", "VEN", "VNR", "SBZ" }, seen.Select(t => t.Name));
            Assert.Equal(new[] { "4711", "DES", "2.1.0", "Station 3" }, seen.Select(t => t.StringValue));
            Assert.Equal("Desoutter", ((VEN)seen[1]).FullName);

            // the PC's own device info names a vendor the table knows
            seen.Clear();
            var tel = new VxTelegram(VxHeader.MessageType.RequestWithReply);
            tel.AddTag(new GRP("SN1", "1.0", "127.0.0.1", "PC", 1, 5));
            VxParse.ParseTags(tel.GetContent(), null, null);
            var ven = (VEN)seen.Single(t => t.Name == "VEN");
            // The vendor that GRP writes for the PC must resolve to a full name that differs from
            // its short code.
            Assert.NotEqual(ven.StringValue, ven.FullName);
        }
        finally
        {
            VxGlobal.notifyMain = null;
        }
    }

    //------------------------------------------------------------------------------------------------
    // port A: the PC connects to the controller

    [Fact]
    public void PortA_SendGet_ReplyWithSameMid_WrongMidResets()
    {
        using var peer = VxControllerPeer.Listen();
        var dc = new DistantConnection("127.0.0.1", peer.Port, null, "PortA");
        Assert.True(dc.Open());
        peer.Accept();

        // the reply's header arrives in two parts
        var controller = Task.Run(() =>
        {
            var (req, xml) = peer.Read();
            Assert.Contains("<TOL>", xml);
            // splitAt 10 breaks the reply inside SIZ, so SendGet has to go on reading until the
            // whole header and body have arrived.
            peer.Write(req.MID, VxHeader.MessageType.ReplyMessage, Msg("<TOL><VAL>1</VAL></TOL>"), splitAt: 10);
            return req.MID;
        });
        byte[] data = dc.SendGet(new Tel_TOL(true));
        int sentMid = controller.Result;
        Assert.NotNull(data);
        var (reply, replyXml) = Split(data);
        Assert.Equal(sentMid, reply.MID);
        Assert.Equal(VxHeader.MessageType.ReplyMessage, reply.TYP);
        Assert.Contains("<TOL>", replyXml);

        // a reply with another MID gives null and the controller gets a reset
        controller = Task.Run(() =>
        {
            var (req, _) = peer.Read();
            // An empty body with a MID that does not match the request has to be rejected before
            // the reset goes out.
            peer.Write(req.MID + 5, VxHeader.MessageType.ReplyMessage, "");
            var (rst, rstXml) = peer.Read();
            Assert.Equal(VxHeader.MessageType.RequestWithoutReply, rst.TYP);
            Assert.Contains("<RST/>", rstXml);
            return rst.MID;
        });
        Assert.Null(dc.SendGet(new Tel_TOL(false)));
        // Each telegram sent takes the next MID: the first request used m, the second m + 1, and
        // the reset m + 2.
        Assert.Equal(sentMid + 2, controller.Result);
        dc.Close();
    }

    [Fact]
    public void PortA_SocketErrorInSendGet_LeavesOtherConnectionsUsable()
    {
        bool drop = false;
        using var peer = VxControllerPeer.Listen();
        VxControllerPeer p = peer;
        // The callback only resets the peer once drop is set, so Open and Accept still succeed
        // against a live peer.
        var dc = new DistantConnection("127.0.0.1", peer.Port, () => { if (drop) { p.Reset(); Thread.Sleep(200); } }, "PortA");
        Assert.True(dc.Open());
        peer.Accept();
        drop = true;        // the controller drops the line just as the request goes out
        Assert.Null(dc.SendGet(new Tel_TOL(true)));

        // another connection, used from another thread, must not wait for ever
        using var peer2 = VxControllerPeer.Listen();
        var dc2 = new DistantConnection("127.0.0.1", peer2.Port, null, "PortA");
        Assert.True(dc2.Open());
        peer2.Accept();
        var controller = Task.Run(() =>
        {
            var (req, _) = peer2.Read();
            peer2.Write(req.MID, VxHeader.MessageType.ReplyMessage, "");
        });
        byte[] data = null;
        // IsBackground keeps a thread stuck in SendGet from holding the test process open; a Join
        // timeout of 5 s means a lock left behind by the failed SendGet shows up as "SendGet
        // blocked".
        var other = new Thread(() => data = dc2.SendGet(new Tel_KeepAlive())) { IsBackground = true };
        other.Start();
        Assert.True(other.Join(5000), "SendGet blocked");
        Assert.NotNull(data);
        controller.Wait(5000);
        dc2.Close();
    }

    //------------------------------------------------------------------------------------------------
    // port B: the controller connects to the PC

    [Fact]
    public void PortB_AnswersRequestAndKeepAlive()
    {
        // PortB takes its port number as given: a free one, tried again should another program take it first
        int port = 0;
        PortB portB = null;
        for (int i = 0; i < 5 && portB == null; i++)
        {
            port = VxControllerPeer.FreePort();
            portB = new PortB("127.0.0.1", port.ToString());
            // A port can be taken between FreePort and Start, so each of the five attempts picks a
            // new number.
            if (!portB.Start())
                portB = null;
        }
        Assert.NotNull(portB);
        var connected = new BlockingCollection<bool>();
        var received = new BlockingCollection<int>();
        portB.delegateConnected = connected.Add;
        // answered as the program does: request → reply with its MID and the parse result,
        // keep-alive → reply ok
        portB.delegateReceived = data =>
        {
            var vh = new VxHeader();
            vh.ParseData(data);
            // The length is recorded before the reply goes out, so once peer.Read returns,
            // received already holds it and the 1 s TryTake is only a margin.
            received.Add(data.Length);
            var reply = new Tel_Reply(vh.MID, VxHeader.ErrorCode.c00_ok);
            if (vh.TYP == VxHeader.MessageType.M10_Request && vh.SIZ > 0)
                VxParse.ParseTags(Encoding.UTF8.GetString(data, VxHeader.Size, vh.SIZ), reply, null);
            portB.Send(reply);
        };
        try
        {
            using var peer = VxControllerPeer.Connect(port);
            Assert.True(connected.TryTake(out bool on, 5000) && on);

            string request = Msg("<TOL><VAL>1</VAL></TOL>");
            // splitAt 40 sends the header plus 8 body bytes first; delegateReceived must still get
            // one complete telegram, which the length check below confirms.
            peer.Write(1, VxHeader.MessageType.M10_Request, request, splitAt: 40);
            var (reply, _) = peer.Read();
            Assert.Equal((1, VxHeader.MessageType.ReplyMessage, VxHeader.ErrorCode.c00_ok), (reply.MID, reply.TYP, reply.COD));
            Assert.True(received.TryTake(out int length, 1000));
            Assert.Equal(VxHeader.Size + Encoding.UTF8.GetByteCount(request), length);

            peer.Write(2, VxHeader.MessageType.M31_KeepAlive, "");
            reply = peer.Read().header;
            Assert.Equal((2, VxHeader.ErrorCode.c00_ok), (reply.MID, reply.COD));

            // Closing the peer must make delegateConnected report false, after it reported true on
            // accept.
            peer.Dispose();
            Assert.True(connected.TryTake(out on, 5000));
            Assert.False(on);
        }
        finally
        {
            portB.Stop();
        }
    }

    //------------------------------------------------------------------------------------------------
    // keep-alive and LEDs

    [Fact]
    public void KeepAlive_SendsCyclicAndTimesOutWhenSilent()
    {
        var sw = Stopwatch.StartNew();
        var cyclic = new ConcurrentQueue<long>();
        var timeout = new ConcurrentQueue<long>();
        // Both queues record milliseconds on the stopwatch started before Start, so both windows
        // are measured from Start.
        var ka = new KeepAlive(() => cyclic.Enqueue(sw.ElapsedMilliseconds), () => timeout.Enqueue(sw.ElapsedMilliseconds));
        ka.Start();
        try
        {
            Thread.Sleep(1500);
            ka.RestartTimeout();        // a telegram arrived on port B; then it falls silent
            // SpinUntil starts counting after the 1.5 s sleep, so a timeout arriving as late as
            // about 13.5 s after Start is still observed, within the 11 to 14 s window asserted
            // next.
            Assert.True(SpinWait.SpinUntil(() => !timeout.IsEmpty, 12000));
            Assert.InRange(timeout.Single(), 11000, 14000);
            Assert.InRange(cyclic.First(), 6500, 8500);
            // When this is checked, the silence must have produced exactly one timeout call.
            Assert.Single(timeout);
        }
        finally
        {
            ka.Stop();
        }
    }

    [Fact]
    public void Led_ShowsStatesAndEachTighteningResult()
    {
        var colors = new BlockingCollection<string>();
        var led = new Led("lamp", (o, c) => { Assert.Equal("lamp", o); colors.Add(c); });
        // Next waits up to 3 s and returns "none", so a missing colour fails the assertion with a
        // readable value instead of blocking.
        string Next() => colors.TryTake(out string c, 3000) ? c : "none";

        led.Mode = Led.Status.Try;
        Assert.Equal("Orange", Next());
        // Had the repeated Try produced another Orange, the next Next would return it in place of
        // Lime and the test would fail.
        led.Mode = Led.Status.Try;          // unchanged: no new colour
        led.Mode = Led.Status.Xml;
        Assert.Equal("Lime", Next());

        led.Mode = Led.Status.Transfer;     // short flash
        Assert.Equal("Yellow", Next());
        Assert.Equal("DarkOliveGreen", Next());

        led.Mode = Led.Status.TighteningNio;
        Assert.Equal("Red", Next());
        // Unlike a repeated Try, a second NIO result must produce Red again.
        led.Mode = Led.Status.TighteningNio;        // the next NIO is shown again
        Assert.Equal("Red", Next());
    }
}
