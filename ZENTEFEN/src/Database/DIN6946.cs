/*
 * Looks up a thermal resistance for an air layer from its thickness in millimetres, heat flux
 * direction and ventilation. Unventilated layers interpolate linearly in one of three tables
 * chosen by direction; weakly ventilated layers take half of that value, capped at 0.15; strongly
 * ventilated layers give 0.
 */
using System;

namespace ZENTEFEN.Database
{
    public static class DIN6946
    {
        public static double RValueAirlayer(double mmThickness, HeatFluxDirection direction, AirLayerVentilation ventilation)
        {
            if (ventilation == AirLayerVentilation.None)
            {
                double[] steps = new double[] { 0, 5, 7, 10, 15, 25, 50, 100, 300 };
                double[] valhu = new double[] { 0, 0.11, 0.13, 0.15, 0.16, 0.16, 0.16, 0.16, 0.16 };
                double[] valho = new double[] { 0, 0.11, 0.13, 0.15, 0.17, 0.18, 0.18, 0.18, 0.18 };
                double[] valx = new double[] { 0, 0.11, 0.13, 0.15, 0.17, 0.19, 0.21, 0.22, 0.23 };

                double[] values = new double[] { };
                if (direction == HeatFluxDirection.Up)
                    values = valhu;
                else if (direction == HeatFluxDirection.Down)
                    values = valx;
                else
                    values = valho;

                // Only the unventilated path, and the weak one through its recursive call, rejects
                // thickness below 0 or above 300 mm; strong ventilation returns 0 without
                // checking.
                if (mmThickness < 0 || mmThickness > 300)
                    throw new ArgumentOutOfRangeException("mmThickness", mmThickness, "Die Dicke der Luftschicht ist " +
                        (mmThickness < 0 ? "kleiner als 0." : "größer als 300 mm."));

                if (mmThickness == 0) return 0;

                for (int i = 0; i < steps.Length - 1; i++)
                {
                    if (mmThickness > steps[i] && mmThickness <= steps[i + 1])
                    {
                        // Example, 12 mm upward: segment 10..15 with values 0.15..0.16, so 0.15 +
                        // 0.01 * 2 / 5 = 0.154.
                        return values[i] + (values[i + 1] - values[i]) * (mmThickness - steps[i]) / (steps[i + 1] - steps[i]);
                    }
                }
            }
            else if (ventilation == AirLayerVentilation.Weak)
            {
                // Example: 300 mm downward gives 0.23 / 2 = 0.115, which stays under the cap.
                return Math.Min(0.15, RValueAirlayer(mmThickness, direction, AirLayerVentilation.None) / 2);
            }
            else if (ventilation == AirLayerVentilation.Strong)
            {
                return 0;
            }
            return 0;
        }
    }
}
