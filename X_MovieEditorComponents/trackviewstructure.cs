using Braveren.NGStudio.Api;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Braveren.TaltaNia;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Used to hold a list of TrackViewStructures for easy reference and insertion
	/// </summary>
	public class TrackViewStructureList : ObservableCollection <ITrackViewStructure> 
	{
		public ITrackViewStructure ParentTrack
		{
			get;
			set;
		}

		/// <summary>
		/// Every inserted child inherits this list's ParentTrack, so a nested structure can reach
		/// its owning track without walking the visual tree.
		/// </summary>
		protected override void InsertItem(int index, ITrackViewStructure item)
		{
			item.ParentTrack = ParentTrack;
			base.InsertItem(index, item);
		}
	}

	/// <summary>
	/// Structure which holds the layout of items in a given track.
	/// To avoid using FindParent
	/// </summary>
	public class TrackViewStructure : TrackViewStructureList,ITrackViewStructure 
	{
		/// <summary>
		/// A top-level structure is its own parent; TrackIndex then looks itself up in its own
		/// list, and OnChange stops bubbling at it.
		/// </summary>
		public TrackViewStructure(bool isNode)
		{
			_isNode = isNode;
		    ParentTrack = this;
		}

	    /// <summary>
		/// Event raised when a new object is specified
		/// </summary>
		public event TrackViewStructureChangeEventHandler ChangeEvent;

		protected void OnChange(string propertyName)
		{
            OnChange(this, propertyName);
		}

        /// <summary>
        /// Inactive structures raise nothing and do not bubble. The change goes to local listeners
        /// first and then climbs the parent chain with the original sender kept.
        /// </summary>
        public virtual void OnChange(ITrackViewStructure sender, string propertyName)
		{
			if (!IsActive)
			{
				return;
			}
            if (null != ChangeEvent)
            {
                ChangeEvent(sender, propertyName);
            }
            if (null != ParentTrack && ParentTrack != this)
			{
				ParentTrack.OnChange(sender, propertyName);
			}
			OnPropertyChanged(propertyName);
		}

		/// <summary>
		/// Returns the index of the track
		/// </summary>
		public virtual uint TrackIndex 
		{ 
			// Read as unsigned, an item missing from its parent's list gives -1, which wraps to
			// uint.MaxValue.
			get 
			{
				return (uint) ParentTrack.IndexOf(this);
			}
		}

		/// <summary>
		/// If set to false, this will effectively disable the control
		/// </summary>
		public bool IsActive
		{
			get { return _isActive; }
			set
			{
				if (value != _isActive)
				{
					_isActive = value;
					if (value)
					{
						OnChange("IsActive");
					}
					else
					{
						if (null != ChangeEvent)
						{
							ChangeEvent(this, "IsActive");
						}
						if (null != ParentTrack && ParentTrack != this)
						{
							ParentTrack.OnChange(this, "IsActive");
						}
						OnPropertyChanged("IsActive");
					}
				}
			}
		}
		/// <summary>
		/// If is a track level, will be true, else false.  This is used for User defined property specification
		/// </summary>
		public bool IsNode
		{
			get
			{
				return _isNode;
			}
		}
		private bool _isActive;
		private bool _isNode;




        /// <summary>
        /// Gets/Sets the Meta data which is stored here
        /// </summary>
        public ValuePropertyBag PropertyBag
        {
            // Created on first read, so the setter below always has a bag to merge into.
            get
            {
                if (null == _propertyBag)
                {
                    _propertyBag = new ValuePropertyBag("MetaData", OnBagChanged);
                }
                return _propertyBag;
            }
            set
            {
                if (_propertyBag != null && _propertyBag.Equals(value))
                {
                    return;
                }
                // A new value is merged into the existing bag, not swapped in, so the bag's change
                // callback stays attached.
                PropertyBag.Merge(value, true);
                OnChange("PropertyBag");
            }
        }

        private ValuePropertyBag _propertyBag;
        protected void OnPropertyChanged(string name)
        {
            OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs(name));
        }

        private void OnBagChanged(ValuePropertyBase sender, string propertyName)
        {
            OnPropertyChanged("PropertyBag");
        }
	}
}
