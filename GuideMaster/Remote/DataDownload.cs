/*
 * Saves a controller's data to a zip file or folder that the user chooses. When the target address
 * is not one of this computer's own addresses, it copies the controller program directory and the
 * DHCP configuration over SFTP into a temporary folder, disconnects, and then zips or copies that
 * folder. Otherwise it packs a local application-data folder directly. A message box reports
 * success, with the destination path, or failure, and DownloadData returns the same result.
 */
using AlredorBasics;
using System;
using System.Linq;

namespace GuideMaster.Remote
{
    class DataDownload : GuideMaster.Remote.RemoteBasics
    {
        private string ipAddress;
        /// <summary>
        /// Filled by ConnectSftpSsh; the user sees only the localized connect message, not this
        /// code.
        /// </summary>
        private RemoteBasics.ErrorCode errorCode;

        public DataDownload(string ipAddress)
        {
            this.ipAddress = ipAddress;
        }

        public bool DownloadData(bool zip)
        {
            bool success = false;
            string destination;

            // True when ipAddress matches, as text, none of the addresses the local host name
            // resolves to.
            bool sourceIsExtern = System.Net.Dns.GetHostAddresses(System.Net.Dns.GetHostName()).ToList().FirstOrDefault(i => i.ToString() == ipAddress) == null;
            MyDebug.MyDbg.WriteLine(string.Format("sourceIsExtern: {0}", sourceIsExtern));

            // Dots in the address become dashes, followed by a file-name-safe timestamp; the zip
            // variant only changes the extension.
            string name = "Controller-Data_" + ipAddress.Replace(".", "-") + "_" + DateTime.Now.ToFileName();
            string zipName = System.IO.Path.ChangeExtension(name, ".zip");

            if (zip)
            {
                destination = SolteLor.FileDialog.GetFileNameFromDialogSave(Global.GetLoc("Device_FileReq_Title_Download"), SolteLor.FileDialog.StdSuffix.Zip, zipName);
            }
            else
            {
                destination = SolteLor.FileDialog.GetFileNameFromDialogSave(Global.GetLoc("Device_FileReq_Title_Download"), SolteLor.FileDialog.StdSuffix.Folder, name);
            }
            // A null name means the dialog was cancelled, which returns false without any message.
            if (destination == null)
            {
                MyDebug.MyDbg.WriteLine("no name");
                return false;
            }
            MyDebug.MyDbg.WriteLine("selected destination: '" + destination + "'");
            Global.ShowBusyPointer();

            if (sourceIsExtern)
            {
                success = ConnectSftpSsh(ipAddress, ref errorCode);
                if (!success)
                {
                    Global.ShowNormalPointer();
                    MsgBoxDialog.MsgBox.Show(Global.GetLoc("Device_Options_Req_Text_Connect"), Global.GetLoc("Device_Options_Req_Title_Connect"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
                    return false;
                }
                string sourceFile = @"/home/stw/controller766/";
                string tempDir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "temp_gm_download");

                // Clears leftovers from an earlier download so they are not packed again.
                AlredorBasics.Basics.DeleteDir(tempDir);
                success = DownloadDir(sourceFile, tempDir);
                AlredorBasics.Basics.CreateDir(System.IO.Path.Combine(tempDir, "misc"));
                // Combined with &= so any failed step makes the whole download fail, while the
                // later steps, disconnecting and removing the temp folder still run.
                success &= DownloadFile("/etc/dhcpcd.conf", System.IO.Path.Combine(tempDir, "misc", "dhcpcd.conf"));

                DisconnectSftpSsh();
                success &= ZipOrCopy(tempDir, destination, zip);
                AlredorBasics.Basics.DeleteDir(tempDir);
            }
            if (!sourceIsExtern)
            {
                string tempDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OBBETIX", "Controller766");
                success = ZipOrCopy(tempDir, destination, zip);
            }
            Global.ShowNormalPointer();

            MyDebug.MyDbg.WriteLine(string.Format("success: {0}", success));
            if (success)
            {
                // Literal "\n" sequences in the localized text become real line breaks, and the
                // quoted destination is appended.
                MsgBoxDialog.MsgBox.Show(Global.GetLoc("Device_Req_Download_Success_Text").Replace("\\n", Environment.NewLine) + "\"" + destination + "\"", Global.GetLoc("Device_Req_Download_Success_Title"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Information);
            }
            else
            {
                MsgBoxDialog.MsgBox.Show(Global.GetLoc("Device_Req_Download_Failed_Text"), Global.GetLoc("Device_Req_Download_Failed_Title"), System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Error);
            }
            return success;
        }

        /// <summary>
        /// Packs source into the zip file destination, or copies it to the folder destination,
        /// which it replaces as a whole instead of merging into it. Any failure while zipping or
        /// copying gives false, reported as a failed download.
        /// </summary>
        private static bool ZipOrCopy(string source, string destination, bool zip)
        {
            try
            {
                if (zip)
                {
                    // Throws when the zip file already exists; the catch below turns that into
                    // false.
                    System.IO.Compression.ZipFile.CreateFromDirectory(source, destination);
                }
                else
                {
                    AlredorBasics.Basics.DeleteDir(destination);
                    AlredorBasics.Basics.CopyDir(source, destination);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
