/*
 * Holds four-sided padding as floats. The four-value constructor takes left, top, right and bottom
 * in that order. Horizontal and Vertical sum the opposite sides, so left 1 and right 3 give 4.
 * Empty is all zero.
 */
namespace ZENTEFEN.Reporting
{
    public struct RpPadding
    {
        public static readonly RpPadding Empty = new RpPadding(0);

        public float Bottom;
        public float Left;
        public float Right;
        public float Top;

        public RpPadding(float all )
        {
            Top = Left = Right = Bottom = all;
        }

        public RpPadding(float left, float top, float right, float bottom)
        {
            Top = top;
            Left = left;
            Right = right;
            Bottom = bottom;
        }

        public float Horizontal
        {
            get
            {
                return Left + Right;
            }
        }

        public float Vertical
        {
            get
            {
                return Top + Bottom;
            }
        }
    }
}
