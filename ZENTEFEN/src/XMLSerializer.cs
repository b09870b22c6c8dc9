/*
 * Converts object graphs to and from an XmlDocument by reflection, with string and file wrappers
 * around the static Serialize and Deserialize entry points. Each entry point creates its own
 * XMLSerializer, whose dictionaries hold the state for that single pass. When writing, every
 * reference object other than a string gets an obj_id the first time it is met, and each later
 * meeting becomes a ref_id node, so shared and cyclic references survive. When reading,
 * deserialDict maps those ids back to the rebuilt instances. Enums, value types and strings become
 * text nodes; arrays, IList and IDictionary become lists of child elements; every other object is
 * written field by field. OnDeserializing methods run as each list, dictionary or plain object is
 * constructed, and OnDeserialized methods run only after the whole tree is built.
 */
using System;
using System.Xml;
using System.IO;
using System.Collections.Generic;
using System.Windows.Forms;
using Array = System.Array;
using NonSerializedAttribute = System.NonSerializedAttribute;
using System.Collections;
using System.Reflection;
using System.Linq;
using System.Text;


namespace ZENTEFEN
{
    /// <summary>
    /// The public static methods never reuse an instance: each Serialize or Deserialize call builds
    /// a fresh one, so ids and handler caches start empty every time.
    /// </summary>
    public class XMLSerializer
    {
        /// <summary>
        /// Target document for the writing methods, which create every node and attribute through
        /// it; only the static Serialize sets it, so SerializeObject and AddAttribute need it set
        /// first.
        /// </summary>
        protected XmlDocument xmlDoc;
        /// <summary>
        /// Maps each reference object already written to its obj_id. The reference comparer means
        /// two distinct objects that compare Equal still get separate nodes.
        /// </summary>
        protected Dictionary<object, int> serialDict;
        /// <summary>
        /// Maps obj_id values read from the document to the objects built for them, so later ref_id
        /// nodes resolve to the very same instance.
        /// </summary>
        protected Dictionary<int, object> deserialDict;
        /// <summary>
        /// Per-type cache of OnDeserialized methods; a cached null means the type was scanned and
        /// has none.
        /// </summary>
        internal Dictionary<Type, List<MethodInfo>> deserializedHandlers;
        /// <summary>
        /// Per-type cache of OnDeserializing methods, with the same null convention as
        /// deserializedHandlers.
        /// </summary>
        internal Dictionary<Type, List<MethodInfo>> deserializingHandlers;
        /// <summary>
        /// Objects registered with an obj_id during reading, in creation order; Deserialize calls
        /// their OnDeserialized methods once the full graph exists.
        /// </summary>
        internal List<object> callDeserializedHandlerList;

        /// <summary>
        /// Next obj_id to hand out. It starts at 1 and rises by one for each registered object, so
        /// ids are unique within one document.
        /// </summary>
        protected int uniqueID = 1;
        /// <summary>
        /// Equality for serialDict: == on two object-typed parameters compares references and calls
        /// no overloaded operator. The new modifier hides the inherited static
        /// object.Equals(object, object) while still implementing the interface method.
        /// </summary>
        private class ObjReferenceComparer : IEqualityComparer<object>
        {
            public int GetHashCode(object obj)
            { return obj.GetHashCode(); }
            public new bool Equals(object obj1, object obj2)
            {
                return obj1 == obj2;
            }
        }
        /// <summary>
        /// Only serialDict needs the reference comparer; the other dictionaries are keyed by int or
        /// Type.
        /// </summary>
        public XMLSerializer()
        {
            this.serialDict = new Dictionary<object, int>(new ObjReferenceComparer());
            this.deserialDict = new Dictionary<int, object>();
            this.deserializedHandlers = new Dictionary<Type, List<MethodInfo>>();
            this.deserializingHandlers = new Dictionary<Type, List<MethodInfo>>();
            this.callDeserializedHandlerList = new List<object>();
        }

        /// <summary>
        /// LoadXml throws XmlException on malformed text before any object is created.
        /// </summary>
        public static object DeserializeFromString(string xmlStr)
        {
            XmlDocument xmlDoc = new XmlDocument();
            xmlDoc.LoadXml(xmlStr);
            return XMLSerializer.Deserialize(xmlDoc);
        }

        /// <summary>
        /// The document is built fully in memory first, then written out as text.
        /// </summary>
        public static string SerializeToString(object obj)
        {
            XmlDocument xmlDoc = XMLSerializer.Serialize(obj);

            using (StringWriter sw = new StringWriter())
            {
                using (XmlWriter xw = XmlWriter.Create(sw))
                {
                    xmlDoc.WriteTo(xw);
                    // The writer buffers its output, so it is flushed before the StringWriter's
                    // builder is read.
                    xw.Flush();

                    return sw.GetStringBuilder().ToString();
                }
            }
        }

        /// <summary>
        /// remove all the strings like ", Version=7.35.59.4, Culture=neutral, PublicKeyToken=null"
        /// There may be multi-way string, so use recursion method
        /// </summary>
        /// <param name="old"></param>
        /// <returns></returns>
        public static string RemoveVersionString(string old)
        {
            // With no assembly details left, the recursion ends and the text comes back unchanged.
            int start = old.IndexOf(", Version=");
            if(start < 0)
            { return old; }

            // The token is searched only after the version, so it belongs to the same assembly
            // name.
            int keypos = old.IndexOf("PublicKeyToken=", start);
            if(keypos < 0)
            { return old; }
            // 15 is the length of "PublicKeyToken=", so keypos now points at the token value.
            keypos += 15; //start after "PublicKeyToken="
            int end = keypos;
            // The token value ends at the first character that is not a letter or digit, such as
            // ',' or ']'.
            for(; end < old.Length; end++)
            {
                if(!Char.IsLetterOrDigit(old, end))
                { break; }
            }//end for (; end < old.Length; end++)
            int next = (end < old.Length? end: -1); 
            // If the token runs to the end, everything from start is dropped; otherwise the text
            // after the token is kept. For example, "A.B, Lib, Version=…, Culture=neutral,
            // PublicKeyToken=null" becomes "A.B, Lib".
            string newStr = (next < 0? old.Substring(0,start) : old.Substring(0, start) + old.Substring(next));
            // A generic name holds one such block per type argument plus its own. In "List`1[[A.B,
            // Lib, Version=…, PublicKeyToken=null]], mscorlib, Version=…, PublicKeyToken=…", the
            // first call removes the inner block and keeps "]]", and the next call removes the
            // outer one.
            return RemoveVersionString(newStr);
        }//end RemoveVersionString

        
        public static XmlDocument Serialize(object rootObj)
        {
            XMLSerializer serializer = new XMLSerializer();
            serializer.xmlDoc = new XmlDocument();
            // The root is passed with no name, so its element is named after its type.
            serializer.SerializeObject(serializer.xmlDoc, rootObj, null, null);
            return serializer.xmlDoc;                
        }

        /// <summary>
        /// currName is the element name to use, or null to derive it from the type. elementName
        /// names child items of collections. typeToAdd, when given, forces a type attribute on a
        /// value-type node.
        /// </summary>
        protected XmlElement SerializeObject(XmlNode parentNode, object currObj, string currName, string elementName, Type typeToAdd = null)
        {
            XmlElement newNode = null;
            if(currObj == null)
            {
                // A null becomes an empty-valued node marked isNull="true". DeserializeObject
                // checks this attribute before anything else and returns null.
                newNode = XmlHelper.AddNode(this.xmlDoc, parentNode, string.IsNullOrEmpty(currName) ? "nullobject" : currName);
                this.AddAttribute(newNode, "isNull", "true");
                return newNode;
            }

            Type objType = currObj.GetType();

            string nodeName = string.IsNullOrEmpty(currName) ? objType.Name : currName;
            // A generic type name such as "List`1" becomes "List1", because CleanupNodeName drops
            // the backquote.
            nodeName = this.CleanupNodeName(nodeName);
        
            // inherit is false, so only an XmlSerialAttribute declared on the runtime type itself
            // renames the node.
            XmlSerialAttribute[] attrsXmlSerial = (XmlSerialAttribute[])objType.GetCustomAttributes(typeof(XmlSerialAttribute), false);
            if(attrsXmlSerial.Length > 0)
            {
                XmlSerialAttribute xmlSerial = attrsXmlSerial[0] as XmlSerialAttribute;
                nodeName = xmlSerial.name;
            }//end if(attrsXmlSerial.Length > 0)
            if(string.IsNullOrEmpty(elementName))
            {
                // The default "element" matches the default fieldNodeName used on both the writing
                // and the reading side.
                elementName = "element";
            }

            if(objType.IsEnum)
            {
                // Enums always carry a type attribute, because the enum branch of
                // DeserializeObject reads the enum type from it again.
                newNode = XmlHelper.AddNode(this.xmlDoc, parentNode, nodeName, currObj);
                AddTypeAttribute(newNode, objType);
            }
            else if(objType.IsValueType || objType == typeof(string))
            {
                try
                {
                    // Value types and strings get a type attribute only when typeToAdd is passed;
                    // otherwise the reader must know the type from the declared field type or
                    // generic argument.
                    newNode = XmlHelper.AddNode(this.xmlDoc, parentNode, nodeName, currObj);
                    if (typeToAdd != null)
                        AddTypeAttribute(newNode, typeToAdd);
                }//end try
                catch (Exception)
                { throw; }
            }//end else if(objType.IsValueType)
            else
            {
                int refId;
                // A repeat visit writes only an empty node with ref_id and no type. Ids are
                // registered when a node is first created, before its children, so a cycle back to
                // an ancestor also ends here instead of recursing forever.
                bool added = serialDict.TryGetValue(currObj, out refId);
                if(added)
                {
                    // an object that has already been added for serialization
                    newNode = XmlHelper.AddNode(this.xmlDoc, parentNode, nodeName);
                    this.AddAttribute(newNode, "ref_id", refId.ToString());
                }//end if(added)
                else if(objType.IsArray)
                {
                    // Arrays are tested before IList, which they also implement, so that their
                    // rank and lengths are recorded.
                    System.Type elementType = objType.GetElementType();
                    int rank = objType.GetArrayRank();
                    Array objArray = (Array)currObj;

                    newNode = XmlHelper.AddNode(this.xmlDoc, parentNode, nodeName);
                    this.AddTypeAttribute(newNode, objType);
                    this.AddToSerialDict(currObj, newNode);
                    // For example, an int[2,3] gets rank="2", length0="2" and length1="3".
                    this.AddAttribute(newNode, "rank", rank.ToString());
                    for (int i = 0; i < objArray.Rank; i++)
                    {
                        this.AddAttribute(newNode, "length" + i.ToString(), objArray.GetLength(i).ToString());
                    }//end for(int i=0;i<objArray.Rank;i++)

                    // foreach walks a multi-dimensional array with the last index changing
                    // fastest, which is the same order IncreaseArrayPos uses when reading back.
                    foreach(object currElement in objArray)
                    { 
                        this.SerializeObject(newNode, currElement, elementName, null);
                    }//end foreach(object currElement in objArray)
                }//end else if(objType.IsArray)
                else if(objType.GetInterface("System.Collections.IList") != null)
                {
                    // Items are written in index order, each under elementName; the list's own
                    // fields are not written.
                    newNode = XmlHelper.AddNode(this.xmlDoc, parentNode, nodeName);
                    this.AddTypeAttribute(newNode, objType);
                    this.AddToSerialDict(currObj, newNode);

                    IList currList = currObj as IList;
                    for(int i = 0; i < currList.Count; i++)
                    {
                        this.SerializeObject(newNode, currList[i], elementName, null);
                    }
                }//end else if(objType.GetInterface("System.Collections.IList") != null)
                else if(objType.GetInterface("System.Collections.IDictionary") != null)
                {
                    // Each entry becomes an elementName node with "key" and "value" children; the
                    // reader looks them up by exactly those names.
                    newNode = XmlHelper.AddNode(this.xmlDoc, parentNode, nodeName);
                    this.AddTypeAttribute(newNode, objType);
                    this.AddToSerialDict(currObj, newNode);

                    IDictionary currDict = currObj as IDictionary;
                    foreach(object currDictKey in currDict.Keys)
                    {
                        XmlElement newElementNode = XmlHelper.AddNode(this.xmlDoc, newNode, elementName);
                        this.AddTypeAttribute(newNode, objType);
                        object currDictValue = currDict[currDictKey];
                        this.SerializeObject(newElementNode, currDictKey, "key", null);
                        this.SerializeObject(newElementNode, currDictValue, "value", null);
                    }//end foreach(object currDictKey in currDict)
                }//end else if(objType.GetInterface("System.Collections.IDictionary") != null)
                else
                {
                    // The id is registered before the fields are written, so a field pointing back
                    // to this object becomes a ref_id.
                    newNode = XmlHelper.AddNode(this.xmlDoc, parentNode, nodeName);
                    this.AddTypeAttribute(newNode, objType);
                    this.AddToSerialDict(currObj, newNode);

                    // Both public and non-public instance fields are taken; the reading side uses
                    // the same flags.
                    BindingFlags bf = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField;
                    FieldInfo[] fieldInfos = objType.GetFields(bf);
                    foreach (FieldInfo fieldInfo in fieldInfos)
                    {
                        // Fields marked NonSerialized are skipped here and again when reading, so
                        // they keep whatever value construction gave them.
                        NonSerializedAttribute[] attrsNotSer = (NonSerializedAttribute[])fieldInfo.GetCustomAttributes(typeof(NonSerializedAttribute), false);
                        if (attrsNotSer.Length > 0)
                            continue;

                        string fieldName = fieldInfo.Name;
                        string fieldNodeName = "element";
                        // XmlSerialAttribute can rename the field node, rename its child items,
                        // store a byte array as Base64, or request a type attribute.
                        attrsXmlSerial = (XmlSerialAttribute[])fieldInfo.GetCustomAttributes(typeof(XmlSerialAttribute), false);
                        bool asBase64 = false;
                        bool addTypeName = false;
                        if (attrsXmlSerial.Length > 0)
                        {
                            XmlSerialAttribute attr = attrsXmlSerial[0] as XmlSerialAttribute;
                            fieldName = attr.name;
                            if (!string.IsNullOrEmpty(attr.elementName))
                                fieldNodeName = attr.elementName;
                            asBase64 = attr.asBase64;
                            addTypeName = attr.addTypeName;
                        }//end if(attrsXmlSerial.Length > 0)
                        // Only fields declared exactly as EventHandler are left out by this test.
                        if (fieldInfo.FieldType == typeof(EventHandler))
                            continue;

                        object fieldValue = fieldInfo.GetValue(currObj);
                        if (asBase64 && fieldInfo.FieldType.IsArray && fieldInfo.FieldType.GetElementType() == typeof(Byte))
                        {
                            // A null array is written as empty text. Reading turns empty text back
                            // into null, and an empty array also yields empty text.
                            object inhalt = (fieldValue != null) ? Convert.ToBase64String((Byte[])fieldValue) : "";
                            XmlHelper.AddNode(this.xmlDoc, newNode, fieldName, inhalt);
                        }//end if(asBase64 && fieldInfo.FieldType.IsArray && fieldInfo.FieldType.GetElementType() == typeof(Byte))
                        else
                        {
                            // With addTypeName, the runtime type is passed so that a boxed value
                            // in an object-typed field gets a type attribute; a null value passes
                            // null through ?.
                            this.SerializeObject(newNode, fieldValue, fieldName, fieldNodeName, addTypeName ? fieldValue?.GetType() : null);
                        }//end else
                    }//end foreach(FieldInfo fieldInfo in fieldInfos)
                }//end else

            }//end else if(objType.IsValueType)

            return newNode;
        }//end SerializeObject
      

        /// <summary>
        /// Keeps letters, digits, '_', '-' and '.', and drops every other character; for example,
        /// "Dictionary`2" becomes "Dictionary2".
        /// </summary>
        private string CleanupNodeName(string currNodeName)
        {
            StringBuilder removeSb = new StringBuilder();
            string removeChars = currNodeName;
            for (int i = 0; i < removeChars.Length; i++)
            {
                char currChar = removeChars[i];
                if (!(!Char.IsLetterOrDigit(currChar)
                && currChar != '_'
                && currChar != '-')
                || currChar == '.')
                {
                    removeSb.Append(currChar);
                }
            }//end for (int i = 0; i < removeChars.Length; i++)
            return removeSb.ToString();
        }//end CleanupNodeName

        private void AddToSerialDict(object currObj, XmlElement xmlNode)
        {
            // Dictionary.Add throws if the object is already present, so callers reach this only
            // after serialDict.TryGetValue has missed.
            this.AddAttribute(xmlNode, "obj_id", this.uniqueID.ToString());
            this.serialDict.Add(currObj, this.uniqueID);
            this.uniqueID++;
        }

        private void AddTypeAttribute(XmlElement xmlNode, Type currType)
        {
            // The version, culture and token are stripped, so the attribute holds only type and
            // assembly names for Type.GetType to resolve.
            this.AddAttribute(xmlNode, "type", RemoveVersionString(currType.AssemblyQualifiedName));
        }

        private void AddAttribute(XmlElement xmlNode, string name, string value)
        {
            XmlNode attribute = this.xmlDoc.CreateAttribute(name);
            attribute.InnerText = value;
            // SetNamedItem replaces any attribute of the same name, so adding "type" twice still
            // leaves one attribute.
            xmlNode.Attributes.SetNamedItem(attribute);
        }

        public static object DeserializeFile(string path)
        {
            // A missing file raises EBaseException; parse errors from Load pass through unchanged.
            if (!File.Exists(path))
                throw new EBaseException("file:" + path + " can not be found");

            XmlDocument xmlDoc = new XmlDocument();
            try
            {
                xmlDoc.Load(path);
            }//end try
            catch (Exception)
            {
                throw;
            }//end catch
            return XMLSerializer.Deserialize(xmlDoc);
        }

        public static void SerializeFile(string path, object obj)
        {
            XmlDocument xmlDoc = XMLSerializer.Serialize(obj);
            try
            {
                // Save creates or overwrites the file; IO errors pass through unchanged.
                xmlDoc.Save(path);
            }
            catch (Exception)
            {
                throw;
            }
        }
        
        public static object Deserialize(XmlDocument xmlDoc)
        {            
            XMLSerializer serializer = new XMLSerializer();
            // If the document starts with an XML declaration and has another child, that second
            // child is the root; otherwise the first child is.
            XmlNode rootNode = (xmlDoc.ChildNodes.Count > 1 && xmlDoc.ChildNodes[0] is XmlDeclaration)?
                xmlDoc.ChildNodes[1]: xmlDoc.FirstChild;
            object rootObj = serializer.DeserializeObject(rootNode, null, null);
            // OnDeserialized methods run only now, so they see every field filled, including
            // references to objects that appear later in the document.
            foreach(object callHandlerObj in serializer.callDeserializedHandlerList)
            {
                serializer.CallOnDeserializedHandler(callHandlerObj);
            }
            return rootObj;
        }//end Deserialize

        /// <summary>
        /// currType is the declared type from the caller (field type, generic argument or array
        /// element type), or null at the root. A type attribute, when present, overrides it.
        /// </summary>
        protected object DeserializeObject(XmlNode xmlNode, Type currType, string elementName)
        {
            if(GetAttribute(xmlNode, "isNull") == "true")
            {
                return null;
            }
            string typeValue = GetAttribute(xmlNode, "type");
            bool foundTypeAttr = false;
            if(!string.IsNullOrEmpty(typeValue))
            { 
                // A resolved type must pass ESerializationBinder.IsAllowed. A name that does not
                // resolve leaves currType null rather than falling back to the declared type.
                currType = System.Type.GetType(typeValue);
                if(currType != null && !ZENTEFEN.PDM.ESerializationBinder.IsAllowed(currType))
                { throw new EBaseException("DeserializeObject: type not allowed: " + typeValue); }
                foundTypeAttr = true;
            }
            // With no type known, only a ref_id node can be read. A repeated item in a non-generic
            // list is one example, since its declared element type is null.
            if(currType == null)
            {
                // an object already read is referenced without its type (as an item of a non-generic list)
                int refId;
                if(GetIntAttribute(xmlNode, "ref_id", out refId))
                { return this.GetReferencedObject(refId); }
                throw new EBaseException("DeserializeObject: type missing");
            }

            object newObj = null;
            if(currType.IsEnum)
            {
                string enumStrVal = XmlHelper.GetStringValue(xmlNode);
                string enumTypeStr = GetAttribute(xmlNode, "type");
                System.Type enumType = System.Type.GetType(enumTypeStr);
                // The enum text is parsed case-sensitively against the type named in the
                // attribute.
                newObj = System.Enum.Parse(enumType, enumStrVal, false);
            }//end if(currType.IsEnum)
            else if(currType.IsValueType || currType == typeof(string))
            {
                // Value types and strings are converted from the node text using the resolved
                // type.
                newObj = XmlHelper.GetValue(xmlNode, currType);
            }//end else if(currType.IsValueType)
            else
            {
                int objId;
                int refId;
                bool hasObjId = GetIntAttribute(xmlNode, "obj_id", out objId);
                bool hasRefId = GetIntAttribute(xmlNode, "ref_id", out refId);
                // A ref_id yields the instance built earlier. Every branch below registers its new
                // object before reading its children, so back-references resolve.
                if(hasRefId)
                { 
                    newObj = this.GetReferencedObject(refId);
                }//end if(hasRefId)
                else if(currType.IsArray)
                {
                    System.Type elementType = currType.GetElementType();
                    int rank = 0;
                    // Missing or unparsable rank or lengthN attributes raise EBaseException.
                    if(!GetIntAttribute(xmlNode, "rank", out rank))
                    { throw new EBaseException("rank missing"); }
                    int[] dimensions = new int[rank];
                    int[] pos = new int[rank];
                    for(int i = 0; i < rank; i++)
                    {
                        int length = 0;
                        if(!GetIntAttribute(xmlNode, "length" + i.ToString(), out length))
                        { throw new EBaseException("length" + i.ToString() + " missing"); }
                        dimensions[i] = length;
                        pos[i] = 0;
                    }//end for(int i = 0; i < rank; i++)

                    Array newArray = Array.CreateInstance(elementType, dimensions);
                    newObj = newArray;
                    // The array is registered before its elements are read, so an element
                    // referring back to it resolves.
                    this.AddToDeserialDict(newObj, objId, hasObjId);
                    
                    // Children are stored at pos, which starts at all zeros. With lengths 2 and 3,
                    // they fill [0,0], [0,1], [0,2], [1,0], [1,1], [1,2].
                    XmlNodeList nodeList = XmlHelper.SelectNodes(xmlNode, elementName, true);
                    foreach(XmlNode childNode in nodeList)
                    { 
                        object arrayElement = this.DeserializeObject(childNode, elementType, elementName);

                        newArray.SetValue(arrayElement, pos);
                        // Reading stops after the last slot, so child nodes beyond the array's
                        // size are ignored.
                        if(!this.IncreaseArrayPos(rank - 1, dimensions, pos))
                        { break; }
                    }//end foreach(XmlNode childNode in nodeList)
                }//end else if(currType.IsArray)
                else if(currType.GetInterface("System.Collections.IList") != null)
                {
                    // CreateInstance also runs OnDeserializing handlers, before any item is added.
                    IList ilObj = (IList)this.CreateInstance(currType);
                    newObj = ilObj;

                    this.AddToDeserialDict(newObj, objId, hasObjId);

                    XmlNodeList nodeList = XmlHelper.SelectNodes(xmlNode, elementName, true);
                    Type elementType = null;
                    // For a generic list, the first type argument gives each item's declared type.
                    // A non-generic list leaves it null, so every item needs its own type
                    // attribute or a ref_id.
                    if(currType.IsGenericType)
                    {
                        elementType = currType.GetGenericArguments()[0];
                    }
                    foreach(XmlNode childNode in nodeList)
                    {
                        object childObj = this.DeserializeObject(childNode, elementType, elementName);
                        try
                        {
                            ilObj.Add(childObj);
                        }//end try
                        catch(Exception)
                        { throw; }
                    }//end foreach(XmlNode childNode in nodeList)
                }//end else if(currType.GetInterface("System.Collections.IList") != null)
                else if(currType.GetInterface("System.Collections.IDictionary") != null)
                {
                    IDictionary idictObj = (IDictionary)this.CreateInstance(currType);
                    newObj = idictObj;
                    this.AddToDeserialDict(newObj, objId, hasObjId);

                    XmlNodeList nodeList = XmlHelper.SelectNodes(xmlNode, elementName, true);
                    Type keyElementType = null;
                    Type valueElementType = null;
                    if(currType.IsGenericType)
                    {
                        // For a generic dictionary, keys and values take their declared types from
                        // the two type arguments.
                        keyElementType = currType.GetGenericArguments()[0];
                        valueElementType = currType.GetGenericArguments()[1];
                    }
                    foreach(XmlNode childNode in nodeList)
                    {
                        XmlNode keyNode = XmlHelper.SelectSingleNode(childNode, "key", false);
                        XmlNode valueNode = XmlHelper.SelectSingleNode(childNode, "value", false);
                        object keyObj = this.DeserializeObject(keyNode, keyElementType, null);
                        object valueObj = this.DeserializeObject(valueNode, valueElementType, null);

                        // IDictionary.Add throws on a duplicate key.
                        idictObj.Add(keyObj, valueObj);
                    }//end foreach(XmlNode childNode in nodeList)
                }//end else if(currType.GetInterface("System.Collections.IDictionary") != null)
                else
                {
                    // A plain object always needs its type attribute; the declared field type
                    // alone is not used to build it.
                    if(!foundTypeAttr && string.IsNullOrEmpty(typeValue))
                    { throw new EBaseException("DeserializeObject: type missing"); }
                    currType = System.Type.GetType(typeValue);

                    newObj = this.CreateInstance(currType);
                    // The object is registered before its fields are read, so a field pointing
                    // back to it resolves to this instance.
                    this.AddToDeserialDict(newObj, objId, hasObjId);

                    BindingFlags bf = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField;
                    FieldInfo[] fields = currType.GetFields(bf);
                    foreach (FieldInfo fieldInfo in fields)
                    {
                        object[] attrsNotSer = fieldInfo.GetCustomAttributes(typeof(NonSerializedAttribute), false);
                        if (attrsNotSer.Length > 0)
                            continue;
                        string fieldName = fieldInfo.Name;
                        string fieldNodeName = "element";
                        // Reading honours the name, elementName and asBase64 settings. addTypeName
                        // needs no counterpart here, because a type attribute is read whenever one
                        // is present.
                        attrsNotSer = fieldInfo.GetCustomAttributes(typeof(XmlSerialAttribute), false);
                        bool asBase64 = false;
                        if (attrsNotSer.Length > 0)
                        {
                            XmlSerialAttribute attr = attrsNotSer[0] as XmlSerialAttribute;
                            fieldName = attr.name;
                            if (!string.IsNullOrEmpty(attr.elementName))
                                fieldNodeName = attr.elementName;
                            asBase64 = attr.asBase64;
                        }//end if(attrsNotSer.Length > 0)
                        // Only fields whose node exists are assigned. The rest keep the
                        // constructor's value, or the default value if the object was created
                        // uninitialized.
                        if (XmlHelper.NodeExists(xmlNode, fieldName))
                        {
                            XmlNode fieldNode = XmlHelper.SelectSingleNode(xmlNode, fieldName, false);
                            Type currFieldType = fieldInfo.FieldType;
                            object fieldObj = null;
                            if (asBase64 && currFieldType.IsArray && currFieldType.GetElementType() == typeof(Byte))
                            {
                                string inhalt = (string)XmlHelper.GetValue(fieldNode, typeof(string));
                                // Empty text becomes null, mirroring how writing stores a null
                                // byte array.
                                fieldObj = string.IsNullOrEmpty(inhalt) ? null : Convert.FromBase64String(inhalt);
                            }//end if(asBase64 && currFieldType.IsArray && currFieldType.GetElementType() == typeof(Byte))
                            else
                            {
                                // The field's declared type serves as the fallback type, and
                                // fieldNodeName names any child items.
                                fieldObj = this.DeserializeObject(fieldNode, currFieldType, fieldNodeName);
                            }//end if(asBase64)
                            fieldInfo.SetValue(newObj, fieldObj);
                        }//end if(XmlHelper.NodeExists(xmlNode, fieldName))
                    }//end foreach(FieldInfo fieldInfo in fields)
                }//end else (object does not implement IList, IDictionary or is an array)
            }//end else if(currType.IsValueType)
            return newObj;
        }//end DeserializeObject

        private object GetReferencedObject(int refId)
        {
            object refObj;
            // An unknown id raises EBaseException, for example when a ref_id node comes before the
            // node carrying its obj_id.
            if(!this.deserialDict.TryGetValue(refId, out refObj))
            {
                throw new EBaseException("unable to find object with ref_id:" + refId.ToString());
            }
            return refObj;
        }

        private void AddToDeserialDict(object currObj, int objId, bool hasObjId)
        {
            // Objects without an obj_id can neither be referenced nor receive OnDeserialized
            // calls. Dictionary.Add throws if an obj_id repeats.
            if(hasObjId)
            {
                this.deserialDict.Add(objId, currObj);
                this.callDeserializedHandlerList.Add(currObj);
            }
        }//end AddToDeserialDict


        private object CreateInstance(System.Type currType)
        {
            object newObj = null;
            try
            {
                // The parameterless constructor is tried first. If it fails,
                // GetUninitializedObject builds the object without running any constructor or
                // field initializer.
                newObj = System.Activator.CreateInstance(currType);
            } catch (Exception)
            {
                try
                {
                    newObj = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(currType);
                }catch(Exception)
                {
                    throw new EBaseException("object can not be created, type:" + currType.AssemblyQualifiedName);
                }
            }//end catch
            // OnDeserializing handlers run on the fresh object before registration and before any
            // field or item is assigned.
            this.CallOnDeserializingHandler(newObj);

            return newObj;
        }//end CreateInstance


        /// <summary>
        /// Advances a multi-dimensional index like an odometer. It increments the last dimension
        /// and, on overflow, resets it to 0 and carries into the one before. With dims [2,3], pos
        /// [0,2] becomes [1,0] and returns true; pos [1,2] becomes [0,0] and returns false.
        /// </summary>
        private bool IncreaseArrayPos(int currRank, int[] dimensions, int[] pos)
        {
            if(currRank < 0)
            {
                return false;
            }
            pos[currRank]++;
            if(pos[currRank] < dimensions[currRank])
            {
                return true;
            }
            else
            {
                pos[currRank] = 0;
                return this.IncreaseArrayPos(currRank - 1, dimensions, pos);
            }
        }//end IncreaseArrayPos
      

        private static bool GetIntAttribute(XmlNode xmlNode, string name, out int num)
        {
            // Both a missing attribute and an unparsable one, such as text or a value beyond
            // Int32, give false with num set to 0.
            num = 0;
            string attrVal = XMLSerializer.GetAttribute(xmlNode, name);
            if(attrVal != null)
            {
                try
                {
                    num = Int32.Parse(attrVal);
                    return true;
                }//end try
                catch(Exception)
                {
                    return false;
                }
            }//end if(attrVal != null)

            return false;
        }//end GetIntAttribute()


        private static string GetAttribute(XmlNode xmlNode, string name)
        {
            XmlNode attr = null;
            // Returns null for a null node, for a node type without attributes, or when the
            // attribute is absent.
            if(xmlNode != null && xmlNode.Attributes != null)
            {
                attr = xmlNode.Attributes.GetNamedItem(name);
            }
            if(attr == null)
            {
                return null;
            }
            string retVal = attr.InnerText;
            return retVal;
        }//end GetAttribute()






        public List<MethodInfo> GetOnDeserializedHandler(Type type)
        {
            // Looks up OnDeserialized methods through the per-type cache in deserializedHandlers.
            return this.GetHandler(type, typeof(System.Runtime.Serialization.OnDeserializedAttribute), this.deserializedHandlers);
        }//end GetOnDeserializedHandler


        public List<MethodInfo> GetOnDeserializingHandler(Type type)
        {
            // Looks up OnDeserializing methods through the per-type cache in
            // deserializingHandlers.
            return this.GetHandler(type, typeof(System.Runtime.Serialization.OnDeserializingAttribute), this.deserializingHandlers);
        }//end GetOnDeserializingHandler


        private List<MethodInfo> GetHandler(Type type, Type attributeType, Dictionary<Type, List<MethodInfo>> dictHandlers)
        {
            List<MethodInfo> methodList = null;
            // A cached entry, even null, ends the lookup; each type is scanned at most once per
            // serializer.
            if(dictHandlers.TryGetValue(type, out methodList))
            {
                return methodList;
            }

            BindingFlags bf = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            MethodInfo[] allMethods = type.GetMethods(bf);
            foreach(MethodInfo mi in allMethods)
            {
                // Instance methods of every visibility are scanned, and the attribute lookup
                // includes inherited attributes.
                object[] attrs = mi.GetCustomAttributes(attributeType, true);
                if(attrs.Length > 0)
                {
                    if(methodList == null)
                    {
                        methodList = new List<MethodInfo>();
                    }//end if(methodList == null)
                    methodList.Add(mi);
                }//end if(attrs.Length > 0)
            }//end foreach(MethodInfo mi in allMethods)

            // Null is stored when no method matched, so later calls skip the scan and callers must
            // check for null.
            dictHandlers.Add(type, methodList);
            return methodList;
        }//end GetHandler


        internal void CallOnDeserializedHandler(object newObj)
        {
            System.Type currType = newObj.GetType();
            List<MethodInfo> methods = this.GetOnDeserializedHandler(currType);
            if(methods != null)
            { 
                foreach(MethodInfo mi in methods)
                {
                    // Each handler gets a single null argument; for the usual StreamingContext
                    // parameter, Invoke passes that struct's default value. An exception thrown
                    // inside a handler arrives wrapped in TargetInvocationException.
                    mi.Invoke(newObj, new object[]{ null });
                }//end foreach(MethodInfo mi in methods)
            }//end if(methods != null)
        }//end CallOnDeserializedHandler


        internal void CallOnDeserializingHandler(object newObj)
        {
            Type currType = newObj.GetType();
            List<MethodInfo> methods = this.GetOnDeserializingHandler(currType);
            if(methods != null)
            {
                foreach(MethodInfo mi in methods)
                {
                    // Called from CreateInstance right after construction, so these handlers see
                    // no deserialized field values yet.
                    mi.Invoke(newObj, new object[]{ null });
                }//end foreach(MethodInfo mi in methods)
            }//end if(methods != null)
        }//end CallOnDeserializingHandler
      

    }//end class XMLSerializer
}//end namespace ZENTEFEN
