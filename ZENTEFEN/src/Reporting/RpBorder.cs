/*
 * Describes a table cell border as a style, a thickness and a color, and offers three shared
 * static instances; the color stays Color.Empty unless a constructor sets it.
 */
using System;
using System.Drawing;

namespace ZENTEFEN.Reporting {
	/// <summary>
	/// A border around a table cell.
	/// </summary>
	[Serializable]
	public class RpBorder {
		public RpBorderStyle BorderStyle;
		public double Thickness;
		public Color Color = Color.Empty;

		public RpBorder(RpBorderStyle borderStyle, double thickness) {
			BorderStyle = borderStyle;
			Thickness = thickness;
		}

		public RpBorder(RpBorderStyle borderStyle, double thickness, Color color) {
			BorderStyle = borderStyle;
			Thickness = thickness;
			Color = color;
		}

		/// <summary>
		/// Builds a recolored copy, so the source border, such as a shared static instance, stays
		/// unchanged.
		/// </summary>
		public RpBorder(RpBorder border, Color color)
			: this(border.BorderStyle, border.Thickness, color) {
		}

		/// <summary>
		/// These instances are shared and their fields are public, so a change made through one
		/// holder shows for every holder.
		/// </summary>
		private static readonly RpBorder noBorder = new RpBorder(RpBorderStyle.None, -99d);
		private static readonly RpBorder singleBorder = new RpBorder(RpBorderStyle.Single, -99d);
		private static readonly RpBorder fatBorder = new RpBorder(RpBorderStyle.Single, 0.5);

		public static RpBorder NoBorder {
			get { return noBorder; }
		}

		public static RpBorder SingleBorder {
			get { return singleBorder; }
		}

		public static RpBorder FatBorder {
			get { return fatBorder; }
		}
	}
}
