/*
 * Prints a text block that may be split across pages. The inherited printRange marks the slice of
 * Text still to print. Each Paint call measures how much of that slice fits the clip rectangle,
 * draws it, and moves printRange to the remainder so the next call continues there. lastCharacter
 * accumulates the absolute offset reached so far.
 */
using System;
using System.Drawing;

namespace ZENTEFEN.Reporting
{
    public class PIText : PITable
    {
        /// <summary>
        /// A private copy, so settings made here never touch the shared GenericTypographic
        /// instance.
        /// </summary>
        StringFormat format = StringFormat.GenericTypographic.Clone() as StringFormat;
        TableField field;
        public int lastCharacter;

        PIText()
            : base( RpHeadlineType.NoHeadline )
        {
            AddRowStyle( RpRowSizeType.AutoSize, 0f );
            columnStyles.Add( new RpColumnStyle( RpSizeType.Percent, 100f ) );

            field = new TableField( null, 0, 0, null );
            field.borderLeft = field.borderTop = field.borderBottom = field.borderRight = false;
            field.alignment = ContentAlignment.MiddleLeft;

            AddField( field );

            minLines = 0;
            headerLines = 0;
            AllowBreakAfter = false;

            Margin = new RpPadding( 0, 2.54F, 0, 2.54F );

            field.padding = new RpPadding( 0 );
        }

        public string CurrentText
        {
            get
            {
                // Returns the slice starting at minimum, cut off at the end of the text. With 100
                // characters and a range of 40–120 it returns the 60 characters from index 40.
                return Text.Substring(printRange.minimum, Math.Min(printRange.maximum - printRange.minimum, Text.Length - printRange.minimum));
            }
        }

        public PIText( string text )
            : this()
        {
            Text = text;
        }

        public PIText( string text, Font font )
            : this( text )
        {
            Font = font;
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

        public Font Font
        {
            get
            {
                return field.font;
            }
            set
            {
                field.font = value;
            }
        }

        public override void Paint( PaintEventArgsF e )
        {
            isPrintedCompletely = false;
            CalculateCellSizes( e );
            int charactersPainted;
            int linesPainted;
            string currText = CurrentText;
            e.Graphics.MeasureString(currText, Font, e.ClipRectangle.Size, format, out charactersPainted, out linesPainted);
            // A range starting at 0 is a fresh first pass, so the running offset restarts.
            if (printRange.minimum == 0) lastCharacter = 0;
            lastCharacter += charactersPainted;
            // The page breaks only when fewer than minLines lines fit and at least two characters
            // would be left over. The constructor sets minLines to 0, which never exceeds
            // linesPainted.
            if( linesPainted < minLines && charactersPainted < currText.Length - 1 )
            {
                pageBreak = true;
            }
            else
            {
                // Narrowing maximum makes CurrentText below return only the part that fits. For
                // example, if 60 of 100 characters fit, the range becomes 0–60 and is drawn, then
                // becomes 60–100 for the next call.
                printRange.maximum = lastCharacter;

				// With DoPaint off the range still advances, so a measuring pass changes state
				// just as a drawing pass does.
				if (e.DoPaint) 
                    e.Graphics.DrawString(CurrentText, Font, Brushes.Black, e.ClipRectangle, format);
                isPrintedCompletely = (charactersPainted >= currText.Length);
                if (charactersPainted < currText.Length)
                {
                    printRange.minimum = lastCharacter;
                    printRange.maximum = Text.Length;
                }
            }
        }

        public override string ToString()
        {
            return "Text: ";
        }

    }
}
