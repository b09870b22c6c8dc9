using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Loads the user interface texts of the current language (DBSettings.localeId) for ELoc.
    /// </summary>
    public static class LanguageHelper
    {
        /// <summary>
        /// Reads lang/&lt;localeId&gt;.txt beside the program (lines "key&lt;TAB&gt;text"). Without such a file
        /// the default (German) texts are used.
        /// </summary>
        public static void InitELocGet()
        {
            Dictionary<string, string> texts = new Dictionary<string, string>();
            string file = Path.Combine(Application.StartupPath, "lang", DBSettings.localeId + ".txt");
            if (File.Exists(file))
            {
                foreach (string line in File.ReadAllLines(file, Encoding.UTF8))
                {
                    int tab = line.IndexOf('\t');
                    // Lines without a tab, or starting with one (empty key), are skipped. A
                    // repeated key keeps its last text, and a literal \n becomes a line break.
                    if (tab > 0)
                        texts[line.Substring(0, tab)] = line.Substring(tab + 1).Replace("\\n", "\n");
                }
            }
            // This is also called with an empty dictionary when the file is missing.
            ELoc.SetTexts(texts);
        }
    }
}
