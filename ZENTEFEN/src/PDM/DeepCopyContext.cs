using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace ZENTEFEN.PDM
{
    /// <summary>
    /// The context of one deep copy (or XML dump): the objects copied so far, so that an object that is reached
    /// twice is copied once, and the types that are converted on the way.
    /// </summary>
    public class DeepCopyContext
    {
        /// <summary>
        /// Keys by identity, so two distinct objects that compare equal, such as equal strings or
        /// lists, still count as two, and a changed object keeps its hash.
        /// </summary>
        class ReferenceComparer : IEqualityComparer<object>
        {
            public new bool Equals(object x, object y)
            {
                return ReferenceEquals(x, y);
            }

            public int GetHashCode(object obj)
            {
                return RuntimeHelpers.GetHashCode(obj);
            }
        }

        /// <summary>
        /// EObject original to its copy; DumpAsXml stores each written object mapped to itself, so
        /// one context must not serve both a dump and a copy.
        /// </summary>
        readonly Dictionary<object, object> copies = new Dictionary<object, object>(new ReferenceComparer());
        /// <summary>
        /// Arrays, lists and dictionaries already copied, so a shared collection stays shared in
        /// the copy.
        /// </summary>
        internal readonly Dictionary<object, object> otherCopies = new Dictionary<object, object>(new ReferenceComparer());

        /// <summary>type of the original -> type of the copy</summary>
        public readonly Dictionary<Type, Type> typeConversions = new Dictionary<Type, Type>();

        public StringBuilder stringBuilder = new StringBuilder();
        public int nestingLevel;

        internal EObject GetCopy(EObject original)
        {
            object copy;
            return copies.TryGetValue(original, out copy) ? (EObject)copy : null;
        }

        internal void AddCopy(EObject original, EObject copy)
        {
            copies[original] = copy;
        }

        /// <summary>
        /// The type that a copy of an object of the given type gets.
        /// </summary>
        /// <param name="needsConfig">true if the type is converted</param>
        public Type TypeNeedsConversion(Type type, out bool needsConfig)
        {
            Type newType;
            needsConfig = typeConversions.TryGetValue(type, out newType);
            // Without an entry, the original type is returned and needsConfig is false.
            return needsConfig ? newType : type;
        }
    }
}
