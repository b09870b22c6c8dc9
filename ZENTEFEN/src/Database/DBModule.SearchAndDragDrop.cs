using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Resources;
using System.Windows.Forms;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using ZENTEFEN.Database.Tools;

namespace ZENTEFEN.Database
{
	public partial class DBModule : System.Windows.Forms.Form
	{
		#region Hilfsmethoden
		
		/// <summary>
		/// This joins items with ", ", so {1, 2, 3} gives "1, 2, 3" and an empty sequence gives an
		/// empty string. A null item adds nothing but still gets its separator.
		/// </summary>
		internal static string GetCSV<T>(IEnumerable<T> elements)
		{
			StringBuilder sb = new StringBuilder();
			bool first = true;
			foreach (T obj in elements)
			{
				if (first)
				{
					first = false;
				}
				else
				{
					sb.Append(", ");
				}
				sb.Append(obj);
			}
			return sb.ToString();
		}
		
		/// <summary>
		/// Every space-separated word must occur somewhere in the column. For column Name and
		/// search "ab c*", the result is "( Name LIKE '%ab%' AND Name LIKE '%c%%' )". An empty
		/// search, or repeated spaces, yields '%%' terms, which match any non-null value.
		/// </summary>
		internal static string GetSQLSearchString(string columnName, string search)
		{
			StringBuilder stringBuilder = new StringBuilder("( ");
			string[] strArray = search.Split(new char[] { ' ' });
			for (int index = 0; index < strArray.Length; ++index)
			{
				stringBuilder.Append(columnName);
				stringBuilder.Append(" LIKE ");
				stringBuilder.Append("'%");
				// Quotes are doubled for the SQL literal, and the wildcards ? and * become the
				// LIKE wildcards _ and %.
				stringBuilder.Append(strArray[index].Replace("'", "''").Replace('?', '_').Replace('*', '%'));
				stringBuilder.Append("%' AND ");
			}
			// This drops the trailing "AND " and leaves the space before the closing bracket.
			stringBuilder.Remove(stringBuilder.Length - 4, 4);
			stringBuilder.Append(")");
			return stringBuilder.ToString();
		}
		
		private void rbtnEn_CheckedChanged(System.Object sender, System.EventArgs e)
		{
			// CheckedChanged fires for the button losing its check too; only the newly checked one
			// rebuilds. The rbtnDe handler runs the same steps and must stay in step.
			if (rbtnEn.Checked)
			{
				DBSettings.localeId = "en_EN";
				InitializeLanguage();
				
				// The catalog selection is dropped before the columns, menu, entity and tree are
				// rebuilt for the new language.
				catalogsId = -1;
				InitColumnTable();
				
				InitializeDropDownMenu();
				
				ChangeCurrentEntity(initialEntity);
				
				FillTree(tvwCatalogs);
			}
		}
		
		private void rbtnDe_CheckedChanged(System.Object sender, System.EventArgs e)
		{
			if(rbtnDe.Checked)
			{	
				DBSettings.localeId = "de_DE";
				InitializeLanguage();
				
				catalogsId = -1;
				InitColumnTable();
				
				InitializeDropDownMenu();
				
				ChangeCurrentEntity(initialEntity);
				
				FillTree(tvwCatalogs);
			}
		}
		
		private void tsbtnSearch_Click(System.Object sender, System.EventArgs e)
		{
			SearchEntries(true);
		}
		
		private void tstbxSearch_Leave(System.Object sender, System.EventArgs e)
		{
			SearchEntries(true);
		}
		
		private void SearchEntries(bool appendToAutoCompleteStrings)
		{
			if(formLoading) return;
			
			// The background worker is turned off for the search and restored to the caller's
			// value at the end.
			bool tmp = useBackgroundWorker;
			useBackgroundWorker = false;
			
			if(appendToAutoCompleteStrings && !string.IsNullOrEmpty(SearchText) && !tbSearch.AutoCompleteCustomSource.Contains(SearchText))
			{
				//in die Auto-Complete-Liste aufnehmen
				tbSearch.AutoCompleteCustomSource.Add(SearchText);
				// Autocomplete lists are kept per entity.
				autoCompleteStrings[currentEntity] = tbSearch.AutoCompleteCustomSource;
			}
			
			// This refills only when the text changed and not both values are empty; null and ""
			// count alike. lastSearchString therefore always holds the last text the grid was
			// actually filtered by.
			if(lastSearchString != SearchText && (!string.IsNullOrEmpty(lastSearchString) || !string.IsNullOrEmpty(SearchText)))
			{
				//Suche nach geöffneten Katalogen beenden
				FillDataGridView();
				
				//Nur wenn tatsächlich gesucht wurde
				lastSearchString = SearchText;
			}
			RefreshDetails();
			
			useBackgroundWorker = tmp;
		}
		
		private void tsbtnAll_Click(System.Object sender, System.EventArgs e)
		{
			bool tmp = useBackgroundWorker;
			useBackgroundWorker = false;
			
			// This records the search that was last applied, not the box text, before the box is
			// cleared.
			if(!string.IsNullOrEmpty(lastSearchString) && !tbSearch.AutoCompleteCustomSource.Contains(lastSearchString))
			{
				//in die Auto-Complete-Liste aufnehmen
				tbSearch.AutoCompleteCustomSource.Add(lastSearchString);
				autoCompleteStrings[currentEntity] = tbSearch.AutoCompleteCustomSource;
			}
			tbSearch.Clear();
			
			//Falls bereits gerade in den Bauteil/Gewerk-Comboboxen gesucht wird, diese zurücksetzen
			if(currentEntity == Entities.Constructions)
			{
				if(cmbBauteil.Items.Count > 0) cmbBauteil.SelectedIndex = 0;
				if(cmbGewerk.Items.Count > 0) cmbGewerk.SelectedIndex = 0;
			}
			
			FillDataGridView();
			// This is reset after the fill so the next SearchEntries sees any new text as a
			// change.
			lastSearchString = string.Empty;
			RefreshDetails();
			
			useBackgroundWorker = tmp;
		}
		
		private static int FindFreeCatalogsId(int maximum, Entities entity)
		{
			DataTable dataTable = DatabaseTools.GetDataTable(GetDBFilename(entity), $"SELECT MAX(Id) FROM Catalogs WHERE Id < {maximum}", true);
			if(dataTable == null) return -1;
			
			// The next id is one above the highest id below the limit.
			int newCatalogsId = Convert.ToInt32(dataTable.Rows[0][0]) + 1;
			if(newCatalogsId > maximum)
			{
				DBTools.Error("Es konnte kein neuer Katalog erstellt werden:\n" +
				              $"catalogsId, maximum = {newCatalogsId}{maximum}");
				return -1;
			}
			return newCatalogsId;
		}
		
		/// <summary>
		/// Finde die nächste freie CatalogId für ein Objekt des gesuchten Types.
		/// Falls eine neue CatalogId benötigt wird, dann aber kein Block von geeigneten Ids mehr besteht, wird -1 zurückgegeben.
		/// </summary>
		public static int FindFreeCatalogsId(Entities entity)
		{
			// Outside admin mode the result is never below offsetUserCatalogs; a -1 from the query
			// is also raised to that offset. In admin mode ids are searched below 999999999.
			if(DBSettings.AdminMode)
			{
				return FindFreeCatalogsId(999999999, entity);
			}
			else
			{
				//In der Datenbank kann die ID zwar 'verbraucht' sein, für das aktuelle Projekt aber noch frei sein.
				return Math.Max(FindFreeCatalogsId(int.MaxValue, entity), DBSettings.offsetUserCatalogs);
			}
		}
		
		private void CopyEntryToClipboard()
		{
			// The "CatalogEntry" payload is always {entity, catalogsId, dataId}. DragOver,
			// DragDrop and RefreshButtons read it by these indexes, so the order must not change.
			Clipboard.SetData("CatalogEntry", new int[]{(int)currentEntity, GetCurrentCatalogsId(), DataId});
			
			RefreshButtons();
		}
		
		private void RefreshButtons()
		{
			bool treeNodeIsSelected = tvwCatalogs.SelectedNode != null;
			bool dataGridViewRowIsSelected = dgvMain.SelectedRows.Count > 0;
			
			//Katalog hinzufügen/verschieben/kopieren:
			bool entryIsInClipboard;
			bool treeNodeIsInClipboard;
			bool rootNodeSelected;
			bool readOnly; //gilt sowohl für die Tabelle als auch für den aktiven Katalog
			// Clipboard access can throw while another process holds the clipboard. Both paste
			// flags then count as false.
			try
			{
				entryIsInClipboard = Clipboard.ContainsData("CatalogEntry");
				treeNodeIsInClipboard = Clipboard.ContainsData(typeof(TreeNode).ToString());
				
				if(treeNodeIsSelected && treeNodeIsInClipboard)
				{
					//Baumknoten verschieben
					TreeNode treeNode = (TreeNode)Clipboard.GetData(typeof(TreeNode).ToString());
					treeNodeIsInClipboard = 
						tvwCatalogs.SelectedNode != treeNode &&         //nicht auf sich selbst verschieben
						!DBTools.ContainsNode(tvwCatalogs.SelectedNode, treeNode); //nicht in Kindknotten verschieben
				}
			}
			catch
			{
				entryIsInClipboard = false;
				treeNodeIsInClipboard = false;
			}
			// With no selected node everything catalog-related counts as read-only root, which
			// disables delete, copy and both inserts.
			if(treeNodeIsSelected)
			{
				Catalog selectedCatalog = GetCatalog(tvwCatalogs.SelectedNode);
				readOnly = (selectedCatalog.writeProtected && !DBSettings.AdminMode);
				rootNodeSelected = selectedCatalog.Parent == null;
			}
			else
			{
				readOnly = true;
				rootNodeSelected = true;
			}
			//Katalog neu anlegen ist immer verfügbar
			btnNewCatalog.Enabled = true;
			
			//Katalog-Eigenschaften ansehen
			btnCatalogProperties.Visible = false;
			if(btnCatalogProperties.Visible)
				btnCatalogProperties.Enabled = treeNodeIsSelected;
			
			//Löschen wenn:
			//	keine writeProtection
			//und nicht der Root-Knoten (da muss dann hinzugefügt werden)
			btnDeleteCatalog.Enabled = (!readOnly && !rootNodeSelected);
			
			//Kopieren wenn der aktuelle Knoten nicht der Root-Knoten ist
			btnCopyCatalog.Enabled = !rootNodeSelected;
			
			//Einfügen wenn:
			//	eine node im Clipboard ist
			//und nicht readOnly
			btnInsertIntoCatalog.Enabled = treeNodeIsInClipboard && !readOnly;
			
			//Neuen Eintrag in Datenbank erstellen
			btnNewEntry.Enabled = btnNewCompoundMaterial.Enabled = AllowAddNewMaterials || currentEntity != Entities.Materials;
			
			//Einfügen wenn:
			//	eine row im Clipboard ist
			//und nicht readOnly
			//und kein Rootknoten aktiv ist
			btnInsertEntry.Enabled = btnInsertEntryAsCopy.Enabled = entryIsInClipboard && !readOnly && !rootNodeSelected;
			
			//Nur verfügbar wenn dataGridViewRow ausgewählt wurde
			btnCopyNew.Enabled = dataGridViewRowIsSelected && DBSettings.EnableObjectCopy;
			
			//Eigenschaften des Eintrags einsehen/bearbeiten
			bool isProtectedEntity;
			if(dataGridViewRowIsSelected)
			{
				// Entries with a DataId below minUserDataId are protected outside admin mode. They
				// can only be viewed, not changed or deleted.
				isProtectedEntity = (Convert.ToInt32(dgvMain.SelectedRows[0].Cells["DataId"].Value) < DBSettings.minUserDataId
				                     && !DBSettings.AdminMode);
			}
			else
			{
				isProtectedEntity = true;
			}
			btnEntryProperties.Enabled = dataGridViewRowIsSelected;
			if(isProtectedEntity)
				btnEntryProperties.Text = ELoc.Get("btnEntryProperties.Text.protected", "Details anzeigen");
			else
				btnEntryProperties.Text = entryName + " " + ELoc.Get("btnEntryProperties.Text", "ändern");
			
			//Löschen des Eintrags aus der DB (wenn vom Administrator nur unter Datenbank -> Eintreg löschen
			btnDeleteEntry.Enabled = !isProtectedEntity;
			
			//Entfernen des Eintrags aus dem Katalog
			//nur wenn kein ReadOnly (sowohl aktueller Katalog als auch dataGridViewRow) und eine Row markiert ist (kein Leerer Katalog)
			btnRemoveEntry.Enabled = (!readOnly & dataGridViewRowIsSelected);
			
			//Eintrag kopieren
			btnCopyEntry.Enabled = dataGridViewRowIsSelected;
			
			btnImportWufiMaterial.Enabled = !readOnly;
			
			// This is called directly with null arguments to relayout the toolbar after the texts
			// and states above changed.
			toolStrip2_Resize(null, null);
		}
		
		private void RefreshDetails()
		{
			//Die Details müssen neu geladen werden
			lastSelectedDataId = -1;
			// Resetting lastSelectedDataId makes the selection handler reload even when the same
			// row stays selected. It is called with null arguments.
			DgvMainSelectionChanged(null, null);
		}
		
		private void ShowProperties(TreeNode node)
		{
		}
		
		private void tvwCatalogs_ItemDrag(object sender, ItemDragEventArgs e) 
		{ 
			// Set the drag node and initiate the DragDrop 
			TreeNode dragNode = (TreeNode)e.Item;
			
			// Writable catalogs (or any catalog in admin mode) can be moved. A protected non-root
			// catalog can only be copied, and a protected root cannot be dragged at all.
			if(!((Catalog)dragNode.Tag).writeProtected || DBSettings.AdminMode)
			{
				if (e.Button == System.Windows.Forms.MouseButtons.Left)
					DoDragDrop(dragNode, DragDropEffects.Move); 
				else if(e.Button == System.Windows.Forms.MouseButtons.Right)
					DoDragDrop(dragNode, DragDropEffects.Move | DragDropEffects.Copy); 
			}
			else if(dragNode.Parent != null)
			{
				//Nur dann kopieren, wenn der Katalog read-only, aber nicht Root ist
				//--> Root kann zwar bei allen Datenbanken (außer Materialdatenbank) gelesen werden, wird aber
				//automatisch aktualisiert, kann also nicht kopiert werden
				DoDragDrop(dragNode, DragDropEffects.Copy); 
			}
			
			// DoDragDrop blocks until the drop ends, so the hover highlight is cleared only after
			// the whole drag.
			tmrTreeView.Stop();
			if(tmrTreeView.Tag != null)
			{
				((TreeNode)tmrTreeView.Tag).BackColor = Color.Empty;
				tmrTreeView.Tag = null;
			}
		} 
		
		private void tvwCatalogs_DragOver(object sender, DragEventArgs e) 
		{ 
			// Retrieve the client coordinates of the drop location.
			Point targetPoint = tvwCatalogs.PointToClient(new Point(e.X, e.Y)); 
			
			// Retrieve the node at the drop location. 
			TreeNode targetNode = tvwCatalogs.GetNodeAt(targetPoint);
			TreeNode dragNode = null;
			
			// KeyState bit 2 is the right mouse button and bit 8 the Ctrl key. A right-button drag
			// therefore reports Move | Copy, which is neither plain Move nor plain Copy, so the
			// drop opens the context menu instead of acting at once.
			if(targetNode != null)
			{
				// Confirm that the node at the drop location is not the dragNode and that target node isn't null
				// (for example if you drag outside the control)
				//Use Control key to copy instead of move
				
				bool movePressed = (e.KeyState & 2) == 2; //ctrl-Taste
				bool copyPressed = (e.KeyState & 8) == 8; //alt-Taste
				
				Catalog targetCat = GetCatalog(targetNode);
				bool targetCreateable = !targetCat.writeProtected || DBSettings.AdminMode;
				if(e.Data.GetDataPresent(typeof(TreeNode)))
				{
					dragNode = (TreeNode)e.Data.GetData(typeof(TreeNode));
					//nur allows drops when dragNode exists 
					//--> move/copy auf target node möglich wenn
					//nicht ReadOnly, 
					//nicht auf sich selbst verschieben/kopieren 
					//nicht in Kindknoten verschieben
					//und nicht in den gleichen Knoten verschieben
					targetCreateable = targetCreateable && !dragNode.Equals(targetNode) && !DBTools.ContainsNode(dragNode, targetNode);
					targetCreateable = targetCreateable && !targetNode.Equals(dragNode.Parent);
					
					if(targetCreateable)
					{
						if(movePressed)
						{
							e.Effect = DragDropEffects.Move | DragDropEffects.Copy;
						}
						else
						{
							//dragNode or parent readOnly? --> copy
							if(copyPressed || ((Catalog)dragNode.Tag).writeProtected && !DBSettings.AdminMode || ((Catalog)dragNode.Tag).Parent == null)
							{
								e.Effect = DragDropEffects.Copy;
							}
							else
							{
								e.Effect = DragDropEffects.Move;
							}
							
							if(targetNode.Nodes.Contains(dragNode))
							{
								e.Effect = DragDropEffects.None;
							}
						}
					}
					else
					{
						e.Effect = DragDropEffects.None;
					}
				}
				else if(e.Data.GetDataPresent("CatalogEntry"))
				{
					//nur allow import if targetNode doesn't contain an entry with the same id
					if(!DBSettings.AdminMode)
					{
						// Outside admin mode, entries cannot be dropped onto the root catalog.
						targetCreateable &= ((Catalog)targetNode.Tag).Parent != null;
					}
					// An entry cannot be dropped into the catalog it comes from (index 1 of the
					// payload).
					targetCreateable &= ((int[])e.Data.GetData("CatalogEntry"))[1] != ((Catalog)targetNode.Tag).catalogsId;
					if(targetCreateable)
					{
						if(movePressed)
						{
							e.Effect = DragDropEffects.Move | DragDropEffects.Copy;
						}
						else
						{
							//readOnly? --> copy
							int sourceCatalogsId = ((int[])e.Data.GetData("CatalogEntry"))[1];
							// Outside admin mode, a write-protected source catalog forces Copy.
							bool rowEditable = ((Catalog)FindTreeNode(sourceCatalogsId).Tag).writeProtected && !DBSettings.AdminMode;
							if(copyPressed || rowEditable)
							{
								e.Effect = DragDropEffects.Copy;
							}
							else
							{
								e.Effect = DragDropEffects.Move;
							}
						}
					}
					else
						e.Effect = DragDropEffects.None;
				}
			}
			else if(DBSettings.AdminMode)
			{
				//z.B. für Datenbank wie Nutzungsbedingungen, im Adminmodus kann man Sachen in den Unterknoten 
				//ziehen, also auch draufziehen
				e.Effect = DragDropEffects.None;
			}
			else
			{
				//nicht auf TreeView ziehen wenn im Targetnode der Adminmodus ausgeschaltet ist
				e.Effect = DragDropEffects.None;
			}
			
			// Highlight and expand the targetNode unless it is the dragged node
			if(targetNode != dragNode)
			{
				// tmrTreeView.Tag holds the single highlighted node. A new target restarts the
				// timer so expansion waits for a fresh hover. Over empty space both nodes are null
				// and this block is skipped.
				if(!tmrTreeView.Enabled)
				{
					if(tmrTreeView.Tag != null)
					{
						((TreeNode)tmrTreeView.Tag).BackColor = Color.Empty;
					}
					targetNode.BackColor = treeNodeBackColor;
					tmrTreeView.Tag = targetNode;
					tmrTreeView.Start();      
				}
				else
				{
					// Reset the timer if the timer is running and the user is hovering over another node
					if(tmrTreeView.Tag != targetNode)
					{
						tmrTreeView.Stop();
						((TreeNode)tmrTreeView.Tag).BackColor = Color.Empty;
						tmrTreeView.Tag = targetNode;
						targetNode.BackColor = treeNodeBackColor;
						tmrTreeView.Start();
					}
				}
			}
		} 
		
		private void tvwCatalogs_DragDrop(object sender, DragEventArgs e)
		{ 
			// Retrieve the client coordinates of the drop location.
			Point targetPoint = tvwCatalogs.PointToClient(new Point(e.X, e.Y)); 
			
			// Retrieve the node at the drop location.
			TreeNode targetNode = tvwCatalogs.GetNodeAt(targetPoint);
			
			if(targetNode == null) return;
			
			//Farbe ändern zurücksetzen
			targetNode.BackColor = Color.Empty;
			tmrTreeView.Tag = null;
			
			// The effect chosen in DragOver decides the action here: Move moves, Copy copies, and
			// any other value (Move | Copy) shows ctxMenuStripDragDrop so the user can pick.
			if(e.Data.GetDataPresent(typeof(TreeNode))) //Baumknoten verschieben
			{
				// Retrieve the node that was dragged.
				TreeNode dragNode = e.Data.GetData(typeof(TreeNode)) as TreeNode;
				if(dragNode == null) return;
				
				//Move-Option, wird durch Control bestimmt
				if(e.Effect == DragDropEffects.Move)
				{
					MoveCatalog(dragNode, targetNode);
				}
				else if(e.Effect == DragDropEffects.Copy)
				{
					//Copy-Operator
					tvwCatalogs.BeginUpdate();
					
					// TreeNode.Clone copies child nodes but keeps the same Tag reference. The Tag
					// is replaced with a cloned Catalog so the copy does not share the original's
					// Catalog.
					TreeNode newNode = (TreeNode)dragNode.Clone();
					newNode.Tag = ((Catalog)dragNode.Tag).Clone();
					InsertCatalog(newNode, targetNode);
					tvwCatalogs.EndUpdate();
				}
				else//Go to Contextmenu
				{
					menuItemMoveTo.Text = string.Format(ELoc.Get("DBModule.MoveEntryTo", "nach {0} verschieben"), targetNode.Text);
					menuItemCopyTo.Text = string.Format(ELoc.Get("DBModule.CopyEntryTo", "nach {0} kopieren"), targetNode.Text);
					bool menuHasItem = false;
					//MoveTo only if not writeProtected and target not contains drag
					if(GetCatalog(dragNode).writeProtected || targetNode.Nodes.Contains(dragNode))
					{
						menuItemMoveTo.Visible = false;
					}
					else
					{
						menuItemMoveTo.Visible = menuHasItem = true;
					}
					
					//Copy only if target not contains drag
					if(targetNode.Nodes.Contains(dragNode))
					{
						menuItemCopyTo.Visible = false;
					}
					else
					{
						menuItemCopyTo.Visible = menuHasItem = true;
					}
					
					if(menuHasItem)
					{
						// The payload is {dragNode, targetNode}, stored under the TreeNode[] type
						// name; ctxMenuStripDragDrop_ItemClicked reads it back by the same key and
						// order.
						ctxMenuStripDragDrop.Tag = new DataObject(typeof(TreeNode[]).ToString(), 
						                                          new TreeNode[]{ dragNode, targetNode });
						ctxMenuStripDragDrop.Show(new Point(Control.MousePosition.X, Control.MousePosition.Y));
					}
					
					return;
				}
				
				// Expand the node at the location 
				// to show the dropped node. 
				targetNode.Expand();
			}
			else if(e.Data.GetDataPresent("CatalogEntry")) //einzelnen Eintrag verschieben
			{
				int targetCatalogsId = ((Catalog)targetNode.Tag).catalogsId;
				Entities entity = (Entities)((int[])e.Data.GetData("CatalogEntry"))[0];
				int sourceCatalogsId = ((int[])e.Data.GetData("CatalogEntry"))[1];
				int dataId = ((int[])e.Data.GetData("CatalogEntry"))[2];
				if(entity != currentEntity)
				{
					MessageBox.Show(string.Format("entity hat einen falschen Wert:\nentity = {0}\ncurrentEntity = {1}", entity, currentEntity));
				}
				else if(e.Effect == DragDropEffects.Move)
				{
					MoveEntry(dataId, sourceCatalogsId, targetCatalogsId);
				}
				else if(e.Effect == DragDropEffects.Copy)
				{
					//Copy-Operator
					InsertCatalogsEntry(dataId, targetCatalogsId, entity);
				}
				else // context menu
				{
					menuItemMoveTo.Text = string.Format(ELoc.Get("DBModule.MoveEntryTo", "nach {0} verschieben"), targetNode.Text);
					menuItemCopyTo.Text = string.Format(ELoc.Get("DBModule.CopyEntryTo", "nach {0} kopieren"), targetNode.Text);
					menuItemMoveTo.Visible = !((Catalog)FindTreeNode(sourceCatalogsId).Tag).writeProtected || DBSettings.AdminMode;
					if(!GetCatalog(targetNode).writeProtected || DBSettings.AdminMode)
					{
						// Layout is {entity, sourceCatalogsId, dataId, targetCatalogsId}. This
						// matches the indexes read in ctxMenuStripDragDrop_ItemClicked.
						ctxMenuStripDragDrop.Tag = new DataObject("CatalogEntry+Catalog",
						                                          new int[]{ (int)entity, sourceCatalogsId, dataId, targetCatalogsId });
						ctxMenuStripDragDrop.Show(new Point(Control.MousePosition.X, Control.MousePosition.Y));
					}
					else
					{
						//copy not possible due to readonly your own DB
					}
				}
			}
		}
		
		private void MoveEntry(int dId, int sourceCatId, int targetCatId)
		{
			Command cmd = new Command(currentEntity);
			cmd.doArguments = new object[] { dId, sourceCatId, targetCatId, currentEntity };
			cmd.doCommand = new Command.GeneralCommand(MoveEntryAux);
			cmd.undoCommand = new Command.GeneralCommand(MoveEntryAux);
			cmd.name = string.Format(ELoc.Get("DBModule.Command.MoveEntry", "{0} verschieben"), entryName);
			ExecuteCommandWithUndo(cmd);
		}
		
		private object[] MoveEntryAux(object[] args)
		{
			//Datensatz verschieben
			int dId = (int)args[0];
			int sourceCatId = (int)args[1];
			int targetCatId = (int)args[2];
			Entities entity = (Entities)args[3];
			StringBuilder commandBuilder = new StringBuilder();
			commandBuilder.Append("UPDATE Catalogs_Assignments SET CatalogsId = ");
			commandBuilder.Append(targetCatId);
			commandBuilder.Append(" WHERE EntitiesId = ");
			commandBuilder.Append(DBSettings.GetEntity(entity).EntitiesId);
			commandBuilder.Append(" AND CatalogsId = ");
			commandBuilder.Append(sourceCatId);
			commandBuilder.Append(" AND DataId = ");
			commandBuilder.Append(dId);
			DatabaseTools.DBExecuteNonQuery(GetDBFilename(entity), new string[]{commandBuilder.ToString()});
			
			RefreshDataGridView();
			
			// The returned array has source and target swapped, so running MoveEntryAux on it
			// moves the entry back. For example, {42, 3, 7, e} returns {42, 7, 3, e}. The entity
			// travels in the arguments so undo hits the same database file even after
			// currentEntity changes.
			return new object[]{dId, targetCatId, sourceCatId, entity};
		}
		
		private void ctxMenuStripDragDrop_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
		{
			ctxMenuStripDragDrop.Close();
			
			DataObject dataObject = (DataObject)((ContextMenuStrip)sender).Tag;
			
			if(dataObject.GetDataPresent(typeof(TreeNode[]).ToString())) //move/copy catalog
			{
				if(e.ClickedItem == menuItemCopyTo)
				{
					//Copy-Operator
					TreeNode[] treeNodes = (TreeNode[])dataObject.GetData(typeof(TreeNode[]).ToString());
					
					TreeNode newNode = (TreeNode)treeNodes[0].Clone();
					newNode.Tag = ((Catalog)treeNodes[0].Tag).Clone();
					InsertCatalog(newNode, treeNodes[1]);
				}
				else if(e.ClickedItem == menuItemMoveTo)
				{
					TreeNode[] treeNodes = (TreeNode[])dataObject.GetData(typeof(TreeNode[]).ToString());
					MoveCatalog(treeNodes[0], treeNodes[1]);
				}
			}
			else if(dataObject.GetDataPresent("CatalogEntry+Catalog")) //move/copy entry
			{
				int[] entryInfo = (int[])dataObject.GetData("CatalogEntry+Catalog");
				Entities entity = (Entities)entryInfo[0];
				int sourceCatalogsId = entryInfo[1];
				int dataId = entryInfo[2];
				int targetCatalogsId = entryInfo[3];
				if(e.ClickedItem == menuItemCopyTo)
				{
					//Copy-Operator
					InsertCatalogsEntry(dataId, targetCatalogsId, entity);
				}
				else if(e.ClickedItem == menuItemMoveTo)
				{
					MoveEntry(dataId, sourceCatalogsId, targetCatalogsId);
				}
			}
		}
		
		private object[] MoveCatalogAux(object[] args)
		{
			int moveCatalogsId = (int)args[0];
			int targetCatalogsId = (int)args[1];
			int sourceCatalogsId = (int)args[2];
			Entities entity = (Entities)args[3];
			
			TreeNode moveNode = FindTreeNode(moveCatalogsId);
			TreeNode targetNode = FindTreeNode(targetCatalogsId);
			
			Catalog moveCat = (Catalog)moveNode.Tag;
			Catalog targetCat = (Catalog)targetNode.Tag;
			
			// The node must leave its old collection before it is added to the target, because a
			// TreeNode can belong to only one parent. The Catalog.Parent link is updated alongside
			// so tree and model agree before the ParentId update.
			moveNode.Remove();
			moveCat.Parent = targetCat;
			targetNode.Nodes.Add(moveNode);
			
			//btw: moveCat.Parent.catalogsId == targetCatalogsId
			StringBuilder commandString = new StringBuilder();
			commandString.Append("UPDATE Catalogs SET ParentId = ");
			commandString.Append(moveCat.Parent.catalogsId);
			commandString.Append(" WHERE Id = ");
			commandString.Append(moveCat.catalogsId);
			label3.Text = commandString.ToString();
			DatabaseTools.DBExecuteNonQuery(GetDBFilename(entity), new string[]{commandString.ToString()});
			
			RefreshDetails();
			
			// This returns {move, source, target, entity}, the input with target and source
			// swapped, so the same method serves as undo. Nodes are looked up by id, not kept as
			// references.
			return new object[]{moveCatalogsId, sourceCatalogsId, targetCatalogsId, entity};
		}
		
		private void MoveCatalog(TreeNode moveNode, TreeNode targetNode)
		{
			// moveNode must have a parent, because the source catalog id is read from
			// moveNode.Parent.
			Command cmd = new Command(currentEntity);
			cmd.doArguments = new object[]{ ((Catalog)moveNode.Tag).catalogsId,
				((Catalog)targetNode.Tag).catalogsId,
				((Catalog)moveNode.Parent.Tag).catalogsId,
				currentEntity };
			cmd.doCommand = new Command.GeneralCommand(MoveCatalogAux);
			cmd.undoCommand = new Command.GeneralCommand(MoveCatalogAux);
			cmd.name = string.Format(ELoc.Get("DBModule.Command.MoveCatalog", "Katalog \"{0}\" verschieben"), moveNode.Text);
			ExecuteCommandWithUndo(cmd);
		}
		
		/// <summary>
		/// Nothing happens until the pointer moves at least half the system drag size on one axis.
		/// With a 4x4 DragSize, movement under 2 px on both axes returns. The handler then
		/// unsubscribes itself, so each mouse-down starts at most one drag; dgvMain_CellMouseDown
		/// subscribes it again.
		/// </summary>
		private void DgvMainCellMouseMove(object sender, DataGridViewCellMouseEventArgs e)
		{
			//Abbruchbedingung
			if((e.Button == MouseButtons.None) || 
			   ((2 * Math.Abs(dragDropStart.X - Control.MousePosition.X) < SystemInformation.DragSize.Width) &&
			    (2 * Math.Abs(dragDropStart.Y - Control.MousePosition.Y) < SystemInformation.DragSize.Height)))
				return;

			// Bei Mausbewegung und nicht markierter Zeile (--> clickedDataId)
			// Ansonsten läuft EndEdit falsch, nachdem umkopiert wurde
			// --> Fehler, ...kann keine Daten mehr setzen usw
			dgvMain.CellMouseMove -= new DataGridViewCellMouseEventHandler(DgvMainCellMouseMove);
			
			if(((e.Button & MouseButtons.Left) == MouseButtons.Left || (e.Button & MouseButtons.Right) == MouseButtons.Right) && clickedDataId > -1)
			{
				//Copy/Move
				DataObject dataObj = new DataObject("CatalogEntry", new int[]{(int)currentEntity, GetCurrentCatalogsId(), clickedDataId});
				IXmlExport xmlExportObj = edbObj as IXmlExport;
				if(xmlExportObj != null)
				{
					string xmlOutStr = GetXmlString(xmlExportObj);
					dataObj.SetData(xmlExportObj.GetIdentifier(), xmlOutStr);
					
					if(createXmlFilesForDragDrop)
					{
						// The temp file is named after dbId and overwritten on each drag. If it
						// cannot be written, the drag goes ahead with the in-memory XML only.
						string fileName = Path.Combine(Path.GetTempPath(), edbObj.dbId.ToString() + ".xml");
						try
						{
							File.WriteAllText(fileName, xmlOutStr);
							dataObj.SetData("FileNameW", new string[]{fileName});
						}
						catch
						{
							//ist bereits geöffnet?
						}
					}
				}
				dgvMain.DoDragDrop(dataObj, DragDropEffects.Copy | DragDropEffects.Move);
			}
			tmrTreeView.Stop();
			if(tmrTreeView.Tag != null && tmrTreeView.Tag is TreeNode)
			{
				(tmrTreeView.Tag as TreeNode).BackColor = Color.Empty;
				tmrTreeView.Tag = null;
			}
		}
		
		public static string GetXmlString(IXmlExport xmlExportObject)
		{
			var doc = new XmlDocument();

			XmlElement xmlOutElement = xmlExportObject.AddToXml(doc, doc);
			
			if(xmlExportObject is EConstruction)
			{
				// Constructions get an "id" node with the prefix constr_ as their first node.
				XmlHelper.InsertAsFirstNode(doc, xmlOutElement, "id", string.Format("constr_{0}", (xmlExportObject as EConstruction).id));
			}
			
			StringWriter sw = new StringWriter();
			doc.Save(sw);
			string xmlOutStr = sw.ToString();
			sw.Close();

			return xmlOutStr;
		}
		
		private void dgvMain_CellMouseDown(object sender, DataGridViewCellMouseEventArgs e)
		{
			// Get the index of the item the mouse is below.
			if(e.RowIndex >= 0 && Control.ModifierKeys == Keys.None)
			{
				// Only plain clicks select and arm a drag, so clicks with Ctrl or Shift keep their
				// usual selection behaviour.
				dgvMain.CurrentCell = dgvMain[e.ColumnIndex, e.RowIndex];
				// Remember the point where the mouse down occurred. 
				// The DragSize indicates the size that the mouse can move 
				// before a drag event should be started.
				try
				{
					clickedDataId = Convert.ToInt32(dgvMain["DataId", e.RowIndex].Value);
				}
				catch
				{
					clickedDataId = -1;
				}
				// clickedDataId is -1 when the row has no convertible DataId; DgvMainCellMouseMove
				// then starts no drag.
				dgvMain.CellMouseMove += new DataGridViewCellMouseEventHandler(DgvMainCellMouseMove);
				dragDropStart = Control.MousePosition;
			}
		}
		
		/// <summary>
		/// This returns the edited XML only when the dialog ends with OK. It returns null on
		/// cancel, on XML without a /Construction root, or on an exception unless throwException is
		/// set. uValue stays 0 unless OK.
		/// </summary>
		public static string EditEConstructionXml(string xmlString, out double uValue, bool throwException = false)
		{
			uValue = 0;
			var doc = new XmlDocument();
			try
			{
				EConstruction editC = null;
				if(string.IsNullOrEmpty(xmlString))
				{
					editC = new EConstruction();
				}
				else
				{
					doc.LoadXml(xmlString);
					// Only documents whose root is Construction are accepted.
					if(doc.SelectSingleNode("/Construction") != null)
					{
						//neues xml Format
						editC = EConstruction.FromXml(doc);
					}
					if(editC == null)
					{
						MessageBox.Show("XML kann nicht gelesen werden.");
						return null;
					}
				}
				
				editC.dbId = -1; //mark this collector for construction selection
				if(DBTools.ModifyEDBObject(editC, EditPageButtons.SaveOkCancel) == DialogResult.OK)
				{
					uValue = editC.uValue;
					
					string xmlOutString = GetXmlString(editC);
					return xmlOutString;
				}
			}
			catch
			{
				if(throwException)
					throw;
			}
			return null;
		}
		
		/// <summary>
		/// This is a one-shot tick: it expands the hovered node once, then stops.
		/// </summary>
		private void tmrTreeView_Tick(System.Object sender, System.EventArgs e)
		{
			if(!(tmrTreeView.Tag is TreeNode))
				return;
			
			//expand node during drag and drop
			((TreeNode)tmrTreeView.Tag).Expand();
			
			//tmrTreeView_Tick darf nur einmal aufgerufen werden
			tmrTreeView.Stop();
		}
		
		private void tvwCatalogs_AfterSelect(object sender, TreeViewEventArgs e)
		{
			Cursor = Cursors.WaitCursor;
			
			if((runningTask & RunningTask.SelectTreeNode) == RunningTask.None)
			{
				// BeginInvoke only queues SelectTreeNode, so the flag is already cleared again
				// before SelectTreeNode runs.
				runningTask |= RunningTask.SelectTreeNode;
				tvwCatalogs.BeginInvoke(new dlgSelectTreeNode(SelectTreeNode), new object[]{e.Node});
				runningTask &= ~RunningTask.SelectTreeNode;
			}
			else
			{
				SelectTreeNode(e.Node);
			}
		}
		
		public int CurrentCatalogsId
		{
			get { return catalogsId; }
		}
		
		public int CurrentCraftsId
		{
			get { return craftsId; }
		}
		
		public int CurrentComponentsId
		{
			get { return componentsId; }
		}
		
		public int CurrentDataId
		{
			get { return dataId; }
		}
		
		public int CurrentEnergyTypeId
		{
			get { return energySourceId; }
		}
		
		public DBModule.InstComponentType CurrentInstComponentType
		{
			get { return currentInstComponentType; }
		}
		
		public EInstallationComponentTypes CurrentInstComponentSubType
		{
			get { return currentInstComponentSubType; }
		}
		
		private void ReadCatalogPositions()
		{
			if(keepCatalogPosition)
			{
				if(storeCatalogPositionInFile)
				{
					string posFileName = Path.Combine(Path.GetTempPath(), positionsFileName);
					// With IgnoreSerializableAttribute false, Json.NET serializes [Serializable]
					// types by their fields. Reading and writing must use the same settings.
					JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new DefaultContractResolver { IgnoreSerializableAttribute = false } });
					FileStream fStream = null;
					try
					{
						fStream = new FileStream(posFileName, FileMode.Open, FileAccess.Read, FileShare.Read);
						
						StreamReader reader = new StreamReader(fStream);
						CatalogPositions readPositions = (CatalogPositions)serializer.Deserialize(reader, typeof(CatalogPositions));
						if(readPositions != null)
							catalogPositions = readPositions;
					}
					catch
					{
						//ignorieren
					}
					finally
					{
						if(fStream != null)
							fStream.Close();
					}
				}
				
				// Stored positions only fill initial values the caller left unset (below 0 or
				// None).
				if(initialCatalogsId < 0 && catalogPositions.catIds.ContainsKey(initialEntity))
				{
					initialCatalogsId = catalogPositions.catIds[initialEntity];
				}
				if(initialDataId < 0 && catalogPositions.dataIds.ContainsKey(initialEntity))
				{
					initialDataId = catalogPositions.dataIds[initialEntity];
				}
				if(initialCraftsId < 0 && catalogPositions.craftIds.ContainsKey(initialEntity))
				{
					initialCraftsId = catalogPositions.craftIds[initialEntity];
				}
				if(initialComponentsId < 0 && catalogPositions.compIds.ContainsKey(initialEntity))
				{
					initialComponentsId = catalogPositions.compIds[initialEntity];
				}
				if(initialEnergyTypeId < 0 && catalogPositions.energyTypeIds.ContainsKey(initialEntity))
				{
					initialEnergyTypeId = catalogPositions.energyTypeIds[initialEntity];
				}
				if(initialInstType == EInstallationComponentTypes.None && catalogPositions.instCompTypeIds.ContainsKey(initialEntity))
				{
					initialInstType = catalogPositions.instCompTypeIds[initialEntity];
				}
			}
		}
		
		private void StoreCatalogPositions()
		{
			if(keepCatalogPosition)
			{
				// Positions are stored per entity, overwriting the previous values for
				// currentEntity.
				catalogPositions.catIds[currentEntity] 			= CurrentCatalogsId;
				catalogPositions.dataIds[currentEntity] 		= CurrentDataId;
				catalogPositions.craftIds[currentEntity] 			= CurrentCraftsId;
				catalogPositions.compIds[currentEntity] 			= CurrentComponentsId;
				catalogPositions.energyTypeIds[currentEntity]	= CurrentEnergyTypeId;
				catalogPositions.instCompTypeIds[currentEntity]	= CurrentInstComponentSubType;
				
				if(storeCatalogPositionInFile)
				{
					string posFileName = Path.Combine(Path.GetTempPath(), positionsFileName);
					JsonSerializer serializer = JsonSerializer.Create(new JsonSerializerSettings { ContractResolver = new DefaultContractResolver { IgnoreSerializableAttribute = false } });
					FileStream fStream = null;
					try
					{
						fStream = new FileStream(posFileName, FileMode.Create, FileAccess.Write, FileShare.None);
						
						StreamWriter writer = new StreamWriter(fStream);
						serializer.Serialize(writer, catalogPositions);
						// Only the FileStream is closed below, so the writer must be flushed here
						// or buffered JSON is lost.
						writer.Flush();
					}
					catch
					{
						//ignorieren
					}
					finally
					{
						if(fStream != null)
							fStream.Close();
					}
				}
			}
		}
		#endregion
	}
}
