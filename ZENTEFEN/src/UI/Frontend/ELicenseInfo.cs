using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ZENTEFEN.UI.Frontend
{
    /// <summary>
    /// ExternalLicenseInfo is used by the currently started module to give information about its licensing to the central license management in the base module of easyWay.
    /// </summary>
    public class ELicenseInfo
    {
        /// <summary>
        /// Name of the license file for this module, e.g. "easyGeo geht ran.lic"
        /// </summary>
        public string licenseFileName;

        /// <summary>
        /// The key whichs read ACL is used in order to find the license file
        /// </summary>
        public System.Security.SecureString readKey;

        /// <summary>
        /// Name of the application, e.g. "easyGeo geht ran"
        /// </summary>
        public string applicationName;
        
        /// <summary>
        /// The identifier used inside the license file whose modes, features and activations are to be used, e.g. "EG"
        /// </summary>
        public string moduleId;
        public bool checkVirtualMachines;
        /// <summary>
        /// Null or empty means there is no demo module (see HasDemoModule).
        /// </summary>
        public string moduleIdForDemoVersion;
        /// <summary>
        /// Zero or less means there is no student version (see IsStudentEdition).
        /// </summary>
        public int daysInKeyForStudentVersion;
        public string imagePath;
        public string productURL;
        public DateTime releaseDate;
        public string easyGoSerial;

        #region Determine from current license info

        /// <summary>
        /// Determined from current info: Indicates whether this module uses nTsLic licensing
        /// </summary>
        public bool UsesNtslic { get; internal set; }

        /// <summary>
        /// Determined from nTsLic licensing info: Serial number, e.g. "0-000-000"
        /// </summary>
        public string Serial { get; internal set; }

        /// <summary>
        /// Determined from nTsLic licensing info: The last activation code.
        /// </summary>
        public string LatestActivationCode { get; internal set; }

        /// <summary>
        /// Determined from nTsLic licensing info: Indicates whether this module license is a demo license.
        /// </summary>
        public bool IsDemo { get; internal set; }

        /// <summary>
        /// Determined from nTsLic licensing info: Indicates whether this module license expired.
        /// </summary>
        public bool LicenseExpired { get; internal set; }

        /// <summary>
        /// Determined from nTsLic licensing info: Days left until this module license expires.
        /// </summary>
        public int DaysLeft { get; internal set; }

        /// <summary>
        /// Determined from nTsLic licensing info: Days inside the license key.
        /// </summary>
        public int DaysInKey { get; internal set; }

        /// <summary>
        /// zVMWARE has the same value as VMWare, so both compare equal and a VMWare value may print
        /// as either name.
        /// </summary>
        public enum VirtualMachines { None, VMWare, VirtualPC, VirtualBox, Wine, Parallels, zVMWARE = VMWare }
        /// <summary>
        /// Readonly only fixes the list reference; entries can still be added and removed.
        /// </summary>
        public readonly List<VirtualMachines> allowedVirtualMachines = new List<VirtualMachines>();

        /// <summary>
        /// Determined from current license info: Detected virtual machine, if detection is enabled.
        /// </summary>
        public VirtualMachines VirtualMachine { get; internal set; }


        /// <summary>
        /// Determined from nTsLic licensing info: Determine wether this is a student license
        /// </summary>
        public bool IsStudentEdition
        {
            get
            {
                // A zero or negative configured value turns student detection off; otherwise the
                // key's days must match exactly, e.g. 30 configured only matches a key of 30 days.
                return daysInKeyForStudentVersion > 0 && DaysInKey == daysInKeyForStudentVersion;
            }
        }

        /// <summary>
        /// Determined from nTsLic licensing info: A 13-digit installation code.
        /// </summary>
        public string InstallationCode13 { get; internal set; }

        /// <summary>
        /// Indicates whether the License checker runs in debug mode.
        /// </summary>
        public bool IsDebug { get; set; }

        /// <summary>
        /// Determined from nTsLic licensing info: The date the license has been created.
        /// </summary>
        public DateTime LicenseDate { get; internal set; }

        /// <summary>
        /// Determines wether the user has properly set the license date.
        /// </summary>
        public bool LicenseDateIsSet { get; internal set; }

        /// <summary>
        /// Indicates whether this license belongs to the EasyWay Software-Abo / Core-Paket
        /// </summary>
        public bool IsSoftwareAbo { get; internal set; }

        /// <summary>
        /// Indicates whether this module has a demo module.
        /// </summary>
        public bool HasDemoModule { get { return !String.IsNullOrEmpty(moduleIdForDemoVersion); } }

        /// <summary>
        /// Determines whether the module, which uses the license checking, should show the license viewer form (formlic).
        /// </summary>
        public bool ShowLicViewer { get; internal set; }
        #endregion


        /// <summary>
        /// Activates tamper detection.
        /// </summary>
        public bool TamperDetection { get; set; }
    }
}
