/*
 * Carries the event data LicenseGui raises when a license is activated or deactivated: the license
 * number, and its validity and activity after the change.
 */
using System;

namespace LicenseControl
{
   public class LicenseChangeInfo : EventArgs
   {
      public LicenseChangeInfo(LicenseIdentifier.IdentifierNumber id, bool isValid, bool isActive)
      {
         Id = id;
         IsValid = isValid;
         IsActive = isActive;
      }

      public LicenseIdentifier.IdentifierNumber Id { get; set; }
      public bool IsValid { get; set; }
      public bool IsActive { get; set; }
   }
}
