// Wrench stand-in for the TalriZo tests: a torque wrench (or a base station / RF module with its
// paired wrench) on a serial line. It opens a pseudo-terminal pair itself (openpty from the C
// library, no install needed); SerialCore opens the slave side (PortName) like a COM port, the
// stand-in answers on the master side from its own state: CR-terminated ASCII lines, optional
// 9-digit serial number prefix echoed in the reply.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
//==========================================================================================================================================
namespace Tests
{
	public sealed class WrenchStandIn : IDisposable
	{
		[StructLayout(LayoutKind.Sequential)]
		private struct PollFd
		{
			public int fd;
			public short events;
			public short revents;
		}

		[DllImport("libc", SetLastError = true)]
		private static extern int openpty(out int master, out int slave, IntPtr name, IntPtr termp, IntPtr winp);
		[DllImport("libc")]
		private static extern IntPtr ptsname(int fd);
		[DllImport("libc", SetLastError = true)]
		private static extern int poll([In, Out] PollFd[] fds, ulong nfds, int timeout);
		[DllImport("libc", SetLastError = true)]
		private static extern IntPtr read(int fd, byte[] buffer, IntPtr count);
		[DllImport("libc", SetLastError = true)]
		private static extern IntPtr write(int fd, byte[] buffer, IntPtr count);
		[DllImport("libc")]
		private static extern int close(int fd);

		private const short POLLIN = 1;

		private readonly int master;
		private readonly int slave;
		private readonly Thread thread;
		private volatile bool stop;
		private readonly object stateLock = new object();
		private string nextReply;
		private string nextReplyEnd;
		private bool replaceNextReply;

		/// <summary>
		/// The slave side of the pseudo terminal, e.g. /dev/pts/3.
		/// </summary>
		public string PortName { get; }
		/// <summary>
		/// true: base station / RF module that also answers "^" commands; false: a wrench on the cable.
		/// </summary>
		public bool BaseStation { get; }
		/// <summary>
		/// RF module: a "SNR" broadcast of the paired wrench goes out before every reply.
		/// </summary>
		public bool BroadcastSnr { get; set; }

		// wrench state
		public int SerNum { get; } = 123456789;
		public string Ident { get; private set; } = "Station 1".PadRight(16);
		public string Unit { get; private set; } = "Nm";
		public int[] TorqueTolerance { get; } = { -10, 10 };
		public int[] AngleTolerance { get; } = { -5, 5 };
		public int ExtensionLength10 { get; private set; } = 250;
		public long ClockOffsetSeconds { get; private set; }
		public string Errors { get; set; } = "NO_ERRORS";
		public int Battery { get; set; } = 85;
		public bool Locked { get; private set; }
		public int PressedKey { get; set; }
		public string[] Display { get; } = new string[5];
		public string LastFlash { get; private set; }
		public int JointMin { get; private set; }
		public int JointSet { get; private set; }
		public int JointMax { get; private set; }
		private int presentTorque;
		private int jointStatus = 1;	// MS_NoStatus until a tightening

		// base station / RF module state
		public int HardwareAddress { get; private set; } = 239;
		public int RfModuleAddress { get; private set; } = 175;
		public int Power { get; private set; } = 3;
		public bool Led { get; private set; } = true;
		public bool Aes { get; private set; }
		/// <summary>
		/// Every line received, as it came (with its serial number, if any).
		/// </summary>
		public List<string> Received { get; } = new List<string>();

		//---------------------------------------------------------------------------
		public WrenchStandIn(bool baseStation = false)
		{
			BaseStation = baseStation;
			if (openpty(out master, out slave, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero) != 0)
			{
				throw new InvalidOperationException("openpty failed: " + Marshal.GetLastWin32Error());
			}
			PortName = Marshal.PtrToStringAnsi(ptsname(master));
			thread = new Thread(Run) { IsBackground = true, Name = "WrenchStandIn" };
			thread.Start();
		}

		//---------------------------------------------------------------------------
		public void Dispose()
		{
			stop = true;
			thread.Join(2000);
			close(slave);
			close(master);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// The next command gets this reply instead of its own (null: no reply at all), in one
		/// write; a CR inside makes two lines, end "" leaves the last one without its CR.
		/// </summary>
		public void SetNextReply(string reply, string end = "\r")
		{
			lock (stateLock)
			{
				nextReply = reply;
				nextReplyEnd = end;
				replaceNextReply = true;
			}
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// A tightening to the given torque in thousandths: pass inside the joint's limits, else fail.
		/// </summary>
		public void Tighten(int torque1000)
		{
			lock (stateLock)
			{
				presentTorque = torque1000;
				jointStatus = (torque1000 >= JointMin && torque1000 <= JointMax) ? 2 : 3;
			}
		}

		//---------------------------------------------------------------------------
		private void Run()
		{
			PollFd[] fds = { new PollFd { fd = master, events = POLLIN } };
			byte[] buffer = new byte[256];
			StringBuilder line = new StringBuilder();

			while (!stop)
			{
				fds[0].revents = 0;
				if (poll(fds, 1, 50) <= 0 || (fds[0].revents & POLLIN) == 0)
				{
					continue;
				}
				int n = (int)read(master, buffer, (IntPtr)buffer.Length);
				for (int i = 0; i < n; i++)
				{
					char c = (char)buffer[i];
					if (c == '\n')
					{
						continue;
					}
					if (c != '\r')
					{
						line.Append(c);
						continue;
					}
					Answer(line.ToString());
					line.Clear();
				}
			}
		}

		//---------------------------------------------------------------------------
		private void Answer(string line)
		{
			lock (stateLock)
			{
				Received.Add(line);
			}
			string prefix = "";
			if (line.Length > 9 && int.TryParse(line.Substring(0, 9), out int serNum) && line.Substring(0, 9) != "000000000")
			{
				if (serNum != SerNum)
				{
					return;	// another unit
				}
				prefix = line.Substring(0, 9);
				line = line.Substring(9);
			}

			string reply;
			string end;
			lock (stateLock)
			{
				reply = replaceNextReply ? nextReply : Reply(line);
				end = replaceNextReply ? nextReplyEnd : "\r";
				replaceNextReply = false;
			}
			if (BroadcastSnr)
			{
				Write($"{SerNum:D9}SNR,W766 20\r");
			}
			if (reply != null)
			{
				Write(prefix + reply + end);
			}
		}

		//---------------------------------------------------------------------------
		private void Write(string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			write(master, bytes, (IntPtr)bytes.Length);
		}

		//---------------------------------------------------------------------------
		/// <summary>
		/// The reply of the unit to a command line, null for none.
		/// </summary>
		private string Reply(string line)
		{
			string[] a = line.Split(',');
			string cmd = a[0];
			bool set = a.Length > 1;

			if (cmd.StartsWith("^"))
			{
				return BaseStation ? ReplyBase(cmd, a) : "ERR";
			}
			switch (cmd)
			{
				case "SNR": return $"{SerNum:D9},W766 20,3";
				case "VER": return "2.1.7,r1234";
				case "IDN":
					if (set) { Ident = line.Substring(4); return "OK," + Ident; }
					return Ident;
				case "UNT":
					if (set) { Unit = a[1]; return "OK," + Unit; }
					return Unit;
				case "TLT":
				case "TLA":
					int[] tolerance = (cmd == "TLT") ? TorqueTolerance : AngleTolerance;
					if (set) { tolerance[0] = int.Parse(a[1]); tolerance[1] = int.Parse(a[2]); return "OK"; }
					return $"{tolerance[0]},{tolerance[1]}";
				case "EXL":
					if (set) { ExtensionLength10 = int.Parse(a[1]); return "OK," + a[1]; }
					return ExtensionLength10.ToString();
				case "RTC":
					long now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
					if (set) { ClockOffsetSeconds = long.Parse(a[1]) - now; return "OK"; }
					return (now + ClockOffsetSeconds).ToString();
				case "ERR":
					if (set) { Errors = "NO_ERRORS"; return "OK"; }
					return Errors;
				case "BAT": return Battery + "%";
				case "JNT":
					if (set)
					{
						JointSet = int.Parse(a[1]);
						JointMax = JointSet + int.Parse(a[2]);
						JointMin = JointSet + int.Parse(a[3]);
						jointStatus = 1;
						return "ParseOK";
					}
					return $"{jointStatus},{presentTorque},{JointSet},{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}";
				case "MSG":
					if (!set) { Array.Clear(Display); return "OK"; }
					Display[int.Parse(a[1])] = (a.Length > 3) ? a[2] + ":" + line.Substring(a[0].Length + a[1].Length + a[2].Length + 3) : null;
					return "OK";
				case "FLS": LastFlash = line.Substring(4); return "OK";
				case "RKS":
					int key = PressedKey;
					PressedKey = 0;
					return key.ToString();
				case "LCK": Locked = true; return "OK";
				case "UCK": Locked = false; return "OK";
				case "DKS":
				case "EKS":
				case "D3K":
				case "SDJ": return "OK";
				case "CLR": return "Cleared";
			}
			return "ERR";
		}

		//---------------------------------------------------------------------------
		private string ReplyBase(string cmd, string[] a)
		{
			bool set = a.Length > 1;
			switch (cmd)
			{
				case "^": return $"868.3,20230512,000,{SerNum},{HardwareAddress},{RfModuleAddress}";
				case "^USN": return "5A17C0DE";
				case "^TP":
					if (set) { Power = int.Parse(a[1]); return "OK"; }
					return Power.ToString();
				case "^LS":
					if (set) { Led = a[1] == "1"; return "OK"; }
					return Led ? "1" : "0";
				case "^KC":
					if (set) { Aes = a[1] != "0"; return "OK"; }
					return Aes ? "1" : "0";
				case "^ZO":
					int address = int.Parse(a[2], CultureInfo.InvariantCulture);
					if (a[1] == "0") HardwareAddress = address;
					else RfModuleAddress = address;
					return "OK";
				case "^L1":
				case "^L0": return "OK";
			}
			return "ERR";
		}
	}
}
