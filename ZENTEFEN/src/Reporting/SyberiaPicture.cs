using System;
using System.Drawing;
using System.IO;
using ZENTEFEN.PDM;

namespace ZENTEFEN.Reporting
{
    /// <summary>
    /// Eine Datei des Projekts, über ihren Pfad: Bild (Logo der Kopfzeile), Word-Textmodul oder Word-Vorlage.
    /// Der Pfad kann Platzhalter enthalten (ReportingFunctions.MakeAbsolutePath löst sie auf).
    /// </summary>
    [Serializable]
    public class SyberiaPicture : EObject
    {
        /// <summary>
        /// Path to the file, possibly with placeholders that ReportingFunctions.MakeAbsolutePath
        /// resolves.
        /// </summary>
        public string origFilePath;

        /// <summary>true, wenn die Datei ein lesbares Bild ist</summary>
        public bool HasPicture
        {
            get
            {
                if (string.IsNullOrEmpty(origFilePath) || !File.Exists(origFilePath))
                {
                    return false;
                }
                try
                {
                    // The whole file is decoded on every read of HasPicture. Any load failure,
                    // such as a locked or non-image file, gives false instead of throwing.
                    using (Image image = Image.FromFile(origFilePath))
                    {
                        return image.Width > 0;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Lädt das Bild (die Datei bleibt dabei frei)
        /// </summary>
        /// <param name="description">Bezeichnung des Bildes für die Fehlermeldung</param>
        public Image MakeImage(string description)
        {
            try
            {
                using (Image image = Image.FromFile(origFilePath))
                {
                    // Image.FromFile locks the file for the lifetime of the image. Copying into a
                    // new Bitmap and disposing the original releases it. The caller owns the
                    // returned bitmap.
                    return new Bitmap(image);
                }
            }
            catch (Exception e)
            {
                // Every load failure, including a null path, is rethrown as EBaseException with
                // the description, the path and the original message.
                throw new EBaseException(string.Format(ELoc.Get("SyberiaPicture.cannot_load", "{0}: Die Bilddatei '{1}' kann nicht gelesen werden ({2})"),
                    description, origFilePath, e.Message));
            }
        }
    }
}
