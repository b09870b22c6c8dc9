/*
 * Lists the status codes that licence checks report, each pinned to an explicit integer for COM
 * exchange. Most codes above 16 are single bits, but others are not, so each code is a distinct
 * value rather than a combinable flag.
 */
using System;
using System.Runtime.InteropServices;

namespace LicProtector
{
    [Guid("21340EC7-AD7A-496F-9CFD-C361AC337892")]
    public enum LPStatusDLL312
    {
        lpLicencePassed = 0,
        lpLicenceDemoMode = 1,
        lpLicFileNotRegistered = 2,
        lpLicenceExpired = 16,
        lpDemoLicenceExpired = 17,
        lpTooManyModuleUser = 32,
        lpUserIsDeactivated = 64,
        lpNoLicFileAccess = 128,
        lpModuleNotFound = 256,
        lpInvalidLicence = 512,
        lpInvalidInstCode = 1024,
        lpInvalidLicFile = 2048,
        lpNoUser = 4096,
        lpUnsupportedVersion = 8192,
        lpUnhandledError = 16384,
        /// <summary>
        /// 257 is 256 plus 1, so a bitwise test for lpModuleNotFound would also match this code;
        /// compare whole values.
        /// </summary>
        lpKeyAlreadyUsed = 257,
        lpKeyNotReadable = 258,
        lpNoItem = 4097,
        /// <summary>
        /// 16383 sets bits 0 through 13, so it overlaps every lower single-bit code under a bitwise
        /// test.
        /// </summary>
        lpLicTampered = 16383,
        lpUnknownLanguage = 8193,
        lpSysdateChanged = 16382,
        lpEntryNotFound = 4098,
        lpInvalidType = 4099,
        lpModuleExists = 4100,
        lpInvalidParameter = 4101,
        lpInsufficientLicence = 4102,
        lpUserCancel = 5000,
        lpWebserviceError = 3001,
        lpModuleIsNo = 3,
        lpNoRegistryAccess = 129,
        lpNotImplemented = 8194,
        lpDoNotContinue = 4
    }
}
