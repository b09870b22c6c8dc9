/*
 * Defines an undo contract: a container hands out an opaque IEContainerIndex for an object and can
 * get, insert and remove by that index, so an undo step can put an object back where it was. EList
 * and EDictionary wrap a List and a Dictionary, forward the usual collection interfaces to them,
 * and implement the contract with EListIndex and EDictIndex positions. Their ShallowClone gives
 * the clone its own collection instance holding the same elements. The plain collection members
 * only forward to the inner collection.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace ZENTEFEN.PDM
{
    /// <summary>
    /// The position of an object in its container (for undo and redo).
    /// </summary>
    public interface IEContainerIndex
    {
    }

    /// <summary>
    /// A container of EObjects whose insertions, deletions and moves can be undone.
    /// </summary>
    public interface IEContainer
    {
        /// <summary>
        /// The index must come from GetContainerIndex of a container of the same kind; the
        /// implementations cast it and throw InvalidCastException otherwise.
        /// </summary>
        EObject GetByContainerIndex(IEContainerIndex index);
        void InsertByContainerIndex(IEContainerIndex index, EObject obj);
        /// <summary>
        /// For EList, removing at an index and later inserting at that same index puts the object
        /// back in its old order.
        /// </summary>
        void RemoveByContainerIndex(IEContainerIndex index);
        /// <returns>the index of the object, or null if it is not in the container</returns>
        IEContainerIndex GetContainerIndex(ref EObject obj);
    }

    /// <summary>
    /// An EObject that holds one other object and copies itself (instead of the copy by reflection).
    /// </summary>
    public interface IESimpleContainer
    {
        EObject Get();
        void Replace(EObject eObj);
        EObject Copy(DeepCopyContext dce);
    }

    /// <summary>
    /// A plain integer taken when the index was created; if the list changes before the index is
    /// used, it points to a different slot.
    /// </summary>
    class EListIndex : IEContainerIndex
    {
        internal int index;
        internal EListIndex(int index)
        {
            this.index = index;
        }
    }

    /// <summary>
    /// A list that is an EObject: it is copied, cloned and serialized with its owner, and is an undo container.
    /// </summary>
    [Serializable]
    public class EList<T> : EObject, IList<T>, IList, IEContainer
    {
        /// <summary>
        /// Replaced in ShallowClone so that the clone and the original never share this list.
        /// </summary>
        List<T> items = new List<T>();

        public EList()
        {
        }

        public EList(string name)
            : base(name)
        {
        }

        /// <summary>
        /// A null collection makes AddRange throw ArgumentNullException.
        /// </summary>
        public EList(IEnumerable<T> collection)
        {
            items.AddRange(collection);
        }

        public T this[int index]
        {
            get { return items[index]; }
            set { items[index] = value; }
        }

        object IList.this[int index]
        {
            get { return items[index]; }
            // A value that is not a T makes the cast throw InvalidCastException.
            set { items[index] = (T)value; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        bool ICollection<T>.IsReadOnly { get { return false; } }
        bool IList.IsReadOnly { get { return false; } }
        bool IList.IsFixedSize { get { return false; } }
        bool ICollection.IsSynchronized { get { return false; } }
        object ICollection.SyncRoot { get { return this; } }

        public void Add(T item) { items.Add(item); }
        public void AddRange(IEnumerable<T> collection) { items.AddRange(collection); }
        public void Clear() { items.Clear(); }
        public bool Contains(T item) { return items.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { items.CopyTo(array, arrayIndex); }
        public T Find(Predicate<T> match) { return items.Find(match); }
        public List<T> FindAll(Predicate<T> match) { return items.FindAll(match); }
        public int FindIndex(Predicate<T> match) { return items.FindIndex(match); }
        public bool Exists(Predicate<T> match) { return items.Exists(match); }
        public void ForEach(Action<T> action) { items.ForEach(action); }
        public int IndexOf(T item) { return items.IndexOf(item); }
        public void Insert(int index, T item) { items.Insert(index, item); }
        public bool Remove(T item) { return items.Remove(item); }
        public int RemoveAll(Predicate<T> match) { return items.RemoveAll(match); }
        public void RemoveAt(int index) { items.RemoveAt(index); }
        public void RemoveRange(int index, int count) { items.RemoveRange(index, count); }
        public void Sort() { items.Sort(); }
        public void Sort(Comparison<T> comparison) { items.Sort(comparison); }
        public void Sort(IComparer<T> comparer) { items.Sort(comparer); }
        public T[] ToArray() { return items.ToArray(); }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }

        /// <summary>
        /// Returns the position of the appended item, as IList.Add requires: on a list of 3 items
        /// it returns 3.
        /// </summary>
        int IList.Add(object value) { items.Add((T)value); return items.Count - 1; }
        /// <summary>
        /// A value that is not a T, null included, gives false here, -1 from IndexOf and no change
        /// from Remove, instead of throwing.
        /// </summary>
        bool IList.Contains(object value) { return value is T && items.Contains((T)value); }
        int IList.IndexOf(object value) { return value is T ? items.IndexOf((T)value) : -1; }
        void IList.Insert(int index, object value) { items.Insert(index, (T)value); }
        void IList.Remove(object value) { if (value is T) items.Remove((T)value); }
        void ICollection.CopyTo(Array array, int index) { ((ICollection)items).CopyTo(array, index); }

        public override EObject ShallowClone()
        {
            EList<T> clone = (EList<T>)base.ShallowClone();
            // The new list copies the element references, so adding or removing in the clone
            // leaves the original unchanged, while the elements themselves are shared.
            clone.items = new List<T>(items);
            return clone;
        }

        public EObject GetByContainerIndex(IEContainerIndex index)
        {
            // Returns null for an element that is not an EObject; an index outside the list throws
            // ArgumentOutOfRangeException.
            return items[((EListIndex)index).index] as EObject;
        }

        public void InsertByContainerIndex(IEContainerIndex index, EObject obj)
        {
            // The cast goes through object because EObject and T have no relation at compile time;
            // an obj that is not a T throws InvalidCastException.
            items.Insert(((EListIndex)index).index, (T)(object)obj);
        }

        public void RemoveByContainerIndex(IEContainerIndex index)
        {
            items.RemoveAt(((EListIndex)index).index);
        }

        public IEContainerIndex GetContainerIndex(ref EObject obj)
        {
            // IndexOf uses the default equality of T and finds the first match: in [a, b, a],
            // asking for a gives index 0.
            int index = obj is T ? items.IndexOf((T)(object)obj) : -1;
            // Null when the object is absent, as the interface requires.
            return index < 0 ? null : new EListIndex(index);
        }
    }

    /// <summary>
    /// A dictionary that is an EObject and an undo container.
    /// </summary>
    [Serializable]
    public class EDictionary<TKey, TValue> : EObject, IDictionary<TKey, TValue>, IEContainer
    {
        /// <summary>
        /// Replaced in ShallowClone, like the inner list of EList.
        /// </summary>
        Dictionary<TKey, TValue> items = new Dictionary<TKey, TValue>();

        public TValue this[TKey key]
        {
            get { return items[key]; }
            set { items[key] = value; }
        }

        public ICollection<TKey> Keys { get { return items.Keys; } }
        public ICollection<TValue> Values { get { return items.Values; } }
        public int Count { get { return items.Count; } }
        bool ICollection<KeyValuePair<TKey, TValue>>.IsReadOnly { get { return false; } }

        public void Add(TKey key, TValue value) { items.Add(key, value); }
        public bool ContainsKey(TKey key) { return items.ContainsKey(key); }
        public bool Remove(TKey key) { return items.Remove(key); }
        public bool TryGetValue(TKey key, out TValue value) { return items.TryGetValue(key, out value); }
        public void Clear() { items.Clear(); }
        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
        void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item) { items.Add(item.Key, item.Value); }
        bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item) { return ((ICollection<KeyValuePair<TKey, TValue>>)items).Contains(item); }
        void ICollection<KeyValuePair<TKey, TValue>>.CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex) { ((ICollection<KeyValuePair<TKey, TValue>>)items).CopyTo(array, arrayIndex); }
        bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item) { return ((ICollection<KeyValuePair<TKey, TValue>>)items).Remove(item); }

        public override EObject ShallowClone()
        {
            EDictionary<TKey, TValue> clone = (EDictionary<TKey, TValue>)base.ShallowClone();
            // Copies the key/value pairs; the values are shared between the original and the
            // clone.
            clone.items = new Dictionary<TKey, TValue>(items);
            return clone;
        }

        public EObject GetByContainerIndex(IEContainerIndex index)
        {
            // Null for a value that is not an EObject; a missing key throws KeyNotFoundException.
            return items[((EDictIndex<TKey>)index).idx] as EObject;
        }

        public void InsertByContainerIndex(IEContainerIndex index, EObject obj)
        {
            // Add throws ArgumentException if the key is already present, so the entry must have
            // been removed before it is reinserted.
            items.Add(((EDictIndex<TKey>)index).idx, (TValue)(object)obj);
        }

        public void RemoveByContainerIndex(IEContainerIndex index)
        {
            // A key that is no longer present is ignored.
            items.Remove(((EDictIndex<TKey>)index).idx);
        }

        public IEContainerIndex GetContainerIndex(ref EObject obj)
        {
            // Compares by reference, unlike EList, which uses the equality of T; if one object is
            // stored under two keys, the key found first in enumeration order is returned.
            foreach (KeyValuePair<TKey, TValue> pair in items)
                if (ReferenceEquals(pair.Value, obj))
                    return new EDictIndex<TKey>(pair.Key);
            // Null when no value is this object.
            return null;
        }
    }
}
