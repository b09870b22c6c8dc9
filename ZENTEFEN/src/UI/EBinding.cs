using System;
using System.Reflection;
using ZENTEFEN.PDM;

namespace ZENTEFEN.UI
{
    /// <summary>
    /// called when the value of an E-control has been modified; returns false to cancel the validation
    /// </summary>
    public delegate bool OnModifiedHandler(EBaseCtrl sender);

    /// <summary>
    /// kind of one step of a binding path ("a.b[2].c", "a[key].b")
    /// </summary>
    public enum BindingParamsType
    {
        FIELD,
        ARRAY,
        NAMED_INDEXER
    }

    /// <summary>
    /// one step of a binding path, resolved by reflection
    /// </summary>
    public class BindingParams
    {
        public string fieldName;
        public MemberInfo memberInfo;
        public BindingParamsType bindingParamsType = BindingParamsType.FIELD;
        public int arrayIndex;
        public string nameIndex;

        /// <summary>
        /// splits a binding name into its steps and resolves each step on the given type
        /// </summary>
        public static BindingParams[] Parse(string bindingName, Type type)
        {
            // The path is split on every '.', so "a.b[2].c" gives three steps. A dot inside a
            // bracket key also splits the path.
            string[] parts = bindingName.Split('.');
            BindingParams[] result = new BindingParams[parts.Length];

            for (int i = 0; i < parts.Length; i++)
            {
                BindingParams bp = new BindingParams();
                string part = parts[i];
                // Only the first '[' counts. Any later index on the same step stays in the key
                // text.
                int bracket = part.IndexOf('[');

                if (bracket >= 0)
                {
                    // The key is everything after '[' with trailing ']' removed: "b[2]" gives "2"
                    // and "b['k']" gives "'k'".
                    string index = part.Substring(bracket + 1).TrimEnd(']');
                    part = part.Substring(0, bracket);

                    // Any text that parses as int, including "-1", makes an ARRAY step. Any other
                    // text makes a named step.
                    if (int.TryParse(index, out bp.arrayIndex))
                        bp.bindingParamsType = BindingParamsType.ARRAY;
                    else
                    {
                        bp.bindingParamsType = BindingParamsType.NAMED_INDEXER;
                        // Quotes are stripped, so a["k"], a['k'] and a[k] all use the key k.
                        bp.nameIndex = index.Trim('"', '\'');
                    }
                }

                bp.fieldName = part;
                // The bracket part is already removed, so the member is looked up by its bare
                // name.
                bp.memberInfo = FindMember(type, part);

                // A step that cannot be resolved fails the whole path at once. The message names
                // both the full path and the failing step.
                if (bp.memberInfo == null)
                    throw new EBaseException("Binding <" + bindingName + ">: member <" + part + "> not found in type " + type);

                // FindMember returns only fields or properties, so this cast holds.
                Type memberType = bp.memberInfo is FieldInfo fi ? fi.FieldType : ((PropertyInfo)bp.memberInfo).PropertyType;

                // An index on a member that is not an array keeps the member's own type. The next
                // step is then looked up on the collection type, not on its element.
                if (bp.bindingParamsType == BindingParamsType.ARRAY && memberType.IsArray)
                    memberType = memberType.GetElementType();
                else if (bp.bindingParamsType == BindingParamsType.NAMED_INDEXER)
                    memberType = typeof(object);

                // Each step is resolved on the type produced by the step before it.
                type = memberType;
                result[i] = bp;
            }

            return result;
        }

        private static MemberInfo FindMember(Type type, string name)
        {
            // FlattenHierarchy has no effect on instance members, and GetField on a type does not
            // return private members of its base types. The loop walks the base types for that
            // reason.
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

            for (Type t = type; t != null; t = t.BaseType)
            {
                // A field wins over a property of the same name, and the most derived type wins
                // over its bases.
                MemberInfo mi = (MemberInfo)t.GetField(name, flags) ?? t.GetProperty(name, flags);
                if (mi != null)
                    return mi;
            }

            return null;
        }
    }

    /// <summary>
    /// objects that give members by name, used in binding paths like "values[key].x"
    /// </summary>
    public interface INamedIndexer
    {
        object Get(string key);
        int Count { get; }
    }

    /// <summary>
    /// context given when a control is activated (e.g. from an error list)
    /// </summary>
    public class ControlContext
    {
        public bool doHighlight;

        public ControlContext()
        { }

        public ControlContext(bool doHighlight)
        {
            this.doHighlight = doHighlight;
        }
    }

    /// <summary>
    /// a form that holds detail objects next to its binding object (bindings "prefix.member")
    /// </summary>
    public interface IEMasterDetail
    {
        void OnEnableDetailObject(string prefix, bool enable);
        void OnDetailObjectModified(string prefix, EObject detailObject, object detailObjectTag);
    }

    /// <summary>
    /// data of one detail object of an EForm
    /// </summary>
    public class MasterDetailData
    {
        public string prefix;
        public Type detailType;
        public EObject detailObject;
        public object detailObjectTag;
        public bool enabled;
        public bool disableWhenEmpty;
    }

    /// <summary>
    /// event data of EForm.PreSetBindingObject / AfterSetBindingObject
    /// </summary>
    public class BindingObjectEventArgs : EventArgs
    {
        public EObject bindingObject;
        public object tag;

        public BindingObjectEventArgs(EObject bindingObject, object tag)
        {
            this.bindingObject = bindingObject;
            this.tag = tag;
        }
    }
}

namespace ZENTEFEN.UI.Frontend
{
    /// <summary>
    /// called when the binding object of an EForm has been modified by a control
    /// </summary>
    public delegate void ObjectModifiedHandler(EObject eobj, ObjectModifiedArgs args);

    public class ObjectModifiedArgs : EventArgs
    {
        public object tag;
        public bool triggerCalculation;

        public ObjectModifiedArgs(object tag, bool triggerCalculation)
        {
            this.tag = tag;
            this.triggerCalculation = triggerCalculation;
        }
    }

    /// <summary>
    /// an EForm implementing this is told about every modification of its binding object
    /// </summary>
    public interface IOnModifiedBindingObject
    {
        void OnModifiedBindingObject(EObject eobj, object tag);
    }
}
