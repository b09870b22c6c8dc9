namespace DBApp
{
    using System.Windows.Forms;

    using ZENTEFEN.Database;

    /// <summary>
    /// The choice of a construction: the DBModule window in pick mode on the constructions.
    /// </summary>
    public partial class TabPagePanel
    {
        partial void PickConstruction(ref EConstruction picked)
        {
            using (DBModule dbModulePick = new DBModule(Entities.Constructions, true))
            {
                // Only an OK with a positive id replaces picked. On cancel it stays null, and the
                // caller keeps its construction.
                if (dbModulePick.ShowDialog(FindForm()) == DialogResult.OK && dbModulePick.pickedDataId > 0)
                    picked = DBTools.GetConstructionFromDB(dbModulePick.pickedDataId, true);
            }
        }
    }
}
