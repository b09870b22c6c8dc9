/*
 * Wraps a picture in a one-cell table with one auto-size row, one 100 % column, zero padding and
 * no borders. Width sets both the field's fixed width and the column width. Height is the stored
 * field height or, with KeepAspectRatio, the column width scaled by the image's height-to-width
 * ratio. Both GetHeight variants return Height.
 */
using System.Drawing;

namespace ZENTEFEN.Reporting
{
    public class PIImage : PITable
    {
        TableField field;

        public PIImage( RpHeadlineType type )
            : base( type )
        {
            AddRowStyle( RpRowSizeType.AutoSize, 0f );
            columnStyles.Add( new RpColumnStyle( RpSizeType.Percent, 100f ) );
            
            field = new TableField( null, 0, 0, null );
            field.SetBorder( false );
            field.alignment = ContentAlignment.MiddleLeft;
            field.content = TableFieldContent.Image;

            AddField( field );

            // Sets minLines to 1, where PIHeadline and PIText set it to 0.
            minLines = 1;
            headerLines = 0;
            field.padding = new RpPadding( 0f );
        }

        public TableField Field
        {
            get { return field; }
        }

        public Image Image
        {
            get
            {
                return field.value as Image;
            }
            set
            {
                field.value = value;
            }
        }

        public float Width
        {
            get
            {
                return field.width;
            }
            set
            {
                if( columnStyles.Count > 0 )
                {
                    // The column width includes the field's horizontal padding; for example, 50
                    // plus 1 on each side gives 52. Nothing changes when no column style exists.
                    columnStyles[ 0 ].Width = value + field.padding.Horizontal;
                    field.width = value;
                    field.hasWidth = true;
                }
            }
        }

        public bool KeepAspectRatio
        {
            get { return Field.keepAspectRatio; }
            set { Field.keepAspectRatio = value; }
        }

        public float Height
        {
            get
            {
                if( Field.keepAspectRatio )
                {
                    // A Percent column supplies its calculated width, and any other column its
                    // requested width. For example, width 100 with a 400 × 300 image gives a
                    // height of 75. Without an image the result is 0.
                    return ( columnStyles.Count > 0 ? columnStyles[ 0 ].SizeType == RpSizeType.Percent ? columnStyles[ 0 ].CalculatedWidth : columnStyles[ 0 ].Width : 0 ) * ( Image != null ? (float)Image.Height / (float)Image.Width : 0f );
                }

                return Field.height;
            }
            set
            {
                Field.height = value;
                Field.hasHeight = true;
            }
        }

        public RpSizeType ColumnSizeType
        {
            get
            {
                if( columnStyles.Count > 0 )
                    return columnStyles[ 0 ].SizeType;
                return RpSizeType.Percent;
            }
            set
            {
                if( columnStyles.Count > 0 )
                    columnStyles[ 0 ].SizeType = value;
                
            }
        }

        /// <summary>
        /// Declared with new, so a call through a PITable-typed reference runs the base method
        /// instead.
        /// </summary>
        public new float GetHeight( PaintEventArgsF e )
        {
            return this.Height;
        }

        public override float GetHeight()
        {
            return Height;
        }
    }
}
