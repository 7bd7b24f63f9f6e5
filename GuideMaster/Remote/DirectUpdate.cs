/*
 * Replaces the program on a controller with a local binary, in a checked order. Update first
 * checks that the file contains a fixed byte signature. Then, over one SFTP/SSH connection, it
 * uploads the file under the _New name, makes it executable and runs it with the version argument,
 * accepting it only if that run writes a version file of 1 to 20 bytes. Only after that are
 * running instances killed, the current binary kept under the _Old name, and the new one moved
 * into place and started without waiting. The errorCode out parameter names the step that failed.
 */
using Renci.SshNet;
using System;
using System.IO;
using AlredorBasics;

namespace GuideMaster.Remote
{
    public class DirectUpdate : RemoteBasics
    {
        private const string programPath = "/home/stw/controller766";
        private const string versionPathFile = programPath + "/version.txt";

        private const string controllerOldPathFile = programPath + "/Controller766_Old";
        private const string controllerNewPathFile = programPath + "/Controller766_New";
        private const string controllerPathFile = programPath + "/Controller766";

        private const byte sc = 0xa6;

        public bool Update(string fileName, string ipAddress, out RemoteBasics.ErrorCode errorCode)
        {
            bool success = false;
            // Stays UndefinedError unless a step sets a specific code; NoError is set only once
            // the new program has been started.
            errorCode = ErrorCode.UndefinedError;

            MyDebug.MyDbg.WriteLine("SoftwareUpdateV0()...");

            if (String.IsNullOrEmpty(fileName))
            {
                MyDebug.MyDbg.WriteLine("keine Datei ausgewählt");
                errorCode = RemoteBasics.ErrorCode.NoFileSelected;
                return false;
            }           
            Global.ShowBusyPointer();

            MyDebug.MyDbg.WriteLine("Teste file");
            // Checked before connecting, so a rejected file never touches the controller.
            if (!FileContentIsController766(fileName, ref errorCode))
            {
                MyDebug.MyDbg.WriteLine("  nicht erlaubt");
                Global.ShowNormalPointer();
                return false;
            }
            MyDebug.MyDbg.WriteLine("  erlaubt");

            success = ConnectSftpSsh(ipAddress, ref errorCode);
            if (success)
            {
                // Uploaded under the _New name, so the running binary stays in place until every
                // check has passed.
                success = UploadFile(fileName, controllerNewPathFile, true, ref errorCode);
                if (success)
                {
                    success = SetExecutionAttribute(controllerNewPathFile, ref errorCode);
                    if (success)
                    {
                        MyDebug.MyDbg.WriteLine("altes Versions-File löschen: /home/stw/controller766/version.txt");
                        // Removes the old version file so the size check below only sees a file
                        // written by the new binary.
                        DeleteDistantFile(versionPathFile);

                        MyDebug.MyDbg.WriteLine("neues Programm starten: /home/stw/controller766/Controller766_New version");
                        bool newProgramStarted = true;
                        try
                        {
                            // RunCommand waits for the command to finish, so the version file is
                            // complete before its size is read.
                            sshCommand = sshClient.RunCommand(controllerNewPathFile + " version");
                        }
                        catch (Exception)
                        {
                            MyDebug.MyDbg.WriteLine("neues Programm kann nicht gestartet werden");
                            errorCode = ErrorCode.RunNewFailed;
                            newProgramStarted = false;
                        }

                        if (newProgramStarted)
                        {
                            MyDebug.MyDbg.WriteLine("check version file " + versionPathFile);
                            long length = GetDistantFileSize(versionPathFile);
                            // Accepts 1 to 20 bytes; an empty file or one of 21 bytes or more
                            // gives VersionFailure and leaves the installed binary untouched.
                            if (length < 1 || length > 20)
                            {
                                MyDebug.MyDbg.WriteLine("Versions-File nicht Okay");
                                errorCode = ErrorCode.VersionFailure;
                                success = false;
                            }
                            else
                            {
                                // Running instances are stopped before the files are renamed.
                                success = KillAll("Controller766", ref errorCode);
                                if (success)
                                {
                                    // Removes any earlier _Old copy so the rename below has a free
                                    // target.
                                    DeleteDistantFile(controllerOldPathFile);

                                    success = RenameDistantFile(controllerPathFile, controllerOldPathFile, ref errorCode);
                                    // A failed rename to _Old is only logged; the result of the
                                    // next rename decides success.
                                    if(!success)
                                    {
                                        MyDebug.MyDbg.WriteLine("rename to old failed");
                                    }

                                    success = RenameDistantFile(controllerNewPathFile, controllerPathFile, ref errorCode);
                                    if(!success)
                                    {
                                        MyDebug.MyDbg.WriteLine("rename new failed");
                                        errorCode = ErrorCode.RenameNewFailed;
                                    }
                                    else
                                    {
                                        MyDebug.MyDbg.WriteLine("Programm /home/stw/controller766/Controller766 asynchron starten");
                                        try
                                        {
                                            sshCommand = sshClient.CreateCommand(controllerPathFile);
                                            // BeginExecute starts the program without waiting, so
                                            // Update returns while the program keeps running on
                                            // the controller.
                                            sshCommand.BeginExecute();
                                            MyDebug.MyDbg.WriteLine("fertig");
                                            success = true;
                                            errorCode = ErrorCode.NoError;
                                        }
                                        catch (Exception)
                                        {
                                            MyDebug.MyDbg.WriteLine("start updatet program failed");
                                            errorCode = ErrorCode.StartProgramFailed;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached on every path after the signature check, whether or not the connection or a
            // later step succeeded.
            DisconnectSftpSsh();
            Global.ShowNormalPointer();
            MyDebug.MyDbg.WriteLine(string.Format("SoftwareUpdateV0() done, success: {0}", success));
            return success;
        }

        /// <summary>
        /// Returns true when the 6-byte pattern occurs anywhere in the file. A file that cannot be
        /// opened gives FileOpenFailed, and a missing pattern (index -1) gives FileNotAllowed.
        /// </summary>
        private bool FileContentIsController766(string fileName, ref RemoteBasics.ErrorCode errorCode)
        {
            Stream stream;

            byte[] pattern = new byte[6] { 0x7a, 0x00, 0x94, 0xff, 0x33, 0x32 };

            try
            {
                stream = File.OpenRead(fileName);
            }
            catch (Exception)
            {
                errorCode = ErrorCode.FileOpenFailed;
                return false;
            }
            long index = Search.IndexOf(stream, pattern);
            stream.Close();
            MyDebug.MyDbg.WriteLine(string.Format("Index: {0}", index)); 
            if (index == -1)
            {
                errorCode = ErrorCode.FileNotAllowed;
                return false;
            }
            return true;
        }
    }
}
