namespace DBApp
{
    using ZENTEFEN.Database;
    using ZENTEFEN.Reporting;

    public partial class PrintDB
    {
        /// <summary>
        /// Drawing and layers of the construction in the WTA 6-4 report, as in the construction report.
        /// </summary>
        private static void PrintConstructionDataWELMEDEX(Reporting reporting, EConstruction construction)
        {
            // Passes nothing for the third argument, the construction's stored U-value, and the
            // surface resistances Rsi and Rse of DBModule.
            FormConstr.PrintConstruction(reporting, construction, null, construction.uValue, true, DBModule.Rsi, DBModule.Rse);
        }
    }
}
