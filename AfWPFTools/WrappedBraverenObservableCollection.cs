/*
 * Adapts a BraverenObservableCollection so WPF bindings and item controls can use it as an
 * ordinary generic and non-generic list with change notification. Each list, collection and
 * enumeration member forwards straight to the inner collection, casting to the non-generic
 * interfaces for the explicit members, so the wrapper keeps no items of its own. Changes made
 * through the wrapper or directly on the inner collection surface the same way: the inner
 * collection raises its events, and the two private handlers translate and re-raise them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls.Primitives;

using Braveren.AppFramework;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Exposes a BraverenObservableCollection through the standard WPF collection interfaces. Every
    /// call goes to the inner collection, and its change events are re-raised with this wrapper as
    /// the sender.
    /// </summary>
    public class WrappedBraverenObservableCollection<T> : INotifyCollectionChanged,
            INotifyPropertyChanged, IList<T>, IList
    {
        /// <summary>
        /// A null collection fails with a NullReferenceException at the first subscription, so a
        /// live collection must be passed.
        /// </summary>
        public WrappedBraverenObservableCollection(BraverenObservableCollection<T> collection)
        {
            _InnerCollection = collection;
            // These subscriptions are never removed, so the inner collection keeps the wrapper
            // alive as long as it lives.
            _InnerCollection.PropertyChanged += OnInnerCollectionPropertyChanged;
            _InnerCollection.CollectionChanged += OnInnerCollectionCollectionChanged;
        }


    #region private methods
        /// <summary>
        /// Being private, it stops callers from building a wrapper with no inner collection, where
        /// every forwarding member would fail on the null field.
        /// </summary>
        private WrappedBraverenObservableCollection() {}
    #endregion

    #region INotifyCollectionChanged Members

        /// <summary>
        /// Raised only from OnInnerCollectionCollectionChanged, never by the wrapper's own
        /// mutators, so listeners see exactly the changes the inner collection reports.
        /// </summary>
        public event NotifyCollectionChangedEventHandler CollectionChanged;

    #endregion

    #region INotifyPropertyChanged Members

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    #endregion

    #region IList<T> Members

        public int IndexOf(T item)
        {
            return _InnerCollection.IndexOf(item);
        }

        public void Insert(int index, T item)
        {
            _InnerCollection.Insert(index, item);
        }

        public void RemoveAt(int index)
        {
            _InnerCollection.RemoveAt(index);
        }

        /// <summary>
        /// Not part of IList&lt;T&gt;; it exposes the inner collection's batch removal, and
        /// whatever notification the inner collection raises for it is translated like any other.
        /// </summary>
        public void RemoveRange(int index, int count)
        {
            _InnerCollection.RemoveRange(index, count);
        }

        public T this[int index]
        {
            get
            {
                return _InnerCollection[index];
            }
            set
            {
                _InnerCollection[index] = value;
            }
        }

    #endregion

    #region ICollection<T> Members

        public void Add(T item)
        {
            _InnerCollection.Add(item);
        }

        public void Clear()
        {
            _InnerCollection.Clear();
        }

        public bool Contains(T item)
        {
            return _InnerCollection.Contains(item);
        }

        public void CopyTo(T[] array, int arrayIndex)
        {
            _InnerCollection.CopyTo(array, arrayIndex);
        }

        public int Count
        {
            get { return _InnerCollection.Count; }
        }

        /// <summary>
        /// Explicit, and cast to ICollection&lt;T&gt;, so the answer is the inner collection's own
        /// rather than a fixed value.
        /// </summary>
        bool ICollection<T>.IsReadOnly
        {
            get { return ((ICollection<T>)_InnerCollection).IsReadOnly; }
        }

        public bool Remove(T item)
        {
            return _InnerCollection.Remove(item);
        }

    #endregion

    #region IEnumerable<T> Members

        /// <summary>
        /// Hands out the inner collection's enumerator, so changing the collection during
        /// enumeration follows the inner collection's rules.
        /// </summary>
        public IEnumerator<T> GetEnumerator()
        {
            return _InnerCollection.GetEnumerator();
        }

    #endregion

    #region IEnumerable Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)_InnerCollection).GetEnumerator();
        }

    #endregion

    #region IList Members

        /// <summary>
        /// The non-generic Add takes any object; the inner collection's IList implementation
        /// decides what a value that is not a T does.
        /// </summary>
        int System.Collections.IList.Add(object value)
        {
            return ((System.Collections.IList)_InnerCollection).Add(value);
        }

        void System.Collections.IList.Clear()
        {
            ((System.Collections.IList)_InnerCollection).Clear();
        }

        bool System.Collections.IList.Contains(object value)
        {
            return ((System.Collections.IList)_InnerCollection).Contains(value);
        }

        int System.Collections.IList.IndexOf(object value)
        {
            return ((System.Collections.IList)_InnerCollection).IndexOf(value);
        }

        void System.Collections.IList.Insert(int index, object value)
        {
            ((System.Collections.IList)_InnerCollection).Insert(index, value);
        }

        bool System.Collections.IList.IsFixedSize
        {
            get { return ((System.Collections.IList)_InnerCollection).IsFixedSize; }
        }

        bool System.Collections.IList.IsReadOnly
        {
            get { return ((System.Collections.IList)_InnerCollection).IsReadOnly; }
        }

        void System.Collections.IList.Remove(object value)
        {
            ((System.Collections.IList)_InnerCollection).Remove(value);
        }

        void System.Collections.IList.RemoveAt(int index)
        {
            ((System.Collections.IList)_InnerCollection).RemoveAt(index);
        }

        object System.Collections.IList.this[int index]
        {
            get
            {
                return ((System.Collections.IList)_InnerCollection)[index];
            }
            set
            {
                ((System.Collections.IList)_InnerCollection)[index] = value;
            }
        }

    #endregion

    #region ICollection Members

        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)_InnerCollection).CopyTo(array, index);
        }

        int System.Collections.ICollection.Count
        {
            get { return ((System.Collections.ICollection)_InnerCollection).Count; }
        }

        bool ICollection.IsSynchronized
        {
            get { return ((ICollection)_InnerCollection).IsSynchronized; }
        }

        /// <summary>
        /// Returns the inner collection's root, so code locking through the wrapper and code
        /// locking the inner collection share one lock.
        /// </summary>
        object ICollection.SyncRoot
        {
            get { return ((ICollection)_InnerCollection).SyncRoot; }
        }

    #endregion

    #region proxy methods
        public void AddRange(IEnumerable<T> items)
        {
            _InnerCollection.AddRange(items);
        }


        /// <summary>
        /// For an argument such as a List&lt;T&gt; or a T[], overload resolution prefers this
        /// IList&lt;T&gt; overload over the IEnumerable&lt;T&gt; one, since IList&lt;T&gt; is the
        /// more specific conversion.
        /// </summary>
        public void AddRange( IList<T> items )
        {
            _InnerCollection.AddRange( items );
        }

#endregion

    #region private event handlers

        /// <summary>
        /// Maps each Braveren action onto the matching framework action, keeping items and indices.
        /// </summary>
        private void OnInnerCollectionCollectionChanged(object sender, NotifyBraverenCollectionChangedEventArgs e)
        {
            // Checking for subscribers first means no event args are built when nobody listens.
            if(CollectionChanged != null)
            {
                NotifyCollectionChangedEventArgs args = null;

                switch(e.Action)
                {
                case NotifyBraverenCollectionChangedAction.Add:
                    // An Add reports the inserted items at their first new index, e.g. two items
                    // appended to a list of five give index 5.
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Add,
                        e.NewItems, e.NewStartingIndex);
                    break;

                case NotifyBraverenCollectionChangedAction.Move:
                    // A Move carries the moved items with both the old and new index. WPF
                    // collection views reject a Move whose indices do not match the items.
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Move,
                        e.NewItems, e.NewStartingIndex, e.OldStartingIndex);
                    break;

                case NotifyBraverenCollectionChangedAction.Remove:
                    // A Remove reports the removed items at the index they held before removal.
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Remove,
                        e.OldItems, e.OldStartingIndex);
                    break;

                case NotifyBraverenCollectionChangedAction.Replace:
                    // The framework constructor takes the new items before the old ones, with one
                    // shared index, because a Replace swaps items in place.
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Replace,
                        e.NewItems, e.OldItems, e.OldStartingIndex);
                    break;

                case NotifyBraverenCollectionChangedAction.Reset:
                    // A Reset carries no items or indices; listeners must re-read the whole list.
                    args = new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset);
                    break;
                }

                // An action outside the five listed cases leaves args null and still raises the
                // event.
                CollectionChanged(this, args);
            }
        }

        /// <summary>
        /// The same event args object is passed on with only the sender changed, so property names
        /// reach listeners unaltered.
        /// </summary>
        void OnInnerCollectionPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if(PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }
#endregion

#region fields

        /// <summary>
        /// Assigned only in the public constructor, so a wrapper stays bound to one collection for
        /// its lifetime.
        /// </summary>
        private BraverenObservableCollection<T> _InnerCollection;

#endregion
    }
}
