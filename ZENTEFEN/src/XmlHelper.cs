/*
 * Builds nodes of an XmlDocument and reads them back, with every value written and parsed in the
 * invariant culture. Writing goes through AddNode or InsertAsFirstNode, which turn a value into
 * text with GetStringFromValue. Reading first finds the node with SelectSingleNode or SelectNodes,
 * which throw EBaseException for a missing node unless the caller allows it. GetValue or a typed
 * getter then parses the node's inner text. GetValue is the common converter: GetBoolValue and
 * GetOptionalValue go through it, and it calls itself for Nullable types.
 */
using System;
using System.Globalization;
using System.Xml;

namespace ZENTEFEN
{
    /// <summary>
    /// Reading and writing of XML nodes with culture invariant values.
    /// </summary>
    public static class XmlHelper
    {
        public static XmlElement AddNode(XmlDocument doc, XmlNode parent, string name)
        {
            XmlElement node = doc.CreateElement(name);
            // A null parent makes the element the document's root; XmlDocument allows only one
            // root element, so a second call with a null parent fails in AppendChild.
            if (parent == null)
                doc.AppendChild(node);
            else
                parent.AppendChild(node);
            return node;
        }

        public static XmlElement AddNode(XmlDocument doc, XmlNode parent, string name, object value)
        {
            XmlElement node = AddNode(doc, parent, name);
            node.InnerText = GetStringFromValue(value);
            return node;
        }

        public static XmlElement InsertAsFirstNode(XmlDocument doc, XmlNode parent, string name, object value)
        {
            // Unlike AddNode, parent must not be null, because PrependChild is called on it
            // directly.
            XmlElement node = doc.CreateElement(name);
            node.InnerText = GetStringFromValue(value);
            parent.PrependChild(node);
            return node;
        }

        public static string GetStringFromValue(object value)
        {
            if (value == null)
                return "";
            // R keeps doubles exact on a round trip, so 0.1 is written as 0.1 and reads back as
            // the same double. bool becomes lower-case true or false, not Boolean's True or False.
            // DateTime uses the o form, which GetValue reads back with RoundtripKind.
            if (value is double)
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is float)
                return ((float)value).ToString("R", CultureInfo.InvariantCulture);
            if (value is bool)
                return (bool)value ? "true" : "false";
            if (value is DateTime)
                return ((DateTime)value).ToString("o", CultureInfo.InvariantCulture);
            // Other values go through Convert: int 1234 gives 1234 with no group separator, and an
            // enum gives its member name, which GetValue's Enum.Parse accepts.
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The text of a value in a list of choices.
        /// </summary>
        public static string GetStringFromValue(object value, ChoiceItem[] choices)
        {
            return ZENTEFEN.UI.ESelectChoice.GetStringFromChoice(choices, value);
        }

        public static double ParseDouble(string text)
        {
            // Commas become points before parsing, so "1,5" and "1.5" both give 1.5, while
            // "1,234.5" becomes "1.234.5" and throws FormatException.
            return double.Parse(text.Trim().Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        public static bool NodeExists(XmlNode node, string name)
        {
            // The indexer finds only a direct child element with that name, not a deeper
            // descendant.
            return node != null && node[name] != null;
        }

        public static XmlNode SelectSingleNode(XmlNode node, string name)
        {
            return SelectSingleNode(node, name, false);
        }

        /// <param name="optional">if false, a missing node throws an EBaseException</param>
        public static XmlNode SelectSingleNode(XmlNode node, string name, bool optional)
        {
            // A null node gives a null child, which throws unless optional is true.
            XmlNode child = node == null ? null : node[name];
            if (child == null && !optional)
                throw new EBaseException("XML: node <" + name + "> missing in <" + (node == null ? "null" : node.Name) + ">");
            return child;
        }

        public static XmlNodeList SelectNodes(XmlNode node, string name)
        {
            return SelectNodes(node, name, false);
        }

        /// <param name="mayBeEmpty">if false, a list without any such node throws an EBaseException</param>
        public static XmlNodeList SelectNodes(XmlNode node, string name, bool mayBeEmpty)
        {
            // Here name is an XPath expression evaluated from node, while SelectSingleNode matches
            // only a child element name. A null node throws NullReferenceException, not
            // EBaseException.
            XmlNodeList list = node.SelectNodes(name);
            if (list.Count == 0 && !mayBeEmpty)
                throw new EBaseException("XML: node <" + name + "> missing in <" + node.Name + ">");
            return list;
        }

        public static bool TryGetAttributeValue(XmlNode node, string name, out string value)
        {
            // Attributes is null for nodes that are not elements, hence the check; value is null
            // whenever false is returned.
            XmlAttribute attr = node.Attributes == null ? null : node.Attributes[name];
            value = attr == null ? null : attr.Value;
            return attr != null;
        }

        public static string GetStringValue(XmlNode node)
        {
            return node.InnerText;
        }

        public static string GetStringValue(XmlNode node, string name)
        {
            return SelectSingleNode(node, name, false).InnerText;
        }

        public static double GetDoubleValue(XmlNode node)
        {
            return ParseDouble(node.InnerText);
        }

        public static double GetDoubleValue(XmlNode node, string name)
        {
            return GetDoubleValue(SelectSingleNode(node, name, false));
        }

        public static int GetIntValue(XmlNode node, string name)
        {
            // Surrounding spaces are trimmed, but int.Parse still rejects "1.0" or "1,000".
            return int.Parse(GetStringValue(node, name).Trim(), CultureInfo.InvariantCulture);
        }

        public static bool GetBoolValue(XmlNode node, string name)
        {
            return (bool)GetValue(SelectSingleNode(node, name, false), typeof(bool));
        }

        public static object GetChoiceValue(XmlNode node, string name, ChoiceItem[] choices)
        {
            // The match ignores case, so "Yes" and "yes" both give that choice's id; only
            // choice.text is compared, never the id.
            string text = GetStringValue(node, name).Trim();
            foreach (ChoiceItem choice in choices)
                if (string.Equals(choice.text, text, StringComparison.OrdinalIgnoreCase))
                    return choice.id;
            throw new EBaseException("XML: unknown value <" + text + "> of node <" + name + ">");
        }

        /// <summary>
        /// Reads the value of a child node if it exists.
        /// </summary>
        /// <returns>true if the node exists</returns>
        public static bool GetOptionalValue<T>(XmlNode node, string name, ref T value)
        {
            // A missing node leaves value as it was, so the caller's default survives, unlike the
            // other getters, which throw.
            XmlNode child = SelectSingleNode(node, name, true);
            if (child == null)
                return false;
            value = (T)GetValue(child, typeof(T));
            return true;
        }

        /// <summary>
        /// The value of a node as the given type (culture invariant).
        /// </summary>
        public static object GetValue(XmlNode node, Type type)
        {
            string text = node.InnerText;
            if (type == typeof(string))
                return text;
            if (type == typeof(double))
                return ParseDouble(text);
            if (type == typeof(float))
                return (float)ParseDouble(text);
            if (type == typeof(bool))
            {
                // Any other text reads as false instead of throwing, so "on" or "2" gives false.
                string t = text.Trim().ToLowerInvariant();
                return t == "true" || t == "1" || t == "yes";
            }
            if (type == typeof(DateTime))
                return DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            if (type == typeof(Guid))
                return new Guid(text);
            if (type == typeof(TimeSpan))
                return TimeSpan.Parse(text, CultureInfo.InvariantCulture);
            // The name must match case exactly; a number or comma-separated flag names are
            // accepted too.
            if (type.IsEnum)
                return Enum.Parse(type, text.Trim());
            Type underlying = Nullable.GetUnderlyingType(type);
            // An empty text gives null. Otherwise the same node is read again as the underlying
            // type: int? from "5" goes through Convert.ChangeType and comes back as a boxed 5. A
            // text of only spaces is not empty, so it reaches the inner parse and throws there.
            if (underlying != null)
                return string.IsNullOrEmpty(text) ? null : GetValue(node, underlying);
            // Remaining types such as int or decimal go through Convert.ChangeType, which throws
            // for a type that does not implement IConvertible.
            return Convert.ChangeType(text.Trim(), type, CultureInfo.InvariantCulture);
        }
    }
}
