/*
 * Sets up the application base for the wrapper classes, with directory creation turned off, and
 * offers static pick-dialog helpers for materials and constructions. The helpers open the dialog
 * on the database stored in DBSettings.strDatabaseMain, which EstherDBWrapperClass.InitDBModule
 * sets. They return the picked object cast to the requested type, or null.
 * GetLayersToShowFromConstruction reduces a construction's layer list to one display layer per
 * layer number.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using ZENTEFEN.Database;
using ZENTEFEN;
using static ZENTEFEN.FilesAndDirectories;
using ZENTEFEN.Persistency;
using ZENTEFEN.UI.Frontend;

namespace EDBObjectEsther
{
    public class EstherDBApplication : ZENTEFENApplicationBase
    {
        /// <summary>
        /// Holds the most recently constructed instance.
        /// </summary>
        private static EstherDBApplication _theEstherDbApplication;

        public EstherDBApplication()
        {
            ApplicationName = "EstherDBApplication";
            ApplicationDisplayName = "Esther DBApplication";

            Config defaultFaDConfig = new Config();

            defaultFaDConfig.DistributorPrefix = "WELSALIN-Software";
            defaultFaDConfig.SchemaPrefix = "";
            defaultFaDConfig.NewSchemaPrefix = "";
            defaultFaDConfig.ApplicationName = ApplicationName;
            defaultFaDConfig.ApplicationNameSuffix = "";
            defaultFaDConfig.CreateDirs = false;
            defaultFaDConfig.Persistency = Persistency.Master;

            FaD = new FilesAndDirectories(defaultFaDConfig);
            _theEstherDbApplication = this;
        }

        /// <summary>
        /// Walks the layers in list order and handles each run with the same layerNo as one group.
        /// Within a group, a layer that is not a frame layer always becomes the candidate, while a
        /// frame layer replaces the candidate only if it is wider. The candidate is kept only if
        /// its thickness is strictly above minThickness. A thinner winner drops the whole group,
        /// with no fallback to another layer.
        /// </summary>
        public static List<EConstructionLayer> GetLayersToShowFromConstruction(EConstruction constr, double minThickness)
        {
            // print only the "outermost" material of frame or post layer
            List<EConstructionLayer> layers = new List<EConstructionLayer>();
            int curLayerNo = 1;
            double curWidth = -1;
            EConstructionLayer curLayer = null;
            foreach (EConstructionLayer layer in constr.layerList)
            {
                if (curLayerNo != layer.layerNo)
                {
                    if (curLayer != null && curLayer.thickness > minThickness)
                    {
                        layers.Add(curLayer);
                    }
                    // Resetting to -1 lets the first layer of each new group win, because any
                    // width of zero or more is greater.
                    curWidth = -1;
                    curLayerNo = layer.layerNo;
                }
                if (!layer.isFrameLayer || layer.width > curWidth)
                {
                    curWidth = layer.width;
                    curLayer = layer;
                }
            }
            // The loop emits a group only when the next group starts, so the last group has to be
            // emitted here.
            if (curLayer != null && curLayer.thickness > minThickness)
            {
                layers.Add(curLayer);
            }
            return layers;
        }

        public static EMaterial SelectMaterialFromDB()
        {
            EDBObject obj = SelectObjectFromDB(Entities.Materials);
            return obj as EMaterial;
        }

        public static EConstruction SelectConstructionFromDB()
        {
            EDBObject obj = SelectObjectFromDB(Entities.Constructions);
            return obj as EConstruction;
        }

        /// <summary>
        /// In pick mode the dialog returns the object only when it closes with OK and an object is
        /// set. A cancel or an empty pick yields null. The dialog has no owner window.
        /// </summary>
        private static EDBObject SelectObjectFromDB(Entities entity)
        {
            EDBObject result = null;
            DBModule dbMod = new DBModule(pickMode: true);
            dbMod.DBFilename = DBSettings.strDatabaseMain;
            dbMod.initialEntity = entity;
            DialogResult dlgRes = dbMod.ShowDialog(null);
            result = dlgRes == DialogResult.OK && dbMod.edbObj != null ? dbMod.edbObj : null;
            return result;
        }
    }
}
