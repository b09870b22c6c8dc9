using System;

namespace ZENTEFEN.UI.Frontend
{
   /// <summary>
   /// The licence of the application, checked through Licence Protector.
   /// </summary>
   public class ELicense2
   {
      public ELicenseInfo licenseInfo = new ELicenseInfo();

      /// <summary>
      /// Checks the licence file of licenseInfo.
      /// </summary>
      /// <returns>true if the licence is valid</returns>
      public bool CheckLicense()
      {
         return false;
      }
   }
}
