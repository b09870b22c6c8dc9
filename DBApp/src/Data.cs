/*
 * Plain data holders that group calculation inputs: a tab page's craft, area, drawing style and
 * two constructions; an installation paired with an energy source; and investment, loan and tax
 * parameters. The first three types are marked serializable, but ExtendedEconomicsResults is not.
 * Nothing here validates input, and the only computed value is the loan sum derived from the
 * economics fields.
 */
using ZENTEFEN.UI;
using ZENTEFEN.Database;
using ZENTEFEN.UI.Tools;

namespace DBApp
{
    [System.Serializable()]
    public class TabPagePanelData
    {
        public Crafts Craft;
        public CalcSize Area;
        public DrawingStyle DrawingStyle;
        public EConstruction eConstruction1;
        public EConstruction eConstruction2;

        public TabPagePanelData(Crafts craft, CalcSize area, DrawingStyle drawingStyle, 
                EConstruction eConstr1, EConstruction eConstr2)
        {
            Craft = craft;
            Area = area;
            DrawingStyle = drawingStyle;
            eConstruction1 = eConstr1;
            eConstruction2 = eConstr2;
        }
    }

    [System.Serializable()]
    public class InstallationData
    {
        public Installation installation;
        public EnergySource energySource;

        public InstallationData(Installation installation, EnergySource energySource)
        {
            this.installation = installation;
            this.energySource = energySource;
        }
    }

    [System.Serializable()]
    public class EconomicsData
    {
        public CalcSize invest;
        public double energySourceCost;
        public double capitalInterest;
        public double energyPriceIncrease;

        /// <summary>
        /// This is computed on every read and not stored, so it follows later changes to invest,
        /// equity or subsidy, and it throws if invest is null. Example: invest.result 50000, equity
        /// 10000 and subsidy 5000 give 35000. The result turns negative when equity plus subsidy
        /// exceed the investment.
        /// </summary>
        public double initialLoanSum => invest.result - equity - subsidy;

        public double annualPriceIncrease;
        public double equity;
        public double loanInterestRate;
        public double loanDuration;
        public double loanRedemptionRate;
        public bool withDeduction;
        public double taxRate;
        public double abschreibungszeit;
        public double subsidy;

        /// <summary>
        /// Only the four basic inputs are set here. The loan, tax, deduction and subsidy fields
        /// keep their defaults of 0 or false until assigned, so right after construction
        /// initialLoanSum equals invest.result.
        /// </summary>
        public EconomicsData(CalcSize invest, double energySourceCost, 
                double capitalInterest, double energyPriceIncrease)
        {
            this.invest = invest;
            this.energySourceCost = energySourceCost;
            this.capitalInterest = capitalInterest;
            this.energyPriceIncrease = energyPriceIncrease;
        }
    }
    /// <summary>
    /// in ExtendedEconomicsResults bzw. in RESULT_FIELDS_EXTE_LOAN müssen neue Felder hinzugefügt werden.
    /// </summary>
    public class ExtendedEconomicsResults
    {
        public int    year;
        public double energyCostSavings;
        public double calculatoryInterest;
        public double equity;
        public double taxSavingsDeduction;
        public double capitalReflux;

        public double loanRestAmount;
        public double loanAnnuity;
        public double loanInterest;
        public double redemption;
        public double deduction;

        public double expenses;
        public double costSavings;
        public double payback;
    }
}
