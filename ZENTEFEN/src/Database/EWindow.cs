/*
 * Window record with U-values, g-values, areas, lengths, psi values and a frame share in percent.
 * CalculateUValue forms an area-weighted U-value from the area and length terms, and
 * IsObjectEquivalentTo compares the numeric fields at float precision.
 */
using System;

namespace ZENTEFEN.Database
{
    [Serializable]
    public class EWindow : EDBObject
    {
        /// <summary>
        /// rahmenanteil is a percentage: 30 gives 0.7, and setting 0.7 stores 30.
        /// </summary>
        public double AbminderungRahmen { get { return 1 - rahmenanteil / 100; } set { rahmenanteil = (1- value) *100; } }

        /// <summary>
        /// Percent as text; the setter parses in the current culture and leaves tauD65 at 0 if
        /// parsing fails, e.g. "65" becomes 0.65.
        /// </summary>
        public string LICHTTRANS { get { return (tauD65 * 100).ToString(); } set { double.TryParse(value, out tauD65); tauD65 /= 100; } }

        public double uValue;

        public string description = "";

        public double gFactor;

        public double gCorrection;

        public double ug;

        public bool Sonderverglasung;

        public double rahmenanteil;

        public double tauD65;

        public double ag;

        public double ap;

        public double up;

        public double af;

        public double uf;

        public double lg;

        public double psig;

        public double lp;

        public double psip;

        public double CalculateUValue()
        {
            if (ag + af + ap > 0)
                return (ag * ug + af * uf + ap * up + lg * psig + lp * psip) / (ag + af + ap);
            else
                return 0;
        }

        public override bool IsObjectEquivalentTo(EDBObject obj)
        {
            bool equal = true;

            EWindow w = obj as EWindow;
            if (w == null) return false;

            equal &= base.IsObjectEquivalentTo(obj);
            equal &= (float)af == (float)w.af;
            equal &= (float)ag == (float)w.ag;
            equal &= (float)ap == (float)w.ap;
            equal &= description == w.description;
            equal &= (float)gCorrection == (float)w.gCorrection;
            equal &= (float)gFactor == (float)w.gFactor;
            equal &= (float)lg == (float)w.lg;
            equal &= (float)lp == (float)w.lp;
            equal &= (float)psig == (float)w.psig;
            equal &= (float)psip == (float)w.psip;
            equal &= (float)rahmenanteil == (float)w.rahmenanteil;
            equal &= Sonderverglasung == w.Sonderverglasung;
            equal &= (float)tauD65 == (float)w.tauD65;
            equal &= (float)uf == (float)w.uf;
            equal &= (float)ug == (float)w.ug;
            equal &= (float)up == (float)w.up;
            equal &= (float)uValue == (float)w.uValue;

            return equal;
        }
    }
}
