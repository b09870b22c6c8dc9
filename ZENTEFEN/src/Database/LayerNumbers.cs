/*
 * Identifies a row by layer number, position in the layer and, for compound materials, a position
 * inside the compound, and orders such rows through Compare.
 */
using System.Collections.Generic;

namespace ZENTEFEN.Database
{
    public class LayerNumbers : IComparer<LayerNumbers>
    {
        public int layerNo, posInLayer, posInCompoundMaterial;
        public bool isCompoundMaterial;
        public bool summaryLine;
        public bool isStronglyVentilatedAirLayer;

        public LayerNumbers(int layerNo, int posInLayer)
        {
            this.layerNo = layerNo;
            this.posInLayer = posInLayer;
        }

        public LayerNumbers(int layerNo, int posInLayer, int posInCompoundMaterial)
            : this(layerNo, posInLayer)
        {
            isCompoundMaterial = true;
            this.posInCompoundMaterial = posInCompoundMaterial;
        }

        public LayerNumbers(int layerNo, int posInLayer, bool summaryLine)
            : this(layerNo, posInLayer)
        {
            this.summaryLine = summaryLine;
        }

        public int Compare(LayerNumbers x, LayerNumbers y)
        {
            if (x.layerNo == y.layerNo)
            {
                // The compound position only breaks ties when both sides are compound at the same
                // position; a compound and a plain entry there compare equal, e.g. (2,1,3) >
                // (2,1,1) but (2,1,3) == (2,1).
                if (x.posInLayer == y.posInLayer && x.isCompoundMaterial && y.isCompoundMaterial)
                    return x.posInCompoundMaterial.CompareTo(y.posInCompoundMaterial);
                return x.posInLayer.CompareTo(y.posInLayer);
            }
            else
                return x.layerNo.CompareTo(y.layerNo);
        }

        public override string ToString()
        {
            // Shows only the layer number, so rows of one layer print alike.
            return layerNo.ToString();
        }
    }
}
