/*
 * Turns a WUFI material text file into an EMaterial and stores it in the materials database. This
 * runs interactively for one file, for every matching file of a folder, or directly through the
 * internal methods. ReadMaterialFile parses without touching the database and throws a
 * FormatException naming the line for anything it does not understand. Only a fully parsed
 * material reaches ImportMaterialFile. That method derives the external id from the file name and
 * either overwrites the entry with that id or creates a new entry in the given catalog. The
 * interactive methods turn exceptions into message boxes, while ImportFolder collects them per
 * file and goes on.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace ZENTEFEN.Database.Import.Wufi
{
    /// <summary>
    /// Import von WUFI-Baustoffen (hygrothermische Kennwerte) in einen Katalog der Baustoffdatenbank.
    /// <para>
    /// Eine Baustoffdatei ist eine Textdatei (UTF-8 oder ANSI) mit Zeilen "Schlüssel = Wert"; Kommentare beginnen
    /// mit ';' oder '#'. Zahlen mit Punkt oder Komma als Dezimaltrenner. Schlüssel (Groß-/Kleinschreibung egal):
    /// Name, Beschreibung, Rohdichte [kg/m³], Porositaet [m³/m³], Waermekapazitaet [J/(kgK)],
    /// Waermeleitfaehigkeit [W/(mK)] (trocken, 10 °C), Diffusionswiderstandszahl [-], Bezugswassergehalt [kg/m³]
    /// (w80), FreieWassersaettigung [kg/m³] (wf), Wasseraufnahmekoeffizient [kg/(m²√s)].
    /// Danach optional Tabellen der Feuchtefunktionen, je Abschnitt eine Zeile "x y":
    /// [Feuchtespeicherfunktion] (rel. Feuchte -> Wassergehalt), [FluessigtransportSaugen],
    /// [FluessigtransportWeiterverteilung] (Wassergehalt -> Koeffizient), [Waermeleitfaehigkeit]
    /// (Wassergehalt -> λ), [Diffusionswiderstandszahl] (rel. Feuchte -> μ).
    /// </para>
    /// Name und Rohdichte sind Pflicht. Die ExternalId "WUFI:&lt;Dateiname&gt;" verhindert doppelte Einträge:
    /// ein erneut importierter Baustoff wird aktualisiert.
    /// </summary>
    public static class WufiMaterialImport
    {
        internal const string FileFilter = "WUFI-Baustoffe (*.txt;*.wufi)|*.txt;*.wufi|Alle Dateien (*.*)|*.*";

        /// <summary>
        /// Maps section headers to the function ids of EstherMaterialData. Case is ignored, so
        /// "[feuchtespeicherfunktion]" is accepted too; a header not in this table aborts the file.
        /// </summary>
        private static readonly Dictionary<string, int> functionSections = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase)
        {
            { "Feuchtespeicherfunktion", EstherMaterialData.idFeuchtespeicherfunktion },
            { "FluessigtransportSaugen", EstherMaterialData.idFluessigtransportkoeffizientSaugen },
            { "FluessigtransportWeiterverteilung", EstherMaterialData.idFluessigtransportkoeffizientWeiterverteilung },
            { "Waermeleitfaehigkeit", EstherMaterialData.idWaermeleitfaehigkeit },
            { "Diffusionswiderstandszahl", EstherMaterialData.idWasserdampfdiffusionswiderstandszahl },
        };

        /// <summary>
        /// Fragt nach einer Baustoffdatei und importiert sie in den Katalog.
        /// </summary>
        /// <returns>der importierte Baustoff (mit dbId), null bei Abbruch oder Fehler</returns>
        public static EMaterial ImportOneMaterial(int catalogsId)
        {
            using (var ofd = new OpenFileDialog())
            {
                ofd.Title = ELoc.Get("DBModule.WufiImport.SelectFile", "WUFI-Baustoff importieren");
                ofd.Filter = FileFilter;
                // Cancelling returns null without importing, the same value a failed import
                // returns.
                if (ofd.ShowDialog() != DialogResult.OK)
                    return null;
                try
                {
                    return ImportMaterialFile(ofd.FileName, catalogsId);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(string.Format(ELoc.Get("DBModule.WufiImport.Error", "Der Baustoff konnte nicht importiert werden:\n{0}"), ex.Message),
                        ELoc.Get("DBModule.Error", "Fehler"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
            }
        }

        /// <summary>
        /// Fragt nach einem Ordner und importiert alle Baustoffdateien (*.txt, *.wufi) darin in den Katalog.
        /// </summary>
        public static void ImportAllMaterialsFromFolder(int catalogsId)
        {
            using (var fbd = new FolderBrowserDialog())
            {
                fbd.Description = ELoc.Get("DBModule.WufiImport.SelectFolder", "Ordner mit WUFI-Baustoffen auswählen");
                if (fbd.ShowDialog() != DialogResult.OK)
                    return;
                var errors = new StringBuilder();
                // Errors are collected per file, so one bad file does not stop the others from
                // being imported.
                int count = ImportFolder(fbd.SelectedPath, catalogsId, errors);
                string message = string.Format(ELoc.Get("DBModule.WufiImport.Imported", "{0} Baustoffe wurden importiert."), count);
                if (errors.Length > 0)
                    message += "\n\n" + ELoc.Get("DBModule.WufiImport.NotImported", "Nicht importiert:") + "\n" + errors;
                MessageBox.Show(message);
            }
        }

        internal static int ImportFolder(string folder, int catalogsId, StringBuilder errors)
        {
            int count = 0;
            var files = new List<string>(Directory.GetFiles(folder, "*.txt"));
            files.AddRange(Directory.GetFiles(folder, "*.wufi"));
            // Sorted so files are imported in a fixed order. This matters when two files share a
            // name without extension, e.g. Ziegel.txt and Ziegel.wufi: both get the external id
            // "WUFI:Ziegel", and Ziegel.wufi, sorted last, overwrites the entry written from
            // Ziegel.txt.
            files.Sort(StringComparer.OrdinalIgnoreCase);
            foreach (string file in files)
            {
                try
                {
                    ImportMaterialFile(file, catalogsId);
                    // Counted only after the import returned, so count is the number of files
                    // actually written.
                    count++;
                }
                catch (Exception ex)
                {
                    errors.AppendLine(Path.GetFileName(file) + ": " + ex.Message);
                }
            }
            return count;
        }

        /// <summary>
        /// Liest eine Baustoffdatei und schreibt den Baustoff in die Datenbank: neu in den Katalog, oder über den
        /// schon importierten Eintrag mit derselben ExternalId.
        /// </summary>
        internal static EMaterial ImportMaterialFile(string fileName, int catalogsId)
        {
            // Parsing comes first, so a file with an error throws here before anything is written
            // to the database.
            EMaterial material = ReadMaterialFile(fileName);
            // The extension is dropped, so the same file name re-imported with the other extension
            // or from another folder updates the same entry.
            material.externalId = "WUFI:" + Path.GetFileNameWithoutExtension(fileName);
            material.LangId = DBSettings.langId;

            // A material imported before keeps its dbId and is overwritten in place. catalogsId
            // only reaches AddNewEntryToDataBase, that is, only new entries.
            if (DBTools.HasEDBObjectWithExternalId(Entities.Materials, material.externalId))
            {
                material.dbId = DBTools.GetEDBObjectFromDB(Entities.Materials, material.externalId).dbId;
            }
            else
            {
                material.dbId = DBTools.FindFreeEntriesId(Entities.Materials);
                DBTools.AddNewEntryToDataBase(material.dbId, Entities.Materials, catalogsId);
            }
            DBTools.WriteMaterialToDB(material);
            return material;
        }

        internal static EMaterial ReadMaterialFile(string fileName)
        {
            var material = new EMaterial { isWufi = true, Wufi_Mat = true };
            // Stays 0 while "key = value" lines are read. After the first section header it holds
            // that section's id and never returns to 0, so every later data line must be an "x y"
            // pair. Example: "Rohdichte = 1800" after [Feuchtespeicherfunktion] splits into three
            // parts and is rejected.
            int functionId = 0;
            int lineNo = 0;
            // A rho of 0 cannot tell whether the key was given, so this flag records whether it
            // occurred at all.
            bool hasRho = false;
            foreach (string rawLine in File.ReadAllLines(fileName, DetectEncoding(fileName)))
            {
                // Counts every physical line, including blank and comment lines, so error messages
                // match the line numbers shown in an editor.
                lineNo++;
                string line = rawLine.Trim();
                if (line.Length == 0 || line.StartsWith(";") || line.StartsWith("#"))
                    continue;

                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    // Brackets are removed and the name trimmed, so "[ Waermeleitfaehigkeit ]"
                    // matches as well.
                    string section = line.Substring(1, line.Length - 2).Trim();
                    if (!functionSections.TryGetValue(section, out functionId))
                        throw new FormatException(string.Format("Zeile {0}: unbekannter Abschnitt [{1}]", lineNo, section));
                    continue;
                }

                if (functionId != 0)
                {
                    // Space, tab or ';' separate the pair, so "0.8;12.5" reads as 0.8 and 12.5. A
                    // trailing comment after the pair yields more than two parts and is rejected.
                    string[] xy = line.Split(new[] { ' ', '\t', ';' }, StringSplitOptions.RemoveEmptyEntries);
                    if (xy.Length != 2)
                        throw new FormatException(string.Format("Zeile {0}: zwei Zahlen erwartet", lineNo));
                    // Each pair is handed to EstherMaterialData for the current function, in file
                    // order.
                    material.EstherMaterialData.SetValue(functionId, ParseNumber(xy[0], lineNo), ParseNumber(xy[1], lineNo));
                    continue;
                }

                int eq = line.IndexOf('=');
                // Both -1 (no '=') and 0 (empty key) are rejected.
                if (eq <= 0)
                    throw new FormatException(string.Format("Zeile {0}: \"Schlüssel = Wert\" erwartet", lineNo));
                // Keys compare in lower case after trimming; a key given twice keeps its last
                // value.
                string key = line.Substring(0, eq).Trim().ToLowerInvariant();
                string value = line.Substring(eq + 1).Trim();
                switch (key)
                {
                    case "name":
                        material.name = value;
                        break;
                    case "beschreibung":
                        material.description = value;
                        break;
                    case "rohdichte":
                        material.rho = ParseNumber(value, lineNo);
                        hasRho = true;
                        break;
                    case "porositaet":
                        material.Porositaet = ParseNumber(value, lineNo);
                        break;
                    case "waermekapazitaet":
                        // Example: 850 in the file is stored as 0.85.
                        material.c = ParseNumber(value, lineNo) / 1000.0; // J/(kgK) -> kJ/(kgK) wie in der Datenbank
                        break;
                    case "waermeleitfaehigkeit":
                        // The single value fills both lambda and lambda_10.
                        material.lambda = material.lambda_10 = ParseNumber(value, lineNo);
                        break;
                    case "diffusionswiderstandszahl":
                        // One number fills mueWufi, mueMin and mueMax alike.
                        material.mueWufi = material.mueMin = material.mueMax = ParseNumber(value, lineNo);
                        break;
                    case "bezugswassergehalt":
                        material.w80 = ParseNumber(value, lineNo);
                        break;
                    case "freiewassersaettigung":
                        material.wf = ParseNumber(value, lineNo);
                        break;
                    case "wasseraufnahmekoeffizient":
                        material.A_Wert = ParseNumber(value, lineNo);
                        break;
                    default:
                        throw new FormatException(string.Format("Zeile {0}: unbekannter Kennwert \"{1}\"", lineNo, key));
                }
            }
            // A name line with an empty value counts as missing, just like no name line at all.
            if (string.IsNullOrEmpty(material.name))
                throw new FormatException("Der Name des Baustoffs fehlt.");
            if (!hasRho)
                throw new FormatException("Die Rohdichte des Baustoffs fehlt.");
            return material;
        }

        private static Encoding DetectEncoding(string fileName)
        {
            try
            {
                // The strict decoder throws on any byte sequence that is not valid UTF-8. Plain
                // ASCII files pass and read the same as UTF-8.
                new UTF8Encoding(false, true).GetString(File.ReadAllBytes(fileName));
                return Encoding.UTF8;
            }
            catch (DecoderFallbackException)
            {
                // Any file that is not valid UTF-8 is read as code page 1252.
                return Encoding.GetEncoding(1252); // ANSI (on Mono Encoding.Default is UTF-8)
            }
        }

        private static double ParseNumber(string text, int lineNo)
        {
            double value;
            // Both decimal separators work because commas become dots before an invariant parse:
            // "0,13" and "0.13" both give 0.13. Thousands separators are not allowed, so "1.234,5"
            // becomes "1.234.5" and fails.
            if (!double.TryParse(text.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out value))
                throw new FormatException(string.Format("Zeile {0}: \"{1}\" ist keine Zahl", lineNo, text));
            return value;
        }
    }
}
