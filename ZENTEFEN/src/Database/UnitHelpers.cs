namespace ZENTEFEN.Tools
{
    /// <summary>
    /// Conversion of lengths between units.
    /// </summary>
    public static class UnitHelpers
    {
        /// <summary>
        /// The length given in unit <paramref name="from"/> as a value in unit <paramref name="to"/>.
        /// </summary>
        public static double GetValue(LengthUnits from, LengthUnits to, double value)
        {
            // Converts through metres. For example, 25 mm to cm gives 25 * 0.001 / 0.01 = 2.5.
            return value * MetresPer(from) / MetresPer(to);
        }

        static double MetresPer(LengthUnits unit)
        {
            switch (unit)
            {
                case LengthUnits.Centimeters:
                    return 0.01;
                case LengthUnits.Millimeters:
                    return 0.001;
                // Any other unit, including values outside the enum, counts as metres.
                default:
                    return 1.0;
            }
        }
    }
}
