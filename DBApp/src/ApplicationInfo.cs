namespace DBApp
{
    using System;

    /// <summary>
    /// Name and version of the program as it is shown (title, About, licence).
    /// </summary>
    public class ApplicationInfo
    {
        public string ApplicationName;
        public string Version;

        /// <summary>
        /// DBApplication.Start copies both values into DBApplication.ApplicationName and
        /// ApplicationVersion, so DBApplication.applicationInfo must be set before Start runs.
        /// </summary>
        public ApplicationInfo(string applicationName, string version)
        {
            ApplicationName = applicationName;
            Version = version;
        }
    }

    /// <summary>
    /// Edition of the program, given by DBApplication.applicationId.
    /// </summary>
    public enum ProgramReleases
    {
        /// <summary>
        /// DBApplication.programRelease gives PRO for exactly one applicationId, STANDARD for every
        /// other non-negative id and LIGHT for negative ids.
        /// </summary>
        PRO,
        STANDARD,
        LIGHT
    }

    /// <summary>
    /// The button that closed the print dialog.
    /// </summary>
    public enum PrintButtons
    {
        Cancel,
        Preview,
        Print,
        Word
    }

    /// <summary>
    /// Data of the current project.
    /// </summary>
    [Serializable]
    public class ProjectInfo
    {
        public DateTime created;

        public ProjectInfo(DateTime created)
        {
            this.created = created;
        }
    }
}
