/*
 * Stores the parameters of an installation component as a list of DataEntry items keyed by their
 * name, with dictionary-like access through GetValue, SetValue, Remove and GetKeys over a linear
 * search. DataEntry holds one value as a string and converts it on demand to double, int or bool,
 * falling back to 0 or false when parsing fails. IsObjectEquivalentTo compares type, description
 * and every entry's string and default flag.
 */
using ZENTEFEN.PDM;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZENTEFEN.Database
{
    [Serializable]
    public class EInstallationComponent : EDBObject
    {
        public EInstallationComponentTypes type;

        private EList<DataEntry> values;

        public string description = "";

        public EInstallationComponent()
        {
            values = new EList<DataEntry>();

        }

        public bool ContainsKey(string key)
        {
            return GetValue(key) != null;
        }

        public DataEntry GetValue(string key)
        {
            // Linear search returning the first entry with that name, or null when none exists.
            return values.Find(v => v.name == key);
        }

        public void SetValue(string key, DataEntry value)
        {
            // Removing first keeps names unique; the replacement goes to the end of the list, and
            // the passed entry's own name is overwritten with key.
            Remove(key);
            value.name = key;
            values.Add(value);
        }

        public IEnumerable<string> GetKeys()
        {
            foreach(DataEntry de in values)
            {
                yield return de.name;
            }
        }

        public void Remove(string key)
        {
            DataEntry de = GetValue(key);

            if (de != null)
                values.Remove(de);
        }

        public override bool IsObjectEquivalentTo(EDBObject obj)
        {
            // The base check rejects null and compares names; an object of any other type returns
            // false even if that passes.
            bool equal = base.IsObjectEquivalentTo(obj);
            if(obj is EInstallationComponent)
            {
                EInstallationComponent icObj = (obj as EInstallationComponent);
                equal &= (icObj.name == this.name);
                equal &= (icObj.type == this.type);
                equal &= (icObj.description == this.description);
                // With equal counts and unique names, finding each of this object's keys in the
                // other shows both hold the same set of keys; a missing key returns false at once.
                equal &= (icObj.values.Count == this.values.Count);
                if (equal)
                {
                    foreach (string dataEntryName in GetKeys())
                    {
                        DataEntry de2 = icObj.GetValue(dataEntryName);
                        if (de2 == null) return false;
                        DataEntry de1 = GetValue(dataEntryName);
                        equal &= (de2.valueString == de1.valueString);
                        equal &= (de2.useDefault == de1.useDefault);
                    }
                }
                return equal;
            }
            return false;
        }
    }

    [Serializable]
    public class DataEntry : EObject
    {
        public string valueString;
        /// <summary>
        /// true, if this value is standard for the corresponding type.
        /// </summary>
        public bool useDefault;

        public DataEntry()
        {
        }

        public DataEntry(string valueString, bool useDefault)
        {
            this.valueString = valueString;
            this.useDefault = useDefault;
        }

        /**
         * Converts the value of the member valueString to a value type double.
         * 
         * @return the parsed value or 0, if the parsing failed.
         */
        public double ValueDouble
        {
            get
            {
                double result;
                // TryParse here uses the current culture, so "1,5" and "1.5" parse differently
                // depending on it; a null or unparsable string gives 0.
                if (double.TryParse(valueString, out result))
                {
                    return result;
                }
                return 0;
            }
        }

        /**
         * Converts the value of the member valueString to an integer.
         * 
         * @return the parsed value or 0, if the parsing failed.
         */
        public int ValueInt
        {
            get
            {
                int result;
                if (int.TryParse(valueString, out result))
                {
                    return result;
                }
                return 0;
            }
        }

        /**
         * Converts the value of the member valueString to a boolean.
         * 
         * @return the parsed value or false, if the parsing failed.
         */
        public bool ValueBool
        {
            get
            {
                bool result;
                // bool.TryParse accepts only "true" or "false", ignoring case and surrounding
                // whitespace, so "1" gives false.
                if (bool.TryParse(valueString, out result))
                {
                    return result;
                }
                return false;
            }
        }

        public string ValueString
        {
            get
            {
                return valueString;
            }
        }
    }

    public class DataEntryContainer : EObject
    {
        public Dictionary<int, DataEntry> values = new Dictionary<int, DataEntry>();
    }
}
