/*
 * Holds one catalog entry (id, parent catalog, name and a write-protection flag) and mirrors it
 * onto a Windows Forms TreeNode. The constructors chain into one another, each adding one value,
 * so anything not passed keeps its field default. CopyCatalogToTreeNode reads the Catalog stored
 * in a node's Tag and sets the node's text, key and image indices from it, choosing the images by
 * whether the node has a parent and whether the catalog is write-protected.
 */
using System;
using System.Windows.Forms;

namespace ZENTEFEN.Database
{
    [Serializable]
    public class Catalog : ICloneable
    {
        #region Public members
        
        /// <summary>
        /// Stays -1 when the parameterless constructor is used and no id is assigned later.
        /// </summary>
        int _catalogsId = -1;
        Catalog _parent = null;
        string _name = "";
        bool _writeProtected = false;


        public Catalog() { }
        public Catalog(int catalogsId): this() { this.catalogsId = catalogsId; }
        public Catalog(int catalogsId, Catalog parent) : this(catalogsId) { _parent = parent;  }
        public Catalog(int catalogsId, Catalog parent, string name) : this(catalogsId, parent) { this.name = name; }
        public Catalog(int catalogsId, Catalog parent, string name, bool writeProtected) 
            : this(catalogsId, parent, name) { this.writeProtected = writeProtected; }


        public int catalogsId
        {
            get
            {
                return _catalogsId;
            }

            set
            {
                _catalogsId = value;
            }
        }

        public Catalog Parent
        {
            get
            {
                return _parent;
            }

            set
            {
                _parent = value;
            }
        }

        public string name
        {
            get
            {
                return _name;
            }

            set
            {
                _name = value;
            }
        }

        public bool writeProtected
        {
            get
            {
                return _writeProtected;
            }

            set
            {
                _writeProtected = value;
            }
        }

        #endregion

        #region ### Constructor and public methods ###

        /// <summary>
        /// MemberwiseClone makes a shallow copy, so the clone refers to the same Parent object as
        /// the original.
        /// </summary>
        public object Clone()
        {
            return this.MemberwiseClone();
        }

        public override string ToString()
        {
            // Gives the name followed by the id in parentheses, e.g. name "Walls" and id 12 give
            // "Walls (12)".
            return string.Format("{0} ({1})", _name, _catalogsId);
        }

        #endregion #

        #region ### statische Methoden ###

        public static void CopyCatalogToTreeNode(TreeNode node)
        {
            // The node's Tag must hold a Catalog: otherwise the as-cast yields null and reading
            // c.name throws NullReferenceException.
            Catalog c = node.Tag as Catalog;
            node.Text = c.name;
            node.Name = c.name;
            int iImage;
            int iSelectedImage;
            // Nodes with a parent get separate normal and selected images, 0 and 1 when
            // write-protected, 2 and 3 otherwise; root nodes use one image for both states, 4 or
            // 5.
            if (node.Parent != null)
            {
                if (c.writeProtected)
                {
                    iImage = 0;
                    iSelectedImage = 1;
                }
                else
                {
                    iImage = 2;
                    iSelectedImage = 3;
                }
            }
            else
            {
                if (c.writeProtected)
                {
                    iImage = iSelectedImage = 4;
                }
                else
                {
                    iImage = iSelectedImage = 5;
                }
            }
            node.ImageIndex = iImage;
            node.SelectedImageIndex = iSelectedImage;
        }
        #endregion ##
    }
}
