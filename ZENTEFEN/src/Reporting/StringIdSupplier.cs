using System;
using System.Collections.Generic;

namespace ZENTEFEN.Reporting
{
    /// <summary>
    /// This class supplies unique id strings. 
    /// </summary>
    public sealed class StringIdSupplier
    {
        private const String Prefix = "rId";

        /// <summary>
        /// Returns a unique id string and increases the counter.
        /// </summary>
        /// <param name="obj">object for which we want an id (for example a ConfigFile etc.)</param>
        public String NewId(Object obj)
        {
            // Each object has its own counter starting at 1, so ids are unique per object only.
            // The first id is "rId1".
            if (!_counters.ContainsKey(obj))
            {
                _counters[obj] = 1;
            }

            return String.Format("{0}{1}", Prefix, _counters[obj]++);
        }

        /// <summary>
        /// Changes the counter.
        /// </summary>
        /// <param name="obj">object for which the counter should be changed</param>
        /// <param name="newValue">the new value</param>
        public void SetCounter(Object obj, UInt32 newValue)
        {
            // The next NewId for obj returns "rId" followed by newValue.
            _counters[obj] = newValue;
        }

        private readonly Dictionary<Object, UInt32> _counters = new Dictionary<object, uint>();
    }
}
