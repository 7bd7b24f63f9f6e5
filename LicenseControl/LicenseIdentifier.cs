/*
 * Maps license numbers to the identifiers used in license files, to resource keys for display
 * names, and to short codes. Each IdentifierNumber packs its program in the high byte and its
 * license index in the low byte, and ProgramMask and LicenseMask split them apart:
 * ToolControllerXml is 0x302, which gives program 0x300 and index 2. Lookups that find nothing
 * return a fixed text, NotFound or "xx" rather than throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LicenseControl
{
   public static class LicenseIdentifier
   {
      public const int ProgramMask = 0xff00;
      public const int LicenseMask = 0x00ff;

      public enum ProgramNumber
      {
         GuideMaster = 0x100,
         CheckMaster = 0x200,
         ToolController = 0x300,
         AngleActivation = 0x400,
      }

      /// <summary>
      /// AngleActivation has index 0, so its value equals its program number.
      /// </summary>
      public enum IdentifierNumber
      {
         NotFound = 0,
         GuideMasterPro = ProgramNumber.GuideMaster | 1,
         GuideMasterDiagram = ProgramNumber.GuideMaster | 2,
         GuideMasterImageAssistant = ProgramNumber.GuideMaster | 3,
         CheckMasterPro = ProgramNumber.CheckMaster | 1,
         ToolControllerOpc = ProgramNumber.ToolController | 1,
         ToolControllerXml = ProgramNumber.ToolController | 2,
         AngleActivation = ProgramNumber.AngleActivation,
      }

      /// <summary>
      /// NotFound, and any number without a resource key, give "&lt;not available&gt;" instead of a
      /// localized name.
      /// </summary>
      public static string GetLicenseName(IdentifierNumber num)
      {
         string name;
         if(ResourceNames.TryGetValue(num, out name))
         {
            return LicenseGui.GetLoc(name);
         }
         return "<not available>";
      }

      /// <summary>
      /// Inserts the localized license name into the required-license message.
      /// </summary>
      public static string GetLicenseRequiredText(IdentifierNumber num)
      {
         string name = GetLicenseName(num);
         return LicenseGui.GetLoc("License_RequiresLicense", name);
      }

      public static string GetIdentifierName(IdentifierNumber num)
      {
         string name;
         if(!LicenseIdentifiers.TryGetValue(num, out name))
         {
            return "<not available>";
         }
         return name;
      }

      /// <summary>
      /// Reverse lookup by a linear search over the values. When nothing matches, FirstOrDefault
      /// yields the default pair, whose key is NotFound and value null; a real entry never has a
      /// null value, so comparing with the default tells the two cases apart.
      /// </summary>
      public static IdentifierNumber GetIdentifierNumber(string identifierName)
      {
         var pair = LicenseIdentifiers.FirstOrDefault(i => i.Value == identifierName);
         if(!pair.Equals(default(KeyValuePair<IdentifierNumber, string>)))
         {
            return pair.Key;
         }
         return IdentifierNumber.NotFound;
      }

      public static string GetIdentifierShortcut(IdentifierNumber num)
      {
         string shortcut;
         if(!Shortcuts.TryGetValue(num, out shortcut))
         {
            return "xx";
         }
         return shortcut;
      }

      /// <summary>
      /// LicenseGui treats an identifier as this program's when it contains the program's string
      /// from here.
      /// </summary>
      internal static Dictionary<ProgramNumber, string> ProgramIdentifiers { get; } = new Dictionary<ProgramNumber, string>()
      {
         { ProgramNumber.GuideMaster, "GuideMaster" },
         { ProgramNumber.CheckMaster, "CheckMaster" },
         { ProgramNumber.ToolController, "Controller766" },
         { ProgramNumber.AngleActivation, "AngleActivation" },
      };

      /// <summary>
      /// Identifier strings as written in license files. A dot marks a sub-license in LicenseGui,
      /// and the main GuideMaster and CheckMaster licenses use the bare program string.
      /// </summary>
      static Dictionary<IdentifierNumber, string> LicenseIdentifiers { get; } = new Dictionary<IdentifierNumber, string>()
      {
         { IdentifierNumber.GuideMasterPro, "GuideMaster" },
         { IdentifierNumber.GuideMasterDiagram, "GuideMaster.Diagram" },
         { IdentifierNumber.GuideMasterImageAssistant, "GuideMaster.ImageAssistant" },
         { IdentifierNumber.CheckMasterPro, "CheckMaster" },
         { IdentifierNumber.ToolControllerOpc, "Controller766" },
         { IdentifierNumber.ToolControllerXml, "ControllerXml" },
         { IdentifierNumber.AngleActivation, "AngleActivation" },
      };

      /// <summary>
      /// Resource keys for the display names, which are read through LicenseGui.GetLoc.
      /// </summary>
      static Dictionary<IdentifierNumber, string> ResourceNames { get; } = new Dictionary<IdentifierNumber, string>()
      {
         { IdentifierNumber.GuideMasterPro, "LicenseName_GuideMasterPro" },
         { IdentifierNumber.GuideMasterDiagram, "LicenseName_GuideMasterDiagram" },
         { IdentifierNumber.GuideMasterImageAssistant, "LicenseName_GuideMasterImageAssistant" },
         { IdentifierNumber.CheckMasterPro, "LicenseName_CheckMasterPro" },
         { IdentifierNumber.ToolControllerOpc, "LicenseName_ToolControllerOpc" },
         { IdentifierNumber.ToolControllerXml, "LicenseName_ToolControllerXml" },
         { IdentifierNumber.AngleActivation, "LicenseName_AngleActivation" },
      };

      /// <summary>
      /// Short codes returned by GetIdentifierShortcut, one per license number.
      /// </summary>
      static Dictionary<IdentifierNumber, string> Shortcuts { get; } = new Dictionary<IdentifierNumber, string>()
      {
         { IdentifierNumber.GuideMasterPro, "gm" },
         { IdentifierNumber.GuideMasterDiagram, "gmd" },
         { IdentifierNumber.GuideMasterImageAssistant, "gmi" },
         { IdentifierNumber.CheckMasterPro, "cm" },
         { IdentifierNumber.ToolControllerOpc, "tc" },
         { IdentifierNumber.ToolControllerXml, "vx" },
         { IdentifierNumber.AngleActivation, "aa" },
      };
   }
}
