/*
 * Handles the entry-level actions of the database form: creating, copying, pasting, picking and
 * removing catalog entries, choosing the database files, and a few construction drawing switches.
 * Creating, copying and removing are wrapped in Command objects whose do and undo delegates change
 * both the database and the DataTable bound to dgvMain. Copies and removals run through
 * ExecuteCommandWithUndo, while a new entry is pushed onto commandStack only after it already
 * exists and its properties dialog was confirmed. CopyEntry is the shared copy routine behind both
 * pasting and "copy as new". Most handlers read the catalog from tvwCatalogs, the row from
 * dgvMain, the active entity from currentEntity and the file paths from DBSettings.
 */
using System;
using System.Data;
using System.Collections;
using System.IO;
using System.Text;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Linq;
using ZENTEFEN.UI;
using ZENTEFEN.Controls;
using ZENTEFEN.Database.Tools;

namespace ZENTEFEN.Database
{
	public partial class DBModule : Form
	{
		public static bool NoPrintingAllowed { get; set; } = false;

		/// <summary>
		/// Creates one shared dialog on first access and hands back that same instance afterwards,
		/// so the value the user last entered stays on it between picks.
		/// </summary>
		public static FormSelectTauD65 FormSelectTauD65
		{
			get
			{
				if (formSelectTauD65 == null)
					formSelectTauD65 = new FormSelectTauD65();
				return formSelectTauD65;
			}
		}

		public static bool ShowHeatCapacityInConstructionDetails
		{
			get { return showHeatCapacityInConstructionDetails; }
			set { showHeatCapacityInConstructionDetails = value; }
		}

		/// <summary>
		/// Each key release stops and restarts the timer, which resets its countdown, so while the
		/// user keeps moving through the grid with the keyboard the timer only fires once after the
		/// keys stop.
		/// </summary>
		private void dgvMain_KeyUp(object sender, KeyEventArgs e)
		{
			tmrDataGridView.Stop();
			tmrDataGridView.Start();
		}

		private void dgvMain_CellDoubleClick(object sender, DataGridViewCellEventArgs e)
		{
			// RowIndex is -1 for a header double-click, and double-clicks with Shift, Ctrl or Alt
			// held are left to the grid's own selection handling.
			if (e.RowIndex >= 0 && Control.ModifierKeys == Keys.None)
			{
				dgvMain.CurrentCell = dgvMain[e.ColumnIndex, e.RowIndex];
				SelectEDBObject(Convert.ToInt32(dgvMain.Rows[e.RowIndex].Cells["DataId"].Value));
				// Lets the form process the pending current-cell change before the entry is picked
				// or its details are opened.
				Application.DoEvents();
				if (pickMode)
					btnPick_Click(null, null);
				else
					OpenDetails(DataId);
			}
		}

		private void btnNewEntry_Click(object sender, EventArgs e)
		{
			// Falls das TreeView-Control keinen selektierten oder expanierten Knoten hat, kann nicht eingefügt werden.
			bool isReadOnly;
			// Entries can only be added to a catalog that is below a root node and is not
			// write-protected; admin mode overrides write protection.
			bool isRootCatalogNode;
			if (tvwCatalogs.SelectedNode != null)
			{
				Catalog catalog = GetCatalog(tvwCatalogs.SelectedNode);
				isReadOnly = catalog.writeProtected && !DBSettings.AdminMode;
				isRootCatalogNode = catalog.Parent == null;
			}
			else
			{
				isReadOnly = true;
				isRootCatalogNode = true;
			}
			// Falls back to the first second-level catalog under any root that is not
			// write-protected, and creates a new catalog if none exists. For example, with roots A
			// and B, where A's children are all protected and B has children B1 and B2
			// unprotected, B1 is selected.
			if (isReadOnly || isRootCatalogNode)
			{
				TreeNode targetNode = null;
				foreach (TreeNode node in tvwCatalogs.Nodes)
				{
					foreach (TreeNode node2 in node.Nodes)
					{
						Catalog catalog = GetCatalog(node2);
						if (!catalog.writeProtected)
						{
							targetNode = node2;
							break;
						}
					}
					if (targetNode != null)
						break;
				}
				if (targetNode != null)
					tvwCatalogs.SelectedNode = targetNode;
				else
					btnNewCatalog_Click(btnNewCatalog, EventArgs.Empty);
			}
			// The selection may have changed above, so the flags are computed again. isReadOnly
			// first serves as a "node is selected" test here and is then overwritten with the real
			// write-protection result.
			isReadOnly = tvwCatalogs.SelectedNode != null;
			if (isReadOnly)
			{
				Catalog catalog = GetCatalog(tvwCatalogs.SelectedNode);
				isReadOnly = catalog.writeProtected && !DBSettings.AdminMode;
				isRootCatalogNode = catalog.Parent == null;
			}
			else
			{
				isReadOnly = true;
				isRootCatalogNode = true;
			}
			if (isReadOnly || isRootCatalogNode)
			{
				return;
			}
			// The new id is reserved before the command is built, so undo and redo keep working on
			// the same DataId.
			int iNewId = DBTools.FindFreeEntriesId(currentEntity);// Liefert einen Id für einen freien Eintrag in "DB_main.Data" bzw. "DB_epass.dbo.Datasets"

			// When the new entry is undone, its DataTables are stored on this stack so that redo
			// can write them back. For that reason doCommand restores a deleted entry and
			// undoCommand deletes it.
			Stack<DataTable> undoStack = new Stack<DataTable>();	// Stack, in dem die DataTables des neu eingefügten Eintrags abgelegt werden.
			Command command = new Command(currentEntity);
			command.undoArguments = new object[] { iNewId, undoStack };	// Die Parameter des 'Rückgängigmachens' werden hinzugefügt.
			command.doCommand = new Command.GeneralCommand(UndoDeleteEntryFromDatabase);
			command.undoCommand = new Command.GeneralCommand(DeleteEntryFromDatabaseAux);
			command.name = sender is ToolStripButton ? (sender as ToolStripButton).Text : btnNewEntry.Text;
			Cursor = Cursors.WaitCursor;
			// An installation component needs a component type from cmbBauteil; without a typed
			// choice nothing is created and the cursor is reset.
			if (currentEntity == Entities.InstallationComponents)
			{
				if (!(cmbBauteil.SelectedValue is ZENTEFEN.UI.ESelectChoice))
				{
					Cursor = Cursors.Default;
					return;
				}
				DBTools.AddNewInstComponentToDB(iNewId, GetCurrentCatalogsId(), (EInstallationComponentTypes)(cmbBauteil.SelectedValue as ZENTEFEN.UI.ESelectChoice).id);
			}
			else if (sender == btnNewCompoundMaterial && currentEntity == Entities.Materials)
				DBTools.AddNewCompoundMaterialToDB(iNewId, GetCurrentCatalogsId());
			else
				DBTools.AddNewEntryToDataBase(iNewId, currentEntity, GetCurrentCatalogsId());
			// The row is written first and then the properties dialog opens. If the user cancels,
			// the else branch deletes the row again, so nothing is left over and no command is
			// recorded.
			if (DBTools.OpenEntryProperties(iNewId, currentEntity))	// Es wird ein neuer Eintrag angelegt.
			{
				FillDataGridView();


				// Locates the new row in the refilled grid. count is post-incremented, so after a
				// match it is one past the match's index, and the first-row case adds one by hand
				// so that count - 1 is the index in both cases. Example: new id in row 3 gives
				// count 4 and selects row 3. If there is no match, count stops at Rows.Count and
				// the last row gets selected. An empty grid throws on Rows[0], which the empty
				// catch swallows.
				try
				{
					int count = 0;
					if (Convert.ToInt32(dgvMain.Rows[count].Cells["DataId"].Value) != iNewId)
					{
						while (count < dgvMain.Rows.Count)
							if (Convert.ToInt32(dgvMain.Rows[count++].Cells["DataId"].Value) == iNewId)
							{
								break;
							}
					}
					else
						count++;
					dgvMain.CurrentCell = dgvMain.Rows[count - 1].Cells["Name"];
				}
				catch
				{
				}


				// The command is pushed rather than executed, because the entry already exists in
				// the database at this point.
				commandStack.Push(command);
				AdjustUndoRedoButtons(command);
				RefreshDetails();
			}
			else
			{
				DBTools.DoDeleteEntryFromDatabase(iNewId, null, currentEntity);
			}
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// Clones an entry under targetId. It copies the main row and the language rows from the
		/// current database, then each dependent table for the entity from the main or the
		/// installation database. Every null table from a read ends the copy early, so later tables
		/// stay uncopied. The entry must not yet exist under targetId, because the rows are written
		/// as new rows with the changed key.
		/// </summary>
		private static void CopyEntry(int sourceId, int targetId, Entities entity)
		{
			string tableName = DBSettings.GetEntity(entity).TableName;
			DataTable dataTable = DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT * FROM " + tableName + " WHERE DataId = " + sourceId.ToString(), true);
			if (dataTable == null)
				return;
			// Anything other than exactly one row is reported through DBTools.Error. The method
			// still goes on and rewrites Rows[0].
			if (dataTable.Rows.Count != 1)
				DBTools.Error("Falscher Datenbankeintrag: " + sourceId);
			dataTable.Rows[0]["DataId"] = targetId;
			dataTable.TableName = tableName;
			DatabaseTools.WriteDataTableToDB(DBSettings.strDatabase, dataTable);

			dataTable = DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT * FROM " + tableName + "_Lang WHERE DataId = " + sourceId.ToString(), true);
			if (dataTable == null)
				return;
			// Each language row gets its name prefixed with the localized "copy of" text.
			// DBSettings.langId is switched to the row's language so that ELoc.Get returns the
			// text in that language, then restored. ShortenNameString then fits the result to the
			// entity's name length.
			for (int k = 0; k < dataTable.Rows.Count; k++)
			{
				dataTable.Rows[k]["DataId"] = targetId;
				string prevLangId = DBSettings.langId;
				DBSettings.langId = dataTable.Rows[k]["LangId"].ToString();
				dataTable.Rows[k]["Name"] = DBTools.ShortenNameString(string.Format(ELoc.Get("DBModule.CopyOf", "Kopie von {0}"), dataTable.Rows[k]["Name"]), entity);
				DBSettings.langId = prevLangId;
			}
			dataTable.TableName = tableName + "_Lang";
			DatabaseTools.WriteDataTableToDB(DBSettings.strDatabase, dataTable);

			if (entity == Entities.Materials)
			{
				dataTable = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, "SELECT * FROM Materials_Thickness WHERE DataId = " + sourceId.ToString(), true);
				if (dataTable == null)
					return;
				for (int k = 0; k < dataTable.Rows.Count; k++)
					dataTable.Rows[k]["DataId"] = targetId;
				dataTable.TableName = "Materials_Thickness";
				DatabaseTools.WriteDataTableToDB(DBSettings.strDatabaseMain, dataTable);

				dataTable = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, "SELECT DataId, LayerId, MaterialId, Thickness FROM Compound_Material_Layers WHERE DataId = " + sourceId.ToString(), true);
				if (dataTable == null)
					return;
				for (int k = 0; k < dataTable.Rows.Count; k++)
					dataTable.Rows[k]["DataId"] = targetId;
				dataTable.TableName = "Compound_Material_Layers";
				DatabaseTools.WriteDataTableToDB(DBSettings.strDatabaseMain, dataTable);

                // The material function rows are copied only when both the module setting and the
                // database capability allow them. These rows are keyed by MaterialId, not DataId.
                if (DBModuleSettings.WithEstherData && DBSettings.CanEstherData)
				{
					dataTable = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, "SELECT MaterialId, FunctionId, XValue, YValue FROM Esther_Material_Materialfunction WHERE MaterialId = " + sourceId.ToString(), true);
					if (dataTable == null)
						return;
					for (int k = 0; k < dataTable.Rows.Count; k++)
						dataTable.Rows[k]["MaterialId"] = targetId;
					dataTable.TableName = "Esther_Material_Materialfunction";
					DatabaseTools.WriteDataTableToDB(DBSettings.strDatabaseMain, dataTable);
				}
			}
			else if (entity == Entities.Constructions)
			{
				// Construction layers are keyed by ConstructionId, and component assignments by
				// DataId.
				dataTable = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, "SELECT * FROM Constructions_Layers WHERE ConstructionId = " + sourceId.ToString(), true);
				if (dataTable == null)
					return;
				for (int k = 0; k < dataTable.Rows.Count; k++)
					dataTable.Rows[k]["ConstructionId"] = targetId;
				dataTable.TableName = "Constructions_Layers";
				DatabaseTools.WriteDataTableToDB(DBSettings.strDatabaseMain, dataTable);

				dataTable = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, "SELECT * FROM Components_Constructions_Assignments WHERE DataId = " + sourceId.ToString(), true);
				if (dataTable == null)
					return;
				for (int k = 0; k < dataTable.Rows.Count; k++)
					dataTable.Rows[k]["DataId"] = targetId;
				dataTable.TableName = "Components_Constructions_Assignments";
				DatabaseTools.WriteDataTableToDB(DBSettings.strDatabaseMain, dataTable);
			}
			else if (entity == Entities.Climates)
			{
				dataTable = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, "SELECT * FROM Helena_Climates_Temperatures WHERE DataId = " + sourceId.ToString(), true);
				if (dataTable == null)
					return;
				for (int k = 0; k < dataTable.Rows.Count; k++)
					dataTable.Rows[k]["DataId"] = targetId;
				dataTable.TableName = "Helena_Climates_Temperatures";
				DatabaseTools.WriteDataTableToDB(DBSettings.strDatabaseMain, dataTable);

				dataTable = DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, "SELECT * FROM Helena_Climates_SolarRadiation WHERE DataId = " + sourceId.ToString(), true);
				if (dataTable == null)
					return;
				for (int k = 0; k < dataTable.Rows.Count; k++)
					dataTable.Rows[k]["DataId"] = targetId;
				dataTable.TableName = "Helena_Climates_SolarRadiation";
				DatabaseTools.WriteDataTableToDB(DBSettings.strDatabaseMain, dataTable);
			}
			else if (entity == Entities.InstallationComponents)
			{
				dataTable = DatabaseTools.GetDataTable(DBSettings.strDatabaseEPass, "SELECT * FROM Installation_Components_Data WHERE DataId = " + sourceId.ToString(), true);
				if (dataTable == null)
					return;
				for (int k = 0; k < dataTable.Rows.Count; k++)
					dataTable.Rows[k]["DataId"] = targetId;
				dataTable.TableName = "Installation_Components_Data";
				DatabaseTools.WriteDataTableToDB(DBSettings.strDatabaseEPass, dataTable);
			}
			// Additional data held outside the database is copied by reading it for the source
			// object, changing its dbId to the target and writing it back. This only runs when
			// both delegates are set.
			if (DBTools.ReadAdditionalInformationFromExternalSources != null && DBTools.WriteAdditionalInformationToExternalSources != null)
			{
				EDBObject srcObj = DBTools.GetEDBObjectFromDB(entity, sourceId, false);
				DBTools.ReadAdditionalInformationFromExternalSources(srcObj);
				srcObj.dbId = targetId;
				DBTools.WriteAdditionalInformationToExternalSources(srcObj);
			}
		}

		private void btnInsertCopyEntry_Click(object sender, EventArgs e)
		{
			InsertEntryAsCopy(tvwCatalogs.SelectedNode);
			DgvMainSelectionChanged(null, null);
		}

		/// <summary>
		/// The clipboard format "CatalogEntry" holds an int array: index 0 is the entity and index
		/// 2 is the source DataId. A paste into a grid that shows a different entity is ignored.
		/// node must carry a Catalog in its Tag, because the new assignment goes to that catalog.
		/// The copy is done directly and is not recorded on the undo stack.
		/// </summary>
		private void InsertEntryAsCopy(TreeNode node)
		{
			Entities entity = (Entities)((int[])Clipboard.GetData("CatalogEntry"))[0];
			int sourceId = ((int[])Clipboard.GetData("CatalogEntry"))[2];
			if (entity != currentEntity)
				return;
			int targetId = DBTools.FindFreeEntriesId(currentEntity);
			CopyEntry(sourceId, targetId, currentEntity);
			int catalogsId = ((Catalog)node.Tag).catalogsId;
			InsertCatalogsEntry(targetId, catalogsId, entity);
		}


		private void button3_Click(object sender, EventArgs e)
		{
			if (currentEntity == Entities.Constructions)
				constructionsPage.ePanel.drawingStyle = DrawingStyle.Draw3D;
		}

		private void button4_Click(object sender, EventArgs e)
		{
			if (currentEntity == Entities.Constructions)
				constructionsPage.ePanel.drawingStyle = DrawingStyle.Draw2DLayer;

		}

		private void button5_Click(object sender, EventArgs e)
		{
			if (currentEntity == Entities.Constructions)
				constructionsPage.ePanel.drawingStyle = DrawingStyle.Draw2DConstruction;
		}

		private void button6_Click(object sender, EventArgs e)
		{
			if (currentEntity == Entities.Constructions)
				constructionsPage.ePanel.drawingStyle = DrawingStyle.None;
		}

        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
			if (currentEntity == Entities.Constructions)
				constructionsPage.ePanel.showSymmetric = checkBox1.Checked;

		}

        /// <summary>
        /// The dialog result is set to OK first, so the form closes as confirmed even if no row is
        /// selected. In that case _pickedDataId takes whatever DataId currently holds.
        /// </summary>
        private void btnPick_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			if (dgvMain.SelectedRows.Count > 0)
			{
				SelectEDBObject(Convert.ToInt32(dgvMain.SelectedRows[0].Cells["DataId"].Value));
				// A window picked while tauD65 must be positive, and whose value is zero or less,
				// asks the user for a value through the shared dialog. A cancelled dialog keeps
				// the old value.
				if (edbObj is EWindow && checkIfTauD65GT0 && (edbObj as EWindow).tauD65 <= 0)
				{
					if (FormSelectTauD65.ShowDialog() == DialogResult.OK)
						(edbObj as EWindow).tauD65 = FormSelectTauD65.Tau_D65;
				}
			}
			_pickedDataId = DataId;
		}

		private void SelectEDBObject(int dId)
		{
			edbObj = DBTools.GetEDBObjectFromDB(currentEntity, dId, false);
		}


		private void btnCancel_Click(object sender, EventArgs e)
		{
			DialogResult = DialogResult.Cancel;
			edbObj = null;
		}

		/// <summary>
		/// Restricted admins can only change the main database path. Full admins get a context
		/// menu, built once and reused, that routes through the item Tag ("main" or "epass").
		/// </summary>
		private void btnSelectDB_Click(object sender, EventArgs e)
		{
			if (DBSettings.RestrictedAdminMode)
				SelectDBMain(); // Nur der main-Pfad kann geändert werden.
			else if (DBSettings.FullAdminMode)
			{
				if (cmsSelectDB == null)
				{
					cmsSelectDB = new ContextMenuStrip();
					ToolStripItem tsi = new ToolStripMenuItem("Bautechnik (DB_main)");
					tsi.Tag = "main";
					cmsSelectDB.Items.Add(tsi);
					tsi = new ToolStripMenuItem("Anlagentechnik (DB_epass)");
					tsi.Tag = "epass";
					cmsSelectDB.Items.Add(tsi);
					cmsSelectDB.ItemClicked += new ToolStripItemClickedEventHandler(cmsSelectDB_ItemClicked);
				}
				cmsSelectDB.Show(Control.MousePosition);
			}
		}

		private void cmsSelectDB_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			cmsSelectDB.Close(ToolStripDropDownCloseReason.ItemClicked);

			if (e.ClickedItem.Tag is string && e.ClickedItem.Tag.ToString() == "main")
			{
				SelectDBMain();
			}
			else if (e.ClickedItem.Tag is string && e.ClickedItem.Tag.ToString() == "epass")
			{
				SelectDBEpass();
			}
		}

		/// <summary>
		/// The active path DBSettings.strDatabase is switched only when the current entity lives in
		/// that file. Installation components use the installation database and all other entities
		/// use the main one. Calling ChangeCurrentEntity with the same entity reloads the view from
		/// the new file.
		/// </summary>
		private void SelectDBEpass()
		{
			if (ZENTEFEN.Database.Tools.DatabaseTools.SelectDB(ref DBSettings.strDatabaseEPass, true))
			{
				if (currentEntity == Entities.InstallationComponents)
					DBSettings.strDatabase = DBSettings.strDatabaseEPass;

				DBFilenameEPass = DBSettings.strDatabaseEPass;
				SetDBToolTips();
				ChangeCurrentEntity(currentEntity);

			}
		}

		private void SelectDBMain()
		{
			if (ZENTEFEN.Database.Tools.DatabaseTools.SelectDB(ref DBSettings.strDatabaseMain, false))
			{
				if (currentEntity != Entities.InstallationComponents)
					DBSettings.strDatabase = DBSettings.strDatabaseMain;

				DBFilename = DBSettings.strDatabaseMain;
				// The cached database version and materials types table belong to the old file, so
				// they are dropped here and read again from the new one.
				DBSettings.ResetDBVersion();
				materialsTypesTable = null;
				SetDBToolTips();
				ChangeCurrentEntity(currentEntity);

			}
		}

		private void SetDBToolTips()
		{
			if (File.Exists(DBSettings.strDatabase))
			{
				btnSelectDB.ToolTipText = DBSettings.strDatabase;
				// If the version cannot be read, the version tooltip keeps its previous text.
				try
				{
					btnDBVersion.ToolTipText = string.Format("aktuelle Version: {0}", DatabaseTools.GetDBVersion(DBSettings.strDatabase).version);
				}
				catch
				{
				}
			}
			else
			{
				btnSelectDB.ToolTipText = "keine Datenbank ausgewählt";
				btnDBVersion.ToolTipText = "Versionskontrolle";
			}
		}

		/// <summary>
		/// Copies the current entry into the current catalog. If that catalog is read-only or a
		/// root, the user chooses a target catalog first.
		/// </summary>
		private void tsbtnCopyNew_Click(object sender, EventArgs e)
		{
			int destinationCatalogsId = GetCurrentCatalogsId();
			bool hasToSelectTargetId = true;
			bool treeViewIsUpToDate = false;
			// Falls das TreeView-Control keinen selektierten oder expanierten Knoten hat, muss der Benutzer ein Ziel für die Kopie selektieren.
			bool isReadOnly;
			bool isRootCatalogNode;
			if (tvwCatalogs.SelectedNode != null)
			{
				Catalog catalog = GetCatalog(tvwCatalogs.SelectedNode);
				isReadOnly = catalog.writeProtected && !DBSettings.AdminMode;
				isRootCatalogNode = catalog.Parent == null;
			}
			else
			{
				isReadOnly = true;
				isRootCatalogNode = true;
			}
			// Materials flagged isWufi cannot be copied while the module runs without that extra
			// data, because the copy would leave out their dynamic values.
			if (currentEntity == Entities.Materials && !DBModuleSettings.WithEstherData)
			{
				var material = DBTools.GetEDBObjectFromDB(currentEntity, DataId, false) as EMaterial;
				if (material != null && material.isWufi)
				{
					MessageBox.Show(ELoc.Get("Database.CopyOfWufiMaterialNotAllowed", "Für diesen Baustoff kann keine Kopie angelegt werden, da dynamische Kennwerte für eine Feuchteschutzberechnung mit WELSALIN Esther vorhanden sind."));
					return;
				}
			}

            if (isReadOnly || isRootCatalogNode)
			{
				Entities entity = currentEntity;
				string infoText = "Bitte wählen Sie einen Katalog aus, in welchem die Kopie angelegt werden soll.";
				FormSelectCatalog f = new FormSelectCatalog(entity, infoText);

				if (f.ShowDialog() == DialogResult.OK)
				{
					Catalog catalog = f.Catalog;
					// A negative catalogsId marks a catalog that the user created in the selection
					// dialog. It gets a free id and is written to the database, and the tree is
					// rebuilt after the copy so the new catalog appears.
					if (catalog.catalogsId < 0)
					{
						catalog.catalogsId = FindFreeCatalogsId(entity);
						WriteCatalogToDB(entity, f.RootCatalogsId, catalog);
						treeViewIsUpToDate = true;
					}
					destinationCatalogsId = catalog.catalogsId;
					hasToSelectTargetId = true;
				}
				else
					return;
			}
            int sourceId = DataId;
            int targetId = PerformEntryCopy(sourceId, destinationCatalogsId, currentEntity);
            if (treeViewIsUpToDate)
                FillTree(tvwCatalogs);
            if (hasToSelectTargetId)
            {
                // initialDataId is set to the copy's id before the target catalog is selected, in
                // the same way InsertAssignment sets it before refilling the grid.
                initialDataId = targetId;
                SelectCatalog(destinationCatalogsId);
            }
		}

        /// <summary>
        /// Walks every node of the tree, not just the top level, and selects the first node whose
        /// catalog has catId. Nothing happens if no node matches.
        /// </summary>
        private void SelectCatalog(int catId)
        {
            // Alle TreeNode der der Hierarchie durchlaufen, und den TreeNode mit catId finden.
            foreach (TreeNode node in tvwCatalogs.GetAllTreeNodes(null))
            {
                Catalog catalog = GetCatalog(node);
                if (catalog != null && catalog.catalogsId == catId)
                {
                    node.EnsureVisible();
                    SelectTreeNode(node);
                    break;
                }
            }
        }

		/// <summary>
		/// The new id is taken before the command is executed and stored in doArguments, so redo
		/// copies to the same id that undo deletes. The command name uses the first selected grid
		/// row, so a row must be selected.
		/// </summary>
		private int PerformEntryCopy(int dId, int catId, Entities entity)
		{
			int iNewId = DBTools.FindFreeEntriesId(entity);
			Command command = new Command(entity);
			command.doArguments = new object[] { dId, iNewId, catId, entity };
			command.doCommand = new Command.GeneralCommand(CopyEntryAsNew);
			command.undoCommand = new Command.GeneralCommand(UndoCopyEntryAsNew);
			command.name = string.Format(ELoc.Get("DBModule.Command.CopyEntry", "Kopie von \"{0}\" anlegen"),
				dgvMain.SelectedRows[0].Cells["Name"].Value);
			ExecuteCommandWithUndo(command);
			return iNewId;
		}


		private object[] CopyEntryAsNew(object[] args)
		{
			int sourceId = (int)args[0];
			int targetId = (int)args[1];
			int catId = (int)args[2];
			Entities entity = (Entities)args[3];
			CopyEntry(sourceId, targetId, entity);
			InsertCatalogsEntryAux(new object[] { targetId, catId, entity });
			return args;
		}

		/// <summary>
		/// Removes the copy from the bound DataTable; Rows.Find depends on the table's primary key
		/// being DataId. It then deletes the entry from the database for currentEntity rather than
		/// the entity in args[3].
		/// </summary>
		private object[] UndoCopyEntryAsNew(object[] args)
		{
			int iNewId = (int)args[1];
			DataRow row = (dgvMain.DataSource as DataTable).Rows.Find(iNewId);
			if (row != null)
			{
				(dgvMain.DataSource as DataTable).Rows.Remove(row);
				UpdateEntryCount();
			}
			DBTools.DoDeleteEntryFromDatabase(iNewId, null, currentEntity);
			return args;
		}

		private void btnRemoveEntry_Click(object sender, EventArgs e)
		{
			// Builds a comma-separated list of every catalog id under every root node, for the SQL
			// IN clause below.
			StringBuilder sb = new StringBuilder();
			foreach (TreeNode node in tvwCatalogs.Nodes)
			{
				if (sb.Length != 0) sb.Append(", ");
				sb.Append(GetAllSubCatalogs(node));
			}
			int dId = DataId;
			Entity entity = DBSettings.GetEntity(currentEntity);
			DataTable dataTable = DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT * FROM Catalogs_Assignments WHERE EntitiesId = " + DatabaseTools.ConvertToDBString(entity.EntitiesId) + " AND CatalogsId IN ( " + sb + " ) AND DataId = " + DatabaseTools.ConvertToDBString(dId), true);
			if (dataTable == null)
				return;
			Debug.Assert(dataTable.Rows.Count != 0, "btnRemoveEntry_Click: Eintrag ist in keinem der sichtbaren Kataloge enthalten.");
			// If the entry appears in exactly one visible catalog, the code checks its assignments
			// in all catalogs. With one assignment overall, removing it deletes the whole entry.
			// With several, the entry only becomes unreachable for the user. With more than one
			// visible assignment, the entry is removed from the current catalog without asking.
			if (dataTable.Rows.Count == 1)
			{
				dataTable = DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT * FROM Catalogs_Assignments WHERE EntitiesId = " + DatabaseTools.ConvertToDBString(entity.EntitiesId) + " AND DataId = " + DatabaseTools.ConvertToDBString(dId), true);
				if (dataTable == null)
					return;
				string sMessage1 = string.Empty, sMessage2 = string.Empty;

				switch (currentEntity)
				{
					case Entities.Materials: sMessage1 = ELoc.Get("DBModule.RemoveMaterialCompletely", "Wenn Sie diesen Katalogeintrag löschen, wird der komplette Baustoff gelöscht.\n\nMöchten Sie dennoch fortfahren?");
						sMessage2 = ELoc.Get("DBModule.RemoveMaterial", "Wenn Sie diesen Katalogeintrag löschen, wird der Baustoff für Sie nicht mehr zugänglich sein.\n\nMöchten Sie dennoch fortfahren?");
						break;
					case Entities.Constructions: sMessage1 = ELoc.Get("DBModule.RemoveConstructionCompletely", "Wenn Sie diesen Katalogeintrag löschen, wird die komplette Konstruktion gelöscht.\n\nMöchten Sie dennoch fortfahren?");
						sMessage2 = ELoc.Get("DBModule.RemoveConstruction", "Wenn Sie diesen Katalogeintrag löschen, wird die Konstruktion für Sie nicht mehr zugänglich sein.\n\nMöchten Sie dennoch fortfahren?");
						break;
					case Entities.Climates: sMessage1 = ELoc.Get("DBModule.RemoveClimateCompletely", "Wenn Sie diesen Katalogeintrag löschen, wird das komplette Klima gelöscht.\n\nMöchten Sie dennoch fortfahren?");
						sMessage2 = ELoc.Get("DBModule.RemoveClimate", "Wenn Sie diesen Katalogeintrag löschen, wird das Klima für Sie nicht mehr zugänglich sein.\n\nMöchten Sie dennoch fortfahren?");
						break;
					case Entities.Windows: sMessage1 = ELoc.Get("DBModule.RemoveWindowCompletely", "Wenn Sie diesen Katalogeintrag löschen, wird das komplette Fenster gelöscht.\n\nMöchten Sie dennoch fortfahren?");
						sMessage2 = ELoc.Get("DBModule.RemoveWindow", "Wenn Sie diesen Katalogeintrag löschen, wird das Fenster für Sie nicht mehr zugänglich sein.\n\nMöchten Sie dennoch fortfahren?");
						break;
					case Entities.EnergySources: sMessage1 = ELoc.Get("DBModule.RemoveEnergySourceCompletely", "Wenn Sie diesen Katalogeintrag löschen, wird der komplette Energieträger gelöscht.\n\nMöchten Sie dennoch fortfahren?");
						sMessage2 = ELoc.Get("DBModule.RemoveEnergySource", "Wenn Sie diesen Katalogeintrag löschen, wird der Energieträger für Sie nicht mehr zugänglich sein.\n\nMöchten Sie dennoch fortfahren?");
						break;
					case Entities.InstallationComponents: sMessage1 = ELoc.Get("DBModule.RemoveInstallationComponentCompletely", "Wenn Sie diesen Katalogeintrag löschen, wird die komplette Anlagenkomponente gelöscht.\n\nMöchten Sie dennoch fortfahren?");
						sMessage2 = ELoc.Get("DBModule.RemoveInstallationComponent", "Wenn Sie diesen Katalogeintrag löschen, wird die Anlagenkomponente für Sie nicht mehr zugänglich sein.\n\nMöchten Sie dennoch fortfahren?");
						break;
					case Entities.Glazings: sMessage1 = ELoc.Get("DBModule.RemoveGlazingCompletely", "Wenn Sie diesen Katalogeintrag löschen, wird die komplette Verglasung gelöscht.\n\nMöchten Sie dennoch fortfahren?");
						sMessage2 = ELoc.Get("DBModule.RemoveGlazing", "Wenn Sie diesen Katalogeintrag löschen, wird die Verglasung für Sie nicht mehr zugänglich sein.\n\nMöchten Sie dennoch fortfahren?");
						break;
					// For Entities.None both messages stay empty, and any entity not listed
					// throws.
					case Entities.None:
						break;
					default:
						throw new ArgumentOutOfRangeException();
				}

                // A full delete runs DeleteEntryFromDatabase directly instead of a Command.
                // Afterwards the same row index is selected again, moved back to the last row if
                // the list got shorter. Example: deleting row 4 of 5 leaves 4 rows, so index 4
                // becomes 3.
                if (dataTable.Rows.Count == 1)
                {
                    if (MessageBox.Show(sMessage1, ELoc.Get("DBModule.ConfirmDelete", "Löschen bestätigen"),
                        MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.Yes)
                    {
                        int index = dgvMain.SelectedRows[0].Index;
                        DeleteEntryFromDatabase(DataId);
						if (dgvMain.Rows.Count > 0)
						{
							while (index >= dgvMain.Rows.Count) index--;
							dgvMain.Rows[index].Selected = true;
						}
                    }
                    return;
				}
                else if (MessageBox.Show(sMessage2, ELoc.Get("DBModule.ConfirmDelete", "Löschen bestätigen"),
					MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) != DialogResult.Yes)
				{
					return;
				}
			}
			// args hold the entity, the catalog id and the DataId in that order. RemoveAssignment
			// and InsertAssignment read the same array, so each undoes the other.
			Command command = new Command(currentEntity);
			command.doArguments = new object[] { currentEntity, GetCurrentCatalogsId(), dId };
			command.doCommand = new Command.GeneralCommand(RemoveAssignment);
			command.undoCommand = new Command.GeneralCommand(InsertAssignment);
			command.name = btnRemoveEntry.Text;
			ExecuteCommandWithUndo(command);
		}

		private object[] RemoveAssignment(object[] args)
		{
			DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new String[] { "DELETE FROM Catalogs_Assignments WHERE EntitiesId = "
																				   + DatabaseTools.ConvertToDBString(DBSettings.GetEntity((Entities)args[0]).EntitiesId) + " AND CatalogsId = "
																				   + DatabaseTools.ConvertToDBString((int)args[1]) + " AND DataId = "
																				   + DatabaseTools.ConvertToDBString((int)args[2]) });
			// The row is also removed from the grid's DataTable so the view matches the database
			// without a full refill.
			DataRow row = (dgvMain.DataSource as DataTable).Rows.Find((int)args[2]);
			if (row != null)
			{
				(dgvMain.DataSource as DataTable).Rows.Remove(row);
				UpdateEntryCount();
			}
			return args;
		}

		private object[] InsertAssignment(object[] args)
		{
			DatabaseTools.DBExecuteNonQuery(DBSettings.strDatabase, new String[] { "INSERT INTO Catalogs_Assignments ( CatalogsId, EntitiesId, DataId ) VALUES ( "
																				   + DatabaseTools.ConvertToDBString((int)args[1]) + ", " + DatabaseTools.ConvertToDBString(DBSettings.GetEntity((Entities)args[0]).EntitiesId) + ", "
																				   + DatabaseTools.ConvertToDBString((int)args[2]) + " )" });
			// The selection handler is detached while the grid is refilled, so it does not run for
			// the intermediate selections. initialDataId keeps the current entry for the refill.
			dgvMain.SelectionChanged -= DgvMainSelectionChanged;
			initialDataId = DataId;
			FillDataGridView();
			dgvMain.SelectionChanged += DgvMainSelectionChanged;
			return args;
		}

		/// <summary>
		/// Uses the selected node first, then a node kept in tvwCatalogs.Tag. It returns -1 when
		/// there is neither. Both nodes must carry a Catalog in their Tag.
		/// </summary>
		private int GetCurrentCatalogsId()
		{
			if (tvwCatalogs.SelectedNode != null)
				return (tvwCatalogs.SelectedNode.Tag as Catalog).catalogsId;
			else if (tvwCatalogs.Tag is TreeNode)
				return ((tvwCatalogs.Tag as TreeNode).Tag as Catalog).catalogsId;
			else return -1;
		}

		private void button1_Click(object sender, EventArgs e)
		{
			// Prints through pd_PrintPage. With no printer settings changed, PrintDocument.Print
			// sends the page to the default printer.
			PrintDocument pd = new PrintDocument();
			pd.PrintPage += pd_PrintPage;
			pd.Print();
		}
	}
}
