using System;

namespace ZENTEFEN
{
    /// <summary>
    /// Exception of the framework.
    /// </summary>
    [Serializable]
    public class EBaseException : Exception
    {
        /// <summary>
        /// Carries only a message; there is no constructor taking an inner exception.
        /// </summary>
        public EBaseException(string message)
            : base(message)
        {
        }
    }
}
