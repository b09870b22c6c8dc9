/*
 * Checks the application licence. CheckLicense prepares the licence file named in licenseInfo with
 * the read key, validates the main module and, if that fails, the demo module. It then writes the
 * demo, expiry and remaining-days results back into licenseInfo and keeps the last status in
 * Status.
 */
using System;
using System.Runtime.InteropServices;
using LicProtector;

namespace ZENTEFEN.UI.Frontend
{
   /// <summary>
   /// The licence of the application, checked through Licence Protector.
   /// </summary>
   public class ELicense2
   {
      public ELicenseInfo licenseInfo = new ELicenseInfo();

      /// <summary>
      /// Status of the last check.
      /// </summary>
      public LPStatusDLL312 Status { get; private set; } = LPStatusDLL312.lpNoLicFileAccess;

      /// <summary>
      /// Checks the licence file of licenseInfo.
      /// </summary>
      /// <returns>true if the licence is valid</returns>
      public bool CheckLicense()
      {
         LicProtectorDLL312 lp = new LicProtectorDLL312();
         Status = (LPStatusDLL312)lp.Prepare(licenseInfo.licenseFileName, GetReadKey());

         // Validation runs only after Prepare passed; otherwise Status keeps the result of
         // Prepare.
         if (Status == LPStatusDLL312.lpLicencePassed)
         {
            Status = (LPStatusDLL312)lp.Validate(licenseInfo.moduleId);

            // The demo module is tried only when the main module failed and a demo module exists;
            // a demo status then also counts as valid.
            if (Status != LPStatusDLL312.lpLicencePassed && licenseInfo.HasDemoModule)
               Status = (LPStatusDLL312)lp.Validate(licenseInfo.moduleIdForDemoVersion);
         }

         licenseInfo.IsDemo = Status == LPStatusDLL312.lpLicenceDemoMode;
         licenseInfo.LicenseExpired = Status == LPStatusDLL312.lpLicenceExpired || Status == LPStatusDLL312.lpDemoLicenceExpired;
         // The remaining days are always read for the main module, even when only the demo module
         // was validated.
         licenseInfo.DaysLeft = lp.RemainingDays(licenseInfo.moduleId);

         return Status == LPStatusDLL312.lpLicencePassed || Status == LPStatusDLL312.lpLicenceDemoMode;
      }

      private string GetReadKey()
      {
         if (licenseInfo.readKey == null)
            return "";

         // The key is copied to an unmanaged buffer and read as a string, and the buffer is zeroed
         // and freed in finally even if reading throws.
         IntPtr ptr = Marshal.SecureStringToGlobalAllocUnicode(licenseInfo.readKey);
         try
         {
            return Marshal.PtrToStringUni(ptr);
         }
         finally
         {
            Marshal.ZeroFreeGlobalAllocUnicode(ptr);
         }
      }
   }
}
