using System.Collections.Generic;
using System.Drawing;
using ZENTEFEN.Tools;

namespace ZENTEFEN.Reporting {
	/// <summary>
	/// A font for all printed text.
	/// </summary>
	[System.Serializable]
	public class RpFont {
		public RpFont(string name, double sizePt, FontStyle style) {
			FontName = name;
			SizePt = sizePt;
			Style = style;
		}

		public RpFont(RpFont rpFont) {
			FontName = rpFont.FontName;
			SizePt = rpFont.SizePt;
			Style = rpFont.Style;
		}

		/// <summary>
		/// Name of the font. 
		/// </summary>
		private string fontName;

		/// <summary>
		/// The size (in Points) of the font.
		/// </summary>
		private double sizePt;

		/// <summary>
		/// The style of fhe font (boldness, italic, ...).
		/// </summary>
		private FontStyle style;

		/// <summary>
		/// Internal setters let RpBaseStyle refresh its cached instance in place.
		/// </summary>
		public string FontName {
			get { return fontName; }
			internal set { fontName = value; }
		}

		public double SizePt {
			get { return sizePt; }
			internal set { sizePt = value; }
		}

		public FontStyle Style {
			get { return style; }
			internal set { style = value; }
		}

		/// <summary>
		/// Entries are never removed, and returned Font objects are shared, so callers must not
		/// dispose them. Dictionary is not synchronized; concurrent calls need outside locking.
		/// </summary>
		private static readonly Dictionary<string, Font> fontBuffer = new Dictionary<string, Font>();

		private static string GetHashString(string fontName, double fontSizePt, FontStyle fontStyle) {
			// Example: size 10.5, Bold gives "Name|10.50|1". N2 follows the current culture and
			// rounds to two decimals, so 10.501 and 10.504 share one entry.
			return string.Format("{0}|{1:N2}|{2:N0}", fontName, fontSizePt, (int)fontStyle);
		}

		/// <summary>
		/// Get a System.Drawing.Font from a RpFont
		/// </summary>
		/// <param name="rpFont"></param>
		/// <returns></returns>
		public static Font GetSystemFont(RpFont rpFont) {
			return GetSystemFont(rpFont.fontName, rpFont.sizePt, rpFont.style);
		}

		/// <summary>
		/// Get a System.Drawing.Font for a RpBaseStyle
		/// </summary>
		/// <param name="style"></param>
		/// <returns></returns>
		public static Font GetSystemFont(RpBaseStyle style) {
			return GetSystemFont(style.FontName, style.FontSizePt, style.FontStyle);
		}

		/// <summary>
		/// Get a System.Drawing.Font from the font information.
		/// </summary>
		/// <param name="fontName"></param>
		/// <param name="fontSizePt"></param>
		/// <param name="fontStyle"></param>
		/// <returns></returns>
		public static Font GetSystemFont(string fontName, double fontSizePt, FontStyle fontStyle) {
			// see whether we've to generate a new font or it is already available from a buffer
			string hashString = GetHashString(fontName, fontSizePt, fontStyle);
			Font font;
			if (!fontBuffer.ContainsKey(hashString)) {
				// Font takes a float size, so the double is narrowed here.
				font = new Font(fontName, (float)fontSizePt, fontStyle);
				fontBuffer.Add(hashString, font);
			} else {
				font = fontBuffer[hashString];
			}
			return font;
		}
	}
}
