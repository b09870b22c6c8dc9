/*
 * Holds one run of report text with its font, color, dot count, overline flag and vertical
 * position, whose setters keep regular, superscript and subscript exclusive when set true.
 */
using System;
using System.Drawing;

namespace ZENTEFEN.Reporting
{
	public class PTFItem
	{
		RpFont font;
		string text;
		public Color textColor;
		bool isSuperscript, isSubscript;
		int numberOfDots;
		bool overline;

		public PTFItem(string text, string fontName, double sizePt, FontStyle style, Color textColor)
			: this(text, new RpFont(fontName, sizePt, style), textColor)
		{
		}

		public PTFItem(string text, RpFont font, Color textColor)
		{
			this.font = font;
			this.text = text;
			this.textColor = textColor;
		}

		public RpFont Font
		{
			get{ return font;}
			set{	font = value;	}
		}
		public string Text
		{
			// The stored text keeps char 11; only this getter shows it as '|'.
			get{ return text.Replace(((char)11), '|');}
			set{	text = value;	}
		}		
		public bool IsSuperscript
		{
			get{ return isSuperscript;}
			set{	isSuperscript = value;
						// Setting false clears only this flag and leaves isRegular as it was, so
						// all three flags can end up false.
						if (value)	
							isSubscript=isRegular=false;
			}
		}
		public bool IsSubscript
		{
			get{ return isSubscript;}
			set{	isSubscript = value;
						if (value)	
			         	isSuperscript=isRegular=false;
			}
		}
		bool isRegular = true;
		public bool IsRegular
		{
			get{ return isRegular;}
			set{	isRegular = value;
						if (value)	
						{
				         isSuperscript = isSubscript = false;
						}
						else
							isSuperscript = !(isSubscript = true);
			}
		}
		public int NumberOfDots
		{
			get{ return numberOfDots;}
			set{	numberOfDots = value;	}
		}

		public bool Overline
		{
			get{ return overline;}
			set{ overline = value;}
		}


		public PTFItem Copy()
		{
			// Copies every field, including the three position flags, dot count and color.
			return MemberwiseClone() as PTFItem;
		}
	}
}
