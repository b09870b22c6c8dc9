/*
 * Computes a glazing's g-value as its direct transmittance tau_ges plus the share of absorbed
 * solar energy that passes inward. The formula depends on the pane count. CalculateGValue is the
 * only public entry point and dispatches to a one-, two- or three-pane helper. For three panes it
 * uses the detailed helper when pane thickness and conductivity are known, and the equal-split
 * helper otherwise. Rsi and Rse default to 0.13 and 0.04.
 */
using System;

namespace ZENTEFEN.Database
{
	public static class EGlazingCalculator
	{
		/// <summary>
		/// Calculate G-Value for Glazing
		/// </summary>
		/// <param name="glazing">glazing</param>
		/// <param name="Rsi">Rsi: Surface resistance inside</param>
		/// <param name="Rse">Rse: Surface resistance outside</param>
		/// <returns></returns>
		public static double CalculateGValue(EGlazing glazing, double Rsi = 0.13, double Rse = 0.04)
		{
			// Sources used:
			// http://de.wilsonincorp.com/g-value-besteimmung-von-solarfaktoren

			switch (glazing.NumberOfPanes)
			{
				case 1:
					return CalculateGValue1Pane(glazing.alpha_e1, glazing.tau_ges, Rsi, Rse);
					
				case 2:
					return CalculateGValue2Panes(glazing.alpha_e1, glazing.alpha_e2, glazing.tau_ges, glazing.uValueGlass, Rsi, Rse);
					
				case 3:
					if (glazing.thicknessAndHeatConductivityAreKnown)
						return CalculateGValue3Panes(glazing.alpha_e1, glazing.alpha_e2, glazing.alpha_e3, glazing.tau_ges, glazing.uValueGlass,
							glazing.d1, glazing.lambda1, glazing.d3, glazing.lambda3, Rsi, Rse);
					else
						return CalculateGValue3Panes(glazing.alpha_e1, glazing.alpha_e2, glazing.alpha_e3, glazing.tau_ges, glazing.uValueGlass,
							Rsi, Rse);
					

				// Any pane count other than 1, 2 or 3 is rejected with
				// ArgumentOutOfRangeException.
				default:
					throw new ArgumentOutOfRangeException("glazing", glazing.NumberOfPanes, "nur Ein-, Zwei- und Dreifachverglasungen sind zur Zeit möglich");
					
			}
		}

		private static double CalculateGValue1Pane(double alpha_e, double tau_ges, double Rsi = 0.13, double Rse = 0.04)
		{
			double k = 1 / Rsi; // inside heat transfer coefficent
			double l = 1 / Rse; // outside heat transfer coefficent
			// The inward share of the absorbed energy is k/(k+l). With the defaults, k≈7.69 and
			// l=25, so m1≈0.235·alpha_e. For example, alpha_e=0.1 and tau_ges=0.8 give 0.8235.
			double m1 = alpha_e * k / (k + l);

			return tau_ges + m1;
		}

		private static double CalculateGValue2Panes(double alpha_e1, double alpha_e2, double tau_ges, double U, double Rsi = 0.13, double Rse = 0.04)
		{
			// A non-positive U returns g=0 instead of dividing by zero.
			if (U <= 0)
				return 0;

			double Rg = 1 / U;	// thermal resistance
			// This is the resistance between the panes, left after removing both surface
			// resistances. For U=1.1, Rg≈0.909 and m≈0.739.
			double m = Rg - Rsi - Rse;
			// Example: alpha_e1=0.1, alpha_e2=0.05 and U=1.1 give
			// m2=1.1·(0.15·0.04+0.05·0.739)≈0.047.
			double m2 = U * ((alpha_e1 + alpha_e2) * Rse + alpha_e2 * m);
			return tau_ges + m2;
		}

		private static double CalculateGValue3Panes(double alpha_e1, double alpha_e2, double alpha_e3, double tau_ges, double U,
			double d1, double lambda1, double d3, double lambda3, double Rsi = 0.13, double Rse = 0.04)
		{
			if (U <= 0)
				return 0;

			// assume equal Rg1/Rg2
			double g1 = d1 / lambda1;
			double g2 = d3 / lambda3;

			double f = 1 / U;
			double Rg = f - Rsi - Rse;
			// m and n split the gap resistance Rg into two parts that sum to Rg, shifted by the
			// difference between the pane resistances g1 and g2. Because o and p are their
			// inverses, alpha_e3/p equals alpha_e3·n.
			double m = (Rg + g1 - g2) / 2;
			double n = (Rg - g1 + g2) / 2;
			double o = 1 / m;
			double p = 1 / n;
			double q = 1 / Rse;
			double r = U * (alpha_e3 / p + (alpha_e3 + alpha_e2) / o + (alpha_e3 + alpha_e2 + alpha_e1) / q);
			
			return tau_ges + r;
		}

		[Obsolete("Before thickness and heat conductivity were stored in DB.", false)]
		private static double CalculateGValue3Panes(double alpha_e1, double alpha_e2, double alpha_e3, double tau_ges, double U,
			double Rsi = 0.13, double Rse = 0.04)
		{
			if (U <= 0)
				return 0;

			double f = 1 / U;
			double Rg = f - Rsi - Rse;
			// Without pane data, the gap resistance is split into two equal halves.
			double l = Rg / 2;
			double m = Rg / 2;
			double n = 1 / l;
			double o = 1 / m;
			double p = 1 / Rse;
			double r = U * (alpha_e3 / o + (alpha_e3 + alpha_e2) / n + (alpha_e3 + alpha_e2 + alpha_e1) / p);
			
			return tau_ges + r;
		}
	}
}
