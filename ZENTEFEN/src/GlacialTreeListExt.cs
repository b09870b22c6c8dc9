/*
 * Two tree list subclasses: one adds GetStatusString, which lists the full path of every node, and
 * the other only forwards to the base constructor.
 */
using System;
using GlacialComponents.Controls.GlacialTreeList;

namespace ZENTEFEN
{
    // unterschiedliche Treelisten für Demoversionen und normale Versionen
    #region //////////////////////////////////////////////////GlacialTreelist für Demoversionen
    public class GlacialTreeListExt : GlacialTreeList
    {
        public GlacialTreeListExt(string Serial) : base() { }
        public string GetStatusString()
        {
            string CR = Environment.NewLine;
            string Text = "";
            // Each node's FullPath is followed by a newline, so two nodes give two lines, and a
            // list with no nodes returns an empty string.
            foreach (GTLTreeNode node in this.AllNodes)
            {  // alle Knoten überprüfen
                Text += node.FullPath + CR;
            }
            return Text;
        }
    }

    #endregion
    #region //////////////////////////////////////////////////lizensierete Glacialtreelist
    public class GlacialTreeListLicensed : GlacialTreeList
    {
        public GlacialTreeListLicensed() : base() { }
    }

    #endregion

}
