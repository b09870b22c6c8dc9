using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using ZENTEFEN.Persistency;
using ZENTEFEN.UI;
using ZENTEFEN.EHelp;
using ZENTEFEN.Update;
using System.Diagnostics;

namespace ZENTEFEN.Database
{
	/// <summary>
	/// Base class for different details forms available in TransSMART.
	/// </summary>
	public class DetailsFormBase : Form
	{
		/// <summary>
		/// holds the object on which the dialog works
		/// </summary>
		private EDBObject eDBObject;
		/// <summary>
		/// working copy of eDBObject, will be distrubuted to subpages
		/// </summary>
		protected EDBObject eDBObjectWork;
		/// <summary>
		/// version of eDBObject that is currently in DB
		/// </summary>
		protected EDBObject eDBObjectInDB;
		/// <summary>
		/// the dbId of eDBObjectWork
		/// </summary>
		protected int dbId;
		protected EDBObject eDBObject_orig;
		/// <summary>
		/// entity to handle
		/// </summary>
		public readonly Entities entity;
		/// <summary>
		/// default title set in Text attribute after reading entry from db
		/// </summary>
		protected string DefaultTitle;
		/// <summary>
		/// text shown if entry is not assigned
		/// </summary>
		protected string AssignToCatalogText;
		/// <summary>
		/// text shown in the buton
		/// </summary>
		protected string AssignToCatalogTextButton;

		private bool questionOverwriteOrCopyHasBeenAsked = false;
		/// <summary>
		/// prevents exiting without saving if set to true
		/// </summary>
		public bool noSaveOnExit = false;
		/// <summary>
		/// true if object has been saved. Needed if object must be saved this time to get a useful dbid for assigning it to a catalog.
		/// </summary>
		protected bool saved = true;
		/// <summary>
		/// if not hold by persistency, then try to get from SaveDetailsPage.
		/// </summary>
		protected DetailsPageShowMode EditMode;
		/// <summary>
		/// Button display mode.
		/// </summary>
		protected EditPageButtons Buttons;

		/// <summary>
		/// member code, as the visual studio designer will destroy it in InitializeComponent
		/// </summary>
		protected DetailsFormBase(Entities entity)
		{
			this.entity = entity;
			// The localized captions must be set after InitializeComponent, which assigns the
			// fixed German texts.
			InitializeComponent();
			this.btnWriteToDB.Text = ELoc.Get("DBModule.DBTools.SaveDBButton", "In Datenbank speichern");
			this.btnCancel.Text = ELoc.Get("DBModule.DBTools.CancelButton", "Abbrechen");
			this.btnSelect.Text = ELoc.Get("DBModule.DBTools.ApplyButton", "Übernehmen");
			this.btnHelp.Text = ELoc.Get("DBModule.FormConstr.ShowHelp", "Hilfe");
		}

		/// <summary>
		/// constructor with edit mode and button mode; the save button is only shown in SaveOkCancel mode
		/// </summary>
		public DetailsFormBase( Entities entity, DetailsPageShowMode editMode, EditPageButtons buttonMode ) : this( entity )
		{
			EditMode = editMode;
			Buttons = buttonMode;
			// The save button is shown only in SaveOkCancel mode.
			btnWriteToDB.Visible = Buttons == EditPageButtons.SaveOkCancel;
		}

		// help member code does not work with visual studio designer.
		#region visual studio designer controls
		protected Button btnCancel;
		protected Button btnSelect;
		protected Button btnWriteToDB;
		protected Button btnHelp;
		protected TableLayoutPanel tableLayoutPanelButtons;
		internal DBTools.DetailsPage page;
		protected string savedText;
		#endregion
		#region property
		/// <summary>
		///  set_... builds working copies, and other local data
		/// </summary>
		/// <value>
		/// when called the dbid of db.dbId is used to retrieve the object from the db. If it is found there then this will be compared to db.
		/// </value>
		public EDBObject EDBObject
		{
			get { return eDBObject; }
			set
			{
				eDBObject = value;
				dbId = eDBObject.dbId;
				// Two separate deep copies are made: the work copy is edited, while the original
				// stays fixed so EDBObjectIsModified can compare against it.
				eDBObjectWork = eDBObject.DeepCopy() as EDBObject;
				eDBObject_orig = eDBObject.DeepCopy() as EDBObject;
				eDBObjectInDB = null;
				// Only objects with a non-negative dbId are looked up. A failed lookup counts the
				// same as "not in DB", so the work copy is then treated as a new entry.
				if (eDBObject.dbId >= 0)
				{
					try
					{
						eDBObjectInDB = DBTools.GetEDBObjectFromDB(entity, dbId, false);
					}
					catch
					{
						eDBObjectInDB = null;
					}
				}
				// A work copy with no DB counterpart gets dbId -1, which makes the next save take
				// the first-save path.
				if (!isEDBObjectInDB && eDBObjectWork != null)
				{
					eDBObjectWork.dbId = -1;
				}
			}
		}

		/// <summary>
		/// True if eDBObjectWork is already in DB, don't want it easily accessible as a member
		/// </summary>
		protected bool isEDBObjectInDB { get { return eDBObjectInDB != null; } }

		/// <summary>
		/// returns true if the EDBObject is in sync with DB version
		/// </summary>
		public bool EDBObjectIsInSyncWithDB
		{
			get
			{
				// False when there is no work copy.
				return eDBObjectWork != null && eDBObjectWork.IsObjectEquivalentTo( eDBObjectInDB );
			}
		}

		/// <summary>
		/// synchron status with DB
		/// </summary>
		public bool EDBObjectIsModified
		{
			// False when no original snapshot exists.
			get { return eDBObject_orig != null && !eDBObject_orig.IsObjectEquivalentTo( eDBObjectWork ); }
		}

		/// <summary>
		/// The key is "DBModule.DetailsForm." followed by the entity name, so each entity keeps its
		/// own stored window state.
		/// </summary>
		protected string FormNamePersistency { get { return "DBModule.DetailsForm." + entity.ToString(); } }
		/// <summary>
		/// Virtual method to restore the window status. (We can not call it from the constructor, as it
		/// would not call our overriden method.)
		/// </summary>
		public virtual void RestoreWindowState()
		{
			Persistency.Persistency.RestoreForm( this, FormNamePersistency );
		}
		/// <summary>
		/// Virtual method to save the window status. We can not call it from the destructor, so leave it
		/// to the using client to call it in OnClosing.
		/// </summary>
		public virtual void SaveWindowState()
		{
			Persistency.Persistency.SaveForm( this, FormNamePersistency );
		}

		/// <summary>
		/// Window Designer Code
		/// </summary>
		private void InitializeComponent()
		{
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnSelect = new System.Windows.Forms.Button();
			this.btnWriteToDB = new System.Windows.Forms.Button();
			this.btnHelp = new System.Windows.Forms.Button();
			this.tableLayoutPanelButtons = new System.Windows.Forms.TableLayoutPanel();
			this.tableLayoutPanelButtons.SuspendLayout();
			// 
			// btnCancel
			// 
			this.btnCancel.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnCancel.Location = this.makeScaledPoint(557, 3);
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Size = this.makeScaledSize(194, 23);
			this.btnCancel.TabIndex = 1;
			this.btnCancel.Text = "Abbrechen";
			this.btnCancel.UseVisualStyleBackColor = true;
			// 
			// btnSelect
			// 
			this.btnSelect.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnSelect.Location = this.makeScaledPoint(357, 3);
			this.btnSelect.Name = "btnSelect";
			this.btnSelect.Size = this.makeScaledSize(194, 23);
			this.btnSelect.TabIndex = 0;
			this.btnSelect.Text = "Übernehmen";
			this.btnSelect.UseVisualStyleBackColor = true;
			// 
			// btnWriteToDB
			// 
			this.btnWriteToDB.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnWriteToDB.Location = this.makeScaledPoint(157, 3);
			this.btnWriteToDB.Name = "btnWriteToDB";
			this.btnWriteToDB.Size = makeScaledSize(194, 23);
			this.btnWriteToDB.TabIndex = 2;
			this.btnWriteToDB.Text = "In Datenbank speichern";
			this.btnWriteToDB.UseVisualStyleBackColor = true;
            btnWriteToDB.BackColor = Color.Beige;
			// 
			// btnHelp
			// 
			this.btnHelp.Dock = System.Windows.Forms.DockStyle.Fill;
			this.btnHelp.Location = this.makeScaledPoint(3, 3);
			this.btnHelp.Name = "btnHelp";
			this.btnHelp.Size = this.makeScaledSize(94, 23);
			this.btnHelp.TabIndex = 3;
			this.btnHelp.Text = "Hilfe";
			this.btnHelp.UseVisualStyleBackColor = true;
			this.btnHelp.Click += new System.EventHandler(this.btnHelp_Click);
			// 
			// tableLayoutPanelButtons
			// 
			this.tableLayoutPanelButtons.ColumnCount = 5;
			this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 100F * DBModule.SavedAutoScaleFactor));
			this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F * DBModule.SavedAutoScaleFactor));
			this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F * DBModule.SavedAutoScaleFactor));
			this.tableLayoutPanelButtons.ColumnStyles.Add(new System.Windows.Forms.ColumnStyle(System.Windows.Forms.SizeType.Absolute, 200F * DBModule.SavedAutoScaleFactor));
			this.tableLayoutPanelButtons.Controls.Add(this.btnCancel, 4, 0);
			this.tableLayoutPanelButtons.Controls.Add(this.btnSelect, 3, 0);
			this.tableLayoutPanelButtons.Controls.Add(this.btnWriteToDB, 2, 0);
			this.tableLayoutPanelButtons.Controls.Add(this.btnHelp, 0, 0);
			this.tableLayoutPanelButtons.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tableLayoutPanelButtons.Location = new System.Drawing.Point(3, 446);
			this.tableLayoutPanelButtons.Name = "tableLayoutPanelButtons";
			this.tableLayoutPanelButtons.RowCount = 1;
			this.tableLayoutPanelButtons.RowStyles.Add(new System.Windows.Forms.RowStyle(System.Windows.Forms.SizeType.Percent, 100F));
			this.tableLayoutPanelButtons.Size = this.makeScaledSize(754, 29);
			this.tableLayoutPanelButtons.TabIndex = 3;
			this.tableLayoutPanelButtons.ResumeLayout(false);
			this.CancelButton = this.btnCancel;

		}
		/// <summary>
		/// Scales designer coordinates by DBModule.SavedAutoScaleFactor and truncates. With factor
		/// 1.25, 194 x 23 becomes 242 x 28 (28.75 is cut to 28).
		/// </summary>
		private Point makeScaledPoint( int x, int y )
		{
			return new Point( (int)( x * DBModule.SavedAutoScaleFactor ), (int)( y * DBModule.SavedAutoScaleFactor ) );
		}
		private Size makeScaledSize( int x, int y )
		{
			return new Size( (int)( x * DBModule.SavedAutoScaleFactor ), (int)( y * DBModule.SavedAutoScaleFactor ) );
		}
		#endregion

		/// <summary>
		/// Method Destructor. 
		/// </summary>
		/// <param name="e"></param>
		protected override void OnClosing( System.ComponentModel.CancelEventArgs e )
		{
			base.OnClosing( e );
			// Removes the placeholder entry left by an unfinished first save, so closing never
			// leaves an uncatalogued entry behind.
			if ( !saved )
			{
				DBTools.DoDeleteEntryFromDatabase( eDBObjectWork.dbId, null, eDBObjectWork.GetEntity() );
				eDBObjectWork.dbId = -1;
			}
			if ( DBModule.UsePersistency )
			{
				SaveWindowState();
			}
		}

		protected override void OnLoad( EventArgs e )
		{
			base.OnLoad( e );

			// page must be assigned before the form loads; it receives the form's buttons so it
			// can work with them.
			page.btnWriteToDB = this.btnWriteToDB;
			page.btnSelect = this.btnSelect;
			page.btnCancel = this.btnCancel;

			DBTools.AdjustWindowPosition( this );

			// eDBObjectWork is read here, so EDBObject has to be set before the form is shown.
			Text = DefaultTitle + ": " + eDBObjectWork.name;

			// Assign event handlers now, because the page will hook up its event handlers in OnLoad
			DBTools.InitButtonsDetailsPage( Buttons, btnWriteToDB, btnSelect, btnCancel );

			if ( page is DBTools.ConstructionsPage && ( page as DBTools.ConstructionsPage ).useForCompoundMaterial )
			{
				btnSelect.Text = ELoc.Get( "DBModule.DBTools.ApplyButton", "Übernehmen" );
			}

			if ( Buttons == EditPageButtons.OkCancel )
			{
				// in Modal dialog mode
				this.btnSelect.Click += new EventHandler( SaveAndExit );
			}
			else
			{
				this.btnSelect.Click += new EventHandler( PickAndExit );
				this.btnWriteToDB.Click += new EventHandler( SaveWithoutExit );

			}
			// Assigning DialogResult closes a modally shown form.
			btnCancel.Click += new EventHandler( ( object a, EventArgs b ) =>
			{
				this.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			} );

			page.TitleChanged += new DBTools.DetailsPageChangeTitleEventHandler( page_TitleChanged );


			btnHelp.Visible = EHelp.EHelp.HelpAvailable;

			if ( DBModule.UsePersistency )
			{
				// Runs after AdjustWindowPosition, so a stored window placement overrides the
				// computed one.
				RestoreWindowState();
			}

		}

		protected override void OnFormClosing( FormClosingEventArgs e )
		{
			base.OnFormClosing( e );
			// These checks run only in debug builds.
			Debug.Assert( page != null, "page == null" );
			Debug.Assert( page.subFormAdditionalData != null, "page.subFormAdditionalData == null" );
			Debug.Assert( page.subFormCatalogs != null, "page.subFormCatalogs == null" );
			Debug.Assert( page.subFormGeneralData != null, "page.subFormGeneralData == null" );
			Debug.Assert( page.ShowMode != DetailsPageShowMode.AdminEditInPanel || page.subFormAdmin != null, "page.subFormAdmin == null" );
		}

		protected virtual void page_TitleChanged( object sender, DBTools.DetailsPageChangeTitleEventArgs e )
		{
			// A null DefaultTitle is shown as an empty prefix.
			this.Text = string.Format( "{0}: {1}", DefaultTitle ?? "", e.newTitle );
		}

		/// <summary>
		/// Called before saving; derived classes prepare eDBObjectWork here
		/// </summary>
		/// <returns>
		/// true, when saving may go on
		/// </returns>
		protected virtual bool BeforeSave()
		{
			// The base class never allows saving; a derived class must override this and return
			// true.
			return false;
		}

		protected virtual void AfterSave()
		{ }

		/// <summary>
		/// Aktualisiert nur die Datenbank mit dem eDBObjectWork-Wert
		/// </summary>
		protected bool SaveWithoutExitBool()
		{
			if ( noSaveOnExit )
				return true;

			if ( !BeforeSave() )
				return false;

			// Asks overwrite-or-copy only for an existing, modified entry in SaveOkCancel mode,
			// and only once per pending choice. Choosing "copy" sets dbId to -1, so the entry is
			// then saved as new.
			if ( eDBObjectWork.dbId >= 0 && Buttons == EditPageButtons.SaveOkCancel && !questionOverwriteOrCopyHasBeenAsked && isEDBObjectInDB && EDBObjectIsModified )
			{
				ESelectChoice[] buttonsText = {
					new ESelectChoice( "overwrite", "Überschreiben" ),
					new ESelectChoice( "copy", "Kopie anlegen" ),
					new ESelectChoice( "cancel", "Abbrechen" )};
				string name = "Das Objekt";
				if ( eDBObjectWork is EConstruction )
					name = "Die Konstruktion";
				else if ( eDBObjectWork is EWindow )
					name = "Das Fenster";
				string result = DlgQuestion.ShowWindow( name + " wurde geändert. Möchten Sie den vorhandenen Eintrag in der Datenbank überschreiben,\noder soll eine Kopie angelegt werden?", "", 2, buttonsText ).ToString();
				if ( result == "copy" )
				{
					eDBObjectWork.dbId = -1;
					questionOverwriteOrCopyHasBeenAsked = true;
				}
				else if ( result == "cancel" )
				{
					return false;
				}
			}
			else
			{
				// Any save that skips the question clears the flag, so a later modified save asks
				// again.
				questionOverwriteOrCopyHasBeenAsked = false;
			}


			// A first save only reserves an id, inserts an empty entry and returns false. The user
			// must then tick catalogs and press save again; until then saved stays false and
			// OnClosing deletes the entry.
			if ( eDBObjectWork.dbId == -1 )
			{
				// new entry will be saved for the first time
				// put the new entry into database to make sure it gets saved into lower layers too

				eDBObjectWork.dbId = DBTools.FindFreeEntriesId( eDBObjectWork.GetEntity() );
				( (EForm)this.page.subFormCatalogs ).Visible = true;
				this.page.subFormCatalogs.SetSelectedTab();
				string buttonsaveText = btnWriteToDB.Text;
				// AssignToCatalogTextButton is a format string whose {0} receives the save
				// button's current caption.
				MessageBox.Show( String.Format( AssignToCatalogTextButton, buttonsaveText ) );

				// Brings listCatalogs in line with the tree's check marks: checked ids are added
				// once, unchecked ids are removed.
				foreach ( TreeNode node in DBTools.GetAllTreeNodes( page.tvwCat.Nodes ) )
				{
					int catalogId = ( (Catalog)node.Tag ).catalogsId;
					if ( node.Checked && !listCatalogs.Contains( catalogId ) )
						listCatalogs.Add( catalogId );
					else if ( !node.Checked && listCatalogs.Contains( catalogId ) )
						listCatalogs.Remove( catalogId );
				}

				if ( eDBObjectWork is EMaterial && ( eDBObjectWork as EMaterial ).isCompoundMaterial )
				{
					DBTools.AddNewCompoundMaterialToDB( eDBObjectWork.dbId, -1 );
				}
				else
				{
					DBTools.AddNewEntryToDataBase( eDBObjectWork.dbId, eDBObjectWork.GetEntity(), -1 );
				}
				this.saved = false;
				return false;
			}
			else
			{
				int nrChkNodes = 0;
				if ( page.tvwCat.Nodes.Count > 0 )
					foreach ( TreeNode node in DBTools.GetAllTreeNodes( page.tvwCat.Nodes ) )
						if ( node.Checked )
							nrChkNodes++;
				if ( nrChkNodes == 0 )
				{
					// User entries (dbId at or above minUserDataId), and every entry in admin
					// mode, must belong to at least one catalog before they are written.
					if ( ( EditMode != DetailsPageShowMode.AdminEditInPanel &&
							eDBObjectWork.dbId >= DBSettings.minUserDataId ) ||
						 EditMode == DetailsPageShowMode.AdminEditInPanel )
					{
						this.page.subFormCatalogs.SetSelectedTab();
						MessageBox.Show( AssignToCatalogText );

						this.saved = false;
						return false;
					}
				}
				// Both snapshots are refreshed before writing, so afterwards EDBObjectIsModified
				// is false and EDBObjectIsInSyncWithDB is true.
				eDBObjectInDB = eDBObjectWork.DeepClone() as EDBObject;
				eDBObject_orig = eDBObjectWork.DeepClone() as EDBObject;


				// and write recent changes to DB
				DBTools.WriteEDBOjectToDB( eDBObjectWork );

				DBTools.WriteListCatalogsToDB( Entity.GetEntity( eDBObjectWork ).EnumEntities, listCatalogs, eDBObjectWork.dbId );

				AfterSave();

				this.saved = true;
			}
			return true;

		}
		#region public properties
		/// <summary>
		/// bequemer
		/// </summary>
		public DBTools.DetailsPage Page { get { return page; } set { page = value; } }

		/// <summary>
		/// help topic to be set from derived class
		/// </summary>
		/// <value>
		/// Topic in help.chm to use when hitting "Hilfe" Button.
		/// </value>
		internal string helpTopic { set { EHelp.EHelp.SetHelpTopic( this, DBSettings.helpFile, value ); } }

		/// <summary>
		/// a list of all touched catalogs in the details page. It can be changed to manipulate interactive in catalogs or be bound to another listView
		/// </summary>
		public List<Int32> listCatalogs { get { return page != null ? page.listCatalogs : null; } set { if ( page != null ) page.listCatalogs = value; } }
		/// <summary>
		/// alle checkierten Knoten
		/// </summary>
		public List<TreeNode> nodesCatalogs { get { return page != null ? page.nodesCatalogs : null; } set { if ( page != null ) page.nodesCatalogs = value; } }

		#endregion
		/// <summary>
		/// Method void. 
		/// </summary>
		/// <param name="sender">
		/// A Object holding the information for the specific Object
		/// </param>
		/// <param name="e">
		/// EventArgs e
		/// </param>
		private void btnHelp_Click( object sender, EventArgs e )
		{
			EHelp.EHelp.ShowContextHelp( this );
		}

		/// <summary>
		/// Method void to SaveAndExit.
		/// </summary>
		/// <param name="sender">
		/// SaveAndExit(object sender) Object holding the information for the specific Object
		/// </param>
		/// <param name="e">
		/// EventArgs e 
		/// </param>
		protected void SaveAndExit( object sender, EventArgs e )
		{
			if ( SaveWithoutExitBool() )
			{
				Pick();
				DialogResult = DialogResult.OK;
			}
		}

		protected virtual void WriteAdditionalDataToEDBObject()
		{
			// nothing here, reimplemented in derived classes
		}

		/// <summary>
		/// Method void to pick. Takes over the working copy and asks how to handle changes against the DB version
		/// </summary>
		/// <returns>false if the user cancelled or the update of the database failed</returns>
		protected bool Pick()
		{
			// From here on, the caller's object is replaced by the work copy itself.
			eDBObject = eDBObjectWork;

			eDBObject.CopyEDBObjectData( eDBObjectWork, false );
			WriteAdditionalDataToEDBObject();

			if ( isEDBObjectInDB && EDBObjectIsModified ) // active ?
			{
				string name = "Das Objekt";
				if ( eDBObjectWork is EConstruction )
					name = "Die Konstruktion";
				else if ( eDBObjectWork is EWindow )
					name = "Das Fenster";
				string msg = name + " wurde seit dem letzten Speichern in der Datenbank geändert.\n\nSoll der Eintrag in der Datenbank akualisiert werden, oder möchten Sie mit einer Kopie fortfahren?";
				ESelectChoice[] buttonsText = {
						new ESelectChoice( "overwrite", "Aktualisieren und übernehmen"),
						new ESelectChoice( "copy", "Mit Kopie fortfahren" ),
						new ESelectChoice( "cancel", "Abbrechen" ) };
				string choice = DlgQuestion.ShowWindow( msg, "", 2, buttonsText ).ToString();

				// Once this method has run, eDBObject and eDBObjectWork refer to the same object,
				// so a copy gives both dbId -1.
				if ( choice == "copy" )
				{
					eDBObjectWork.dbId = -1;
					questionOverwriteOrCopyHasBeenAsked = true;
				}

				if ( choice == "copy" )
				{
					eDBObject.dbId = -1;
				}
				else if ( choice == "overwrite" )
				{
					// overwrite Changes in Database
					questionOverwriteOrCopyHasBeenAsked = true;

					if ( SaveWithoutExitBool() ) // Aktualisiere Datenbank eDBObjectWork
					{
						DialogResult = DialogResult.OK;
					}
					else
					{
						return false;
					}
				}
				else
				{
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Method for SaveWithoutExit like Save the Data in the New Database 
		/// </summary>
		/// <param name="sender">
		/// SaveWithoutExit(object sender, EventArgs e) An object holding the information for the activated object
		/// </param>
		/// <param name="e">
		/// Eventargs not used
		/// </param>
		protected void SaveWithoutExit( object sender, EventArgs e )
		{
			if ( SaveWithoutExitBool() )
			{
				MessageBox.Show( savedText );
			}
		}

		protected void PickAndExit( object sender, EventArgs e )
		{
			if ( Pick() )
				DialogResult = DialogResult.OK;
		}
	}
}
