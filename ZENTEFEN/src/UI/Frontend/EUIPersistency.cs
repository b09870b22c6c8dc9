using System;
using ZENTEFEN.PDM;


namespace ZENTEFEN.UI.Frontend {

   /// <summary>
   /// Instances of this class hold persistent UI states.
   /// These UI states typically can be read only after the project file has been laoded.
   /// in suceeded versions of this class may be changed..
   /// </summary>
   [Serializable]
   public class EUIPersistency : EObject {

      /// <summary>
      /// Each entry holds the root-level node states for one string key. Deeper levels nest through
      /// ENodeState.childNodes.
      /// </summary>
      public EDictionary<string, EList<ENodeState>> nodeStatesDict = new EDictionary<string, EList<ENodeState>>();
      public int currentVariantIndex;
   }


   /// <summary>
   /// Instances of this class hold persistent UI node states.
   /// These states typically can be read only after the project file has been laoded.
   /// in suceeded versions of this class may be changed..
   /// </summary>
   [Serializable]
   public class ENodeState : EObject {

      public bool isExpanded;
      public bool isSelected;
      /// <summary>
      /// Mirrors the tree shape, so a restore can only match nodes by position within each level.
      /// </summary>
      public EList<ENodeState> childNodes = new EList<ENodeState>();
   }
}
