using System.Drawing;

namespace ZENTEFEN.Database
{
	/// <summary>
	/// Static settings shared by every Glaser diagram. Changes apply to all diagrams drawn
	/// afterwards.
	/// </summary>
	public static class GlaserSettings
	{
		public static bool drawTemperatureCurve = false;

		public static bool drawLayers = true;

		public static Color colorSaettigungsdampfdruck = Color.Green;		// Vorher: Lime. In Bildschirmanzeige und schwarz-weiß PDF nicht zu unterscheiden.
		public static float widthSaettigungsdampfdruck = 2;

		public static Color colorDampfdruck = Color.Blue;					// Vorher: Magenta. In Bildschirmanzeige und schwarz-weiß PDF nicht zu unterscheiden.
		public static float widthDampfdruck = 2;

		public static Color colorTemperatur = Color.DarkRed;				// Vorher: Red. In Bildschirmanzeige und schwarz-weiß PDF nicht zu unterscheiden.
		public static float widthTemperatur = 2;

		public static Color colorTauwasserausfall = Color.Red;
		public static float widthTauwasserausfall = 2;

		public static Color colorMarker = Color.Black;
		public static float widthMarker = 2;
	}
}
