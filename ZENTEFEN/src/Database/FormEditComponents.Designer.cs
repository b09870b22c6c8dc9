using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZENTEFEN.Database
{
    // <summary>
    // Enthält die Methoden zur Aktualisierung der Tabellen Crafts, Crafts_Lang, Components und Components_Lang in der aktuellen Projektdatenbank.
    // </summary>
    public class FormEditComponents : Form
    {
        // Enthält den Namen und den Primärschlüssel eines Gewerks.
        private class Craft
        {
            public int craftsId;
            public BuildingType buildingType;
            public int ampersandPos;
            public bool forSophia;
            public bool forHelena;
            public bool forArgos;
            public bool forBastian;
            public bool forEsther;
            public bool forBaucis;
            public bool forGabi;
            public bool forRobertWanda;
            public bool forAVA;
            public bool inDevelopment;

            public Dictionary<string, string> dctName;
        }

        // Enthält den Namen, den Primärschlüssel des Gewerks und den des Bauteils.
        private class Component
        {
            public Craft craft;
            public int componentsId;
            public int ampersandPos;
            public bool heatProtection;
            public bool noiseProtection;
            public bool subsonicNoiseProtection;
            public bool fireProtection;
            public int climateConstraint;
            public bool isVertical;

            public Dictionary<string, string> dctName;
        }

        enum BuildingType
        {
            Hochbau = 1,
            Industriehalle = 2
        }

        #region Fields

        private System.Data.DataTable tblCraftsLanguage;
        private List<int> lstDeletedCraftIds = new List<int>();

        private SplitContainer splitContainer1;
        private TreeView tvwComp;
        private GroupBox grpbxCraftsDetails;
        private GroupBox grpbxComponentsDetails;
        private SplitContainer splitContainer2;
        private TableLayoutPanel tableLayoutPanel1;
        private Panel panel1;
        private Label lblCraftsName;
        private Label lblCraftsLang;
        private Panel panel2;
        private ComboBox cmbCraftsLang;
        private TextBox tbxCraftsName;
        private TableLayoutPanel tableLayoutPanel2;
        private Panel panel3;
        private Label lblComponentsName;
        private Label lblComponentsLang;
        private Panel panel4;
        private TextBox tbxComponentsName;
        private ComboBox cmbComponentsLang;
        private Label lblCraftsAmpersand;
        private NumericUpDown nudCraftsAmpersand;
        private Label lblComponentsAmpersand;
        private NumericUpDown nudComponentsAmpersand;
        private TableLayoutPanel tableLayoutPanel3;
        private FlowLayoutPanel flowLayoutPanel1;
        private Button btnOk;
        private Button btnCancel;
        private CheckBox chkbxAVA;
        private CheckBox chkbxRobertWanda;
        private CheckBox chkbxGabi;
        private CheckBox chkbxBaucis;
        private CheckBox chkbxEsther;
        private CheckBox chkbxBastian;
        private CheckBox chkbxArgos;
        private CheckBox chkbxHelena;
        private CheckBox chkbxSophia;
        private Label lblBuildingType;
        private ComboBox cmbBuildingType;
        private CheckBox chkbxHeatProtection;
        private Label lblClimateConstraint;
        private CheckBox chkbxVertical;
        private NumericUpDown nudClimateConstraint;
        private CheckBox chkbxFireProtection;
        private CheckBox chkbxSubsonicNoiseProtection;
        private CheckBox chkbxNoiseProtection;
        private TableLayoutPanel tableLayoutPanel4;
        private TableLayoutPanel tableLayoutPanel5;
        private Button btnNewCraft;
        private Button btnNewComponent;
        private Button btnDelete;
        private CheckBox chkbxInDevelopment;
        #endregion

        /// <summary>
        /// Erforderliche Designervariable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        public FormEditComponents()
        {
            InitializeComponent();
            DBTools.AdjustWindowPosition(this);

            AcceptButton = btnOk;
            CancelButton = btnCancel;
        }

        private void FormEditComponents_Load(object sender, EventArgs e)
        {
            FillComponentsTree(tvwComp);

            tblCraftsLanguage = new System.Data.DataTable();
            tblCraftsLanguage.Columns.Add("LangId", typeof(string));
            tblCraftsLanguage.Columns.Add("LangName", typeof(string));

            foreach (DBSettings.LanguageInfo li in DBSettings.adminLang)
            {
                tblCraftsLanguage.Rows.Add(li.Id, li.Name);
            }

            cmbCraftsLang.DataSource = cmbComponentsLang.DataSource = tblCraftsLanguage;
            cmbCraftsLang.DisplayMember = cmbComponentsLang.DisplayMember = "LangName";
            cmbCraftsLang.ValueMember = cmbComponentsLang.ValueMember = "LangId";

            cmbCraftsLang.SelectedValue = DBSettings.langId;
        }

        #region Methods

        // <summary>
        // Liest die Gewerke und Bauteile mit ihren Namen aus der aktuellen Datenbank in den Baum ein.
        // </summary>
        private void FillComponentsTree(TreeView tvw)
        {
            System.Data.DataTable Craft_dt = Database.Tools.DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT * FROM Crafts C INNER JOIN Crafts_Lang CL ON C.CraftsId = CL.CraftsId", true);
            if (Craft_dt == null) return;

            Dictionary<int, Craft> dctCrafts = new Dictionary<int, Craft>();
            foreach (System.Data.DataRow row in Craft_dt.Rows)
            {
                Craft c = new Craft();
                c.craftsId = Convert.ToInt32(row[row.Table.Columns.Contains("C.CraftsId") ? "C.CraftsId" : "CraftsId"]);
                #region Add or create Crafts
                if (!dctCrafts.ContainsKey(c.craftsId))
                {
                    // Create new Craft
                    c.buildingType = (BuildingType)Convert.ToInt32(row["BuildingType"]);
                    c.ampersandPos = Convert.ToInt32(row["AmpersandPosition"]);
                    c.forSophia = Convert.ToBoolean(row["Sophia"]);
                    c.forHelena = Convert.ToBoolean(row["Helena"]);
                    c.forArgos = Convert.ToBoolean(row["Argos"]);
                    c.forBastian = Convert.ToBoolean(row["Bastian"]);
                    c.forEsther = Convert.ToBoolean(row["Esther"]);
                    c.forBaucis = Convert.ToBoolean(row["Baucis"]);
                    c.forGabi = Convert.ToBoolean(row["Gabi"]);
                    c.forRobertWanda = Convert.ToBoolean(row["Robert_Wanda"]);
                    c.forAVA = Convert.ToBoolean(row["AVA_Diskette"]);

                    c.inDevelopment = Convert.ToBoolean(row["InDevelopment"]);

                    c.dctName = new Dictionary<string, string>();
                    c.dctName[row["LangId"].ToString()] = row["Name"].ToString();

                    dctCrafts[c.craftsId] = c;
                }
                else
                {
                    c = dctCrafts[c.craftsId];
                    c.dctName[row["LangId"].ToString()] = row["Name"].ToString();
                }
                #endregion Add or create Crafts
            }

            System.Data.DataTable Component_dt = Database.Tools.DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT * FROM ( Components C INNER JOIN Components_Lang CL ON C.CraftsId = CL.CraftsId ) WHERE C.ComponentsId = CL.ComponentsId", true);
            if (Component_dt == null) return;

            Dictionary<int, Dictionary<int, Component>> dctComponents = new Dictionary<int, Dictionary<int, Component>>();
            foreach (System.Data.DataRow row in Component_dt.Rows)
            {
                Component co = new Component();
                co.componentsId = Convert.ToInt32(row[row.Table.Columns.Contains("C.ComponentsId") ? "C.ComponentsId" : "ComponentsId"]);
                co.craft = dctCrafts[Convert.ToInt32(row[row.Table.Columns.Contains("C.CraftsId") ? "C.CraftsId" : "CraftsId"])];
                #region Add or create Components
                if (dctComponents.ContainsKey(co.craft.craftsId) && dctComponents[co.craft.craftsId].ContainsKey(co.componentsId))
                {
                    co = dctComponents[co.craft.craftsId][co.componentsId];
                    co.dctName[row["LangId"].ToString()] = row["Name"].ToString();
                }
                else
                {
                    // Create new Component
                    co.ampersandPos = Convert.ToInt32(row["AmpersandPosition"]);
                    co.heatProtection = Convert.ToBoolean(row["HeatProtection"]);
                    co.noiseProtection = Convert.ToBoolean(row["NoiseProtection"]);
                    co.subsonicNoiseProtection = Convert.ToBoolean(row["SubsonicNoiseProtection"]);
                    co.fireProtection = Convert.ToBoolean(row["FireProtection"]);
                    co.climateConstraint = Convert.ToInt32(row["ClimateConstraint"]);
                    co.isVertical = Convert.ToBoolean(row["isVertical"]);

                    co.dctName = new Dictionary<string, string>();
                    co.dctName[row["LangId"].ToString()] = row["Name"].ToString();

                    if (!dctComponents.ContainsKey(co.craft.craftsId))
                    {
                        dctComponents[co.craft.craftsId] = new Dictionary<int, Component>();
                    }
                    dctComponents[co.craft.craftsId][co.componentsId] = co;
                }
                #endregion Add or create Component
            }
            foreach (Craft cg in dctCrafts.Values)
            {
                TreeNode trnCraft = new TreeNode(cg.dctName.ContainsKey(DBSettings.langId) ? cg.dctName[DBSettings.langId] : "");
                trnCraft.Tag = cg;
                trnCraft.Name = cg.craftsId.ToString();
                if (dctComponents.ContainsKey(cg.craftsId))
                {
                    foreach (Component ct in dctComponents[cg.craftsId].Values)
                    {
                        TreeNode trnComponents = new TreeNode(ct.dctName.ContainsKey(DBSettings.langId) ? ct.dctName[DBSettings.langId] : "");
                        trnComponents.Tag = ct;
                        trnComponents.Name = ct.componentsId.ToString();
                        trnCraft.Nodes.Add(trnComponents);
                    }
                }
                tvw.Nodes.Add(trnCraft);
            }

            tvw.Sort();
        }

        // <summary>
        // Zeigt die Details des ausgewählten Gewerks bzw. Bauteils an.
        // </summary>
        private void tvwComp_AfterSelect(object sender, TreeViewEventArgs e)
        {
            if (tvwComp.SelectedNode != null)
            {
                grpbxCraftsDetails.Visible = true;

                if (tvwComp.SelectedNode.Tag is Craft)
                {
                    tvwComp.SelectedNode.Expand();
                    btnNewComponent.Enabled = true;
                    grpbxCraftsDetails.Tag = tvwComp.SelectedNode.Tag;
                    grpbxComponentsDetails.Visible = false;
                    InitCraftsDetails();
                }
                else if (tvwComp.SelectedNode.Tag is Component)
                {
                    btnNewComponent.Enabled = false;
                    grpbxComponentsDetails.Tag = tvwComp.SelectedNode.Tag;
                    grpbxComponentsDetails.Visible = true;
                    InitComponentsDetails();
                }
            }
            else
            {
                grpbxCraftsDetails.Visible = false;
                grpbxComponentsDetails.Visible = false;
                btnNewComponent.Enabled = false;
            }
        }

        private void InitComponentsDetails()
        {
            Component c = (Component)grpbxComponentsDetails.Tag;
            string lang = cmbComponentsLang.SelectedValue.ToString();

            if (c.dctName.ContainsKey(lang))
            {
                tbxComponentsName.Text = c.dctName[lang];
            }
            else
            {
                tbxComponentsName.Text = "";
            }
            nudComponentsAmpersand.Value = c.ampersandPos;
            nudClimateConstraint.Value = c.climateConstraint;
            chkbxHeatProtection.Checked = c.heatProtection;
            chkbxNoiseProtection.Checked = c.noiseProtection;
            chkbxSubsonicNoiseProtection.Checked = c.subsonicNoiseProtection;
            chkbxFireProtection.Checked = c.fireProtection;
            chkbxVertical.Checked = c.isVertical;
        }

        private void InitCraftsDetails()
        {
            Craft c = (Craft)grpbxCraftsDetails.Tag;
            string lang = cmbCraftsLang.SelectedValue.ToString();
            if (c.dctName.ContainsKey(lang))
            {
                tbxCraftsName.Text = c.dctName[lang];
            }
            else
            {
                tbxCraftsName.Text = "";
            }
            nudCraftsAmpersand.Value = c.ampersandPos;
            if (c.buildingType == BuildingType.Hochbau)
                cmbBuildingType.SelectedItem = "Hochbau";
            else if (c.buildingType == BuildingType.Industriehalle)
                cmbBuildingType.SelectedItem = "Industriehalle";
            chkbxSophia.Checked = c.forSophia;
            chkbxHelena.Checked = c.forHelena;
            chkbxArgos.Checked = c.forArgos;
            chkbxBastian.Checked = c.forBastian;
            chkbxEsther.Checked = c.forEsther;
            chkbxBaucis.Checked = c.forBaucis;
            chkbxGabi.Checked = c.forGabi;
            chkbxRobertWanda.Checked = c.forRobertWanda;
            chkbxAVA.Checked = c.forAVA;
            chkbxInDevelopment.Checked = c.inDevelopment;
        }

        private void cmbCraftsLang_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (grpbxCraftsDetails.Tag != null)
            {
                InitCraftsDetails();
            }
        }

        private void cmbComponentsLang_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (grpbxComponentsDetails.Tag != null)
            {
                InitComponentsDetails();
            }
        }

        // <summary>
        // Übernimmt die geänderten Werte in das ausgewählte Gewerk.
        // </summary>
        private void Craft_Changed(object sender, EventArgs e)
        {
            Craft c = (Craft)grpbxCraftsDetails.Tag;

            if (sender == tbxCraftsName)
            {
                c.dctName[cmbCraftsLang.SelectedValue.ToString()] = tbxCraftsName.Text;
                if (cmbCraftsLang.SelectedValue.ToString() == DBSettings.langId)
                {
                    tvwComp.Nodes.Find(c.craftsId.ToString(), false)[0].Text = tbxCraftsName.Text;
                }
                tvwComp.BeginUpdate();
                TreeNode tn = tvwComp.SelectedNode;
                tvwComp.Sort();
                tvwComp.SelectedNode = tn;
                tvwComp.EndUpdate();
            }
            else if (sender == nudCraftsAmpersand)
            {
                c.ampersandPos = (int)nudCraftsAmpersand.Value;
            }
            else if (sender == cmbBuildingType)
            {
                if (cmbBuildingType.SelectedItem.ToString() == "Hochbau")
                    c.buildingType = BuildingType.Hochbau;
                else if (cmbBuildingType.SelectedItem.ToString() == "Industriehalle")
                    c.buildingType = BuildingType.Industriehalle;
            }
            else if (sender == chkbxSophia)
            {
                c.forSophia = chkbxSophia.Checked;
            }
            else if (sender == chkbxHelena)
            {
                c.forHelena = chkbxHelena.Checked;
            }
            else if (sender == chkbxArgos)
            {
                c.forArgos = chkbxArgos.Checked;
            }
            else if (sender == chkbxBastian)
            {
                c.forBastian = chkbxBastian.Checked;
            }
            else if (sender == chkbxEsther)
            {
                c.forEsther = chkbxEsther.Checked;
            }
            else if (sender == chkbxBaucis)
            {
                c.forBaucis = chkbxBaucis.Checked;
            }
            else if (sender == chkbxGabi)
            {
                c.forGabi = chkbxGabi.Checked;
            }
            else if (sender == chkbxRobertWanda)
            {
                c.forRobertWanda = chkbxRobertWanda.Checked;
            }
            else if (sender == chkbxAVA)
            {
                c.forAVA = chkbxAVA.Checked;
            }
            else if (sender == chkbxInDevelopment)
            {
                c.inDevelopment = chkbxInDevelopment.Checked;
            }
        }

        private void Component_Changed(object sender, EventArgs e)
        {
            Component c = (Component)grpbxComponentsDetails.Tag;

            if (sender == tbxComponentsName)
            {
                c.dctName[cmbComponentsLang.SelectedValue.ToString()] = tbxComponentsName.Text;
                if (cmbComponentsLang.SelectedValue.ToString() == DBSettings.langId)
                {
                    tvwComp.Nodes.Find(c.craft.craftsId.ToString(), false)[0].Nodes.Find(c.componentsId.ToString(), false)[0].Text = tbxComponentsName.Text;
                }
                tvwComp.BeginUpdate();
                TreeNode tn = tvwComp.SelectedNode;
                tvwComp.Sort();
                tvwComp.SelectedNode = tn;
                tvwComp.EndUpdate();
            }
            else if (sender == nudComponentsAmpersand)
            {
                c.ampersandPos = (int)nudComponentsAmpersand.Value;
            }
            else if (sender == nudClimateConstraint)
            {
                c.climateConstraint = (int)nudClimateConstraint.Value;
            }
            else if (sender == chkbxHeatProtection)
            {
                c.heatProtection = chkbxHeatProtection.Checked;
            }
            else if (sender == chkbxNoiseProtection)
            {
                c.noiseProtection = chkbxNoiseProtection.Checked;
            }
            else if (sender == chkbxSubsonicNoiseProtection)
            {
                c.subsonicNoiseProtection = chkbxSubsonicNoiseProtection.Checked;
            }
            else if (sender == chkbxFireProtection)
            {
                c.fireProtection = chkbxFireProtection.Checked;
            }
            else if (sender == chkbxVertical)
            {
                c.isVertical = chkbxVertical.Checked;
            }
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.Cancel;
            Close();
        }

        private void btnOk_Click(object sender, EventArgs e)
        {
            DialogResult = DialogResult.OK;
            WriteComponentsTreeToDB();
            Close();
        }

        // <summary>
        // Schreibt die Einträge des Baukonstruktionsbaums zurück in die aktuelle Projektdatenbank.
        // </summary>
        private void WriteComponentsTreeToDB()
        {
            Cursor = Cursors.WaitCursor;

            System.Data.DataTable Craft_dt = Database.Tools.DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT * FROM Crafts", true);
            if (Craft_dt == null)
            {
                System.Windows.Forms.MessageBox.Show("Die Gewerk-/Bauteilliste konnte nicht aktualisiert werden.");
                return;
            }
            Craft_dt.PrimaryKey = new System.Data.DataColumn[] { Craft_dt.Columns["CraftsId"] };

            System.Data.DataTable CraftLang_dt = Database.Tools.DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT * FROM Crafts_Lang", true);
            if (CraftLang_dt == null)
            {
                System.Windows.Forms.MessageBox.Show("Die Gewerk-/Bauteilliste konnte nicht aktualisiert werden.");
                return;
            }
            CraftLang_dt.PrimaryKey = new System.Data.DataColumn[] { CraftLang_dt.Columns["LangId"], CraftLang_dt.Columns["CraftsId"] };

            foreach (TreeNode tnCraft in tvwComp.Nodes)
            {
                Craft cg = (Craft)tnCraft.Tag;
                if (Craft_dt.Rows.Find(cg.craftsId) != null)
                {
                    Database.Tools.DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new string[] {
                        "UPDATE Crafts SET " +
                        "BuildingType = " + Database.Tools.DatabaseTools.ConvertToDBString((int)cg.buildingType) + ", " +
                        "AmpersandPosition = " + Database.Tools.DatabaseTools.ConvertToDBString(cg.ampersandPos) + ", " +
                        "Sophia = " + Database.Tools.DatabaseTools.ConvertToDBBool(cg.forSophia, null) + ", " +
                        "Helena = " + Database.Tools.DatabaseTools.ConvertToDBBool(cg.forHelena, null) + ", " +
                        "Argos = " + Database.Tools.DatabaseTools.ConvertToDBBool(cg.forArgos, null) + ", " +
                        "Bastian = " + Database.Tools.DatabaseTools.ConvertToDBBool(cg.forBastian, null) + ", " +
                        "Esther = " + Database.Tools.DatabaseTools.ConvertToDBBool(cg.forEsther, null) + ", " +
                        "Baucis = " + Database.Tools.DatabaseTools.ConvertToDBBool(cg.forBaucis, null) + ", " +
                        "Gabi = " + Database.Tools.DatabaseTools.ConvertToDBBool(cg.forGabi, null) + ", " +
                        "Robert_Wanda = " + Database.Tools.DatabaseTools.ConvertToDBBool(cg.forRobertWanda, null) + ", " +
                        "AVA_Diskette = " + Database.Tools.DatabaseTools.ConvertToDBBool(cg.forAVA, null) +
                            " WHERE CraftsId = " + Database.Tools.DatabaseTools.ConvertToDBString(cg.craftsId) });
                }
                else
                {
                    Database.Tools.DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new string[] {
                        "INSERT INTO Crafts " +
                        "( CraftsId, BuildingType, AmpersandPosition, " +
                        "Sophia, Helena, Argos, Bastian, " +
                        "Esther, Baucis, Gabi, Robert_Wanda, AVA_Diskette )" +
                        " VALUES " +
                        "( " + Database.Tools.DatabaseTools.ConvertToDBString(cg.craftsId) + ", " +
                        Database.Tools.DatabaseTools.ConvertToDBString((int)cg.buildingType) + ", " +
                        Database.Tools.DatabaseTools.ConvertToDBString(cg.ampersandPos) + ", " +
                        Database.Tools.DatabaseTools.ConvertToDBBool(cg.forSophia, null) + ", " +
                        Database.Tools.DatabaseTools.ConvertToDBBool(cg.forHelena, null) + ", " +
                        Database.Tools.DatabaseTools.ConvertToDBBool(cg.forArgos, null) + ", " +
                        Database.Tools.DatabaseTools.ConvertToDBBool(cg.forBastian, null) + ", " +
                        Database.Tools.DatabaseTools.ConvertToDBBool(cg.forEsther, null) + ", " +
                        Database.Tools.DatabaseTools.ConvertToDBBool(cg.forBaucis, null) + ", " +
                        Database.Tools.DatabaseTools.ConvertToDBBool(cg.forGabi, null) + ", " +
                        Database.Tools.DatabaseTools.ConvertToDBBool(cg.forRobertWanda, null) + ", " +
                        Database.Tools.DatabaseTools.ConvertToDBBool(cg.forAVA, null) + " )" });
                }
                foreach (string key in cg.dctName.Keys)
                {
                    if (CraftLang_dt.Rows.Find(new object[] { key, cg.craftsId }) != null)
                    {
                        if (cg.dctName[key] == "" || cg.dctName[key] == null)
                        {
                            Database.Tools.DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new string[] {
                                "DELETE FROM Crafts_Lang WHERE " +
                                "LangId = " + Database.Tools.DatabaseTools.ConvertToDBString(key) + " AND " +
                                "CraftsId = " + Database.Tools.DatabaseTools.ConvertToDBString(cg.craftsId) });
                        }
                        else
                        {
                            Database.Tools.DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new string[] {
                                "UPDATE Crafts_Lang SET " +
                                "Name = " + Database.Tools.DatabaseTools.ConvertToDBString(cg.dctName[key]) + ", " +
                                "InDevelopment = " + Database.Tools.DatabaseTools.ConvertToDBBool(cg.inDevelopment, null) +
                                    " WHERE LangId = " + Database.Tools.DatabaseTools.ConvertToDBString(key) +
                                    " AND CraftsId = " + Database.Tools.DatabaseTools.ConvertToDBString(cg.craftsId) });
                        }
                    }
                    else if (cg.dctName[key] != "" && cg.dctName[key] != null)
                    {
                        Database.Tools.DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new string[] {
                            "INSERT INTO Crafts_Lang " +
                            "( LangId, CraftsId, Name, " +
                            "InDevelopment )" +
                            " VALUES " +
                            "( " + Database.Tools.DatabaseTools.ConvertToDBString(key) + ", " +
                            Database.Tools.DatabaseTools.ConvertToDBString(cg.craftsId) + ", " +
                            Database.Tools.DatabaseTools.ConvertToDBString(cg.dctName[key]) + ", " +
                            Database.Tools.DatabaseTools.ConvertToDBBool(cg.inDevelopment, null) + " )" });
                    }
                }
            }

            foreach (System.Data.DataRow row in Craft_dt.Rows)
            {
                TreeNode[] tn = tvwComp.Nodes.Find(row["CraftsId"].ToString(), false);
                System.Diagnostics.Debug.Assert(tn.Length <= 1, "Es wurde mehr als ein Knoten mit der CraftsId " + row["CraftsId"].ToString() + " gefunden.");
                if (tn.Length == 0)
                {
                    Database.Tools.DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new string[] {
                        "DELETE FROM Crafts WHERE CraftsId = " + row["CraftsId"].ToString(),
                        "DELETE FROM Crafts_Lang WHERE CraftsId = " + row["CraftsId"].ToString(),
                        "DELETE FROM Components WHERE CraftsId = " + row["CraftsId"].ToString(),
                        "DELETE FROM Components_Lang WHERE CraftsId = " + row["CraftsId"].ToString(),
                        "DELETE FROM Components_Constructions_Assignments WHERE CraftsId = " + row["CraftsId"].ToString() });
                }
            }

            System.Data.DataTable Component_dt = Database.Tools.DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT * FROM Components", true);
            System.Data.DataTable ComponentLang_dt = Database.Tools.DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT * FROM Components_Lang", true);
            if (Component_dt == null || ComponentLang_dt == null)
            {
                System.Windows.Forms.MessageBox.Show("Die Bauteilliste konnte nicht eingelesen werden.");
                return;
            }
            Component_dt.PrimaryKey = new System.Data.DataColumn[] { Component_dt.Columns["CraftsId"], Component_dt.Columns["ComponentsId"] };
            ComponentLang_dt.PrimaryKey = new System.Data.DataColumn[] { ComponentLang_dt.Columns["LangId"], ComponentLang_dt.Columns["CraftsId"], ComponentLang_dt.Columns["ComponentsId"] };

            foreach (TreeNode tnCraft in tvwComp.Nodes)
            {
                Craft cg = (Craft)tnCraft.Tag;
                foreach (TreeNode tnComponent in tnCraft.Nodes)
                {
                    Component co = (Component)tnComponent.Tag;
                    if (Component_dt.Rows.Find(new object[] { cg.craftsId, co.componentsId }) != null)
                    {
                        Database.Tools.DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new string[] {
                            "UPDATE Components SET " +
                            "AmpersandPosition = " + Database.Tools.DatabaseTools.ConvertToDBString(co.ampersandPos) + ", " +
                            "HeatProtection = " + Database.Tools.DatabaseTools.ConvertToDBBool(co.heatProtection, null) + ", " +
                            "NoiseProtection = " + Database.Tools.DatabaseTools.ConvertToDBBool(co.noiseProtection, null) + ", " +
                            "SubsonicNoiseProtection = " + Database.Tools.DatabaseTools.ConvertToDBBool(co.subsonicNoiseProtection, null) + ", " +
                            "FireProtection = " + Database.Tools.DatabaseTools.ConvertToDBBool(co.fireProtection, null) + ", " +
                            "ClimateConstraint = " + Database.Tools.DatabaseTools.ConvertToDBString(co.climateConstraint) + ", " +
                            "isVertical = " + Database.Tools.DatabaseTools.ConvertToDBBool(co.isVertical, null) +
                                " WHERE CraftsId = " + Database.Tools.DatabaseTools.ConvertToDBString(cg.craftsId) +
                                " AND ComponentsId = " + Database.Tools.DatabaseTools.ConvertToDBString(co.componentsId) });
                    }
                    else
                    {
                        Database.Tools.DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new string[] {
                            "INSERT INTO Components " +
                            "( CraftsId, ComponentsId, AmpersandPosition, " +
                            "HeatProtection, NoiseProtection, SubsonicNoiseProtection, " +
                            "FireProtection, ClimateConstraint, isVertical )" +
                            " VALUES " +
                            "( " + Database.Tools.DatabaseTools.ConvertToDBString(cg.craftsId) + ", " +
                            Database.Tools.DatabaseTools.ConvertToDBString(co.componentsId) + ", " +
                            Database.Tools.DatabaseTools.ConvertToDBString(co.ampersandPos) + ", " +
                            Database.Tools.DatabaseTools.ConvertToDBBool(co.heatProtection, null) + ", " +
                            Database.Tools.DatabaseTools.ConvertToDBBool(co.noiseProtection, null) + ", " +
                            Database.Tools.DatabaseTools.ConvertToDBBool(co.subsonicNoiseProtection, null) + ", " +
                            Database.Tools.DatabaseTools.ConvertToDBBool(co.fireProtection, null) + ", " +
                            Database.Tools.DatabaseTools.ConvertToDBString(co.climateConstraint) + ", " +
                            Database.Tools.DatabaseTools.ConvertToDBBool(co.isVertical, null) + " )" });
                    }
                    foreach (string key in co.dctName.Keys)
                    {
                        if (ComponentLang_dt.Rows.Find(new object[] { key, cg.craftsId, co.componentsId }) != null)
                        {
                            if (co.dctName[key] == "" || co.dctName[key] == null)
                            {
                                Database.Tools.DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new string[] {
                                    "DELETE FROM Components_Lang WHERE " +
                                    "LangId = " + Database.Tools.DatabaseTools.ConvertToDBString(key) + " AND " +
                                    "CraftsId = " + Database.Tools.DatabaseTools.ConvertToDBString(cg.craftsId) + " AND " +
                                    "ComponentsId = " + Database.Tools.DatabaseTools.ConvertToDBString(co.componentsId) });
                            }
                            else
                            {
                                Database.Tools.DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new string[] {
                                    "UPDATE Components_Lang SET " +
                                    "Name = " + Database.Tools.DatabaseTools.ConvertToDBString(co.dctName[key]) +
                                        " WHERE LangId = " + Database.Tools.DatabaseTools.ConvertToDBString(key) + " AND " +
                                        "CraftsId = " + Database.Tools.DatabaseTools.ConvertToDBString(cg.craftsId) + " AND " +
                                        "ComponentsId = " + Database.Tools.DatabaseTools.ConvertToDBString(co.componentsId) });
                            }
                        }
                        else if (co.dctName[key] != "" && co.dctName[key] != null)
                        {
                            Database.Tools.DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new string[] {
                                "INSERT INTO Components_Lang " +
                                "( LangId, CraftsId, ComponentsId, Name )" +
                                " VALUES " +
                                "( " + Database.Tools.DatabaseTools.ConvertToDBString(key) + ", " +
                                Database.Tools.DatabaseTools.ConvertToDBString(cg.craftsId) + ", " +
                                Database.Tools.DatabaseTools.ConvertToDBString(co.componentsId) + ", " +
                                Database.Tools.DatabaseTools.ConvertToDBString(co.dctName[key]) + " )" });
                        }
                    }
                }
            }

            foreach (System.Data.DataRow row in Component_dt.Rows)
            {
                TreeNode[] tnCraft = tvwComp.Nodes.Find(row["CraftsId"].ToString(), false);
                System.Diagnostics.Debug.Assert(tnCraft.Length <= 1, "Es wurde mehr als ein Knoten mit der CraftsId " + row["CraftsId"].ToString() + " gefunden.");
                if (tnCraft.Length == 0 || tnCraft[0].Nodes.Find(row["ComponentsId"].ToString(), false).Length == 0)
                {
                    Database.Tools.DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new string[] {
                        "DELETE FROM Components WHERE " +
                        "CraftsId = " + row["CraftsId"].ToString() + " AND " +
                        "ComponentsId = " + row["ComponentsId"].ToString(),
                        "DELETE FROM Components_Lang WHERE " +
                        "CraftsId = " + row["CraftsId"].ToString() + " AND " +
                        "ComponentsId = " + row["ComponentsId"].ToString(),
                        "DELETE FROM Components_Constructions_Assignments WHERE " +
                        "CraftsId = " + row["CraftsId"].ToString() + " AND " +
                        "ComponentsId = " + row["ComponentsId"].ToString() });
                }
            }

            Cursor = Cursors.Default;
        }

        #endregion Methods

        private void btnNewCraft_Click(object sender, EventArgs e)
        {
            TreeNode tn = new TreeNode("Neues Gewerk");
            tvwComp.Nodes.Add(tn);
            tvwComp.SelectedNode = tn;
            tvwComp.AfterLabelEdit += new NodeLabelEditEventHandler(tvwComp_AfterLabelEdit_Craft);
            tvwComp.LabelEdit = true;
            tvwComp.SelectedNode.BeginEdit();
        }

        void tvwComp_AfterLabelEdit_Craft(object sender, NodeLabelEditEventArgs e)
        {
            tvwComp.AfterLabelEdit -= tvwComp_AfterLabelEdit_Craft;
            tvwComp.LabelEdit = false;
            if (!e.CancelEdit && e.Label != null)
            {
                e.Node.Text = e.Label;
            }
            Craft cg = new Craft();
            cg.dctName = new Dictionary<string, string>();
            cg.dctName[DBSettings.langId] = e.Node.Text;
            cg.inDevelopment = true;
            int idx = 1;
            while (tvwComp.Nodes.ContainsKey(idx.ToString()) || lstDeletedCraftIds.Contains(idx))
            {
                idx++;
            }
            cg.craftsId = idx;
            e.Node.Tag = cg;
            e.Node.Name = cg.craftsId.ToString();
            tvwComp_AfterSelect(tvwComp, new TreeViewEventArgs(e.Node));
        }

        private void btnNewComponent_Click(object sender, EventArgs e)
        {
            TreeNode tn = new TreeNode("Neues Bauteil");
            tvwComp.SelectedNode.Nodes.Add(tn);
            tvwComp.SelectedNode = tn;
            tvwComp.AfterLabelEdit += new NodeLabelEditEventHandler(tvwComp_AfterLabelEdit_Component);
            tvwComp.LabelEdit = true;
            tvwComp.SelectedNode.BeginEdit();
        }

        void tvwComp_AfterLabelEdit_Component(object sender, NodeLabelEditEventArgs e)
        {
            tvwComp.AfterLabelEdit -= tvwComp_AfterLabelEdit_Component;
            tvwComp.LabelEdit = false;
            if (!e.CancelEdit && e.Label != null)
            {
                e.Node.Text = e.Label;
            }
            Component cp = new Component();
            cp.dctName = new Dictionary<string, string>();
            cp.dctName[DBSettings.langId] = e.Node.Text;
            cp.craft = (Craft)e.Node.Parent.Tag;
            int idx = 1;
            while (e.Node.Parent.Nodes.ContainsKey(idx.ToString()))
            {
                idx++;
            }
            cp.componentsId = idx;
            e.Node.Tag = cp;
            e.Node.Name = cp.componentsId.ToString();
            tvwComp_AfterSelect(tvwComp, new TreeViewEventArgs(e.Node));
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if (tvwComp.SelectedNode == null) return;
            string msg;
            if (tvwComp.SelectedNode.Tag is Craft)
            {
                msg = "Sind Sie sicher, dass Sie das ausgewählte Gewerk löschen möchten?";
            }
            else
            {
                msg = "Sind Sie sicher, dass Sie das ausgewählte Bauteil löschen möchten?";
            }
            if (MessageBox.Show(msg, "Löschen bestätigen", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes)
            {
                if (tvwComp.SelectedNode.Tag is Craft)
                    lstDeletedCraftIds.Add(((Craft)tvwComp.SelectedNode.Tag).craftsId);
                tvwComp.Nodes.Remove(tvwComp.SelectedNode);
            }
        }

        #region Component Designer generated code

        /// <summary>
        /// Verwendete Ressourcen bereinigen.
        /// </summary>
        /// <param name="disposing">True, wenn verwaltete Ressourcen gelöscht werden sollen; andernfalls False.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Erforderliche Methode für die Designerunterstützung.
        /// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
        /// </summary>
        private void InitializeComponent()
        {
            this.splitContainer1 = new System.Windows.Forms.SplitContainer();
            this.tableLayoutPanel4 = new System.Windows.Forms.TableLayoutPanel();
            this.tvwComp = new System.Windows.Forms.TreeView();
            this.tableLayoutPanel5 = new System.Windows.Forms.TableLayoutPanel();
            this.btnNewCraft = new System.Windows.Forms.Button();
            this.btnNewComponent = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.splitContainer2 = new System.Windows.Forms.SplitContainer();
            this.grpbxCraftsDetails = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.panel1 = new System.Windows.Forms.Panel();
            this.lblBuildingType = new System.Windows.Forms.Label();
            this.lblCraftsAmpersand = new System.Windows.Forms.Label();
            this.lblCraftsName = new System.Windows.Forms.Label();
            this.lblCraftsLang = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.chkbxInDevelopment = new System.Windows.Forms.CheckBox();
            this.cmbBuildingType = new System.Windows.Forms.ComboBox();
            this.chkbxAVA = new System.Windows.Forms.CheckBox();
            this.chkbxRobertWanda = new System.Windows.Forms.CheckBox();
            this.chkbxGabi = new System.Windows.Forms.CheckBox();
            this.chkbxBaucis = new System.Windows.Forms.CheckBox();
            this.chkbxEsther = new System.Windows.Forms.CheckBox();
            this.chkbxBastian = new System.Windows.Forms.CheckBox();
            this.chkbxArgos = new System.Windows.Forms.CheckBox();
            this.chkbxHelena = new System.Windows.Forms.CheckBox();
            this.chkbxSophia = new System.Windows.Forms.CheckBox();
            this.nudCraftsAmpersand = new System.Windows.Forms.NumericUpDown();
            this.tbxCraftsName = new System.Windows.Forms.TextBox();
            this.cmbCraftsLang = new System.Windows.Forms.ComboBox();
            this.grpbxComponentsDetails = new System.Windows.Forms.GroupBox();
            this.tableLayoutPanel2 = new System.Windows.Forms.TableLayoutPanel();
            this.panel3 = new System.Windows.Forms.Panel();
            this.lblClimateConstraint = new System.Windows.Forms.Label();
            this.lblComponentsAmpersand = new System.Windows.Forms.Label();
            this.lblComponentsName = new System.Windows.Forms.Label();
            this.lblComponentsLang = new System.Windows.Forms.Label();
            this.panel4 = new System.Windows.Forms.Panel();
            this.chkbxVertical = new System.Windows.Forms.CheckBox();
            this.nudClimateConstraint = new System.Windows.Forms.NumericUpDown();
            this.chkbxFireProtection = new System.Windows.Forms.CheckBox();
            this.chkbxSubsonicNoiseProtection = new System.Windows.Forms.CheckBox();
            this.chkbxNoiseProtection = new System.Windows.Forms.CheckBox();
            this.chkbxHeatProtection = new System.Windows.Forms.CheckBox();
            this.nudComponentsAmpersand = new System.Windows.Forms.NumericUpDown();
            this.tbxComponentsName = new System.Windows.Forms.TextBox();
            this.cmbComponentsLang = new System.Windows.Forms.ComboBox();
            this.tableLayoutPanel3 = new System.Windows.Forms.TableLayoutPanel();
            this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOk = new System.Windows.Forms.Button();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            this.tableLayoutPanel4.SuspendLayout();
            this.tableLayoutPanel5.SuspendLayout();
            this.splitContainer2.Panel1.SuspendLayout();
            this.splitContainer2.Panel2.SuspendLayout();
            this.splitContainer2.SuspendLayout();
            this.grpbxCraftsDetails.SuspendLayout();
            this.tableLayoutPanel1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCraftsAmpersand)).BeginInit();
            this.grpbxComponentsDetails.SuspendLayout();
            this.tableLayoutPanel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel4.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudClimateConstraint)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudComponentsAmpersand)).BeginInit();
            this.tableLayoutPanel3.SuspendLayout();
            this.flowLayoutPanel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Top;
            this.splitContainer1.Location = new System.Drawing.Point(3, 3);
            this.splitContainer1.Name = "splitContainer1";
            // 
            // splitContainer1.Panel1
            // 
            this.splitContainer1.Panel1.Controls.Add(this.tableLayoutPanel4);
            // 
            // splitContainer1.Panel2
            // 
            this.splitContainer1.Panel2.Controls.Add(this.splitContainer2);
            this.splitContainer1.Size = new System.Drawing.Size(786, 525);
            this.splitContainer1.SplitterDistance = 367;
            this.splitContainer1.TabIndex = 0;
            // 
            // tableLayoutPanel4
            // 
            this.tableLayoutPanel4.ColumnCount = 1;
            this.tableLayoutPanel4.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.Controls.Add(this.tvwComp, 0, 0);
            this.tableLayoutPanel4.Controls.Add(this.tableLayoutPanel5, 0, 1);
            this.tableLayoutPanel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel4.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel4.Name = "tableLayoutPanel4";
            this.tableLayoutPanel4.RowCount = 2;
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel4.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel4.Size = new System.Drawing.Size(367, 525);
            this.tableLayoutPanel4.TabIndex = 1;
            // 
            // tvwComp
            // 
            this.tvwComp.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tvwComp.HideSelection = false;
            this.tvwComp.HotTracking = true;
            this.tvwComp.Location = new System.Drawing.Point(3, 3);
            this.tvwComp.Name = "tvwComp";
            this.tvwComp.Size = new System.Drawing.Size(361, 484);
            this.tvwComp.TabIndex = 0;
            this.tvwComp.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.tvwComp_AfterSelect);
            // 
            // tableLayoutPanel5
            // 
            this.tableLayoutPanel5.ColumnCount = 3;
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel5.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 33.33333F));
            this.tableLayoutPanel5.Controls.Add(this.btnNewCraft, 0, 0);
            this.tableLayoutPanel5.Controls.Add(this.btnNewComponent, 1, 0);
            this.tableLayoutPanel5.Controls.Add(this.btnDelete, 2, 0);
            this.tableLayoutPanel5.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel5.Location = new System.Drawing.Point(3, 493);
            this.tableLayoutPanel5.Name = "tableLayoutPanel5";
            this.tableLayoutPanel5.RowCount = 1;
            this.tableLayoutPanel5.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel5.Size = new System.Drawing.Size(361, 29);
            this.tableLayoutPanel5.TabIndex = 1;
            // 
            // btnNewCraft
            // 
            this.btnNewCraft.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNewCraft.Location = new System.Drawing.Point(3, 3);
            this.btnNewCraft.Name = "btnNewCraft";
            this.btnNewCraft.Size = new System.Drawing.Size(114, 23);
            this.btnNewCraft.TabIndex = 0;
            this.btnNewCraft.Text = "Neues Gewerk";
            this.btnNewCraft.UseVisualStyleBackColor = true;
            this.btnNewCraft.Click += new System.EventHandler(this.btnNewCraft_Click);
            // 
            // btnNewComponent
            // 
            this.btnNewComponent.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnNewComponent.Enabled = false;
            this.btnNewComponent.Location = new System.Drawing.Point(123, 3);
            this.btnNewComponent.Name = "btnNewComponent";
            this.btnNewComponent.Size = new System.Drawing.Size(114, 23);
            this.btnNewComponent.TabIndex = 1;
            this.btnNewComponent.Text = "Neues Bauteil";
            this.btnNewComponent.UseVisualStyleBackColor = true;
            this.btnNewComponent.Click += new System.EventHandler(this.btnNewComponent_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.btnDelete.Location = new System.Drawing.Point(243, 3);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(115, 23);
            this.btnDelete.TabIndex = 2;
            this.btnDelete.Text = "Löschen";
            this.btnDelete.UseVisualStyleBackColor = true;
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // splitContainer2
            // 
            this.splitContainer2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitContainer2.Location = new System.Drawing.Point(0, 0);
            this.splitContainer2.Name = "splitContainer2";
            this.splitContainer2.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // splitContainer2.Panel1
            // 
            this.splitContainer2.Panel1.Controls.Add(this.grpbxCraftsDetails);
            // 
            // splitContainer2.Panel2
            // 
            this.splitContainer2.Panel2.Controls.Add(this.grpbxComponentsDetails);
            this.splitContainer2.Size = new System.Drawing.Size(415, 525);
            this.splitContainer2.SplitterDistance = 262;
            this.splitContainer2.TabIndex = 2;
            // 
            // grpbxCraftsDetails
            // 
            this.grpbxCraftsDetails.Controls.Add(this.tableLayoutPanel1);
            this.grpbxCraftsDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpbxCraftsDetails.Location = new System.Drawing.Point(0, 0);
            this.grpbxCraftsDetails.Name = "grpbxCraftsDetails";
            this.grpbxCraftsDetails.Size = new System.Drawing.Size(415, 262);
            this.grpbxCraftsDetails.TabIndex = 0;
            this.grpbxCraftsDetails.TabStop = false;
            this.grpbxCraftsDetails.Text = "Gewerk-Details";
            this.grpbxCraftsDetails.Visible = false;
            // 
            // tableLayoutPanel1
            // 
            this.tableLayoutPanel1.ColumnCount = 2;
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 27.18447F));
            this.tableLayoutPanel1.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 72.81553F));
            this.tableLayoutPanel1.Controls.Add(this.panel1, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 1, 0);
            this.tableLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel1.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            this.tableLayoutPanel1.RowCount = 1;
            this.tableLayoutPanel1.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 243F));
            this.tableLayoutPanel1.Size = new System.Drawing.Size(409, 243);
            this.tableLayoutPanel1.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lblBuildingType);
            this.panel1.Controls.Add(this.lblCraftsAmpersand);
            this.panel1.Controls.Add(this.lblCraftsName);
            this.panel1.Controls.Add(this.lblCraftsLang);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(3, 3);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(105, 237);
            this.panel1.TabIndex = 2;
            // 
            // lblBuildingType
            // 
            this.lblBuildingType.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblBuildingType.AutoSize = true;
            this.lblBuildingType.Location = new System.Drawing.Point(65, 87);
            this.lblBuildingType.Name = "lblBuildingType";
            this.lblBuildingType.Size = new System.Drawing.Size(40, 13);
            this.lblBuildingType.TabIndex = 3;
            this.lblBuildingType.Text = "Bautyp";
            // 
            // lblCraftsAmpersand
            // 
            this.lblCraftsAmpersand.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCraftsAmpersand.AutoSize = true;
            this.lblCraftsAmpersand.Location = new System.Drawing.Point(52, 60);
            this.lblCraftsAmpersand.Name = "lblCraftsAmpersand";
            this.lblCraftsAmpersand.Size = new System.Drawing.Size(53, 13);
            this.lblCraftsAmpersand.TabIndex = 2;
            this.lblCraftsAmpersand.Text = "&&-Position";
            // 
            // lblCraftsName
            // 
            this.lblCraftsName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCraftsName.AutoSize = true;
            this.lblCraftsName.Location = new System.Drawing.Point(70, 34);
            this.lblCraftsName.Name = "lblCraftsName";
            this.lblCraftsName.Size = new System.Drawing.Size(35, 13);
            this.lblCraftsName.TabIndex = 1;
            this.lblCraftsName.Text = "Name";
            // 
            // lblCraftsLang
            // 
            this.lblCraftsLang.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblCraftsLang.AutoSize = true;
            this.lblCraftsLang.Location = new System.Drawing.Point(58, 6);
            this.lblCraftsLang.Name = "lblCraftsLang";
            this.lblCraftsLang.Size = new System.Drawing.Size(47, 13);
            this.lblCraftsLang.TabIndex = 0;
            this.lblCraftsLang.Text = "Sprache";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.chkbxInDevelopment);
            this.panel2.Controls.Add(this.cmbBuildingType);
            this.panel2.Controls.Add(this.chkbxAVA);
            this.panel2.Controls.Add(this.chkbxRobertWanda);
            this.panel2.Controls.Add(this.chkbxGabi);
            this.panel2.Controls.Add(this.chkbxBaucis);
            this.panel2.Controls.Add(this.chkbxEsther);
            this.panel2.Controls.Add(this.chkbxBastian);
            this.panel2.Controls.Add(this.chkbxArgos);
            this.panel2.Controls.Add(this.chkbxHelena);
            this.panel2.Controls.Add(this.chkbxSophia);
            this.panel2.Controls.Add(this.nudCraftsAmpersand);
            this.panel2.Controls.Add(this.tbxCraftsName);
            this.panel2.Controls.Add(this.cmbCraftsLang);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(114, 3);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(292, 237);
            this.panel2.TabIndex = 3;
            // 
            // chkbxInDevelopment
            // 
            this.chkbxInDevelopment.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkbxInDevelopment.AutoSize = true;
            this.chkbxInDevelopment.Location = new System.Drawing.Point(187, 203);
            this.chkbxInDevelopment.Name = "chkbxInDevelopment";
            this.chkbxInDevelopment.Size = new System.Drawing.Size(95, 17);
            this.chkbxInDevelopment.TabIndex = 12;
            this.chkbxInDevelopment.Text = "in Entwicklung";
            this.chkbxInDevelopment.UseVisualStyleBackColor = true;
            this.chkbxInDevelopment.CheckedChanged += new System.EventHandler(this.Craft_Changed);
            // 
            // cmbBuildingType
            // 
            this.cmbBuildingType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBuildingType.FormattingEnabled = true;
            this.cmbBuildingType.Items.AddRange(new object[] {
            "Hochbau",
            "Industriehalle"});
            this.cmbBuildingType.Location = new System.Drawing.Point(3, 84);
            this.cmbBuildingType.Name = "cmbBuildingType";
            this.cmbBuildingType.Size = new System.Drawing.Size(121, 21);
            this.cmbBuildingType.TabIndex = 11;
            this.cmbBuildingType.SelectedIndexChanged += new System.EventHandler(this.Craft_Changed);
            // 
            // chkbxAVA
            // 
            this.chkbxAVA.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkbxAVA.AutoSize = true;
            this.chkbxAVA.Location = new System.Drawing.Point(187, 180);
            this.chkbxAVA.Name = "chkbxAVA";
            this.chkbxAVA.Size = new System.Drawing.Size(89, 17);
            this.chkbxAVA.TabIndex = 10;
            this.chkbxAVA.Text = "AVA-Diskette";
            this.chkbxAVA.UseVisualStyleBackColor = true;
            this.chkbxAVA.CheckedChanged += new System.EventHandler(this.Craft_Changed);
            // 
            // chkbxRobertWanda
            // 
            this.chkbxRobertWanda.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkbxRobertWanda.AutoSize = true;
            this.chkbxRobertWanda.Location = new System.Drawing.Point(187, 157);
            this.chkbxRobertWanda.Name = "chkbxRobertWanda";
            this.chkbxRobertWanda.Size = new System.Drawing.Size(96, 17);
            this.chkbxRobertWanda.TabIndex = 9;
            this.chkbxRobertWanda.Text = "Robert Wanda";
            this.chkbxRobertWanda.UseVisualStyleBackColor = true;
            this.chkbxRobertWanda.CheckedChanged += new System.EventHandler(this.Craft_Changed);
            // 
            // chkbxGabi
            // 
            this.chkbxGabi.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkbxGabi.AutoSize = true;
            this.chkbxGabi.Location = new System.Drawing.Point(187, 134);
            this.chkbxGabi.Name = "chkbxGabi";
            this.chkbxGabi.Size = new System.Drawing.Size(48, 17);
            this.chkbxGabi.TabIndex = 8;
            this.chkbxGabi.Text = "Gabi";
            this.chkbxGabi.UseVisualStyleBackColor = true;
            this.chkbxGabi.CheckedChanged += new System.EventHandler(this.Craft_Changed);
            // 
            // chkbxBaucis
            // 
            this.chkbxBaucis.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.chkbxBaucis.AutoSize = true;
            this.chkbxBaucis.Location = new System.Drawing.Point(187, 111);
            this.chkbxBaucis.Name = "chkbxBaucis";
            this.chkbxBaucis.Size = new System.Drawing.Size(58, 17);
            this.chkbxBaucis.TabIndex = 7;
            this.chkbxBaucis.Text = "Baucis";
            this.chkbxBaucis.UseVisualStyleBackColor = true;
            this.chkbxBaucis.CheckedChanged += new System.EventHandler(this.Craft_Changed);
            // 
            // chkbxEsther
            // 
            this.chkbxEsther.AutoSize = true;
            this.chkbxEsther.Location = new System.Drawing.Point(3, 203);
            this.chkbxEsther.Name = "chkbxEsther";
            this.chkbxEsther.Size = new System.Drawing.Size(56, 17);
            this.chkbxEsther.TabIndex = 6;
            this.chkbxEsther.Text = "Esther";
            this.chkbxEsther.UseVisualStyleBackColor = true;
            this.chkbxEsther.CheckedChanged += new System.EventHandler(this.Craft_Changed);
            // 
            // chkbxBastian
            // 
            this.chkbxBastian.AutoSize = true;
            this.chkbxBastian.Location = new System.Drawing.Point(3, 180);
            this.chkbxBastian.Name = "chkbxBastian";
            this.chkbxBastian.Size = new System.Drawing.Size(61, 17);
            this.chkbxBastian.TabIndex = 5;
            this.chkbxBastian.Text = "Bastian";
            this.chkbxBastian.UseVisualStyleBackColor = true;
            this.chkbxBastian.CheckedChanged += new System.EventHandler(this.Craft_Changed);
            // 
            // chkbxArgos
            // 
            this.chkbxArgos.AutoSize = true;
            this.chkbxArgos.Location = new System.Drawing.Point(3, 157);
            this.chkbxArgos.Name = "chkbxArgos";
            this.chkbxArgos.Size = new System.Drawing.Size(53, 17);
            this.chkbxArgos.TabIndex = 4;
            this.chkbxArgos.Text = "Argos";
            this.chkbxArgos.UseVisualStyleBackColor = true;
            this.chkbxArgos.CheckedChanged += new System.EventHandler(this.Craft_Changed);
            // 
            // chkbxHelena
            // 
            this.chkbxHelena.AutoSize = true;
            this.chkbxHelena.Location = new System.Drawing.Point(3, 134);
            this.chkbxHelena.Name = "chkbxHelena";
            this.chkbxHelena.Size = new System.Drawing.Size(60, 17);
            this.chkbxHelena.TabIndex = 4;
            this.chkbxHelena.Text = "Helena";
            this.chkbxHelena.UseVisualStyleBackColor = true;
            this.chkbxHelena.CheckedChanged += new System.EventHandler(this.Craft_Changed);
            // 
            // chkbxSophia
            // 
            this.chkbxSophia.AutoSize = true;
            this.chkbxSophia.Location = new System.Drawing.Point(3, 111);
            this.chkbxSophia.Name = "chkbxSophia";
            this.chkbxSophia.Size = new System.Drawing.Size(59, 17);
            this.chkbxSophia.TabIndex = 3;
            this.chkbxSophia.Text = "Sophia";
            this.chkbxSophia.UseVisualStyleBackColor = true;
            this.chkbxSophia.CheckedChanged += new System.EventHandler(this.Craft_Changed);
            // 
            // nudCraftsAmpersand
            // 
            this.nudCraftsAmpersand.Location = new System.Drawing.Point(3, 58);
            this.nudCraftsAmpersand.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudCraftsAmpersand.Name = "nudCraftsAmpersand";
            this.nudCraftsAmpersand.Size = new System.Drawing.Size(120, 20);
            this.nudCraftsAmpersand.TabIndex = 2;
            this.nudCraftsAmpersand.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudCraftsAmpersand.ValueChanged += new System.EventHandler(this.Craft_Changed);
            // 
            // tbxCraftsName
            // 
            this.tbxCraftsName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxCraftsName.Location = new System.Drawing.Point(3, 31);
            this.tbxCraftsName.Name = "tbxCraftsName";
            this.tbxCraftsName.Size = new System.Drawing.Size(282, 20);
            this.tbxCraftsName.TabIndex = 1;
            this.tbxCraftsName.TextChanged += new System.EventHandler(this.Craft_Changed);
            // 
            // cmbCraftsLang
            // 
            this.cmbCraftsLang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbCraftsLang.FormattingEnabled = true;
            this.cmbCraftsLang.Location = new System.Drawing.Point(3, 3);
            this.cmbCraftsLang.Name = "cmbCraftsLang";
            this.cmbCraftsLang.Size = new System.Drawing.Size(121, 21);
            this.cmbCraftsLang.TabIndex = 0;
            this.cmbCraftsLang.SelectedIndexChanged += new System.EventHandler(this.cmbCraftsLang_SelectedIndexChanged);
            // 
            // grpbxComponentsDetails
            // 
            this.grpbxComponentsDetails.Controls.Add(this.tableLayoutPanel2);
            this.grpbxComponentsDetails.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpbxComponentsDetails.Location = new System.Drawing.Point(0, 0);
            this.grpbxComponentsDetails.Name = "grpbxComponentsDetails";
            this.grpbxComponentsDetails.Size = new System.Drawing.Size(415, 259);
            this.grpbxComponentsDetails.TabIndex = 1;
            this.grpbxComponentsDetails.TabStop = false;
            this.grpbxComponentsDetails.Text = "Bauteil-Details";
            this.grpbxComponentsDetails.Visible = false;
            // 
            // tableLayoutPanel2
            // 
            this.tableLayoutPanel2.ColumnCount = 2;
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 27.18447F));
            this.tableLayoutPanel2.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 72.81554F));
            this.tableLayoutPanel2.Controls.Add(this.panel3, 0, 0);
            this.tableLayoutPanel2.Controls.Add(this.panel4, 1, 0);
            this.tableLayoutPanel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel2.Location = new System.Drawing.Point(3, 16);
            this.tableLayoutPanel2.Name = "tableLayoutPanel2";
            this.tableLayoutPanel2.RowCount = 1;
            this.tableLayoutPanel2.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 50F));
            this.tableLayoutPanel2.Size = new System.Drawing.Size(409, 240);
            this.tableLayoutPanel2.TabIndex = 4;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.lblClimateConstraint);
            this.panel3.Controls.Add(this.lblComponentsAmpersand);
            this.panel3.Controls.Add(this.lblComponentsName);
            this.panel3.Controls.Add(this.lblComponentsLang);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel3.Location = new System.Drawing.Point(3, 3);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(105, 234);
            this.panel3.TabIndex = 2;
            // 
            // lblClimateConstraint
            // 
            this.lblClimateConstraint.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblClimateConstraint.AutoSize = true;
            this.lblClimateConstraint.Location = new System.Drawing.Point(2, 85);
            this.lblClimateConstraint.Name = "lblClimateConstraint";
            this.lblClimateConstraint.Size = new System.Drawing.Size(103, 13);
            this.lblClimateConstraint.TabIndex = 4;
            this.lblClimateConstraint.Text = "Klimarandbedingung";
            // 
            // lblComponentsAmpersand
            // 
            this.lblComponentsAmpersand.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblComponentsAmpersand.AutoSize = true;
            this.lblComponentsAmpersand.Location = new System.Drawing.Point(52, 59);
            this.lblComponentsAmpersand.Name = "lblComponentsAmpersand";
            this.lblComponentsAmpersand.Size = new System.Drawing.Size(53, 13);
            this.lblComponentsAmpersand.TabIndex = 3;
            this.lblComponentsAmpersand.Text = "&&-Position";
            // 
            // lblComponentsName
            // 
            this.lblComponentsName.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblComponentsName.AutoSize = true;
            this.lblComponentsName.Location = new System.Drawing.Point(70, 34);
            this.lblComponentsName.Name = "lblComponentsName";
            this.lblComponentsName.Size = new System.Drawing.Size(35, 13);
            this.lblComponentsName.TabIndex = 1;
            this.lblComponentsName.Text = "Name";
            // 
            // lblComponentsLang
            // 
            this.lblComponentsLang.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lblComponentsLang.AutoSize = true;
            this.lblComponentsLang.Location = new System.Drawing.Point(58, 6);
            this.lblComponentsLang.Name = "lblComponentsLang";
            this.lblComponentsLang.Size = new System.Drawing.Size(47, 13);
            this.lblComponentsLang.TabIndex = 0;
            this.lblComponentsLang.Text = "Sprache";
            // 
            // panel4
            // 
            this.panel4.Controls.Add(this.chkbxVertical);
            this.panel4.Controls.Add(this.nudClimateConstraint);
            this.panel4.Controls.Add(this.chkbxFireProtection);
            this.panel4.Controls.Add(this.chkbxSubsonicNoiseProtection);
            this.panel4.Controls.Add(this.chkbxNoiseProtection);
            this.panel4.Controls.Add(this.chkbxHeatProtection);
            this.panel4.Controls.Add(this.nudComponentsAmpersand);
            this.panel4.Controls.Add(this.tbxComponentsName);
            this.panel4.Controls.Add(this.cmbComponentsLang);
            this.panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel4.Location = new System.Drawing.Point(114, 3);
            this.panel4.Name = "panel4";
            this.panel4.Size = new System.Drawing.Size(292, 234);
            this.panel4.TabIndex = 3;
            // 
            // chkbxVertical
            // 
            this.chkbxVertical.AutoSize = true;
            this.chkbxVertical.Location = new System.Drawing.Point(3, 178);
            this.chkbxVertical.Name = "chkbxVertical";
            this.chkbxVertical.Size = new System.Drawing.Size(60, 17);
            this.chkbxVertical.TabIndex = 18;
            this.chkbxVertical.Text = "vertikal";
            this.chkbxVertical.UseVisualStyleBackColor = true;
            this.chkbxVertical.CheckedChanged += new System.EventHandler(this.Component_Changed);
            // 
            // nudClimateConstraint
            // 
            this.nudClimateConstraint.Location = new System.Drawing.Point(3, 83);
            this.nudClimateConstraint.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudClimateConstraint.Name = "nudClimateConstraint";
            this.nudClimateConstraint.Size = new System.Drawing.Size(120, 20);
            this.nudClimateConstraint.TabIndex = 16;
            this.nudClimateConstraint.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudClimateConstraint.ValueChanged += new System.EventHandler(this.Component_Changed);
            // 
            // chkbxFireProtection
            // 
            this.chkbxFireProtection.AutoSize = true;
            this.chkbxFireProtection.Location = new System.Drawing.Point(187, 132);
            this.chkbxFireProtection.Name = "chkbxFireProtection";
            this.chkbxFireProtection.Size = new System.Drawing.Size(85, 17);
            this.chkbxFireProtection.TabIndex = 15;
            this.chkbxFireProtection.Text = "Brandschutz";
            this.chkbxFireProtection.UseVisualStyleBackColor = true;
            this.chkbxFireProtection.CheckedChanged += new System.EventHandler(this.Component_Changed);
            // 
            // chkbxSubsonicNoiseProtection
            // 
            this.chkbxSubsonicNoiseProtection.AutoSize = true;
            this.chkbxSubsonicNoiseProtection.Location = new System.Drawing.Point(187, 109);
            this.chkbxSubsonicNoiseProtection.Name = "chkbxSubsonicNoiseProtection";
            this.chkbxSubsonicNoiseProtection.Size = new System.Drawing.Size(102, 17);
            this.chkbxSubsonicNoiseProtection.TabIndex = 14;
            this.chkbxSubsonicNoiseProtection.Text = "Trittschallschutz";
            this.chkbxSubsonicNoiseProtection.UseVisualStyleBackColor = true;
            this.chkbxSubsonicNoiseProtection.CheckedChanged += new System.EventHandler(this.Component_Changed);
            // 
            // chkbxNoiseProtection
            // 
            this.chkbxNoiseProtection.AutoSize = true;
            this.chkbxNoiseProtection.Location = new System.Drawing.Point(3, 132);
            this.chkbxNoiseProtection.Name = "chkbxNoiseProtection";
            this.chkbxNoiseProtection.Size = new System.Drawing.Size(102, 17);
            this.chkbxNoiseProtection.TabIndex = 13;
            this.chkbxNoiseProtection.Text = "Luftschallschutz";
            this.chkbxNoiseProtection.UseVisualStyleBackColor = true;
            this.chkbxNoiseProtection.CheckedChanged += new System.EventHandler(this.Component_Changed);
            // 
            // chkbxHeatProtection
            // 
            this.chkbxHeatProtection.AutoSize = true;
            this.chkbxHeatProtection.Location = new System.Drawing.Point(3, 109);
            this.chkbxHeatProtection.Name = "chkbxHeatProtection";
            this.chkbxHeatProtection.Size = new System.Drawing.Size(91, 17);
            this.chkbxHeatProtection.TabIndex = 12;
            this.chkbxHeatProtection.Text = "Wärmeschutz";
            this.chkbxHeatProtection.UseVisualStyleBackColor = true;
            this.chkbxHeatProtection.CheckedChanged += new System.EventHandler(this.Component_Changed);
            // 
            // nudComponentsAmpersand
            // 
            this.nudComponentsAmpersand.Location = new System.Drawing.Point(3, 57);
            this.nudComponentsAmpersand.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.nudComponentsAmpersand.Name = "nudComponentsAmpersand";
            this.nudComponentsAmpersand.Size = new System.Drawing.Size(120, 20);
            this.nudComponentsAmpersand.TabIndex = 3;
            this.nudComponentsAmpersand.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.nudComponentsAmpersand.ValueChanged += new System.EventHandler(this.Component_Changed);
            // 
            // tbxComponentsName
            // 
            this.tbxComponentsName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxComponentsName.Location = new System.Drawing.Point(3, 31);
            this.tbxComponentsName.Name = "tbxComponentsName";
            this.tbxComponentsName.Size = new System.Drawing.Size(282, 20);
            this.tbxComponentsName.TabIndex = 1;
            this.tbxComponentsName.TextChanged += new System.EventHandler(this.Component_Changed);
            // 
            // cmbComponentsLang
            // 
            this.cmbComponentsLang.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbComponentsLang.Enabled = false;
            this.cmbComponentsLang.FormattingEnabled = true;
            this.cmbComponentsLang.Location = new System.Drawing.Point(3, 3);
            this.cmbComponentsLang.Name = "cmbComponentsLang";
            this.cmbComponentsLang.Size = new System.Drawing.Size(121, 21);
            this.cmbComponentsLang.TabIndex = 0;
            this.cmbComponentsLang.SelectedIndexChanged += new System.EventHandler(this.cmbComponentsLang_SelectedIndexChanged);
            // 
            // tableLayoutPanel3
            // 
            this.tableLayoutPanel3.ColumnCount = 1;
            this.tableLayoutPanel3.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.Controls.Add(this.splitContainer1, 0, 0);
            this.tableLayoutPanel3.Controls.Add(this.flowLayoutPanel1, 0, 1);
            this.tableLayoutPanel3.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tableLayoutPanel3.Location = new System.Drawing.Point(0, 0);
            this.tableLayoutPanel3.Name = "tableLayoutPanel3";
            this.tableLayoutPanel3.RowCount = 2;
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
            this.tableLayoutPanel3.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Absolute, 35F));
            this.tableLayoutPanel3.Size = new System.Drawing.Size(792, 566);
            this.tableLayoutPanel3.TabIndex = 1;
            // 
            // flowLayoutPanel1
            // 
            this.flowLayoutPanel1.Controls.Add(this.btnCancel);
            this.flowLayoutPanel1.Controls.Add(this.btnOk);
            this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.flowLayoutPanel1.Location = new System.Drawing.Point(3, 534);
            this.flowLayoutPanel1.Name = "flowLayoutPanel1";
            this.flowLayoutPanel1.RightToLeft = System.Windows.Forms.RightToLeft.Yes;
            this.flowLayoutPanel1.Size = new System.Drawing.Size(786, 29);
            this.flowLayoutPanel1.TabIndex = 1;
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(683, 3);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 23);
            this.btnCancel.TabIndex = 1;
            this.btnCancel.Text = "Abbrechen";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnOk
            // 
            this.btnOk.Location = new System.Drawing.Point(577, 3);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(100, 23);
            this.btnOk.TabIndex = 0;
            this.btnOk.Text = "Speichern";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // FormEditComponents
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(792, 566);
            this.Controls.Add(this.tableLayoutPanel3);
            this.Name = "FormEditComponents";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Gewerk- und Bauteilkatalog - Administratormodus";
            this.Load += new System.EventHandler(this.FormEditComponents_Load);
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel2.ResumeLayout(false);
            this.splitContainer1.ResumeLayout(false);
            this.tableLayoutPanel4.ResumeLayout(false);
            this.tableLayoutPanel5.ResumeLayout(false);
            this.splitContainer2.Panel1.ResumeLayout(false);
            this.splitContainer2.Panel2.ResumeLayout(false);
            this.splitContainer2.ResumeLayout(false);
            this.grpbxCraftsDetails.ResumeLayout(false);
            this.tableLayoutPanel1.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudCraftsAmpersand)).EndInit();
            this.grpbxComponentsDetails.ResumeLayout(false);
            this.tableLayoutPanel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel4.ResumeLayout(false);
            this.panel4.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.nudClimateConstraint)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.nudComponentsAmpersand)).EndInit();
            this.tableLayoutPanel3.ResumeLayout(false);
            this.flowLayoutPanel1.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
