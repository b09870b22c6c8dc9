/*
 * Holds plain style records for the rows and columns of report tables. A row stores its sizing
 * mode, requested height and vertical bounds, and it can own a separate list of column styles that
 * AddColumnStyle fills. A column stores its sizing mode, requested width and horizontal bounds.
 * CalculatedHeight and CalculatedWidth start at -1 and hold whatever size is assigned later.
 * PIImage reads CalculatedWidth of a Percent column to derive its height.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace ZENTEFEN.Reporting
{
    /// <summary>
    /// Empty base for both style kinds; the protected constructor allows only derived instances.
    /// Because it is declared in this namespace, it is the base these classes use rather than the
    /// Windows Forms class of the same name.
    /// </summary>
    public abstract class TableLayoutStyle
    {
        protected TableLayoutStyle()
        {
        }
    }

    public class RpRowStyle : TableLayoutStyle
    {
        RpRowSizeType sizeType;
        float height;
        /// <summary>
        /// Stays null until the first AddColumnStyle call creates it.
        /// </summary>
        public List<RpColumnStyle> columnStyles;
        public float minHeight;
        public float top;
        public float bottom;
        public bool hasSeparateColumnStyles = true;
        /// <summary>
        /// Starts at -1 until a calculated height is assigned.
        /// </summary>
        float calculatedHeight = -1f;

        public RpRowStyle()
        {
        }

        public RpRowStyle( RpRowSizeType sizeType )
            : this()
        {
            SizeType = sizeType;
        }

        public RpRowStyle( RpRowSizeType sizeType, float height )
            : this( sizeType )
        {
            Height = height;
        }

        public RpRowSizeType SizeType
        {
            get
            {
                return sizeType;
            }
            set
            {
                sizeType = value;
            }
        }

        public float Height
        {
            get
            {
                return height;
            }
            set
            {
                height = value;
            }
        }

        public float CalculatedHeight
        {
            get
            {
                return calculatedHeight;
            }
            set
            {
                calculatedHeight = value;
            }
        }

        /// <summary>
        /// Creates the list on first use, appends the new style and returns it, so the caller can
        /// set further fields such as minWidth.
        /// </summary>
        public RpColumnStyle AddColumnStyle( RpSizeType sizeType, float width )
        {
            RpColumnStyle rpColumnStyle = new RpColumnStyle( sizeType, width );
            if( columnStyles == null )
                columnStyles = new List<RpColumnStyle>();
            columnStyles.Add( rpColumnStyle );
            return rpColumnStyle;
        }

    }

    public class RpColumnStyle : TableLayoutStyle
    {
        RpSizeType sizeType;
        float width;
        public float minWidth;
        public float left;
        public float right;
        /// <summary>
        /// Starts at -1 until a calculated width is assigned. PIImage multiplies this value by the
        /// image aspect ratio for Percent columns.
        /// </summary>
        float calculatedWidth = -1f;

        public RpColumnStyle()
        {
        }

        public RpColumnStyle( RpSizeType sizeType )
            : this()
        {
            this.SizeType = sizeType;
        }

        public RpColumnStyle( RpSizeType sizeType, float width )
            : this( sizeType )
        {
            this.Width = width;
        }

        public RpSizeType SizeType
        {
            get
            {
                return sizeType;
            }
            set
            {
                sizeType = value;
            }
        }

        public float Width
        {
            get
            {
                return width;
            }
            set
            {
                width = value;
            }
        }

        public float CalculatedWidth
        {
            get
            {
                return calculatedWidth;
            }
            set
            {
                calculatedWidth = value;
            }
        }
    }
}
