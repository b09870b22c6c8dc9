/*
 * An installation pairs a name and its annual energy demand e with the energy sources it can use.
 * ToString returns the name.
 */
using System.Collections.Generic;
using ZENTEFEN.UI.Tools;
using ZENTEFEN.Database;

namespace DBApp
{
    [System.Serializable()]
    public class Installation
    {
        string _name;
        /// <summary>
        /// jährlicher Energiebdarf
        /// </summary>
        public double e;
        
        public List<EnergySource> Source;

        public Installation(string name, double e, params EnergySource[] sources)
        {
            _name = name;
            this.e = e;
            // A new list is filled from the params array, so later changes to the caller's array
            // do not affect Source. A call with no sources leaves Source empty rather than null.
            Source = new List<EnergySource>();
            Source.AddRange(sources);
        }

        public string Name {
            get { return _name; }
            set { _name = value; }
        }

        public override string ToString()
        {
            return _name;
        }
    }
}
