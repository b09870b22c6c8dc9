using System;

namespace ZENTEFEN.Database
{
    /// <summary>
    /// unit and description start as empty strings, and all numeric fields start at zero.
    /// </summary>
    [Serializable]
    public class EEnergySource : EDBObject
    {
        /// <summary>
        /// Heizwert in [Wh/l] für flüssige oder [Wh/kg] für gasförmige Brennstoffe
        /// </summary>
        public double hu;

        public string unit = "";

        public double cost;

        public double baseCost;

        public double annualIncrease;

        public double co2;

        public double no2;

        public double so2;

        public double co;

        public double cxhy;

        public int typeEpH;

        public string description = "";
    }
}
