/*
 * Describes one problem found while checking data: the object concerned, the tab and navigator
 * part where it shows, and optionally a control, a table row and a form to point at. The
 * constructors differ only in how many of these locating fields they fill, and any field a
 * constructor does not take is left null or zero. Severity comes from isWarning, type and
 * isCriticalAfterCalculation, and DataCheckErrorContainer groups these errors by category.
 */
using System;
using ZENTEFEN.PDM;

namespace ZENTEFEN.UI.Frontend {
   public class DataCheckError : EBaseException {

      /// <summary>
      /// DataCheckErrorInvisible declares no constructor and so relies on this one, which passes an
      /// empty message to the base and leaves every field at its default.
      /// </summary>
      protected DataCheckError()
          : base(String.Empty) { }
      public DataCheckError(EObject eobj, string affectedTab, string msg,
      NaviTreePart naviTreePart = NaviTreePart.Undefined, bool isWarning = false, bool useIDsForComparison = false) : base("DataCheckError") {
         affectedObject = eobj;
         errorMsg =msg;
         this.affectedTab = affectedTab;
         this.naviTreePart = naviTreePart;
         controlName = null;
         tableRow = 0;
         displayForm = null;
         this.isWarning = isWarning;
         this.useIDsForComparison = useIDsForComparison;
     }

      /// <summary>
      /// Unlike the first constructor, this and the longer overloads do not take isWarning or
      /// useIDsForComparison, so both stay false.
      /// </summary>
      public DataCheckError(EObject eobj, string affectedTab, string msg,
      NaviTreePart naviTreePart, string controlName) : base("DataCheckError") {
         affectedObject = eobj;
         errorMsg = msg;
         this.affectedTab = affectedTab;
         this.naviTreePart = naviTreePart;
         this.controlName = controlName;
         tableRow = 0;
         displayForm = null;
      }

      public DataCheckError(EObject eobj, string affectedTab, string msg,
          NaviTreePart naviTreePart, string controlName, int tableRow) : base("DataCheckError") {
         affectedObject = eobj;
         errorMsg = msg;
         this.affectedTab = affectedTab;
         this.naviTreePart = naviTreePart;
         this.controlName = controlName;
         this.tableRow = tableRow;
         displayForm = null;
      }

      public DataCheckError(EObject eobj, string affectedTab, string msg,
          NaviTreePart naviTreePart, string controlName, int tableRow,
          EForm displayForm)
          : base("DataCheckError") {
         affectedObject = eobj;
         errorMsg = msg;
         this.affectedTab = affectedTab;
         this.naviTreePart = naviTreePart;
         this.controlName = controlName;
         this.tableRow = tableRow;
         this.displayForm = displayForm;
      }

      public EObject affectedObject;
      public string errorMsg = null;
      public string affectedTab;
      public NaviTreePart naviTreePart;
      public string controlName = null;
      public int tableRow;
      public EForm displayForm;
      public bool isWarning;
      /// <summary>
      /// Every new error starts as CriticalError in category Main, and AddAdditionalDCE and
      /// AddAdditionalWarning2 overwrite the category.
      /// </summary>
      public DataCheckErrorType type = DataCheckErrorType.CriticalError;
      public DataCheckCategory category = DataCheckCategory.Main;
      public bool useIDsForComparison;
      public bool isCriticalAfterCalculation;

      /// <summary>
      /// With no message set, falls back to the base exception text; otherwise it prefixes the
      /// message, so "value missing" becomes "DataCheckError: value missing".
      /// </summary>
      public override string ToString() {
         if (string.IsNullOrEmpty(errorMsg))
            return base.ToString();
         return "DataCheckError: " + errorMsg;
      }
   }

    public class DataCheckErrorInvisible : DataCheckError {

    }
}
