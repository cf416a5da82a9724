/*
 * Wraps an editor input slot's state in an observable InputDesc and exposes it through
 * InputValueproperty, a ValueProperty whose Value is that InputDesc. The wrapper's properties
 * forward reads and writes to the current Value. When no Value is set, they return null, zero or
 * false. Edits made through the wrapper raise the InputDesc's PropertyChanged and also the
 * wrapper's own change notification, so listeners on either object see them. The media types
 * accepted for drops are kept on the wrapper itself, not on the InputDesc.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.Util
{
	/// <summary>
	/// Per-input state: index, document object, timeline position, mute flag and operator list. The
	/// observable setters raise PropertyChanged only when the value actually changes.
	/// </summary>
	public class InputDesc : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propname)
		{
			if ( PropertyChanged != null )
				PropertyChanged( this, new PropertyChangedEventArgs( propname ) );
		}

		private UInt32 _InputIndex = 0xFFFFFFFF;
		/// <summary>
		/// Not set by the constructor, so it stays null until DBRecord is assigned.
		/// </summary>
		private DbRecord _DBRecord;
		private IObjectsInDocument _ObjectsInDocument;
		private MTime _Position = (MTime)0;
		bool _mute;
		ObservableCollection<IOperatorProperty> _operators = null;

        public InputDesc(UInt32 index, IObjectsInDocument obInDoc, double pos, bool mute, ObservableCollection<IOperatorProperty> operators)
		{
			_InputIndex = index;
			_ObjectsInDocument = obInDoc;
			// The double position is cast to MTime here, while the Position setter takes an MTime
			// directly.
			_Position = (MTime)pos;
			_mute = mute;
			_operators = operators;
		}

        public UInt32 InputIndex
		{
			get { return _InputIndex; }
		}


		public DbRecord DBRecord
		{
			get { return _DBRecord; }
			// Stored without raising PropertyChanged, unlike the other settable members.
			set { _DBRecord = value; }
		}
		public IObjectsInDocument ObjectInDocument
		{
			get { return _ObjectsInDocument; }
			set
			{
				if( _ObjectsInDocument != value )
				{
					_ObjectsInDocument = value;
					OnPropertyChanged( "ObjectInDocument" );
				}
			}
		}

		public MTime Position
		{
			get
			{
				return _Position;
			}
			set
			{
				if( _Position != value )
				{
					_Position = value;
					OnPropertyChanged( "Position" );
				}
			}
		}

		public bool Mute
		{
			get { return _mute; }
			set
			{
				if (_mute != value)
				{
					_mute = value;
					OnPropertyChanged("Mute");
				}
			}
		}
		public ObservableCollection<IOperatorProperty> Operators
		{
			get { return _operators; }
			set { if( _operators != value ) { _operators = value; OnPropertyChanged( "Operators" ); } }
		}
	}

	public class InputValueproperty : ValueProperty<InputDesc>
	{
		protected override bool Equal( InputDesc value1, InputDesc value2 )
		{
			if( value1 == null && value2 == null )
				return true;
			if( value1 == null || value2 == null )
				return false;
			// InputDesc declares no == overload, so this is reference equality: two descriptors
			// holding identical fields still compare as different.
			return value1 == value2; // number of input changed will not support save scene as properly
		}


		/// <summary>
		/// The flags combine, so by default one input accepts video, still and audio media.
		/// </summary>
		private DropZoneControlMedia _allowedMedia = DropZoneControlMedia.Video | DropZoneControlMedia.Still | DropZoneControlMedia.Audio;


		public InputValueproperty( string id, string name, string hint, InputDesc defaultValue, bool visible, bool enabled, bool selected, string customizedControlType, ChangeEventHandler change )
		{
			ID = id;
			Init( name, hint, defaultValue, visible, enabled, selected, customizedControlType, change );
		}

		public IObjectsInDocument ObjectInDocument
		{
			get
			{
				if( Value == null )
					return null;
				return Value.ObjectInDocument;
			}
			set
			{
				if( Value != null )
					Value.ObjectInDocument = value;
				// Notifies even when Value is null and nothing was stored.
				OnChange( "ObjectInDocument" );
			}
		}
		public DbRecord DBRecord
		{
			get
			{
				if( Value == null )
					return null;
				return Value.DBRecord;
			}
			set
			{
				if( Value != null )
					Value.DBRecord = value;
			}
		}

		public MTime Position
		{
			get
			{
				if( Value == null )
					return (MTime)0;
				return Value.Position;
			}
			set
			{
				// Does nothing without a Value, and raises no notification when the position is
				// unchanged.
				if( Value != null && Value.Position != value )
				{
					Value.Position = value;
					OnChange( "Position" );
				}
			}
		}

		public bool Mute
		{
			get
			{
				if (Value == null)
					return false;
				return Value.Mute;
			}
			set
			{
				if (Value != null && Value.Mute != value)
				{
					Value.Mute = value;
					OnChange( "Mute" );
				}
			}
		}

		public DropZoneControlMedia AllowedMedia
		{
			get { return _allowedMedia; }
			set { if( _allowedMedia != value ) { _allowedMedia = value; OnChange( "AllowedMedia" ); } }
		}

		public ObservableCollection<IOperatorProperty> Operators
		{
			get
			{
				if( Value == null )
					return null;
				return Value.Operators;
			}
			set { if( Value != null ) { Value.Operators = value; OnPropertyChanged( "Operators" ); } }
		}
	}
}
