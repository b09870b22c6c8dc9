/*
 * Deletes catalogs from the catalog tree and the entity's database with undo, copies catalogs and
 * their subtrees under a new parent, adds and removes single catalog assignments, and handles the
 * tree's keyboard shortcuts. Undoable actions are built as a Command whose do and undo delegates
 * pass object arrays to each other; each delegate returns the array the opposite delegate needs.
 * Deleting puts snapshots of the removed rows on a shared stack of DataTables, and undoing pops
 * them off, reinserts them and rebuilds the matching TreeNodes. Copying gives every copied catalog
 * a fresh id from FindFreeCatalogsId and duplicates its Catalogs_Assignments rows under that id.
 * Most SQL is built by concatenating ids, with ConvertToDBString and ConvertToDBBool formatting
 * strings and booleans.
 */
namespace ZENTEFEN.Database
{
   public partial class DBModule : System.Windows.Forms.Form
   {

                  /// <summary>
                  /// Deletes the catalog named in args[0] (a DeleteCatalogFromTreeArgs) together
                  /// with its whole subtree, from the database and from tvwCatalogs. Before each
                  /// DELETE it pushes a DataTable holding the rows about to go onto
                  /// command.tableStack, so UndoDeleteCatalogFromTree can reinsert them. It returns
                  /// the same args object, so the undo step receives the filled stack.
                  /// </summary>
                  private object[] DoDeleteCatalogFromTree(object[] args)
                  {
                           DeleteCatalogFromTreeArgs command = args[0] as DeleteCatalogFromTreeArgs;
                           // The node must still be in the tree; FindTreeNode resolves the id to
                           // the live TreeNode, and the parent is kept because the node is
                           // detached further down.
                           System.Windows.Forms.TreeNode treeNode = FindTreeNode(command.catalogsId);
                           System.Windows.Forms.TreeNode parentTreeNode = treeNode.Parent;

                           // Children go first and always share the same tableStack, so a
                           // subtree's snapshots build up in one stack with every child's tables
                           // below its parent's. Each recursive call removes Nodes[0] from this
                           // node, which is how the loop moves on to the next child.
                           while (treeNode.Nodes.Count > 0)
                           {
                                    DoDeleteCatalogFromTree(new object[]{ new DeleteCatalogFromTreeArgs((treeNode.Nodes[0].Tag as Catalog).catalogsId
                                             ,command.tableStack) });
                           }

                           // The file is looked up after the children are handled but is the same
                           // for every catalog, since it depends only on currentEntity.
                           string dbFilename = GetDBFilename(currentEntity);

                           if (treeNode.Nodes.Count == 0)
                           {
                                    Catalog catalog = (treeNode.Tag as Catalog);
                                    // A write-protected catalog is deleted only in admin mode;
                                    // otherwise the assert below is hit and nothing is removed.
                                    if (!catalog.writeProtected || DBSettings.AdminMode)
                                    {
                                             System.Text.StringBuilder stringBuilder;

                                             // Visibility rows are saved and deleted only for
                                             // write-protected catalogs; for other catalogs this
                                             // table is neither pushed nor touched.
                                             if (catalog.writeProtected)
                                             {
                                                      command.tableStack.Push(ZENTEFEN.Database.Tools.DatabaseTools.GetDataTable(DBSettings.strDatabase, "SELECT * FROM Visibility WHERE CatalogsId = " + ZENTEFEN.Database.Tools.DatabaseTools.ConvertToDBString(catalog.catalogsId), true));
                                                      // Undo picks the INSERT statement by TableName, so
                                                      // every pushed table must be named after its source
                                                      // table right after the push.
                                                      command.tableStack.Peek().TableName = "Visibility";

                                                      // Visibility
                                                      stringBuilder = new System.Text.StringBuilder();
                                                      stringBuilder.Append("DELETE FROM Visibility WHERE CatalogsId = ");
                                                      stringBuilder.Append(ZENTEFEN.Database.Tools.DatabaseTools.ConvertToDBString(catalog.catalogsId));
                                                      // The snapshot is taken before this DELETE runs;
                                                      // reversing the two steps would leave an empty
                                                      // snapshot and make undo restore nothing.
                                                      ZENTEFEN.Database.Tools.DatabaseTools.DBExecuteNonQuery(dbFilename, new string[] { stringBuilder.ToString() });
                                             }

                                             // Catalogs_Assignments
                                             command.tableStack.Push(ZENTEFEN.Database.Tools.DatabaseTools.GetDataTable(dbFilename, "SELECT * FROM Catalogs_Assignments WHERE EntitiesId = " + DBSettings.GetEntity(currentEntity).EntitiesId.ToString() + " AND CatalogsId = " + catalog.catalogsId.ToString(), true));
                                             // Per catalog the push order is Visibility (if any),
                                             // Catalogs_Assignments, Catalogs_Lang, Catalogs; undo
                                             // pops them in reverse, so the Catalogs row comes
                                             // back first.
                                             command.tableStack.Peek().TableName = "Catalogs_Assignments";

                                             stringBuilder = new System.Text.StringBuilder();
                                             stringBuilder.Append("DELETE FROM Catalogs_Assignments WHERE CatalogsId = ");
                                             stringBuilder.Append(catalog.catalogsId.ToString());
                                             // Removes the catalog's assignment rows, by
                                             // CatalogsId only.
                                             ZENTEFEN.Database.Tools.DatabaseTools.DBExecuteNonQuery(dbFilename, new string[] { stringBuilder.ToString() });

                                             // Catalogs_Lang
                                             command.tableStack.Push(ZENTEFEN.Database.Tools.DatabaseTools.GetDataTable(dbFilename, "SELECT * FROM Catalogs_Lang WHERE CatalogsId = " + catalog.catalogsId.ToString(), true));
                                             // The snapshot keeps names in every language, not
                                             // just the current one, so undo restores all of them.
                                             command.tableStack.Peek().TableName = "Catalogs_Lang";

                                             stringBuilder = new System.Text.StringBuilder();
                                             stringBuilder.Append("DELETE FROM Catalogs_Lang WHERE CatalogsId = ");
                                             stringBuilder.Append(catalog.catalogsId.ToString());
                                             // Removes the catalog's names in every language.
                                             ZENTEFEN.Database.Tools.DatabaseTools.DBExecuteNonQuery(dbFilename, new string[] { stringBuilder.ToString() });

                                             // Catalogs
                                             command.tableStack.Push(ZENTEFEN.Database.Tools.DatabaseTools.GetDataTable(dbFilename, "SELECT * FROM Catalogs WHERE Id = " + catalog.catalogsId.ToString(), true));
                                             // Catalogs is pushed last for each catalog. Since
                                             // children finish before their parent, the topmost
                                             // deleted catalog's Catalogs table ends up on top of
                                             // the stack.
                                             command.tableStack.Peek().TableName = "Catalogs";

                                             stringBuilder = new System.Text.StringBuilder();
                                             stringBuilder.Append("DELETE FROM Catalogs WHERE Id = ");
                                             stringBuilder.Append(catalog.catalogsId.ToString());
                                             // The Catalogs row goes last, after the rows that
                                             // refer to it by CatalogsId have been deleted.
                                             ZENTEFEN.Database.Tools.DatabaseTools.DBExecuteNonQuery(dbFilename, new string[] { stringBuilder.ToString() });

                                             // TreeNode
                                             treeNode.Remove();

                                             // A node taken out of a TreeView, and every node
                                             // below it, reports a null TreeView. So if the
                                             // temporarily selected node sat in the removed
                                             // subtree, the selection falls back to the deleted
                                             // node's parent.
                                             if (temporarySelectedNode != null && temporarySelectedNode.TreeView == null)
                                             {
                                                      // Die ehemals ausgewählter Katalog wurde gelöscht. => Einen gültigen Katalog auswählen
                                                      temporarySelectedNode = parentTreeNode;
                                             }
                                    }
                                    else
                                    {
                                             // Reached for a write-protected catalog outside admin
                                             // mode; the node stays in the tree.
                                             System.Diagnostics.Debug.Assert(false, "Es sind schreibgeschützte Unterknoten vorhanden.");
                                    }
                           }
                           else
                           {
                                    // Reached only when child nodes are still attached after the
                                    // recursive loop.
                                    DBTools.Error(ELoc.Get("DBModule.NodesCouldNotBeRemoved", "Nicht alle Unterknoten konnten entfernt werden."));
                           }

                           // The same args object is returned, now with the snapshots on its
                           // stack, so the undo step gets them.
                           return new object[] { command };
                  }

                  /// <summary>
                  /// Reverses DoDeleteCatalogFromTree by popping each saved DataTable, marking its
                  /// rows as Added and writing them back through a DbDataAdapter. While doing so it
                  /// rebuilds detached Catalog objects and TreeNodes from the Catalogs and
                  /// Catalogs_Lang snapshots, then hangs the restored top catalog under its
                  /// surviving parent node. It returns a new DeleteCatalogFromTreeArgs that names
                  /// the restored catalog and carries the now empty stack, which is the shape the
                  /// do step expects.
                  /// </summary>
                  private object[] UndoDeleteCatalogFromTree(object[] args)
                  {
                           DeleteCatalogFromTreeArgs command = args[0] as DeleteCatalogFromTreeArgs;

                           // This is the same stack the do step filled; it is emptied here and
                           // handed back in the result.
                           System.Collections.Generic.Stack<System.Data.DataTable> tableStack = command.tableStack;

                           // Both dictionaries are keyed by catalog id and are filled together, so
                           // each rebuilt Catalog has a TreeNode whose Tag is that Catalog.
                           System.Collections.Generic.Dictionary<int, Catalog> catalogsList = new System.Collections.Generic.Dictionary<int, Catalog>();
                           System.Collections.Generic.Dictionary<int, System.Windows.Forms.TreeNode> treeNodeList = new System.Collections.Generic.Dictionary<int, System.Windows.Forms.TreeNode>();

                           // Every id read from a restored Catalogs row goes into both lists. An
                           // id first met only as a ParentId goes only into catalogIdsWithoutLang,
                           // so "in catalogsList but not in catalogIdsWithLang" marks a parent
                           // that was not deleted and is still in the tree.
                           System.Collections.Generic.List<int> catalogIdsWithLang = new System.Collections.Generic.List<int>();
                           System.Collections.Generic.List<int> catalogIdsWithoutLang = new System.Collections.Generic.List<int>();

                           string dbName = GetDBFilename(currentEntity);

                           // Pop order is the reverse of push order. For a deleted catalog R with
                           // child C, the tables come back as R.Catalogs, R.Catalogs_Lang,
                           // R.Catalogs_Assignments, then C.Catalogs, C.Catalogs_Lang,
                           // C.Catalogs_Assignments, so parent rows are inserted before child
                           // rows.
                           while (tableStack.Count > 0)
                           {
                                    System.Data.DataTable table = tableStack.Pop();
                                    // Null entries on the stack are skipped.
                                    if (table == null)
                                    {
                                             continue;
                                    }

                                    // Each table gets its own connection, opened just before
                                    // Update and closed right after it.
                                    System.Data.Common.DbConnection dbConnection = dbAdapter.NewDbConnectionFromFileName(dbName);

                                    // For filling:
                                    System.Data.Common.DbCommand dbCommand = dbAdapter.NewDbCommand("", dbConnection);
                                    // The data adapter is created with an empty select command
                                    // because it is used only to insert.
                                    System.Data.Common.DbDataAdapter dataAdapter = dbAdapter.NewDbDataAdapter(dbCommand);

                                    // For inserting:
                                    System.Data.Common.DbCommand insertCommand = dbAdapter.NewDbCommand();

                                    // Each known table name gets an INSERT whose positional
                                    // parameters are bound to the DataTable columns of the same
                                    // name. A table with any other name keeps the parameterless
                                    // command created above.
                                    if (table.TableName == "Catalogs_Assignments")
                                    {
                                             // The saved Id is inserted explicitly, so restored
                                             // assignments keep their original primary keys.
                                             insertCommand = dbAdapter.NewDbCommand("INSERT INTO Catalogs_Assignments ( Id, CatalogsId, EntitiesId, DataId ) VALUES ( ?, ?, ?, ? )", dbConnection);
                                             dbAdapter.AddParameter(insertCommand, "Id", DBAdapterColumnType.Integer, 10, "Id");
                                             dbAdapter.AddParameter(insertCommand, "CatalogsId", DBAdapterColumnType.Integer, 10, "CatalogsId");
                                             dbAdapter.AddParameter(insertCommand, "EntitiesId", DBAdapterColumnType.Integer, 10, "EntitiesId");
                                             dbAdapter.AddParameter(insertCommand, "DataId", DBAdapterColumnType.Integer, 10, "DataId");
                                    }
                                    else if (table.TableName == "Catalogs_Lang")
                                    {
                                             insertCommand = dbAdapter.NewDbCommand("INSERT INTO Catalogs_Lang ( CatalogsId, LangId, Name ) VALUES ( ?, ?, ? )", dbConnection);
                                             dbAdapter.AddParameter(insertCommand, "CatalogsId", DBAdapterColumnType.Integer, 10, "CatalogsId");
                                             dbAdapter.AddParameter(insertCommand, "LangId", DBAdapterColumnType.VarChar, 10, "LangId");
                                             dbAdapter.AddParameter(insertCommand, "Name", DBAdapterColumnType.VarChar, 255, "Name");

                                             // Only rows in the current DBSettings.langId feed the
                                             // rebuilt Catalog's name. Rows in other languages are
                                             // still reinserted by the Update below.
                                             foreach (System.Data.DataRow dataRow in table.Rows)
                                             {
                                                      if (dataRow["LangId"].ToString() == DBSettings.langId)
                                                      {
                                                               int id = System.Convert.ToInt32(dataRow["CatalogsId"]);
                                                               // The entry may already exist from the Catalogs row
                                                               // popped just before, in which case only its name is
                                                               // filled in.
                                                               if (!catalogsList.ContainsKey(id))
                                                               {
                                                                        catalogsList[id] = new Catalog(id);
                                                                        treeNodeList[id] = new System.Windows.Forms.TreeNode();
                                                                        treeNodeList[id].Tag = catalogsList[id];
                                                               }
                                                               Catalog catalog = catalogsList[id];
                                                               catalog.name = dataRow["Name"].ToString();
                                                      }
                                             }
                                    }
                                    else if (table.TableName == "Catalogs")
                                    {
                                             insertCommand = dbAdapter.NewDbCommand("INSERT INTO Catalogs ( Id, ParentId, WriteProtected, RootId ) VALUES ( ?, ?, ?, ? )", dbConnection);
                                             dbAdapter.AddParameter(insertCommand, "Id", DBAdapterColumnType.Integer, 10, "Id");
                                             dbAdapter.AddParameter(insertCommand, "ParentId", DBAdapterColumnType.Integer, 10, "ParentId");
                                             dbAdapter.AddParameter(insertCommand, "WriteProtected", DBAdapterColumnType.Boolean, 2, "WriteProtected");
                                             dbAdapter.AddParameter(insertCommand, "RootId", DBAdapterColumnType.Integer, 10, "RootId");

                                             // Besides inserting the rows, this rebuilds the
                                             // parent links. Each row attaches its TreeNode under
                                             // the TreeNode of its ParentId, and a placeholder
                                             // entry is created when the parent has not been seen
                                             // yet.
                                             foreach (System.Data.DataRow dataRow in table.Rows)
                                             {
                                                      int id = System.Convert.ToInt32(dataRow["Id"]);

                                                      if (!catalogIdsWithLang.Contains(id))
                                                               catalogIdsWithLang.Add(id);

                                                      if (!catalogIdsWithoutLang.Contains(id))
                                                               catalogIdsWithoutLang.Add(id);

                                                      if (!catalogsList.ContainsKey(id))
                                                      {
                                                               catalogsList[id] = new Catalog(id);
                                                               treeNodeList[id] = new System.Windows.Forms.TreeNode();
                                                               treeNodeList[id].Tag = catalogsList[id];
                                                      }

                                                      Catalog catalog = catalogsList[id];

                                                      // A null ParentId means a root catalog, so there is
                                                      // no parent to link.
                                                      if (dataRow["ParentId"] == System.DBNull.Value)
                                                      {
                                                               catalog.Parent = null;
                                                      }
                                                      else
                                                      {
                                                               int parentId = System.Convert.ToInt32(dataRow["ParentId"]);
                                                               // The parent is not known yet, which for the topmost
                                                               // restored catalog means a parent that was never
                                                               // deleted. The placeholder created here is later
                                                               // replaced by the real node through FindTreeNode.
                                                               if (!catalogsList.ContainsKey(parentId))
                                                               {
                                                                        catalogsList[parentId] = new Catalog(parentId);
                                                                        treeNodeList[parentId] = new System.Windows.Forms.TreeNode();
                                                                        treeNodeList[parentId].Tag = catalogsList[parentId];

                                                                        if (!catalogIdsWithoutLang.Contains(parentId))
                                                                                 catalogIdsWithoutLang.Add(parentId);
                                                               }
                                                               catalog.Parent = catalogsList[parentId];

                                                               // The link is built among the detached nodes. A
                                                               // placeholder parent's node never goes into the
                                                               // tree; its children are moved onto the live node in
                                                               // the loop below.
                                                               treeNodeList[parentId].Nodes.Add(treeNodeList[id]);
                                                      }

                                                      // The restored flag comes from the snapshot, so a
                                                      // write-protected catalog comes back
                                                      // write-protected.
                                                      catalog.writeProtected = System.Convert.ToBoolean(dataRow["WriteProtected"]);
                                             }
                                    }
                                    else if (table.TableName == "Visibility")
                                    {
                                             // Visibility rows carry no catalog structure, so they
                                             // are only reinserted.
                                             insertCommand = dbAdapter.NewDbCommand("INSERT INTO Visibility ( ProgramsId, CatalogsId, IsVisible ) VALUES ( ?, ?, ? )", dbConnection);
                                             dbAdapter.AddParameter(insertCommand, "ProgramsId", DBAdapterColumnType.Integer, 10, "ProgramsId");
                                             dbAdapter.AddParameter(insertCommand, "CatalogsId", DBAdapterColumnType.Integer, 10, "CatalogsId");
                                             dbAdapter.AddParameter(insertCommand, "IsVisible", DBAdapterColumnType.Boolean, 2, "IsVisible");
                                    }

                                    // InsertCommand has to be set before Update, because the rows
                                    // are written as inserts only.
                                    dataAdapter.InsertCommand = insertCommand;

                                    foreach (System.Data.DataRow dataRow in table.Rows)
                                    {
                                             // Rows read back from the database are Unchanged, so
                                             // Update would skip them. SetAdded makes Update run
                                             // InsertCommand once for each row.
                                             dataRow.SetAdded();
                                    }

                                    // Execute the command.
                                    dbAdapter.OpenDbConnection(dbConnection, dbName);
                                    dataAdapter.Update(table);
                                    dbAdapter.CloseDbConnection(dbConnection, dbCommand, insertCommand);
                           }
                           // Stays -1 unless a surviving parent is found below; the assert after
                           // the loop checks that exactly one child got attached.
                           int newSelectedCatalogsId = -1;

                           // Every rebuilt node gets its display data from its Catalog first,
                           // including placeholder nodes that are never shown.
                           foreach (int catalogsId in catalogsList.Keys)
                           {
                                    // Update the TreeNode.
                                    Catalog.CopyCatalogToTreeNode(treeNodeList[catalogsId]);

                                    // Only a surviving parent passes this test. Its restored
                                    // children are moved from the placeholder onto the node that
                                    // is really in the tree, which puts the restored subtree back
                                    // in place.
                                    if (!catalogIdsWithLang.Contains(catalogsId))
                                    {
                                             // Copy the children nodes of the parent.
                                             System.Windows.Forms.TreeNode currentNode = FindTreeNode(catalogsId);
                                             System.Diagnostics.Debug.Assert(currentNode != null);

                                             foreach (int childId in catalogsList.Keys)
                                             {
                                                      if (catalogsList[childId].Parent != null && catalogsList[childId].Parent.catalogsId == catalogsId)
                                                      {
                                                               // Adding the node to currentNode.Nodes also takes it
                                                               // out of the placeholder's collection, since a
                                                               // TreeNode can belong to one collection only.
                                                               currentNode.Nodes.Add(treeNodeList[childId]);
                                                               System.Diagnostics.Debug.Assert(newSelectedCatalogsId == -1);
                                                               // Remembers the reattached child, which is the
                                                               // catalog the original delete was called for.
                                                               newSelectedCatalogsId = childId;
                                                      }
                                             }
                                    }
                           }

                           // Re-applies the current selection and refreshes the details so they
                           // match the restored tree.
                           SelectTreeNode(tvwCatalogs.SelectedNode);
                           RefreshDetails();

                           System.Diagnostics.Debug.Assert(!(newSelectedCatalogsId == -1));
                           // The stack is empty at this point; a redo of the delete fills it
                           // again.
                           return new object[] { new DeleteCatalogFromTreeArgs(newSelectedCatalogsId, tableStack) };
                  }

                  /// <summary>
                  /// Copies the catalog given by args[0] as a new child of the catalog given by
                  /// args[1], writes it to the database with fresh ids, and returns {new id,
                  /// destination id, source id} for the undo step.
                  /// </summary>
                  private object[] InsertCatalogAux(object[] args)
                  {
                           int srcCatalogsId = (int)args[0];
                           int dstCatalogsId = (int)args[1];

                           System.Windows.Forms.TreeNode srcNode = FindTreeNode(srcCatalogsId);
                           System.Windows.Forms.TreeNode dstNode = FindTreeNode(dstCatalogsId);
                           // The clone is changed and inserted instead of the source Catalog, so
                           // the original node keeps its own id and name.
                           Catalog catalogClone = (Catalog)((Catalog)srcNode.Tag).Clone();

                           System.Text.StringBuilder name = new System.Text.StringBuilder(catalogClone.name);
                           int nameIndex = 1;
                           // Picks a name not yet used as a key among the destination's children.
                           // For a source named "Walls" the candidates are "Walls", then "Kopie
                           // von Walls", then "Kopie (2) von Walls", "Kopie (3) von Walls" and so
                           // on, up to the first free one.
                           while (dstNode.Nodes.ContainsKey(name.ToString()))
                           {
                                    // The builder is cleared so each candidate is built from the
                                    // original name, not added to the previous candidate.
                                    name.Remove(0, name.Length);

                                    if (nameIndex == 1)
                                    {
                                             name.Append(string.Format(ELoc.Get("DBModule.CopyOf", "Kopie von {0}"), catalogClone.name));
                                    }
                                    else
                                    {
                                             name.Append(string.Format(ELoc.Get("DBModule.CopyNOf", "Kopie ({0}) von {1}"), nameIndex, catalogClone.name));
                                    }

                                    nameIndex++;
                           }
                           catalogClone.name = name.ToString();
                           // Der geklonten Catalog gehört noch nicht zum Baum.
                           catalogClone.Parent = (Catalog)dstNode.Tag;

                           System.Windows.Forms.TreeNode insertedNode = new System.Windows.Forms.TreeNode();
                           insertedNode.Tag = catalogClone;
                           Catalog.CopyCatalogToTreeNode(insertedNode);
                           // The node has to be in the tree before it is saved, because
                           // AddNewCatalogTreeToDataBase walks up to the root for RootId and reads
                           // node.Parent.Tag.
                           dstNode.Nodes.Add(insertedNode);

                           // AddNewCatalogTreeToDataBase swaps in a free id and copies the
                           // source's assignments. The clone still holds the source id when that
                           // call starts, which is how it finds which assignments to copy.
                           catalogClone.catalogsId = AddNewCatalogTreeToDataBase(insertedNode);

                           SelectTreeNode(tvwCatalogs.SelectedNode);
                           // Position 0 is the new catalog's id, which is what UndoInsertCatalog
                           // removes; positions 1 and 2 let it rebuild the do arguments.
                           return new object[] { (insertedNode.Tag as Catalog).catalogsId, dstCatalogsId, srcCatalogsId };
                  }

                  /// <summary>
                  /// Given the array InsertCatalogAux returns, args[0] is the id of the inserted
                  /// copy, so the node deleted here (with no undo of its own) is the copy. The
                  /// returned {args[2], args[1]} has the {source, destination} shape
                  /// InsertCatalogAux expects, so a redo copies again.
                  /// </summary>
                  private object[] UndoInsertCatalog(object[] args)
                  {
                           int srcCatalogsId = (int)args[0];
                           int dstCatalogsId = (int)args[1];
                           int insertedCatalogsId = (int)args[2];
                           System.Windows.Forms.TreeNode srcNode = FindTreeNode(srcCatalogsId);
                           DeleteCatalogFromTree_NoUndo(srcNode);
                           SelectTreeNode(tvwCatalogs.SelectedNode);
                           return new object[] { insertedCatalogsId, dstCatalogsId };
                  }

                  /// <summary>
                  /// Registers copying node's catalog under parent as one undoable command; the ids
                  /// are captured now, so the command does not hold the TreeNodes.
                  /// </summary>
                  private void InsertCatalog(System.Windows.Forms.TreeNode node, System.Windows.Forms.TreeNode parent)
                  {
                           Command command = new Command(currentEntity);

                           int srcCatalogsId = (node.Tag as Catalog).catalogsId;
                           int dstCatalogsId = (parent.Tag as Catalog).catalogsId;

                           command.doArguments = new object[] { srcCatalogsId, dstCatalogsId };
                           command.doCommand = new Command.GeneralCommand(InsertCatalogAux);
                           command.undoCommand = new Command.GeneralCommand(UndoInsertCatalog);
                           // The command name shown to the user uses the node's current text.
                           command.name = string.Format(ELoc.Get("DBModule.Command.InsertCatalog", "Kopie von \"{0}\" einfügen"), node.Text);

                           ExecuteCommandWithUndo(command);

                           RefreshDetails();
                  }

                  /// <summary>
                  /// Saves node and its subtree for currentEntity and refreshes the details;
                  /// returns the new id of node's catalog, or -1 on failure.
                  /// </summary>
                  private int AddNewCatalogTreeToDataBase(System.Windows.Forms.TreeNode node)
                  {
                           int rootId = AddNewCatalogTreeToDataBase(node, currentEntity);

                           RefreshDetails();

                           return rootId;
                  }

                  /// <summary>
                  /// Saves node's catalog and all catalogs below it as new rows. Each one gets a
                  /// free id and copies of the assignment rows of the catalog it was copied from.
                  /// The Catalog objects are changed in place (id, parent, write protection), so
                  /// the tree ends up showing the stored ids. Returns node's new id, or -1 if a
                  /// step fails; rows written before that step stay in the database.
                  /// </summary>
                  public int AddNewCatalogTreeToDataBase(System.Windows.Forms.TreeNode node, Entities entity)
                  {
                           System.Windows.Forms.TreeNode rootNode = node;
                           // RootId is the id of the topmost ancestor. For a node that is being
                           // copied the root is already saved, so its id here is final.
                           while (rootNode.Parent != null)
                           {
                                    rootNode = rootNode.Parent;
                           }
                           int rootId = (rootNode.Tag as Catalog).catalogsId;

                           var catalog = node.Tag as Catalog;
                           if (catalog == null)
                           {
                                    return -1;
                           }

                           // The original id is kept because the assignment select below has to
                           // find the rows of the catalog this one was copied from.
                           int newCatalogsId = FindFreeCatalogsId(entity);
                           int origCatalogsId = catalog.catalogsId;
                           catalog.catalogsId = newCatalogsId;
                           // node must have a parent. In the recursion node.Parent is the catalog
                           // that was just given a new id, so each child's ParentId points to the
                           // new parent row.
                           catalog.Parent = (Catalog)node.Parent.Tag;
                           // New catalogs are write-protected exactly when they are created in
                           // admin mode.
                           catalog.writeProtected = DBSettings.AdminMode;

                           Catalog.CopyCatalogToTreeNode(node);

                           // Writes the Catalogs row and the Catalogs_Lang row for the current
                           // language.
                           WriteCatalogToDB(entity, rootId, catalog);

                           string dbName = GetDBFilename(entity);

                           // In admin mode the new catalog gets one visible Visibility row for
                           // each program listed in the main database's Programs table. If that
                           // table cannot be read, the method stops with -1 after the catalog rows
                           // were already written.
                           if (DBSettings.AdminMode)
                           {
                                    System.Data.DataTable dataTable = ZENTEFEN.Database.Tools.DatabaseTools.GetDataTable(DBSettings.strDatabaseMain, "SELECT ProgramsId FROM Programs", true);

                                    if (dataTable == null)
                                    {
                                             return -1;
                                    }

                                    foreach (System.Data.DataRow dataRow in dataTable.Rows)
                                    {
                                             System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                                             stringBuilder.Append("INSERT INTO Visibility ( ProgramsId, CatalogsId, IsVisible ) VALUES ( ");
                                             stringBuilder.Append(dataRow["ProgramsId"]);
                                             stringBuilder.Append(", ");
                                             stringBuilder.Append(catalog.catalogsId);
                                             stringBuilder.Append(", ");
                                             stringBuilder.Append(ZENTEFEN.Database.Tools.DatabaseTools.ConvertToDBBool(true));
                                             stringBuilder.Append(" )");
                                             ZENTEFEN.Database.Tools.DatabaseTools.DBExecuteNonQuery(dbName, new string[] { stringBuilder.ToString() });
                                    }
                           }

                           // Selects the source catalog's assignments for this entity. Only
                           // EntitiesId and DataId are inserted again; CatalogsId comes from the
                           // new id fixed into the INSERT text.
                           System.Text.StringBuilder selectCommand = new System.Text.StringBuilder();
                           selectCommand.Append("SELECT CatalogsId, EntitiesId, DataId");
                           selectCommand.Append(" FROM Catalogs_Assignments WHERE EntitiesId = ");
                           selectCommand.Append(DBSettings.GetEntity(entity).EntitiesId);
                           selectCommand.Append(" AND CatalogsId = ");
                           selectCommand.Append(origCatalogsId);

                           // Checked only here, after the earlier writes to the same file.
                           if (!System.IO.File.Exists(dbName))
                           {
                                    throw new System.Exception("Database not found.");
                           }

                           // For filling the table.
                           System.Data.Common.DbCommand command = null;
                           System.Data.Common.DbCommand insertCommand = null;
                           System.Data.Common.DbConnection dbConnection;

                           try
                           {
                                    dbConnection = dbAdapter.NewDbConnectionFromFileName(dbName);
                           }
                           catch (System.Exception except)
                           {
                                    System.Windows.Forms.MessageBox.Show("Failed to create a database connection. \n" + except.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                    return -1;
                           }

                           // Zusatz-DataSet und DataAdapter.
                           System.Data.DataSet dataSet = new System.Data.DataSet();

                           try
                           {
                                    command = dbAdapter.NewDbCommand(selectCommand.ToString(), dbConnection);
                                    System.Data.Common.DbDataAdapter dataAdapter = dbAdapter.NewDbDataAdapter(command);

                                    // The new catalog id is put straight into the SQL text, and
                                    // the remaining two placeholders are bound to the filled
                                    // table's EntitiesId and DataId columns.
                                    insertCommand = dbAdapter.NewDbCommand(string.Format("INSERT INTO Catalogs_Assignments ( CatalogsId, EntitiesId, DataId ) VALUES ( {0}, ?, ? )", newCatalogsId), dbConnection);
                                    dataAdapter.InsertCommand = insertCommand;
                                    dbAdapter.AddParameter(dataAdapter.InsertCommand, "EntitiesId", DBAdapterColumnType.Integer, 10, "EntitiesId");
                                    dbAdapter.AddParameter(dataAdapter.InsertCommand, "DataId", DBAdapterColumnType.Integer, 10, "DataId");

                                    dbAdapter.OpenDbConnection(dbConnection, dbName);
                                    dataAdapter.Fill(dataSet);

                                    System.Data.DataTable dataTable = dataSet.Tables[0];

                                    int count = dataTable.Rows.Count;
                                    // Filled rows are Unchanged; marking them Added makes Update
                                    // insert a copy of each row under the new catalog id. No rows
                                    // means nothing is inserted.
                                    for (int i = 0; i < count; ++i)
                                    {
                                             dataTable.Rows[i].SetAdded();
                                    }
                                    dataAdapter.Update(dataTable);
                           }
                           catch (System.Exception except)
                           {
                                    System.Windows.Forms.MessageBox.Show("Failed to retrieve the required data from the DataBase. \n" + except.Message, "Error", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
                                    return -1;
                           }
                           finally
                           {
                                    // Runs on success and failure alike, so the connection is
                                    // closed before the children are handled.
                                    dbAdapter.CloseDbConnection(dbConnection, command, insertCommand);
                           }

                           // Recursion goes depth first over the children. Their return values are
                           // ignored, so a failure in a subtree does not change the id returned
                           // for node.
                           foreach (System.Windows.Forms.TreeNode child in node.Nodes)
                           {
                                    AddNewCatalogTreeToDataBase(child, entity);
                           }

                           return newCatalogsId;
                  }

                  /// <summary>
                  /// Writes catalog's Catalogs and Catalogs_Lang rows; catalog.Parent must be set,
                  /// because its id becomes ParentId.
                  /// </summary>
                  internal static void WriteCatalogToDB(Entities entity, int rootId, Catalog catalog)
                  {
                           WriteCatalogToDB(entity, rootId, catalog.catalogsId, catalog.Parent.catalogsId, DBSettings.langId, catalog.name, catalog.writeProtected);
                  }

                  /// <summary>
                  /// Inserts one Catalogs row and one Catalogs_Lang row with the given values, each
                  /// in its own DBExecuteNonQuery call on the entity's database file.
                  /// </summary>
                  internal static void WriteCatalogToDB(Entities entity, int rootId, int catalogsId, int parentCatalogsId, string langId, string name, bool writeProtected)
                  {
                           string command = string.Format("INSERT INTO Catalogs ( Id, ParentId, WriteProtected, RootId ) VALUES ( {0}, {1}, {2}, {3} )"
                                    , catalogsId, parentCatalogsId, ZENTEFEN.Database.Tools.DatabaseTools.ConvertToDBBool(writeProtected), rootId);
                           ZENTEFEN.Database.Tools.DatabaseTools.DBExecuteNonQuery(GetDBFilename(entity), new string[] { command });

                           // The name is stored only for langId; other languages get no row.
                           command = string.Format("INSERT INTO Catalogs_Lang ( CatalogsId, LangId, Name ) VALUES ( {0}, {1}, {2} )"
                                    , catalogsId, ZENTEFEN.Database.Tools.DatabaseTools.ConvertToDBString(langId), ZENTEFEN.Database.Tools.DatabaseTools.ConvertToDBString(name));
                           ZENTEFEN.Database.Tools.DatabaseTools.DBExecuteNonQuery(GetDBFilename(entity), new string[] { command });
                  }

                  /// <summary>
                  /// Keyboard handling for the catalog tree: F2 renames, Return toggles expansion,
                  /// Ctrl+C copies, Ctrl+V pastes and Delete asks about deleting. The branches are
                  /// checked in that order and at most one runs.
                  /// </summary>
                  void tvwCatalogs_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
                  {
                           // Renaming is allowed only for a non-root catalog that is not
                           // write-protected, even in admin mode. LabelEdit is switched on just
                           // for this edit.
                           if (tvwCatalogs.SelectedNode != null && !(tvwCatalogs.SelectedNode.Tag as Catalog).writeProtected
                                    && tvwCatalogs.SelectedNode.Parent != null
                                    && e.KeyCode == System.Windows.Forms.Keys.F2)
                           {
                                    tvwCatalogs.LabelEdit = true;
                                    tvwCatalogs.SelectedNode.BeginEdit();
                           }
                           else if (e.KeyCode == System.Windows.Forms.Keys.Return
                                    && tvwCatalogs.SelectedNode != null)
                           {
                                    if (tvwCatalogs.SelectedNode.IsExpanded == true)
                                    {
                                             tvwCatalogs.SelectedNode.Collapse();
                                    }
                                    else
                                    {
                                             tvwCatalogs.SelectedNode.Expand();
                                    }
                                    // Suppressing the key keeps Return from reaching the control
                                    // after the expansion has been toggled.
                                    e.SuppressKeyPress = true;
                           }
                           else if (e.KeyData == (System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.C))
                           {
                                    CopyNodeToClipboard(tvwCatalogs.SelectedNode);
                                    e.SuppressKeyPress = true;
                           }
                           else if (e.KeyData == (System.Windows.Forms.Keys.Control | System.Windows.Forms.Keys.V)
                                    && tvwCatalogs.SelectedNode != null
                                    && tvwCatalogs.SelectedNode.Tag is Catalog
                                    && (!(tvwCatalogs.SelectedNode.Tag as Catalog).writeProtected || DBSettings.AdminMode))
                           {
                                    InsertFromClipboardToTreeView(tvwCatalogs.SelectedNode);
                                    // Re-selects the current node after the paste so the view
                                    // matches the changed tree.
                                    SelectTreeNode(tvwCatalogs.SelectedNode);
                                    e.SuppressKeyPress = true;
                           }
                           else if (e.KeyData == System.Windows.Forms.Keys.Delete
                                    && tvwCatalogs.SelectedNode != null)
                           {
                                    DeleteCatalogQuestion(tvwCatalogs.SelectedNode);
                           }
                  }

                  /// <summary>
                  /// Checks whether treeNode's catalog may be deleted, works out which entries
                  /// would then belong to no other catalog, blocks the delete if some of them are
                  /// still used (materials only), asks the user, and then deletes the catalog and
                  /// those entries.
                  /// </summary>
                  void DeleteCatalogQuestion(System.Windows.Forms.TreeNode treeNode)
                  {
                           Catalog catalog = treeNode.Tag as Catalog;
                           if (catalog == null)
                                    return;
                           // The Catalog parent links and the TreeNode parent links are expected
                           // to agree.
                           System.Diagnostics.Debug.Assert(catalog.Parent == null && treeNode.Parent == null || catalog.Parent.catalogsId == (treeNode.Parent.Tag as Catalog).catalogsId);

                           // Root catalogs are never deleted; other catalogs need admin mode or no
                           // write protection.
                           bool canDelete = (catalog.Parent != null) && (DBSettings.AdminMode || !catalog.writeProtected);
                           int[] dataIds = new int[0];
                           bool askDelete = false;

                           if (canDelete)
                           {
                                    // Prüfen, ob Einträge existieren, die nicht in einem anderen Katalog enthalten sind.
                                    System.Collections.Generic.List<int> catalogIdsTotal = new System.Collections.Generic.List<int>();

                                    // Collects the ids of every catalog the user can edit: every
                                    // root that is not write-protected, or every root in admin
                                    // mode, together with its subcatalogs.
                                    foreach (System.Windows.Forms.TreeNode root in tvwCatalogs.Nodes)
                                    {
                                             if ((root.Tag is Catalog && !(root.Tag as Catalog).writeProtected)
                                             || DBSettings.AdminMode)
                                             {
                                                      catalogIdsTotal.AddRange(GetAllSubCatalogsIds(root));
                                             }
                                    }

                                    var catalogIdsCustom = new System.Collections.Generic.List<int>(GetAllSubCatalogsIds(treeNode));
                                    // Takes the subtree being deleted out of the total, so the
                                    // total holds the catalogs that stay. List.Remove drops one
                                    // occurrence per id.
                                    foreach (int value in catalogIdsCustom)
                                    {
                                             if (catalogIdsTotal.Contains(value))
                                             {
                                                      catalogIdsTotal.Remove(value);
                                             }
                                    }

                                    string catalogIdsCustomCSV = GetCSV(catalogIdsCustom);
                                    string catalogIdsTotalCSV = GetCSV(catalogIdsTotal);

                                    // The query returns assignments inside the deleted subtree
                                    // whose DataId has no assignment in any remaining catalog,
                                    // that is, the entries that would be left without a catalog.
                                    try
                                    {
                                             // alle dataIds, die zu catalogsIdsCustom gehören, aber nicht in catalogsIdsTotal enthalten sind.

                                             System.Data.DataTable dataTable = ZENTEFEN.Database.Tools.DatabaseTools.GetDataTable(GetDBFilename(currentEntity)
                                                      , "SELECT * FROM Catalogs_Assignments"
                                                      + " WHERE EntitiesId = " + ZENTEFEN.Database.Tools.DatabaseTools.ConvertToDBString(DBSettings.GetEntity(currentEntity).EntitiesId)
                                                      + " AND CatalogsId IN ( " + catalogIdsCustomCSV + " )"
                                                      + " AND DataId NOT IN ( SELECT DataId FROM Catalogs_Assignments WHERE CatalogsId IN ( " + catalogIdsTotalCSV + " ) )"
                                                      , false);

                                             System.Collections.Generic.List<int> dataIdList = new System.Collections.Generic.List<int>();
                                             foreach (System.Data.DataRow dataRow in dataTable.Rows)
                                             {
                                                      int dataId = System.Convert.ToInt32(dataRow["DataId"]);
                                                      // Entries with a DataId below
                                                      // DBSettings.minUserDataId are kept out of the
                                                      // delete unless in admin mode.
                                                      if (dataId >= DBSettings.minUserDataId || DBSettings.AdminMode)
                                                      {
                                                               // Readonly entries may not be deleted by the user.
                                                               dataIdList.Add(dataId);
                                                      }
                                             }
                                             // If no entry would be left without a catalog, the
                                             // user is asked only the plain confirmation further
                                             // down.
                                             bool askAbout = dataIdList.Count > 0;

                                             string customCSV = GetCSV(dataIdList);

                                             if (askAbout)
                                             {
                                                      // Prüfen, ob nichts aus der Katalogstruktur gelöscht wird, das verwendet wird.
                                                      if (currentEntity == Entities.Materials)
                                                      {
                                                               // Konstruktionsbaustoffe werden auf zweierlei Weise überprüft.
                                                               // 1.) Wenn ein Baustoff gelöscht würde, der noch in einer Konstruktion enthalten ist, wird das Löschen des Katalogs abgelehnt.
                                                               // 2.) Wenn danach noch ein Verbundwerkstoff vorhanden ist, der diesen Baustoff enthält, wird das löschen des Katalogs abgelehnt.

                                                               // 1.)
                                                               dataTable = ZENTEFEN.Database.Tools.DatabaseTools.GetDataTable(GetDBFilename(currentEntity), string.Format("SELECT * FROM Constructions_Layers WHERE MaterialId IN ( {0} )", customCSV), false);
                                                               // Stops the whole delete if any material about to be
                                                               // deleted is still used in a construction layer.
                                                               if (dataTable.Rows.Count > 0)
                                                               {
                                                                        System.Windows.Forms.MessageBox.Show("Der Katalog kann nicht gelöscht werden, da hierdurch mindestens ein Baustoff gelöscht würde,\nder noch von einer Konstruktion verwendet wird.");
                                                                        return;
                                                               }

                                                               if (CanCompoundMaterial)
                                                               {
                                                                        // Verbundwerkstoffe genauso behandeln
                                                                        dataTable = ZENTEFEN.Database.Tools.DatabaseTools.GetDataTable(GetDBFilename(currentEntity), string.Format("SELECT * FROM Materials WHERE DataId IN ( {0} ) AND IsCompoundMaterial", customCSV), false);
                                                                        // Moves compound materials to the end of the delete
                                                                        // list while keeping the order of the others. For
                                                                        // example, [5, 7, 9] with 7 as a compound material
                                                                        // becomes [5, 9, 7].
                                                                        foreach (System.Data.DataRow dataRow in dataTable.Rows)
                                                                        {
                                                                                 int dataId = System.Convert.ToInt32(dataRow["DataId"]);
                                                                                 if (dataIdList.Contains(dataId))
                                                                                 {
                                                                                          // Zum Schluss löschen => evtl. Anzeigeprobleme verhindern
                                                                                          dataIdList.Remove(dataId);
                                                                                          dataIdList.Add(dataId);
                                                                                 }
                                                                        }

                                                                        // Stops the delete if a compound material that stays
                                                                        // uses one of the materials about to be deleted as a
                                                                        // layer.
                                                                        dataTable = ZENTEFEN.Database.Tools.DatabaseTools.GetDataTable(GetDBFilename(currentEntity), string.Format("SELECT DISTINCT DataId FROM Compound_Material_Layers WHERE DataId NOT IN ( {0} ) AND MaterialId IN ( {1} )", customCSV, customCSV), false);
                                                                        if (dataTable.Rows.Count > 0)
                                                                        {
                                                                                 System.Windows.Forms.MessageBox.Show("Der Katalog kann nicht gelöscht werden, da hierdurch mindestens ein Baustoff gelöscht würde,\nder noch von einem Verbundwerkstoff verwendet wird.");
                                                                                 return;
                                                                        }
                                                               }
                                                      }

                                                      // Abfrage, ob alle überflüssigen Einträge mit gelöscht werden sollen.
                                                      if (System.Windows.Forms.MessageBox.Show("Der Katalog enthält Einträge, die in keinem weiteren Katalog enthalten sind.\n\nMöchten Sie diese ebenfalls löschen?",
                                                               "Löschen bestätigen", System.Windows.Forms.MessageBoxButtons.YesNo)
                                                               == System.Windows.Forms.DialogResult.Yes)
                                                      {
                                                               // Saying Yes stands for the final confirmation too,
                                                               // so the second question below is skipped.
                                                               askDelete = true;
                                                               dataIds = new int[dataIdList.Count];
                                                               dataIdList.CopyTo(dataIds);
                                                      }
                                                      else
                                                      {
                                                               // Wenn der Eintrag nicht gelöscht werden soll, kann auch der Katalog nicht gelöscht werden.
                                                               return;
                                                      }
                                             }
                                    }
                                    catch (System.Exception e)
                                    {
                                             // Reports the exception and its inner message and
                                             // then cancels the delete.
                                             string strBuff = e.Message;
                                             if (e.InnerException != null)
                                             {
                                                      strBuff += "\n" + e.InnerException.Message;
                                             }

                                             System.Windows.Forms.MessageBox.Show("Beim Lesen der Datenbank ist ein Fehler aufgetreten:" + "\n\n" + strBuff);
                                             return;
                                    }
                           }

                           // The generic confirmation is asked only when canDelete holds and the
                           // entries question above was not answered with Yes.
                           if (canDelete && (askDelete
                                    || System.Windows.Forms.MessageBox.Show(ELoc.Get("DBModule.DeleteCatalogQuestion", "Sind Sie sicher, dass Sie den ausgewählten Katalog löschen möchten?")
                                    , ELoc.Get("DBModule.ConfirmDelete", "Löschen bestätigen"), System.Windows.Forms.MessageBoxButtons.YesNo
                                    , System.Windows.Forms.MessageBoxIcon.Question, System.Windows.Forms.MessageBoxDefaultButton.Button1) == System.Windows.Forms.DialogResult.Yes))
                           {
                                    // Wenn etwas gelöscht wird, dann muss der Knoten danach nicht zwangsläufig existieren. => Vorher den nächsten ermitteln.
                                    System.Windows.Forms.TreeNode currentlySelectedNode = treeNode.NextNode ?? treeNode.Parent;

                                    // Der Baum darf keine selectierten Knoten enthalten, da sonst Events aufgerufen werden.
                                    tvwCatalogs.AfterSelect -= tvwCatalogs_AfterSelect;
                                    // AfterSelect is detached and the selection cleared so that
                                    // removing the selected node cannot fire selection handlers
                                    // halfway through the delete.
                                    tvwCatalogs.SelectedNode = null;
                                    tvwCatalogs.BeginUpdate();
                                    // Deletes the catalog together with the entries collected in
                                    // dataIds, which stays empty when there were none.
                                    DeleteCatalogFromTree(treeNode, dataIds);
                                    // The handler is attached again before SelectTreeNode, so the
                                    // new selection goes through the normal AfterSelect path.
                                    tvwCatalogs.AfterSelect += tvwCatalogs_AfterSelect;
                                    SelectTreeNode(currentlySelectedNode);
                                    tvwCatalogs.EndUpdate();
                           }
                  }

                  /// <summary>
                  /// Registers assigning the entry dId to catalog catId as an undoable command; the
                  /// name is built from entryName.
                  /// </summary>
                  void InsertCatalogsEntry(int dId, int catId, Entities entity)
                  {
                           Command command = new Command(currentEntity);

                           command.doArguments = new object[] { dId, catId, entity };
                           command.doCommand = new Command.GeneralCommand(InsertCatalogsEntryAux);
                           command.undoCommand = new Command.GeneralCommand(InsertCatalogsEntryUndo);
                           command.name = string.Format(ELoc.Get("DBModule.Command.InsertEntry", "{0} in Katalog einfügen"), entryName);

                           ExecuteCommandWithUndo(command);
                  }

                  /// <summary>
                  /// Inserts a Catalogs_Assignments row for (catalogsId, entity, dataId) only if
                  /// one does not already exist, then refreshes the grid and details. It returns
                  /// args unchanged, so undo and redo get the same three values.
                  /// </summary>
                  object[] InsertCatalogsEntryAux(object[] args)
                  {
                           if (args == null)
                                    return null;

                           int dataId = (int)args[0];
                           int catalogsId = (int)args[1];
                           Entities entity = (Entities)args[2];
                           int entitiesId = DBSettings.GetEntity(entity).EntitiesId;

                           System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                           stringBuilder.Append("SELECT * FROM Catalogs_Assignments");
                           stringBuilder.Append(" WHERE EntitiesId = ");
                           stringBuilder.Append(entitiesId);
                           stringBuilder.Append(" AND CatalogsId = ");
                           stringBuilder.Append(catalogsId);
                           stringBuilder.Append(" AND DataId = ");
                           stringBuilder.Append(dataId);

                           // The database file is looked up from the entity's numeric id, with the
                           // GetDBFilename overload that takes an int.
                           System.Data.DataTable table = ZENTEFEN.Database.Tools.DatabaseTools.GetDataTable(GetDBFilename(entitiesId), stringBuilder.ToString(), true);

                           // A null table means the lookup failed, and then nothing is inserted;
                           // an existing row makes the insert a no-op, which prevents duplicate
                           // assignments.
                           if (table != null && table.Rows.Count == 0)
                           {
                                    stringBuilder.Remove(0, stringBuilder.Length);
                                    stringBuilder.Append("INSERT INTO Catalogs_Assignments");
                                    stringBuilder.Append(" ( CatalogsId, EntitiesId, DataId)");
                                    stringBuilder.Append(" VALUES ( ");
                                    stringBuilder.Append(catalogsId);
                                    stringBuilder.Append(", ");
                                    stringBuilder.Append(entitiesId);
                                    stringBuilder.Append(", ");
                                    stringBuilder.Append(dataId);
                                    stringBuilder.Append(")");

                                    ZENTEFEN.Database.Tools.DatabaseTools.DBExecuteNonQuery(GetDBFilename(entitiesId), new string[] { stringBuilder.ToString() });
                           }

                           RefreshDataGridView();
                           RefreshDetails();
                           return args;
                  }

                  /// <summary>
                  /// Refills the grid without firing DgvMainSelectionChanged, and stores the
                  /// current DataId in initialDataId before the refill.
                  /// </summary>
                  void RefreshDataGridView()
                  {
                           dgvMain.SelectionChanged -= DgvMainSelectionChanged;
                           initialDataId = DataId;
                           FillDataGridView();
                           dgvMain.SelectionChanged += DgvMainSelectionChanged;
                  }

                  /// <summary>
                  /// Deletes the Catalogs_Assignments row matching the three values in args, then
                  /// refreshes the grid and details. It returns args unchanged, so a redo inserts
                  /// the same row again.
                  /// </summary>
                  object[] InsertCatalogsEntryUndo(object[] args)
                  {
                           if (args == null)
                                    return null;

                           int dataId = (int)args[0];
                           int catalogsId = (int)args[1];
                           Entities entitiesId = (Entities)args[2];

                           // args[2] holds the Entities value even though the local is called
                           // entitiesId; its numeric EntitiesId is what goes into the SQL and the
                           // file lookup.
                           var catalogsEntityId = DBSettings.GetEntity(entitiesId);

                           System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
                           stringBuilder.Append("DELETE FROM Catalogs_Assignments WHERE EntitiesId = ");
                           stringBuilder.Append(catalogsEntityId.EntitiesId);
                           stringBuilder.Append(" AND CatalogsId = ");
                           stringBuilder.Append(catalogsId);
                           stringBuilder.Append(" AND DataId = ");
                           stringBuilder.Append(dataId);

                           ZENTEFEN.Database.Tools.DatabaseTools.DBExecuteNonQuery(GetDBFilename(catalogsEntityId.EntitiesId), new string[] { stringBuilder.ToString() });

                           RefreshDataGridView();
                           RefreshDetails();

                           return args;
                  }

                  void btnCopyCatalog_Click(object sender, System.EventArgs e)
                  {
                           CopyNodeToClipboard(tvwCatalogs.SelectedNode);
                  }


                  /// <summary>
                  /// The search box text, or an empty string when the text box or its text is null,
                  /// so callers never get null.
                  /// </summary>
                  string SearchText
                  {
                           get
                           {
                                    return tbSearch != null && tbSearch.Text != null ? tbSearch.Text : "";
                           }
                  }
   }
}
