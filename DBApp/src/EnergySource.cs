using ZENTEFEN.UI.Tools;
using ZENTEFEN.Database;

namespace DBApp
{
    /// <summary>
    /// Serializable covers all fields, including the private _name, so renaming a field changes the
    /// serialized form.
    /// </summary>
    [System.Serializable()]
    public class EnergySource
    {
        string _name;

        public string Unit;
        /// <summary>
        /// Nutzungsgrad in unit / Brennstoffmenge;  unit =  Strom, Wärme
        /// </summary>
        public double Yield;
        /// <summary>
        /// in €, bezogen auf unit * Nutzungsgrad
        /// </summary>
        public double Cost;

        public EnergySource(string name, string unit, double yield, double cost)
        {
            _name = name;
            Unit = unit;
            this.Yield = yield;
            this.Cost = cost;
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public override string ToString()
        {
            // Shows only the name; null if constructed with null.
            return _name;
        }
    }
}
