/*
 * Keeps two dictionaries keyed by catalogsId, one holding Catalog objects and one holding their
 * TreeNode, so a catalog and its node are added and cleared together.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZENTEFEN.Database
{
    public class CatalogsInfo
    {
        public Dictionary<int, Catalog> catalogsById = new Dictionary<int, Catalog>();
        public Dictionary<int, TreeNode> nodesById = new Dictionary<int, TreeNode>();
        public TreeView treeView;

        /// <summary>
        /// Returns null for an unknown id instead of throwing.
        /// </summary>
        public Catalog GetCatalog(int catalogsId)
        {
            return catalogsById.ContainsKey(catalogsId) ? catalogsById[catalogsId] : null;
        }

        public TreeNode GetTreeNode(int catalogsId)
        {
            return nodesById.ContainsKey(catalogsId) ? nodesById[catalogsId] : null;
        }

        /// <summary>
        /// An id already present is overwritten in both maps.
        /// </summary>
        public void AddCatalog(Catalog c, TreeNode n)
        {
            catalogsById[c.catalogsId] = c;
            nodesById[c.catalogsId] = n;
        }

        public void Clear()
        {
            catalogsById.Clear();
            nodesById.Clear();
        }
    }
}
