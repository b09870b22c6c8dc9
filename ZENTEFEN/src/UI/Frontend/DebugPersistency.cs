using System;

namespace ZENTEFEN.UI.Frontend
{
   /// <summary>
   /// Settings of a debug session of the application (ZENTEFENApplicationBase.DebugPersistency).
   /// </summary>
   public class DebugPersistency
   {
      /// <summary>
      /// True while the application runs in a debug session.
      /// </summary>
      public bool Debug;
      /// <summary>serial number used for support requests in debug mode</summary>
      public string SerialNumberValue;
   }
}
