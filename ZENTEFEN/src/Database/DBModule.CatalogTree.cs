/*
 * Manages the catalog tree of the database form: it loads the tree, keeps the tree selection and
 * the data grid in step, and runs the right-click menu actions of rename, add, delete, copy,
 * insert, translate and import. Changes that can be undone are wrapped in Command objects whose do
 * and undo delegates return the arguments for the opposite step, and ExecuteCommandWithUndo pushes
 * them on the undo stack. Many handlers detach tvwCatalogs_AfterSelect while they set
 * SelectedNode, so that the grid is not refilled mid-change, and they attach it again afterwards.
 * While the right-click menu is open, AfterSelect stays detached and temporarySelectedNode holds
 * the selection to restore; the menu's Closed or ItemClicked handler attaches it again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using ZENTEFEN.Controls;
using ZENTEFEN.Database.Tools;
using ZENTEFEN.UI;
using Newtonsoft.Json;
using NewtonJSon = Newtonsoft.Json.JsonConvert;

namespace ZENTEFEN.Database
{
  public partial class DBModule : Form
  {
    /// <summary>
    /// Makes treeNode the current catalog, shows its details and refills the grid. A null argument
    /// falls back first to the node kept in tvwCatalogs.Tag, then to the first root node; with no
    /// nodes at all it returns. Both event handlers are detached for the whole call, so that
    /// setting SelectedNode and refilling the grid cannot re-enter this method; the finally block
    /// attaches them again on every path, including the early return.
    /// </summary>
    private void SelectTreeNode(TreeNode treeNode)
    {
      tvwCatalogs.AfterSelect -= tvwCatalogs_AfterSelect; 
      dgvMain.SelectionChanged -= DgvMainSelectionChanged;
      try
      {
        if (treeNode == null)
        {
          treeNode = (TreeNode)tvwCatalogs.Tag;
        }
        if (treeNode == null && tvwCatalogs.Nodes.Count > 0)
        {
          treeNode = tvwCatalogs.Nodes[0];
        }
        if (treeNode == null)
        {
          return;
        }

        // tvwCatalogs.Tag always ends up holding the node just selected, which is the fallback for
        // the next call with null. DoEvents lets the tree scroll and repaint before the slower
        // grid fill.
        if (tvwCatalogs.SelectedNode != treeNode)
        {
          tvwCatalogs.Tag = treeNode;
          treeNode.EnsureVisible();
          tvwCatalogs.SelectedNode = treeNode;
          Application.DoEvents();
        }
        else
        {
          tvwCatalogs.Tag = tvwCatalogs.SelectedNode;
        }

        // catalogsId is the form-wide current catalog that later grid and button logic reads, so
        // it must be set before RefreshButtons and FillDataGridView.
        catalogsId = ((Catalog)treeNode.Tag).catalogsId;

        if ((((Catalog)treeNode.Tag).writeProtected || treeNode.Parent == null) &&
            !DBSettings.AdminMode)
        {
          tvwCatalogs.LabelEdit = false;
        }
        else
        {
          tvwCatalogs.LabelEdit = false;
        }

        RefreshButtons();

        Catalog catalog = (Catalog)treeNode.Tag;
        // The debug text box shows id, parent id (only for non-root catalogs), name and protection
        // flag, one per line.
        textBox1.Text = "";
        textBox1.Text += "catalogsId: " + catalog.catalogsId + Environment.NewLine;
        if (catalog.Parent != null)
        {
          textBox1.Text += "parentId  : " + catalog.Parent.catalogsId.ToString()+Environment.NewLine;
        }
        textBox1.Text += "name      : " + catalog.name + Environment.NewLine;
        textBox1.Text += "protected : " + catalog.writeProtected + Environment.NewLine;
        // A failure while filling the grid is shown in a message box and does not stop the rest of
        // the selection; the buttons are still updated.
        try
        {
          FillDataGridView();
        }
        catch(Exception ex)
        {
          MessageBox.Show("SelectTreeNode, FillDataGridView exception: " + ex.Message + "; type:" + ex.GetType() + ", stack:" + ex.StackTrace);
        }
        // Called directly with null arguments, because its event is detached at this point.
        DgvMainSelectionChanged(null, null); //<- update Buttons

        if (isInitialized)
          this.Cursor = Cursors.Default;
      }
      finally
      {
        dgvMain.SelectionChanged += DgvMainSelectionChanged;
        tvwCatalogs.AfterSelect += tvwCatalogs_AfterSelect;          
      }
    }


    /// <summary>
    /// Builds the tree for currentEntity from the database and selects initialCatalogsId, or the
    /// first root node when that id is not found. An empty tree reports an error and leaves nothing
    /// selected.
    /// </summary>
    private void FillTree(TreeView tvw)
    {
      StartupInfoLog($"DBModule - Startup Parameters: langId: {DBSettings.langId}, localeId: {DBSettings.localeId}, ProgramId: {DBSettings.ProgramId}, ApplicationsName: {DBSettings.ApplicationsName}");

      tvwCatalogs.AfterSelect -= tvwCatalogs_AfterSelect; // Mono selects (AfterSelect) a node of the old tree while clearing it
      DBTools.FillTreeViewFromDB(catalogsInfo, currentEntity);
      tvwCatalogs.AfterSelect += tvwCatalogs_AfterSelect;
      if (tvw.Nodes.Count == 0)
      {
        DBTools.Error("Es wurden keine Kataloge gefunden.");
        return;
      }

      TreeNode treeNode = FindTreeNode(initialCatalogsId);
      if (treeNode == null)
      {
        treeNode = tvw.Nodes[0];
      }
      SelectTreeNode(treeNode);
      // From here on StartupInfoLog writes nothing, so only messages from the first load are
      // logged.
      startupInfoInitialised = true;
    }

    /// <summary>
    /// Writes startup messages to DBModuleStartupInfo.txt next to the executable, but only when
    /// that file already exists and the tree has not yet been filled. The first call in the process
    /// overwrites the file and later calls append a new line. Any IO error is swallowed, so logging
    /// can never stop startup.
    /// </summary>
    public static void StartupInfoLog(string v)
    {
      try
      {
        if (!startupInfoInitialised)
        {
          string filename = Path.Combine(Application.StartupPath, "DBModuleStartupInfo.txt");
          if (File.Exists(filename))
          {
            if (startupInfoCalledFirstTime)
            {
              File.WriteAllText(filename, v);
              startupInfoCalledFirstTime = false;
            }
            else
            {
              File.AppendAllText(filename, Environment.NewLine + v);
            }
          }
        }
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// Handles the end of a rename started from the context menu. A null label means the edit ended
    /// without a new text; the rename is skipped, but the tree is still locked and re-sorted. An
    /// empty name or a name already used by a sibling cancels the edit and reopens the editor.
    /// Sibling names are checked through Nodes.ContainsKey, which matches node Name, and
    /// RenameCatalogAux keeps Name equal to the text.
    /// </summary>
    private void tvwCatalogs_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
    {
      if (e.Label != null)
      {
        if (e.Label.Length == 0)
        {
          e.CancelEdit = true;
          // <- IndexOutOfRangeException beim Löschen des editierten Labels
          MessageBox.Show(ELoc.Get("DBModule.InputCatalogName", "Bitte geben Sie einen Katalognamen ein."));
          e.Node.BeginEdit();
          return;
        }

        if (e.Node.Parent != null && e.Node.Parent.Nodes.ContainsKey(e.Label))
        {
          e.CancelEdit = true;
          // <- IndexOutOfRangeException beim Löschen des editierten Labels
          MessageBox.Show(ELoc.Get("DBModule.InputCatalogNameNew", "Der eingegebene Katalogname existiert schon.\nBitte geben Sie einen neuen ein."));
          e.Node.BeginEdit();
          return;
        }

        // The rename runs as an undoable command; RenameCatalogAux serves as both do and undo,
        // because it returns the old name as the arguments of the opposite step.
        Command cmd = new Command(currentEntity);
        cmd.doArguments = new object[] { ((Catalog)e.Node.Tag).catalogsId, e.Label, currentEntity };
        cmd.doCommand = RenameCatalogAux;
        cmd.undoCommand = RenameCatalogAux;
        cmd.name = string.Format(ELoc.Get("DBModule.Command.RenameCatalog", "Katalog umbenennen in \"{0}\""), e.Label);
        ExecuteCommandWithUndo(cmd);
      }

      // Label editing is turned off again after every edit, so only the Rename menu item can start
      // one.
      TreeView tv = (TreeView)this.tvwCatalogs;
      tv.LabelEdit = false;
      TreeNode temp = tvwCatalogs.SelectedNode;

      // state was (selectednode=null, sortOrder=system.Windows.Forms.sortorder.Ascending) after edit, but should be (selectednode=temp, sortorder= forms.sortorder.Ascending)
      tvwCatalogs.BeginUpdate();
      tvwCatalogs.Sort();
      // prevent FillDataGridView from executing because SelectedNode==null
      tvwCatalogs.AfterSelect -= tvwCatalogs_AfterSelect;
      tvwCatalogs.SelectedNode = temp;
      tvwCatalogs.AfterSelect += tvwCatalogs_AfterSelect;
      tvwCatalogs.EndUpdate();
    }

    /// <summary>
    /// Runs command.Do and records it for undo. If Do throws, the exception propagates and the
    /// command is neither pushed nor shown in the undo menu.
    /// </summary>
    private void ExecuteCommandWithUndo(Command command)
    {
      try
      {
        command.Do();
      }
      catch (Exception)
      {
        throw;
      }

      commandStack.Push(command);
      AdjustUndoRedoButtons(command);
    }

    /// <summary>
    /// A new command makes the redo history invalid, so the redo stack and its menu are cleared.
    /// The command's name goes to the top of the undo drop-down, newest first, and its text becomes
    /// the undo tooltip.
    /// </summary>
    internal void AdjustUndoRedoButtons(Command command)
    {
      btnRedo.Enabled = false;
      btnRedo.DropDownItems.Clear();
      btnUndo.Enabled = true;
      btnUndo.DropDownItems.Insert(0, new ToolStripMenuItem(command.name));
      redoCommandStack.Clear();
      btnRedo.ToolTipText = "Redo";
      btnUndo.ToolTipText =
       "Undo: " + btnUndo.DropDownItems[0]?.ToString();
    }

    /// <summary>
    /// Renaming the selected Catalog
    /// </summary>
    /// <param name="args">Arguments must be: (object)int catalogsId, (object)string newName, (object)Entities entity.</param>
    /// <exception cref="NullReferenceException"></exception>
    /// <returns>arguments to restore the previous name</returns>
    private object[] RenameCatalogAux(object[] args)
    {
      // Works by catalog id, not by node reference, so undo and redo still work after the tree was
      // rebuilt or re-sorted.
      TreeNode node = FindTreeNode((int)args[0]);
      System.Diagnostics.Debug.Assert(node != null);
      string newName = args[1].ToString();
      string prevName = ((Catalog)node.Tag).name;
      Entities entity = (Entities)args[2];

      // Name, Text and the Catalog's name are kept equal; the sibling checks in the label edit
      // handlers rely on Name.
      node.Name = node.Text = ((Catalog)node.Tag).name = newName;

      // Only the row for the current language is updated; the names stored for other languages
      // stay unchanged.
      StringBuilder SQL = new StringBuilder();
      SQL.Append("UPDATE Catalogs_lang SET Name = ");
      SQL.Append(DatabaseTools.ConvertToDBString(newName));
      SQL.Append(" WHERE CatalogsId = ");
      SQL.Append(((Catalog)node.Tag).catalogsId);
      SQL.Append(" AND LangId = ");
      SQL.Append(DatabaseTools.ConvertToDBString(DBSettings.langId));

      DatabaseTools.DBExecuteNonQuery(GetDBFilename(entity), new string[] { SQL.ToString() });
      tvwCatalogs.Refresh();
      RefreshDetails();
      // Example: renaming catalog 12 from "A" to "B" returns {12, "A", entity}, and running this
      // method with those arguments restores "A".
      return new object[] { args[0], prevName, entity };
    }

    /// <summary>
    /// Right-click opens the context menu for the clicked node. It selects that node while
    /// AfterSelect is detached, so the grid is not refilled, and keeps the old selection in
    /// temporarySelectedNode. AfterSelect stays detached until the menu's Closed or ItemClicked
    /// handler attaches it again.
    /// </summary>
    private void tvwCatalogs_NodeMouseClick(object sender, TreeNodeMouseClickEventArgs e)
    {
      if (e.Button == MouseButtons.Right)
      {
        tvwCatalogs.AfterSelect -= tvwCatalogs_AfterSelect;
        temporarySelectedNode = tvwCatalogs.SelectedNode;
        tvwCatalogs.SelectedNode = e.Node;

        // Expand or collapse is offered only for nodes with children, with the text matching the
        // node's current state.
        if (e.Node.Nodes.Count > 0)
        {
          toolStripSeparator1.Visible = menuItemExpandCollapse.Visible = true;
          if (e.Node.IsExpanded)
          {
            menuItemExpandCollapse.Text = ELoc.Get("DBModule.ReduceTreeNode", "Reduzieren");
          }
          else
          {
            menuItemExpandCollapse.Text = ELoc.Get("DBModule.ExpandTreeNode", "Erweitern");
          }
        }
        else
        {
          toolStripSeparator1.Visible = menuItemExpandCollapse.Visible = false;
        }

        // A copied catalog takes precedence over a copied entry. An entry can be inserted as a
        // link or as a copy, and a catalog only in one way.
        if (Clipboard.ContainsData(typeof(TreeNode).ToString()))
        {
          menuItemInsert.Text = ELoc.Get("DBModule.InsertCatalogFromClipboard", "Katalog einfügen");
          menuItemInsert.Visible = true;
          menuItemInsertAsCopy.Visible = false;
        }
        else if (Clipboard.ContainsData("CatalogEntry"))
        {
          menuItemInsert.Text = string.Format(ELoc.Get("DBModule.InsertEntryAsLink", "{0} als Verweis einfügen"), entryName);
          menuItemInsert.Visible = true;
          menuItemInsertAsCopy.Text = string.Format(ELoc.Get("DBModule.InsertEntryAsCopy", "{0} als Kopie einfügen"), entryName);
          menuItemInsertAsCopy.Visible = true;
        }
        else
        {
          menuItemInsert.Visible = false;
          menuItemInsertAsCopy.Visible = false;
        }

        menuItemNewCatalog.Visible = true;
        // Outside admin mode, nothing can be inserted into or created under a write-protected
        // catalog.
        if (((Catalog)e.Node.Tag).writeProtected && !DBSettings.AdminMode)
        {
          menuItemInsert.Visible = false;
          menuItemNewCatalog.Visible = false;
        }

        // Root catalogs and write-protected catalogs can only be renamed or deleted in admin mode.
        if (!DBSettings.AdminMode && (((Catalog)e.Node.Tag).writeProtected || e.Node.Parent == null))
        {
          menuItemRename.Visible = false;
          menuItemDelete.Visible = false;
          toolStripSeparator3.Visible = false;
        }
        else
        {
          menuItemRename.Visible = true;
          menuItemDelete.Visible = true;
          toolStripSeparator3.Visible = true;
        }

        menuItemProperties.Visible = toolStripSeparator2.Visible = DBSettings.AdminMode;
        menuItemTranslate.Visible = DBSettings.AdminMode;        
        menuItemCopyNewLang.Visible = DBSettings.AdminMode;
        menuItemSearchReplace.Visible = DBSettings.AdminMode;

        // Material categories are offered only for the materials entity in admin mode with the
        // feature enabled; VDI 3805 import only for thermostatic valve installation components in
        // admin mode.
        menuItemSetMaterialCategory.Visible =
          toolStripSeparator9.Visible =
            (currentEntity == Entities.Materials) && DBSettings.AdminMode && DBSettings.CanMaterialCategory;

        menuItemImportVDI3805.Visible =
          DBSettings.AdminMode && (currentEntity == Entities.InstallationComponents) &&
            (currentInstComponentSubType == EInstallationComponentTypes.ThermostaticValve);

        // add categories as submenu of context menu item "Material Category" at first usage (user can have "categories as ComboBox" changed in program options)
        if (!menuItemSetMaterialCategoryDropDownItemsInitialized && materialsPage != null)
        {
          foreach (ESelectChoice mc in materialsPage.MaterialCategories)
          {
            ToolStripItem tsmi = menuItemSetMaterialCategory.DropDownItems.Add(mc.text);
            tsmi.Tag = mc.id; // <- das MaterialCategory-Enum
            tsmi.Click += itemMaterialCategory_Click;
          }

          menuItemSetMaterialCategoryDropDownItemsInitialized = true;
        }

        // The menu keeps the clicked node in its Tag, for ItemClicked to read.
        ctxMenuStripTreeViewNode.Tag = e.Node;
        ctxMenuStripTreeViewNode.Show(tvwCatalogs.PointToScreen(e.Location));
      }
    }

    /// <summary>
    /// Sets the chosen material category on every data id that GetAllDataIdsNode returns for the
    /// current node in a single UPDATE. Example: ids 5, 7 and 9 give "WHERE DataId IN ( 5, 7, 9 )".
    /// With no ids nothing is written, and the wait cursor is reset in both cases.
    /// </summary>
    private void itemMaterialCategory_Click(object sender, EventArgs e)
    {
      ToolStripItem tsmi = sender as ToolStripItem;

      if (tsmi != null && tsmi.Tag is MaterialCategory)
      {
        this.Cursor = Cursors.WaitCursor;

        MaterialCategory selectedCat = (MaterialCategory)tsmi.Tag;
        List<int> selectedDataIds = this.GetAllDataIdsNode();

        if (selectedDataIds != null && selectedDataIds.Count > 0)
        {
          StringBuilder sb = new StringBuilder();
          bool isFirst = true;
          foreach (int id in selectedDataIds)
          {
            if (isFirst)
            {
              isFirst = false;
            }
            else
            {
              sb.Append(", ");
            }
            sb.Append(id);
          }

          string SQL = string.Format("UPDATE Materials SET CategoryId = {0} WHERE DataId IN ( {1} )", (int)selectedCat, sb);
          DatabaseTools.DBExecuteNonQuery(GetDBFilename(Entities.Materials), SQL);
          // The current object is read again uncached, so the details show the new category.
          edbObj = DBTools.GetEDBObjectFromDBUncached(Entities.Materials, dataId);
          RefreshDetails();
        }

        this.Cursor = Cursors.Default;
      }
    }

    /// <summary>
    /// Restores the selection kept before the right-click and attaches AfterSelect again.
    /// ItemClicked detaches this handler before closing the menu, so this runs only when the menu
    /// closes without a handled item.
    /// </summary>
    private void ctxMenuStripTreeViewNode_Closed(object sender, ToolStripDropDownClosedEventArgs e)
    {
      if (temporarySelectedNode != null)
      {
        tvwCatalogs.SelectedNode = temporarySelectedNode;
      }
      tvwCatalogs.AfterSelect += tvwCatalogs_AfterSelect;
    }

    private void ctxMenuStripTreeViewNode_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
    {
      // Returning keeps the menu open, so the category submenu can be used; the submenu items have
      // their own Click handler.
      if (e.ClickedItem == menuItemSetMaterialCategory) // special case: submenu item
      {
        return;
      }

      // This handler is detached before Close, so the Closed handler does not restore the old
      // selection or attach AfterSelect a second time. Both are done at the end of this method
      // instead.
      ctxMenuStripTreeViewNode.Closed -= ctxMenuStripTreeViewNode_Closed;
      ctxMenuStripTreeViewNode.Close();

      Application.DoEvents();
      TreeNode node = (TreeNode)((ContextMenuStrip)sender).Tag;
      System.Diagnostics.Debug.Assert(node == tvwCatalogs.SelectedNode, "");
      node = tvwCatalogs.SelectedNode;

      if (e.ClickedItem == menuItemExpandCollapse)
      {
        // Collapsing a branch that holds the saved selection moves the saved selection to the
        // collapsed node, so a hidden node is not selected again.
        if (node.IsExpanded)
        {
          // oben nachsehen ob temporarySelectedNode im Teilbaum von node ist
          if (DBTools.ContainsNode(node, temporarySelectedNode))
          {
            // Auswahl auf node springen
            temporarySelectedNode = node;
          }
          // Baum schließen 
          node.Collapse();
        }
        else
        {
          node.Expand();
        }
      }
      else if (e.ClickedItem == menuItemRename)
      {
        // Auswahl auf node speichern, da tvwCatalogs_AfterLabelEdit den TreeView-Inhalt ändert. Die Auswahl geht daher verloren.
        temporarySelectedNode = node;
        tvwCatalogs.AfterSelect += tvwCatalogs_AfterSelect;

        if (temporarySelectedNode != null)
        {
          SelectTreeNode(temporarySelectedNode);
        }

        ctxMenuStripTreeViewNode.Closed += ctxMenuStripTreeViewNode_Closed;
        tvwCatalogs.LabelEdit = true;
        node.BeginEdit();
        return;
      }
      else if (e.ClickedItem == menuItemCopy)
      {
        CopyNodeToClipboard(node);
      }
      else if (e.ClickedItem == menuItemInsert)
      {
        InsertFromClipboardToTreeView(node);
      }
      else if (e.ClickedItem == menuItemInsertAsCopy)
      {
        InsertEntryAsCopy(node);
      }
      else if (e.ClickedItem == menuItemDelete)
      {
        DeleteCatalogQuestion(node);
      }
      else if (e.ClickedItem == menuItemNewCatalog)
      {
        AddNewCatalog(node);
        // AddNewCatalogAux already selects the new node, so the old selection is not restored.
        temporarySelectedNode = null;
      }
      else if (e.ClickedItem == menuItemProperties)
      {
        ShowProperties(node);
      }
      else if (e.ClickedItem == menuItemTranslate)
      {
        FormTranslate form = new FormTranslate();
        form.Catalog = node.Tag as Catalog;
        if (form.ShowDialog() == DialogResult.OK)
        {
          form.WriteToDB();
        }
      }
      else if (e.ClickedItem == menuItemCopyNewLang)
      {
        FormCopyNewLang form = new FormCopyNewLang();
        form.StartPosition = FormStartPosition.CenterParent;
        form.langTable = DBSettings.GetEntity(currentEntity).TableName + "_Lang";
        form.dataIds = GetAllDataIdsNode();
        form.ShowDialog();
      }
      else if (e.ClickedItem == menuItemSearchReplace)
      {
        FormSearchReplace form = new FormSearchReplace();
        form.langTable = DBSettings.GetEntity(currentEntity).TableName + "_Lang";
        form.dataIds = GetAllDataIdsNode();
        form.ShowDialog();
      }
      else if (e.ClickedItem == menuItemImportVDI3805)
      {
        // Each valve read from the VDI 3805 data gets the next free entry id, is added to the
        // clicked catalog and then written with its full data.
        int CatId = ((Catalog)node.Tag).catalogsId;
        foreach(EInstallationComponent comp in InstallationComponentForm.ReadVDI3805Data_HeatingValves(null))
        {
          int newId = DBTools.FindFreeEntriesId(Entities.InstallationComponents);
          comp.dbId = newId;
          DBTools.AddNewInstComponentToDB(newId, CatId, comp.type);
          DBTools.WriteInstComponentToDB(comp);
        }
      }

      // Shared tail for all other items: attach AfterSelect again, restore the saved selection
      // through SelectTreeNode (which also refreshes the grid) and attach the Closed handler
      // again.
      tvwCatalogs.AfterSelect += tvwCatalogs_AfterSelect;
      if (temporarySelectedNode != null)
      {
        SelectTreeNode(temporarySelectedNode);
      }
      ctxMenuStripTreeViewNode.Closed += ctxMenuStripTreeViewNode_Closed;
    }

    /// <summary>
    /// Pastes either a copied catalog subtree or a copied catalog entry under node.
    /// </summary>
    private void InsertFromClipboardToTreeView(TreeNode node)
    {
      if (Clipboard.ContainsData(typeof(TreeNode).ToString()))
      {
        TreeNode data = (TreeNode)Clipboard.GetData(typeof(TreeNode).ToString());
        // The pasted Catalog is cloned, so the pasted tree does not share its Catalog object with
        // the source. Write protection is kept only in admin mode.
        data.Tag = ((Catalog)data.Tag).Clone();
        ((Catalog)data.Tag).writeProtected = DBSettings.AdminMode && ((Catalog)data.Tag).writeProtected;
        InsertCatalog(data, node);
        SelectTreeNode(tvwCatalogs.SelectedNode);
      }
      else if (Clipboard.ContainsData("CatalogEntry"))
      {
        // The entry clipboard format is an int array: entity, source catalog id, data id.
        Entities entityType = (Entities)((int[])Clipboard.GetData("CatalogEntry"))[0];
        int catId = ((int[])Clipboard.GetData("CatalogEntry"))[1];
        int dataId = ((int[])Clipboard.GetData("CatalogEntry"))[2];
        int selectedId = GetCurrentCatalogsId();
        // An entry is inserted only when the target catalog differs from its source catalog.
        if (selectedId != catId)
        {
          InsertCatalogsEntry(dataId, selectedId, entityType);
          SelectTreeNode(tvwCatalogs.SelectedNode);
        }
        else
        {
          System.Diagnostics.Debug.Assert(false, "Dieser Zweig sollte nie erreicht werden.");
        }
      }
      RefreshDetails();
    }

    /// <summary>
    /// Puts the node on the clipboard under the TreeNode type name, the key that the menu and
    /// InsertFromClipboardToTreeView check for. RefreshButtons then updates the insert buttons.
    /// </summary>
    private void CopyNodeToClipboard(TreeNode node)
    {
      Clipboard.SetData(typeof(TreeNode).ToString(), node);
      RefreshButtons();
    }

    /// <summary>
    /// Adds a child catalog under node as an undoable command; the arguments carry only the parent
    /// id and entity, so the do step picks a default name.
    /// </summary>
    private void AddNewCatalog(TreeNode node)
    {
      Command cmd = new Command(currentEntity);
      cmd.doArguments = new object[] { ((Catalog)node.Tag).catalogsId, currentEntity };
      cmd.doCommand = AddNewCatalogAux;
      cmd.undoCommand = UndoAddNewCatalog;
      cmd.name = ELoc.Get("DBModule.Command.AddNewCatalog", "neuen Katalog einfügen");
      ExecuteCommandWithUndo(cmd);
    }

    /// <summary>
    /// Undoes AddNewCatalogAux by deleting the new catalog without a command of its own. It returns
    /// {parentId, entity, currentName}; that three-element array makes the redo step reuse the name
    /// instead of opening the editor again. An unknown id or empty arguments return an empty array.
    /// </summary>
    private object[] UndoAddNewCatalog(object[] args)
    {
      if (args == null || args.Length == 0)
      {
        return new object[0];
      }
      int catalogsId = (int)args[0];
      Entities entity = (Entities)args[1];
      TreeNode node = FindTreeNode(catalogsId);
      if (node != null)
      {
        string newName = node.Text;
        TreeNode parent = node.Parent;
        DeleteCatalogFromTree_NoUndo(node);
        RefreshDetails();
        return new object[] { ((Catalog)parent.Tag).catalogsId, entity, newName };
      }
      else
      {
        return new object[0];
      }
    }

    /// <summary>
    /// Creates a catalog under the parent with id args[0], writes it to the database and selects
    /// it. With two arguments it picks a default name and opens the editor; with three (from redo)
    /// it takes args[2] as the name.
    /// </summary>
    internal object[] AddNewCatalogAux(object[] args)
    {
      if (args == null || args.Length == 0)
      {
        return new object[0];
      }
      int parentsCatalogsId = (int)args[0];
      Entities entity = (Entities)args[1];
      TreeNode node = FindTreeNode(parentsCatalogsId);
      // When the parent id is not found, the second root node is used; fewer than two root nodes
      // is reported as a broken structure and nothing is added.
      if (node == null)
      {
        if (tvwCatalogs.Nodes.Count < 2)
        {
          MessageBox.Show(ELoc.Get("DBModule.WrongNodeCount", "Fehlerhafte Katalogstruktur: Es sind keine Nutzerkataloge vorhanden. Bitte aktualisieren Sie Ihre Datenbank."));
          return new object[0];
        }

        node = tvwCatalogs.Nodes[1];
      }
      System.Diagnostics.Debug.Assert(node != null);
      System.Diagnostics.Debug.Assert(((Catalog)node.Tag).catalogsId == parentsCatalogsId);

      int catalogsId = FindFreeCatalogsId(entity);

      // Neuen namen erzeugen
      string newName;
      // The default name gets a counter until it is unique among siblings: if "Neuer Katalog"
      // exists, the name becomes "Neuer Katalog (2)", then "(3)".
      if (args.Length == 2)
      {
        string tmp = newName = ELoc.Get("DBModule.NewCatalogName", "Neuer Katalog");
        int count = 1;
        while (node.Nodes.ContainsKey(newName))
        {
          newName = string.Format(tmp + " ({0})", ++count);
        }
      }
      else
      {
        newName = args[2].ToString();
      }

      Catalog newCatalog = new Catalog(catalogsId, (Catalog)node.Tag, newName, DBSettings.AdminMode);

      TreeNode newNode = new TreeNode();

      newNode.Tag = newCatalog;
      Catalog.CopyCatalogToTreeNode(newNode);
      node.Nodes.Add(newNode); // hinzufügen

      AddNewCatalogTreeToDataBase(newNode, entity);

      node.Expand();
      SelectTreeNode(newNode);
      // For the first creation the normal rename handler is swapped for
      // tvwCatalogs_AfterLabelEditNewCatalog, so naming the new catalog does not push a second
      // undo command.
      if (args.Length == 2)
      {
        tvwCatalogs.AfterLabelEdit -= tvwCatalogs_AfterLabelEdit;
        tvwCatalogs.AfterLabelEdit += tvwCatalogs_AfterLabelEditNewCatalog;
        tvwCatalogs.LabelEdit = true;
        newNode.BeginEdit();
      }
      RefreshDetails();
      // These two elements are the arguments UndoAddNewCatalog needs.
      return new object[2] { catalogsId, entity };
    }
    /// <summary>
    /// RenameCatalog-logic for new node
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    /// <exception cref="NullReferenceException"></exception>
    private void tvwCatalogs_AfterLabelEditNewCatalog(object sender, NodeLabelEditEventArgs e)
    {
      // Finishes naming a just-created catalog with the same checks as the normal rename. On an
      // invalid name it attaches itself again before reopening the editor, because it was detached
      // on entry. It writes the name directly through RenameCatalogAux, so it is part of the
      // add-catalog undo step. In every other case the regular rename handler is attached again at
      // the end.
      tvwCatalogs.AfterLabelEdit -= tvwCatalogs_AfterLabelEditNewCatalog; // we wan't to execute this only once
      if (e.Label != null)
      {
        if (e.Label.Length == 0)
        {
          e.CancelEdit = true;
          // <- IndexOutOfRangeException beim Löschen des editierten Labels
          MessageBox.Show(ELoc.Get("DBModule.InputCatalogName", "Bitte geben Sie einen Katalognamen ein."));
          tvwCatalogs.AfterLabelEdit += tvwCatalogs_AfterLabelEditNewCatalog;
          e.Node.BeginEdit();
          return;
        }

        if (e.Node.Parent != null && e.Node.Parent.Nodes.ContainsKey(e.Label))
        {
          e.CancelEdit = true;
          // <- IndexOutOfRangeException beim Löschen des editierten Labels
          MessageBox.Show(ELoc.Get("DBModule.CatalogNameExists", "Der eingegebene Katalogname existiert schon.\nBitte geben Sie einen neuen ein."));
          tvwCatalogs.AfterLabelEdit += tvwCatalogs_AfterLabelEditNewCatalog;
          e.Node.BeginEdit();
          return;
        }

        // set data to node
        RenameCatalogAux(new object[]{
            ((Catalog)e.Node.Tag).catalogsId, e.Label, currentEntity});
      }
      tvwCatalogs.AfterLabelEdit += tvwCatalogs_AfterLabelEdit;
    }

    /// <summary>
    /// Deletes a catalog and its subtree from the tree and the database. Child catalogs go first
    /// through DeleteCatalogFromTree, then this catalog's assignments, language rows and catalog
    /// row. Write-protected catalogs are deleted only in admin mode.
    /// </summary>
    private void DeleteCatalogFromTree_NoUndo(TreeNode node)
    {
      string DBFilename = GetDBFilename(currentEntity);
      if (node == null)
      {
        return;
      }
      TreeNode parentNode = node.Parent;
      while (node.Nodes.Count > 0)
      {
        DeleteCatalogFromTree(node.Nodes[0]);
      }
      if (node.Nodes.Count == 0)
      {
        if (!((Catalog)node.Tag).writeProtected || DBSettings.AdminMode)
        {
          StringBuilder SQL = new StringBuilder();

          SQL.Append("DELETE FROM Catalogs_Assignments WHERE CatalogsId = ");
          SQL.Append(((Catalog)node.Tag).catalogsId.ToString());

          DatabaseTools.DBExecuteNonQuery(DBFilename, SQL.ToString());

          SQL = new StringBuilder();

          SQL.Append("DELETE FROM Catalogs_Lang WHERE CatalogsId = ");
          SQL.Append(((Catalog)node.Tag).catalogsId.ToString());

          DatabaseTools.DBExecuteNonQuery(DBFilename, SQL.ToString());

          SQL = new StringBuilder();

          SQL.Append("DELETE FROM Catalogs WHERE Id = ");
          SQL.Append(((Catalog)node.Tag).catalogsId.ToString());

          DatabaseTools.DBExecuteNonQuery(DBFilename, SQL.ToString());

          node.Remove();

          // If the saved selection was inside the removed subtree (it no longer belongs to a
          // TreeView), the parent becomes the saved selection.
          if (temporarySelectedNode != null && temporarySelectedNode.TreeView == null)
          {
            temporarySelectedNode = parentNode;
          }
        }
      }
      else
      {
        DBTools.Error(ELoc.Get("DBModule.NodesCouldNotBeRemoved", "Nicht alle Unterknoten konnten entfernt werden."));
      }
      RefreshDetails();
    }

    /// <summary>
    /// Creates Command-Object to delete all ‘Entries’ below this position in catalog-tree-branch-representation (incl. catalog at ‘position’)
    /// </summary>
    /// <param name="node"></param>
    private void DeleteCatalogFromTree(TreeNode node, params int[] dataIDsToDelete)
    {
      Command cmd = new Command(currentEntity);
      cmd.doArguments = new object[] { new DeleteCatalogFromTreeArgs(((Catalog)node.Tag).catalogsId, new Stack<DataTable>()) };
      cmd.doCommand = DeleteCatalogFromTreeAux;
      cmd.undoCommand = UndoDeleteCatalogFromTree;
      foreach (int id in dataIDsToDelete)
      {
        cmd.additionalCommands.Add(GetDeleteEntryCommand(id));
      }
      cmd.name = string.Format(ELoc.Get("DBModule.Command.DeleteCatalog", "Katalog \"{0}\" löschen"), node.Text);
      ExecuteCommandWithUndo(cmd);
    }

    /// <summary>
    /// Do step of the delete command; it refreshes the details after DoDeleteCatalogFromTree and
    /// passes its result on as the undo arguments.
    /// </summary>
    private object[] DeleteCatalogFromTreeAux(object[] args)
    {
      object[] result = DoDeleteCatalogFromTree(args);
      RefreshDetails();
      return result;
    }


    /// <summary>
    /// Linear search over all nodes in the tree by catalog id; returns the first match or null,
    /// including for an empty tree.
    /// </summary>
    private TreeNode FindTreeNode(int catId)
    {
      if (tvwCatalogs.Nodes.Count > 0)
      {
        foreach (TreeNode n in DBTools.GetAllTreeNodes(tvwCatalogs.Nodes))
        {
          if (((Catalog)n.Tag).catalogsId == catId)
          {
            return n;
          }
        }
      }
      return null;
    }

  }
}
