using System;
using System.Globalization;

namespace ZENTEFEN
{
    /// <summary>
    /// A (nag) message that is shown to the user every <see cref="Period"/> days until <see cref="Expiry"/>.
    /// Stored in the Persistency.
    /// </summary>
    public class EMessage
    {
        public string Id;
        public string Rtf;
        /// <summary>days between two showings</summary>
        public int Period;
        public DateTime Expiry;
        /// <summary>
        /// MinValue marks a message that has never been shown.
        /// </summary>
        public DateTime LastShown = DateTime.MinValue;

        public EMessage(string id, string rtf, string expiry, string period)
        {
            Id = id;
            Rtf = rtf;
            // An empty expiry means the message never expires. The invariant culture makes stored
            // values parse the same on every locale, and malformed text throws FormatException.
            Expiry = string.IsNullOrEmpty(expiry) ? DateTime.MaxValue : DateTime.Parse(expiry, CultureInfo.InvariantCulture);
            // An empty period gives 0.
            Period = string.IsNullOrEmpty(period) ? 0 : int.Parse(period, CultureInfo.InvariantCulture);
        }
    }
}
