using System.Drawing;
using ZENTEFEN.Tools;

namespace ZENTEFEN.Reporting {
	/// <summary>
	/// A baseclass for styles of content items or cells. 
	/// Values that are not set are taken from the base style.
	/// </summary>
	[System.Serializable] 
	public abstract class RpBaseStyle {
		/// <summary>
		/// Null for root styles; subclasses decide through BaseStyle whether this field or
		/// something else supplies inherited values.
		/// </summary>
		protected readonly RpBaseStyle baseStyle;

		/// <summary>
		/// Optional collection of font attributes.
		/// </summary>
		private RpFont rpFont;

		/// <summary>
		/// Name of the preferred font for this chapter
		/// </summary>
		private string fontName;

		/// <summary>
		/// Size (in Points) of the preferred font for this chapter
		/// </summary>
		private double? fontSizePt;

		/// <summary>
		/// Style of the preferred font for this chapter
		/// </summary>
		private FontStyle? fontStyle;

		/// <summary>
		/// Foreground color for the chapter's text.
		/// </summary>
		private Color? foregroundColor;

		/// <summary>
		/// Background color for the chapter's text.
		/// </summary>
		private Color? backgroundColor;

		/// <summary>
		/// Consulted whenever a field here is unset. Every chain must end in a style that sets
		/// every value, or a getter dereferences a null base.
		/// </summary>
		protected abstract RpBaseStyle BaseStyle { get; }

		protected RpBaseStyle(RpBaseStyle baseStyle) {
			this.baseStyle = baseStyle;
		}

		/// <summary>
		/// Root constructor: all five values are set, so lookups that reach this style stop here.
		/// </summary>
		protected RpBaseStyle(string fontName, double fontSizePt, FontStyle fontStyle, Color foregroundColor, Color backgroundColor)
			: this(null) {
			this.fontName = fontName;
			this.fontSizePt = fontSizePt;
			this.fontStyle = fontStyle;
			this.foregroundColor = foregroundColor;
			this.backgroundColor = backgroundColor;
		}

		/// <summary>
		/// all font attributes 
		/// </summary>
		public RpFont RpFont {
			// One cached instance is reused and refreshed from the resolved values on each get, so
			// a previously returned object changes on the next read.
			get {
				if (rpFont == null) {
					rpFont = new RpFont(FontName, FontSizePt, FontStyle);
				} else {
					rpFont.FontName = FontName;
					rpFont.SizePt = FontSizePt;
					rpFont.Style = FontStyle;
				}
				return rpFont;
			}
			// Copies the three values instead of keeping the object; a null value throws
			// NullReferenceException.
			set {
				fontName = value.FontName;
				fontSizePt = value.SizePt;
				fontStyle = value.Style;
			}
		}

		/// <summary>
		/// Name of the preferred font for this cell
		/// </summary>
		public string FontName {
			get { return fontName ?? BaseStyle.FontName; }
			set { fontName = value; }
		}

		/// <summary>
		/// Size (in Points) of the preferred font for this cell
		/// </summary>
		public double FontSizePt {
			get { return fontSizePt ?? BaseStyle.FontSizePt; }
			set { fontSizePt = value; }
		}

		/// <summary>
		/// Style of the preferred font for this cell
		/// </summary>
		public FontStyle FontStyle {
			get { return fontStyle ?? BaseStyle.FontStyle; }
			set { fontStyle = value; }
		}

		/// <summary>
		/// Foreground color for the text in this cell.
		/// </summary>
		public Color ForegroundColor {
			get { return GetForegroundColor(false); }
			set { foregroundColor = value; }
		}

		/// <summary>
		/// The base is asked with noCorrection true, so the contrast fallback runs only once, at
		/// the outermost style, against this style's resolved BackgroundColor. Only Color.Empty
		/// triggers it, not an ARGB colour with the same components.
		/// </summary>
		private Color GetForegroundColor(bool noCorrection) {
			var colorTemp = foregroundColor ?? BaseStyle.GetForegroundColor(true);
			if (!noCorrection && colorTemp == Color.Empty) {
				colorTemp = Helpers.GetContrastColor(BackgroundColor);
			}
			return colorTemp;
		}

		/// <summary>
		/// Background color for this cell.
		/// </summary>
		public Color BackgroundColor {
			get { return backgroundColor ?? BaseStyle.BackgroundColor; }
			set { backgroundColor = value; }
		}

		/// <summary>
		/// Copies raw overrides only, so values unset in the source stay inherited here; the base
		/// link is not copied.
		/// </summary>
		internal virtual void CopyOverriddenValuesFromStyle(RpBaseStyle value) {
			fontName = value.fontName;
			fontSizePt = value.fontSizePt;
			fontStyle = value.fontStyle;
			foregroundColor = value.foregroundColor;
			backgroundColor = value.backgroundColor;
		}
	}
}
