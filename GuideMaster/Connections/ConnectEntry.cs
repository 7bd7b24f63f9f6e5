/*
 * Keeps one shared, reference-counted link per transport so that several tools can reuse the same
 * connection. ConnectManager finds or creates a Bluetooth entry, or a TCP/IP entry keyed by
 * address and port, and calls its Connect. It then hands out the entry's SerialCore, whose
 * OverrideSendGet each subclass points at its own send routine while the link is open. Every
 * successful Connect raises ConnectCount and must be paired with one Disconnect. Only the
 * Disconnect that brings the count back to zero closes the link and clears the override, and
 * ConnectManager.SendGet wraps exactly such a pair around a single command.
 */
using MyDebug;
using AlredorBasics;
using SolteLor.Pipes;
using TalriZo;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GuideMaster.Connections
{
	public class ConnectEntry
	{
		public SerialCore SerCore { get; set; } = null;
		public ConnectionType ConnectType { get; } = ConnectionType.All;
		public bool IsGlobal { get; set; } = false;
		/// <summary>
		/// Number of successful Connect calls not yet matched by Disconnect; the subclasses open
		/// the link when it is zero and close it when it drops back to zero.
		/// </summary>
		public int ConnectCount { get; protected set; } = 0;



		public ConnectEntry(ConnectionType type)
		{
			ConnectType = type;

			// Each entry gets its own SerialCore, so pointing one entry's override at a transport
			// does not affect another entry or Global.serialCore.
			SerCore = new SerialCore();
		}

		public virtual bool Connect(Action connectionLost = null)
		{
			// The base type has no transport, so connecting through it always fails.
			return false;
		}

		public virtual void Disconnect()
		{
		}
	}

	class ConnectEntry_Bluetooth : ConnectEntry
	{
		// private variables
		private PipeMaster pipeMaster = null;

		public ConnectEntry_Bluetooth() : base(ConnectionType.Bluetooth)
		{

		}

		public override bool Connect(Action connectionLost = null)
		{
			// The pipe is already open, so a further user just shares it.
			if (ConnectCount > 0) {
				ConnectCount++;
				return true;
			}

			// On failure ConnectCount stays at zero, so the next Connect builds a new PipeMaster
			// instead of reusing this one.
			pipeMaster = new PipeMaster(PipeMaster.PipeType.Bluetooth);
			bool success = pipeMaster.Connect(1000);

			if (success) {
				ConnectCount++;
			}

			// The override and pipe settings are applied even when the connect failed; in that
			// case SendGetBluetoothPipe returns null because the pipe reports that it is not
			// connected.
			SerCore.OverrideSendGet = SendGetBluetoothPipe;
			pipeMaster.ConnectionLost = connectionLost;
			pipeMaster.Timeout = 1000;
			pipeMaster.Retries = 1;

			// A fixed command string is sent right after connecting, and its reply is not used.
			SendGetBluetoothPipe("#SND,GuideMaster");

			return success;
		}


		/// <summary>
		/// Returns null when no pipe exists or it is not connected, otherwise whatever
		/// PipeMaster.SendGet returns.
		/// </summary>
		private string SendGetBluetoothPipe(string command)
		{
			// assemble a message from the given command string and send it to the device
			// receives the response from the device and returns it to the caller

			if (pipeMaster == null || !pipeMaster.IsConnected) { return null; }

			string result = pipeMaster.SendGet(command);
			return result;
		}

		public override void Disconnect()
		{
			// An unmatched Disconnect only writes a debug line and leaves the count at zero
			// instead of letting it go negative.
			if (ConnectCount == 0) {
				MyDbg.WriteLine(ConsoleColor.Red, "##### ConnectEntry_Bluetooth.Disconnect with ConnectCount==0 #####");
				return;
			}
			ConnectCount--;
			// Only the last user closes the pipe and removes the override from SerCore.
			if (ConnectCount == 0) {
				pipeMaster?.Disconnect();

				SerCore.OverrideSendGet = null;
			}
		}
	}

	class ConnectEntry_Network : ConnectEntry
	{
		// Properties
		public string IpAddress { get; }
		public int IpPort { get; }
		/// <summary>
		/// Non-null exactly while the TCP connection is held; Connect tests this field, not
		/// ConnectCount, to decide whether to reuse the connection.
		/// </summary>
		public Connection connection = null;

		public bool SerNumPrefix { get; }


		public ConnectEntry_Network(string ipAddress, int ipPort, bool serNumPrefix) : base(ConnectionType.TcpIp)
		{
			IpAddress = ipAddress;
			IpPort = ipPort;
			SerNumPrefix = serNumPrefix;
		}

		/// <summary>
		/// The connectionLost callback is not used by this type.
		/// </summary>
		public override bool Connect(Action connectionLost = null)
		{
			if (connection != null) {
				ConnectCount++;
				return true;
			}

			connection = ConnectTcpIp();
			// A failed open leaves ConnectCount unchanged, so no Disconnect is owed for it.
			if (connection == null) { return false; }

			ConnectCount++;
			return true;
		}

		public override void Disconnect()
		{
			if (ConnectCount == 0) {
				MyDbg.WriteLine(ConsoleColor.Red, "##### ConnectEntry_Network.Disconnect with ConnectCount==0 #####");
				return;
			}
			ConnectCount--;
			if (ConnectCount == 0) {
				DisconnectTcpIp();
				// Clearing the field makes the next Connect open a fresh connection.
				connection = null;
			}
		}


		private Connection ConnectTcpIp()
		{
			MyDbg.WriteLine("ConnectTcpIp()...");

			// An address rejected by IpAddressManager, or a zero port, fails before any Connection
			// is created.
			if (!IpAddressManager.CheckIpAddress(IpAddress, true)) { return null; }
			if (IpPort == 0) { return null; }

			Connection con = new Connection(IpAddress, IpPort, true);
			if (!con.Open()) {
				MyDbg.WriteLine(ConsoleColor.Red, "  OpenConnection() failed");
				return null;
			}

			MyDbg.WriteLine(ConsoleColor.Green, "  opened connection");

			// From here on, commands sent through this entry's SerialCore go out over TCP.
			SerCore.OverrideSendGet = SendGetTcpIp;

			return con;
		}
		private void DisconnectTcpIp()
		{
			MyDbg.WriteLine("DisconnectTcpIp()...");

			if (connection != null) {
				if (connection.isOpen) {
					connection.Close();
				}
			}
			
			SerCore.OverrideSendGet = null;
		}

		/// <summary>
		/// Returns null when there is no open connection or the command is null.
		/// </summary>
		private string SendGetTcpIp(string command)
		{
			if (connection == null || !connection.isOpen || command is null) { return null; }

			string strReply;

			// When the entry was built without serial-number prefix, the first 9 characters are
			// dropped from commands that begin with a serial number.
			if (!SerNumPrefix && Basics.StartsWithSerialNumber(command)) {
				command = command[9..];
			}
			// Commands already ending in "\r" are sent unchanged; all others get the SerialCore's
			// end-of-command string appended.
			if (!command.EndsWith("\r")) {         // patch, remove it from commands string value
				command += SerCore.EndOfCommandString;
			}

			MyDbg.WriteLine("sending: '" + command.Crlf() + "'");

			// The raw reply is passed through NoCrlf before it is returned.
			strReply = connection.SendGetRaw(command, 1000);

			MyDbg.WriteLine("received reply: '" + strReply.Crlf() + "'");

			// remove CR because cant handle it
			strReply = strReply.NoCrlf();

			// Assemble a message from the given command string and send it to the device.
			// Receives the response string from the device and returns it to the caller.

			return strReply;
		}
	}

	/// <summary>
	/// Entries stay in this list after their count returns to zero or their connect fails, and are
	/// reused by the next matching request.
	/// </summary>
	public class ConnectManager
	{
		// Variables
		private List<ConnectEntry> ConnectEntryList { get; set; }


		// Functions
		public ConnectManager()
		{
			ConnectEntryList = new List<ConnectEntry>();
		}

		public ConnectEntry Connect(GmTool tool)
		{
			// first check to find valid connection for this tool

			if (tool == null) { return null; }

			// A tool-based connect never supplies a connectionLost callback.
			ConnectEntry con = Connect(tool.ConnectType, null, tool.IpAddress, tool.IpPort, tool.PrefixSerNum);
			return con;
		}

		public ConnectEntry Connect(ConnectionType connectionType, Action connectionLost = null)
		{
			return Connect(connectionType, connectionLost, null, 0, false);
		}

		/// <summary>
		/// Returns the entry only if its Connect succeeded, otherwise null; ConnectionType.All and
		/// any other unhandled type always give null.
		/// </summary>
		public ConnectEntry Connect(ConnectionType connectionType, Action connectionLost, string ip, int port, bool sernumPrefix)
		{
			bool success = false;
			ConnectEntry connectEntry = null;

			switch (connectionType) {
				case ConnectionType.Bluetooth:
					// try to just get what we need by entry type, errors will be handled on opening
					connectEntry = ConnectEntryList.FirstOrDefault(e => e.ConnectType == ConnectionType.Bluetooth);
					if (connectEntry == null) {
						connectEntry = new ConnectEntry_Bluetooth();
						ConnectEntryList.Add(connectEntry);
					}
					success = connectEntry.Connect(connectionLost);

					break;
				case ConnectionType.TcpIp:
					// TCP/IP entries are matched on address and port; sernumPrefix only takes
					// effect when a new entry is created, and an existing entry keeps the value it
					// was built with.
					connectEntry = ConnectEntryList.FirstOrDefault(e => e.ConnectType == ConnectionType.TcpIp && (e as ConnectEntry_Network)?.IpAddress == ip && (e as ConnectEntry_Network)?.IpPort == port);
					if (connectEntry == null) {
						connectEntry = new ConnectEntry_Network(ip, port, sernumPrefix);
						ConnectEntryList.Add(connectEntry);
					}
					success = connectEntry.Connect(connectionLost);

					break;
				case ConnectionType.All:
				default:
					break;
			}
			if (!success) { return null; }

			return connectEntry;
		}

		/// <summary>
		/// Picks the first entry of that type, so for TCP/IP this is whichever network entry was
		/// added first, regardless of its address.
		/// </summary>
		public void Disconnect(ConnectionType connectionType)
		{
			ConnectEntry connectEntry = ConnectEntryList.FirstOrDefault(e => e.ConnectType == connectionType);
			connectEntry?.Disconnect();
		}
		public void Disconnect(ConnectEntry connectEntry)
		{
			if (connectEntry == null) { return; }

			connectEntry.Disconnect();
		}

		/// <summary>
		/// Uses the same lookup rules as Connect and falls back to Global.serialCore for a null
		/// tool, or when no matching entry exists yet.
		/// </summary>
		public SerialCore GetSerialCore(GmTool tool)
		{
			if (tool == null) { return Global.serialCore; }

			ConnectEntry ce;
			switch (tool.ConnectType) {
				case ConnectionType.Bluetooth:
					ce = ConnectEntryList.FirstOrDefault(e => e.ConnectType == ConnectionType.Bluetooth);

				break;
				case ConnectionType.TcpIp:
					ce = ConnectEntryList.FirstOrDefault(e => e.ConnectType == ConnectionType.TcpIp && (e as ConnectEntry_Network)?.IpAddress == tool.IpAddress && (e as ConnectEntry_Network)?.IpPort == tool.IpPort);

					break;
				default:
					ce = null;
					break;
			}

			return GetSerialCore(ce);
		}
		public SerialCore GetSerialCore(ConnectEntry connectEntry)
		{
			return connectEntry?.SerCore ?? Global.serialCore;
		}

		/// <summary>
		/// Connect followed by Disconnect around the one command brings the entry's count back to
		/// where it was, so a link that no other caller holds is opened and closed for every call.
		/// If Connect returns null, Disconnect(null) does nothing and the command still goes to
		/// whatever SerialCore the lookup returns.
		/// </summary>
		public string SendGet(GmTool tool, string commandString, bool verbose = true)
		{
			// returns reply or null on failure

			if (tool == null) { return null; }

			// connect to the required tool
			ConnectEntry connectionTool = Connect(tool);

			// get correct serial core to match current tool
			SerialCore sc = Global.connectManager.GetSerialCore(tool);
			// GetSerialCore falls back to Global.serialCore, so this check only returns early when
			// that fallback is null too.
			if (sc == null) { return null; }

			// communicate with the desired tool, returns reply string on success are error pair "ERROR = reply" on failure
			string reply = sc.SendGet(commandString, tool.SerNum, verbose);

			// disable now unused connection but let other tools connected
			Disconnect(connectionTool);

			// return result
			return reply;
		}
	}
}
