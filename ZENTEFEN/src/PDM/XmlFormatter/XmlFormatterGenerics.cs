/*
 * Converts object graphs to and from XML through the IFormatter interface, and also acts as its
 * own SerializationBinder. Static tables, built once by the static constructor and guarded by a
 * lock on the class type, map .NET types to XML names. Primitives get xsd schema names, types
 * carrying XmlTypeAttribute in registered assemblies get their declared names, and every other
 * type gets its Type.ToString() text under the xdn namespace. Serialize walks the graph
 * recursively and picks a form for each value: array, enum, Guid, xsd primitive, list or general
 * object; a general object's members come from a surrogate, from ISerializable or from its
 * reflected fields. A general object that is reached again is written as an empty element holding
 * only its objId. Deserialize reverses this: it resolves each element's xsi:type through Binder,
 * rebuilds objects, links back-references by objId, and then notifies the IDeserializationCallback
 * objects it collected.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZENTEFEN.PDM.XmlFormatter
{
  /// <summary>
  /// Implements IFormatter and overrides BindToType, so unless another binder is assigned through
  /// Binder, type resolution during reading goes through FromXmlType.
  /// </summary>
  public sealed class XmlFormatterGenerics : SerializationBinder, IFormatter
   {
        public const string NAMESPACE_XMLSCHEMA = "http://www.w3.org/2001/XMLSchema";
        public const string NAMESPACE_XMLSCHEMA_PREFIX = "xsd";
        public const string NAMESPACE_XMLSCHEMA_INSTANCE = "http://www.w3.org/2001/XMLSchema-instance";
        public const string NAMESPACE_XMLSCHEMA_INSTANCE_PREFIX = "xsi";
        /// <summary>
        /// Namespace for types without a registered XML name; their XML type name is the
        /// Type.ToString() text, and the name null marks a null value.
        /// </summary>
        public const string NAMESPACE_DOTNET_TYPE = "http://type/";
        public const string NAMESPACE_DOTNET_TYPE_PREFIX = "xdn";

        /// <summary>
        /// When true, elements whose type or target field cannot be found are skipped instead of
        /// raising a SerializationException.
        /// </summary>
        private bool _skipUnknownElements = true;
        
        /// <summary>
        /// Passed to surrogates, ISerializable.GetObjectData, serialization constructors and
        /// OnDeserialized methods.
        /// </summary>
        private StreamingContext _context = new StreamingContext(StreamingContextStates.Persistence);

        private ISurrogateSelector _selector = null;

        /// <summary>
        /// When false, no xsi:type, objId, rank or lengthN attributes are written, although the
        /// reader relies on them to type elements, size arrays and link references.
        /// </summary>
        private bool doWriteTypeAttributes = true;
        /// <summary>
        /// Per-instance cache of GetXmlType results; it is created on first use and never cleared.
        /// </summary>
        private Dictionary<System.Type, XmlTypeInfo> _usedTypes;

        /// <summary>
        /// Stays null until Binder is read or set; a null value means this instance acts as the
        /// binder.
        /// </summary>
        private SerializationBinder _binder;

        /// <summary>
        /// Maps lower-cased "type@namespace" keys to resolved types, null results included; it is
        /// dropped whenever Binder changes.
        /// </summary>
        private Dictionary<string, Type> _resolvedTypes;

        /// <summary>
        /// Filled only by the ISerializable branch of DeserializeObject and cleared at the start of
        /// each Deserialize call.
        /// </summary>
        private List<IDeserializationCallback> _deserializationCallbackList;

        private List<IDeserializationCallback> DeserializationCallBackList
        {
            get
            {
                if (_deserializationCallbackList == null)
                {
                    _deserializationCallbackList = new List<IDeserializationCallback>();
                }
                return _deserializationCallbackList;
            }
        }

        /// <summary>
        /// One member waiting to be written: its element name, its value and how Serialize should
        /// treat it. Entries taken from a SerializationInfo get writeIfNull true, while reflected
        /// fields get false, so null fields leave no element in the XML.
        /// </summary>
        private struct CustomSerializationEntry
        {
            private string _name;
            private Type _objectType;
            private object _value;
            private bool _isList;
            private bool _writeIfNull;

            public string Name
            {
                get { return _name; }
            }

            public Type ObjectType
            {
                get { return _objectType; }
            }

            public object Value
            {
                get { return _value; }
                set { _value = value; }
            }
            public bool WriteIfNull
            {
                get { return _writeIfNull; }
                set { _writeIfNull = value; }
            }

            public bool IsList
            {
                get { return _isList; }
                set { _isList = value; }
            }

            public CustomSerializationEntry(
                string name,
                Type objectType,
                bool writeIfNull, 
                bool isList,
                object value)
            {
                _name = name;
                _objectType = objectType;
                _writeIfNull = writeIfNull;
                _isList = isList;
                _value = value;
            }
        }

        /// <summary>
        /// Pairs a .NET type with an XML type name, namespace and prefix. The three-argument
        /// constructor also registers the pair in the static _infoByXml table and assigns a prefix;
        /// the four-argument one only stores its values and serves the per-instance cache.
        /// </summary>
        private class XmlTypeInfo
        {
            private Type _type;
            private string _xmlType;
            private string _xmlNamespace;
            private string _xmlPrefix;

            /// <summary>
            /// Changes the static tables, so it runs under the class lock, which the static
            /// constructor and RegisterType hold.
            /// </summary>
            public XmlTypeInfo(Type type, string xmlNamespace, string xmlType)
            {
                _type = type;
                _xmlType = xmlType;

                // A null or empty namespace throws, so every registered XML name has a namespace.
                if (xmlNamespace != null && xmlNamespace.Length > 0)
                {
                    _xmlNamespace = xmlNamespace;
                }
                else
                {
                    throw new ArgumentException("A XML namespace must be specified for type " + type.ToString());
                }

                // The key is lower-cased, so XML lookups ignore case; Add throws when the same
                // name and namespace are registered twice, for example two types declaring the
                // same XmlTypeAttribute name.
                _infoByXml.Add((XmlType + "@" + XmlNamespace).ToLower(), this);

                // A new namespace gets the prefix ns plus the current count. With the three
                // built-in namespaces already present, the first new namespace becomes ns3 and the
                // next ns4.
                if (!_namespaces.TryGetValue(XmlNamespace, out _xmlPrefix))
                {
                    _xmlPrefix = "ns" + _namespaces.Count.ToString();
                    _namespaces.Add(XmlNamespace, _xmlPrefix);
                }
            }

            /// <summary>
            /// Leaves the static tables untouched; with a null or empty namespace, both prefix and
            /// namespace stay null.
            /// </summary>
            public XmlTypeInfo(Type type, string xmlPrefix, string xmlNamespace, string xmlType)
            {
                _type = type;
                _xmlType = xmlType;

                if (xmlNamespace != null && xmlNamespace.Length > 0)
                {
                    _xmlPrefix = xmlPrefix;
                    _xmlNamespace = xmlNamespace;
                }
            }

            public Type Type
            {
                get { return _type; }
            }

            public string XmlType
            {
                get { return _xmlType; }
            }

            public string XmlNamespace
            {
                get { return _xmlNamespace; }
            }

            public string XmlPrefix
            {
                get { return _xmlPrefix; }
            }
        }

        /// <summary>
        /// ResolveType uses this for every lookup from XML to type; the getter substitutes this
        /// instance when no binder was set.
        /// </summary>
        public System.Runtime.Serialization.SerializationBinder Binder
        {
            get
            {
                if (_binder == null)
                {
                    _binder = this;
                }

                return _binder;
            }
            set
            {
                // Changing the binder discards the cached resolutions, since the previous binder
                // produced them.
                if (_binder != value)
                {
                    _binder = value;
                    _resolvedTypes = null;
                }
            }
        }

        /// <summary>
        /// Gets or sets the StreamingContext used for serialization.
        /// </summary>
        /// <value>The streaming context</value>
        public StreamingContext Context
        {
            get { return _context; }
            set { _context = value; }
        }

        /// <summary>
        /// Gets or sets the ISurrogateSelector used by this formatter. 
        /// </summary>
        /// <remarks>
        /// <p>This surrogate selector is used to perform serialization vectoring.</p>
        /// </remarks>
        /// <value>The surrogate selector</value>
        public ISurrogateSelector SurrogateSelector
        {
            get { return _selector; }
            set { _selector = value; }
        }
        public bool SkipUnknownElements
        {
            get { return _skipUnknownElements; }
            set { _skipUnknownElements = value; }
        }

        public XmlFormatterGenerics()
        {
        }

        /// <summary>
        /// Passing false writes plain XML without type, reference or array attributes.
        /// </summary>
        public XmlFormatterGenerics(bool doWriteTypeAttributes)
        {
            this.doWriteTypeAttributes = doWriteTypeAttributes;
        }

        /// <summary>
        /// Creates the shared tables, then registers the xsd primitives and this assembly's
        /// exported XmlTypeAttribute types. RegisterAssembly takes the same lock again, which works
        /// because Monitor locks are re-entrant.
        /// </summary>
        static XmlFormatterGenerics()
        {
            _assembliesRegistered = new List<Assembly>();
            _namespaces = new Dictionary<string, string>();
            _infoByXml = new Dictionary<string,XmlTypeInfo>();
            _infoByType = new Dictionary<System.Type, XmlTypeInfo>();

            lock (typeof(XmlFormatterGenerics))
            {
                RegisterPrimitiveTypes();
                RegisterAssembly(typeof(XmlFormatterGenerics).Assembly);
            }
        }

        #region IFormatter Member

        public void Serialize(Stream serializationStream, object objectToSerialize)
        {
            // A null object writes nothing, not even an XML declaration; this check comes before
            // the stream check, so a null stream together with a null object does not throw.
            if (objectToSerialize == null)
                return;

            if (serializationStream == null)
                throw new ArgumentException("Empty serializationStream!");

            // Output is encoded as ISO-8859-1 and indented with one tab per level.
            XmlTextWriter xmlTextWriter = new XmlTextWriter(serializationStream, System.Text.Encoding.GetEncoding("iso-8859-1"));

            xmlTextWriter.Formatting = Formatting.Indented;
            xmlTextWriter.Indentation = 1;
            xmlTextWriter.IndentChar = '\t';
            Serialize(xmlTextWriter, objectToSerialize);
            xmlTextWriter.Close();
        }

        public void Serialize(XmlWriter serializationWriter, object objectToSerialize)
        {
            // The reference table and counter are reset on every call. objId starts at 1 and is
            // incremented before use, so the first object recorded gets id 2, the next id 3.
            objDictByRef = new Dictionary<object, int>(1000);
            objId = 1;
            if (objectToSerialize == null)
                return;

            if (serializationWriter == null)
                throw new ArgumentException("Empty serializationWriter!");

            // The root element is always named object and is the only element given namespace
            // declarations, so every prefix used below it must be declared here.
            Serialize(serializationWriter, new FormatterConverter(), "object", objectToSerialize, false, true, false);
        }

        public object Deserialize(Stream serializationStream)
        {
            if (serializationStream == null)
                throw new ArgumentException("Stream cannot be null", "serializationStream");

            using (XmlTextReader xmlTextReader = new XmlTextReader(serializationStream))
            {
                // With the resolver cleared, the reader does not fetch external resources that the
                // document refers to.
                xmlTextReader.XmlResolver = null;
                return Deserialize(xmlTextReader);
            }
        }

        /// <summary>
        /// Resets the callback list and id table, then reads the first element as the root. Only if
        /// a root element is found is each collected callback notified, with the root object as its
        /// argument; if no start element follows, null is returned.
        /// </summary>
        public object Deserialize(XmlReader serializationReader)
        {
            if (serializationReader == null)
                throw new ArgumentException("Reader cannot be null", "serializationReader");

            DeserializationCallBackList.Clear();
            objDictById = new Dictionary<int, object>(1000);

            object returnValue;
            string name;
            // read root element - must be the same for
            // deserialization to be successful !
            if (DeserializeObject(serializationReader, new FormatterConverter(), out name, out returnValue, false))
            {
                foreach (IDeserializationCallback callback in DeserializationCallBackList)
                {
                    callback.OnDeserialization(returnValue);
                }
            }
            return returnValue;
        }

        #endregion

        /// <summary>
        /// Registers every exported (public) type of the assembly that carries XmlTypeAttribute; an
        /// assembly already in the list is ignored, so repeated calls do nothing.
        /// </summary>
        public static void RegisterAssembly(Assembly assembly)
        {
            lock (typeof(XmlFormatterGenerics))
            {
                if ( ! _assembliesRegistered.Contains(assembly))
                {
                    _assembliesRegistered.Add(assembly);

                    foreach(System.Type type in assembly.GetExportedTypes())
                    {
                        RegisterType(type);
                    }
                }
            }

        }

        #region SerializationBinder Member

        /// <summary>
        /// The first argument carries the XML namespace and the second the XML type name, as
        /// ResolveType passes them.
        /// </summary>
        public override System.Type BindToType(string assemblyName, string typeName)
        {
            return FromXmlType(assemblyName, typeName);
        }

        #endregion

        /// <summary>
        /// Looks up the mapping from XML namespace/XML type to .NET type.
        /// Includes support for parsing fully qualified generic .NET types
        /// such as List&lt;System.Int32&gt;.
        /// </summary>
        public static System.Type FromXmlType(string xmlNamespace, string xmlType)
        {
            // For xdn names the text is a Type.ToString() string; Type.GetType is tried first,
            // then generic parsing, then each registered assembly.
            if (xmlNamespace == NAMESPACE_DOTNET_TYPE)
            {
                if (xmlType == "null")
                {
                    return typeof(object);
                }
                else
                {
                    System.Type result = Type.GetType(xmlType, false);
                    if (result == null)
                    {
                        // Check for fully qualified generic type, e.g.
                        // List<System.Int32>

                        lock (typeof(XmlFormatterGenerics))
                        {
                            // Check for opening [
                            int arrayIndex = xmlType.IndexOf('[');

                            // Requires at least one character between the bracket and the end. A
                            // plain array name such as Foo[], whose bracket sits at length minus
                            // 2, therefore skips generic parsing and is looked up in the
                            // registered assemblies.
                            if (arrayIndex >= 0 && arrayIndex < xmlType.Length - 2)
                            {
                                // Found Generic argument!
                                string genericType = xmlType.Substring(0, arrayIndex);

                                // A trailing [] is moved from the argument list onto the open type
                                // name before that name is looked up.
                                if (xmlType.EndsWith("[]"))
                                {
                                    xmlType = xmlType.Substring(0, xmlType.Length - 2);
                                    genericType += "[]";
                                }

                                // This recursive lookup re-enters the lock already held.
                                Type genericOpenType = FromXmlType(NAMESPACE_DOTNET_TYPE, genericType);
                                if (genericOpenType != null)
                                {
                                    // For System.Collections.Generic.List`1[System.Int32], the
                                    // open type is the text before the bracket, and (L - 2) -
                                    // index characters starting after the bracket take everything
                                    // up to the final bracket, giving System.Int32.
                                    // Dictionary`2[System.String,System.Int32] splits into two
                                    // arguments.
                                    int arrgumentLength = (xmlType.Length - 2) - arrayIndex;
                                    String[] arguments = xmlType.Substring(arrayIndex + 1, arrgumentLength).Split(',');
                                    Type[] typeArguments = new Type[arguments.Length];
                                    for(int i=0; i<arguments.Length; i++)
                                    {
                                        typeArguments[i] = FromXmlType(NAMESPACE_DOTNET_TYPE, arguments[i]);
                                        if (typeArguments[i] == null)
                                        {
                                            // If any argument cannot be resolved, the whole lookup
                                            // returns null.
                                            return null;
                                        }
                                    }
                                    result = genericOpenType.MakeGenericType(typeArguments);
                                }
                            }
                            else
                            {
                                // Registered assemblies are searched in registration order, and
                                // the first match wins.
                                foreach (Assembly assembly in _assembliesRegistered)
                                {
                                    result = assembly.GetType(xmlType, false);
                                    if (result != null)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    return result;
                }
            }
            else
            {
                lock (typeof(XmlFormatterGenerics))
                {
                    XmlTypeInfo info;

                    // Other namespaces use only the table of registered XML names, and the lookup
                    // ignores case, so xsd:Int finds Int32 just as xsd:int does.
                    if (_infoByXml.TryGetValue((xmlType + "@" + xmlNamespace).ToLower(), out info))
                    {
                        return info.Type;
                    }
                }

                // An unknown name outside the xdn namespace yields null, which callers treat as an
                // unresolved type.
                return null;
            }
        }

        /// <summary>
        /// Only types held in _infoByType get a schema name, so String is written as string and
        /// DateTime as dateTime. Unregistered types get the xdn prefix and their Type.ToString()
        /// text; for example, List&lt;int&gt; becomes
        /// System.Collections.Generic.List`1[System.Int32], which FromXmlType parses back.
        /// </summary>
        public static void ToXmlType(System.Type type, out string xmlPrefix, out string xmlNamespace, out string xmlType)
        {
            lock (typeof(XmlFormatterGenerics))
            {
                XmlTypeInfo info;

                if (_infoByType.TryGetValue(type, out info))
                {
                    xmlType = info.XmlType;
                    xmlNamespace = info.XmlNamespace;
                    xmlPrefix = info.XmlPrefix;
                }
                else
                {
                    xmlNamespace = NAMESPACE_DOTNET_TYPE;
                    xmlPrefix = NAMESPACE_DOTNET_TYPE_PREFIX;
                    xmlType = type.ToString();
                }
            }
        }

        /// <summary>
        /// Writes one value as an element named elementName. The order of the branches matters:
        /// arrays are tested before lists, so an array field flagged as a list is still written
        /// with rank and lengths; enums and Guid are tested before xsd primitives; and only the
        /// last branch tracks references.
        /// </summary>
        private void Serialize(XmlWriter writer, FormatterConverter converter, string elementName, object objectToSerialize, bool writeIfNull, bool includeNamespaces, bool isList)
        {
            if (objectToSerialize == null)
            {
                // A null value is written only when writeIfNull is set, as an empty element typed
                // xdn:null, which the reader turns back into null.
                if (writeIfNull)
                {
                    writer.WriteStartElement(elementName);
                    if (doWriteTypeAttributes)
                    {
                        writer.WriteAttributeString(NAMESPACE_XMLSCHEMA_INSTANCE_PREFIX, "type", NAMESPACE_XMLSCHEMA_INSTANCE, "xdn:null");
                    }
                    writer.WriteEndElement();
                }
            }
            else
            {
                XmlTypeInfo info = GetXmlType(objectToSerialize.GetType());

                writer.WriteStartElement(elementName);

                if (doWriteTypeAttributes)
                {
                    // The type is written as prefix:name, and its prefix must be declared on the
                    // root element.
                    writer.WriteAttributeString(NAMESPACE_XMLSCHEMA_INSTANCE_PREFIX, "type", NAMESPACE_XMLSCHEMA_INSTANCE, info.XmlPrefix + ":" + info.XmlType);
                }

                // Declares every known prefix except xsi; the writer declares xsi itself along
                // with the xsi:type attribute written above.
                if (includeNamespaces)
                {
                    lock (typeof(XmlFormatterGenerics))
                    {
                        foreach (string namespaceKey in _namespaces.Keys)
                        {
                            if (namespaceKey != NAMESPACE_XMLSCHEMA_INSTANCE)
                            {
                                writer.WriteAttributeString("xmlns:" + _namespaces[namespaceKey], namespaceKey);
                            }
                        }
                    }
                }

                if (info.Type.IsArray)
                {
                    Array array = objectToSerialize as Array;
                    if (doWriteTypeAttributes)
                    {
                        // rank and one lengthN attribute per dimension let the reader allocate the
                        // array before it reads the items; a 2x3 array gets rank=2, length0=2 and
                        // length1=3.
                        writer.WriteAttributeString("rank", array.Rank.ToString());
                        for (int count = 0; count < array.Rank; count++)
                        {
                            writer.WriteAttributeString("length" + count.ToString(), array.GetLength(count).ToString());
                        }
                    }

                    // Items are named after the element type, for example Int32 for int[];
                    // EncodeLocalName escapes characters that XML names do not allow.
                    string arrayElementName = XmlConvert.EncodeLocalName(info.Type.GetElementType().Name);

                    // A multi-dimensional array enumerates with the last index changing fastest,
                    // which is the order the reader's index counter follows; null items are
                    // written as well.
                    foreach (object item in array)
                    {
                        Serialize(writer, converter, arrayElementName, item, true, false, false);
                    }
                }
                else if (info.Type.IsEnum)
                {
                    // Format D writes the numeric value, for example 2 instead of the member name,
                    // and Enum.Parse accepts that when reading.
                    writer.WriteValue(Enum.Format(info.Type, objectToSerialize, "D"));
                }
                else if (info.Type == typeof(Guid))
                {
                    Guid guid = (Guid)objectToSerialize;
                    // Guid.Empty is written as empty text, and empty text reads back as
                    // Guid.Empty.
                    if (guid == Guid.Empty)
                    {
                        writer.WriteValue(String.Empty);
                    }
                    else
                    {
                        writer.WriteValue(guid.ToString());
                    }
                }
                else if (info.XmlPrefix == NAMESPACE_XMLSCHEMA_PREFIX)
                {
                    // Values mapped to schema types are passed to WriteValue, which writes them in
                    // XML schema form.
                    writer.WriteValue(objectToSerialize);
                }
                else if (isList)
                {
                    // Each item becomes an item element with its own type; only fields that
                    // CanSerializeAsList accepts reach this branch.
                    foreach (object item in (System.Collections.IList)objectToSerialize)
                    {
                        Serialize(writer, converter, "item", item, true, false, false);
                    }
                }
                else
                {
                    int currObjId;
                    // A general object already written becomes an empty element holding only its
                    // type and objId, which the reader resolves through objDictById; this also
                    // ends the recursion on cycles through such objects.
                    if (objDictByRef.TryGetValue(objectToSerialize, out currObjId))
                    {
                        if (doWriteTypeAttributes)
                        {
                            writer.WriteAttributeString("objId", currObjId.ToString());
                        }
                        writer.WriteEndElement();
                        return;
                    }
                    // The object is recorded before its members are written, so a member pointing
                    // back to it takes the branch above.
                    objDictByRef.Add(objectToSerialize, ++objId);
                    if (doWriteTypeAttributes)
                    {
                        writer.WriteAttributeString("objId", objId.ToString());
                    }
                    foreach (CustomSerializationEntry entry in GetMemberInfo(objectToSerialize, info.Type, converter))
                    {
                        // Check for list
                        if (entry.IsList)
                        {
                            Serialize(writer, converter, entry.Name, entry.Value, entry.WriteIfNull, false, true);
                        }
                        else
                        {
                            Serialize(writer, converter, entry.Name, entry.Value, entry.WriteIfNull, false, false);
                        }
                    }
                }

                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Keyed by the object itself, through its Equals and GetHashCode; a new table is set up on
        /// each public Serialize(XmlWriter) call.
        /// </summary>
        private Dictionary<object, int> objDictByRef;
        /// <summary>
        /// Maps the objId values read so far to rebuilt objects; a new table is set up on each
        /// Deserialize(XmlReader) call.
        /// </summary>
        private Dictionary<int, object> objDictById;
        private int objId;

        /// <summary>
        /// Yields the members to write. A surrogate found by SurrogateSelector comes first, then
        /// ISerializable.GetObjectData, then reflection over instance fields. Because this is an
        /// iterator, the exceptions below are raised only when Serialize starts enumerating.
        /// </summary>
        private IEnumerable<CustomSerializationEntry> GetMemberInfo(object objectToSerialize, System.Type objectToSerializeType, FormatterConverter converter)
        {
            if (objectToSerialize == null)
                yield break;

            // Check for serialization handled by ISerializationSurrogate
            ISurrogateSelector selector1 = null;
            ISerializationSurrogate surrogate = null;
            SerializationInfo info = null;

            System.Type objectType = objectToSerializeType;
            if (this.SurrogateSelector != null && (surrogate = SurrogateSelector.GetSurrogate(objectType, this.Context, out selector1)) != null)
            {
                info = new SerializationInfo(objectType, converter);
                // For primitive types the surrogate is not asked for data, so the info stays empty
                // and the element gets no children.
                if (!objectType.IsPrimitive)
                {
                    // Only populate the SerializationInfo if it's not a 'well known' type
                    surrogate.GetObjectData(objectToSerialize, info, this.Context);
                }
            }
            else if (objectToSerialize is ISerializable)
            {
                if (!objectType.IsSerializable)
                {
                    throw new SerializationException(String.Format("Type is not serializable : {0}.", objectType.FullName));
                }

                info = new SerializationInfo(objectType, converter);

                ((ISerializable)objectToSerialize).GetObjectData(info, this.Context);
            }

            if (info != null)
            {
                SerializationInfoEnumerator enumerator = info.GetEnumerator();
                while (enumerator.MoveNext())
                {
                    SerializationEntry member = enumerator.Current;
                    // SerializationInfo entries are never treated as lists and are written even
                    // when null, so the reader sees every name that was added.
                    CustomSerializationEntry entry = new CustomSerializationEntry(member.Name, member.ObjectType, true, false, member.Value);
                    yield return entry;
                }
            }
            else
            {
                if (!objectType.IsSerializable)
                {
                    throw new SerializationException(String.Format("Type is not serializable : {0}.", objectType.FullName));
                }

                // GetFields returns the type's public and non-public instance fields plus
                // inherited public ones, but not private fields declared in base classes, so those
                // are not written.
                MemberInfo[] memberInfo = objectType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);

                foreach (MemberInfo member in memberInfo)
                {
                    if (member.MemberType == MemberTypes.Field)
                    {
                        // The list test runs first, so a field whose type implements IList, arrays
                        // included, is written with isList set; a null field is left out, since
                        // writeIfNull is false.
                        if (CanSerializeAsList(member))
                        {
                            CustomSerializationEntry entry = new CustomSerializationEntry(member.Name, member.ReflectedType, false, true, GetMemberValue(objectToSerialize, member));
                            yield return entry;
                        }
                        else if (CanSerialize(member))
                        {
                            object value = GetMemberValue(objectToSerialize, member);
                            CustomSerializationEntry entry = new CustomSerializationEntry(member.Name, member.ReflectedType, false, false, value);
                            yield return entry;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// True for instance fields without NonSerializedAttribute; static or marked fields are
        /// never written, and reading one throws.
        /// </summary>
        private bool CanSerialize(MemberInfo member)
        {
            if (member.MemberType == MemberTypes.Field)
            {
                FieldInfo fieldInfo = member as FieldInfo;
                if (!fieldInfo.IsStatic)
                {
                    object[] attributes = fieldInfo.GetCustomAttributes(typeof(NonSerializedAttribute), false);
                    if (attributes.Length == 0)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// True for non-static fields without NonSerializedAttribute whose declared type implements
        /// IList, arrays included. The declared type decides, so a field typed as object that holds
        /// a list is handled as a plain object.
        /// </summary>
        private bool CanSerializeAsList(MemberInfo member)
        {
            Type fieldType = null;
            if (member.MemberType == MemberTypes.Field)
            {
                FieldInfo fieldInfo = member as FieldInfo;
                if (!fieldInfo.IsStatic)
                {
                    fieldType = fieldInfo.FieldType;
                }
            }
            
            if (fieldType != null)
            {
                object[] attributes = member.GetCustomAttributes(typeof(NonSerializedAttribute), false);
                if (attributes.Length == 0)
                {
                    bool isList = typeof(IList).IsAssignableFrom(fieldType);
                    return isList;
                }
            }

            return false;
        }
        private object GetMemberValue(object item, MemberInfo member)
        {
            switch (member.MemberType)
            {
                case MemberTypes.Field:
                    // Looks the field up again by name on the runtime type and returns null if it
                    // is not found there; any member kind other than a field throws below.
                    return item.GetType().GetField(member.Name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(item);
            }
            throw new NotSupportedException(string.Format("Member cannot be serialized. {0}", member.MemberType.ToString()));
        }

        /// <summary>
        /// Reads one element at the reader's position. It returns false without moving when no
        /// start element follows, which ends the callers' child loops; otherwise it returns true
        /// with the value, which may be null.
        /// </summary>
        private bool DeserializeObject(XmlReader reader, FormatterConverter converter, out string name, out object deserializedObject, bool isList)
        {
            ISurrogateSelector selector = null;
            ISerializationSurrogate surrogate = null;

            name = null;
            deserializedObject = null;
            if (!reader.IsStartElement())
                return false;

            name = reader.Name;

            string namespaceURI = reader.NamespaceURI;
            bool isEmptyElement = reader.IsEmptyElement;

            Type deserializedType = null;
            bool wellKnown = false;
            int currObjId = -1;

            // When the element has attributes, its type comes only from xsi:type; when it has
            // none, the element's own name and namespace are used, so an element named int in the
            // schema namespace reads as Int32.
            if (reader.HasAttributes)
            {
                string typeAttributeValue = reader.GetAttribute("type", NAMESPACE_XMLSCHEMA_INSTANCE);

                if (typeAttributeValue != null)
                {
                    // The value must be exactly prefix:name, as in xsd:int; the prefix is resolved
                    // through the namespace declarations in scope, normally those on the root
                    // element.
                    string[] typeAttributeValues = typeAttributeValue.Split(':');

                    if (typeAttributeValues.Length == 2)
                    {
                        string ns = reader.LookupNamespace(typeAttributeValues[0]);
                        if (ns != null)
                        {
                            deserializedType = ResolveType(ns, typeAttributeValues[1]);
                            if (deserializedType == null)
                            {
                                // A type attribute naming an unknown type always throws,
                                // regardless of SkipUnknownElements.
                                throw new SerializationException(string.Format("Type {0} (namespace {1}) not found", typeAttributeValues[1], ns));
                            }

                            wellKnown = ns == NAMESPACE_XMLSCHEMA;
                        }
                    }

                    if (deserializedType == null)
                    {
                        throw new SerializationException("Type attribute cannot be parsed: " + typeAttributeValue);
                    }

                    // objId is read only together with a type attribute; -1 means the element
                    // carries no id.
                    string currObjIdStr = reader.GetAttribute("objId");
                    if (currObjIdStr != null)
                    {
                        currObjId = int.Parse(currObjIdStr);
                    }
                }
            }
            else
            {
                deserializedType = ResolveType(namespaceURI, name);
                wellKnown = namespaceURI == NAMESPACE_XMLSCHEMA;
            }

            // Skipping applies only to elements without a resolved type; an empty unknown element
            // passes even when SkipUnknownElements is false.
            if (deserializedType == null && !isEmptyElement && !SkipUnknownElements)
            {
                throw new SerializationException(string.Format("No type found for element <{0}> (namespace {1})", name, namespaceURI));
            }

            // An element whose type was not resolved yields a null value.
            if (deserializedType == null)
            {
                // skip reading current object (it is of unknown type)
                reader.Skip();
            }
            else if (wellKnown || deserializedType.IsEnum)
            {
                // Enums are handled here, before the Guid test; ReadString returns the element's
                // text, so numeric values written with format D parse back.
                if (deserializedType.IsEnum)
                    deserializedObject = Enum.Parse(deserializedType, reader.ReadString());
                else
                    deserializedObject = converter.Convert(reader.ReadString(), deserializedType);
                // After ReadString an empty element is still unread, so it is consumed here;
                // non-empty ones are closed by ReadEndElement at the end.
                if (isEmptyElement)
                {
                    reader.ReadStartElement();
                }
            }
            else if (deserializedType == typeof(Guid))
            {
                // Surrounding whitespace is removed, so text made only of whitespace also becomes
                // Guid.Empty.
                string serializedValue = reader.ReadString().Trim();
                if (serializedValue.Length == 0)
                {
                    deserializedObject = Guid.Empty;
                }
                else
                {
                    deserializedObject = new Guid(serializedValue);
                }
                if (isEmptyElement)
                {
                    reader.ReadStartElement();
                }
            }
            else
            {
                // Arrays are tested first, so an array field read with isList set still takes this
                // branch.
                if (deserializedType.IsArray)
                {
                    if (CheckExistingObject(ref deserializedObject, currObjId))
                        return true;

                    if ( ! reader.HasAttributes )
                    {
                        throw new SerializationException("array properties missing");
                    }

                    // rank and every lengthN attribute must be present; if one is missing,
                    // int.Parse throws.
                    int rank = int.Parse(reader.GetAttribute("rank"));
                    int[] lengths = new int[rank];
                    int[] indices = new int[rank];

                    for (int count = 0; count < rank; count++)
                    {
                        lengths[count] = int.Parse(reader.GetAttribute("length" + count.ToString()));
                        indices[count] = 0;
                    }
                    Array array = Array.CreateInstance(deserializedType.GetElementType(), lengths);
                    deserializedObject = array;
                    // The array is recorded before its items are read.
                    SaveCurrentObj(deserializedObject, currObjId);
                    reader.ReadStartElement();

                    if (!isEmptyElement)
                    {
                        // Items are stored in the order they appear, and the indices advance like
                        // an odometer with the last dimension fastest: for lengths 2x3 the
                        // positions run (0,0), (0,1), (0,2), (1,0).
                        while (reader.IsStartElement())
                        {
                            string childName;
                            object childObject;
                            if (DeserializeObject(reader, converter, out childName, out childObject, false))
                            {
                                array.SetValue(childObject, indices);
                                for (int scounter = rank - 1; scounter >= 0; scounter--)
                                {
                                    indices[scounter]++;
                                    if (indices[scounter] < lengths[scounter])
                                    {
                                        break;
                                    }
                                    indices[scounter] = 0;
                                }
                            }
                        }
                    }
                }
                else if (this.SurrogateSelector != null && (surrogate = this.SurrogateSelector.GetSurrogate(deserializedType, Context, out selector)) != null)
                {
                    // must read start element before object creation to preserve object references !
                    reader.ReadStartElement();
                    
                    // A back-reference was written as an empty element, so after ReadStartElement
                    // nothing of it remains, and returning here leaves the reader just past it.
                    if (CheckExistingObject(ref deserializedObject, currObjId))
                        return true;
                    SerializationInfo info = DeserializeSerializationInfo(reader, converter, deserializedType);
                    // The object is created without running any constructor, and the surrogate's
                    // return value replaces it, so the surrogate decides which object is kept.
                    deserializedObject = FormatterServices.GetUninitializedObject(deserializedType);

                    deserializedObject = surrogate.SetObjectData(deserializedObject, info, Context, this.SurrogateSelector);

                    // Recorded after SetObjectData, because the surrogate's result is the object
                    // to be shared.
                    SaveCurrentObj(deserializedObject, currObjId);

                }
                else if (typeof(ISerializable).IsAssignableFrom(deserializedType))
                {
                    // must read start element before object creation to preserve object references !
                    reader.ReadStartElement();

                    if (CheckExistingObject(ref deserializedObject, currObjId))
                        return true;

                    SerializationInfo info = DeserializeSerializationInfo(reader, converter, deserializedType);

                    // Looks for the (SerializationInfo, StreamingContext) constructor, public or
                    // not; if there is none, the value stays null.
                    ConstructorInfo serConstructor = deserializedType.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new Type[] { typeof(SerializationInfo), typeof(StreamingContext) }, null);

                    if (serConstructor != null)
                    {
                        deserializedObject = serConstructor.Invoke(new Object[] { info, Context });
                    }
                    // These objects are notified only after the whole graph is read, in the order
                    // they were constructed.
                    if (deserializedObject is IDeserializationCallback)
                    {
                        DeserializationCallBackList.Add((IDeserializationCallback)deserializedObject);
                    }

                    SaveCurrentObj(deserializedObject, currObjId);
                }
                else if (!isEmptyElement || isList)
                {
                    // must read start element before object creation to preserve object references !
                    reader.ReadStartElement();

                    if (CheckExistingObject(ref deserializedObject, currObjId))
                        return true;

                    // Only a public parameterless constructor is used; otherwise the object is
                    // created without running any constructor, so field initializers do not run.
                    ConstructorInfo defaultConstructor = deserializedType.GetConstructor(Type.EmptyTypes);
                    if (defaultConstructor != null)
                    {
                        deserializedObject = defaultConstructor.Invoke(new object[] { });
                    }
                    else
                    {
                        deserializedObject = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(deserializedType);
                    }

                    // Recorded before the children are read, so back-references among them resolve
                    // to this object.
                    SaveCurrentObj(deserializedObject, currObjId);

                    // List items are read in order and appended with IList.Add; their element
                    // names are ignored.
                    if (isList)
                    {
                        if (!isEmptyElement)
                        {
                            System.Collections.IList deserializedList = deserializedObject as System.Collections.IList;

                            while (DeserializeObject(reader, converter, out System.String itemName, out Object itemObject, false))
                            {
                                deserializedList.Add(itemObject);
                            }
                        }
                    }

                    // The remaining children are matched to fields by exact element name; for a
                    // list, the item loop has already consumed all of them.
                    while (reader.IsStartElement())
                    {
                        string childName = reader.Name;
                        MemberInfo[] memberInfo = deserializedType.GetMember(childName, MemberTypes.Field, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                        if (memberInfo == null || memberInfo.Length == 0)
                        {
                            if (!SkipUnknownElements)
                            {
                                throw new SerializationException(String.Format("Serialization stream contained element: <{0}> not found in type: <{1}>", childName, deserializedType));
                            }
                            else
                            {
                                reader.Skip();
                            }
                        }
                        else if (memberInfo.Length > 1)
                        {
                            // A name that matches more than one field throws.
                            throw new SerializationException(String.Format("More than one member found for tag: <{0}> in type <{1}>", childName, deserializedType));
                        }
                        else if (CanSerializeAsList(memberInfo[0]))
                        {
                            // Is list
                            if (DeserializeObject(reader, converter, out System.String itemName, out System.Object itemObject, true))
                            {
                                switch (memberInfo[0].MemberType)
                                {
                                    case MemberTypes.Field:
                                        (memberInfo[0] as FieldInfo).SetValue(deserializedObject, itemObject);
                                        break;
                                }
                            }
                        }
                        else if (CanSerialize(memberInfo[0]))
                            // Is a regular object
                        {
                            if (DeserializeObject(reader, converter, out System.String itemName, out System.Object itemObject, false))
                            {
                                switch (memberInfo[0].MemberType)
                                {
                                    case MemberTypes.Field:
                                        (memberInfo[0] as FieldInfo).SetValue(deserializedObject, itemObject);
                                        break;
                                }
                            }
                        }
                        else
                        {
                            // Static or NonSerialized fields named in the XML throw, even when
                            // SkipUnknownElements is true.
                            throw new SerializationException(string.Format("Element {0} of type {1} cannot be deserialized", childName, deserializedType));
                        }
                    }
                }
                else
                      // empty element (object not transferred in serialization),
                      // therefore we take the current reference of the object
                {
                    // Reached by empty, non-list elements that no other branch took, such as
                    // back-references and xdn:null values. An element typed xdn:null resolves to
                    // object, carries no objId, matches nothing here and returns null.
                    reader.ReadStartElement();
                    if (isEmptyElement && CheckExistingObject(ref deserializedObject, currObjId))
                    {
                        return true;
                    }
                }

                // Any instance method named OnDeserialized that takes a StreamingContext is
                // invoked on the rebuilt object, whether or not it carries
                // OnDeserializedAttribute; the early back-reference returns never reach this.
                if (deserializedType != null)
                {
                    object[] attributes = deserializedType.GetCustomAttributes(typeof(OnDeserializedAttribute), true);
                    var onDeserialized = deserializedType.GetMethod("OnDeserialized", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance, Type.DefaultBinder, new Type[] { Type.GetType("System.Runtime.Serialization.StreamingContext") }, null);
                    if (onDeserialized != null && deserializedObject != null)
                    {
                        onDeserialized.Invoke(deserializedObject, new object[] { Context });
                    }
                }
            }
            
            // Closes non-empty elements; empty ones were already consumed by ReadStartElement.
            if ( ! isEmptyElement)
            {
                reader.ReadEndElement();
            }

            return true;
        }

        /// <summary>
        /// Ignores elements without an id; a repeated id makes Dictionary.Add throw.
        /// </summary>
        private void SaveCurrentObj(object deserializedObject, int currObjId)
        {
            if (currObjId > -1)
            {
                object objVal;
                if (objDictById.TryGetValue(currObjId, out objVal))
                {
                    objVal = null;
                }
                objDictById.Add(currObjId, deserializedObject);
            }
        }

        /// <summary>
        /// Returns true and supplies the stored object when the id was already seen during this
        /// Deserialize call; -1 never matches.
        /// </summary>
        private bool CheckExistingObject(ref object deserializedObject, int currObjId)
        {
            object value = null;
            if (currObjId > -1 && objDictById.TryGetValue(currObjId, out value))
            {
                deserializedObject = value;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reads child elements as name/value pairs until no further start element follows. Each
        /// element name becomes a SerializationInfo key, and a repeated name makes AddValue throw.
        /// </summary>
        private SerializationInfo DeserializeSerializationInfo(XmlReader reader, FormatterConverter converter, System.Type typeTodeserialize)
        {
            SerializationInfo result = new SerializationInfo(typeTodeserialize, converter);
            string name;
            object value;

            while (DeserializeObject(reader, converter, out name, out value, false))
            {
                result.AddValue(name, value);
            }

            return result;
        }

        /// <summary>
        /// Maps namespace URIs to prefixes; _infoByXml maps lower-cased name@namespace keys to type
        /// info and can hold several names for one type, while _infoByType holds the single name
        /// used for writing. All four are guarded by a lock on the class type.
        /// </summary>
        private static Dictionary<string, string> _namespaces;
        private static Dictionary<string, XmlTypeInfo> _infoByXml;
        private static Dictionary<System.Type, XmlTypeInfo> _infoByType;
        private static List<Assembly> _assembliesRegistered;

        private static void RegisterPrimitiveTypes()
        {
            // The three namespaces are added first, so every schema type reuses the xsd prefix and
            // no ns prefix is generated.
            _namespaces.Add(NAMESPACE_XMLSCHEMA, NAMESPACE_XMLSCHEMA_PREFIX);
            _namespaces.Add(NAMESPACE_XMLSCHEMA_INSTANCE, NAMESPACE_XMLSCHEMA_INSTANCE_PREFIX);
            _namespaces.Add(NAMESPACE_DOTNET_TYPE, NAMESPACE_DOTNET_TYPE_PREFIX);

            // Instances created without adding them to _infoByType register names for reading
            // only: anyURI, language, normalizedString and token read as String, and date and time
            // read as DateTime.
            new XmlTypeInfo(typeof(System.String), NAMESPACE_XMLSCHEMA, "anyURI");
            _infoByType.Add(typeof(System.SByte), new XmlTypeInfo(typeof(System.SByte), NAMESPACE_XMLSCHEMA, "byte"));
            _infoByType.Add(typeof(System.Boolean), new XmlTypeInfo(typeof(System.Boolean), NAMESPACE_XMLSCHEMA, "boolean"));
            new XmlTypeInfo(typeof(System.DateTime), NAMESPACE_XMLSCHEMA, "date");
            _infoByType.Add(typeof(System.DateTime), new XmlTypeInfo(typeof(System.DateTime), NAMESPACE_XMLSCHEMA, "dateTime"));
            _infoByType.Add(typeof(System.Decimal), new XmlTypeInfo(typeof(System.Decimal), NAMESPACE_XMLSCHEMA, "decimal"));
            _infoByType.Add(typeof(System.Double), new XmlTypeInfo(typeof(System.Double), NAMESPACE_XMLSCHEMA, "double"));
            _infoByType.Add(typeof(System.Single), new XmlTypeInfo(typeof(System.Single), NAMESPACE_XMLSCHEMA, "float"));
            _infoByType.Add(typeof(System.Int32), new XmlTypeInfo(typeof(System.Int32), NAMESPACE_XMLSCHEMA, "int"));
            new XmlTypeInfo(typeof(System.String), NAMESPACE_XMLSCHEMA, "language");
            _infoByType.Add(typeof(System.Int64), new XmlTypeInfo(typeof(System.Int64), NAMESPACE_XMLSCHEMA, "long"));
            new XmlTypeInfo(typeof(System.String), NAMESPACE_XMLSCHEMA, "normalizedString");
            _infoByType.Add(typeof(System.Int16), new XmlTypeInfo(typeof(System.Int16), NAMESPACE_XMLSCHEMA, "short"));
            _infoByType.Add(typeof(System.String), new XmlTypeInfo(typeof(System.String), NAMESPACE_XMLSCHEMA, "string"));
            new XmlTypeInfo(typeof(System.DateTime), NAMESPACE_XMLSCHEMA, "time");
            new XmlTypeInfo(typeof(System.String), NAMESPACE_XMLSCHEMA, "token");
            _infoByType.Add(typeof(System.Byte), new XmlTypeInfo(typeof(System.Byte), NAMESPACE_XMLSCHEMA, "unsignedByte"));
            _infoByType.Add(typeof(System.UInt32), new XmlTypeInfo(typeof(System.UInt32), NAMESPACE_XMLSCHEMA, "unsignedInt"));
            _infoByType.Add(typeof(System.UInt64), new XmlTypeInfo(typeof(System.UInt64), NAMESPACE_XMLSCHEMA, "unsignedLong"));
            _infoByType.Add(typeof(System.UInt16), new XmlTypeInfo(typeof(System.UInt16), NAMESPACE_XMLSCHEMA, "unsignedShort"));
        }

        /// <summary>
        /// Maps only types that carry XmlTypeAttribute directly (inherit is false), named by
        /// TypeName or else by the class name. A missing Namespace makes the XmlTypeInfo
        /// constructor throw, and registering the same type or XML name twice throws from Add.
        /// </summary>
        private static void RegisterType(System.Type type)
        {
            object[] atts = type.GetCustomAttributes(typeof(XmlTypeAttribute), false);
            if (atts.Length != 0)
            {
                XmlTypeAttribute att = atts[0] as XmlTypeAttribute;
                string typeName = type.Name;
                if (att.TypeName != null && att.TypeName.Length > 0)
                {
                    typeName = att.TypeName;
                }
                lock (typeof(XmlFormatterGenerics))
                {
                    _infoByType.Add(type, new XmlTypeInfo(type, att.Namespace, typeName));
                }
            }
        }

        /// <summary>
        /// Caches per instance through the four-argument constructor, so it adds nothing to the
        /// static tables; ToXmlType always supplies a namespace, so prefix and namespace are always
        /// set.
        /// </summary>
        private XmlTypeInfo GetXmlType(System.Type type)
        {
            XmlTypeInfo info;

            if (_usedTypes != null)
            {
                if (_usedTypes.TryGetValue(type, out info))
                {
                    return info;
                }
            }
            else
            {
                _usedTypes = new Dictionary<System.Type, XmlTypeInfo>();
            }

            // Ok, type does not exist in our hashtable, look it up

            string xmlPrefix;
            string xmlNamespace;
            string xmlType;

            ToXmlType(type, out xmlPrefix, out xmlNamespace, out xmlType);

            info = new XmlTypeInfo(type, xmlPrefix, xmlNamespace, xmlType);

            _usedTypes.Add(type, info);
            return info;
        }

        /// <summary>
        /// Checks the cache, then Binder. Types that ESerializationBinder.IsAllowed rejects are
        /// stored and returned as null, like unknown types. Null results are cached too, so a
        /// failed lookup is not retried until Binder changes.
        /// </summary>
        private Type ResolveType(string xmlNamespace, string xmlType)
        {
            Type result;

            if ( _resolvedTypes != null)
            {
                if (_resolvedTypes.TryGetValue((xmlType + "@" + xmlNamespace).ToLower(), out result))
                {
                    return result;
                }
            }
            else
            {
                _resolvedTypes = new Dictionary<string, Type>();
            }

            result = Binder.BindToType(xmlNamespace, xmlType);
            if (result != null && !ESerializationBinder.IsAllowed(result))
            {
                result = null;
            }

            _resolvedTypes.Add((xmlType + "@" + xmlNamespace).ToLower(), result);

            return result;
        }

    }

}
