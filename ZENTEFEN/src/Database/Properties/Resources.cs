using System.Drawing;

namespace ZENTEFEN.Database.Properties
{
    /// <summary>
    /// Bilder des DBModuls (Katalogbaum, Rückgängig/Wiederholen). Die Originalbilder sind nicht vorhanden:
    /// Platzhalter sind leere, transparente 16x16-Bitmaps mit den Namen, die der Code verwendet.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Every property call creates a new bitmap, so the caller owns it and is responsible for
        /// disposing it.
        /// </summary>
        private static Bitmap Blank()
        {
            var bitmap = new Bitmap(16, 16);
            using (var g = Graphics.FromImage(bitmap))
            {
                // The image is fully transparent, 16x16 pixels.
                g.Clear(Color.Transparent);
            }
            return bitmap;
        }

        internal static Bitmap book_blue => Blank();
        internal static Bitmap book_open => Blank();
        internal static Bitmap book_yellow => Blank();
        internal static Bitmap book_yellow_open => Blank();
        internal static Bitmap earth => Blank();
        internal static Bitmap environment => Blank();
        internal static Bitmap undo => Blank();
        internal static Bitmap redo => Blank();
    }
}
