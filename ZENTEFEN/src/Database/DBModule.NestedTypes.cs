/*
 * Groups the small types nested in the DBModule form: two public enums and an event-args class
 * used by callers, and private holders for task flags, per-entity id maps, tree-deletion arguments
 * and id–name records. None holds logic beyond storing values given to constructors or setters, so
 * any behaviour tied to them lies in the form code that creates and reads them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SQLite;
using System.Windows.Forms;
using System.Xml.XPath;
using Newtonsoft.Json;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// Linkage entre le schéma ZENTEFEN et la BD.<br></br>
    /// La BD utilisée ici est de type sqlite3 et doit implémenter la classe System.Data.SQLite, en version 32 bits.<br></br>
    /// La BD sqlite doit être normalisée.<br></br>
    /// Quatre entrées dans la table des catalogues sont réservées: Rsi, Rse et Autres Résistances + entrées pour les cavités d'air.<br></br>
    /// Nécessite également le package System.Data.SQLite.DLL.
    /// </summary>
    public partial class DBModule : Form
    {
        public enum DBModuleButtons
        {
            EditEntry,
            Properties
        }

        /// <summary>
        /// The constructor stores all four values as given, without checks; only the construction
        /// sits behind a property, while rsi, rse and heatFluxDirection are public fields.
        /// </summary>
        public class PrintConstructionEventArgs : EventArgs
        {
            private EConstruction construction;
            public double rsi;
            public double rse;
            public HeatFluxDirection heatFluxDirection;

            public PrintConstructionEventArgs(
                EConstruction construction,
                double Rsi,
                double Rse,
                HeatFluxDirection heatFluxDirection)
            {
                this.construction = construction;
                rsi = Rsi;
                rse = Rse;
                this.heatFluxDirection = heatFluxDirection;
            }

            public EConstruction Construction
            {
                get => construction;
                set => construction = value;
            }
        }

        /// <summary>
        /// With [Flags], values combine bitwise, so membership is tested with a mask such as (tasks
        /// &amp; SelectTreeNode) != 0; None must stay 0 so that no bit set means no task.
        /// </summary>
        [Flags]
        private enum RunningTask
        {
            None = 0,
            SelectTreeNode = 1
        }

        /// <summary>
        /// Maps each Entities key to ids, with the last dictionary mapping to a component type
        /// instead of an id. The readonly fields keep the dictionary references fixed, though their
        /// contents can still change.
        /// </summary>
        [Serializable]
        private class CatalogPositions
        {
            public readonly Dictionary<Entities, int> catIds = new Dictionary<Entities, int>();
            //couche, construction
            public readonly Dictionary<Entities, int> dataIds = new Dictionary<Entities, int>();
            //materiaux, resistances
            public readonly Dictionary<Entities, int> craftIds = new Dictionary<Entities, int>();
            public readonly Dictionary<Entities, int> compIds = new Dictionary<Entities, int>();

            public readonly Dictionary<Entities, int> energyTypeIds = new Dictionary<Entities, int>();
            //energytypes
            public readonly Dictionary<Entities, EInstallationComponentTypes> instCompTypeIds =
                new Dictionary<Entities, EInstallationComponentTypes>();
        }

        private delegate void dlgSelectTreeNode(TreeNode treeNode);

        /// <summary>
        /// None is declared last, so its value is 4, not 0; a default-initialized variable of this
        /// type is therefore HeatGenerator.
        /// </summary>
        public enum InstComponentType
        {
            /// <summary>Generateur de chaleur</summary>
            HeatGenerator,

            /// <summary>Stockage d'energie</summary>
            Storage,

            /// <summary>Aeration</summary>
            Airing,
            HeatingSystem,
            None
        }

        /// <summary>
        /// The stack hands back its tables in reverse order of pushing.
        /// </summary>
        private class DeleteCatalogFromTreeArgs
        {
            public int catalogsId;
            public Stack<DataTable> tableStack;

            public DeleteCatalogFromTreeArgs(int catalogsId, Stack<DataTable> tableStack)
            {
                this.catalogsId = catalogsId;
                this.tableStack = tableStack;
            }
        }

        /// <summary>
        /// The parameterless constructor leaves craftsId at 0 and name null.
        /// </summary>
        private class Craft
        {
            //materiaux ou resistances

            private int _craftsId;
            private string _name;

            public Craft()
            {
            }

            public Craft(int craftsId, string name) : this()
            {
                _craftsId = craftsId;
                _name = name;
            }

            public int craftsId
            {
                get => _craftsId;
                set => _craftsId = value;
            }

            public string name
            {
                get => _name;
                set => _name = value;
            }
        }

        private class Component
        {
            //couche ou entrée d'un catalogue

            private int _componentsId;
            private int _craftsId;
            private string _name;

            public Component()
            {
            }

            public Component(int componentsId, string name) : this()
            {
                _componentsId = componentsId;
                _name = name;
            }

            /// <summary>
            /// The two-argument constructor leaves craftsId at 0, so a 0 there cannot tell an unset
            /// link from a stored id of 0.
            /// </summary>
            public Component(int componentsId, int craftsId, string name) : this()
            {
                _componentsId = componentsId;
                _craftsId = craftsId;
                _name = name;
            }

            public int componentsId
            {
                get => _componentsId;
                set => _componentsId = value;
            }

            public int craftsId
            {
                get => _craftsId;
                set => _craftsId = value;
            }

            public string name
            {
                get => _name;
                set => _name = value;
            }
        }
    }
}
