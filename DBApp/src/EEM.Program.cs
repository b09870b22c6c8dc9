namespace DBApp
{
    /// <summary>
    /// What the energy-saving project tells the program window (DBApplication) and takes from its settings.
    /// </summary>
    public partial class EEM
    {
        partial void AdjustToProgramSettings()
        {
            // Runs after NewProject. With the loan and deduction groups hidden, SyncEquity from
            // then on treats the whole net investment as equity.
            extendedEconomy = DBApplication.ExtendedEconomy;
            grpLoan.Visible = grpDeduction.Visible = extendedEconomy;
            if (!DBApplication.showContactData)
                tabControl1.TabPages.Remove(tabPageContact);
        }

        partial void OnProjectModified()
        {
            DBApplication.projectModified = true;
        }

        partial void OnProjectFileChanged(string fileName)
        {
            // DBApplication.fileName adjusts the save buttons: they exist once the program window has its tool strip
            if (DBApplication.toolStrip != null)
                DBApplication.fileName = fileName;
            // Reset even before the tool strip exists.
            DBApplication.projectModified = false;
        }
    }
}
