using System;
using System.IO;
using System.Windows.Forms;

namespace ZENTEFEN.GUIDeps
{
    /// <summary>
    /// Mapped onto Environment.SpecialFolderOption in RealSpecialFolders. Create has no counterpart
    /// here.
    /// </summary>
    public enum MySpecialFolderOption
    {
        /// <summary>the folder must exist, else the result is empty</summary>
        None,
        /// <summary>the path is given whether the folder exists or not</summary>
        DoNotVerify
    }

    /// <summary>
    /// The folders of the system, replaceable for tests (FilesAndDirectories.SpecialFolders).
    /// </summary>
    public interface ISpecialFolders
    {
        string GetFolderPath(Environment.SpecialFolder folder, MySpecialFolderOption option);
        string GetApplicationStartupPath();
        string GetTempDirFromOS();
    }

    public class RealSpecialFolders : ISpecialFolders
    {
        public string GetFolderPath(Environment.SpecialFolder folder, MySpecialFolderOption option)
        {
            // With None, a folder that does not exist gives an empty string.
            return Environment.GetFolderPath(folder, option == MySpecialFolderOption.DoNotVerify
                ? Environment.SpecialFolderOption.DoNotVerify : Environment.SpecialFolderOption.None);
        }

        public string GetApplicationStartupPath()
        {
            return Application.StartupPath;
        }

        public string GetTempDirFromOS()
        {
            // The returned path ends with a directory separator.
            return Path.GetTempPath();
        }
    }

    /// <summary>
    /// The message boxes of FilesAndDirectories, replaceable for tests (FilesAndDirectories.Dialogs).
    /// </summary>
    public interface IDialogs
    {
        void MessageBoxShow1(FilesAndDirectories.DialogIds id, string text);
        void MessageBoxShow2(FilesAndDirectories.DialogIds id, string text, string caption);
    }

    public class RealDialogs : IDialogs
    {
        /// <summary>
        /// id is not used by these message boxes; only the text and caption are shown.
        /// </summary>
        public void MessageBoxShow1(FilesAndDirectories.DialogIds id, string text)
        {
            MessageBox.Show(text);
        }

        public void MessageBoxShow2(FilesAndDirectories.DialogIds id, string text, string caption)
        {
            MessageBox.Show(text, caption);
        }
    }
}
