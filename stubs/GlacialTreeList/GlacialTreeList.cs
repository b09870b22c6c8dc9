// STAND-IN for GlacialComponents' GlacialTreeList, a third-party WinForms tree-list control (no package registry
// serves it). This is not that control: it is a plain WinForms TreeView with the members the project's files call
// (ZENTEFEN/src/GlacialTreeListExt.cs, ZENTEFEN/src/UI/Frontend/NaviTreeNode.cs,
// ZENTEFEN/src/Reporting/ReportingApi.cs): AllNodes, the static IconSize, and GTLTreeNode with ParentNode.
using System.Collections.Generic;
using System.Windows.Forms;

namespace GlacialComponents.Controls.GlacialTreeList
{
    public class GlacialTreeList : TreeView
    {
        public enum IconSizes
        {
            small,
            medium,
            large
        }

        // Set once for the program (by screen scaling); lists made afterwards get rows high enough for the icons.
        public static IconSizes IconSize { get; set; }

        public GlacialTreeList()
        {
            int iconPixels = IconSize == IconSizes.small ? 16 : IconSize == IconSizes.medium ? 24 : 32;
            ItemHeight = System.Math.Max(ItemHeight, iconPixels + 2);
        }

        // Every GTLTreeNode of the list, depth first.
        public IEnumerable<GTLTreeNode> AllNodes
        {
            get
            {
                Stack<TreeNode> stack = new Stack<TreeNode>();
                for (int i = Nodes.Count - 1; i >= 0; i--)
                {
                    stack.Push(Nodes[i]);
                }
                while (stack.Count > 0)
                {
                    TreeNode node = stack.Pop();
                    for (int i = node.Nodes.Count - 1; i >= 0; i--)
                    {
                        stack.Push(node.Nodes[i]);
                    }
                    GTLTreeNode gtlNode = node as GTLTreeNode;
                    if (gtlNode != null)
                    {
                        yield return gtlNode;
                    }
                }
            }
        }
    }

    // A node of the list; Nodes, Tag and FullPath are TreeNode's.
    public class GTLTreeNode : TreeNode
    {
        public GTLTreeNode()
        {
        }

        public GTLTreeNode(string text) : base(text)
        {
        }

        public GTLTreeNode ParentNode { get { return Parent as GTLTreeNode; } }
    }
}
