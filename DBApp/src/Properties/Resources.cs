/*
 * Serves the tool bar images as static properties, each of which calls Blank on every read to
 * build a new square Bitmap of 32 or 16 pixels.
 */
namespace DBApp.Properties
{
    using System.Drawing;

    /// <summary>
    /// The images of the tool bar. The program's art is not in the repository: each is a blank placeholder.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// Each call allocates a new Bitmap of size by size pixels, owned by the caller; its
        /// default 32-bit ARGB pixels start fully transparent.
        /// </summary>
        static Bitmap Blank(int size)
        {
            return new Bitmap(size, size);
        }

        /// <summary>
        /// Two reads of one property give two distinct Bitmap objects, never a cached one.
        /// </summary>
        internal static Bitmap brickwall { get { return Blank(32); } }
        internal static Bitmap neopor { get { return Blank(32); } }
        internal static Bitmap home { get { return Blank(32); } }
        internal static Bitmap document_new { get { return Blank(32); } }
        internal static Bitmap folder_out { get { return Blank(32); } }
        internal static Bitmap disk_blue { get { return Blank(32); } }
        /// <summary>
        /// The _small variants are 16 pixels square, half the size of their 32-pixel counterparts.
        /// </summary>
        internal static Bitmap disk_blue_small { get { return Blank(16); } }
        internal static Bitmap printer { get { return Blank(32); } }
        internal static Bitmap printer_small { get { return Blank(16); } }
        internal static Bitmap clipboard_add { get { return Blank(16); } }
        internal static Bitmap help2 { get { return Blank(32); } }
        internal static Bitmap AboutBig { get { return Blank(32); } }
        internal static Bitmap about { get { return Blank(16); } }
        internal static Bitmap book_blue { get { return Blank(32); } }
        internal static Bitmap flag_germany { get { return Blank(16); } }
        internal static Bitmap flag_great_britain { get { return Blank(16); } }
    }
}
