using System;
using System.Collections.Generic;

namespace ZENTEFEN.PDM
{
    public enum EUndoAction
    {
        IS_DELETED,
        IS_INSERTED,
        IS_UPDATED,
        IS_MOVED
    }

    public delegate void UndoRedoErrorHandler(string message);

    /// <summary>
    /// An entry of the undo list of EProjectData.
    /// </summary>
    public interface IEUndoContext
    {
    }

    /// <summary>
    /// An undo entry that undoes and redoes itself.
    /// </summary>
    public interface IEUndoContextCustom : IEUndoContext
    {
        void UndoRedo(bool undo);
    }

    /// <summary>
    /// Undo entries that are undone and redone together.
    /// </summary>
    public class EUndoContextGroup : IEUndoContext
    {
        public List<IEUndoContext> list = new List<IEUndoContext>();
    }

    /// <summary>
    /// One change of an EObject: taken before the change (AddToUndoBefore) and completed after it (AddToUndoAfter).
    /// For IS_UPDATED, obj holds the state before the change.
    /// </summary>
    public class EUndoContext : IEUndoContext
    {
        public EUndoAction action;
        public IEContainer container;
        /// <summary>the deleted or inserted object, or the saved state of an updated one</summary>
        public EObject obj;
        /// <summary>the updated object, if it is not reached through a container</summary>
        public EObject objReference;
        public IEContainerIndex oldIndex;
        public IEContainerIndex newIndex;
        public object tag;

        /// <summary>
        /// container may be null, and then oldIndex stays null. For IS_INSERTED no oldIndex is
        /// taken.
        /// </summary>
        public EUndoContext(EUndoAction action, IEContainer container, EObject obj, object tag)
        {
            this.action = action;
            this.container = container;
            this.tag = tag;
            // GetContainerIndex takes obj by ref and may replace it, so it runs before obj is
            // stored or snapshotted below.
            if (action != EUndoAction.IS_INSERTED && container != null)
                oldIndex = container.GetContainerIndex(ref obj);
            // IS_UPDATED keeps a snapshot from SaveUndoData. Every other action keeps the object
            // itself.
            this.obj = action == EUndoAction.IS_UPDATED ? obj.SaveUndoData() : obj;
        }

        /// <summary>
        /// An update of an object that is not in a container.
        /// </summary>
        public EUndoContext(EObject obj, object tag)
        {
            action = EUndoAction.IS_UPDATED;
            objReference = obj;
            this.obj = obj.SaveUndoData();
            this.tag = tag;
        }

        /// <summary>
        /// Shallow copy: the clone shares obj, container, objReference, both indices and tag with
        /// this entry.
        /// </summary>
        public EUndoContext Copy()
        {
            return (EUndoContext)MemberwiseClone();
        }
    }
}
