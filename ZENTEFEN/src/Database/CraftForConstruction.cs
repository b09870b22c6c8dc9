namespace ZENTEFEN.Database
{
    /// <summary>
    /// Gewerk, das der Konstruktionsdialog anfangs auswählt (DBModule.initialCraft).
    /// </summary>
    public class CraftForConstruction
    {
    }
}
