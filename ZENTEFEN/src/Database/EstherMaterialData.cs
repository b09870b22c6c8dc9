/*
 * Holds a material's seven Esther function tables as x-to-y dictionaries, addressed by the fixed
 * ids 1 to 7. GetFunction maps an id to its dictionary and is used by the setters, counters and
 * indexed readers. SetValue accepts each x only once per function. GetAllValues flattens every
 * table into id-tagged records in id order.
 */
using System;
using System.Collections.Generic;
using ZENTEFEN.PDM;

namespace ZENTEFEN.Database
{
    [Serializable]
    public class EstherMaterialData : EObject
    {
        /// <summary>
        /// These ids are also the indices used in EMaterial's EstherGenerMode and generation
        /// methods.
        /// </summary>
        internal const int idFeuchtespeicherfunktion = 1;
        internal const int idFluessigtransportkoeffizientSaugen = 2;
        internal const int idFluessigtransportkoeffizientWeiterverteilung = 3;
        internal const int idWaermeleitfaehigkeit = 4;
        internal const int idWasserdampfdiffusionswiderstandszahl = 5;
        internal const int idWaermeleitfaehigkeitTemperaturabhaengig= 6;
        internal const int idEnthalpieTemperaturabhaengig = 7;


        /// <summary> Adds a function value to it's function. If id or function doesn't exist throws an ArgumentOutOfRangeException. </summary>
        internal void SetValue(int functionId, double x, double y)
        {
            var f = this.GetFunction(functionId);
            if (f != null)
            {
                // A repeated x in the same function raises EBaseException instead of overwriting
                // the earlier value.
                if (!f.ContainsKey(x))
                    f.Add(x, y);
                else
                {
                    throw new EBaseException(
                        String.Format("x value is already used: x={0}", x));
                }
            }
        }

        public Dictionary<double, double> GetFunction(int functionId)
        {
            switch (functionId)
            {
                case idFeuchtespeicherfunktion:
                    return this.feuchtespeicherfunktion;
                case idFluessigtransportkoeffizientSaugen:
                    return this.fluessigtransportkoeffizientSaugen;
                case idFluessigtransportkoeffizientWeiterverteilung:
                    return this.fluessigtransportkoeffizientWeiterverteilung;
                case idWaermeleitfaehigkeit:
                    return this.waermeleitfaehigkeit;
                case idWasserdampfdiffusionswiderstandszahl:
                    return this.wasserdampfdiffusionswiderstandszahl;
                case idWaermeleitfaehigkeitTemperaturabhaengig:
                    return this.waermeleitfaehigkeitTemperaturabhaengig;
                case idEnthalpieTemperaturabhaengig:
                    return this.enthalpieTemperaturabhaengig;
                default:
                    // Any id outside 1 to 7 raises ArgumentOutOfRangeException.
                    throw new ArgumentOutOfRangeException("functionId");
            }
        }
        public int GetDataCount(int functionId)
        {
            var f = GetFunction(functionId);
            return f == null ? 0 : f.Count;
        }
        public double GetXValue(int functionId, int index)
        {
            return GetXYValue(functionId, index).Key;
        }
        public double GetYValue(int functionId, int index)
        {
            return GetXYValue(functionId, index).Value;
        }
        /// <summary>
        /// Walks the dictionary in enumeration order, not sorted by x, until it reaches the index.
        /// Each lookup is linear in the table size.
        /// </summary>
        private KeyValuePair<double, double> GetXYValue(int functionId, int index)
        {
            var f = GetFunction(functionId);
            if (f != null)
            {
                int i = 0;
                foreach (var pair in f)
                {
                    if (i == index)
                        return pair;
                    i++;
                }
            }
            // An index beyond the table returns (0,0) rather than throwing.
            return new KeyValuePair<double, double>(0, 0);
        }

        public IEnumerable<EstherMaterialDataValue> GetAllValues()
        {
            // Yields lazily, one function after another from id 1 to id 7.
            foreach (var pair in this.feuchtespeicherfunktion)
                yield return new EstherMaterialDataValue(idFeuchtespeicherfunktion, pair.Key, pair.Value);
            foreach (var pair in this.fluessigtransportkoeffizientSaugen)
                yield return new EstherMaterialDataValue(idFluessigtransportkoeffizientSaugen, pair.Key, pair.Value);
            foreach (var pair in this.fluessigtransportkoeffizientWeiterverteilung)
                yield return new EstherMaterialDataValue(idFluessigtransportkoeffizientWeiterverteilung, pair.Key, pair.Value);
            foreach (var pair in this.waermeleitfaehigkeit)
                yield return new EstherMaterialDataValue(idWaermeleitfaehigkeit, pair.Key, pair.Value);
            foreach (var pair in this.wasserdampfdiffusionswiderstandszahl)
                yield return new EstherMaterialDataValue(idWasserdampfdiffusionswiderstandszahl, pair.Key, pair.Value);
            foreach (var pair in this.waermeleitfaehigkeitTemperaturabhaengig)
                yield return new EstherMaterialDataValue(idWaermeleitfaehigkeitTemperaturabhaengig, pair.Key, pair.Value);
            foreach (var pair in this.enthalpieTemperaturabhaengig)
                yield return new EstherMaterialDataValue(idEnthalpieTemperaturabhaengig, pair.Key, pair.Value);
        }

        /// <summary>
        /// The fields are readonly, so each dictionary reference is fixed; contents change only
        /// through Clear and Add.
        /// </summary>
        public readonly Dictionary<double, double> feuchtespeicherfunktion = new Dictionary<double, double>();

        public readonly Dictionary<double, double> fluessigtransportkoeffizientSaugen = new Dictionary<double, double>();

        public readonly Dictionary<double, double> fluessigtransportkoeffizientWeiterverteilung = new Dictionary<double, double>();

        public readonly Dictionary<double, double> waermeleitfaehigkeit = new Dictionary<double, double>();

        public readonly Dictionary<double, double> wasserdampfdiffusionswiderstandszahl = new Dictionary<double, double>();

        public readonly Dictionary<double, double> waermeleitfaehigkeitTemperaturabhaengig = new Dictionary<double, double>();

        public readonly Dictionary<double, double> enthalpieTemperaturabhaengig  = new Dictionary<double, double>();
    }

    /// <summary>
    /// A flat record of one function point, tagged with its function id.
    /// </summary>
    public class EstherMaterialDataValue
    {
        public int functionId;
        public double xValue;
        public double yValue;
        public EstherMaterialDataValue(int functionId, double xValue, double yValue)
        {
            this.functionId = functionId;
            this.xValue = xValue;
            this.yValue = yValue;
        }
    }
}
