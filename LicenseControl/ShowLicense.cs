/*
 * Loads a licence file through Validation and either returns its LicenseInfo or presents it in a
 * MsgBox dialog. Get and Show each build a fresh Validation, read the file and request the info
 * for a language id. If the info or its licence is missing, an error box appears instead. Show
 * then adds one labelled text block per section, and ShowInternals widens several sections with
 * internal details.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using HardwareValidation;
using MsgBoxDialog;
using MyDebug;


namespace LicenseControl
{
  public class ShowLicense
  {
    /// <summary>
    /// Read only by Show. When true, it adds the creator details, raw program identifiers, final
    /// end date, customer comment and the data-beyond-end text.
    /// </summary>
    public bool ShowInternals  { get; set; }

    /// <summary>
    /// Returns the LicenseInfo only when both it and its License are present, otherwise null. With
    /// quiet set, no error dialog is shown on failure.
    /// </summary>
    public LicenseInfo Get(
      string  filePathName,
      string  languageId,
      bool quiet = false)
    {
      Validation validation = new Validation("*");
      validation.SetLicenseFromFile(filePathName);
      LicenseInfo licenseInfo = validation.GetLicenseInfoAll(languageId);
      if ((licenseInfo == null) || (licenseInfo.License == null))
      {
        if (!quiet)
        {
          MsgBox msgBox = new MsgBox(filePathName + "\n\n" + LicenseGui.GetLoc("Control_Info_UnableToShow") + " " + licenseInfo.Status, MessageBoxButton.OK, MessageBoxImage.Error);
          msgBox.FontSize = 16;
          msgBox.Show();
        }
        return null;
      }
      return licenseInfo;
    }


    public void Show(
      string filePathName,
      string languageId)
    {
      Validation validation = new Validation("*");
      validation.SetLicenseFromFile(filePathName);
      LicenseInfo i = validation.GetLicenseInfoAll(languageId);
      if ((i == null) || (i.License == null))
      {
        MsgBox msgBox = new MsgBox(filePathName + "\n\n" + LicenseGui.GetLoc("Control_Info_UnableToShow") + " " + i.Status, MessageBoxButton.OK, MessageBoxImage.Error);
        msgBox.FontSize = 16;
        msgBox.Show();
        return;
      }
      License license = i.License;
      // CreateXml runs before LicenseAsXML is read, so the debug output holds the XML built for
      // this licence.
      license.CreateXml();
      MyDbg.WriteLine(license.LicenseAsXML);
      MsgBox    msgBox3 = new MsgBox(null, null, MessageBoxButton.OK, MessageBoxImage.None);
      msgBox3.FontSize  = 16;
      msgBox3.AddTextBlock(LicenseGui.GetLoc("Control_Info_LicenseFile"), license.FileName ?? "");
      // Creator data and customer data exist only in XML licences, so other revisions skip both
      // blocks.
      if (license.Revision == License.RevisionType.Xml)
      {
        string text = "";
        if (ShowInternals)
        {
          // With ShowInternals the line starts with the creator name, the MAC in parentheses and
          // the localized 'on date' word; otherwise it holds only the creation date.
          text = text + license.CreatorName + " " + "(" + license.CreatorMac + ")" + " " + LicenseGui.GetLoc("Control_Info_OnDate") + " ";
        }
        text += license.CreationDate.ToString();
        if (ShowInternals && !string.IsNullOrEmpty(license.CreatorProgram))
        {
          text = text + " " + "(" + license.CreatorProgram + ")";
        }
        msgBox3.AddTextBlock(LicenseGui.GetLoc("Control_Info_Created"), text);
      }
      List<string> list = new List<string>();
      foreach (string program in license.Programs)
      {
        LicenseIdentifier.IdentifierNumber programId = LicenseIdentifier.GetIdentifierNumber(program);
        // A known identifier shows its licence name, and an unknown one such as "XYZ" shows as "?
        // (XYZ)". ShowInternals appends the raw identifier in both cases, so an unknown one reads
        // "? (XYZ) (XYZ)".
        string text2 = ((programId != LicenseIdentifier.IdentifierNumber.NotFound) ? LicenseIdentifier.GetLicenseName(programId) : ("? (" + program + ")"));
        if (ShowInternals)
        {
          text2 = text2 + " " + "(" + program + ")";
        }
        list.Add(text2);
      }
      // Programs are listed one per line in bold. The plural label is used only when the licence
      // names more than one program.
      System.Windows.Controls.TextBlock d = msgBox3.AddTextBlock((license.Programs.Count > 1) ? LicenseGui.GetLoc("Control_Info_Programs") : LicenseGui.GetLoc("Control_Info_Program"), string.Join("\n", list));
      d.FontWeight = FontWeights.Bold;
      d = msgBox3.AddTextBlock(LicenseGui.GetLoc("Control_Info_Validity"), i.Validity);
      d.FontWeight = FontWeights.Bold;
      Brush foreground;
      // The validity text is coloured by warn level: red for Error, IndianRed for Warn, dark green
      // for Okay and black for any other level.
      switch (i.WarnLevel)
      {
        case LicenseInfo.LicenseWarnLevel.Error: foreground = Brushes.Red;break;
        case LicenseInfo.LicenseWarnLevel.Warn: foreground = Brushes.IndianRed;break;
        case LicenseInfo.LicenseWarnLevel.Okay: foreground = Brushes.DarkGreen;break;
        default: foreground = Brushes.Black;break;
      }
      d.Foreground = foreground;
      // Each present date becomes a line with its localized role, and the final end date appears
      // only under ShowInternals. The Data block is skipped when no line was produced.
      string text3 = "";
      if (license.WarnDate.HasValue)
      {
        text3 += $"{license.WarnDate}   ({LicenseGui.GetLoc("Control_Info_Warning")})\n";
      }
      if (license.ExpireDate.HasValue)
      {
        text3 += $"{license.ExpireDate}   ({LicenseGui.GetLoc("Control_Info_Expire")})\n";
      }
      if (ShowInternals && license.FinalEndDate.HasValue)
      {
        text3 += $"{license.FinalEndDate}   ({LicenseGui.GetLoc("Control_Info_Invalid")})";
      }
      if (!string.IsNullOrEmpty(text3))
      {
        msgBox3.AddTextBlock(LicenseGui.GetLoc("Control_Info_Data"), text3);
      }
      // A single hardware id also gets a type label derived from its length. Several ids are
      // joined by commas without labels.
      if (license.MacAddresses.Count == 1)
      {
        string   text4 = license.MacAddresses[0];
        msgBox3.AddTextBlock(LicenseGui.GetLoc("Control_Info_Hardware"), text4 + " " + "(" + GetTypeFromId(text4) + ")");
      }
      else
      {
        msgBox3.AddTextBlock(LicenseGui.GetLoc("Control_Info_Hardware"), string.Join(", ", license.MacAddresses));
      }
      // Dependencies appear only when the list exists and is non-empty, one entry per line.
      if ((license.Dependencies != null) && (license.Dependencies.Count > 0))
      {
        d = msgBox3.AddTextBlock((license.Programs.Count > 1) ? LicenseGui.GetLoc("Control_Info_Dependancies") : LicenseGui.GetLoc("Control_Info_Dependancy"), string.Join("\n", license.Dependencies));
      }
      if (license.Revision == License.RevisionType.Xml)
      {
        Customer customer = license.Customer;
        // Each non-empty customer field becomes its own line, in the order name, company, address,
        // phone, mail. Fields equal to the empty string are dropped.
        msgBox3.AddTextBlock(LicenseGui.GetLoc("Control_Info_Customer"), (customer.Name != "" ? customer.Name + "\n" : "") + (customer.Company != "" ? customer.Company + "\n" : "") + (customer.Address != "" ? customer.Address + "\n" : "") + (customer.Phone != "" ? customer.Phone + "\n" : "") + (customer.Mail != "" ? customer.Mail + "\n" : ""));
        if (ShowInternals && !string.IsNullOrEmpty(license.Customer.Comment))
        {
          msgBox3.AddTextBlock(LicenseGui.GetLoc("Control_Info_Comment"), license.Customer.Comment ?? "");
        }
      }
      if (license.DataBeyondEnd)
      {
        // Without ShowInternals only the red bold markers appear, with no text between them.
        d = msgBox3.AddTextBlock("▲ " + ((ShowInternals ? LicenseGui.GetLoc("License_DataBeyondEndWarning") : "") + " ▲"));
        d.Foreground = Brushes.Red;
        d.FontWeight = FontWeights.Bold;
      }
      msgBox3.Show();
    }


    /// <summary>
    /// Classifies an id purely by its character count, so lengths 9, 10, 12 and 16 map to fixed
    /// labels. For example, a 12-character id yields "MAC-Adresse", and any other length gives "?".
    /// </summary>
    private string GetTypeFromId(string id)
    {
      switch (id.Length)
      {
        case 9: return "766/SmartCheck";
        case 10: return "Controller";
        case 12: return "MAC-Adresse";
        case 16: return "Basisstation";
        default: return "?";
      }
    }
  }
}
