using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using ZENTEFEN.PDM;
using ZENTEFEN.Tools;
using Microsoft.Win32;
using ZENTEFEN.Persistency;
using System.Collections;
using System.Drawing.Design;
using System.Linq;
using System.Xml.Serialization;

namespace ZENTEFEN.UI.Frontend {
   /// <summary>
   /// Base class for handling anything application-specific.
   /// </summary>
   /// <remarks>
   /// <para>
   /// Each application should have a customized ZENTEFENApplication that inherits 
   /// from this class. Use that class as the Singleton-Instance.
   /// </para><para>
   /// This is the central class to handle anything Application-specific, like
   /// Individual NaviTree, DataCheck etc. Many important handlers (see below)
   /// are registered here and thus available in the entire program.
   /// </para>
   /// <para>See framework architecture docs for more details.</para>
   /// </remarks>
   public abstract class ZENTEFENApplication : ZENTEFENApplicationBase {


      /// <summary>
      /// Stays null until ReadNagMessagesFromPersistency runs. FindMessageToShow and AddMessage
      /// throw before then.
      /// </summary>
      private List<EMessage> _nagMessages;


      public void OnFormClosing(object sender, FormClosingEventArgs e) {
         // Cancels the window close when the user aborts the unsaved-project prompt.
         if (!CheckUnsavedProject())
            e.Cancel = true;
      }


      // Save project
      public bool FileSaveHandler() {
         // With no path yet, Save As opens with a generated name rather than an existing one.
         if (ProjectFilePath == null)
            return FileSaveAsHandler(false);
         else {
            // A temporary path, when set, takes precedence over the project path.
            string fileName = ProjectFileTempPath ?? ProjectFilePath;
            // UI node states are captured before SaveProject so they are written with the project.
            SaveRestoreUIPersistency(true);
            bool ret = SaveProject(fileName);
            if (ret)
               SetProjectModified(false, false);
            return ret;
         }
      }

      /// <summary>
      /// Displays a SaveFileDialog so the user can save the Project under a different name.
      /// </summary>
      /// <param name="showExistingFileName">false to never show existing name</param>
      /// <param name="initialFileName">The name that should already be entered in the *.SaveFileDialog</param>
      /// <returns>true, when the new file has been saved; false otherwise</returns>
      public bool FileSaveAsHandler(bool showExistingFileName, string initialFileName = null) {
         SaveFileDialog saveFileDialog = new SaveFileDialog();
         saveFileDialog.InitialDirectory = FaD.ProjectsDir.LastOpenedFolderValue;
         saveFileDialog.Filter = GetFileDialogFilter(saveFileDialog, false);
         saveFileDialog.Title = ELoc.Get("mainwin_file_saveas_title", "Projektdatei speichern unter ...");
         saveFileDialog.CheckPathExists = true;
         saveFileDialog.CheckFileExists = false;
         saveFileDialog.AddExtension = true;
         string currentExt = GetProjectFileExtension();
         saveFileDialog.DefaultExt = currentExt;
         saveFileDialog.SupportMultiDottedExtensions = true;
         if (initialFileName == null) {
            initialFileName = ProjectFilePath;
         }
         if (showExistingFileName && !string.IsNullOrEmpty(initialFileName)) {
            // Path.ChangeExtension replaces any existing extension. For example, "plan.bak" with
            // extension "abc" becomes "plan.abc".
            saveFileDialog.FileName = Path.ChangeExtension(initialFileName, currentExt);
         } else {
            saveFileDialog.FileName = GetSensibleSaveAsFilename();
         }
         DialogResult result = saveFileDialog.ShowDialog();
         bool ret = true;
         switch (result) {
            case DialogResult.Cancel:
               ret = false;
               break;
            case DialogResult.OK:
               // The path is set and the temp path cleared before FileSaveHandler. Otherwise
               // FileSaveHandler would save elsewhere or, with a null path, reopen this dialog.
               ProjectFilePath = saveFileDialog.FileName;
               ProjectFileTempPath = null;
               ret = FileSaveHandler();
               // The chosen path stays set even if the save returned false.
               SetMainWinTitle();
               FaD.ProjectsDir.LastOpenedFolderValue = Path.GetDirectoryName(saveFileDialog.FileName);
               break;
         }
         return ret;
      }

      // Read project
      public void FileOpenHandler(object sender, EventArgs e) {
         // Opening is abandoned entirely if the user cancels the unsaved-project prompt.
         if (!CheckUnsavedProject()) {//first prompt to save the current project file
            return;
         }

         string folderName = FaD.ProjectsDir.LastOpenedFolderValue;
         string title = ELoc.Get("mainwin_file_open_title", "Projektdatei öffnen ...");
         bool isTmpFile = false;

         ToolStripItem tmpToolStripItem = sender as ToolStripItem;
         // A menu item carrying a string Tag means a backup restore. The Tag becomes the start
         // folder, and the last-opened folder is left unchanged.
         if (tmpToolStripItem != null) {
            string tmpFileName = tmpToolStripItem.Tag as string;
            if (tmpFileName != null) {
               folderName = tmpFileName;
               title = "Gesicherte Projektdatei wiederherstellen ...";
               isTmpFile = true;
            }
         }

         OpenFileDialog openFileDialog = new OpenFileDialog();
         openFileDialog.InitialDirectory = folderName;
         openFileDialog.Filter = GetFileDialogFilter(openFileDialog, true);
         openFileDialog.Title = title;
         openFileDialog.SupportMultiDottedExtensions = true;
         if (openFileDialog.ShowDialog() == DialogResult.OK) {
            if (!isTmpFile) {
               FaD.ProjectsDir.LastOpenedFolderValue = Path.GetDirectoryName(openFileDialog.FileName);
            }
            OpenProjectFromFile(openFileDialog.FileName);
         }
      }


      public abstract void AddToUndoBefore(EUndoAction eUndoAction, IEContainer iEContainer, EObject eObject);
      public abstract void AddToUndoBefore(EObject eObject);
      public abstract void AddToUndoAfter();

      public abstract void SetProjectModified(bool modifiedFlag, bool triggerCalculation);

      public abstract void SetMainWinTitle();

      public abstract string GetFileDialogFilter(FileDialog ofd, bool forRead);
      public abstract string GetProjectFileExtension();
      public abstract void OpenProjectFromFile(string fileName);

      /// <summary>
      /// Sets one of the Toolbar buttons in the Navigator to Active, so that it stays Pushed.
      /// </summary>
      /// <param name="ntp"></param>
      public abstract void SetNavigatorToolStripButtonActive(NaviTreePart ntp);




      #region Nag dialog management

      /// <summary>
      /// Gets a List of all (valid?) EMessages for use by the NagMessage Toast.  
      /// </summary>
      public List<EMessage> NagMessages
      {
         get { return _nagMessages; }
      }

      /// <summary>
      /// Finds a message that should be shown now, based on ZENTEFEN.Tools.EMessage
      /// </summary>
      public EMessage FindMessageToShow()
      {
         // Count down to any message, get the one that expires soonest.  If we have no expiration, return nothing.
         EMessage message = null;
         // Picks the message with the soonest expiry that has not yet passed. Expired messages are
         // never chosen.
         DateTime earliestValue = DateTime.MaxValue;
         foreach (EMessage msg in _nagMessages)
            if (msg.Expiry >= DateTime.Now && msg.Expiry < earliestValue)
            {
               message = msg;
               earliestValue = msg.Expiry;
            }
         // Period is in whole days, and TimeSpan.Days truncates. With Period 7, a message last
         // shown 6 days 23 hours ago is still suppressed.
         if (message == null || (DateTime.Now - message.LastShown).Days < message.Period)
            return null; // nothing to show, or too soon after shutoff
         return message;
      }


      /// <summary>
      /// Clears and refreshes the _nagMessages List based on what is written in the persistency.
      /// </summary>
      public void ReadNagMessagesFromPersistency()
      {
         // Replaces the list entirely, discarding messages added in memory since the last read.
         _nagMessages = ZENTEFEN.Persistency.Persistency.GetAllMessages();
      }

      /// <summary>
      /// Adds a message to the persistency, and refreshes the _nagMessages List.
      /// </summary>
      /// <param name="message"></param>
      internal void AddMessage(EMessage message)
      {
         // The message is persisted first, then appended, so the in-memory list follows the stored
         // one.
         Persistency.Persistency.WriteMessage(message);
         _nagMessages.Add(message);
      }

      #endregion
      public abstract string GetSensibleSaveAsFilename();

      /// <summary>
      /// Check whether the project has been saved and may be closed; prompt to save if necessary.
      /// </summary>
      /// <returns>true, when the project has been saved</returns>
      public abstract bool CheckUnsavedProject();


      /// <summary>
      /// Saves the current Project at the specified location
      /// </summary>
      public abstract bool SaveProject(string fileName);

      public abstract EUIPersistency GetUIPersistency();

      public virtual void SaveRestoreUIPersistency(bool doSave) {
         EUIPersistency persistency = GetUIPersistency();
         // With doSave false this base version does nothing. Saving requires
         // NaviTreeBase.theNaviTree to be set.
         if (persistency != null & doSave) {
            NaviTreeBase.theNaviTree.SaveRestoreNodeStates(true);
         }
      }



      protected virtual void InitialSettings() {
      }

      public abstract ToolStrip GetToolStripWorkArea();
      public abstract Panel GetPanelNaviTree();
      public abstract Panel GetPanelDetails();
      public abstract TabControl GetTabControlVariants();


      public static ZENTEFENApplication Instance {
         get {
            // Throws until an application object has been constructed.
            if ( InstanceBase == null ) {
               throw new Exception("ZENTEFENApplication.Instance wurde noch nicht initialisiert!");
            }
            // Returns null if the registered instance is not a ZENTEFENApplication.
            return (InstanceBase as ZENTEFENApplication);
         }
         set {
            // The base constructor already registers every new instance, so assigning here after
            // construction throws.
            if ( InstanceBase != null ) {
               throw new Exception("ZENTEFENApplication.Instance wurde schon initialisiert!");
            }
            InstanceBase = value;
         }
      }

      public virtual IEnumerable<ToolStripItem> GetAdditionalTabControlContextMenuItems() {
         // Null means no extra items, and callers must handle it.
         return null;
      }

      protected ZENTEFENApplication() : base() {
      }
   }
}
