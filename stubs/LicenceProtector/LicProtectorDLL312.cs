// STAND-IN for the Licence Protector 3.12 licence DLL (a licensing product; no package registry serves it).
// This is not that DLL and it ALWAYS REFUSES: no method ever returns lpLicencePassed (0) or lpLicenceDemoMode (1),
// whatever file, key, module, setting or date is given. Nothing in the project calls the DLL directly (only its
// interop enums LPStatusDLL312 and LPCopyProtectDLL312 are in ZENTEFEN/src/LicProtector, in the ZENTEFEN
// assembly, which this assembly cannot reference); this is the smallest surface that a licence check written from
// ELicenseInfo's fields (licenseFileName, readKey, moduleId, moduleIdForDemoVersion, DaysLeft) would call. Statuses
// are ints holding LPStatusDLL312 values, for the caller to cast: (LPStatusDLL312)lp.Validate(moduleId).
using System;
using System.IO;

namespace LicProtector
{
    public class LicProtectorDLL312
    {
        // LPStatusDLL312 values this stand-in returns.
        public const int lpNoLicFileAccess = 128;
        public const int lpModuleNotFound = 256;
        public const int lpInvalidLicFile = 2048;

        private int prepareStatus = lpNoLicFileAccess;

        // Opens the licence file: lpNoLicFileAccess if it cannot be read, else lpInvalidLicFile, because the stand-in
        // cannot read Licence Protector's file format.
        public int Prepare(string licenceFileName, string readKey)
        {
            try
            {
                using (FileStream stream = File.OpenRead(licenceFileName))
                {
                    prepareStatus = lpInvalidLicFile;
                }
            }
            catch (Exception)
            {
                prepareStatus = lpNoLicFileAccess;
            }
            return Refuse(prepareStatus);
        }

        // The status of a module in the licence file: the refusal from Prepare, else lpModuleNotFound.
        public int Validate(string moduleId)
        {
            return Refuse(prepareStatus != lpInvalidLicFile ? prepareStatus : lpModuleNotFound);
        }

        // Days left for a module: none.
        public int RemainingDays(string moduleId)
        {
            return 0;
        }

        // Never lpLicencePassed (0) or lpLicenceDemoMode (1).
        private static int Refuse(int status)
        {
            return status == 0 || status == 1 ? lpInvalidLicFile : status;
        }
    }
}
