using System.Drawing;

namespace ZENTEFEN
{
    /// <summary>
    /// Fonts and colours of the user interface (set by UIHelpers.SetDefaultColors).
    /// </summary>
    public static class ESettings
    {
        /// <summary>
        /// Start values are the system fonts and colour, so these are usable before any settings
        /// are applied.
        /// </summary>
        public static Font defFont = SystemFonts.DefaultFont;
        public static Font dialogFont = SystemFonts.DialogFont;
        public static Color defBackColorTabPages = SystemColors.Control;
        public static bool settingsLoaded = false;
    }
}

namespace ZENTEFEN.Setting
{
}
