/*
 * Attaches application data to a node of a tree-list control: the control node's Tag points back
 * to its NaviTreeNode, and parent and children are found by following that link. Each node also
 * carries its actions, an associated object, an optional form and a help topic for F1.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using ZENTEFEN.PDM;
using GlacialComponents.Controls.GlacialTreeList;

namespace ZENTEFEN.UI.Frontend
{
   public class NaviTreeNode
   {
      
      public GTLTreeNode gtlTreeNode;
      public NaviTreeBase.NaviTreeNodeFormat treeNodeFormat;
      public string text;
      public EObject eobj;
      public  object bindingTag;
      public IEnumerable<NaviTreeAction> nodeActions;

      public NodeTextHandler nodeTextHandler;

      public EForm eform;
      public bool hideVariantsTab;
      public bool isDefaultNodeForBindingObject;
      public EObject ContextObject;
      internal CreateNaviTreeActionHandler createNaviTreeActionHandler;
      internal ToolStripItem[] toolStripItems;
      internal ToolStripItem[] contextMenuItems;
      private string helpTopic;


      /// <summary>
      /// set help topic to display (when user clicks F1)
      /// </summary>
      public void SetHelpTopic(string helpTopic)
      {
         this.helpTopic = helpTopic;
      }

      /// <summary>
      /// get previously set effective help topic
      /// </summary>
      public string GetHelpTopic()
      {
         // An empty string set as topic is reported as null, so callers see a topic only when
         // HasHelpTopic is true.
         return HasHelpTopic() ? helpTopic : null;
      }

      /// <summary>
      /// true if GetHelpTopic returns a valid help topic.
      /// </summary>
      public bool HasHelpTopic()
      {
         return !string.IsNullOrEmpty(helpTopic);
      }

      public NaviTreeNode GetParent()
      {
         if (gtlTreeNode.ParentNode == null)
            return null;
         // Returns null at the root, and also when the parent's Tag is not a NaviTreeNode.
         return gtlTreeNode.ParentNode.Tag as NaviTreeNode;
      }

      public IEnumerable<NaviTreeNode> Nodes
      {
         get
         {
            foreach (GTLTreeNode childNode in gtlTreeNode.Nodes)
            {
               // A child whose Tag is not a NaviTreeNode yields null rather than being skipped.
               var c = childNode.Tag as NaviTreeNode;
               yield return c;
            }
         }
      }


      public NaviTreeAction GetNaviTreeAction(object id)
      {


         // nodeActions must be set before this is called; returns the first action whose id equals
         // the given one, or null on no match or a null id.
         foreach (var ac1 in nodeActions)
            if (ac1.id != null && ac1.id.Equals(id))
               return ac1;
         return null;
      }
   }
}
