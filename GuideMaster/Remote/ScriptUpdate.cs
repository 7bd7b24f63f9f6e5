/*
 * Installs a new controller program on the device. It connects SFTP and SSH, uploads the archive
 * with a hash check, reads the version from the first line of the check file and has the device
 * script install the archive. Each step runs only if the one before succeeded. Disconnect and the
 * normal pointer always follow once the busy pointer is shown. errorCode starts as UndefinedError
 * and keeps it on success, so only the return value signals success.
 */
using System;
using System.IO;
using Renci.SshNet;
using Renci.SshNet.Sftp;
using MyDebug;

namespace GuideMaster.Remote
{
	public class ScriptUpdate : RemoteBasics
	{
		#region Constants

		private const string v6DataPath = "/home/stw/install/files";

		private const string v6DataPathFile = v6DataPath + "/new_revision.tar.bz2";


		#endregion

		public bool Update(string fileNameProgram, string fileNameCheck, string ipAddress, out ErrorCode errorCode)
		{
			bool ok = false;
			errorCode = ErrorCode.UndefinedError;
			MyDbg.WriteLine ("SoftwareUpdateV6()...");

			if (string.IsNullOrEmpty(fileNameProgram) || string.IsNullOrEmpty(fileNameCheck))
			{
				MyDbg.WriteLine ("keine Datei ausgewählt");
				errorCode = ErrorCode.NoFileSelected;
				return false;
			}

			Global.ShowBusyPointer();
			ok = ConnectSftpSsh(ipAddress, ref errorCode);

			//! Copy new Program to Device
			if (ok)
			{
				MyDbg.WriteLine ("Programm hochladen nach /home/stw/install/files");
				ok = UploadFile(fileNameProgram, v6DataPathFile, true ,ref errorCode);

				if (ok)
				{
					string versionNumber = null;
					StreamReader sr = null;
					try
					{
						sr = File.OpenText(fileNameCheck);
						// An empty check file gives null, and QuoteArgument passes null through,
						// so no version argument is added.
						versionNumber = sr.ReadLine();
					}
					catch (Exception)
					{
						errorCode = ErrorCode.FileOpenFailed;
						ok = false;
					}

					if (ok)
					{
						sr.Close();


						MyDbg.WriteLine ("Skript aufrufen");
						ok = ExecuteV6Script("controller install " + v6DataPathFile + " " + 
							QuoteArgument(versionNumber), ref errorCode);

						if (ok)
						{
							MyDbg.WriteLine ("fertig");
							ok = true;
						}
					}
				}
			}

			DisconnectSftpSsh();
			Global.ShowNormalPointer();
			MyDbg.WriteLine ($"SoftwareUpdateV0() done, success: {ok}");
			return ok;
		}
	}
}
