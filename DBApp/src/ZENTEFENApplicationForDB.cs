namespace DBApp
{
    using System.Windows.Forms;

    using ZENTEFEN.PDM;
    using ZENTEFEN.UI.Frontend;

    /// <summary>
    /// The framework's application object of DBApp. DBApp keeps its project (EEM) itself: the framework's
    /// project, undo and navigation hooks are not used, only the modified flag is passed on.
    /// </summary>
    public class ZENTEFENApplicationForDB : ZENTEFENApplication
    {
        public override void AddToUndoBefore(EUndoAction eUndoAction, IEContainer iEContainer, EObject eObject)
        {
        }

        public override void AddToUndoBefore(EObject eObject)
        {
        }

        public override void AddToUndoAfter()
        {
        }

        /// <summary>
        /// triggerCalculation is ignored. Only the flag is kept, and CheckUnsavedProject reads it.
        /// </summary>
        public override void SetProjectModified(bool modifiedFlag, bool triggerCalculation)
        {
            DBApplication.projectModified = modifiedFlag;
        }

        public override void SetMainWinTitle()
        {
        }

        public override string GetFileDialogFilter(FileDialog ofd, bool forRead)
        {
            return ZENTEFEN.ELoc.Get("DBApp.FileFilter", "Energieeinsparung (*.eedb)|*.eedb");
        }

        public override string GetProjectFileExtension()
        {
            return "eedb";
        }

        public override void OpenProjectFromFile(string fileName)
        {
        }

        public override void SetNavigatorToolStripButtonActive(NaviTreePart ntp)
        {
        }

        public override string GetSensibleSaveAsFilename()
        {
            return DBApplication.fileName;
        }

        /// <summary>
        /// Returns true only while the project has no unsaved changes.
        /// </summary>
        public override bool CheckUnsavedProject()
        {
            return !DBApplication.projectModified;
        }

        public override bool SaveProject(string fileName)
        {
            // Always reports failure: DBApp does not save through this hook.
            return false;
        }

        public override EUIPersistency GetUIPersistency()
        {
            // The framework keeps no UI state for DBApp.
            return null;
        }

        public override ToolStrip GetToolStripWorkArea()
        {
            return DBApplication.toolStrip;
        }

        public override Panel GetPanelNaviTree()
        {
            // DBApp has no navigation tree, details panel or variant tabs, so these return null.
            return null;
        }

        public override Panel GetPanelDetails()
        {
            return null;
        }

        public override TabControl GetTabControlVariants()
        {
            return null;
        }
    }
}
