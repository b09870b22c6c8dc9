/*
 * Plain data for one construction layer: layer number, position within it, isFrameLayer and
 * isOrthogonal flags, thickness, width and material.
 */
namespace DbModule
{
    public class DbConstructionLayer
    {
        public int layerNo;

        public int posInLayer;

        public bool isFrameLayer; 

        bool _isOrthogonal;

        public bool isOrthogonal
        {
            get
            {
                return _isOrthogonal;
            }
            set
            {
                _isOrthogonal = value;
            }
        }

        public double thickness;

        public double width;

        public DbMaterial material;
    }
}
