/*
 * Provides change-reporting collections. BraverenObservableCollection keeps its items in a private
 * List<T>; every mutator changes that list first and then calls OnCollectionChanged, which raises
 * PropertyChanged before the range-carrying CollectionChanged. SerializableObservableCollection
 * writes its items as one array under a fixed key and adds them back only in OnDeserialization.
 * ObservableDictionary hides the Dictionary indexer so that writes through it raise
 * DictionaryChanged. Base Dictionary members such as Add and Remove, and indexer writes through a
 * Dictionary<TKey,TValue> reference, bypass it and raise nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Handler shapes for events that pass no sender or EventArgs: one takes no argument, the other
    /// a single typed argument.
    /// </summary>
    public delegate void EventHandlerT();

    public delegate void EventHandlerT<T>(T arg);

    #region BraverenObservableCollection

    public enum NotifyBraverenCollectionChangedAction
    {
        Add,
        Remove,
        Replace,
        Move,
        Reset
    }

    /// <summary>
    /// Unlike the framework's change arguments these carry whole ranges: AddRange, RemoveRange and
    /// RemoveItemsAt raise one event for all their items.
    /// </summary>
    public class NotifyBraverenCollectionChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The unused side gets null and -1: the old side for Add, the new side for Remove, and
        /// both for Reset. Replace gives both sides the same index.
        /// </summary>
        public NotifyBraverenCollectionChangedEventArgs(NotifyBraverenCollectionChangedAction action,
            IList newItems, int newStartingIndex, IList oldItems, int oldStartingIndex)
        {
            Action = action;
            NewItems = newItems;
            NewStartingIndex = newStartingIndex;
            OldItems = oldItems;
            OldStartingIndex = oldStartingIndex;
        }

        public NotifyBraverenCollectionChangedAction Action { get; private set; }
        public IList NewItems { get; private set; }
        public int NewStartingIndex { get; private set; }
        public IList OldItems { get; private set; }
        public int OldStartingIndex { get; private set; }
    }

    public delegate void NotifyBraverenCollectionChangedEventHandler(object sender, NotifyBraverenCollectionChangedEventArgs e);

    public interface INotifyBraverenCollectionChanged
    {
        event NotifyBraverenCollectionChangedEventHandler CollectionChanged;
    }

    /// <summary>
    /// A list that reports its changes, ranges included, through CollectionChanged, and Count and
    /// the indexer through PropertyChanged.
    /// </summary>
    public class BraverenObservableCollection<T> : IList<T>, IList, INotifyBraverenCollectionChanged, INotifyPropertyChanged
    {
        /// <summary>
        /// The list is the only storage, and every mutator updates it before notifying, so handlers
        /// already see the changed collection.
        /// </summary>
        private readonly List<T> _items = new List<T>();

        public event NotifyBraverenCollectionChangedEventHandler CollectionChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public BraverenObservableCollection()
        {
        }

        /// <summary>
        /// The initial items are copied in without raising any event, because no handler can be
        /// subscribed while the constructor runs.
        /// </summary>
        public BraverenObservableCollection(IEnumerable<T> items)
        {
            _items.AddRange(items);
        }

        public int Count
        {
            get { return _items.Count; }
        }

        public T this[int index]
        {
            get { return _items[index]; }
            set
            {
                // The old item is read before the write so that the Replace event can carry it. An
                // out-of-range index throws here, before anything changes.
                T oldItem = _items[index];
                _items[index] = value;
                OnCollectionChanged(NotifyBraverenCollectionChangedAction.Replace, new T[] { value }, index, new T[] { oldItem }, index);
            }
        }

        public int IndexOf(T item)
        {
            return _items.IndexOf(item);
        }

        public bool Contains(T item)
        {
            return _items.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _items.CopyTo(array, arrayIndex);
        }

        public IEnumerator<T> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        public void Add(T item)
        {
            // Appending is an insert at the current count, so Add and Insert share one
            // notification path; with 3 items the event reports index 3.
            Insert(_items.Count, item);
        }

        public void Insert(int index, T item)
        {
            _items.Insert(index, item);
            OnCollectionChanged(NotifyBraverenCollectionChangedAction.Add, new T[] { item }, index, null, -1);
        }

        public void AddRange(IEnumerable<T> items)
        {
            // The sequence is copied once, so a lazy source is enumerated only once and NewItems
            // does not change if the source does. Empty input raises no event. The starting index
            // is the old count: adding 2 items to 5 reports index 5.
            List<T> newItems = new List<T>(items);
            if (newItems.Count == 0)
            {
                return;
            }
            int index = _items.Count;
            _items.AddRange(newItems);
            OnCollectionChanged(NotifyBraverenCollectionChangedAction.Add, newItems, index, null, -1);
        }

        public bool Remove(T item)
        {
            // Only the first equal item is removed. An absent item returns false and raises no
            // event.
            int index = _items.IndexOf(item);
            if (index < 0)
            {
                return false;
            }
            RemoveAt(index);
            return true;
        }

        public void RemoveAt(int index)
        {
            T oldItem = _items[index];
            _items.RemoveAt(index);
            OnCollectionChanged(NotifyBraverenCollectionChangedAction.Remove, null, -1, new T[] { oldItem }, index);
        }

        public void RemoveRange(int index, int count)
        {
            // A zero or negative count returns without an event and without checking index.
            if (count <= 0)
            {
                return;
            }
            // The removed items are captured before removal for the event; an invalid range throws
            // from GetRange while the list is still unchanged.
            List<T> oldItems = _items.GetRange(index, count);
            _items.RemoveRange(index, count);
            OnCollectionChanged(NotifyBraverenCollectionChangedAction.Remove, null, -1, oldItems, index);
        }

        /// <summary>
        /// Removes the items at the given indices, which need not be sorted or adjacent. The event
        /// reports the removed items in index order, from the lowest index.
        /// </summary>
        public void RemoveItemsAt(IList<int> indexList)
        {
            // The indices are copied, so the caller's list is not reordered by the sort.
            List<int> indices = new List<int>(indexList);
            if (indices.Count == 0)
            {
                return;
            }
            indices.Sort();
            List<T> oldItems = new List<T>();
            foreach (int index in indices)
            {
                oldItems.Add(_items[index]);
            }
            // Removal runs from the highest index down, so earlier removals do not shift the
            // indices still to be removed. With [a,b,c,d,e] and indices {4,1}: sorted {1,4},
            // OldItems [b,e], remove 4 then 1, leaving [a,c,d], and the event reports index 1 even
            // though the items were not adjacent.
            for (int i = indices.Count - 1; i >= 0; i--)
            {
                _items.RemoveAt(indices[i]);
            }
            OnCollectionChanged(NotifyBraverenCollectionChangedAction.Remove, null, -1, oldItems, indices[0]);
        }

        public void Clear()
        {
            // Clearing an empty collection raises nothing. Otherwise Reset carries no old items,
            // so handlers cannot learn what was removed.
            if (_items.Count == 0)
            {
                return;
            }
            _items.Clear();
            OnCollectionChanged(NotifyBraverenCollectionChangedAction.Reset, null, -1, null, -1);
        }

        protected virtual void OnCollectionChanged(NotifyBraverenCollectionChangedAction action,
            IList newItems, int newStartingIndex, IList oldItems, int oldStartingIndex)
        {
            // Handlers are copied to locals so that an unsubscribe between the null check and the
            // call cannot cause a null call. Replace (and Move) leave Count unchanged, so only
            // "Item[]" is reported for them; every other action reports both.
            PropertyChangedEventHandler propertyChanged = PropertyChanged;
            if (propertyChanged != null)
            {
                if (action != NotifyBraverenCollectionChangedAction.Replace && action != NotifyBraverenCollectionChangedAction.Move)
                {
                    propertyChanged(this, new PropertyChangedEventArgs("Count"));
                }
                propertyChanged(this, new PropertyChangedEventArgs("Item[]"));
            }

            NotifyBraverenCollectionChangedEventHandler collectionChanged = CollectionChanged;
            if (collectionChanged != null)
            {
                collectionChanged(this, new NotifyBraverenCollectionChangedEventArgs(action, newItems, newStartingIndex, oldItems, oldStartingIndex));
            }
        }

        #region ICollection<T>, IList, ICollection

        bool ICollection<T>.IsReadOnly
        {
            get { return false; }
        }

        int IList.Add(object value)
        {
            Add((T)value);
            // Count-1 is the new item's index because Add always appends. A value that is not a T
            // throws InvalidCastException from the cast.
            return _items.Count - 1;
        }

        bool IList.Contains(object value)
        {
            // A value that is not a T gives false instead of throwing; null never matches here,
            // since "null is T" is false.
            return value is T && Contains((T)value);
        }

        int IList.IndexOf(object value)
        {
            return value is T ? IndexOf((T)value) : -1;
        }

        void IList.Insert(int index, object value)
        {
            Insert(index, (T)value);
        }

        void IList.Remove(object value)
        {
            if (value is T)
            {
                Remove((T)value);
            }
        }

        bool IList.IsFixedSize
        {
            get { return false; }
        }

        bool IList.IsReadOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Writes go through the typed indexer, so the Replace notification still fires.
        /// </summary>
        object IList.this[int index]
        {
            get { return this[index]; }
            set { this[index] = (T)value; }
        }

        void ICollection.CopyTo(Array array, int index)
        {
            ((ICollection)_items).CopyTo(array, index);
        }

        bool ICollection.IsSynchronized
        {
            get { return false; }
        }

        object ICollection.SyncRoot
        {
            get { return ((ICollection)_items).SyncRoot; }
        }

        #endregion
    }

    #endregion

    #region SerializableObservableCollection

    /// <summary>
    /// An ObservableCollection whose items go through runtime serialization. The items are added
    /// once the whole graph is read: while the constructor runs, items that are themselves read
    /// through ISerializable may still be missing from the array.
    /// </summary>
    [Serializable]
    public class SerializableObservableCollection<T> : ObservableCollection<T>, ISerializable, IDeserializationCallback
    {
        /// <summary>
        /// GetObjectData and the deserialization constructor must use the same key.
        /// </summary>
        private const string ItemsKey = "Items";
        private T[] _readItems;

        public SerializableObservableCollection()
        {
        }

        /// <summary>
        /// The constructor only keeps the array; the items are added to the collection later, in
        /// OnDeserialization.
        /// </summary>
        protected SerializableObservableCollection(SerializationInfo info, StreamingContext context)
        {
            _readItems = (T[])info.GetValue(ItemsKey, typeof(T[]));
        }

        public void OnDeserialization(object sender)
        {
            // The null check turns a second call into a no-op; clearing the field drops the array
            // once its items are added.
            if (_readItems != null)
            {
                foreach (T item in _readItems)
                {
                    Add(item);
                }
                _readItems = null;
            }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Only the items are written, as a snapshot array; derived overrides must call this
            // method to keep them.
            T[] items = new T[Count];
            CopyTo(items, 0);
            info.AddValue(ItemsKey, items);
        }
    }

    #endregion

    #region ObservableDictionary

    public enum NotifyDictionaryChangedAction
    {
        Add,
        Replace
    }

    public class NotifyDictionaryChangedEventArgs<TKey, TValue> : EventArgs
    {
        public NotifyDictionaryChangedEventArgs(NotifyDictionaryChangedAction action, TKey key, TValue oldValue, TValue newValue)
        {
            Action = action;
            Key = key;
            OldValue = oldValue;
            NewValue = newValue;
        }

        public NotifyDictionaryChangedAction Action { get; private set; }
        public TKey Key { get; private set; }
        public TValue OldValue { get; private set; }
        public TValue NewValue { get; private set; }
    }

    /// <summary>
    /// A dictionary that reports writes through its own indexer with DictionaryChanged. Writing
    /// the value a key already has reports nothing.
    /// </summary>
    [Serializable]
    public class ObservableDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {
        /// <summary>
        /// Subscribers stay out of the serialized graph, so a deserialized dictionary starts with
        /// no handlers.
        /// </summary>
        [field: NonSerialized]
        public event EventHandler<NotifyDictionaryChangedEventArgs<TKey, TValue>> DictionaryChanged;

        public ObservableDictionary()
        {
        }

        /// <summary>
        /// The base Dictionary restores the entries itself; no event is raised for them.
        /// </summary>
        protected ObservableDictionary(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// Because this indexer hides the base one, only writes through an
        /// ObservableDictionary-typed reference reach it.
        /// </summary>
        public new TValue this[TKey key]
        {
            get { return base[key]; }
            set
            {
                TValue oldValue;
                if (TryGetValue(key, out oldValue))
                {
                    // The static object.Equals compares the values, treating two nulls as equal.
                    // If the key holds 6, writing 6 returns silently, while writing 5 raises
                    // Replace with old 6 and new 5.
                    if (Equals(oldValue, value))
                    {
                        return;
                    }
                    base[key] = value;
                    OnDictionaryChanged(NotifyDictionaryChangedAction.Replace, key, oldValue, value);
                }
                else
                {
                    base[key] = value;
                    // The old value of an Add is default(TValue), which could equal a real old
                    // value, so handlers must tell new keys apart by Action.
                    OnDictionaryChanged(NotifyDictionaryChangedAction.Add, key, default(TValue), value);
                }
            }
        }

        protected virtual void OnDictionaryChanged(NotifyDictionaryChangedAction action, TKey key, TValue oldValue, TValue newValue)
        {
            // The handler is copied to a local so that a concurrent unsubscribe cannot cause a
            // null call.
            EventHandler<NotifyDictionaryChangedEventArgs<TKey, TValue>> handler = DictionaryChanged;
            if (handler != null)
            {
                handler(this, new NotifyDictionaryChangedEventArgs<TKey, TValue>(action, key, oldValue, newValue));
            }
        }
    }

    #endregion
}
