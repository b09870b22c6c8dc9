namespace DBApp
{
    /// <summary>
    /// What the output dialog takes from the settings of the program window (DBApplication).
    /// </summary>
    public partial class DlgPrint
    {
        partial void AdjustToProgramSettings()
        {
            // Runs from the constructor after InitializeComponent, so btnWord exists.
            btnWord.Visible = DBApplication.EnableWordExport;
        }
    }
}
