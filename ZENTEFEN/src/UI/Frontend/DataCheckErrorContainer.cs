/*
 * Collects the results of one data check: at most one main error, a list of further errors, and
 * two separate warning stores, one keyed by id and one a plain list. Callers read the summary
 * flags to tell whether anything critical or any warning was found.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZENTEFEN.UI.Frontend {
   public class DataCheckErrorContainer
   {
      public readonly Dictionary<string, DataCheckError> additionalWarnings = new Dictionary<string, DataCheckError>();
      public readonly List<DataCheckError> additionalDCEs = new List<DataCheckError>();
      public readonly List<DataCheckError> additionalWarnings2 = new List<DataCheckError>();

      private DataCheckError mainDce;

      /// <summary>
      /// The first caller wins: once a main error is set, later calls are ignored, and passing null
      /// leaves it unset.
      /// </summary>
      public void SetMainDataCheckError(DataCheckError dataCheckError)
      {
         if (!HasMainDataCheckError)
         {
            mainDce = dataCheckError;
         }
      }

      public bool HasMainDataCheckError
      {
         get { return mainDce != null; }
      }

      public DataCheckError MainDataCheckError
      {
         get { return mainDce; }
      }

      public bool HasAdditionalDCEs
      {
         get { return additionalDCEs.Count > 0; }
      }

      public bool HasCriticalError
      {
         // The main error always counts as critical, but further errors count only when
         // isCriticalAfterCalculation is set.
         get { return HasMainDataCheckError || additionalDCEs.Any(dc => dc.isCriticalAfterCalculation); }
      }

      public bool HasWarnings
      {
         // Only the list store counts here; the keyed additionalWarnings dictionary is ignored.
         get { return additionalWarnings2.Any(); }
      }

      public void AddAdditonalWarning(string id, DataCheckError dce)
      {
         // Dictionary.Add throws on a duplicate id; AddAdditonalWarningSave avoids that.
         additionalWarnings.Add(id, dce);
      }

      public void AddAdditonalWarningSave(string id, DataCheckError dce)
      {
         var counter = 1;
         // Suffixes accumulate: with "x" and "x 1" already present, id "x" becomes "x 1", then "x
         // 1 2".
         while (additionalWarnings.ContainsKey(id))
         {
            id = id + " " + counter++;
         }
         AddAdditonalWarning(id, dce);
      }

      public void AddAdditionalDCE(DataCheckCategory category, DataCheckError dce)
      {
         // Overwrites whatever category the passed error already had.
         dce.category = category;
         additionalDCEs.Add(dce);
      }

      public void AddAdditionalWarning2(DataCheckCategory category, DataCheckError dce)
      {
         dce.category = category;
         additionalWarnings2.Add(dce);
      }
   }
}
