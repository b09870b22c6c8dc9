/*
 * Read-only view of a database construction for callers that cannot walk its object graph
 * directly. The constructor indexes the layers by layer number and then by position, and the
 * counting and lookup methods answer from that index. Separately, a cursor (BeginReadLayers, then
 * ReadNextLayer until it returns false) visits the raw layer list in order. For each layer it
 * exposes the material together with the layer's geometry through currentMaterial.
 */
using System;
using System.Collections.Generic;
using ZENTEFEN.Database;

namespace EDBObjectEsther
{
    public class EConstructionEsther
    {
        public readonly EConstruction eConstruction;

        public string error { get; protected set; }

        #region private members

        /// <summary>
        /// Outer key is layerNo and inner key is posInLayer. A duplicate pair makes Dictionary.Add
        /// throw, which aborts construction of the wrapper.
        /// </summary>
        private readonly Dictionary<int, Dictionary<int, EConstructionLayer>> layers = new Dictionary<int, Dictionary<int, EConstructionLayer>>();

        #endregion

        /// <summary>
        /// Leaves eConstruction null, so Name and Description return null and the index stays
        /// empty.
        /// </summary>
        public EConstructionEsther()
        {
        }

        internal EConstructionEsther(EConstruction eConstruction)
            : this()
        {
            this.eConstruction = eConstruction;
            PrepareLayers();
        }

        private void PrepareLayers()
        {
            layers.Clear();
            if (eConstruction != null)
            {
                foreach (EConstructionLayer layer in eConstruction.layerList)
                {
                    var layerNo = layer.layerNo;
                    var posInLayer = layer.posInLayer;
                    if (!layers.ContainsKey(layerNo))
                    {
                        layers[layerNo] = new Dictionary<int, EConstructionLayer>();
                    }
                    layers[layerNo].Add(posInLayer, layer);
                }
            }
        }

        public string Name
        {
            get { return (eConstruction == null ? null : eConstruction.name); }
        }

        public string Description
        {
            get { return (eConstruction == null ? null : eConstruction.description); }
        }

        #region layer reading

        private int layerCounter;

        /// <summary>
        /// Replaced on each successful ReadNextLayer. It keeps the last layer after the cursor
        /// reaches the end.
        /// </summary>
        public EMaterialEsther currentMaterial;

        public void BeginReadLayers()
        {
            layerCounter = 0;
        }

        /// <summary>
        /// Each call consumes one layer and wraps its material in a new EMaterialEsther, copying
        /// the layer geometry into that object's public fields. It returns false once every layer
        /// has been read.
        /// </summary>
        public bool ReadNextLayer()
        {
            if (layerCounter < eConstruction.layerList.Count)
            {
                EConstructionLayer layer = eConstruction.layerList[layerCounter++];
                currentMaterial = new EMaterialEsther(layer.material);
                currentMaterial.layerNo = layer.layerNo;
                currentMaterial.posInLayer = layer.posInLayer;
                currentMaterial.isFrameLayer = layer.isFrameLayer;
                currentMaterial.isOrthogonal = layer.isOrthogonal;
                currentMaterial.thickness = layer.thickness;
                currentMaterial.width = layer.width;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Counts distinct layer numbers, not entries. Entries (1,1), (1,2) and (2,1) give 2 here,
        /// while GetLayerCount(1) gives 2 and GetLayerCount(3) gives 0.
        /// </summary>
        public int GetLayerCount()
        {
            return layers.Count;
        }

        public int GetLayerCount(int layerNo)
        {
            return layers.ContainsKey(layerNo) ? layers[layerNo].Count : 0;
        }

        public EConstructionLayer GetLayer(int layerNo, int posInLayer)
        {
            if (layers.ContainsKey(layerNo))
            {
                Dictionary<int, EConstructionLayer> l = layers[layerNo];
                if (l.ContainsKey(posInLayer))
                {
                    return l[posInLayer];
                }
            }
            // A missing position yields a new, empty layer instead of null.
            return new EConstructionLayer();
        }

        #endregion
    }
}
