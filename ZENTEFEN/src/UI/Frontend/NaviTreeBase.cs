using System;

namespace ZENTEFEN.UI.Frontend
{
   /// <summary>
   /// The part of the navigation tree that a toolbar button of the navigator shows.
   /// </summary>
   public enum NaviTreePart
   {
      /// <summary>
      /// Undefined is the only member and also the default value 0.
      /// </summary>
      Undefined
   }

   /// <summary>
   /// The navigation tree of an application (theNaviTree), whose node states are kept in the EUIPersistency.
   /// </summary>
   public abstract class NaviTreeBase
   {
      /// <summary>
      /// Shared instance; it stays null until one is assigned.
      /// </summary>
      public static NaviTreeBase theNaviTree;

      /// <summary>
      /// The look of a node.
      /// </summary>
      public class NaviTreeNodeFormat
      {
      }

      /// <summary>
      /// Saves (doSave) or restores the expanded and selected states of the nodes.
      /// </summary>
      public abstract void SaveRestoreNodeStates(bool doSave);
   }
}
