/*
 * Describes a glazing with one to five panes, each with a conductivity lambdaN, a thickness dN
 * stored in metres and a value alpha_eN, plus overall tau_ges, U-value and g-value. rho_ges is
 * derived from tau_ges and the alpha values of the panes in use, and IsValidEDBObject requires
 * positive values for exactly those panes.
 */
using System;
using System.Linq;

namespace ZENTEFEN.Database
{
    [Serializable]
    public class EGlazing : EDBObject
    {
        public string description = "";

        public double lambda1 = 0.8;

        public double d1 = 0.004;

        public double lambda2 = 0.8;

        public double d2 = 0.004;

        public double lambda3 = 0.8;

        public double d3 = 0.004;

        public double lambda4 = 0.8;

        public double d4 = 0.004;

        public double lambda5 = 0.8;

        public double d5 = 0.004;

        private int numberOfPanes;

        public int NumberOfPanes
        {
            get
            {
                // A count outside 1..5, including the unset default of 0, is replaced by 3 and
                // stored, so a new glazing reports three panes.
                if (numberOfPanes < 1 || numberOfPanes > 5) numberOfPanes = 3;
                return numberOfPanes;
            }
            set { numberOfPanes = value; }
        }

        public bool thicknessAndHeatConductivityAreKnown;

        public double alpha_e1 = 0.1;

        public double alpha_e2 = 0.1;

        public double alpha_e3 = 0.1;

        public double alpha_e4 = 0.1;

        public double alpha_e5 = 0.1;

        public double tau_ges = 0.4;

        public double uValueGlass;

        public double gValue;

        /// <summary>
        /// Millimetre views of the stored metre values, e.g. setting d1_mm = 4 stores d1 = 0.004.
        /// </summary>
        public double d1_mm { get { return d1 * 1000; } set { d1 = value * 0.001; } }
        public double d2_mm { get { return d2 * 1000; } set { d2 = value * 0.001; } }
        public double d3_mm { get { return d3 * 1000; } set { d3 = value * 0.001; } }
        public double d4_mm { get { return d4 * 1000; } set { d4 = value * 0.001; } }
        public double d5_mm { get { return d5 * 1000; } set { d5 = value * 0.001; } }

        public double rho_ges
        {
            get
            {
                // With the defaults and three panes: 1 - 0.4 - 3 * 0.1 = 0.3; with five panes 1 -
                // 0.4 - 0.5 = 0.1. A negative remainder is clamped to 0.
                double refl = 1 - tau_ges;
                if (NumberOfPanes >= 1) refl -= alpha_e1;
                if (NumberOfPanes >= 2) refl -= alpha_e2;
                if (NumberOfPanes >= 3) refl -= alpha_e3;
                if (NumberOfPanes >= 4) refl -= alpha_e4;
                if (NumberOfPanes >= 5) refl -= alpha_e5;

                return Math.Max(refl, 0);
            }
        }

        public override bool IsValidEDBObject()
        {
            bool valid = uValueGlass > 0;
            valid &= tau_ges > 0;
            // rho_ges must stay above 0, so tau_ges plus the alpha values of the used panes must
            // sum to less than 1.
            valid &= rho_ges > 0;
            valid &= alpha_e1 > 0;
            valid &= NumberOfPanes < 2 || alpha_e2 > 0;
            valid &= NumberOfPanes < 3 || alpha_e3 > 0;
            valid &= NumberOfPanes < 4 || alpha_e4 > 0;
            valid &= NumberOfPanes < 5 || alpha_e5 > 0;
            // Thickness and conductivity are checked only when marked as known, and only for panes
            // up to NumberOfPanes.
            if(thicknessAndHeatConductivityAreKnown)
            {
                valid &= d1 > 0 && lambda1 > 0;
                valid &= NumberOfPanes < 2 || d2 > 0 && lambda2 > 0;
                valid &= NumberOfPanes < 3 || d3 > 0 && lambda3 > 0;
                valid &= NumberOfPanes < 4 || d4 > 0 && lambda4 > 0;
                valid &= NumberOfPanes < 5 || d5 > 0 && lambda5 > 0;
            }

            return valid;
        }
    }
}
