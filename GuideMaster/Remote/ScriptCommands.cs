/*
 * Runs maintenance actions on the device (USB power, reboot, automatic restart scheduling) through
 * the device script over SSH. Each instance keeps the target address and the last ErrorCode. The
 * static helpers create a temporary instance, connect, call the matching private instance method
 * and disconnect. Connect opens only SSH; V6ScriptExists instead opens SFTP directly to test
 * whether the script exists.
 */
using System;
using AlredorBasics;
using Renci.SshNet;
using Renci.SshNet.Sftp;

namespace GuideMaster.Remote
{
	public class ScriptCommands : RemoteBasics
	{
		#region Felder

		private readonly string ipAddress;
		/// <summary>
		/// Set by failing calls; it is private and has no accessor.
		/// </summary>
		private ErrorCode errorCode;

		#endregion

		#region Konstruktor

		public ScriptCommands(string ipAddress)
		{
			this.ipAddress = ipAddress;
			errorCode = ErrorCode.NoError;
		}

		#endregion

		#region öffentliche Methoden

		public bool Connect()
		{
			return ConnectSsh(ipAddress, ref errorCode);
		}

		public void Disconnect()
		{
			DisconnectSftpSsh();
		}

		public bool UsbPower(bool on)
		{
			return ExecuteV6Script("usbpower " + (on ? "on" : "off"), ref errorCode);
		}

		/// <summary>
		/// Exceptions are ignored, and no result is reported.
		/// </summary>
		public void Reboot()
		{
			try
			{
				sshClient.RunCommand("sudo reboot");
			}
			catch (Exception) { }
		}

		#endregion

		#region statische Methoden

		public static bool V6ScriptExists(string ipAddress)
		{
			ErrorCode errorCode = ErrorCode.NoError;
			ScriptCommands scriptCommands = new ScriptCommands(ipAddress);
			bool ok = scriptCommands.ConnectSftp(ipAddress, ref errorCode);
			if (!ok)
				return false;
			ok = scriptCommands.sftpClient.Exists(v6ScriptPathFile);
			scriptCommands.Disconnect();
			return ok;
		}


		public static bool SetAutoRebootTime(string ipAddress, int hour, int minute)
		{
			ScriptCommands scriptCommands = new ScriptCommands(ipAddress);
			bool ok = scriptCommands.Connect();
			if (!ok)
				return false;
			ok = scriptCommands.SetAutoRebootTime(hour, minute);
			scriptCommands.Disconnect();
			return ok;
		}

		private bool SetAutoRebootTime(int hour, int minute)
		{
			// Out-of-range values return false without running the script or setting errorCode.
			if (hour < 0 || hour > 23 || minute < 0 || minute > 59)
				return false;
			return ExecuteV6Script($"autorestart set {hour} {minute}", ref errorCode);
		}

		public static bool AutoRebootOff(string ipAddress)
		{
			ScriptCommands scriptCommands = new ScriptCommands(ipAddress);
			bool ok = scriptCommands.Connect();
			if (!ok)
				return false;
			ok = scriptCommands.AutoRebootOff();
			scriptCommands.Disconnect();
			return ok;
		}

		private bool AutoRebootOff()
		{
			return ExecuteV6Script("autorestart off", ref errorCode);
		}


		public static bool GetAutoRebootTime(string ipAddress, out bool isActive, out string time)
		{
			// Rückgabe:
			// false    ... Fehler bei Loginversuch
			// true     ... Login okay
			//          isact  false ... AutoRebootTime não ativado
			//                 true  ... AutoRebootTime ok, time enthält time eintrag

			isActive = false;
			time = "";

			ScriptCommands scriptCommands = new ScriptCommands(ipAddress);
			if (!scriptCommands.Connect()) 
				return false;

			int hour, minute;
			bool ok = scriptCommands.GetAutoRebootTime(out isActive, out hour, out minute);
			scriptCommands.Disconnect();

			if (ok && isActive)
				time = GetTimeString(hour, minute);

			return ok;
		}

		/// <summary>
		/// Adds the hours and minutes to today's midnight and formats the result with the current
		/// culture's short time pattern, so 3 and 5 give something like 03:05 or 3:05 AM.
		/// </summary>
		public static string  GetTimeString(int hour, int minute)
		{
			DateTime d = DateTime.Today;
			d = d.AddHours(hour);
			d = d.AddMinutes(minute);
			return d.ToShortTimeString();
		}


		/// <summary>
		/// Expects script output such as "3:30\n", which is split on ':' and newline into "3", "30"
		/// and "". Fewer than two parts is a failure. A blank first part means automatic restart is
		/// off: the method returns true with isActive false. Otherwise both parts must parse within
		/// 0–23 and 0–59.
		/// </summary>
		private bool GetAutoRebootTime(out bool isActive, out int hour, out int minute)
		{
			isActive = false;
			hour = minute = -1;

			if (!ExecuteV6Script("autorestart get", ref errorCode))
				return false;

			string[] parts = sshCommand.Result.Split(':', '\n');
			if (parts.Length < 2) 
				return false;

			if (parts[0].Trim() == "" && parts[0].Trim() == "")
				return true;

			if (
				!Parser.ParseInt(parts[0], out int h) || h < 0 || h > 23 ||
				!Parser.ParseInt(parts[1], out int m) || m < 0 || m > 59
				)
			{ 
				return false;
			}
			
			hour = h;
			minute = m;
			isActive = true;
			return true;
		}

		#endregion
	}


}
