using System.Xml;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// An object that writes itself as an XML element (export of an entry, debug).
    /// </summary>
    public interface IXmlExport
    {
        /// <summary>
        /// Writes this object as an element of xml under parentNode and returns that element.
        /// </summary>
        XmlElement AddToXml(XmlDocument xml, XmlNode parentNode);
        /// <summary>the clipboard format name of the exported XML</summary>
        string GetIdentifier();
    }
}
