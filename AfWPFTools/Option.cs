/*
 * Holds a named selectable entry with a caller-supplied tag; only IsSelected changes after
 * construction, and every set raises PropertyChanged, even for an unchanged value, so bindings and
 * an owning OptionSet can react.
 */
using System.ComponentModel;
using System;

namespace Braveren.AppFramework.WPF
{
	[System.Serializable()]
	public class Option : INotifyPropertyChanged
	{
		/// <summary>
		/// Subscribers stay out of serialized data.
		/// </summary>
		[field: NonSerialized]
		public event PropertyChangedEventHandler PropertyChanged;

		private string _name;
		private bool _selected;
		private object _tag;

		public Option(string name, object tag, bool selected)
		{
			_name = name;
			_selected = selected;
			_tag = tag;
		}

		public string Name { get { return _name; } }

		// Tag allows the outside world to keep metadata associated with its entries
		public object Tag { get { return _tag; } }

		public bool IsSelected
		{
			get { return _selected; }
			set { _selected = value; NotifyPropertyChanged("IsSelected"); }
		}

		private void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs("IsSelected"));
			}
		}
	}
}
