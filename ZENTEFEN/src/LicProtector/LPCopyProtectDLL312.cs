/*
 * Gives each copy-protection binding kind a fixed integer code, exposed to COM through the Guid
 * attribute.
 */
using System;
using System.Runtime.InteropServices;

namespace LicProtector
{
    [Guid("CEC28576-FD9F-4D54-BEDB-58930CCC6B30")]
    public enum LPCopyProtectDLL312
    {
        lpCPNone = 0,
        lpCPVolumeId = 1,
        lpCPMACAddress = 2,
        lpCPHostname = 3,
        /// <summary>
        /// Declared before the member numbered 4, so only these explicit numbers, not member order,
        /// set each code.
        /// </summary>
        lpCPVolumeId_Path = 5,
        lpCPNetBIOSName = 4,
        lpCPMACAddress_Path = 6,
        lpCPIPAddress = 7,
        lpCPVolMacHost_Path = 8,
        lpCPVolMacHost = 9,
        lpCPHostname_Path = 10,
        lpCPUSBStick = 11,
        lpCPWindowsDomain = 12
    }
}
