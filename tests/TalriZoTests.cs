using System;
using System.Diagnostics;
using ControllerCore766;
using TalriZo;
using Xunit;
//==========================================================================================================================================
namespace Tests
{
	/// <summary>
	/// TalriZo through SerialCore as GuideMaster joins it, against the wrench stand-in on a
	/// pseudo terminal.
	/// </summary>
	public class TalriZoTests
	{
		//---------------------------------------------------------------------------
		/// <summary>
		/// Reply timeout of the tests: longer than GuideMaster's 1 s, so a busy machine does not
		/// fail them; a reply ends the wait at once.
		/// </summary>
		private const int ReplyTimeout = 5000;

		//---------------------------------------------------------------------------
		/// <summary>
		/// Connects as GuideMaster does (port given as the preferred one, 1 retry).
		/// </summary>
		private static SerialCore Connect(WrenchStandIn standIn, SerialCore.Device_Group_Member group)
		{
			SerialCore sc = new SerialCore
			{
				PreferredPortName = standIn.PortName,
				ConnectRetries = 1,
				DeviceGroupMembers = group,
				Timeout = ReplyTimeout,
			};
			Assert.True(sc.Connect());
			Assert.Equal(standIn.PortName, sc.PortName);
			return sc;
		}

		//---------------------------------------------------------------------------
		[Fact]
		public void WrenchSettingsAndValues()
		{
			using WrenchStandIn wrench = new WrenchStandIn();
			SerialCore sc = Connect(wrench, SerialCore.Device_Group_Member.DEVICE_GROUP_WRENCH);
			try
			{
				Assert.Equal(SerialCore.ConnectedDeviceType.DeviceTypeWrench, sc.ConnectedDevice);

				Command_SNR snr = new Command_SNR(sc);
				Assert.True(snr.ExecuteCommand());
				Assert.Equal(wrench.SerNum, snr.SerNum);
				Assert.Equal(Wrench.WrenchType.Wrench766_20, snr.Type);
				Assert.Equal(20, snr.Size);

				Assert.True(new Command_IDN(sc, "Line 7").ExecuteCommand());
				Command_IDN idn = new Command_IDN(sc);
				Assert.True(idn.ExecuteCommand());
				Assert.Equal("Line 7".PadRight(16), idn.Ident);

				Assert.True(new Command_UNT(sc, Constants.Units.lbf_ft).ExecuteCommand());
				Command_UNT unt = new Command_UNT(sc);
				Assert.True(unt.ExecuteCommand());
				Assert.Equal(Constants.Units.lbf_ft, unt.Unit);

				Assert.True(new Command_TLT(sc, -8, 12).ExecuteCommand());
				Command_TLT tlt = new Command_TLT(sc);
				Assert.True(tlt.ExecuteCommand());
				Assert.Equal((-8, 12), (tlt.ToleranceLow, tlt.ToleranceHigh));

				// a 20 size wrench takes the default extension length 25.0 mm, sent in tenths
				Command_EXL setExl = new Command_EXL(sc, snr.Size);
				Assert.True(setExl.ExecuteCommand());
				Assert.Equal("EXL,0250", setExl.CommandString);
				Assert.Equal(25.0, setExl.ExtensionLength);
				Assert.Equal(250, wrench.ExtensionLength10);

				DateTime time = new DateTime(2019, 11, 1, 8, 0, 0);
				Assert.True(new Command_RTC(sc, time).ExecuteCommand());
				Command_RTC rtc = new Command_RTC(sc);
				Assert.True(rtc.ExecuteCommand());
				Assert.InRange((rtc.Date - time).TotalSeconds, 0, 5);

				wrench.Errors = "OVERLOAD, SERVICE-HINT LOADS";
				Command_ERR err = new Command_ERR(sc);
				Assert.True(err.ExecuteCommand());
				Assert.Equal(Command_ERR.Errors.OVER_LOAD | Command_ERR.Errors.SERVICE_HINT_LOADS, err.Error);
				Assert.True(new Command_ERR(sc, "ALL").ExecuteCommand());
				Assert.True(err.ExecuteCommand());
				Assert.Equal(Command_ERR.Errors.NO_ERRORS, err.Error);

				// a wrench on the cable takes no serial number prefix
				Command_BAT bat = new Command_BAT(sc);
				Assert.True(bat.ExecuteCommand(wrench.SerNum));
				Assert.Equal("BAT", wrench.Received[^1]);
				Assert.Equal(85, bat.BatteryLevel);
			}
			finally
			{
				sc.Disconnect();
			}
		}

		//---------------------------------------------------------------------------
		[Fact]
		public void TighteningSetUpAndResult()
		{
			using WrenchStandIn wrench = new WrenchStandIn(baseStation: true);
			SerialCore sc = Connect(wrench, SerialCore.Device_Group_Member.Wrench);
			try
			{
				// through the base station, addressed by serial number as the execution does with tool.SerNum
				Command_JNT set = new Command_JNT(sc, 900, 1000, 1150);
				Assert.True(set.ExecuteCommand(wrench.SerNum));
				Assert.Equal((900, 1000, 1150), (wrench.JointMin, wrench.JointSet, wrench.JointMax));

				Command_JNT get = new Command_JNT(sc);
				wrench.Tighten(1050);
				Assert.True(get.ExecuteCommand(wrench.SerNum));
				Assert.Equal(StwCommand.TighteningResultStatus.MS_Pass, get.Status);
				Assert.Equal(1.05, get.PresentTorque);
				Assert.Equal(1.0, get.TorqueSetPoint);

				Assert.Equal(wrench.SerNum.ToString("D9") + "JNT", wrench.Received[^1]);

				// another serial number: no wrench answers
				sc.Timeout = 200;
				Assert.False(get.ExecuteCommand(wrench.SerNum + 1));
			}
			finally
			{
				sc.Disconnect();
			}
		}

		//---------------------------------------------------------------------------
		[Fact]
		public void DisplayAndKeys()
		{
			using WrenchStandIn wrench = new WrenchStandIn();
			SerialCore sc = Connect(wrench, SerialCore.Device_Group_Member.DEVICE_GROUP_WRENCH);
			try
			{
				Assert.True(new Command_MSG(sc, 3, Command_MSG.Colors.RedOnBlack, "Retry, please").ExecuteCommand());
				Assert.Equal("0:Retry, please", wrench.Display[3]);
				Assert.True(new Command_MSG(sc).ExecuteCommand());
				Assert.Null(wrench.Display[3]);

				Assert.True(new Command_FLS(sc, Command_FLS.Colors.Yellow, 2, true).ExecuteCommand());
				Assert.Equal("Y,B,2", wrench.LastFlash);

				Command_RKS rks = new Command_RKS(sc);
				wrench.PressedKey = (int)Command_RKS.Keys.SK_STERN;
				Assert.True(rks.ExecuteCommand());
				Assert.Equal(Command_RKS.Keys.SK_STERN, rks.KeyPressed);

				StwCommand lck = new Command_LCK(sc);
				Assert.True(lck.ExecuteCommand());
				Assert.True(wrench.Locked);
				StwCommand uck = new Command_UCK(sc);
				Assert.True(uck.ExecuteCommand());
				Assert.False(wrench.Locked);
				Assert.Equal("OK", uck.ResultString);
			}
			finally
			{
				sc.Disconnect();
			}
		}

		//---------------------------------------------------------------------------
		[Fact]
		public void BaseStationAndZones()
		{
			using WrenchStandIn station = new WrenchStandIn(baseStation: true);
			SerialCore sc = Connect(station, SerialCore.Device_Group_Member.Wrench);
			try
			{
				Assert.Equal(SerialCore.ConnectedDeviceType.RFgatewayOrRFbasestation, sc.ConnectedDevice);

				Command__MC mc = new Command__MC(sc);
				Assert.True(mc.ExecuteCommand());
				Assert.Equal(868.3, mc.FrequencyMHz);
				Assert.Equal(new DateTime(2023, 5, 12), mc.BuildDate);
				Assert.Equal(station.SerNum, mc.WrenchSerialNumber);
				Assert.True(mc.ZonesSupported);
				Assert.Equal(1, Zones.GetZone(mc.HardwareAddress, mc.RfModuleAddress));

				// zone 5 as the base station page writes it
				Assert.True(new Command__ZO(sc, Command__ZO.ZoneCmdType.WRITE_WRENCH, Zones.GetBaseStationHardwareAddress(5)).ExecuteCommand());
				Assert.True(new Command__ZO(sc, Command__ZO.ZoneCmdType.WRITE_RF_BASEZONE, Zones.GetZoneAddress(5)).ExecuteCommand());
				Assert.True(mc.ExecuteCommand());
				Assert.Equal((235, 171), (mc.HardwareAddress, mc.RfModuleAddress));
				Assert.Equal(5, Zones.GetZone(mc.HardwareAddress, mc.RfModuleAddress));
			}
			finally
			{
				sc.Disconnect();
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// A wrench on the port where a base station is looked for refuses "^" and is identified
		/// by "SNR" (the base station page then refuses it).
		/// </summary>
		[Fact]
		public void IdentifiesWrenchWhereBaseStationIsLookedFor()
		{
			using WrenchStandIn wrench = new WrenchStandIn();
			SerialCore sc = new SerialCore { PreferredPortName = wrench.PortName, DeviceGroupMembers = SerialCore.Device_Group_Member.Wrench, Timeout = ReplyTimeout };
			try
			{
				Assert.True(sc.Connect());
				Assert.Equal(SerialCore.ConnectedDeviceType.DeviceTypeWrench, sc.ConnectedDevice);
				Assert.Equal(new[] { "^", "SNR" }, wrench.Received);
			}
			finally
			{
				sc.Disconnect();
			}
			Assert.Equal(SerialCore.ConnectedDeviceType.None, sc.ConnectedDevice);
			Assert.False(sc.Port.IsOpen);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// Zone addresses: the unset zone is 235 / 224, a zone out of 1..20 gives 0; a pair that
		/// names no zone 1..20 is the unset zone, not a negative index.
		/// </summary>
		[Fact]
		public void ZoneAddresses()
		{
			Assert.Equal((235, 224), (Zones.GetBaseStationHardwareAddress(Zones.UnsetZone), Zones.GetZoneAddress(Zones.UnsetZone)));
			Assert.Equal((0, 0), (Zones.GetBaseStationHardwareAddress(21), Zones.GetZoneAddress(21)));

			Assert.Equal(Zones.UnsetZone, Zones.GetZone(224));
			Assert.Equal(Zones.UnsetZone, Zones.GetZone(235, 224));
			Assert.Equal(Zones.UnsetZone, Zones.GetZone(250, 186));
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// An RF module passes on the "SNR" broadcasts of the wrenches; with the receive ignore
		/// GuideMaster sets, they are not taken for replies.
		/// </summary>
		[Fact]
		public void RfModuleIgnoresSnrBroadcasts()
		{
			using WrenchStandIn module = new WrenchStandIn(baseStation: true) { BroadcastSnr = true };
			SerialCore sc = new SerialCore { PreferredPortName = module.PortName, DeviceGroupMembers = SerialCore.Device_Group_Member.GatewayOrRfModule, Timeout = ReplyTimeout };
			sc.AddReceiveIgnore("SNR");
			try
			{
				Assert.True(sc.Connect());
				Assert.Equal(SerialCore.ConnectedDeviceType.RFgatewayOrRFmodule, sc.ConnectedDevice);
				for (int i = 0; i < 5; i++)
				{
					Command__TP tp = new Command__TP(sc);
					Assert.True(tp.ExecuteCommand());
					Assert.Equal(3, tp.Power);
				}
			}
			finally
			{
				sc.Disconnect();
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// GetReceiveCmd: oldest entry one by one, or the newest with the rest dropped; an empty
		/// buffer waits the timeout and gives null.
		/// </summary>
		[Fact]
		public void ReceivedLineBuffer()
		{
			ReceivedCommandRepository repository = new ReceivedCommandRepository();
			repository.Add("a");
			repository.Add("b");
			repository.Add("c");

			Assert.Equal("a", repository.GetReceiveCmd(100, true).Command);
			Assert.Equal("c", repository.GetReceiveCmd(100).Command);

			Stopwatch watch = Stopwatch.StartNew();
			Assert.Null(repository.GetReceiveCmd(200));
			Assert.InRange(watch.ElapsedMilliseconds, 150, 2000);

			// a line that arrives while waiting ends the wait
			using System.Threading.Timer timer = new System.Threading.Timer(_ => repository.Add("late"), null, 100, System.Threading.Timeout.Infinite);
			Assert.Equal("late", repository.GetReceiveCmd(5000)?.Command);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// GuideMaster routes the commands to TCP or a pipe through OverrideSendGet: it gets the
		/// serial-prefixed line without CR.
		/// </summary>
		[Fact]
		public void OverrideSendGetTakesTheLine()
		{
			SerialCore sc = new SerialCore();
			string sent = null;
			sc.OverrideSendGet = line => { sent = line; return "123456789" + "85%"; };

			Command_BAT bat = new Command_BAT(sc);
			Assert.True(bat.ExecuteCommand(123456789));
			Assert.Equal("123456789BAT", sent);
			Assert.Equal(85, bat.BatteryLevel);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// A reply in the wrong form, an error reply or no reply makes the command return false.
		/// </summary>
		[Fact]
		public void WrongRepliesFail()
		{
			using WrenchStandIn wrench = new WrenchStandIn();
			SerialCore sc = Connect(wrench, SerialCore.Device_Group_Member.DEVICE_GROUP_WRENCH);
			try
			{
				Command_JNT jnt = new Command_JNT(sc);
				wrench.SetNextReply("2,1050,1000");
				Assert.False(jnt.ExecuteCommand());
				Assert.Equal(StwCommand.TighteningResultStatus.NoJoint, jnt.Status);

				wrench.SetNextReply("OK");
				Assert.False(new Command_JNT(sc, 900, 1000, 1150).ExecuteCommand());

				wrench.SetNextReply("W766 20");
				Assert.False(new Command_SNR(sc).ExecuteCommand());

				wrench.SetNextReply("ERR");
				Assert.False(new Command_EXL(sc, 17.5).ExecuteCommand());

				wrench.SetNextReply("Newton");
				Assert.False(new Command_UNT(sc).ExecuteCommand());

				wrench.SetNextReply("ERR");
				Assert.False(new Command_UCK(sc).ExecuteCommand());

				sc.Timeout = 200;
				wrench.SetNextReply(null);
				Stopwatch watch = Stopwatch.StartNew();
				Assert.False(new Command_BAT(sc).ExecuteCommand());
				Assert.InRange(watch.ElapsedMilliseconds, 150, 2000);
			}
			finally
			{
				sc.Disconnect();
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// A stale line and the reply in one read: the waiting command takes the youngest, its
		/// own reply, and the stale line is not left for the next command.
		/// </summary>
		[Fact]
		public void TwoLinesInOneReadGoToTheWaitingCommand()
		{
			using WrenchStandIn wrench = new WrenchStandIn();
			SerialCore sc = Connect(wrench, SerialCore.Device_Group_Member.DEVICE_GROUP_WRENCH);
			try
			{
				Command_JNT jnt = new Command_JNT(sc);
				Command_VER ver = new Command_VER(sc);
				for (int i = 0; i < 60; i++)
				{
					wrench.SetNextReply("4.5.6,r9\r2,20512,32300,1700000000");
					Assert.True(jnt.ExecuteCommand());
					Assert.True(ver.ExecuteCommand());
					Assert.Equal(2, ver.Version);
				}
			}
			finally
			{
				sc.Disconnect();
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// A piece of a line without its CR is not glued to the next command's reply.
		/// </summary>
		[Fact]
		public void SplitLineIsNotGluedToTheNextReply()
		{
			using WrenchStandIn wrench = new WrenchStandIn();
			SerialCore sc = Connect(wrench, SerialCore.Device_Group_Member.DEVICE_GROUP_WRENCH);
			try
			{
				wrench.SetNextReply("OK\r3.1", "");
				Assert.True(new Command_LCK(sc).ExecuteCommand());
				Command_VER ver = new Command_VER(sc);
				Assert.True(ver.ExecuteCommand());
				Assert.Equal("2.1.7,r1234", ver.ResultString);
			}
			finally
			{
				sc.Disconnect();
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// The joint target torque goes out in thousandths rounded, not cut: 32.3 is 0032300.
		/// </summary>
		[Fact]
		public void JointTorqueInThousandthsIsRounded()
		{
			string sent = null;
			SerialCore sc = new SerialCore { OverrideSendGet = line => { sent = line; return "ParseOK"; } };

			Assert.True(new Command_JNT(sc, 32.3).ExecuteCommand());
			Assert.Equal("JNT,0032300", sent);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// A set reply "OK" without the echoed value counts as success (it used to throw).
		/// </summary>
		[Fact]
		public void SetReplyWithoutEchoSucceeds()
		{
			SerialCore sc = new SerialCore { OverrideSendGet = line => "OK" };

			Assert.True(new Command_EXL(sc, 17.5).ExecuteCommand());
			Assert.True(new Command_IDN(sc, "Line 7").ExecuteCommand());
			Assert.True(new Command_MOD(sc, Constants.MeasuringMode.Click).ExecuteCommand());
			Assert.True(new Command_PWD(sc, "1234").ExecuteCommand());
			Assert.True(new Command_SDT(sc, 600).ExecuteCommand());
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// IDN tries its line once more with an "x" appended; the line is the same afterwards,
		/// whether the retry succeeded or not.
		/// </summary>
		[Fact]
		public void IdnRetryKeepsItsLine()
		{
			System.Collections.Generic.List<string> sent = new System.Collections.Generic.List<string>();
			SerialCore sc = new SerialCore { OverrideSendGet = line => { sent.Add(line); return "ERR"; } };

			Command_IDN idn = new Command_IDN(sc, "Line 7");
			Assert.False(idn.ExecuteCommand());
			Assert.Equal(new[] { "IDN,Line 7          ", "IDN,Line 7          x" }, sent);
			Assert.Equal("IDN,Line 7          ", idn.CommandString);
		}
	}
}
