/*
 * Uploads a licence file chosen by the user to a remote controller after checking it locally.
 * Transfer first rejects an IP address that belongs to this machine, then asks for the file,
 * connects, and reads the controller's hostname over SSH. The last four characters of that
 * hostname go to CheckLicense, which requires the program name for ToolControllerOpc and a
 * 12-character MAC address ending in those characters. Only after these checks pass are existing
 * .alredor files in the target directory deleted and the new file uploaded.
 */
using Microsoft.Win32;
using HardwareValidation;
using AlredorBasics;
using MyDebug;
using System;
using System.IO;
using System.Windows;
using MsgBoxDialog;
using LicenseControl;
using System.Net;
using System.Linq;
using GuideMaster;
using System.Net.Mail;

namespace GuideMaster.Remote
{
    public class TransferLicense : RemoteBasics
    {
        string ipAddress;
        ErrorCode errorCode;

        public TransferLicense(string ipAddress)
        {
            this.ipAddress = ipAddress;
        }

        public bool Transfer()
        {
            bool success = false;
            // The address counts as external only when it textually matches none of this host's
            // own addresses.
            bool sourceIsExtern = Dns.GetHostAddresses(Dns.GetHostName()).FirstOrDefault(i => i.ToString() == ipAddress) == null;
            MyDbg.WriteLine($"sourceIsExtern: {sourceIsExtern}");
            if (!sourceIsExtern)
            {
                MsgBox.ShowError("not an external IP");
                return false;
            }

            string? fileName = (SolteLor.FileDialog.GetFileNameFromDialogLoad(
                Global.GetLoc("Device_SelectLicense"),
                SolteLor.FileDialog.StdSuffix.Licenses,
                "",
                null));
            if (fileName == null)
            {
                MyDbg.WriteLine("no name");
                return false;
            }
            MyDbg.WriteLine("selected license: '" + fileName + "'");

            string distantPath = "/home/stw/controller766/";
            // For example, a selected file C:\lic\a.alredor is uploaded as
            // /home/stw/controller766/a.alredor.
            string distantFilePathName = distantPath + Path.GetFileName(fileName);

            // Every early return after this point first restores the normal pointer.
            Global.ShowBusyPointer();

            success = ConnectSftpSsh(ipAddress, ref errorCode);
            if (!success)
            {
                Global.ShowNormalPointer();
                MsgBox.ShowError(Global.GetLoc("Device_Options_Req_Text_Connect"));
                return false;
            }

            success = RunCommand("hostname", ref errorCode, out string? controllerHostname);
            if (!success)
            {
                Global.ShowNormalPointer();
                MsgBox.ShowError("unable to retrieve controller hostname");
                return false;
            }
            // For example, a hostname ending in b2c3 only accepts a licence containing a MAC
            // address that ends in b2c3.
            success = CheckLicense(fileName, controllerHostname.Right(4));
            if (!success)
            {
                Global.ShowNormalPointer();
                return false;
            }

            // Existing .alredor files are deleted only after the licence check has passed, so a
            // rejected file leaves them untouched.
            var distantFiles = GetRegularFiles(distantPath);
            if (distantFiles != null)
            {
                foreach (var f in distantFiles)
                {
                    // ".alredor" is eight characters long, so Right(8) compares the whole
                    // extension.
                    if (f.Right(8) == ".alredor")
                    {
                        DeleteDistantFile(f);
                    }
                }
            }
            success = UploadFile(fileName, distantFilePathName, true, ref errorCode);
            DisconnectSftpSsh();
            Global.ShowNormalPointer();
            MyDbg.WriteLine($"success: {success}");
            if (success) MsgBox.ShowInfo("License upload successful");
            else MsgBox.ShowError("License upload failed");
            return success;
        }

        /// <summary>
        /// Shows its own error message for each failed check, so the caller only resets the
        /// pointer.
        /// </summary>
        private bool CheckLicense(string file, string mac4)
        {
            ShowLicense cli = new()
            {
                ShowInternals = true
            };
            LicenseInfo? lii = cli.Get(file, "de", true);
            if (lii == null)
            {
                MsgBox.ShowError("no valid license file");
                return false;
            }
            License license = lii.License;
            string identName = LicenseIdentifier.GetIdentifierName(LicenseIdentifier.IdentifierNumber.ToolControllerOpc);
            if (!license.Programs.Contains(identName))
            {
                MsgBox.ShowError("not a ToolController license");
                return false;
            }
            // Only 12-character entries are considered and the comparison is case-sensitive, e.g.
            // 001122a1b2c3 matches mac4 "b2c3" but not "B2C3".
            string? matchingMac = license.MacAddresses.FirstOrDefault(s => s.Length == 12 && s.Right(4) == mac4);
            if (string.IsNullOrEmpty(matchingMac))
            {
                MsgBox.ShowError("license MAC doesn't match controller host name");
                return false;
            }
            return true;
        }
    }
}
