/*
 * Defines a serializable EObject carrying a version string and a base object, plus links that are
 * not serialized: an IEModuleBase, a dependency list and alias names. Both constructors go through
 * Init, which sets the module base and version and creates an empty dependency list; the
 * parameterless one passes null and empty strings.
 */
using System;
using System.Collections.Generic;

namespace ZENTEFEN.PDM
{
    [Serializable()]
    public class EModuleDefinition : EObject
    {
        public string version;
        internal EObject baseObj;          // holds the base object in standalone gui mode

        [NonSerialized]
        internal IEModuleBase moduleBase;
        [NonSerialized]
        internal System.Collections.Generic.List<ModuleDependency> dependencyList;
        [NonSerialized]
        internal System.Collections.Generic.List<string> aliasNames = new List<string>();

        public EModuleDefinition()
        {
            Init(null, "", "");
        }

        public EModuleDefinition(IEModuleBase moduleBase, string name, string version) : base(name)
        {
            Init(moduleBase, name, version);
        }

        void Init(IEModuleBase moduleBase, string name, string version)
        {
            this.moduleBase = moduleBase;
            this.version = version;
            // Cleared here, so either constructor starts with no base object.
            baseObj = null;
            dependencyList = new System.Collections.Generic.List<ModuleDependency>();
        }
    }
}
