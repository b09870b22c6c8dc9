/*
 * Describes one navigator toolbar item (a button, separator or dropdown) with its text, image,
 * click handler and an id by which GetNaviTreeAction finds it again.
 */
using System;

namespace ZENTEFEN.UI.Frontend {
   public class NaviTreeAction {
      public enum  ItemType {Button, Separator, DropDown} 
      public ItemType type;
      public string  text;
      public System.Drawing.Image image;
      public EventHandler eventHandler;
      public object id;
      public bool rightAligned;
      public bool neverReadOnly = false;
      public bool enabled = true;


      /// <summary>
      /// A shared empty array for nodes that offer no actions.
      /// </summary>
      public static readonly  NaviTreeAction[] None = new NaviTreeAction[0];

      public NaviTreeAction(ItemType type, string text, System.Drawing.Image image,
      EventHandler eventHandler) {
         this.type = type;
         this.text = text;
         // Without an explicit id the display text serves as id, so changing the text changes how
         // the action is looked up.
         this.id = text;
         this.image = image;
         this.eventHandler = eventHandler;
      }

      public NaviTreeAction(ItemType type, string text, System.Drawing.Image image, EventHandler eventHandler, object id) {
         this.type = type;
         this.text = text;
         this.id = id;
         this.image = image;
         this.eventHandler = eventHandler;
      }
   }
}
