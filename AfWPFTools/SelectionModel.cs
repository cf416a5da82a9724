using System;
namespace Braveren.AppFramework.WPF
{
	// Base class for Trees and Listboxes to manage selection and current item.
	public class SelectionModel<T> : Model
	{
		/// <summary>
		/// Selected items, the current item and the active item are kept independently; nothing
		/// here forces the current item into the selection.
		/// </summary>
		BraverenObservableCollection<T> _selectedItems = new BraverenObservableCollection<T>();
		T _currentItem;
		T _activeItem;
		T _anchorItem;
		bool _hasCurrentItem;
		/// <summary>
		/// Active means the current item was set through SetCurrentItemActivate; any other change
		/// of the current item clears it.
		/// </summary>
		bool _isCurrentItemActive;
		/// <summary>
		/// Set by every notified selection change and consumed by RaiseSelectionChangeEnded, so
		/// SelectionChangeEnded fires once per batch of changes.
		/// </summary>
		bool _selectionChangeStarted;
		bool _hasAnchorItem;
		public event EventHandler SelectionChanged;
		public event EventHandler SelectionChangeEnded;
		public event EventHandler SingleItemReselected;

		public BraverenObservableCollection<T> SelectedItems { get { return _selectedItems; } }

		public bool HasCurrentItem
		{
			get { return _hasCurrentItem; }
			set
			{
				if (_hasCurrentItem != value)
				{
					_hasCurrentItem = value;
					// Losing the current item also drops the active flag, but no
					// IsCurrentItemActive notification is raised.
					if (!value)
					{
						_isCurrentItemActive = false;
					}
					OnPropertyChanged("HasCurrentItem");
				}
			}
		}

		public T CurrentItem
		{
			get { return _currentItem; }
			set
			{
				// Before any current item exists even an equal value, such as null, is stored, so
				// the first assignment always marks HasCurrentItem and notifies.
				if (!_hasCurrentItem || (_currentItem == null ? value != null : !_currentItem.Equals(value)))
				{
					_currentItem = value;
					_hasCurrentItem = true;
					_isCurrentItemActive = false;
					OnPropertyChanged("CurrentItem");
				}
			}
		}

		public T ActiveItem
		{
			get { return _activeItem; }
		}

		// Attribute used by listbox multi select for shift-range selection
		// Is settable by the view, or by the multi select code
		public T RangeAnchorItem
		{
		    get
		    {
		        return _anchorItem;
		    }
		    set
		    {
		        _anchorItem = value;
		        _hasAnchorItem = true;
		    }
		}

		/// <summary>
		/// A remembered anchor only counts while something is selected.
		/// </summary>
		public bool HasRangeAnchorItem { get { return SelectedItems.Count > 0 && _hasAnchorItem; } }

		public ActivationChangeInfo LastActivationChangeInfo { get; private set; }


		// Selection methods

		public void ClearSelectedItems(bool isNotifyChanged = true)
		{
			// Clearing an empty selection raises nothing.
			if (SelectedItems.Count > 0)
			{
				SelectedItems.Clear();
				_hasAnchorItem = false; 
				if (isNotifyChanged)
				{
					OnSelectionChanged();
				}
			}
		}

		public void AddItem(T item)
		{
			SelectedItems.Add(item);
			OnSelectionChanged();
		}

		public void AddItems(System.Collections.Generic.IEnumerable<T> items)
		{
			SelectedItems.AddRange(items);
			OnSelectionChanged();
		}

		public void RemoveItem(T item)
		{
			SelectedItems.Remove(item);
			if (_hasAnchorItem && item.Equals(_anchorItem))
			{
				_hasAnchorItem = false;
			}
			OnSelectionChanged();
		}

		public void RemoveItems(int startIndex, int count)
		{
			if (_hasAnchorItem && SelectedItems.Contains(_anchorItem))
			{
				_hasAnchorItem = false;
			}
			SelectedItems.RemoveRange(startIndex, count);
			OnSelectionChanged();
		}

		public void RemoveItemsAt(System.Collections.Generic.IList<int> indexList)
		{
			if (_hasAnchorItem && SelectedItems.Contains(_anchorItem))
			{
				_hasAnchorItem = false;
			}
			SelectedItems.RemoveItemsAt(indexList);
			OnSelectionChanged();
		}

		public void SetSelectedItem(T item)
		{
			SelectedItems.Clear();
			AddItem(item);
		}

		public void SetSelectedItems(System.Collections.Generic.IEnumerable<T> items)
		{
			SetSelectedItemsNoNotify(items);
			OnSelectionChanged();
		}

		/// <summary>
		/// Raises no SelectionChanged and leaves the started flag alone, so no SelectionChangeEnded
		/// follows from this call alone.
		/// </summary>
		public void SetSelectedItemsNoNotify(System.Collections.Generic.IEnumerable<T> items)
		{
			SelectedItems.Clear();
			SelectedItems.AddRange(items);
			_hasAnchorItem = false;
		}

		public void SetCurrentItemActivate(T item)
		{
			SetCurrentItemActivate(item, ActivationChangeInfo.None);
		}

		public void SetCurrentItemActivate(T item, ActivationChangeInfo info)
		{
			// Recorded even when nothing changes, so handlers read the info of the latest call.
			LastActivationChangeInfo = info;

			bool currentChanged = false;
			bool activeChanged = false;

			if (!_hasCurrentItem || (_currentItem == null ? item != null : !_currentItem.Equals(item)))
			{
				_currentItem = item;
				_hasCurrentItem = true;
				currentChanged = true;
			}

			if (!_isCurrentItemActive)
			{
				_isCurrentItemActive = true;
				activeChanged = true;
			}

			// ActiveItem always ends equal to CurrentItem here; the notifications are raised only
			// after all fields are updated, so handlers see a consistent state.
			if (_activeItem == null || !_activeItem.Equals(_currentItem))
			{
				_activeItem = _currentItem;
				activeChanged = true;
			}

			if (currentChanged)
			{
				OnPropertyChanged("CurrentItem");
			}
			if (activeChanged)
			{
				OnPropertyChanged("IsCurrentItemActive");
				OnPropertyChanged("ActiveItem");
			}
		}

		public bool IsCurrentItemActive { get { return _isCurrentItemActive; } }

		public bool IsSelected(T elem)
		{
			return _selectedItems.Contains(elem);
		}

		// selection change event handling

		void OnSelectionChanged()
		{
			if (SelectionChanged != null)
			{
				SelectionChanged(this, new EventArgs());
			}
			_selectionChangeStarted = true;
		}

		// selection can change without changing active item, like
		// clicking on an already-selected item, or right-clicking an
		// item then selecting a matching object from the scene
		public void TriggerSelectionChangeEnded()
		{
			if (SelectionChangeEnded != null)
			{
				SelectionChangeEnded(this, new EventArgs());
			}
		}

		// Many users can select a single item multiple times, in this case active item changed will not
		// be raised. This leaves the user with no way of knowing their action was taken. Therefore we 
		// have a new event to raise that they can use to have that behavior.
		internal void RaiseSingleItemReselected()
		{
			if (SingleItemReselected != null)
			{
				SingleItemReselected(this, new EventArgs());
			}
		}

		internal void RaiseSelectionChangeEnded()
		{
			if (_selectionChangeStarted)
			{
				TriggerSelectionChangeEnded();
				ResetSelectionChangeStarted();
			}
		}

		internal void ResetSelectionChangeStarted()
		{
			_selectionChangeStarted = false;
		}
	}

		// End of class

#if ACTIVATIONCHANGEINFO_SELECTIONMODEL // ActivationChangeInfo stands twice; the built copy is in BraverenHelper.cs
	/// <summary>
	/// Enumerations give extra information about how a current element has changed
	/// </summary>
	public enum ActivationChangeInfo
	{
		/// <summary>
		/// No extra information
		/// </summary>
		None,
		/// <summary>
		/// The activation change was the results of selecting a different item in the same tree, change was combined with a clear action
		/// </summary>
		InsideTreeSelect,
		/// <summary>
		/// The activation change was the results of selecting a different item in the same tree, change was combined with an add action
		/// </summary>
		InsideTreeAdd
	}
#endif

}
