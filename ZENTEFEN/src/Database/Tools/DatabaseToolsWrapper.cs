using System;
using System.IO;
using System.Security.AccessControl;
using System.Security.Principal;

namespace ZENTEFEN.Database.Tools
{
    /// <summary>
    /// Database and file helpers that the framework (002) uses without depending on the database module.
    /// </summary>
    public static partial class DatabaseToolsWrapper
    {
        /// <summary>
        /// Gives every user full access to a file (on Windows by its ACL; elsewhere the file mode of the OS applies).
        /// </summary>
        public static void PermitFileAccessForEveryone(object owner, string fileName)
        {
            // Returns without error on non-Windows platforms and for a missing file, so callers
            // need not check first.
            if (Environment.OSVersion.Platform != PlatformID.Win32NT || !File.Exists(fileName))
                return;
            FileSecurity security = File.GetAccessControl(fileName);
            // WorldSid is the Everyone group; the Allow rule is added to the rules already on the
            // file.
            security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null),
                FileSystemRights.FullControl, AccessControlType.Allow));
            // Nothing changes on disk until the modified security is written back here.
            File.SetAccessControl(fileName, security);
        }
    }
}
