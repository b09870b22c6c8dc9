/*
 * Holds one key of type TKey, set at construction, as an IEContainerIndex.
 */
namespace ZENTEFEN.PDM
{
    class EDictIndex<TKey> : IEContainerIndex
    {
        internal TKey idx;
        internal EDictIndex(TKey i)
        {
            idx = i;
        }
    }
}
