using System.Collections;
using System.Windows.Forms;

namespace ZENTEFEN.Database
{
    public class SortTreeViewByCatalogs : IComparer
    {
        /// <summary>
        /// Both arguments must be TreeNodes, otherwise this throws NullReferenceException. Root
        /// catalogs are ordered by catalogsId; all other pairs, including mixed ones, are ordered
        /// by text using the current culture.
        /// </summary>
        public int Compare(object x, object y)
        {
            var tx = x as TreeNode;
            var ty = y as TreeNode;
            var cataTx = tx.Tag as Catalog;
            var cataTy = ty.Tag as Catalog;
            if (cataTx != null && cataTy != null) // this is a DB catalog
            {
                //if catalogs are parent, sort by id
                if (cataTx.Parent == null && cataTy.Parent == null)
                    return cataTx.catalogsId.CompareTo(cataTy.catalogsId);
            }

            //else sort by texts
            return string.Compare(tx.Text, ty.Text);
        }
    }
}
