using System.Collections.Generic;

namespace ZENTEFEN.Reporting
{
    /// <summary>
    /// Knoten im Baum der Berichtsdefinition (ReportTypeBase.GetRootNode2015): text ist die Id der Gruppe bzw. des
    /// Berichtssegments, die ReportingFunctions.ParameterizeGroup / ParameterizeItem erhalten. Ein Knoten mit Kindern
    /// wird zur Gruppe, einer ohne zum Segment; die Wurzel ist unsichtbar.
    /// </summary>
    public class StringTreeNode
    {
        public string text;
        /// <summary>
        /// readonly fixes only the list instance; its contents stay mutable.
        /// </summary>
        public readonly List<StringTreeNode> nodes = new List<StringTreeNode>();

        public StringTreeNode()
        {
        }

        /// <summary>
        /// Children keep the given order. With none given, the node has no children and HasNodes is
        /// false.
        /// </summary>
        public StringTreeNode(string text, params StringTreeNode[] children)
        {
            this.text = text;
            nodes.AddRange(children);
        }

        public bool HasNodes
        {
            get { return nodes.Count > 0; }
        }
    }
}
