using System;
using System.Collections;
using System.Collections.Specialized;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{

	/// <summary>
	/// Wraps an IList and republishes changes that a container reports about it as standard
	/// collection-changed events, so bindings can observe it. Edits made through the IList members
	/// below go straight to the wrapped list and raise nothing here; notices come only from the
	/// container.
	/// </summary>
	public class ObservableCollectionWrapper<T> : IList, INotifyCollectionChanged where T : IList
	{

		public ObservableCollectionWrapper(T collection, INotifyContainedCollectionChanged container)
		{
			Init(collection, container);
		}

		/// <summary>
		/// This can be set once, to the dispatcher associated with the UI thread. Subsequently 
		/// event notifications will be invoked on that thread.
		/// </summary>
		public Dispatcher Dispatcher
		{
			set { _dispatcher = value; }
		}
		/// <summary>
		/// Allows for the underlying collection to change - such as when a parent item in a 
		/// heirarch is changed
		/// </summary>
		/// <param name="collection"></param>
		/// <param name="container"></param>
		public void ReplaceListAndContainer(T collection, INotifyContainedCollectionChanged container)
		{
			// Unhook from the old container before switching, so its later notices no longer reach
			// this wrapper.
			_container.ContainedCollectionChanged -=
				new ContainedCollectionChangedEventHandler(OnCollectionChanged);

			Init(collection, container);

			// The whole list has been swapped, so a Reset tells bound views to re-read everything.
			SendCollectionChanged(new NotifyCollectionChangedEventArgs(
				NotifyCollectionChangedAction.Reset));
		}

		private void Init(T collection, INotifyContainedCollectionChanged container)
		{
			_collection = collection;
			_container = container;
			container.ContainedCollectionChanged +=
				new ContainedCollectionChangedEventHandler(OnCollectionChanged);
		}

		public void OnCollectionChanged(object sender, ContainedCollectionChangedEventArgs args)
		{
			// One container may report on several lists, so only notices about the wrapped list
			// are passed on.
			if (!args.Collection.Equals(_collection))
				return;

			object item = null;
			int position = 0;
			if (args.Action != ContainedCollectionChangedAction.Cleared)
			{
				position = args.Position; // Use the original container index, not the index here
				// The position is range-checked before indexing. When it is out of range, the
				// notice carries a null item. An item that is about to be removed is still in the
				// list, so it can be read here.
				if ((args.Position >= 0) && (args.Position < _collection.Count))
					item = _collection[position];
			}

			// convert to NotifyCollectionChangedEventArgs
			NotifyCollectionChangedEventArgs notifyArgs = null;
			switch (args.Action)
			{
				case ContainedCollectionChangedAction.Added:
					notifyArgs = new NotifyCollectionChangedEventArgs(
						NotifyCollectionChangedAction.Add, item, position);
					break;
				case ContainedCollectionChangedAction.AboutToRemove:
					notifyArgs = new NotifyCollectionChangedEventArgs(
						NotifyCollectionChangedAction.Remove, item, position);
					break;
				case ContainedCollectionChangedAction.Cleared:
					notifyArgs = new NotifyCollectionChangedEventArgs(
						NotifyCollectionChangedAction.Reset);
					break;
			}

			SendCollectionChanged(notifyArgs);
		}

		private void SendCollectionChanged(NotifyCollectionChangedEventArgs notifyArgs)
		{
			// With no subscribers there is nothing to send.
			if (CollectionChanged == null)
				return;

			if (_dispatcher != null)
			{
				// Threading: The change may have occurred on any thread, and therefore the event could 
				// be propagated on any thread. However if the cliennt of this object is running on a 
				// different thread (e.g. UI thred) from that on which the change occurred, we may need to 
				// marshall the a call to that thread
				if (!_dispatcher.CheckAccess())
				{
					// Invoke is synchronous, so this thread waits until the UI-thread handlers
					// have run.
					_dispatcher.Invoke(DispatcherPriority.Normal,
						CollectionChanged, this, notifyArgs);
					return;
				}
			}

			// Without a dispatcher, or when already on its thread, handlers run on the calling
			// thread.
			CollectionChanged(this, notifyArgs);
		}

		public event NotifyCollectionChangedEventHandler CollectionChanged;

		private T _collection;
		private INotifyContainedCollectionChanged _container;
		private Dispatcher _dispatcher;

		#region IList/ICollection Methods/Properties

		public IEnumerator GetEnumerator()
		{
			return _collection.GetEnumerator();
		}

		public int Count
		{
			get { return _collection.Count; }
		}

		public bool IsSynchronized
		{
			get { return _collection.IsSynchronized; }
		}

		public object SyncRoot
		{
			get { return _collection.SyncRoot; }
		}

		public void CopyTo(Array array, int index)
		{
			_collection.CopyTo(array, index);
		}

		public bool IsFixedSize
		{
			get { return _collection.IsFixedSize; }
		}

		public bool IsReadOnly
		{
			get { return _collection.IsReadOnly; }
		}

		public object this[int index]
		{
			get { return _collection[index]; }
			set { _collection[index] = value; }
		}

		public int Add(object value)
		{
			return _collection.Add(value);
		}

		public void Clear()
		{
			_collection.Clear();
		}

		public bool Contains(object value)
		{
			return _collection.Contains(value);
		}

		public int IndexOf(object value)
		{
			return _collection.IndexOf(value);
		}

		public void Insert(int index, object value)
		{
			_collection.Insert(index, value);
		}

		public void Remove(object value)
		{
			_collection.Remove(value);
		}

		public void RemoveAt(int index)
		{
			_collection.RemoveAt(index);
		}

		#endregion

	}
}
