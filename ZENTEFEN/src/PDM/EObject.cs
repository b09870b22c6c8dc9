/*
 * Gives every data object a sequential integer id and supports reflection-based deep copy and
 * clone, shallow field transfer, undo snapshots and an XML dump. DeepCopyOrClone first asks the
 * DeepCopyContext for a copy already made, then lets an IESimpleContainer copy itself or walks the
 * declared fields of each class up the hierarchy, recursing through CopyValue into referenced
 * EObjects, arrays, dictionaries and lists. The context maps originals to copies, so an object
 * reached through several references or a cycle is copied once. Undo keeps a deep clone and
 * restores by cloning that snapshot again and taking its fields. The XML dump reuses the same map
 * to mark objects already written as back references.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml;

namespace ZENTEFEN.PDM
{
    /// <summary>
    /// The serializable base of every data object: name, id, deep copy and clone, undo data, XML dump.
    /// A copy (DeepCopy) is a new object with a new id; a clone (DeepClone) keeps the ids of the original.
    /// </summary>
    [Serializable]
    public class EObject
    {
        /// <summary>
        /// DeclaredOnly limits GetFields to the fields one class declares, so the loops that follow
        /// BaseType visit each field exactly once, including private fields of base classes that a
        /// single lookup on the derived type would not return.
        /// </summary>
        const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        /// <summary>
        /// One counter for all instances in the process; it is incremented before use, so the first
        /// id after ResetLastUsedId is 1.
        /// </summary>
        static int lastUsedId = 0;

        /// <summary>set while an add-on (a wrapped EObject) is deserialized</summary>
        public static bool loadingAddon = false;

        public string name;
        public int id;

        public EObject()
        {
            // Example: after three objects are created from a reset counter, the next one gets id
            // 4.
            id = ++lastUsedId;
        }

        public EObject(string name)
            : this()
        {
            this.name = name;
        }

        /// <summary>
        /// After a reset, new objects can receive ids that objects still in memory already hold,
        /// unless deserialization raises the counter again.
        /// </summary>
        public static void ResetLastUsedId()
        {
            lastUsedId = 0;
        }

        /// <summary>
        /// Deserialization does not run the constructor, so the counter would otherwise stay below
        /// the loaded ids; raising it to the largest loaded id keeps ids assigned later above every
        /// loaded one.
        /// </summary>
        [OnDeserialized]
        void OnDeserializedEObject(StreamingContext context)
        {
            if (id > lastUsedId)
                lastUsedId = id;
        }

        public override string ToString()
        {
            // A null name falls back to the type name from object.ToString.
            return name ?? base.ToString();
        }

        #region copy and clone
        public EObject DeepCopy()
        {
            return DeepCopyOrClone(true, new DeepCopyContext());
        }

        /// <summary>
        /// Passing one context to several calls lets references between the copied objects point to
        /// the same copies.
        /// </summary>
        public EObject DeepCopy(DeepCopyContext dce)
        {
            return DeepCopyOrClone(true, dce);
        }

        public EObject DeepClone()
        {
            return DeepCopyOrClone(false, new DeepCopyContext());
        }

        /// <summary>
        /// Copies (doCopy, new ids) or clones the object with everything it references.
        /// An object that is reached twice is copied once.
        /// </summary>
        public EObject DeepCopyOrClone(bool doCopy, DeepCopyContext dce)
        {
            // Looking up the map first makes a second encounter return the same copy, which also
            // ends the recursion on cycles.
            EObject done = dce.GetCopy(this);
            if (done != null)
                return done;
            if (this is IESimpleContainer)
            {
                // An IESimpleContainer builds its own copy; it is registered under the original
                // afterwards so later references reuse it.
                EObject copy = (this as IESimpleContainer).Copy(dce);
                dce.AddCopy(this, copy);
                return copy;
            }
            return DeepCopyOrCloneInternal(doCopy, dce);
        }

        public virtual EObject DeepCopyOrCloneInternal(bool doCopy, DeepCopyContext dce)
        {
            bool needsConfig;
            // The context may name another type to instantiate; fields are then matched by name in
            // that type.
            Type tNew = dce.TypeNeedsConversion(GetType(), out needsConfig);
            // GetUninitializedObject runs no constructor, so the copy starts with id 0, all fields
            // at their defaults, and the id counter unchanged.
            EObject copy = CreateInstance(tNew, dce);
            // Registering the copy before its fields are filled lets a reference back to this
            // object resolve to the partial copy instead of recursing forever.
            dce.AddCopy(this, copy);
            for (Type t = GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                foreach (FieldInfo fi in t.GetFields(FieldFlags))
                {
                    FieldInfo fiNew = tNew == GetType() ? fi : GetField(tNew, fi.Name);
                    // A field missing from the new type, or of a different type there, is skipped
                    // and stays at its default in the copy.
                    if (fiNew == null || fiNew.FieldType != fi.FieldType)
                        continue;
                    object value = fi.GetValue(this);
                    if (fi.IsDefined(typeof(NoDeepCopyAttribute), true))
                    {
                        // With doShallowCopy the copy shares the original reference; otherwise the
                        // field is set to null.
                        NoDeepCopyAttribute attr = (NoDeepCopyAttribute)fi.GetCustomAttributes(typeof(NoDeepCopyAttribute), true)[0];
                        value = attr.doShallowCopy ? value : null;
                    }
                    else if (!fi.IsDefined(typeof(IgnoreWhenTraversingAttribute), true) && !fi.IsNotSerialized)
                    {
                        // Only serialized fields without IgnoreWhenTraversing are copied deeply;
                        // any other value is shared as it is, except delegates.
                        value = CopyValue(value, doCopy, dce);
                    }
                    else if (value is Delegate)
                    {
                        // Delegates in skipped fields are cleared, so the copy holds no references
                        // to the original's handlers.
                        value = null;
                    }
                    fiNew.SetValue(copy, value);
                }
            }
            // A copy takes a fresh id while a clone keeps the id copied with the fields; example:
            // copying id 7 with the counter at 20 gives 21, cloning gives 7.
            if (doCopy)
                copy.id = ++lastUsedId;
            return copy;
        }

        static object CopyValue(object value, bool doCopy, DeepCopyContext dce)
        {
            // Strings and value types are returned unchanged, and EObjects get the full copy with
            // the same context; other references are tracked in otherCopies.
            if (value == null || value is string || value.GetType().IsValueType)
                return value;
            if (value is EObject)
                return (value as EObject).DeepCopyOrClone(doCopy, dce);
            if (value is Delegate)
                return null;
            object done;
            if (dce.otherCopies.TryGetValue(value, out done))
                return done;
            Type type = value.GetType();
            if (value is Array)
            {
                Array source = value as Array;
                // Clone gives an array of the same shape with the same elements; only
                // one-dimensional arrays of a reference element type then have each element
                // replaced by its copy.
                Array array = (Array)source.Clone();
                // Registering before the elements are copied lets an element that refers back to
                // this array get the new array.
                dce.otherCopies[value] = array;
                if (!type.GetElementType().IsValueType && source.Rank == 1)
                    for (int i = 0; i < source.Length; i++)
                        array.SetValue(CopyValue(source.GetValue(i), doCopy, dce), i);
                return array;
            }
            // Dictionaries and lists are rebuilt only if their type has a parameterless
            // constructor; keys are copied too, so EObject keys become copies.
            if (value is IDictionary && type.GetConstructor(Type.EmptyTypes) != null)
            {
                IDictionary dict = (IDictionary)Activator.CreateInstance(type);
                dce.otherCopies[value] = dict;
                foreach (DictionaryEntry entry in (IDictionary)value)
                    dict.Add(CopyValue(entry.Key, doCopy, dce), CopyValue(entry.Value, doCopy, dce));
                return dict;
            }
            if (value is IList && type.GetConstructor(Type.EmptyTypes) != null)
            {
                IList list = (IList)Activator.CreateInstance(type);
                dce.otherCopies[value] = list;
                foreach (object item in (IList)value)
                    list.Add(CopyValue(item, doCopy, dce));
                return list;
            }
            // This result is not stored in otherCopies, so each reference to the same object gets
            // its own Clone result.
            if (value is ICloneable)
                return (value as ICloneable).Clone();
            // Any other reference type ends up shared by the original and the copy.
            return value;
        }

        /// <summary>
        /// A new object with the fields of this one; the lists are the same.
        /// </summary>
        public virtual EObject ShallowClone()
        {
            // MemberwiseClone keeps the id and shares every reference field.
            return (EObject)MemberwiseClone();
        }

        public void ShallowCopyData(EObject from)
        {
            ShallowCopyData(from, true);
        }

        /// <summary>
        /// Takes the field values of another object of the same type.
        /// </summary>
        /// <param name="preserveId">keep the id of this object</param>
        public void ShallowCopyData(EObject from, bool preserveId)
        {
            // EObject's own fields, id among them, are overwritten by the loop, so the id is saved
            // first.
            int ownId = id;
            for (Type t = GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                // Only classes that from is also an instance of are copied, so a from of a base
                // type fills only the base-class fields.
                if (!t.IsInstanceOfType(from))
                    continue;
                foreach (FieldInfo fi in t.GetFields(FieldFlags))
                    fi.SetValue(this, fi.GetValue(from));
            }
            if (preserveId)
                id = ownId;
        }

        public static EObject CreateInstance(Type type, DeepCopyContext dce)
        {
            // No constructor or field initializer runs here; the caller sets every field that
            // matters.
            return (EObject)FormatterServices.GetUninitializedObject(type);
        }

        public static void SetFieldValueNonPublic(Type type, object obj, string fieldName, object value)
        {
            // GetField follows base types, so private fields declared in a base class are found
            // too.
            FieldInfo fi = GetField(type, fieldName);
            if (fi == null)
                throw new EBaseException("SetFieldValueNonPublic: no field <" + fieldName + "> in " + type.Name);
            fi.SetValue(obj, value);
        }

        static FieldInfo GetField(Type type, string fieldName)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                FieldInfo fi = t.GetField(fieldName, FieldFlags);
                if (fi != null)
                    return fi;
            }
            return null;
        }
        #endregion

        #region undo
        /// <summary>
        /// The state of the object before a change, for <see cref="RestoreUndoData"/>.
        /// </summary>
        public virtual EObject SaveUndoData()
        {
            // A clone keeps the ids, so a restore brings back the original ids.
            return DeepClone();
        }

        public virtual void RestoreUndoData(EObject undoData)
        {
            // Cloning the snapshot once more before taking its fields keeps the stored undo data
            // unshared with the live object, so the same entry can be restored repeatedly.
            ShallowCopyData(undoData.DeepClone(), true);
        }
        #endregion

        #region XML dump
        /// <summary>
        /// A valid XML element name.
        /// </summary>
        public static string xmlify(string name)
        {
            // Null or empty becomes "object"; EncodeLocalName escapes characters not allowed in
            // names, for example a space becomes _x0020_.
            return XmlConvert.EncodeLocalName(string.IsNullOrEmpty(name) ? "object" : name);
        }

        protected string GetIndentXml(DeepCopyContext dce)
        {
            // Two spaces per nesting level, e.g. level 3 gives six spaces.
            return new string(' ', 2 * dce.nestingLevel);
        }

        /// <summary>
        /// Writes the object with its fields into dce.stringBuilder. An object that was written before
        /// gets only its opening element with backref.
        /// </summary>
        /// <returns>true if the object was written before</returns>
        public virtual bool DumpAsXml(DeepCopyContext dce, string name, string attribObj, bool doEnd)
        {
            // The copy map serves as the set of objects already written; a second encounter writes
            // only the opening element with backref="true" and no fields.
            bool wasBackRef = dce.GetCopy(this) != null;
            dce.stringBuilder.Append(GetIndentXml(dce) + "<" + xmlify(name) + " type=\"" + GetType().Name + "\" id=\"" + id + "\""
                + (wasBackRef ? " backref=\"true\"" : "") + (string.IsNullOrEmpty(attribObj) ? "" : " " + attribObj) + ">\n");
            // With doEnd false neither the closing tag is written nor the level lowered, so the
            // caller must add both.
            dce.nestingLevel++;
            if (!wasBackRef)
            {
                // Registered before its fields are written so that cycles end in a back reference.
                dce.AddCopy(this, this);
                for (Type t = GetType(); t != null && t != typeof(object); t = t.BaseType)
                    foreach (FieldInfo fi in t.GetFields(FieldFlags))
                        if (!fi.IsNotSerialized && !fi.IsDefined(typeof(IgnoreWhenTraversingAttribute), true))
                            DumpValueXml(dce, fi.Name, fi.GetValue(this));
            }
            if (doEnd)
            {
                dce.nestingLevel--;
                dce.stringBuilder.Append(GetIndentXml(dce) + "</" + xmlify(name) + ">\n");
            }
            return wasBackRef;
        }

        void DumpValueXml(DeepCopyContext dce, string name, object value)
        {
            // EObjects are checked before IEnumerable; strings are excluded so they are written as
            // one value; each element of a sequence becomes an "item" element, and null or
            // delegate values write nothing.
            if (value is EObject)
                (value as EObject).DumpAsXml(dce, name, "", true);
            else if (value is IEnumerable && !(value is string))
            {
                dce.stringBuilder.Append(GetIndentXml(dce) + "<" + xmlify(name) + ">\n");
                dce.nestingLevel++;
                foreach (object item in (IEnumerable)value)
                    DumpValueXml(dce, "item", item);
                dce.nestingLevel--;
                dce.stringBuilder.Append(GetIndentXml(dce) + "</" + xmlify(name) + ">\n");
            }
            else if (value != null && !(value is Delegate))
                WriteItemXml(dce, name, value.GetType().Name, "", value, true);
        }

        /// <summary>
        /// Writes one value as an element.
        /// </summary>
        protected void WriteItemXml(DeepCopyContext dce, string name, string typeName, string attrib, object value, bool doEnd)
        {
            // Only the value text goes through SecurityElement.Escape; with doEnd false the
            // element is left open and no newline is written.
            dce.stringBuilder.Append(GetIndentXml(dce) + "<" + xmlify(name) + " type=\"" + typeName + "\""
                + (string.IsNullOrEmpty(attrib) ? "" : " " + attrib) + ">"
                + System.Security.SecurityElement.Escape(XmlHelper.GetStringFromValue(value)));
            if (doEnd)
                dce.stringBuilder.Append("</" + xmlify(name) + ">\n");
        }
        #endregion
    }
}
