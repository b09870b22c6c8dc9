/*
 * Records which conditions apply to a construction as groups of boolean fields whose names share a
 * prefix: conditionNotNecessary (1 to 8), conditionNotPossible (1 to 9) and
 * conditionWithRestrictions (1 to 4), plus the single conditionWithoutRestrictions flag. The group
 * properties find their fields by reflection, matching the name prefix and the bool type, so they
 * can test, set or count a whole group without naming its members. IsChecked combines all groups,
 * and GetText maps a field name to its display text.
 */
using System;
using System.Linq;
using System.Reflection;
using ZENTEFEN.PDM;

namespace ZENTEFEN.Database
{
    [Serializable]
    public class EGlaserConditions : EObject
    {
        /// <summary>
        /// Adding or renaming a bool field here changes what AnyConditionNotNecessary and
        /// NumberOfConditionsNotNecessary see without further code, but GetText needs a matching
        /// case; commentNotNecessary is a string and is skipped by the bool filter.
        /// </summary>
        public bool conditionNotNecessary1;
        public bool conditionNotNecessary2;
        public bool conditionNotNecessary3;
        public bool conditionNotNecessary4;
        public bool conditionNotNecessary5;
        public bool conditionNotNecessary6;
        public bool conditionNotNecessary7;
        public bool conditionNotNecessary8;
        public string commentNotNecessary;

        /// <summary>
        /// Nine fields carry this prefix, so NumberOfConditionsNotPossible returns 9.
        /// </summary>
        public bool conditionNotPossible1;
        public bool conditionNotPossible2;
        public bool conditionNotPossible3;
        public bool conditionNotPossible4;
        public bool conditionNotPossible5;
        public bool conditionNotPossible6;
        public bool conditionNotPossible7;
        public bool conditionNotPossible8;
        public bool conditionNotPossible9;

        /// <summary>
        /// The group prefix used in code is conditionWithRestriction, which matches these four
        /// fields, so NumberOfConditionsWithRestriction returns 4.
        /// </summary>
        public bool conditionWithRestrictions1;
        public bool conditionWithRestrictions2;
        public bool conditionWithRestrictions3;
        public bool conditionWithRestrictions4;

        /// <summary>
        /// Belongs to no group: its name starts with conditionWithout, which none of the prefixes
        /// match, so IsChecked reads it directly.
        /// </summary>
        public bool conditionWithoutRestrictions;

        /// <summary>
        /// Covers public and non-public instance fields; static fields such as this one are not
        /// included.
        /// </summary>
        private static BindingFlags bindingFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.GetField;

        public bool AnyConditionNotNecessary
        {
            get { return GetAnyOf("conditionNotNecessary"); }
            // Assigns the same value to every flag of the group, e.g. false clears all eight.
            set { SetAnyOf("conditionNotNecessary", value); }
        }

        /// <summary>
        /// Static because the result depends only on the declared fields, not on any instance.
        /// </summary>
        public static int NumberOfConditionsNotNecessary
        {
            get
            {
                return GetNumberOf("conditionNotNecessary");
            }
        }

        public bool AnyConditionNotPossible
        {
            get { return GetAnyOf("conditionNotPossible"); }
            set { SetAnyOf("conditionNotPossible", value); }
        }

        public static int NumberOfConditionsNotPossible
        {
            get
            {
                return GetNumberOf("conditionNotPossible");
            }
        }

        public bool AnyConditionWithRestriction
        {
            get { return GetAnyOf("conditionWithRestriction"); }
            set { SetAnyOf("conditionWithRestriction", value); }
        }

        public static int NumberOfConditionsWithRestriction
        {
            get
            {
                return GetNumberOf("conditionWithRestriction");
            }
        }

        private bool GetAnyOf(string baseName)
        {
            // Each call reflects over all fields again; Any stops at the first flag found true.
            return typeof(EGlaserConditions).GetFields(bindingFlags).Where(fieldInfo => fieldInfo.Name.StartsWith(baseName) && fieldInfo.FieldType == typeof(bool)).Any(fieldInfo => (bool)fieldInfo.GetValue(this));
        }

        private void SetAnyOf(string baseName, bool value)
        {
            foreach (var fieldInfo in typeof(EGlaserConditions).GetFields(bindingFlags).Where(fieldInfo => fieldInfo.Name.StartsWith(baseName) && fieldInfo.FieldType == typeof(bool)))
            {
                fieldInfo.SetValue(this, value);
            }
        }

        private static int GetNumberOf(string baseName)
        {
            // Counts the matching fields, not the ones set, so the result is fixed by the class
            // declaration: 8, 9 or 4 for the three prefixes.
            return typeof(EGlaserConditions).GetFields(bindingFlags).Where(fieldInfo => fieldInfo.Name.StartsWith(baseName) && fieldInfo.FieldType == typeof(bool)).Count();
        }

        /// <summary>
        /// True as soon as one flag of any group, or conditionWithoutRestrictions, is set.
        /// </summary>
        public bool IsChecked { get { return conditionWithoutRestrictions || AnyConditionNotNecessary || AnyConditionNotPossible || AnyConditionWithRestriction; } }

        /// <summary>
        /// Keys are exact field names; any other string, including a bare group prefix, yields an
        /// empty string.
        /// </summary>
        public static string GetText(string fieldName)
        {
            switch (fieldName)
            {
                case "conditionNotNecessary1":
                    // Wände aus Mauerwerk oder Beton nach 5.3.2.1
                    return "Wände aus Mauerwerk oder Beton nach 5.3.2.1";
                case "conditionNotNecessary2":
                    // Wände mit Innendämmung nach 5.3.2.2
                    return "Wände mit Innendämmung nach 5.3.2.2";
                case "conditionNotNecessary3":
                    // Wände in Holzbauart nach DIN 68800-2 nach 5.3.2.3
                    return "Wände in Holzbauart nach DIN 68800-2 nach 5.3.2.3";
                case "conditionNotNecessary4":
                    // Holzfachwerkwände mit raumseitiger Luftdichtheitsschicht nach 5.3.2.4
                    return "Holzfachwerkwände mit raumseitiger Luftdichtheitsschicht nach 5.3.2.4";
                case "conditionNotNecessary5":
                    // Erdberührte Kelleraußenwände mit Bauwerksabdichtung nach 5.3.2.5
                    return "Erdberührte Kelleraußenwände mit Bauwerksabdichtung nach 5.3.2.5";
                case "conditionNotNecessary6":
                    // Bodenplatten mit Perimeterdämmung mit Bauwerksabdichtung nach 5.3.2.6
                    return "Bodenplatten mit Perimeterdämmung mit Bauwerksabdichtung nach 5.3.2.6";
                case "conditionNotNecessary7":
                    // Nicht belüftete Dächer nach 5.3.3.2
                    return "Nicht belüftete Dächer nach 5.3.3.2";
                case "conditionNotNecessary8":
                    // Belüftete Dächer nach 5.3.3.3
                    return "Belüftete Dächer nach 5.3.3.3";
                case "conditionNotPossible1":
                    return "Konstruktionen von unbeheizten oder gekühlten Räumen";
                case "conditionNotPossible2":
                    return "Konstruktionen von Räumen mit hoher Feuchtelast(z.B.Schwimmbäder)";
                case "conditionNotPossible3":
                    return "erdberührte Bauteile";
                case "conditionNotPossible4":
                    return "Bauteile zu unbeheizten Nebenräumen(sowie Keller)";
                case "conditionNotPossible5":
                    return "begrünte und bekieste Dachkonstruktionen";
                case "conditionNotPossible6":
                    return "Dachkonstruktionen mit Plattenbelägen und Holzrosten";
                case "conditionNotPossible7":
                    return "Innendämmung mit R > 1,0 m²K/W auf einschaligen Außenwänden mit ausgeprägten sorptiven und kapillaren Eigenschaften";
                case "conditionNotPossible8":
                    return "gedämmte, nicht belüftete Holzdachkonstruktionen mit Metalleindeckung oder mit Abdichtung auf Schalung oder Beplankung ohne Hinterlüftung der Abdichtungs-/ Deckunterlage";
                case "conditionNotPossible9":
                    return "bei Berechnung des natürlichen Austrocknungsverhaltens(Abgabe von Rohbaufeuchte oder Aufnahme von Niederschlagswasser.";
                case "conditionWithRestrictions1":
                    return "Die Dachkonstruktion ist überwiegend verschattet";
                case "conditionWithRestrictions2":
                    return "Die Dachkonstruktion hat eine sehr helle Oberfläche";
                case "conditionWithRestrictions3":
                    return "Bauteile mit einer Innen- oder Außenschicht  mit sd-Wert > 2 m";
                case "conditionWithRestrictions4":
                    return "Innengedämmte Konstruktion mit einem sd-Wert > 2 m";
                default:
                    return "";
            }
        }
    }
}
