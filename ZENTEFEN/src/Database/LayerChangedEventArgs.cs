/*
 * Event data locating a changed entry by layer number and by position within that layer.
 */
using System;

namespace ZENTEFEN.Database
{
  public class LayerChangedEventArgs : EventArgs
  {
    public int layerNo;
    public int posInLayer;
    public int posInCompoundMaterial;
    public bool isCompoundMaterial;
    public LayerChangedEventArgs(int layerNo, int posInLayer)
    {
      this.layerNo = layerNo;
      this.posInLayer = posInLayer;
    }
    /// <summary>
    /// Chains to the two-argument constructor, then marks the entry as compound; with the shorter
    /// constructor, isCompoundMaterial stays false and posInCompoundMaterial stays zero.
    /// </summary>
    public LayerChangedEventArgs(int layerNo, int posInLayer, int posInCompoundMaterial) : this(layerNo, posInLayer)
    {
      this.isCompoundMaterial = true;
      this.posInCompoundMaterial = posInCompoundMaterial;
    }
  }
}
