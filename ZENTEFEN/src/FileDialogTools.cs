using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ZENTEFEN.Persistency;

namespace ZENTEFEN
{
    /// <summary>
    /// Datei-Öffnen- und -Speichern-Dialoge, die sich das zuletzt benutzte Verzeichnis merken:
    /// in einem PersistentDirectoryName oder unter einem Schlüssel der Programmeinstellungen (Persistency).
    /// </summary>
    public static class FileDialogTools
    {
        /// <summary>
        /// Datei zum Öffnen wählen; Startverzeichnis ist das zuletzt in directory geöffnete
        /// </summary>
        /// <param name="fileName">Vorschlag (Dateiname), nach OK der gewählte vollständige Pfad</param>
        /// <returns>true bei OK</returns>
        public static bool ChooseOpenFile(string title, PersistentDirectoryName directory, string fileFilter, string extension, ref string fileName)
        {
            // directory may be null. The dialog then opens with no start folder and nothing is
            // remembered.
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                if (!ShowDialog(dlg, title, directory?.LastOpenedFolderValue, fileFilter, extension, fileName))
                {
                    return false;
                }
                fileName = dlg.FileName;
                if (directory != null)
                {
                    // The folder of the chosen file becomes the start folder of the next call.
                    directory.LastOpenedFolderValue = Path.GetDirectoryName(fileName);
                }
                return true;
            }
        }

        /// <summary>
        /// Datei zum Öffnen wählen; das Verzeichnis wird unter persistencyKey gemerkt (sonst defaultDir)
        /// </summary>
        public static bool ChooseOpenFile(string title, string persistencyKey, string defaultDir, string fileFilter, string extension, ref string fileName)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                return ShowDialog(dlg, title, persistencyKey, defaultDir, fileFilter, extension, ref fileName);
            }
        }

        /// <summary>
        /// Datei zum Speichern wählen (fragt vor dem Überschreiben); das Verzeichnis wird unter persistencyKey gemerkt
        /// </summary>
        public static bool ChooseSaveFile(string title, string persistencyKey, string defaultDir, string fileFilter, string extension, ref string fileName)
        {
            // OverwritePrompt makes the dialog ask before an existing file is replaced.
            using (SaveFileDialog dlg = new SaveFileDialog { OverwritePrompt = true })
            {
                return ShowDialog(dlg, title, persistencyKey, defaultDir, fileFilter, extension, ref fileName);
            }
        }

        /// <summary>
        /// mehrere Dateien zum Öffnen wählen; leer bei Abbruch
        /// </summary>
        public static IEnumerable<string> ChooseOpenFileMultiSelect(string title, PersistentDirectoryName directory, string fileFilter, string extension)
        {
            using (OpenFileDialog dlg = new OpenFileDialog { Multiselect = true })
            {
                if (!ShowDialog(dlg, title, directory?.LastOpenedFolderValue, fileFilter, extension, null))
                {
                    // Returns an empty array rather than null, so callers can always enumerate the
                    // result.
                    return new string[0];
                }
                // Only the folder of the first file is stored, since all files of one selection
                // share a folder.
                if (directory != null && dlg.FileNames.Length > 0)
                {
                    directory.LastOpenedFolderValue = Path.GetDirectoryName(dlg.FileNames[0]);
                }
                return dlg.FileNames;
            }
        }

        private static bool ShowDialog(FileDialog dlg, string title, string persistencyKey, string defaultDir, string fileFilter, string extension, ref string fileName)
        {
            // With no key, defaultDir is used and nothing is stored. With a key, defaultDir is the
            // fallback while no value has been stored yet.
            string dir = string.IsNullOrEmpty(persistencyKey) ? defaultDir : Persistency.Persistency.GetString(persistencyKey, defaultDir);
            if (!ShowDialog(dlg, title, dir, fileFilter, extension, fileName))
            {
                return false;
            }
            fileName = dlg.FileName;
            if (!string.IsNullOrEmpty(persistencyKey))
            {
                // Only the folder is stored, not the file name.
                Persistency.Persistency.SetValue(persistencyKey, Path.GetDirectoryName(fileName));
            }
            return true;
        }

        private static bool ShowDialog(FileDialog dlg, string title, string initialDirectory, string fileFilter, string extension, string fileName)
        {
            dlg.Title = title;
            dlg.Filter = fileFilter;
            dlg.DefaultExt = extension;
            // The extension is appended only when one is given.
            dlg.AddExtension = !string.IsNullOrEmpty(extension);
            // A missing folder is skipped so that the dialog falls back to its own start folder.
            if (!string.IsNullOrEmpty(initialDirectory) && Directory.Exists(initialDirectory))
            {
                dlg.InitialDirectory = initialDirectory;
            }
            if (!string.IsNullOrEmpty(fileName))
            {
                // Only the file name part of the suggestion is used. The folder comes from
                // InitialDirectory.
                dlg.FileName = Path.GetFileName(fileName);
            }
            return dlg.ShowDialog() == DialogResult.OK;
        }
    }
}
