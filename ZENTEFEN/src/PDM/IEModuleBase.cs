using System;

namespace ZENTEFEN.PDM
{
    /// <summary>
    /// A module of the application that takes part in the project (EProjectData.AddModule).
    /// </summary>
    public interface IEModuleBase
    {
        string GetName();
        string GetVersion();
        void InitModule();
        /// <summary>the object of the module that is saved with the project</summary>
        EObject OnBeforeProjectSave();
        void OnAfterProjectLoad(EObject baseObj, string name, string version);
    }

    /// <summary>
    /// A module that another module requires, with its minimum version.
    /// </summary>
    public class ModuleDependency
    {
        public string name;
        public string version;

        /// <summary>
        /// version is kept as a string; nothing here parses or compares it.
        /// </summary>
        public ModuleDependency(string name, string version)
        {
            this.name = name;
            this.version = version;
        }
    }

    /// <summary>
    /// Sets the binder that maps old type names when a wrapped EObject is read.
    /// </summary>
    public interface ISetSerializationBinder
    {
        void SetDeserializationBinder(ESerializeContext esc);
    }

    /// <summary>
    /// A field that was renamed: its value is read under the new name, else under the old one.
    /// </summary>
    public class ERenameInfo
    {
        public string oldName;
        public string newName;

        /// <summary>
        /// Both names are stored as given; nothing here checks them for null, empty or equal
        /// values.
        /// </summary>
        public ERenameInfo(string oldName, string newName)
        {
            this.oldName = oldName;
            this.newName = newName;
        }
    }
}
