/*
 * Event data carrying one EConstruction reference, stored in a public field by the constructor.
 */
using System;

namespace ZENTEFEN.Database
{
  public class EConstructionChangedEventArgs : EventArgs
  {
    public EConstruction eConstruction;
    public EConstructionChangedEventArgs(EConstruction eConstruction)
    {
      this.eConstruction = eConstruction;
    }
  }
}
