namespace ZENTEFEN.UI
{
	// Reporting's part of EForm (the EForm toolkit itself comes from the UI branch; merge there).
	public partial class EForm : System.Windows.Forms.UserControl
	{
		/// <summary>Scale factor of the screen fonts, saved at startup (RenderEngineDocX divides font sizes by it)</summary>
		public static float SavedAutoScaleFactor = 1f;
	}
}
