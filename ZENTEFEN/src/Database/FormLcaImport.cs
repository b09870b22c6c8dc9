/*
 * Imports LCA data from semicolon-separated CSV files into three tables: LcaParameter,
 * LcaCategories and LcaParameter_UsagePeriods. Each section works the same way: choose a file,
 * optionally delete a catalog's existing rows, read the CSV into a form field, then write it. A
 * write button is enabled only when its Refresh method sees that field non-null after a read.
 * Parameter files come in two header layouts, one row per module (with "Name (de)") or one row per
 * product (with "Bezeichnung"); rows sharing a UUID are merged by summing their module values.
 * Writing parameters needs categories loaded from CSV or the database, unless categories and some
 * fields are copied from another catalog's rows with the same UUID.
 */
using ZENTEFEN.Database.Tools;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace ZENTEFEN.Database
{
    public partial class FormLcaImport : Form
    {
        /// <summary>
        /// Parameter items read by ReadCsv, keyed by trimmed UUID; null until a read succeeds and
        /// set back to null when a read fails, which disables the write button.
        /// </summary>
        Dictionary<string, LcaImportItem> items;
        /// <summary>
        /// Counts CSV rows that produced an item, including rows merged into an existing UUID, e.g.
        /// three module rows of one product give "1 Einträge aus 3 CSV-Zeilen".
        /// </summary>
        int itemsRead;
        /// <summary>
        /// Categories keyed by CategoryId, filled either from the category CSV or from the
        /// LcaCategories table; WriteItemToDB(LcaImportItem) resolves each item's three-level
        /// category path against these.
        /// </summary>
        Dictionary<string, LcaCategory> categories;
        /// <summary>
        /// Usage periods in file order; entries with the same UUID are kept separately.
        /// </summary>
        List<UsagePeriod> usagePeriods;

        /// <summary>
        /// Last heading row seen by GetLcaItem in the one-row-per-product layout; following rows
        /// take it as their main category until another heading row replaces it.
        /// </summary>
        string hauptkategorie;

        /// <summary>
        /// Setting textBoxCatalog.Text here fires its TextChanged handler, which is already wired,
        /// so the delete button starts enabled; the other-catalog inputs stay hidden until the
        /// checkbox is ticked.
        /// </summary>
        public FormLcaImport()
        {
            InitializeComponent();

            lblItemInfo.Text = "";
            lblCategoriesInfo.Text = "";
            lblUsagePeriodsInfo.Text = "";

            lblImportCatalog.Visible = tbImportCatalog.Visible = false;
            tbImportCatalog.Text = "OBD2020II";

            textBoxCatalog.Text = "RW2023";
        }

        #region methods read csv
        /// <summary>
        /// Builds a header-name-to-column map from the first line and turns each later line into an
        /// item via GetLcaItem. Any exception aborts the whole file, whether from a missing column,
        /// an unparsable number, an unknown module or conflicting duplicates. The message is shown
        /// and items becomes null, so nothing partial can be written.
        /// </summary>
        private void ReadCsv(string fileName)
        {
            string[] lines;
            string[] header;

            try
            {
                lines = File.ReadAllLines(fileName, Encoding.Default);
                // An empty file makes lines[0] throw, which lands in the catch below.
                header = lines[0].Split(';');

                Dictionary<string, int> headerIndex = new Dictionary<string, int>();
                // If a header name repeats, the later column wins because the indexer overwrites.
                for (int i = 0; i < header.Length; i++)
                {
                    headerIndex[header[i]] = i;
                }

                // Without a UUID column each row's UUID is looked up by name in another catalog,
                // so that catalog must be named. Returning here still runs the finally block, and
                // items keeps whatever an earlier read left.
                if (!headerIndex.ContainsKey("UUID") && (!cbImportCatalog.Checked || string.IsNullOrEmpty(tbImportCatalog.Text)))
                {
                    MessageBox.Show("Die Csv-Datei enthält keine Spalte \"UUID\". Damit eine entsprechende Zuweisung erfolgen kann, muss mittels \"Kategorien von anderem Katalog übernehmen\" ein weiterer Katalog angegeben werden.");
                    return;
                }

                // A fresh dictionary per read, so a second read replaces the previous result
                // instead of extending it.
                items = new Dictionary<string, LcaImportItem>();

                bool first = true;

                itemsRead = 0;

                foreach (string line in lines)
                {
                    if (first)
                    {
                        first = false;
                        continue;
                    }

                    var words = line.Split(';');

                    if (words == null || words.Length == 0)
                    {
                        continue;
                    }

                    // Null means the row yields no item: either a heading row in the
                    // one-row-per-product layout, or a name whose UUID lookup found zero or
                    // several matches. Such rows are not counted.
                    LcaImportItem item = GetLcaItem(words, headerIndex);

                    if (item == null)
                        continue;

                    itemsRead++;

                    string uuid = item.uuid;

                    // An item without a UUID cannot be keyed, so it aborts the read.
                    if (string.IsNullOrEmpty(uuid))
                    {
                        throw new Exception("uuid is empty");
                    }

                    // The first row of a UUID is stored as is; later rows with that UUID are
                    // folded into it.
                    if (!items.ContainsKey(uuid))
                    {
                        items.Add(uuid, item);
                    }
                    else
                    {
                        var item1 = items[uuid];

                        // Descriptive fields must agree across rows of one UUID; only module
                        // values may differ, and AddValues sums those. Example: rows A1 with GWP
                        // 2.0 and A3 with GWP 1.0 for one UUID leave GWP.a1_a2_a3 at 3.0.
                        if (!AreItemsEquivalent(item1, item))
                        {
                            throw new Exception("items don't match: uuid == " + uuid);
                        }

                        item1.AddValues(item);
                    }
                }
                MessageBox.Show("Die Datei wurde erfolgreich eingelesen.");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                items = null;
            }
            finally
            {
                // Runs on success, on failure and on the early return alike, keeping the label and
                // write button in step with items.
                RefreshItemInfo();
            }
        }
        #endregion

        #region methods refresh ui
        /// <summary>
        /// The only place tying the write button to items: it is enabled exactly when items is
        /// non-null, which btnWriteToDB_Click relies on.
        /// </summary>
        private void RefreshItemInfo()
        {
            if (items == null)
            {
                lblItemInfo.Text = "";
                btnWriteToDB.Enabled = false;
            }
            else
            {
                lblItemInfo.Text = items.Count.ToString() + " Einträge aus " + itemsRead.ToString() + " CSV-Zeilen";
                btnWriteToDB.Enabled = true;
            }
        }
        #endregion

        #region helper methods

        /// <summary>
        /// Absolute tolerance of 0.0001 regardless of magnitude: 1.00005 and 1.0 count as equal,
        /// 1.0002 and 1.0 do not.
        /// </summary>
        internal static bool AreClose(double d1, double d2)
        {
            return Math.Abs(d2 - d1) < 0.0001;
        }

        /// <summary>
        /// Compares every descriptive field of two rows with the same UUID. The GWP and PENRT
        /// module values are left out, since they differ between module rows and get summed. &amp;=
        /// evaluates every comparison rather than stopping at the first mismatch.
        /// </summary>
        bool AreItemsEquivalent(LcaImportItem item1, LcaImportItem item2)
        {
            bool isSameItem = (item1.uuid == item2.uuid);

            isSameItem &= (item1.name == item2.name);
            isSameItem &= (item1.categoryOriginal == item2.categoryOriginal);
            isSameItem &= item1.type == item2.type;
            isSameItem &= item1.referenceYear == item2.referenceYear;
            isSameItem &= item1.validUntil == item2.validUntil;
            isSameItem &= (item1.declarationOwner == item2.declarationOwner);
            isSameItem &= AreClose(item1.referenceValue, item2.referenceValue);
            isSameItem &= (item1.referenceUnit == item2.referenceUnit);
            isSameItem &= AreClose(item1.bulkDensity, item2.bulkDensity);
            isSameItem &= AreClose(item1.surfaceWeight, item2.surfaceWeight);
            isSameItem &= AreClose(item1.rawDensity, item2.rawDensity);
            isSameItem &= AreClose(item1.layerThickness, item2.layerThickness);
            isSameItem &= AreClose(item1.efficiency, item2.efficiency);
            isSameItem &= AreClose(item1.lengthMass, item2.lengthMass);
            isSameItem &= AreClose(item1.conversionFactor, item2.conversionFactor);

            return isSameItem;
        }

        /// <summary>
        /// Builds one item from a split row. A "Name (de)" header means one row per module, with
        /// descriptive columns plus a Modul, GWP and PENRT triple. Otherwise each row is one
        /// product with per-module columns and search words. Returns null for rows to be skipped.
        /// </summary>
        LcaImportItem GetLcaItem(string[] words, Dictionary<string, int> headerIndex)
        {
            #region helper methods

            // Parsing uses the current culture, so separators must match the machine's settings;
            // in a German culture "1.234,5" reads as 1234.5.
            CultureInfo cultureInfo = CultureInfo.CurrentCulture;

            // A header missing from the file throws KeyNotFoundException, and a row shorter than
            // the header throws IndexOutOfRangeException; either one aborts ReadCsv.
            string GetColumn(string col) => words[headerIndex[col]];

            // Blank cells become 0.0 instead of failing. NumberStyles.Any also accepts thousands
            // separators, currency symbols, exponents and parentheses.
            double GetDouble(string col)
            {
                string s = GetColumn(col);
                if (string.IsNullOrWhiteSpace(s))
                    return 0.0;
                double d;
                if (double.TryParse(s, System.Globalization.NumberStyles.Any, cultureInfo, out d))
                    return d;
                else
                    throw new FormatException("could not parse double: " + s);
            }

            // Same blank-to-zero rule for integer columns such as the reference year.
            int GetInt(string col)
            {
                string s = GetColumn(col);
                if (string.IsNullOrWhiteSpace(s))
                    return 0;
                int i;
                if (int.TryParse(s, System.Globalization.NumberStyles.Any, cultureInfo, out i))
                    return i;
                else
                    throw new FormatException("could not parse int: " + s);
            }

            #endregion

            LcaImportItem item = new LcaImportItem();

            // The name is needed before the UUID, because without a UUID column the name is the
            // lookup key.
            if (headerIndex.ContainsKey("Name (de)"))
                item.name = GetColumn("Name (de)");
            else
                item.name = GetColumn("Bezeichnung");

            if (headerIndex.ContainsKey("UUID"))
                item.uuid = GetColumn("UUID");
            else
            {
                // The lookup reads strDatabaseMain, not strDatabase used for writing, and matches
                // the name exactly within the other catalog's DataSource.
                string dataSourceDB = tbImportCatalog.Text.ConvertToDBString();

                DataTable dt = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, "SELECT DISTINCT UUID FROM LcaParameter WHERE Name = " + item.name.ConvertToDBString() + " AND DataSource = " + dataSourceDB, false);

                // Exactly one distinct UUID is required. Zero or several shows a message for this
                // row and skips it without stopping the read.
                if (dt.Rows.Count == 0 || dt.Rows.Count > 1)
                {
                    MessageBox.Show("Für den LcaParameter \"" + item.name + "\" wurde keine bzw. mehr als eine UUID gefunden.");
                    return null;
                }

                item.uuid = dt.Rows[0]["UUID"].ToString();
            }

            if (headerIndex.ContainsKey("Name (de)"))
            {
                // OBD2020II
                item.name = GetColumn("Name (de)");
                item.categoryOriginal = GetColumn("Kategorie (original)");
                item.type = GetColumn("Typ");

                item.referenceYear = GetInt("Referenzjahr");
                item.validUntil = GetInt("Gueltig bis");
                item.declarationOwner = GetColumn("Declaration owner");
                item.referenceValue = GetDouble("Bezugsgroesse");
                item.referenceUnit = GetColumn("Bezugseinheit");

                item.bulkDensity = GetDouble("Schuettdichte (kg/m3)");
                item.surfaceWeight = GetDouble("Flaechengewicht (kg/m2)");
                item.rawDensity = GetDouble("Rohdichte (kg/m3)");
                item.layerThickness = GetDouble("Schichtdicke (m)");
                item.efficiency = GetDouble("Ergiebigkeit (m2)");
                item.lengthMass = GetDouble("Laengengewicht (kg/m)");
                item.conversionFactor = GetDouble("Umrechungsfaktor auf 1kg");

                var module = GetColumn("Modul");
                double gwp = GetDouble("GWP");
                double penrt = GetDouble("PENRT");

                // Only modules with a target field keep their values, and A1, A2, A3 and A1-A3 all
                // write into a1_a2_a3. Each row assigns rather than adds, so summing across rows
                // happens in ReadCsv. The other listed modules are accepted and dropped.
                switch (module)
                {

                    case "A1-A3":
                    case "A1":
                    case "A2":
                    case "A3":
                        item.GWP.a1_a2_a3 = gwp;
                        item.PENRT.a1_a2_a3 = penrt;
                        break;
                    case "D":
                        item.GWP.d = gwp;
                        item.PENRT.d = penrt;
                        break;
                    case "A4":
                        break;
                    case "A5":
                        break;
                    case "C1":
                        break;
                    case "C2":
                        break;
                    case "C3":
                        item.GWP.c3 = gwp;
                        item.PENRT.c3 = penrt;
                        break;
                    case "C4":
                        item.GWP.c4 = gwp;
                        item.PENRT.c4 = penrt;
                        break;
                    case "B1":
                        break;
                    case "B2":
                        break;
                    case "B3":
                        break;
                    case "B4":
                        item.GWP.b4 = gwp;
                        item.PENRT.b4 = penrt;
                        break;
                    case "B5":
                        break;
                    case "B6":
                        item.GWP.b6 = gwp;
                        item.PENRT.b6 = penrt;
                        break;
                    case "B7":
                        break;
                    default:
                        // An unlisted module name aborts the entire read; the exception carries
                        // the module text as its parameter name.
                        throw new ArgumentOutOfRangeException(module);
                }
            }
            else
            {
                // In the one-row-per-product layout a row with an empty UUID cell is a heading:
                // its text becomes the main category for the rows below it, and the row itself
                // yields no item. Rows therefore have to appear below their heading.
                if (string.IsNullOrEmpty(item.uuid))
                {
                    this.hauptkategorie = GetColumn("Bezeichnung");
                    return null;
                }

                //RW2023
                item.name = GetColumn("Bezeichnung");
                // This layout has no Modul column, since each module has its own column. B4, B6,
                // type, reference year and the category path keep their defaults.
                item.referenceValue = GetDouble("Gewicht");
                item.referenceUnit = GetColumn("Einheit");
                item.surfaceWeight = GetDouble("Flächengewicht");
                item.rawDensity = GetDouble("Rohdichte");
                item.lengthMass = GetDouble("Längengewicht");
                item.conversionFactor = GetDouble("Umrechnungsfaktor");

                item.PENRT.a1_a2_a3 = GetDouble("PENRT A1-A3");
                item.PENRT.c3 = GetDouble("PENRT C3");
                item.PENRT.c4 = GetDouble("PENRT C4");
                // The D1 column feeds the same D field that the per-module layout fills from
                // module "D".
                item.PENRT.d = GetDouble("PENRT D1");

                item.GWP.a1_a2_a3 = GetDouble("GWP A1-A3");
                item.GWP.c3 = GetDouble("GWP C3");
                item.GWP.c4 = GetDouble("GWP C4");
                item.GWP.d = GetDouble("GWP D1");

                item.suchwort1 = GetColumn("Suchwort 1");
                item.suchwort2 = GetColumn("Suchwort 2");
                item.suchwort3 = GetColumn("Suchwort 3");

                // A row that comes before any heading gets an empty main category.
                item.hauptkategorie = hauptkategorie ?? "";
            }

            return item;
        }
        #endregion

        #region csv import stuff

        /// <summary>
        /// Setting CsvFileName fires the text box's TextChanged, which enables reading if the file
        /// exists. The catalog name comes from the file name only when the box is empty, which the
        /// constructor's preset prevents until the user clears it.
        /// </summary>
        private void btnChooseCsvFile_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                CsvFileName = openFileDialog1.FileName;
                if (String.IsNullOrEmpty(textBoxCatalog.Text))
                {
                    textBoxCatalog.Text = Path.GetFileNameWithoutExtension(CsvFileName);
                }
            }
        }

        /// <summary>
        /// Counts the catalog's rows first so the confirmation can show the number; nothing is
        /// deleted on No or when the catalog has no rows.
        /// </summary>
        private void btnDeleteEntries_Click(object sender, EventArgs e)
        {
            DataTable dt = DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT * FROM LcaParameter WHERE DataSource = " + CatalogName.ConvertToDBString(), true);
            int numRecords = dt.Rows.Count;
            if (numRecords == 0)
            {
                MessageBox.Show("Der Katalog \"" + CatalogName + "\" beinhaltet keine Einträge.");
                return;
            }
            if (MessageBox.Show("Möchten Sie die vorhandenen " + numRecords.ToString() + " Einträge des Katalogs \"" + CatalogName + "\" aus der Datenbank entfernen?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, "DELETE FROM LcaParameter WHERE DataSource = " + CatalogName.ConvertToDBString());
            }
        }

        /// <summary>
        /// Wrappers over the text boxes; assigning them fires the matching TextChanged handlers and
        /// so updates button states.
        /// </summary>
        public string CatalogName
        {
            get { return textBoxCatalog.Text; }
            set { textBoxCatalog.Text = value; }
        }

        public string CsvFileName
        {
            get { return textBoxFileName.Text; }
            set { textBoxFileName.Text = value; }
        }

        public string CatCsvFileName
        {
            get { return textBoxCatFileName.Text; }
            set { textBoxCatFileName.Text = value; }
        }

        public string UsagePeriodsCsvFileName
        {
            get { return textBoxUsagePeriodsFileName.Text; }
            set { textBoxUsagePeriodsFileName.Text = value; }
        }

        public string UsagePeriodsCatalogName
        {
            get { return textBoxCatalogUsagePeriods.Text; }
            set { textBoxCatalogUsagePeriods.Text = value; }
        }

        /// <summary>
        /// Deleting requires a non-blank catalog name.
        /// </summary>
        private void textBoxCatalog_TextChanged(object sender, EventArgs e)
        {
            btnDeleteEntries.Enabled = !(string.IsNullOrWhiteSpace(CatalogName));
        }

        private void btnReadCsv_Click(object sender, EventArgs e)
        {
            ReadCsv(CsvFileName);
        }

        private void textBoxFileName_TextChanged(object sender, EventArgs e)
        {
            // Existence is checked only when the text changes; if the file is gone by the time of
            // the read, File.ReadAllLines throws inside ReadCsv's catch.
            btnReadCsv.Enabled = File.Exists(CsvFileName);
        }

        /// <summary>
        /// Writes every item and tallies the results. items is non-null here because
        /// RefreshItemInfo enables this button only after a successful read. An item counts as
        /// failed when its category cannot be resolved or its INSERT throws.
        /// </summary>
        private void btnWriteToDB_Click(object sender, EventArgs e)
        {
            // With the other-catalog option ticked, that catalog's name is needed to copy
            // categories from it.
            if (UseCategoryFromDifferentCatalog && string.IsNullOrWhiteSpace(tbImportCatalog.Text))
            {
                MessageBox.Show("Es wurde kein Katalog angegeben, aus welchem die Kategorien übernommen werden sollen.");
                return;
            }

            int numWritten = 0;
            int numErros = 0;

            foreach (LcaImportItem item in items.Values)
            {
                if (WriteItemToDB(item))
                    numWritten++;
                else
                    numErros++;
            }

            string s = numWritten.ToString() + " Einträge wurde erfolgreich in die Datenbank geschrieben.";
            MessageBoxIcon icon;

            if (numErros == 0)
            {
                s += " Es traten keine Fehler auf.";
                icon = MessageBoxIcon.Information;
            }
            else
            {
                s += " Bei " + numErros.ToString() + " Einträgen sind dabei Fehler aufgetreten.";
                // The Hand icon signals that at least one item failed.
                icon = MessageBoxIcon.Hand;
            }

            MessageBox.Show(s, "", MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Resolves the category, and with the other-catalog option several descriptive fields,
        /// then runs one INSERT into the catalog named in the text box. Returns false instead of
        /// throwing when resolution or the insert fails.
        /// </summary>
        bool WriteItemToDB(LcaImportItem item)
        {
            // Without loaded categories and without the other-catalog option no category can be
            // resolved, so every item fails here.
            if ((categories == null || categories.Count == 0) && !UseCategoryFromDifferentCatalog)
                return false;

            string conn = DBSettings.strDatabase;

            int cat1Id = 0;
            int cat2Id = 0;
            int cat3Id = 0;

            if (!UseCategoryFromDifferentCatalog)
            {
                // categoryOriginal holds three quoted names joined by "' / '", e.g. "'A' / 'B' /
                // 'C'". Splitting leaves "'A", "B" and "C'", and the trims strip the outer quotes
                // to A, B and C.
                var words = item.categoryOriginal.Split(new string[] { "' / '" }, StringSplitOptions.None);

                string cat1 = words[0].Trim().Trim('\'');
                string cat2 = words[1].Trim().Trim('\'');
                string cat3 = words[2].Trim().Trim('\'');

                // Each level is found by name and level and narrowed by its parents' ids, so equal
                // names under different parents resolve separately; the first match wins.
                LcaCategory category1 = categories.Values.FirstOrDefault(cat => cat.name == cat1 && cat.level == 1);

                if (category1 == null)
                {
                    MessageBox.Show("Kategorie \"" + cat1 + "\" wurde nicht gefunden. Der Eintrag \"" + item.name + "\" (uuid=" + item.uuid + ") wird ignoriert.");
                    return false;
                }

                cat1Id = category1.id1;

                LcaCategory category2 = categories.Values.FirstOrDefault(cat => cat.name == cat2 && cat.id1 == cat1Id && cat.level == 2);

                if (category2 == null)
                {
                    MessageBox.Show("Kategorie \"" + cat2 + "\" wurde nicht gefunden. Der Eintrag \"" + item.name + "\" (uuid=" + item.uuid + ") wird ignoriert.");
                    return false;
                }

                cat2Id = category2.id2;

                LcaCategory category3 = categories.Values.FirstOrDefault(cat => cat.name == cat3 && cat.id1 == cat1Id && cat.id2 == cat2Id && cat.level == 3);

                if (category3 == null)
                {
                    MessageBox.Show("Kategorie \"" + cat3 + "\" wurde nicht gefunden. Der Eintrag \"" + item.name + "\" (uuid=" + item.uuid + ") wird ignoriert.");
                    return false;
                }

                cat3Id = category3.id3;
            }

            string type;

            // The dataset type text maps case-insensitively to a one-letter code, e.g. "Generic
            // Dataset" becomes "G"; an unknown or missing type gives an empty code.
            switch ((item.type ?? "").ToLowerInvariant())
            {
                case "average dataset":
                    type = "A";
                    break;
                case "specific dataset":
                    type = "S";
                    break;
                case "representative dataset":
                    type = "R";
                    break;
                case "generic dataset":
                    type = "G";
                    break;
                default:
                    type = "";
                    break;
            }

            int element = 0;
            string suchwort1, suchwort2, suchwort3, hauptkategorie;
            string uuid = item.uuid.ConvertToDBString();
            string dataSource = CatalogName.ConvertToDBString();
            string name = item.name.ConvertToDBString();
            string categoryId;

            // Copies category, type and several descriptive fields from the row with the same UUID
            // in the other catalog, overwriting the item's own values. These assignments change
            // the object stored in items, so they persist for any later write.
            if (UseCategoryFromDifferentCatalog && !string.IsNullOrWhiteSpace(tbImportCatalog.Text))
            {
                try
                {
                    string dataSourceDB = tbImportCatalog.Text.ConvertToDBString();

                    DataTable dt = DatabaseTools.GetDataTable(conn, "SELECT * FROM LcaParameter WHERE UUID = " + uuid + " AND DataSource = " + dataSourceDB, false);
                    // If no row matches, Rows[0] throws; a DBNull in a converted column also
                    // throws. Either way the category becomes empty, while fields assigned before
                    // the failure keep their copied values.
                    categoryId = dt.Rows[0]["CategoryId"].ToString();
                    type = dt.Rows[0]["TypeId"].ToString();

                    item.referenceYear = Convert.ToInt32(dt.Rows[0]["Referenzjahr"]);
                    item.validUntil = Convert.ToInt32(dt.Rows[0]["Gueltig_bis"]);
                    item.declarationOwner = dt.Rows[0]["DeclarationOwner"].ToString();
                    item.bulkDensity = Convert.ToDouble(dt.Rows[0]["Schuettdichte"]);
                    item.layerThickness = Convert.ToDouble(dt.Rows[0]["Schichtdicke"]);
                    item.efficiency = Convert.ToDouble(dt.Rows[0]["Ergiebigkeit"]);
                }
                catch (Exception)
                {
                    categoryId = string.Empty;
                }

                categoryId = categoryId.ConvertToDBString();
            }
            else
            {
                // Builds a dotted id from the resolved levels; only the third level is padded to
                // two digits, so ids 1, 2 and 5 give "1.2.05". Zero ids at the end shorten the id.
                if (cat1Id > 0 && cat2Id > 0 && cat3Id > 0)
                {
                    categoryId = (string.Format("{0}.{1}.{2:00}", cat1Id, cat2Id, cat3Id)).ConvertToDBString();
                }
                else if (cat1Id > 0 && cat2Id > 0)
                {
                    categoryId = (string.Format("{0}.{1}", cat1Id, cat2Id)).ConvertToDBString();
                }
                else if (cat1Id > 0)
                {
                    categoryId = (string.Format("{0}", cat1Id)).ConvertToDBString();
                }
                else
                {
                    categoryId = ("").ConvertToDBString();
                }
            }

            // Every value goes through ConvertToDBString before being spliced into the SQL text.
            string typeId = type.ConvertToDBString();
            string declarationOwner = item.declarationOwner.ConvertToDBString();
            string elementId = element.ConvertToDBString();
            string referenceYear = item.referenceYear.ConvertToDBString();
            string validUntil = item.validUntil.ConvertToDBString();
            string bezugsgroesse = item.referenceValue.ConvertToDBString();
            string bezugseinheit = item.referenceUnit.ConvertToDBString();

            string schuettdichte = item.bulkDensity.ConvertToDBString();
            string flaechengewicht = item.surfaceWeight.ConvertToDBString();
            string rohdichte = item.rawDensity.ConvertToDBString();
            string schichtdicke = item.layerThickness.ConvertToDBString();
            string ergiebigkeit = item.efficiency.ConvertToDBString();
            string laengengewicht = item.lengthMass.ConvertToDBString();
            string conversionFactor = item.conversionFactor.ConvertToDBString();

            // production
            string gwpA13 = item.GWP.a1_a2_a3.ConvertToDBString();
            string penrtA13 = item.PENRT.a1_a2_a3.ConvertToDBString();

            // replacement
            string gwpB4 = item.GWP.b4.ConvertToDBString();
            string penrtB4 = item.PENRT.b4.ConvertToDBString();

            string gwpB6 = item.GWP.b6.ConvertToDBString();
            string penrtB6 = item.PENRT.b6.ConvertToDBString();

            // recycling preparation
            string gwpC3 = item.GWP.c3.ConvertToDBString();
            string penrtC3 = item.PENRT.c3.ConvertToDBString();

            // landfilling
            string gwpC4 = item.GWP.c4.ConvertToDBString();
            string penrtC4 = item.PENRT.c4.ConvertToDBString();

            string gwpD = item.GWP.d.ConvertToDBString();
            string penrtD = item.PENRT.d.ConvertToDBString();

            suchwort1 = (item.suchwort1 ?? "").ConvertToDBString();
            suchwort2 = (item.suchwort2 ?? "").ConvertToDBString();
            suchwort3 = (item.suchwort3 ?? "").ConvertToDBString();

            hauptkategorie = (item.hauptkategorie ?? "").ConvertToDBString();

            // The column list and the VALUES list must stay in the same order, with 33 entries
            // each; a new column needs its value at the same position.
            string query = "INSERT INTO LcaParameter "
                + "(UUID, DataSource, Name, CategoryId, TypeId, DeclarationOwner, Referenzjahr, Gueltig_bis, Bezugsgroesse, Bezugseinheit, Schuettdichte, Flaechengewicht, Rohdichte, Schichtdicke, Ergiebigkeit, Laengengewicht, Umrechungsfaktor, "
                + "GWP_A1_3, PENRT_A1_3, GWP_B4, PENRT_B4, GWP_B6, PENRT_B6, GWP_C3, PENRT_C3, GWP_C4, PENRT_C4, GWP_D, PENRT_D, Suchwort1, Suchwort2, Suchwort3, Hauptkategorie) "
                + "VALUES ( " + uuid + ", "
                + dataSource + ", "
                + name + ", "
                + categoryId + ", "
                + typeId + ", "
                + declarationOwner + ", "
                + referenceYear + ", "
                + validUntil + ", "
                + bezugsgroesse + ", "
                + bezugseinheit + ", "
                + schuettdichte + ", "
                + flaechengewicht + ", "
                + rohdichte + ", "
                + schichtdicke + ", "
                + ergiebigkeit + ", "
                + laengengewicht + ", "
                + conversionFactor + ", "
                + gwpA13 + ", "
                + penrtA13 + ", "
                + gwpB4 + ", "
                + penrtB4 + ", "
                + gwpB6 + ", "
                + penrtB6 + ", "
                + gwpC3 + ", "
                + penrtC3 + ", "
                + gwpC4 + ", "
                + penrtC4 + ", "
                + gwpD + ", "
                + penrtD + ", "
                + suchwort1 + ", "
                + suchwort2 + ", "
                + suchwort3 + ", "
                + hauptkategorie + ")";

            // Any database error is caught and shows only as the false result, which the caller
            // counts.
            try
            {
                DatabaseTools.DBExecuteNonQuery(conn, false, query);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the checkbox state live at each use.
        /// </summary>
        bool UseCategoryFromDifferentCatalog
        {
            get { return cbImportCatalog.Checked; }
        }

        #endregion csv import stuff

        #region csv categories import stuff

        private void textBoxCatFileName_TextChanged(object sender, EventArgs e)
        {
            btnReadCatCsv.Enabled = File.Exists(CatCsvFileName);
        }

        /// <summary>
        /// Setting CatCsvFileName enables the read button through TextChanged when the file exists.
        /// </summary>
        private void btnChooseCatCsvFile_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                CatCsvFileName = openFileDialog1.FileName;
            }
        }

        /// <summary>
        /// Uses the same header-map scheme as ReadCsv for a file with Kategorie, Name and Ebene
        /// columns. Each CategoryId must be non-empty and unique, otherwise the read aborts and
        /// categories becomes null.
        /// </summary>
        private void ReadCatCsv(string fileName)
        {
            string[] lines;
            string[] header;

            try
            {
                lines = File.ReadAllLines(fileName, Encoding.Default);
                header = lines[0].Split(';');

                Dictionary<string, int> headerIndex = new Dictionary<string, int>();
                for (int i = 0; i < header.Length; i++)
                {
                    headerIndex[header[i]] = i;
                }

                categories = new Dictionary<string, LcaCategory>();

                bool first = true;

                foreach (string line in lines)
                {
                    if (first)
                    {
                        first = false;
                        continue;
                    }

                    var words = line.Split(';');

                    if (words == null || words.Length == 0)
                    {
                        continue;
                    }

                    LcaCategory category = GetLcaCategory(words, headerIndex);

                    string catId = category.catId;

                    if (string.IsNullOrEmpty(catId))
                    {
                        throw new Exception("catId is empty");
                    }

                    // Unlike parameter rows, repeated categories are not merged.
                    if (!categories.ContainsKey(catId))
                    {
                        categories.Add(catId, category);
                    }
                    else
                    {
                        throw new Exception("category " + catId + " exists more than once");
                    }
                }
                MessageBox.Show("Die Datei wurde erfolgreich eingelesen.");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                categories = null;
            }
            finally
            {
                RefreshCategoryInfo();
            }
        }

        #endregion csv import stuff

        #region methods refresh ui
        /// <summary>
        /// Enables category writing whenever categories is non-null, whether it came from the CSV
        /// or from the database via button1_Click.
        /// </summary>
        private void RefreshCategoryInfo()
        {
            if (categories == null)
            {
                lblCategoriesInfo.Text = "";
                btnWriteCatToDB.Enabled = false;
            }
            else
            {
                lblCategoriesInfo.Text = categories.Count.ToString() + " Einträge";
                btnWriteCatToDB.Enabled = true;
            }
        }
        #endregion

        /// <summary>
        /// Never returns null: missing columns throw, and an empty Ebene becomes level 0.
        /// </summary>
        private LcaCategory GetLcaCategory(string[] words, Dictionary<string, int> headerIndex)
        {
            #region helper methods

            CultureInfo cultureInfo = CultureInfo.CurrentCulture;

            string GetColumn(string col) => words[headerIndex[col]];

            int GetInt(string col)
            {
                string s = GetColumn(col);
                if (string.IsNullOrWhiteSpace(s))
                    return 0;
                int i;
                if (int.TryParse(s, System.Globalization.NumberStyles.Any, cultureInfo, out i))
                    return i;
                throw new FormatException("could not parse int: " + s);
            }

            #endregion

            var cat = new LcaCategory();
            cat.catId = GetColumn("Kategorie");
            cat.name = GetColumn("Name");
            cat.level = GetInt("Ebene");

            return cat;
        }

        private void btnReadCatCsv_Click(object sender, EventArgs e)
        {
            ReadCatCsv(CatCsvFileName);
        }

        /// <summary>
        /// Relies on categories being non-null, which RefreshCategoryInfo ensures by enabling this
        /// button only then.
        /// </summary>
        private void btnWriteCatToDB_Click(object sender, EventArgs e)
        {
            int numWritten = 0;
            int numErros = 0;

            foreach (LcaCategory item in categories.Values)
            {
                if (WriteItemToDB(item))
                    numWritten++;
                else
                    numErros++;
            }

            string s = numWritten.ToString() + " Kategorien wurde erfolgreich in die Datenbank geschrieben.";
            MessageBoxIcon icon;

            if (numErros == 0)
            {
                s += " Es traten keine Fehler auf.";
                icon = MessageBoxIcon.Information;
            }
            else
            {
                s += " Bei " + numErros.ToString() + " Kategorien sind dabei Fehler aufgetreten.";
                icon = MessageBoxIcon.Hand;
            }

            MessageBox.Show(s, "", MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Overload for categories that inserts CategoryId, Name and Level and reports any database
        /// error as false.
        /// </summary>
        bool WriteItemToDB(LcaCategory category)
        {
            string conn = DBSettings.strDatabase;

            string catId = category.catId.ConvertToDBString();
            string name = category.name.ConvertToDBString();
            string level = category.level.ConvertToDBString();

            string query = $"INSERT INTO LcaCategories (CategoryId, Name, Level) VALUES ( {catId}, {name}, {level})";

            try
            {
                DatabaseTools.DBExecuteNonQuery(conn, false, query);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Replaces categories with the rows of LcaCategories, so parameter items can be written
        /// without reading the category CSV. A repeated CategoryId makes Add throw, which leaves
        /// categories null.
        /// </summary>
        private void button1_Click(object sender, EventArgs e)
        {
            try
            {
                DataTable dt = DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT * FROM LcaCategories", false);

                categories = new Dictionary<string, LcaCategory>();

                foreach (DataRow row in dt.Rows)
                {
                    var item = new LcaCategory();

                    item.catId = row["CategoryId"].ToString();
                    item.name = row["Name"].ToString();
                    item.level = Convert.ToInt32(row["Level"]);

                    categories.Add(item.catId, item);
                }

                MessageBox.Show("Es wurden " + categories.Count.ToString() + " Kategorien eingelesen.");
            }
            catch (Exception ex)
            {
                MessageBox.Show("Beim Einlesen der Kategorien trat ein Fehler auf:\n\n" + ex.Message);
                categories = null;
            }
            finally
            {
                RefreshCategoryInfo();
            }
        }

        /// <summary>
        /// Removes all categories regardless of catalog, after confirming with the current count.
        /// </summary>
        private void btnDeleteCatEntries_Click(object sender, EventArgs e)
        {
            DataTable dt = DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT * FROM LcaCategories", true);
            int numRecords = dt.Rows.Count;
            if (numRecords == 0)
            {
                MessageBox.Show("In der Datenbank sind keine Kategorien vorhanden.");
                return;
            }

            if (MessageBox.Show("Möchten Sie die vorhandenen " + numRecords.ToString() + " Kategorien aus der Datenbank entfernen?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, "DELETE FROM LcaCategories");
            }
        }

        /// <summary>
        /// Shows the catalog-name box only while the option is ticked; hiding it keeps its text.
        /// </summary>
        private void cbImportCatalog_CheckedChanged(object sender, EventArgs e)
        {
            lblImportCatalog.Visible = tbImportCatalog.Visible = UseCategoryFromDifferentCatalog;
        }

        #region methods import usage periods csv

        private void btnChooseCsvFileUsagePeriods_Click(object sender, EventArgs e)
        {
            if (openFileDialog1.ShowDialog() == DialogResult.OK)
            {
                UsagePeriodsCsvFileName = openFileDialog1.FileName;
            }
        }

        /// <summary>
        /// Same count, confirm and delete sequence as for parameters, scoped to the usage-period
        /// catalog name.
        /// </summary>
        private void btnDeleteUsagePeriods_Click(object sender, EventArgs e)
        {
            DataTable dt = DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT * FROM LcaParameter_UsagePeriods WHERE DataSource = " + UsagePeriodsCatalogName.ConvertToDBString(), true);
            int numRecords = dt.Rows.Count;
            if (numRecords == 0)
            {
                MessageBox.Show("Der Katalog \"" + UsagePeriodsCatalogName + "\" beinhaltet keine Einträge.");
                return;
            }
            if (MessageBox.Show("Möchten Sie die vorhandenen " + numRecords.ToString() + " Einträge des Katalogs \"" + UsagePeriodsCatalogName + "\" aus der Datenbank entfernen?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, "DELETE FROM LcaParameter_UsagePeriods WHERE DataSource = " + UsagePeriodsCatalogName.ConvertToDBString());
            }
        }

        private void btnReadCsvUsagePeriods_Click(object sender, EventArgs e)
        {
            ReadUsagePeriodsCsv(UsagePeriodsCsvFileName);
        }

        /// <summary>
        /// Reads the UUID, usage period and comment columns from a row, trying the usage column
        /// under two header spellings.
        /// </summary>
        UsagePeriod GetUsagePeriod(string[] words, Dictionary<string, int> headerIndex)
        {
            #region helper methods

            CultureInfo cultureInfo = CultureInfo.CurrentCulture;

            string GetColumn(string col) => words[headerIndex[col]];

            int GetInt(string col)
            {
                string s = GetColumn(col);
                if (string.IsNullOrWhiteSpace(s))
                    return 0;
                    int i;
                if (int.TryParse(s, System.Globalization.NumberStyles.Any, cultureInfo, out i))
                    return i;
                else
                    throw new FormatException("could not parse int: " + s);
            }

            #endregion

            UsagePeriod up = new UsagePeriod();

            up.uuid = GetColumn("UUID");
            // Any failure of the first spelling, a missing header or an unparsable number,
            // triggers the second; if that also fails, the exception aborts the read.
            try
            {
                up.usagePeriod = GetInt("Nutzungsdauer (eLCA )");
            }
            catch (Exception)
            {
                up.usagePeriod = GetInt("Nutzungsdauer ( eLCA )");
            }
            up.comment = GetColumn("Baustoffe Datensatz");

            return up;
        }

        /// <summary>
        /// Same read-all scheme, but header names are trimmed and rows shorter than the header or
        /// with an empty first cell are skipped. Entries go into a list in file order without
        /// merging.
        /// </summary>
        private void ReadUsagePeriodsCsv(string fileName)
        {
            string[] lines;
            string[] header;

            try
            {
                lines = File.ReadAllLines(fileName, Encoding.Default);
                header = lines[0].Split(';');

                Dictionary<string, int> headerIndex = new Dictionary<string, int>();
                for (int i = 0; i < header.Length; i++)
                {
                    // Trimming lets headers with stray outer spaces match; inner spaces still
                    // matter, hence the two spellings in GetUsagePeriod.
                    header[i] = header[i].Trim();
                    headerIndex[header[i]] = i;
                }

                usagePeriods = new List<UsagePeriod>();

                bool first = true;

                itemsRead = 0;

                foreach (string line in lines)
                {
                    if (first)
                    {
                        first = false;
                        continue;
                    }

                    var words = line.Split(';');

                    if (words == null || words.Length < headerIndex.Count || string.IsNullOrEmpty(words[0]))
                    {
                        continue;
                    }

                    UsagePeriod item = GetUsagePeriod(words, headerIndex);

                    // The catalog name is taken at read time; changing the box afterwards does not
                    // alter entries already read.
                    item.datasource = UsagePeriodsCatalogName;

                    itemsRead++;

                    string uuid = item.uuid;

                    if (string.IsNullOrEmpty(uuid))
                    {
                        throw new Exception("uuid is empty");
                    }

                    usagePeriods.Add(item);
                }
                MessageBox.Show("Die Datei wurde erfolgreich eingelesen.");
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                usagePeriods = null;
            }
            finally
            {
                RefreshUsagePeriodsInfo();
            }
        }

        private void RefreshUsagePeriodsInfo()
        {
            if (usagePeriods == null)
            {
                lblUsagePeriodsInfo.Text = "";
                btnWriteUsagePeriodsToDB.Enabled = false;
            }
            else
            {
                lblUsagePeriodsInfo.Text = usagePeriods.Count.ToString() + " Nutzungsdauern";
                btnWriteUsagePeriodsToDB.Enabled = true;
            }
        }

        /// <summary>
        /// Inserts one usage period and reports a database error as false.
        /// </summary>
        bool WriteUsagePeriodToDB(UsagePeriod usagePeriod)
        {
            string conn = DBSettings.strDatabase;

            string uuid = usagePeriod.uuid.ConvertToDBString();
            string dataSource = usagePeriod.datasource.ConvertToDBString();
            string usageTime = usagePeriod.usagePeriod.ConvertToDBString();
            string comment = usagePeriod.comment.ConvertToDBString();

            string query = "INSERT INTO LcaParameter_UsagePeriods (UUID, DataSource, UsagePeriod, Comment) VALUES ( " + uuid + ", " + dataSource + ", " + usageTime + ", " + comment + ")";

            try
            {
                DatabaseTools.DBExecuteNonQuery(conn, false, query);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion methods import usage periods csv

        /// <summary>
        /// Relies on usagePeriods being non-null, which RefreshUsagePeriodsInfo ensures by enabling
        /// this button only then.
        /// </summary>
        private void btnWriteUsagePeriodsToDB_Click(object sender, EventArgs e)
        {
            int numWritten = 0;
            int numErros = 0;

            foreach (var item in usagePeriods)
            {
                if (WriteUsagePeriodToDB(item))
                    numWritten++;
                else
                    numErros++;
            }

            string s = numWritten.ToString() + " Nutzungsdauern wurde erfolgreich in die Datenbank geschrieben.";
            MessageBoxIcon icon;

            if (numErros == 0)
            {
                s += " Es traten keine Fehler auf.";
                icon = MessageBoxIcon.Information;
            }
            else
            {
                s += " Bei " + numErros.ToString() + " Nutzungsdauern sind dabei Fehler aufgetreten.";
                icon = MessageBoxIcon.Hand;
            }

            MessageBox.Show(s, "", MessageBoxButtons.OK, icon);
        }

        /// <summary>
        /// Read button is enabled only while the named file exists.
        /// </summary>
        private void textBoxUsagePeriodsFileName_TextChanged(object sender, EventArgs e)
        {
            btnReadCsvUsagePeriods.Enabled = File.Exists(UsagePeriodsCsvFileName);
        }

        /// <summary>
        /// Deleting usage periods requires a non-blank catalog name.
        /// </summary>
        private void textBoxCatalogUsagePeriods_TextChanged(object sender, EventArgs e)
        {
            btnDeleteUsagePeriods.Enabled = !(string.IsNullOrWhiteSpace(UsagePeriodsCatalogName));
        }

        /// <summary>
        /// One LcaParameter row being assembled, merged from one or more CSV rows with the same
        /// UUID.
        /// </summary>
        private class LcaImportItem
        {
            private string _uuid;
            /// <summary>
            /// The getter trims, so UUIDs differing only in surrounding spaces share one dictionary
            /// key; null stays null.
            /// </summary>
            public string uuid { get { return _uuid?.Trim(); } set { _uuid = value; } }
            public string name;
            public string categoryOriginal;
            public string type;
            public int referenceYear;
            public int validUntil;
            public string declarationOwner;
            public double referenceValue;
            public string referenceUnit;

            public double bulkDensity;
            public double surfaceWeight;
            public double rawDensity;
            public double layerThickness;
            public double efficiency;
            public double lengthMass;
            public double conversionFactor;

            /// <summary>
            /// ModuleValues is a struct held in fields, so item.GWP.c3 = x changes the item in
            /// place; as properties, such assignments would not compile.
            /// </summary>
            public ModuleValues GWP;
            public ModuleValues PENRT;

            // Suchbegriffe
            public string suchwort1;
            public string suchwort2;
            public string suchwort3;
            public string hauptkategorie;

            /// <summary>
            /// Adds the other item's module values to this one and leaves descriptive fields alone,
            /// since ReadCsv checks those for equality first.
            /// </summary>
            public void AddValues(LcaImportItem item)
            {
                GWP.a1_a2_a3 += item.GWP.a1_a2_a3;
                GWP.b4 += item.GWP.b4;
                GWP.b6 += item.GWP.b6;
                GWP.c3 += item.GWP.c3;
                GWP.c4 += item.GWP.c4;
                GWP.d += item.GWP.d;

                PENRT.a1_a2_a3 += item.PENRT.a1_a2_a3;
                PENRT.b4 += item.PENRT.b4;
                PENRT.b6 += item.PENRT.b6;
                PENRT.c3 += item.PENRT.c3;
                PENRT.c4 += item.PENRT.c4;
                PENRT.d += item.PENRT.d;
            }

            /// <summary>
            /// Starts at zero, so modules with no row or column are inserted as 0.
            /// </summary>
            public struct ModuleValues
            {
                public double a1_a2_a3;
                public double b4;
                public double b6;
                public double c3;
                public double c4;
                public double d;
            }
        }

        #region UsagePeriods clss

        /// <summary>
        /// One row for LcaParameter_UsagePeriods; datasource is filled in by ReadUsagePeriodsCsv,
        /// not from the CSV.
        /// </summary>
        private class UsagePeriod
        {
            public string uuid;
            public string datasource;
            public string comment;
            public int usagePeriod;
        }

        #endregion UsagePeriods clss

        /// <summary>
        /// Deletes the current catalog's rows whose reference unit is exactly 'kWh', after showing
        /// how many match and asking for confirmation.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            string qry = "SELECT * FROM LcaParameter WHERE Bezugseinheit = 'kWh' AND DataSource = " + CatalogName.ConvertToDBString();

            DataTable dt = DatabaseTools.GetDataTable(DBSettings.strDatabase, qry, true);
            if (dt.Rows.Count == 0)
            {
                MessageBox.Show("Es sind keine passenden Einträge vorhanden.");
            }
            else if (MessageBox.Show("Möchten Sie die " + dt.Rows.Count.ToString() + " Einträge wirklich löschen?", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
            {
                qry = "DELETE FROM LcaParameter WHERE Bezugseinheit = 'kWh' AND DataSource = " + CatalogName.ConvertToDBString();
                DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, qry);
            }
        }
    }
}
