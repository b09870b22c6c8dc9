using System;
using System.Collections.Generic;
using ZENTEFEN.PDM;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// The layers of a compound material (a material made of several layers, e.g. a sandwich panel).
    /// </summary>
    [Serializable]
    public class ECompoundMaterialData : EObject
    {
        public EList<ECompoundMaterialLayer> layerList = new EList<ECompoundMaterialLayer>();
        /// <summary>the layers are built in the reverse order</summary>
        public bool reversed;

        public IEnumerable<ECompoundMaterialLayer> GetLayers
        {
            get { return layerList; }
        }

        public void AddLayer(ECompoundMaterialLayer layer)
        {
            layerList.Add(layer);
        }
    }

    /// <summary>
    /// One layer of a compound material: a construction layer of its own material and thickness [mm].
    /// </summary>
    [Serializable]
    public class ECompoundMaterialLayer : EConstructionLayer
    {
        public ECompoundMaterialLayer()
        {
        }

        public ECompoundMaterialLayer(int layerNo, EMaterial material, double thickness)
        {
            this.layerNo = layerNo;
            this.material = material;
            this.thickness = thickness;
            posInLayer = 1;
            name = material != null ? material.name : null;
        }

        /// <summary>R-value [m²K/W] of the layer (horizontal heat flux)</summary>
        public double RValue
        {
            get { return material == null ? 0 : material.GetRValue(thickness, HeatFluxDirection.Horizontal); }
        }
    }

    /// <summary>
    /// A construction with its names and descriptions in every language, as the administration edits them.
    /// </summary>
    [Serializable]
    public class EConstructionAdmin : EConstruction
    {
        public new string LangId
        {
            get { return base.LangId; }
            set
            {
                string langId = base.LangId = value;
                dctName.TryGetValue(langId, out name);
                dctInfoText.TryGetValue(langId, out description);
            }
        }

        public Dictionary<string, string> dctName = new Dictionary<string, string>();
        public Dictionary<string, string> dctInfoText = new Dictionary<string, string>();
    }
}
