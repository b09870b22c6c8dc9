/*
 * Describes one layer of a construction: its layer number and position in the layer, thickness,
 * width and material, plus flags for U-value relevance and for which mu variant applies.
 * EConstructionLayerSimple only adds a further layer number. The deep copy keeps Tag out of the
 * copying traversal and gives the same Tag object to both original and copy.
 */
using System;
using System.Xml.Xsl;
using ZENTEFEN.PDM;

namespace ZENTEFEN.Database
{
    [Serializable]
    public class EConstructionLayerSimple : EConstructionLayer
    {
        public int oldLayerNo;

        public EConstructionLayerSimple()
            : base()
        {
        }
    }

    [Serializable]
    public class EConstructionLayer : EObject
    {
        public int layerNo, posInLayer;
        public bool isFrameLayer;

        private bool _isOrthogonal = false;
        public bool isOrthogonal
        {
            get { return _isOrthogonal; }
            set { _isOrthogonal = value; }
        }

        public double thickness;
        public double width;
        public EMaterial material;

        [IgnoreWhenTraversing]
        public object Tag;

        /// <summary>
        /// Returns a new empty EMaterial whenever material is null, so edits made to the returned
        /// object are lost and material stays null.
        /// </summary>
        public EMaterial Material
        {
            get
            {
                if (material == null) return new EMaterial();
                return this.material;
            }
        }

        public override EObject DeepCopyOrCloneInternal(bool doCopy, DeepCopyContext dce)
        {
            // Tag is detached during the base copy so the traversal never touches it, then
            // reattached; original and copy end up holding the same Tag reference.
            object tag = Tag;
            Tag = null;
            EConstructionLayer copy = base.DeepCopyOrCloneInternal(doCopy, dce) as EConstructionLayer;
            copy.Tag = Tag = tag;
            return copy;
        }

        public override string ToString()
        {
            return string.Format("{5}: ({0}, {1}); {2}mm, {3}mm: {4}", layerNo, posInLayer, thickness, width, Material.name, GetType().Name);
        }

        [NonSerialized]
        private bool useMuMin;

        [NonSerialized]
        private bool useMuMax;

        [NonSerialized]
        public double feuchteschutzMu;

        /// <summary>
        /// Setting either flag clears the other, so at most one of useMuMin and useMuMax is true;
        /// neither is serialized, so both read false again after deserialization.
        /// </summary>
        public bool UseMuMin
        {
            get
            {
                return useMuMin;
            }
            set
            {
                useMuMax = false;
                useMuMin = value;
            }
        }

        public bool UseMuMax
        {
            set
            {
                useMuMin = false;
                useMuMax = value;
            }
        }

        public bool UseNeitherMuMinNorMuMax { get { return (!useMuMin && !useMuMax); } }

        /// <summary>
        /// Inverse view of relevantUValue, which starts as true, so a new layer is not ignored.
        /// </summary>
        public bool IgnoreForUValueCalculation
        {
            get
            {
                return !relevantUValue;
            }
            set
            {
                relevantUValue = !value;
            }
        }
        public bool relevantUValue = true;
    }
}
