/*
 * Holds a location's climate: twelve monthly temperatures, a 12×8×5 solar radiation array,
 * position, height and a reference flag; DataComplete treats a month as missing when its
 * temperature or its first radiation entry is exactly 0.
 */
using System;

namespace ZENTEFEN.Database
{
    [Serializable]
    public class EClimateData : EDBObject
    {
        public bool DataComplete()
        {
            int i = 0;
            for(i = 0; i < 12; i++)
            {
                if (Temperature[i] == 0 || SolarRadiation[i, 0, 0] == 0)
                    break;
            }

            return i == 12;
        }

        public double NormOutdoorTemp;

        public bool isReferenceClimate = false;

        public double[] Temperature = new double[12];

        public double Height;

        public double Latitude;

        public double Longitude;

        public double[,,] SolarRadiation = new double[12, 8, 5];

        public string description = "";

        public int Region;
    }
}
