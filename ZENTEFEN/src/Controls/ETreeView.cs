/*
 * Draws node text itself so selected nodes stay highlighted without focus, with separate colors
 * for focused and unfocused states, and lets a node's own BackColor replace the highlight. Also
 * selects a node on a mouse down over its text and lists all nodes in depth-first order.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;

namespace ZENTEFEN.Controls
{
    public class ETreeView : TreeView
    {
        public Color NodeBackColor;
        public Color InactiveNodeBackColor;
        public Color HighlightTextColor;
        public Color InactiveHighlightTextColor;

        public ETreeView()
        {
            DrawMode = TreeViewDrawMode.OwnerDrawText;
            HighlightTextColor = SystemColors.HighlightText;
            NodeBackColor = SystemColors.Highlight;
            // The unfocused colors start equal to the focused ones; change them to tell the two
            // states apart.
            InactiveHighlightTextColor = HighlightTextColor;
            InactiveNodeBackColor = NodeBackColor;
            HideSelection = false;
        }

        protected override void OnDrawNode(DrawTreeNodeEventArgs e)
        {
            TreeNode node = e.Node;
            // Custom drawing is used unless FullRowSelect is on with lines hidden; that case and a
            // null node use default drawing.
            if (!FullRowSelect || ShowLines)
                if (node != null)
                {
                    Rectangle nodeRect = node.Bounds;
                    // Nothing is drawn for a zero-width node.
                    if (nodeRect.Width == 0)
                        return;
                    using (Brush backgroundColorBrush = new SolidBrush(BackColor))
                        e.Graphics.FillRectangle(backgroundColorBrush, nodeRect);

                    var foreColor = ForeColor;
                    // A node with its own BackColor is filled with it even when not selected and
                    // keeps the normal ForeColor.
                    if ((e.State & TreeNodeStates.Selected) == TreeNodeStates.Selected || !node.BackColor.IsEmpty)
                    {
                        foreColor = Focused ? HighlightTextColor : InactiveHighlightTextColor;
                        Color highLightColor = Focused ? NodeBackColor : InactiveNodeBackColor;
                        if (!node.BackColor.IsEmpty)
                        {
                            highLightColor = node.BackColor;
                            foreColor = ForeColor;
                        }
                        // While the node is edited in place, text and fill take the control
                        // background so only the edit box shows.
                        if (node.IsEditing)
                            foreColor = highLightColor = BackColor;
                        // The fill stops 3 pixels short of the node's right edge.
                        e.Graphics.FillRectangle(new SolidBrush(highLightColor), nodeRect.Left, nodeRect.Top, nodeRect.Width-3, nodeRect.Height);
                    }

                    using (Brush foreColorBrush = new SolidBrush(foreColor))
                    {
                        // Falls back to the tree's font when the node has none and moves the text
                        // down one pixel.
                        e.Graphics.DrawString(node.Text, node.NodeFont ?? Font, foreColorBrush, nodeRect.Left, nodeRect.Top+1);
                    }
                    e.DrawDefault = false;
                }
                else
                    e.DrawDefault = true;
            else
                e.DrawDefault = true;
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            // Selects only when the point is inside the node's bounds, not elsewhere on the row.
            TreeNode node = GetNodeAt(e.X, e.Y);
            if (node != null && node.Bounds.Contains(e.X, e.Y))
            {
                SelectedNode = node;
            }
        }
        /// <summary>
        /// Returns all TreeNodes within the specified TreeNodeCollection.  Includes nested children of the TreeNodeCollection.
        /// </summary>
        /// <param name="nodes">Nodes to get all children from.  If null, all nodes within the TreeView are included.</param>
        /// <returns>An enumerable TreeNodeCollection.</returns>
        public IEnumerable<TreeNode> GetAllTreeNodes(TreeNodeCollection nodes = null)
        {
            // If no nodes, start at the top of the heirarchy.
            if (nodes == null)
                foreach (TreeNode node in GetAllTreeNodes(this.Nodes))
                    yield return node;
            else
                // Loop through each node passed.
                foreach (TreeNode node in nodes)
                {
                    // Each node comes before its descendants (pre-order); results are produced
                    // lazily through nested iterators, one level per tree depth.
                    yield return node;
                    // Recurse into child nodes
                    foreach (TreeNode subNode in GetAllTreeNodes(node.Nodes))
                        yield return subNode;
                }
        }
    }
}
