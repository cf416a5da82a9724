/*
 * Groups Options under a name and exposes a tri-state IsSelected. In active mode the state is
 * computed from the options, and setting it pushes the value to each option; otherwise it is a
 * stored flag that starts null. The set listens to each option to re-raise IsSelected, and setting
 * AutoNotify to false mutes this until Notify is called.
 */
using System;
using System.ComponentModel;
using System.Collections.ObjectModel;

namespace Braveren.AppFramework.WPF
{
	[System.Serializable()]
	public class OptionSet : INotifyPropertyChanged
	{
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		public OptionSet(string setName, ObservableCollection<Option> options, bool activeSetSelection)
		{
			_name = setName;
			_options = options;
			_selection = null;
			_activeSelection = activeSetSelection;
			_autoNotify = true;

			foreach (Option op in options)
			{
				op.PropertyChanged += OnChildOptionChanged;
			}
		}

		// we need to know if any of our children changed. If we are an active selector, we allways need to propergate
		// otherwise only when the set itself is selected
		public void OnChildOptionChanged(object sender, PropertyChangedEventArgs args)
		{

			// Passive sets forward child changes only while their own flag is true; with
			// AutoNotify off nothing is raised.
			if (_autoNotify)
				if (_activeSelection || _selection == true)
					NotifyPropertyChanged("IsSelected");
		}

		private void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
			}
		}

		public void Notify()
		{
			NotifyPropertyChanged("IsSelected");
		}

		public bool AutoNotify { set { _autoNotify = value; } }

		public string Name { get { return _name; } }

		public bool? IsSelected
		{
			get
			{
				if (!_activeSelection)
					return _selection;

				bool containsTrues = false;
				// Stays true only while every option is selected; with three options and one
				// selected, containsTrues ends true and this false, so the getter returns null.
				bool containsFalses = true;
				foreach (Option op in _options)
				{
					if (op.IsSelected)
						containsTrues = true;
					else
						containsFalses = false;
				}

				if (containsTrues)
				{
					if (containsFalses)
						return true;
					else
						return null;
				}
				else
					return false;
			}

			set
			{
				if (!_activeSelection)
					_selection = value;
				else
					foreach (Option op in _options)
						op.IsSelected = value ?? false;

				if (_autoNotify)
					NotifyPropertyChanged("IsSelected");
			}
		}

		public ObservableCollection<Option> Options { get { return _options; } }

		private string _name;
		private ObservableCollection<Option> _options;
		private bool _activeSelection;
		private bool? _selection;
		private bool _autoNotify;
	}
}
