/*
 * Manages an SSH.NET SFTP connection and SSH connection to a remote device, and offers helpers
 * that upload, list, download, rename, hash and run commands over them. The connect methods store
 * the clients in protected fields that every helper and subclass shares. Callers connect the
 * client a helper needs (SFTP for file operations, SSH for commands and remote hashes) and call
 * DisconnectSftpSsh afterwards. Most helpers catch exceptions and report failure as a false, empty
 * or -1 result, or through the ErrorCode ref parameter, instead of throwing. Upload checks compare
 * a local SHA-256 hex digest with sha256sum output from the device.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using AlredorBasics;
using MsgBoxDialog;
using MyDebug;


namespace GuideMaster.Remote
{
	public class RemoteBasics
	{
		#region Files

		/// <summary>
		/// Default script that the one-argument ExecuteV6Script overload runs;
		/// ScriptCommands.V6ScriptExists also probes for it.
		/// </summary>
		protected const string v6ScriptPathFile = "/home/stw/install/setup766controller.sh";
		protected const string updatedPathFile = "/home/stw/install/updated.txt";

		#endregion

		#region Fields

		protected SftpClient sftpClient;
		protected SshClient sshClient;
		/// <summary>
		/// Holds the last command run by KillAll, RunCommand, ExecuteV6Script or
		/// GetHashFromDistantFile, so subclasses can read its Result after ExecuteV6Script returns.
		/// </summary>
		protected SshCommand sshCommand;

		/// <summary>
		/// Both progress fields are static, so every instance shares them; SetUploadLength resets
		/// them and UploadCallback updates them.
		/// </summary>
		private static int fileSize;
		private static int percent;

		#endregion

		#region Connect - Disconnect

		/// <summary>
		/// SFTP is connected first, and SSH is not tried if it fails. If SSH then fails, the SFTP
		/// client stays connected in sftpClient until DisconnectSftpSsh runs.
		/// </summary>
		protected bool ConnectSftpSsh(string ipAddress, ref ErrorCode errorCode)
		{
			MyDbg.WriteLine ("ConnectSftpSsh()...");
			if (!ConnectSftp(ipAddress, ref errorCode))
				return false;

			return ConnectSsh(ipAddress, ref errorCode);
		}

		protected bool ConnectSsh(string ipAddress, ref ErrorCode errorCode)
		{
			MyDbg.WriteLine ("ConnectSsh()...");
			// Each call replaces the field with a new client, using the connection values held in
			// Global.
			sshClient = new SshClient(ipAddress, Global.CTP, Global.CTU, Global.CTW);
			try
			{
				sshClient.Connect();
			}
			catch (Exception)
			{
				MyDbg.WriteLine ("ssh connect to " + ipAddress + " failed");
				errorCode = ErrorCode.ConnectFailed;
				return false;
			}

			return true;
		}

		protected bool ConnectSftp(string ipAddress, ref ErrorCode errorCode)
		{
			MyDbg.WriteLine ("ConnectSftp()...");
			sftpClient = new SftpClient(ipAddress, Global.CTP, Global.CTU, Global.CTW);
			try
			{
				// The 3-second operation timeout is set before Connect and then applies to every
				// later SFTP request; the SSH client gets no such setting here.
				sftpClient.OperationTimeout = new TimeSpan(0, 0, 3);
				sftpClient.Connect();
			}
			catch (Exception)
			{
				MyDbg.WriteLine ("sftp connect to " + ipAddress + " failed");
				errorCode = ErrorCode.ConnectFailed;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Can be called when nothing is connected, or more than once, because each client is
		/// checked for null and the field is cleared afterwards; disconnect errors are ignored.
		/// </summary>
		protected void DisconnectSftpSsh()
		{
			MyDbg.WriteLine ("DisconnectSftpSsh()...");
			if (sftpClient != null)
			{
				try
				{
					sftpClient.Disconnect();
				}
				catch (Exception) {}
				sftpClient = null;
			}

			if (sshClient != null)
			{
				try
				{
					sshClient.Disconnect();
				}
				catch (Exception) {}
				sshClient = null;
			}
		}

		/// <summary>
		/// When not connected, the user sees a localized Yes/No question, and the method returns
		/// true only if Yes is chosen.
		/// </summary>
		public static bool ContinueIfNotConnected(bool connected)
		{
			if (connected)
				return true;

			string text = Global.GetLoc("Device_Controller_Update_NoConnection");
			return MsgBox.Show(text, null, MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes;
		}
		
		#endregion

		#region Basics

		/// <summary>
		/// Wraps the value in single quotes for a POSIX shell and turns each embedded quote into
		/// '\'' (close, escaped quote, reopen); for example it's becomes 'it'\''s'. Null or empty
		/// input comes back unchanged, so it adds nothing to the command line.
		/// </summary>
		protected static string QuoteArgument(string argument)
		{
			if (string.IsNullOrEmpty(argument))
				return argument;
			return "'" + argument.Replace("'", "'\\''") + "'";
		}

		/// <summary>
		/// Returns full remote paths of regular files only, so directories and links are left out.
		/// A listing failure gives null, which callers can tell apart from an empty list.
		/// </summary>
		protected List<string> GetRegularFiles(string distantPath)
		{
			IEnumerable<SftpFile> files = null;
			try { files = sftpClient.ListDirectory(distantPath); }
			catch (Exception) { return null; }

			List<string> fileNames = new List<string>();
			foreach (SftpFile file in files)
				if (file.IsRegularFile)
					fileNames.Add(file.FullName);

			return fileNames;
		}

		/// <summary>
		/// Overwrites the remote file and reports progress through UploadCallback. With check set,
		/// it also compares SHA-256 digests; in that case errorCode comes from the hash helpers
		/// (FileOpenFailed, HashCreateFailed) or is HashMismatch.
		/// </summary>
		protected bool UploadFile(string localFileName, string distantFileName, bool check, ref ErrorCode errorCode)
		{
			Stream fileStream = null;
			try { fileStream = File.OpenRead(localFileName); }
			catch (Exception)
			{
				MyDbg.WriteLine ("file open failed: " + localFileName);
				errorCode = ErrorCode.FileOpenFailed;
				return false;
			}

			// Resets the shared progress state before the transfer starts.
			SetUploadLength((int)fileStream.Length);
			MyDbg.WriteLine ("upload " + localFileName + " to " + distantFileName);
			try{ sftpClient.UploadFile(fileStream, distantFileName, true, UploadCallback); }
			catch (Exception)
			{
				MyDbg.WriteLine ("upload failed");
				errorCode = ErrorCode.UploadFailed;
				fileStream.Close();
				return false;
			}

			fileStream.Close();
			if (check)
			{
				// Test Integrität gegen Hash
				string localHash = GetHashFromLocalFile(localFileName, ref errorCode);
				if (string.IsNullOrEmpty(localHash))
				{
					MyDbg.WriteLine ("get hash from '" + localFileName + "' failed");
					return false;
				}
				string distantHash = GetHashFromDistantFile(distantFileName, ref errorCode);
				if (string.IsNullOrEmpty(distantHash))
				{
					MyDbg.WriteLine ("get hash from '" + distantFileName + "' failed");
					return false;
				}

				// Both digests are upper-case hex, so a plain string comparison is enough; 64
				// matching characters mean identical content.
				if (localHash != distantHash)
				{
					errorCode = ErrorCode.HashMismatch;
					MyDbg.WriteLine ("hash mismatch");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Works like UploadFile, but reads from an embedded resource and gives no progress
		/// callback. A missing resource returns false without touching errorCode. The check hashes
		/// a fresh resource stream, because the upload has already consumed this one.
		/// </summary>
		protected bool UploadFileFromResource(string resName, string distantFileName, bool check, ref ErrorCode errorCode)
		{
			Stream fileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resName);
			if (fileStream == null)
			{
				MyDbg.WriteLine ("get '" + resName + "' resource failed");
				return false;
			}

			MyDbg.WriteLine ($"upload resource {resName} to {distantFileName}");
			try{ sftpClient.UploadFile(fileStream, distantFileName, true, null); }
			catch (Exception)
			{
				MyDbg.WriteLine ("resource upload failed");
				errorCode = ErrorCode.UploadFailed;
				fileStream.Close();
				return false;
			}

			fileStream.Close();
			if (check)
			{
				// Test Integrität gegen Hash
				string localHash = GetHashFromResource(resName, ref errorCode);
				if (string.IsNullOrEmpty(localHash))
				{
					MyDbg.WriteLine ("get hash from '" + resName + "' failed");
					return false;
				}
				string distantHash = GetHashFromDistantFile(distantFileName, ref errorCode);
				if (string.IsNullOrEmpty(distantHash))
				{
					MyDbg.WriteLine ("get hash from '" + distantFileName + "' failed");
					return false;
				}

				if (localHash != distantHash)
				{
					errorCode = ErrorCode.HashMismatch;
					MyDbg.WriteLine ("hash mismatch");
					return false;
				}
			}

			return true;
		}

		/// <summary>
		/// Reads the current attributes and sets only the owner-execute bit before writing them
		/// back, so the other permission bits keep their values.
		/// </summary>
		protected bool SetExecutionAttribute(string distantFileName, ref ErrorCode errorCode)
		{
			try
			{
				MyDbg.WriteLine ("Execution Flag setzen in " + distantFileName);
				SftpFileAttributes sftpFileAttributes = sftpClient.GetAttributes(distantFileName);
				sftpFileAttributes.OwnerCanExecute = true;
				sftpClient.SetAttributes(distantFileName, sftpFileAttributes);
			}
			catch (Exception)
			{
				MyDbg.WriteLine ("execution Attribut konnte nicht gesetzt werden");
				errorCode = ErrorCode.ChangeAttributesFailed;
				return false;
			}

			return true;
		}

		/// <summary>
		/// Any failure, including a file that is not there, is ignored.
		/// </summary>
		protected void DeleteDistantFile(string distantFileName)
		{
			try { sftpClient.DeleteFile(distantFileName); }
			catch (Exception) {}
		}

		/// <summary>
		/// Returns false both when the file is absent and when the check itself throws.
		/// </summary>
		protected bool DistantFileExists(string distantFileName)
		{
			bool result = false;
			try { result = sftpClient.Exists(distantFileName); }
			catch (Exception) {}
			return result;
		}

		/// <summary>
		/// Reads the whole file as text and checks for a substring; a read error gives false.
		/// </summary>
		protected bool DistantFileContains(string distantFileName, string content)
		{
			bool result = false;
			try { result = sftpClient.ReadAllText(distantFileName).Contains(content); }
			catch (Exception) {}
			return result;
		}

		/// <summary>
		/// Returns an empty string on error, which looks the same as an empty file.
		/// </summary>
		protected string ReadDistantTextFile(string distantFileName)
		{
			string result = "";
			try { result = sftpClient.ReadAllText(distantFileName); }
			catch (Exception) {}
			return result;
		}

		protected bool CreateDistantDirectory(string distantDirectoryName)
		{
			try { sftpClient.CreateDirectory(distantDirectoryName); }
			catch (Exception)	{ return false; }
			return true;
		}

		/// <summary>
		/// Returns -1 when the attributes cannot be read.
		/// </summary>
		protected long GetDistantFileSize(string distantFileName)
		{
			try { return sftpClient.GetAttributes(distantFileName).Size; }
			catch (Exception) { return -1; }
		}

		/// <summary>
		/// Only an exception counts as failure; the exit status of killall is not checked.
		/// </summary>
		protected bool KillAll(string name, ref ErrorCode errorCode)
		{
			MyDbg.WriteLine ("laufendes Programm beenden: killall " + name);
			try { sshCommand = sshClient.RunCommand("killall " + QuoteArgument(name)); }
			catch (Exception)
			{
				MyDbg.WriteLine ("killall failed");
				errorCode = ErrorCode.KillAllFailed;
				return false;
			}

			return true;
		}


		protected bool RunCommand(string command, ref ErrorCode errorCode)
		{
			return RunCommand(command, ref errorCode, out _);
		}

		/// <summary>
		/// Only an exception makes this return false, with result set to empty; a nonzero exit
		/// status still returns true.
		/// </summary>
		protected bool RunCommand(string command, ref ErrorCode errorCode, out string result)
		{
			MyDbg.WriteLine ("Programm ausführen: '" + command + "'");
			try 
			{ 
				sshCommand = sshClient.RunCommand(command);
				result = sshCommand.Result.NoCrlf();
			}
			catch (Exception)
			{
				MyDbg.WriteLine ("RunCommand(" + command + ") failed");
				errorCode = ErrorCode.RunCommandFailed;
				result = "";
				return false;
			}

			return true;
		}

		protected bool RenameDistantFile(string oldName, string newName, ref ErrorCode errorCode)
		{
			try
			{
				MyDbg.WriteLine ("Programm umbenennen von " + oldName + " in " + newName);
				sftpClient.RenameFile(oldName, newName);
			}
			catch (Exception)
			{
				MyDbg.WriteLine ("rename failed");
				errorCode = ErrorCode.RenameFailed;
				return false;
			}

			return true;
		}

		/// <summary>
		/// 0 means success, and the fixed failure codes count up from 100. ScriptError is the base
		/// that ExecuteV6Script adds a script's exit status to: exit status 3 becomes 1003. The
		/// fixed codes must stay below 1000.
		/// </summary>
		public enum ErrorCode
		{
			NoError = 0,

			UndefinedError = 100,
			NoFileSelected,
			FileNotAllowed,
			FileOpenFailed,
			ConnectFailed,
			UploadFailed,
			ChangeAttributesFailed,
			SizeMismatch,
			HashCreateFailed,
			HashMismatch,
			RunCommandFailed,
			RunNewFailed,
			VersionFailure,
			KillAllFailed,
			RenameFailed,
			RenameToOldFailed,
			RenameNewFailed,
			StartProgramFailed,
			ScriptExecuteFailed,
			CreateDirFailed,
			UpdateWitoutRequired,

			ScriptError = 1000
		}

		#endregion

		#region Script

		protected bool ExecuteV6Script(string command, ref ErrorCode errorCode)
		{
			return ExecuteV6Script(v6ScriptPathFile, command, ref errorCode);
		}

		/// <summary>
		/// Joins script and command with one space without quoting, so callers pass ready-made
		/// argument text. The command stays in sshCommand, so callers can read its output.
		/// </summary>
		protected bool ExecuteV6Script(string script, string command, ref ErrorCode errorCode)
		{
			try
			{
				sshCommand = sshClient.RunCommand(script + " " + command);
			}
			catch (Exception)
			{
				errorCode = ErrorCode.ScriptExecuteFailed;
				return false;
			}

			if (sshCommand.ExitStatus != 0)
			{
				// For example, exit status 2 gives (ErrorCode)1002.
				errorCode = (ErrorCode)((int)ErrorCode.ScriptError + sshCommand.ExitStatus);
				return false;
			}

			return true;
		}

		#endregion

		#region download

		/// <summary>
		/// Copies recursively and creates the local directory, including its parents, before the
		/// loop. The results of nested DownloadFile and DownloadDir calls are ignored, so true only
		/// means that the top-level listing succeeded.
		/// </summary>
		public bool DownloadDir(string remoteDir, string localDir)
		{
			MyDbg.WriteLine($"DownloadDir('{remoteDir}' --> '{localDir}')");
			IEnumerable<SftpFile> files = null;
			try { files = sftpClient.ListDirectory(remoteDir); }
			catch (Exception)
			{
				MyDbg.WriteLine ("unable to scan directory");
				return false;
			}

			Directory.CreateDirectory(localDir);
			foreach (SftpFile file in files)
			{
				// ignore hidden directories
				if (file.Name.Length == 0)
					continue;
				// Skipping names that start with a dot also skips the . and .. entries, which
				// would otherwise make the recursion revisit the same or the parent directory.
				if (file.Name[0] == '.')
					continue;
				// Entries over 1,000,000 bytes are skipped.
				if (file.Length > 1000000)
					continue;

				MyDbg.WriteLine (file.FullName);

				if (file.IsRegularFile)
					DownloadFile(file.FullName, Path.Combine(localDir, file.Name));

				if (file.IsDirectory)
					DownloadDir(file.FullName, Path.Combine(localDir, file.Name));
			}
			return true;
		}

		/// <summary>
		/// Creates or truncates the local file before the download, so a failed transfer leaves
		/// that file behind. On success, the remote last-write time is copied onto it.
		/// </summary>
		public bool DownloadFile(string remoteFile, string localFile)
		{
			MyDbg.WriteLine($"DownloadFile('{remoteFile}' --> '{localFile}')");
			Stream fileStream = null;
			DateTime lwt = DateTime.Now;
			try
			{ 
				fileStream = File.Create(localFile);

			} 
			catch (Exception) { return false; }

			try 
			{ 
				lwt = sftpClient.GetLastWriteTime(remoteFile);
				sftpClient.DownloadFile(remoteFile, fileStream);
			}
			catch (Exception)
			{
				fileStream.Close();
				return false;
			}

			fileStream.Close();

			// Applied after the stream is closed, because writing and closing would otherwise
			// leave the time set to now.
			File.SetLastWriteTime(localFile, lwt);
			return true;
		}


		private void SetUploadLength(int length)
		{
			fileSize = length;
			percent = -1;
		}

		private delegate void DetailDelegate();

		private void UploadCallback(ulong u)
		{
			// u is the number of bytes sent so far: 512 of 2048 bytes gives round(51200/2048) = 25
			// percent.
			int p = (int)Math.Round((double)(u * 100) / (double)fileSize);
			if (p != percent)
			{
				percent = p;
			}
		}
		#endregion

		#region Hash

		/// <summary>
		/// Returns an empty string, without setting errorCode, when the resource is missing.
		/// </summary>
		protected string GetHashFromResource(string resName, ref ErrorCode errorCode)
		{
			Stream fileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resName);
			if (fileStream == null)
			{
				MyDbg.WriteLine ("get '" + resName + "' resource failed");
				return "";
			}

			return GetHashFromStream(fileStream, ref errorCode);
		}

		/// <summary>
		/// Returns null and sets FileOpenFailed when the file cannot be opened.
		/// </summary>
		protected string GetHashFromLocalFile(string localFileName, ref ErrorCode errorCode)
		{
			Stream fileStream = null;
			try
			{
				fileStream = File.OpenRead(localFileName);
			}
			catch (Exception)
			{
				MyDbg.WriteLine ("file open failed: " + localFileName);
				errorCode = ErrorCode.FileOpenFailed;
				return null;
			}

			return GetHashFromStream(fileStream, ref errorCode);
		}

		/// <summary>
		/// Hashes from the stream's current position to its end. Each of the 32 digest bytes
		/// becomes two upper-case hex digits, giving 64 characters; errorCode is not used.
		/// </summary>
		private string GetHashFromStream(Stream stream, ref ErrorCode errorCode)
		{
			string hashString = "";
			System.Security.Cryptography.SHA256Managed sha256 = new System.Security.Cryptography.SHA256Managed();
			sha256.ComputeHash(stream).ForEach(b => hashString += b.ToString("X2"));
			return hashString.ToUpper();
		}

		/// <summary>
		/// Runs sha256sum on the device over SSH, so sshClient must be connected even when the
		/// upload itself used SFTP. The output has the form "digest  path"; the first
		/// space-separated token is upper-cased to match GetHashFromStream. An exception, nonzero
		/// exit or empty output gives null with HashCreateFailed.
		/// </summary>
		protected string GetHashFromDistantFile(string distantFileName, ref ErrorCode errorCode)
		{
			sshCommand = null;
			try { sshCommand = sshClient.RunCommand("sha256sum " + QuoteArgument(distantFileName)); }
			catch(Exception)
			{
				errorCode = ErrorCode.HashCreateFailed;
				return null;
			}

			if (sshCommand == null || sshCommand.ExitStatus != 0 || string.IsNullOrEmpty(sshCommand.Result))
			{
				errorCode = ErrorCode.HashCreateFailed;
				return null;
			}

			string[] parts = sshCommand.Result.Split(' ');
			if (parts.Length < 1)
			{
				errorCode = ErrorCode.HashCreateFailed;
				return null;
			}

			MyDbg.WriteLine ("distant hash okay");
			return parts[0].ToUpper();
		}

		#endregion
	}
}
