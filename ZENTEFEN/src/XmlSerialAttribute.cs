using System;

namespace ZENTEFEN
{
    /// <summary>
    /// Names the XML node of a class or a field for the <see cref="XMLSerializer"/>.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Field)]
    public class XmlSerialAttribute : Attribute
    {
        /// <summary>
        /// The XML node name, required by the constructor; the other fields are set as named
        /// arguments.
        /// </summary>
        public string name;
        /// <summary>node name of the elements of a list or dictionary</summary>
        public string elementName;
        /// <summary>a byte array is written as Base64 text</summary>
        public bool asBase64;
        public bool addTypeName;

        public XmlSerialAttribute(string name)
        {
            this.name = name;
        }
    }
}
