/*
 * Identifies a position as a parent EObject plus an integer index, as an IEContainerIndex.
 */
namespace ZENTEFEN.PDM
{
    class ETreeListIndex : IEContainerIndex
    {
        internal EObject parentNode;
        internal int index;
        internal ETreeListIndex(EObject parentNode, int index)
        {
            this.parentNode = parentNode;
            this.index = index;
        }
    }
}
