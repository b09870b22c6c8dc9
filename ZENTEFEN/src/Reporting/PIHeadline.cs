/*
 * Builds a one-cell table that prints a headline and registers it for the table of contents. The
 * constructor creates one auto-size row and one 100 % column. That column holds a borderless text
 * field, aligned left and middle, with zero padding. Text stores the string both in that field and
 * as TOCItem, and Type picks the contents indent. The image overload inserts a fixed-width column
 * in front for the picture and moves the text into column 1.
 */
using System;
using static ZENTEFEN.Reporting.Reporting;
using System.Drawing;

namespace ZENTEFEN.Reporting
{
    public class PIHeadline : PITable
    {
        public static float deltaHeadline = 2.54f;
        public static bool useDeltaHeadLine = false;

        RpHeadlineType type;
        TableField field;

        public PIHeadline( string text, RpHeadlineType type )
            : base( type )
        {
            AddRowStyle( RpRowSizeType.AutoSize, 0f );
            columnStyles.Add( new RpColumnStyle( RpSizeType.Percent, 100f ) );

            field = new TableField( null, 0, 0, null );
            // Each border is switched off individually, because TableField starts with all four
            // on.
            field.borderLeft = field.borderTop = field.borderBottom = field.borderRight = false ;
            field.alignment = ContentAlignment.MiddleLeft;

            AddField( field );

            minLines = 0;
            headerLines = 0;
            AllowBreakAfter = false;

            // The arguments are left, top, right and bottom, giving 2.54 above the headline and
            // 7.62 below it.
            Margin = new RpPadding( 0, 2.54f, 0, 7.62f );

            // Padding is zeroed before Type is set. The Headline1 branch of the Type setter adds
            // top padding, and this line would otherwise erase it.
            field.padding = new RpPadding( 0f );

            Text = text;
            Type = type;
        }

        public PIHeadline( string text, RpHeadlineType type, RpItemImage image )
            : this( text, type )
        {
            double imageWidth = image.Image.GetWidth();
            // The image column goes in at index 0 with the picture's width, so the text field has
            // to move to column 1.
            columnStyles.Insert( 0, new RpColumnStyle( RpSizeType.Absolute, ( float )imageWidth ) );
            field.column = 1;
            field.padding.Left = 15f;
            TableField imageField = RenderEngineGDI.MakePIImage( image ).Field;
            AddField( imageField );
            imageField.content = TableFieldContent.Image;
            // The image cell takes the background colour of the headline style for this type.
            imageField.BackgroundColor = DefaultStyleCollection.GetHeadlineStyle( type ).BackgroundColor;
        }

        public TableField Field
        {
            get
            {
                return field;
            }
        }

        public string Text
        {
            get
            {
                return field.value as string;
            }
            set
            {
                field.value = TOCItem = value;
            }
        }
        public override string ToString()
        {
            return "Headline: " + Text;
        }

        public override string TOCText
        {
            get
            {
                // An explicitly set TOC text wins. Otherwise only section and level-1 headlines
                // supply their text, and deeper levels return null.
                if( base.TOCText != null )
                    return base.TOCText;
                switch( Type )
                {
                    case RpHeadlineType.HeadlineSection:
                    case RpHeadlineType.Headline1:
                        return Text;
                }
                return null;
            }
            set
            {
                base.TOCText = value;
            }
        }

        public RpHeadlineType Type
        {
            get
            {
                return type;
            }
            private set
            {
                type = value;

                // The indent grows with the level, from 0 for sections to 3. Any other type leaves
                // TOCIndent unchanged.
                switch( type )
                {
                    case RpHeadlineType.HeadlineSection:
                        TOCIndent = 0;
                        break;
                    case RpHeadlineType.Headline1:
                        field.padding.Top = 0.762f;
						TOCIndent = 1;
                        break;
                    case RpHeadlineType.Headline2:
						TOCIndent = 2;
                        break;
                    case RpHeadlineType.Headline3:
                        TOCIndent = 3;
                       break;
                }
            }
        }

    }
}
