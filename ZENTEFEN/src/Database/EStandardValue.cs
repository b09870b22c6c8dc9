/*
 * Holds a value that is either a standard value or a user value, selected by useStandard. The
 * standard value comes from the calculateStandardValue delegate with argument when one is set,
 * otherwise from the stored standardValue.
 */
using ZENTEFEN.PDM;
using System;

namespace ZENTEFEN.Database
{
    [Serializable]
    public class EStandardValue<T> : EObject
    {
        protected bool userdefined;
        protected T userValue;
        [NoDeepCopy]
        public object argument;
        /// <summary>
        /// Not serialized, so after deserialization the stored standardValue is used until a
        /// delegate is set again.
        /// </summary>
        [NonSerialized]
        public CalculateStandardValue calculateStandardValue = null;

        /**
         * Constructor needed for the XML deserialisation process.
         */
        public EStandardValue()
            : base()
        {
        }

        public EStandardValue(T value, bool useStandard)
            : this()
        {
            this.useStandard = useStandard;
            this.value = value;
            if (useStandard)
            {
                standardValue = value;
            }
        }

        /// <summary>
        /// Reads and writes only the active slot; toggling useStandard moves no data, and while a
        /// delegate is set, written standard values are stored but not returned.
        /// </summary>
        public T value { get { return (useStandard) ? GetStandardValue() : userValue; } set { if (useStandard) standardValue = value; else userValue = value; } }

        protected internal T standardValue;

        public bool useStandard { get { return !userdefined; } set { userdefined = !value; } }

        public void SetStandardValue(T value)
        {
            this.standardValue = value;
        }

        public void SetUserValue(T value)
        {
            this.userValue = value;
        }

        public T GetStandardValue()
        {
            return (calculateStandardValue != null) ? calculateStandardValue(this, argument) : standardValue;
        }

        public T GetUserValue()
        {
            return userValue;
        }

        public delegate T CalculateStandardValue(EStandardValue<T> sender, object argument);
    }
}
