/*
 * Shows the rows of the DB_Version table in a dialog, lets the user add a new version entry and
 * edit existing ones, and writes the changes back when the dialog is confirmed. OnLoad reads the
 * table into versionList and binds it to the grid. Selecting a row puts that entry into the detail
 * fields, and edits to those fields raise DetailObjectModified, which refreshes the grid row and
 * records the entry as modified. Closing with OK validates the version text, then inserts the
 * entries in newVersionList and updates those in modifiedVersionList.
 */
namespace ZENTEFEN.Database {
	using System;
	using System.ComponentModel;
	using System.Data;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	using Newtonsoft.Json;
	using ZENTEFEN.UI;
	using ZENTEFEN.Database.Tools;
	using ZENTEFEN.PDM;

	public class FormDBVersion : Form {
		/// <summary>
		/// All entries shown in the grid, kept sorted newest first; newVersionList holds entries
		/// created in this session and modifiedVersionList those edited since loading.
		/// </summary>
		public EList<DBVersionInfo> versionList;
		public EList<DBVersionInfo> newVersionList;
		public EList<DBVersionInfo> modifiedVersionList;
		private Version maxVersion;
		/// <summary>
		/// Entry created by the last click on the new-version button, or after loading the highest
		/// version read from the table.
		/// </summary>
		private DBVersionInfo newVersionInfo;

		/// <summary>
		/// Key of the detail object; the field bindings such as "detailObject.Version" start with
		/// it.
		/// </summary>
		private const string prefix = "detailObject.";
		private EFormDetail eForm;
		private EDataGrid<DBVersionInfo> dgVersionList;
		private EButton btnNewVersion;
		private ETextBox tbxVersion;

		private bool allowModificationOldEntries = true;

		public FormDBVersion() {
			InitializeComponent();

			InitEForm();

			this.Text = ELoc.Get("DBVersion.Title", "Versionskontrolle");
			this.btnOk.Text = ELoc.Get("DBVersion.btnOk.Text", "Speichern");
			this.btnCancel.Text = ELoc.Get("DBVersion.btnCancel.Text", "Abbrechen");
		}

		// Initialisiert die eForm
		private void InitEForm() {
			// Erzeugung der eForm
			this.eForm = new EFormDetail(panel1, "DBVersion");

			// Suche in allen Assemblies nach dem Felder-Typ
			this.eForm.SetBindingType(typeof(DBVersionInfo));

			// Das Detail-Objekt wird an ein dynamisch erzeugtes Control gebunden
			this.eForm.DefineDetailObject(prefix, typeof(DBVersionInfo), true);
			// Field edits come back through DetailObjectModified, which keeps the grid and the
			// modified list in step.
			this.eForm.DetailObjectModified += new EventHandler<EFormDetail.DetailObjectEventArgs>(eForm_DetailObjectModified);
			this.eForm.EnableDetailObject += new EventHandler<EFormDetail.DetailObjectEventArgs>(eForm_EnableDetailObject);

			// Layout
			ETableLayout tblLayout = this.eForm.AddTableLayout(new ETableLayoutHints(4, 2));
			{
				// Zeile 1
				tblLayout.AddRow(new ERowHints(SizeType.Absolute, 200));
				{
					// Versionsliste
					this.dgVersionList = tblLayout.AddDataGrid<DBVersionInfo>(ERenderHints.RestOfRowHints, false, false, false);
					// Four columns whose order matches the indexes 0 to 3 written in
					// dgVersionList_DisplayRowHandler.
					this.dgVersionList.SetGridColumnHints(new EGridColHints[] {
						new EGridColHints("Version", 100, 0, false),
						new EGridColHints("Datum", 100, 0, false),
						new EGridColHints("Autor", 100, 0, false),
						new EGridColHints("Kommentar", 100, 100, false),
					});
					this.dgVersionList.DisplayRowHandler += new OnRowHandler<DBVersionInfo>(dgVersionList_DisplayRowHandler);
					this.dgVersionList.SelectedRowChangedHandler += new OnRowHandler<DBVersionInfo>(dgVersionList_SelectedRowChangedHandler);
				}
				// Zeile 2
				tblLayout.AddRow(null);
				{
					// Flow Panel mit Buttons
					EFlowLayoutPanel flPanel = tblLayout.AddFlowLayoutPanel();
					{
						// Button "Version +"
						this.btnNewVersion = flPanel.AddButton("neue Version", new EventHandler(btnNewVersion_Click));
					}
				}
				// Zeile 3
				tblLayout.AddRow(null);
				{
					tblLayout.AddLabel(null, "Version");
					// Bound to the Version property of the detail object, and checked by
					// CheckVersion before focus can leave it.
					this.tbxVersion = tblLayout.AddTextBox(null, "detailObject.Version");
					this.tbxVersion.TextBox.Validating += new CancelEventHandler(tbxVersion_Validating);
				}
				// Zeile 4
				tblLayout.AddRow(null);
				{
					tblLayout.AddLabel(null, "Datum");
					tblLayout.AddDateTimePicker(null, "detailObject.date");
				}
				// Zeile 5
				tblLayout.AddRow(null);
				{
					tblLayout.AddLabel(null, "Autor");
					tblLayout.AddTextBox(null, "detailObject.author");
				}
				// Zeile 6
				tblLayout.AddRow(null);
				{
					tblLayout.AddLabel(null, "Kommentar");
					tblLayout.AddTextBox(ERenderHints.RestOfRowHints, "detailObject.comment");
				}
			}
			tblLayout.EndTableLayout();
		}

		// Neue Version anlegen
		private void btnNewVersion_Click(object sender, EventArgs e) {
			Version newVersion = new Version(maxVersion.Major, maxVersion.Minor, Math.Max(maxVersion.Build, 0), maxVersion.Revision + 1);

			this.newVersionInfo = new DBVersionInfo(newVersion, DateTime.Now, string.Empty, string.Empty);

			// Advancing maxVersion lets repeated clicks produce consecutive revisions.
			this.maxVersion = newVersion;
			this.versionList.Add(newVersionInfo);
			this.newVersionList.Add(newVersionInfo);

			// Re-sorting puts the new entry at the top, because CompareVersions orders descending.
			this.versionList.Sort(CompareVersions);

			// The grid is re-bound so it shows the added row in sorted order.
			this.dgVersionList.SetEList(versionList);
		}

		// Versionsinformationen aktivieren / deaktivieren
		void eForm_EnableDetailObject(object sender, EFormDetail.DetailObjectEventArgs e) {
		}

		// Versionsinformationen wurden geaendert
		private void eForm_DetailObjectModified(object sender, EFormDetail.DetailObjectEventArgs e) {
			// Textfelder der alten Versions-Eintraege nicht editierbar
			((EBaseCtrl)this.tbxVersion).ReadOnly = (!this.allowModificationOldEntries && e.detailObject != this.newVersionInfo);

			// Versionsliste aktualisieren
			DBVersionInfo eobj = e.detailObject as DBVersionInfo;
			// Redraws only the grid row of the edited entry, with the row index looked up in
			// versionList.
			dgVersionList_DisplayRowHandler(dgVersionList, new EDataGridEventArgs<DBVersionInfo>(eobj, versionList.IndexOf(eobj), -1));

			// der Eintrag bei der letzten Speicherung bereits vorhanden gewesen
			if(!modifiedVersionList.Contains(eobj)) {
				// merken dass dieser Eintrag modifiziert wurde
				modifiedVersionList.Add(eobj);
			}
		}

		// Validierung der Versionsnummer
		private void tbxVersion_Validating(object sender, CancelEventArgs e) {
			// Cancelling Validating keeps the focus in the version box until the text is accepted.
			if(!this.CheckVersion(sender as TextBox)) {
				e.Cancel = true;
			}
		}

		// Pruefung on Versionsnummer
		private bool CheckVersion(TextBox tbx) {
			// A malformed string makes the Version constructor throw, and a duplicate throws on
			// purpose, so both reach the same message in the catch block.
			try {
				Version curVersion = new Version(tbx.Text);

				// die neue Versionsnummer muss eindeutig sein
				foreach(DBVersionInfo dbVersionInfo in versionList) {
					// The entry currently shown is skipped, so keeping its own unchanged version
					// does not count as a duplicate.
					if(dbVersionInfo != this.eForm.GetDetailObject(prefix) && dbVersionInfo.version == curVersion)
						throw new Exception();
				}
			} catch {
				MessageBox.Show("Bitte geben Sie eine gültige Versionsnummer ein.");
				// Selecting the whole text lets the user overwrite the rejected value at once.
				tbx.SelectionStart = 0;
				tbx.SelectionLength = tbx.Text.Length;
				return false;
			}
			return true;
		}

		// Neue Version in der Grid angezeigt
		private void dgVersionList_SelectedRowChangedHandler(EDataGrid<DBVersionInfo> dataGrid, EDataGridEventArgs<DBVersionInfo> eargs) {
			// The third argument is true for every row except newVersionInfo.
			this.eForm.SetDetailObject(prefix, eargs.eobj, eargs.eobj != this.newVersionInfo);
		}

		// Versions-Eintrag in der Grid darstellen
		private void dgVersionList_DisplayRowHandler(EDataGrid<DBVersionInfo> dataGrid, EDataGridEventArgs<DBVersionInfo> eargs) {
			// Writes version, date as dd.MM.yyyy, author and comment into the row given by
			// eargs.row.
			dataGrid[eargs.row, 0] = eargs.eobj.version.ToString();
			dataGrid[eargs.row, 1] = eargs.eobj.date.ToString("dd.MM.yyyy");
			dataGrid[eargs.row, 2] = eargs.eobj.author;
			dataGrid[eargs.row, 3] = eargs.eobj.comment;
		}

		protected override void OnFormClosing(FormClosingEventArgs e) {
			base.OnFormClosing(e);

			// Nothing is checked or written unless OK was chosen; the Cancel button closes with
			// DialogResult.Cancel.
			if(DialogResult == DialogResult.OK) {
				// vor dem Schliessen testen, ob die Version gueltig ist
				if(!this.CheckVersion(this.tbxVersion.TextBox)) {
					// Cancelling the close keeps the dialog open with the invalid version still
					// shown.
					e.Cancel = true;
				} else {
					// vor dem Schliessen den Version-Eintrag in die DB schreiben
					WriteToDB();
				}
			}
		}

		// schreibt alle Versions-Eintraege in die DB
		private void WriteToDB() {
			// alle Versions-Eintraege durchgehen
			foreach(DBVersionInfo dbVersionInfo in this.versionList) {
				// wenn es ein neuer Eintrag ist, dann insert ausfuehren
				if(newVersionList.Contains(dbVersionInfo)) {
					// New entries are inserted even if they were also edited, because the new-list
					// check comes first.
					string sqlInsert = string.Format(
							"INSERT INTO DB_Version ( Version, [Date], Author, Comment ) " +
							"VALUES ( {0}, {1}, {2}, {3} )",
							dbVersionInfo.version.ToString().ConvertToDBString(),
							dbVersionInfo.date.Date.ConvertToDBString(),
							dbVersionInfo.author.ConvertToDBString(),
							dbVersionInfo.comment.ConvertToDBString()
							);
					DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new string[] { sqlInsert });
				}
				// wenn es ein modifizierter Eintrag ist, dann update ausfuehren
				else if(modifiedVersionList.Contains(dbVersionInfo)) {
					// The row is found by the ID read at load time; only the date part of the date
					// is stored.
					string sqlUpdate = string.Format(
						"UPDATE DB_Version " +
						"SET Version = {0}, [Date] = {1}, Author = {2}, Comment = {3} " +
						"WHERE ID = {4}",
						dbVersionInfo.version.ToString().ConvertToDBString(),
						dbVersionInfo.date.Date.ConvertToDBString(),
						dbVersionInfo.author.ConvertToDBString(),
						dbVersionInfo.comment.ConvertToDBString(),
						dbVersionInfo.dbId.ToString()
						);
					DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new string[] { sqlUpdate });
				}
			}
		}

		// Versions-Eintraege werden aus der DB gelesen
		protected override void OnLoad(EventArgs e) {
			base.OnLoad(e);

			// Each load rebuilds all three lists and maxVersion from the table.
			this.ReadVersionList(DBSettings.strDatabase);

			this.dgVersionList.SetEList(this.versionList);
		}

		// alle Versions-Eintraege aus der DB lesen
		private void ReadVersionList(string fileName) {
			this.versionList = new EList<DBVersionInfo>();
			this.newVersionList = new EList<DBVersionInfo>();
			this.modifiedVersionList = new EList<DBVersionInfo>();
			this.maxVersion = new Version(0, 0, 0, 0);

			try {
				// If reading throws, the catch block leaves the entries read up to that point,
				// unsorted.
				System.Data.DataTable dataTable = DatabaseTools.GetDataTable(fileName, "SELECT * FROM DB_Version", false);
				foreach(DataRow dataRow in dataTable.Rows) {
					// Each column is passed as text, including the date.
					DBVersionInfo dbVersionInfo = new DBVersionInfo(dataRow["Version"].ToString(), dataRow["Date"].ToString(), dataRow["Author"].ToString(), dataRow["Comment"].ToString());
					dbVersionInfo.dbId = dataRow["ID"].ConvertToInt32();

					this.versionList.Add(dbVersionInfo);

					// Tracks the highest stored version, which becomes both maxVersion and
					// newVersionInfo.
					if(dbVersionInfo.version > this.maxVersion) {
						this.newVersionInfo = dbVersionInfo;
						this.maxVersion = dbVersionInfo.version;
					}
				}
				
				this.versionList.Sort(CompareVersions);
			} catch { }
		}
		
		// vergleicht zwei Versionen
		private int CompareVersions(DBVersionInfo version1, DBVersionInfo version2) {
			// Negating the comparison sorts descending, for example 2.0 before 1.5.
			return -version1.version.CompareTo(version2.version);
		}

		#region Ereignis-Handler
		/// <summary>
		/// Setting DialogResult to OK closes the dialog and leads into OnFormClosing, where the
		/// saving is done.
		/// </summary>
		private void btnOk_Click(object sender, EventArgs e) {
			this.DialogResult = DialogResult.OK;
		}
		#endregion

		#region Vom Forms-Designer generierter Code
		private Panel panel1;
		private System.ComponentModel.IContainer components = null;
		private SplitContainer splitContainer1;
		private FlowLayoutPanel flowLayoutPanel1;
		private Button btnCancel;
		private Button btnOk;

		/// <summary>
		/// Disposes the designer component container before the base form.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if(disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// The upper split panel holds panel1, which hosts the generated eForm layout, and the
		/// lower fixed panel of 31 pixels holds Cancel and OK, laid out right to left.
		/// </summary>
		private void InitializeComponent() {
			this.panel1 = new System.Windows.Forms.Panel();
			this.splitContainer1 = new System.Windows.Forms.SplitContainer();
			this.flowLayoutPanel1 = new System.Windows.Forms.FlowLayoutPanel();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnCancel = new System.Windows.Forms.Button();
			this.splitContainer1.Panel1.SuspendLayout();
			this.splitContainer1.Panel2.SuspendLayout();
			this.splitContainer1.SuspendLayout();
			this.flowLayoutPanel1.SuspendLayout();
			this.SuspendLayout();
			// 
			// panel1
			// 
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(0, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(800, 565);
			this.panel1.TabIndex = 0;
			// 
			// splitContainer1
			// 
			this.splitContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.splitContainer1.FixedPanel = System.Windows.Forms.FixedPanel.Panel2;
			this.splitContainer1.Location = new System.Drawing.Point(0, 0);
			this.splitContainer1.Name = "splitContainer1";
			this.splitContainer1.Orientation = System.Windows.Forms.Orientation.Horizontal;
			// 
			// splitContainer1.Panel1
			// 
			this.splitContainer1.Panel1.Controls.Add(this.panel1);
			// 
			// splitContainer1.Panel2
			// 
			this.splitContainer1.Panel2.Controls.Add(this.flowLayoutPanel1);
			this.splitContainer1.Size = new System.Drawing.Size(800, 600);
			this.splitContainer1.SplitterDistance = 565;
			this.splitContainer1.TabIndex = 1;
			// 
			// flowLayoutPanel1
			// 
			this.flowLayoutPanel1.Controls.Add(this.btnCancel);
			this.flowLayoutPanel1.Controls.Add(this.btnOk);
			this.flowLayoutPanel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.flowLayoutPanel1.FlowDirection = System.Windows.Forms.FlowDirection.RightToLeft;
			this.flowLayoutPanel1.Location = new System.Drawing.Point(0, 0);
			this.flowLayoutPanel1.Name = "flowLayoutPanel1";
			this.flowLayoutPanel1.Size = new System.Drawing.Size(800, 31);
			this.flowLayoutPanel1.TabIndex = 0;
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(591, 3);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(100, 23);
			this.btnOk.TabIndex = 0;
			this.btnOk.Text = "btnOk";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnCancel
			// 
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.Location = new System.Drawing.Point(697, 3);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = new System.Drawing.Size(100, 23);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "btnCancel";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// FormDBVersion
			// 
			this.AcceptButton = this.btnOk;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new System.Drawing.Size(800, 600);
			this.Controls.Add(this.splitContainer1);
			this.Name = "FormDBVersion";
			this.Text = "Form1";

			this.splitContainer1.Panel1.ResumeLayout(false);
			this.splitContainer1.Panel2.ResumeLayout(false);
			this.splitContainer1.ResumeLayout(false);
			this.flowLayoutPanel1.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// Extends EForm with two events that the form subscribes to, each fired through a public
		/// method that checks for subscribers first. DetailObjectEventArgs carries either an enable
		/// flag or a modified object with its tag, depending on the constructor used, and the
		/// unused fields keep their default values.
		/// </summary>
		private class EFormDetail : EForm, IEMasterDetail {
			// Constructor
			public EFormDetail(Panel panel, string name) : base(panel, name) {
			}

			// DetailObject aktivieren
			public event EventHandler<DetailObjectEventArgs> EnableDetailObject;
			public void OnEnableDetailObject(string prefix, bool enable) {
				if(this.EnableDetailObject != null) {
					this.EnableDetailObject(this, new DetailObjectEventArgs(prefix, enable));
				}
			}

			// DetailObject wurde geaendert
			public event EventHandler<DetailObjectEventArgs> DetailObjectModified;
			public void OnDetailObjectModified(string prefix, EObject detailObject, object detailObjectTag) {
				if(this.DetailObjectModified != null) {
					this.DetailObjectModified(this, new DetailObjectEventArgs(prefix, detailObject, detailObjectTag));
				}
			}

			// Parameter fuer den DetailObject-Aktivier / Modifizier-Event
			public class DetailObjectEventArgs : EventArgs {
				public string prefix;
				public bool enable;
				public EObject detailObject;
				public object detailObjectTag;

				// Constructor
				public DetailObjectEventArgs(string prefix, bool enable) {
					this.prefix = prefix;
					this.enable = enable;
				}

				// Constructor
				public DetailObjectEventArgs(string prefix, EObject detailObject, object detailObjectTag) {
					this.prefix = prefix;
					this.detailObject = detailObject;
					this.detailObjectTag = detailObjectTag;
				}
			}
		}
	}
}
