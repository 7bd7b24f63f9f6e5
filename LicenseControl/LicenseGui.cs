/*
 * Loads license files from a folder into a list of rows, one per program identifier that each file
 * names. It settles duplicates, restores which rows were active, and shows the rows in a
 * single-line or grid WPF control. LoadLicenses fills licenseInfoList, which every other method
 * reads, so the query methods find nothing before it runs. Hardware ids added or removed later are
 * pushed into each row's validation. Every activation change goes through Activate(LicenseInfo,
 * bool), which raises LicenseChangedEventHandler. SaveActiveLicenses stores the active rows in a
 * text file in the license folder, and the end of LoadLicenses reads them back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using HardwareValidation;
using MsgBoxDialog;
using MyDebug;
using AlredorBasics;
using Resource = LicenseControl.Properties.Resource;
using Validation = HardwareValidation.Validation;

namespace LicenseControl
{
   public class LicenseGui
   {
      /// <summary>
      /// Holds one "identifier,creation ticks" line per active row; SaveActiveLicenses writes it
      /// and LoadAndSetActiveLicenses reads it.
      /// </summary>
      const string activeLicensesFileName = "activelicenses.txt";

      /// <summary>
      /// Set by GetGui; UpdateInfoLine writes to currentSingleGui, so GetGui must have run in
      /// Single mode before it is called.
      /// </summary>
      UC_SingleLicense currentSingleGui;
      UC_MultiLicenses currentMultiGui;

      /// <summary>
      /// One row per program identifier of each loaded license file, plus "not installed" dummy
      /// rows when Uninstalled is set; LoadLicenses clears and rebuilds it.
      /// </summary>
      List<LicenseInfo> licenseInfoList;
      /// <summary>
      /// Display name per identifier number, at most one each; UpdateNames copies them onto the
      /// rows.
      /// </summary>
      List<Substitute> substituteList;

      LicenseIdentifier.ProgramNumber programId;
      string programIdentifier;

      /// <summary>
      /// Hardware ids given to every Validation created in LoadLicenses, and to existing rows by
      /// AddHardwareId and RemHardwareId.
      /// </summary>
      List<string> hardwareIdList;

      /// <summary>
      /// Filters that LoadLicenses applies to each row; All sets the low eight bits, so it includes
      /// every flag below.
      /// </summary>
      [Flags]
      public enum IncludeFlags
      {
         None          = 0,
         ThisProgram   = 1 << 0,
         ForeignPrograms = 1 << 1,
         SubLicences   = 1 << 2,
         FinallyExpired  = 1 << 3,
         Doubles       = 1 << 4,
         Uninstalled     = 1 << 5,
         All = 0xff,
      } // enum IncludeFlags

      public enum LicenseGuiType
      {
         Single,
         Multi
      } // enum LicenseGuiType

      // *************

      public bool AreYouSureDialog { get; set; } = true;

      public SolidColorBrush SelectedDataGridRowBackgroundBrush { get; set; } = Brushes.LightBlue;
      public SolidColorBrush SelectedDataGridRowTextBrush { get; set; } = Brushes.Black;

      public LicenseGuiType GuiType { get; }

      public IncludeFlags Flags { get; }

      public string ActivateText { get; set; }

      public string LicensePreText { get; set; }

      internal string LicenseFolder { get; set; }

      internal string LanguageId { get; set; }

      public event EventHandler<LicenseChangeInfo> LicenseChangedEventHandler;

      /// <summary>
      /// Creates the license folder and seeds a default substitute name for every IdentifierNumber,
      /// including NotFound, whose name is the "&lt;not available&gt;" fallback. The
      /// programIdentifier lookup finds each declared ProgramNumber, since each has an entry.
      /// </summary>
      public LicenseGui(LicenseIdentifier.ProgramNumber programId, string folder, LicenseGuiType type, IncludeFlags flags, string languageId)
      {
         this.programId = programId;
         programIdentifier = LicenseIdentifier.ProgramIdentifiers[programId];
         LicenseFolder = folder;
         Basics.CreateDir(folder);
         GuiType = type;
         Flags = flags;
         LanguageId = languageId;
         licenseInfoList = new List<LicenseInfo>();
         substituteList = new List<Substitute>();
         hardwareIdList = new List<string>();
         foreach (LicenseIdentifier.IdentifierNumber num in Enum.GetValues(typeof(LicenseIdentifier.IdentifierNumber)))
         {
            SetSubstitute(num, LicenseIdentifier.GetLicenseName(num));
         }
      }

      /// <summary>
      /// Returns the live list, not a copy, so callers see later loads and changes.
      /// </summary>
      public List<LicenseInfo> GetLicenseList()
      {
         return licenseInfoList;
      }

      /// <summary>
      /// The id is stored only once, but it is still forwarded to every non-dummy row's validation,
      /// and then each row's hardware-found state is refreshed.
      /// </summary>
      public void AddHardwareId(string s)
      {
         MyDbg.WriteLine("LicenseGui AddHardwareId(" + s + ")");
         if(!hardwareIdList.Exists(x => x == s))
         { //wasn't there yet
            hardwareIdList.Add(s);
         }
         foreach(LicenseInfo info in licenseInfoList)
         {
            // "Not installed" rows have no validation to update.
            if (info.IsDummy) { continue; }
            info.Validation?.AddHardwareId(s);
            info.UpdateHardwareFound();  
         }
      }

      /// <summary>
      /// Removing an id that was never added leaves the list unchanged but still refreshes every
      /// non-dummy row.
      /// </summary>
      public void RemHardwareId(string s)
      {
         MyDbg.WriteLine("LicenseGui RemHardwareId(" + s + ")");
         hardwareIdList.Remove(s);
         foreach(LicenseInfo info in licenseInfoList)
         {
            if (info.IsDummy) { continue; }
            info.Validation?.RemHardwareId(s);
            info.UpdateHardwareFound();
         }
      }

      /// <summary>
      /// Looks only at valid, installed rows, and among double rows only the active ones count, so
      /// a double row that expires soon is not reported.
      /// </summary>
      public bool AnyLicenseExpiresSoon()
      {
         foreach(LicenseInfo info in licenseInfoList)
         {
            if (info.IsValid && !info.IsDummy && (!info.IsDouble || info.IsActive))
            {
               if(info.Status == LicenseInfo.LicenseInfoStatus.ExpiresSoon) { return true; }
            }
         }
         return false;
      }

      /// <summary>
      /// Uses the first row with that identifier, whatever its state, so the name can come from a
      /// dummy row; with no row at all it falls back to the localized license name.
      /// </summary>
      public string GetName(LicenseIdentifier.IdentifierNumber num)
      {
         string identifier = LicenseIdentifier.GetIdentifierName(num);
         LicenseInfo info = licenseInfoList.FirstOrDefault(i => i.IdentifierName == identifier);
         return (info == null) ? LicenseIdentifier.GetLicenseName(num) : info.Name;
      }

      /// <summary>
      /// Returns "Pro" when the valid active row holds a MAC, or holds a device and that hardware
      /// is present; "(Pro)" when it is valid and active but neither holds; otherwise an empty
      /// string.
      /// </summary>
      public string GetProText(LicenseIdentifier.IdentifierNumber proId)
      {
         string pro = "";
         LicenseInfo licenseInfo = GetLicenseInfo(proId);
         if(licenseInfo != null && licenseInfo.IsValid && licenseInfo.IsActive)
         {
            if(licenseInfo.HoldsMac || (licenseInfo.HoldsDevice && licenseInfo.HardwareFound))
            {
               pro = "Pro";
            }
            else
            {
               pro = "(Pro)";
            }
         }
         return pro;
      }

      /// <summary>
      /// Dummy rows are skipped, so only a loaded license file counts as installed.
      /// </summary>
      public bool LicenseIsInstalled(LicenseIdentifier.IdentifierNumber num)
      {
         string identifier = LicenseIdentifier.GetIdentifierName(num);
         return licenseInfoList.FirstOrDefault(i => i.IdentifierName == identifier && !i.IsDummy) != null;
      }

      /// <summary>
      /// True when any row of this identifier is valid and its hardware was found, active or not.
      /// </summary>
      public bool LicenseCheckResult(LicenseIdentifier.IdentifierNumber num)
      {
         string identifier = LicenseIdentifier.GetIdentifierName(num);
         return licenseInfoList.FirstOrDefault(i => i.IdentifierName == identifier && i.IsValid && i.HardwareFound) != null;
      }

      /// <summary>
      /// Prefers a valid active row and falls back to the first valid one; invalid rows are never
      /// returned, so null means there is no valid license.
      /// </summary>
      public LicenseInfo GetLicenseInfo(LicenseIdentifier.IdentifierNumber num)
      {
         string identifier = LicenseIdentifier.GetIdentifierName(num);
         LicenseInfo info = licenseInfoList.FirstOrDefault(i => i.IdentifierName == identifier && i.IsActive && i.IsValid);
         if(info != null) { return info; }
         info = licenseInfoList.FirstOrDefault(i => i.IdentifierName == identifier && i.IsValid);
         return info;
      }

      public LicenseInfo GetFirstValidLicenseInfo()
      {
         return licenseInfoList.FirstOrDefault(i => i.IsValid && i.HardwareFound);
      }

      public bool LicenseIsActive(LicenseIdentifier.IdentifierNumber num)
      {
         return LicenseIsActive(num, false);
      }

      /// <summary>
      /// Checks in order that the license is installed, activated and has its hardware, and stops
      /// at the first failure; with useDialogs set, each failure shows its own localized message
      /// naming the license.
      /// </summary>
      public bool LicenseIsActive(LicenseIdentifier.IdentifierNumber num, bool useDialogs)
      {
         string name = GetName(num);

         LicenseInfo info = GetLicenseInfo(num);
         if(info == null || !info.IsValid)
         {
            if (useDialogs) { MsgBox.ShowError(GetLoc("Req_License_NotInstalled", name)); }
            return false;
         }
         if(!info.IsActive)
         {
            if (useDialogs) { MsgBox.ShowWarning(GetLoc("Req_License_NotActivated", name)); }
            return false;
         }
         if(!info.HardwareFound)
         {
            if (useDialogs) { MsgBox.ShowError(GetLoc("Req_License_NoHardware", name)); }
            return false;
         }
         return true;
      }

      /// <summary>
      /// Replaces any earlier entry for num, keeping one name per number; the rows pick it up at
      /// the next UpdateNames.
      /// </summary>
      internal void SetSubstitute(LicenseIdentifier.IdentifierNumber num, string substitute)
      {
         substituteList.RemoveAll(s => s.Id == num);
         substituteList.Add(new Substitute(num, substitute));
      }

      /// <summary>
      /// Identifiers missing from LicenseIdentifier's table map to NotFound, and so take that
      /// entry's name.
      /// </summary>
      void UpdateNames()
      {
         foreach(LicenseInfo info in licenseInfoList)
         {
            LicenseIdentifier.IdentifierNumber id = LicenseIdentifier.GetIdentifierNumber(info.IdentifierName);
            Substitute substitute = substituteList.FirstOrDefault(s => s.Id == id);
            if(substitute != null) { info.Name = substitute.Name; }
         }
      }

      /// <summary>
      /// Acts on the first valid, non-double row of that identifier; when there is none, nothing
      /// changes and no event is raised.
      /// </summary>
      public void Activate(LicenseIdentifier.IdentifierNumber num, bool active)
      {
         string identifierName = LicenseIdentifier.GetIdentifierName(num);
         LicenseInfo info = licenseInfoList.FirstOrDefault(i => i.IdentifierName == identifierName && i.IsValid && !i.IsDouble);
         Activate(info, active);
      }

      /// <summary>
      /// The event reports the state after licenseInfo.Activate, so listeners see the row's final
      /// validity and activity.
      /// </summary>
      public void Activate(LicenseInfo licenseInfo, bool active)
      {
         if(licenseInfo == null) { return; }
         licenseInfo.Activate(active);
         var args = new LicenseChangeInfo(LicenseIdentifier.GetIdentifierNumber(licenseInfo.IdentifierName), licenseInfo.IsValid, licenseInfo.IsActive);
         LicenseChangedEventHandler?.Invoke(this, args);
      }

      /// <summary>
      /// Writes every active row on its own line, such as "GuideMaster,12345", where the number is
      /// the license creation date in ticks; the ticks tell apart two files with the same
      /// identifier. Any write exception is caught and ignored.
      /// </summary>
      public void SaveActiveLicenses()
      {
         TextEnumeration text = new TextEnumeration(TextEnumeration.Format.Newline | TextEnumeration.Format.Trim);
         text.AppendSeparatorTextBehind = true;
         foreach(LicenseInfo info in licenseInfoList)
         {
            if(info.IsActive)
            {
               text.Add($"{info.IdentifierName},{info.License.CreationDate.Ticks}");
            }
         }
         try
         {
            System.IO.File.WriteAllText(System.IO.Path.Combine(LicenseFolder, activeLicensesFileName), text.GetEnumeration());
         }
         catch(Exception)
         {

         }
      }

      /// <summary>
      /// For each saved line it activates the valid row whose identifier and creation ticks match,
      /// and it skips lines without exactly one comma. Any exception, such as a missing file, stops
      /// the rest and is ignored. Each match goes through Activate, so the change event fires once
      /// per restored row.
      /// </summary>
      void LoadAndSetActiveLicenses()
      {
         try
         {
            string[] activeLicenses = System.IO.File.ReadLines(System.IO.Path.Combine(LicenseFolder, activeLicensesFileName)).ToArray();
            foreach(string s in activeLicenses)
            {
               string[] split = s.Split(',');
               if(split.Length == 2)
               {
                  string identifier = split[0];
                  string time = split[1];
                  LicenseInfo info = licenseInfoList.FirstOrDefault(li =>
                  {
                     bool isValid = false;
                     // Dummy rows have no License, so they never match.
                     if(li.License != null)
                     {
                        if(li.License.CreationDate.Ticks.ToString() == time && li.IdentifierName == identifier)
                        {
                           isValid = li.IsValid;
                        }
                     }
                     return isValid;
                  });
                  if(info != null) { Activate(info, true); }
               }
            }
         }
         catch(Exception)
         {
         }       
      }

      /// <summary>
      /// Returns false only when the folder cannot be listed, leaving the current rows untouched.
      /// Otherwise it rebuilds the list and returns true, even if no file yields a row.
      /// </summary>
      public bool LoadLicenses()
      {
         string[] licenseFileNames;
         try
         {
            licenseFileNames = System.IO.Directory.GetFiles(LicenseFolder, "*.alredor");
         }
         catch(Exception ex)
         {
            MyDbg.WriteLine($"Directory.GetFiles({LicenseFolder}, *.alredor) failed\n{ex}");
            return false;
         }
         licenseInfoList.Clear();

         foreach (string licenseFileName in licenseFileNames)
         {
            // Each file gets its own validation, which is given the current hardware ids before
            // the license is read.
            Validation validation = new Validation("*");
            hardwareIdList.ForEach((s) => { validation.AddHardwareId(s); });
            validation.SetLicenseFromFile(licenseFileName);
            LicenseInfo info = validation.GetLicenseInfo(LanguageId);
            if (info != null && info.License != null)
            {
               MyDbg.WriteLine($"Lizenz '{info.Name}': {info.IsValid}");
               // A file may list several program identifiers; each one becomes its own row that
               // shares the file's license data through a flat copy.
               foreach(string identifier in info.License.Programs)
               {
                  LicenseInfo licenseInfo = info.FlatCopy();
                  licenseInfo.IdentifierName = identifier;
                  // A dot marks a sub-license, e.g. "GuideMaster.Diagram". A row counts as this
                  // program's when its identifier contains the program's identifier, so for
                  // GuideMaster both "GuideMaster" and "GuideMaster.Diagram" qualify.
                  licenseInfo.IsSubLicense = identifier.Contains('.');
                  licenseInfo.IsForThisProgram = identifier.Contains(programIdentifier);
                  licenseInfo.Name = identifier;
                  licenseInfo.CanBeDeleted = true;

                  // Compares only against the current non-double holder of the identifier, and
                  // exactly one of the four cases below marks one of the two double, so at most
                  // one row per identifier stays the holder. This runs before the include filter,
                  // so a row that is then left out can still mark the existing one double.
                  LicenseInfo exist = licenseInfoList.FirstOrDefault(e => e.IdentifierName == licenseInfo.IdentifierName && !e.IsDouble);
                  MyDbg.WriteLine($"new: {licenseInfo.Status}    old: {exist?.Status.ToString() ?? "-"}");
                  if (exist != null)
                  {
                     // check if one license has already expired or is not usable here
                     if (!licenseInfo.IsValid && exist.IsValid)
                     {
                        // the exist license has not expired yet, so the new one is double
                        licenseInfo.IsDouble = true;
                     }
                     if (licenseInfo.IsValid && !exist.IsValid)
                     {
                        // the new license has not expired yet, so the exist one is now double
                        exist.IsDouble = true;
                     }

                     // new and old license have already expired or are not usable, so the
                     // license with the latest creation date wins
                     if (!licenseInfo.IsValid && !exist.IsValid)
                     {
                        // Equal creation dates mark the new row double.
                        if (licenseInfo.License.CreationDate > exist.License.CreationDate)
                        {
                           exist.IsDouble = true;
                        }
                        else
                        {
                           licenseInfo.IsDouble = true;
                        }
                     }

                     // new and old license are still valid, so the license with the
                     // latest expire date wins
                     if (licenseInfo.IsValid && exist.IsValid)
                     {
                        // On equal expiry dates the existing entry stays the holder; a license
                        // without expire date never expires, so it counts as the latest.
                        if ((licenseInfo.License.ExpireDate ?? DateTime.MaxValue) > (exist.License.ExpireDate ?? DateTime.MaxValue))
                        {
                           exist.IsDouble = true;
                        }
                        else
                        {
                           licenseInfo.IsDouble = true;
                        }
                     }
                  }

                  // A row is kept only if every filter passes: sub-licenses need SubLicences, this
                  // program's rows need ThisProgram, foreign rows need ForeignPrograms, and
                  // Expired rows need FinallyExpired. With ThisProgram | SubLicences for
                  // GuideMaster, "GuideMaster.Diagram" is kept and "CheckMaster" is dropped.
                  if (!licenseInfo.IsSubLicense || Flags.HasFlag(IncludeFlags.SubLicences))
                  {
                     if (!licenseInfo.IsForThisProgram || Flags.HasFlag(IncludeFlags.ThisProgram))
                     {
                        if (licenseInfo.IsForThisProgram || Flags.HasFlag(IncludeFlags.ForeignPrograms))
                        {
                           if (licenseInfo.Status != LicenseInfo.LicenseInfoStatus.Expired || Flags.HasFlag(IncludeFlags.FinallyExpired))
                           {
                              licenseInfoList.Add(licenseInfo);
                           }
                        }
                     }
                  }
               }
            }
         }
         // Runs once all loaded rows exist, so the saved activations can find them; dummies come
         // afterwards, so only identifiers without a loaded row get one.
         LoadAndSetActiveLicenses();
         if (Flags.HasFlag(IncludeFlags.Uninstalled))
         {
            AddDummyLicenses(programId);
         }

         // Runs last so the dummy rows get their substitute names too.
         UpdateNames();
         return true;
      }

      /// <summary>
      /// Refreshes and activates the valid, inactive, non-double rows from the given file, then
      /// deactivates every double row. The change event is raised for each of those, even for rows
      /// that were already inactive.
      /// </summary>
      internal void ActivateNewLicenses(string fileName)
      {
         foreach(LicenseInfo info in licenseInfoList)
         {
            if(info.License != null && info.License.FileName == fileName)
            {
               info.UpdateHardwareFound();
               if(info.IsValid && !info.IsActive && !info.IsDouble)
               {
                  Activate(info, true);
               }
            }
         }
         foreach(LicenseInfo info in licenseInfoList)
         {
            if(info.IsDouble)
            {
               Activate(info, false);
            }
         }
      }

      /// <summary>
      /// Adds a "not installed" row for each identifier of this program that has no row yet. The
      /// program sits in the high byte: with pid 0x100, GuideMasterPro (0x101) matches since 0x101
      /// &amp; 0xff00 is 0x100, while NotFound (0) matches no program.
      /// </summary>
      void AddDummyLicenses(LicenseIdentifier.ProgramNumber pid)
      {
         foreach (LicenseIdentifier.IdentifierNumber num in Enum.GetValues(typeof(LicenseIdentifier.IdentifierNumber)))
         {
            if ((((int)num) & LicenseIdentifier.ProgramMask) == (int)pid)
            {
               string identifier = LicenseIdentifier.GetIdentifierName(num);
               if (licenseInfoList.FirstOrDefault(l => l.IdentifierName == identifier) == null)
               {
                  LicenseInfo info = new LicenseInfo();
                  info.IsForThisProgram = true;
                  info.IsDummy = true;
                  info._validity = GetLoc("Control_LicenseNotInstalled");
                  info.IdentifierName = identifier;
                  licenseInfoList.Add(info);
               }
            }
         }
      }

      // helper method for localization in this class
      public static string GetLoc(string name, params object[] args)
      {
         // Uses the current UI culture on every call, not LanguageId, which only goes to the
         // license validation.
         CultureInfo culture = CultureInfo.CurrentUICulture;
         return SolteLor.Misc.GetLoc(Resource.ResourceManager, culture, name, args);
      }

      /// <summary>
      /// Builds a new control on each call and keeps it as the current one. The Multi grid gets the
      /// row list, and its selected-row colors are set through the system highlight brush keys.
      /// </summary>
      public UserControl GetGui(double fontSize)
      {
         UserControl gui = null;
         switch(GuiType)
         {
            case LicenseGuiType.Single:
            {
               currentSingleGui = new UC_SingleLicense();
               if(ActivateText != null) { currentSingleGui.Activate_CheckBox.Content = ActivateText; }
               if(LicensePreText != null) { currentSingleGui.License_Pre_TextBlock.Text = LicensePreText; }
               gui = currentSingleGui;
               break;
            }
            case LicenseGuiType.Multi:
            {
               currentMultiGui = new UC_MultiLicenses(this);
               currentMultiGui.SetLicenseGrid(licenseInfoList);
               currentMultiGui.Licenses_DataGrid.Resources[SystemColors.HighlightBrushKey] = SelectedDataGridRowBackgroundBrush;
               currentMultiGui.Licenses_DataGrid.Resources[SystemColors.HighlightTextBrushKey] = SelectedDataGridRowTextBrush;
               currentMultiGui.Licenses_DataGrid.FontSize = fontSize;
               currentMultiGui.Options_Button.ContextMenu.FontSize = fontSize;
               gui = currentMultiGui;
               break;
            }
         }
         gui.FontSize = fontSize;
         return gui;
      }

      /// <summary>
      /// Only acts in Single mode. It colors the line by warn level and reads licenseInfo.License
      /// for the tooltip, so it expects a loaded row rather than a dummy.
      /// </summary>
      public void UpdateInfoLine(LicenseInfo licenseInfo)
      {
         if(GuiType != LicenseGuiType.Single) { return; }
         if(licenseInfo == null) { return; }
         Brush foreground;
         switch(licenseInfo.WarnLevel)
         {
            case LicenseInfo.LicenseWarnLevel.Error: { foreground = Brushes.Red; break; }
            case LicenseInfo.LicenseWarnLevel.Warn: { foreground = Brushes.IndianRed; break; }
            case LicenseInfo.LicenseWarnLevel.Okay: { foreground = Brushes.DarkGreen; break; }
            default: foreground = Brushes.Black; break;
         }
         currentSingleGui.License_TextBlock.Text = licenseInfo.Validity;
         currentSingleGui.License_TextBlock.Foreground = foreground;
         string tooltip = System.IO.Path.GetFileName(licenseInfo.License.FilePathName);
         // The device note is added only when the license holds a device but no MAC.
         if (!licenseInfo.HoldsMac && licenseInfo.HoldsDevice)
         {
            tooltip += "\n" + GetLoc("Control_RequiresExternalDevice");
         }
         currentSingleGui.License_TextBlock.ToolTip = tooltip;
      }

      /// <summary>
      /// Returns true without asking when AreYouSureDialog is off; otherwise only a Yes answer
      /// returns true.
      /// </summary>
      internal bool AreYouSure()
      {
         if(!AreYouSureDialog) { return true; }
         return MsgBox.ShowQuestion(GetLoc("Control_AreYouSure")) == MessageBoxResult.Yes;
      }
   }
}
