/*
 * Describes one command for a view: its name, display name, area, description and published flag,
 * plus a Command, Parameter and disabled flag held as dependency properties. Whenever one of those
 * values, or IsCheckSingleOrDoubleOrRepeat, changes, it is copied onto every ContextGesture in the
 * owned list. Gestures added to the list receive the current values at once. Setting
 * BindingContext binds Command, Parameter and IsCommandDisabled to paths on that object, and
 * clearing it removes those bindings. Serialization keeps only the name, the description and the
 * gesture list.
 */
using System;
using System.Runtime.Serialization;
using System.Windows;
using System.ComponentModel;
using System.Windows.Data;
using System.Windows.Input;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Security.Permissions;
namespace Braveren.AppFramework.WPF
{
	using ICommand = System.Windows.Input.ICommand;
	[Serializable]
	public class ViewCommand : DependencyObject, INotifyPropertyChanged, ISerializable
	{
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Source object for the three binding paths; it changes only through BindingContext.
		/// </summary>
		object _bindingContext;
		private string _name;
		private string _displayName;
		private string _area;
		private string _description;
		private bool _isPublished;
		/// <summary>
		/// Created and hooked to OnCollectionChanged by InitGestureList, or restored and hooked by
		/// the deserialization constructor.
		/// </summary>
		private ContextGestureList _contextGestures;
		// The gestures the list held after its last change.
		private List<ContextGesture> _heldGestures = new List<ContextGesture>();

		public ViewCommand()
		{
			Init(null, null, null, null);
		}

		public ViewCommand(string name, string description)
		{
			Init(name, description, null, null);
		}

		public ViewCommand(string name, string description, object parameter)
		{
			Init(name, description, parameter, null);
		}

		public ViewCommand(string name, string description, object parameter, ContextGesture c)
		{
			Init(name, description, parameter, new ContextGesture[] { c });
		}

		public ViewCommand(string name, string description, object parameter, ContextGesture[] ca)
		{
			Init(name, description, parameter, ca);
		}

		/// <summary>
		/// The list is created and hooked before the gestures are added, so OnCollectionChanged
		/// stamps each of them with the current values. Parameter is set last, and a non-null value
		/// reaches the gestures again through OnCommandParameterChanged.
		/// </summary>
		private void Init(string name, string description, object parameter, ContextGesture[] ca)
		{
			_isPublished = true;
			_name = name;
			_description = description;
			InitGestureList();
			if (ca != null)
				foreach (var c in ca)
					_contextGestures.Add(c);
			Parameter = parameter;
		}

		/// <summary>
		/// Init is not called here, so IsPublished stays false. The handler is hooked onto the
		/// restored list, and the held-gesture snapshot starts empty, so a Reset before any other
		/// change unlinks nothing.
		/// </summary>
		protected ViewCommand(SerializationInfo info, StreamingContext context)
		{
			_name = info.GetString("Name");
			_description = info.GetString("Description");
			_contextGestures = (ContextGestureList)info.GetValue("Gestures", typeof(ContextGestureList));
			_contextGestures.CollectionChanged += OnCollectionChanged;
		}

		/// <summary>
		/// The keys written here must match the ones the deserialization constructor reads.
		/// </summary>
		[SecurityPermissionAttribute(SecurityAction.Demand, SerializationFormatter = true)]
		public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Name", _name);
			info.AddValue("Description", _description);
			info.AddValue("Gestures", _contextGestures);
		}

		void NotifyPropertyChanged(string info)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(info));
		}

		/// <summary>
		/// GetValue returns the effective value, so a property that already differs from its
		/// default, whether set locally or through a binding, is left untouched. With a path, a new
		/// binding is made to the context. Without one, an existing binding whose source is not the
		/// context is rebuilt on the same path: a Parameter bound to path "Item" elsewhere is
		/// rebound to "Item" on the context. The old binding is cleared before the new one is set.
		/// </summary>
		void BindProperty(DependencyProperty dp, string bindingPath)
		{
			// Bail if the property already has a local value
			if (!Equals(GetValue(dp), dp.DefaultMetadata.DefaultValue))
				return;

			Binding binding = null;
			if (!string.IsNullOrEmpty(bindingPath))
			{
				binding = new Binding(bindingPath);
			}
			else if (BindingOperations.IsDataBound(this, dp))
			{
				Binding existingBinding = BindingOperations.GetBinding(this, dp);
				if (existingBinding.Source != _bindingContext)
					binding = new Binding(existingBinding.Path.Path);
			}

			if (binding != null)
			{
				binding.Source = _bindingContext;
				BindingOperations.ClearBinding(this, dp);
				BindingOperations.SetBinding(this, dp, binding);
			}
		}

		/// <summary>
		/// Only bound properties are cleared, so a locally set value survives.
		/// </summary>
		void UnbindProperty(DependencyProperty dp)
		{
			if (BindingOperations.IsDataBound(this, dp))
				BindingOperations.ClearBinding(this, dp);
		}

		internal object BindingContext
		{
			get
			{
				return (_bindingContext);
			}
			// Works only when the reference changes. A non-null context binds through the three
			// *BindingPath values as they stand at that moment. Null clears those bindings, and
			// each property falls back to its local or default value, which the change callbacks
			// then push to the gestures.
			set
			{
				if (_bindingContext != value)
				{
					_bindingContext = value;

					if (_bindingContext != null)
					{
						BindProperty(CommandProperty, this.CommandBindingPath);
						BindProperty(ParameterProperty, this.ParameterBindingPath);
						BindProperty(IsCommandDisabledProperty, this.IsCommandDisabledBindingPath);
					}
					else
					{
						UnbindProperty(CommandProperty);
						UnbindProperty(ParameterProperty);
						UnbindProperty(IsCommandDisabledProperty);
					}
				}
			}
		}

		/// <summary>
		/// Get or Set, Command need check SingleOrDoubleOrRepeat
		/// </summary>
		public bool IsCheckSingleOrDoubleOrRepeat
		{
			get { return (bool)GetValue(IsCheckSingleOrDoubleOrRepeatProperty); }
			set { SetValue(IsCheckSingleOrDoubleOrRepeatProperty, value); }
		}

		public static readonly DependencyProperty IsCheckSingleOrDoubleOrRepeatProperty =
		   DependencyProperty.Register("IsCheckSingleOrDoubleOrRepeat", typeof(bool), typeof(ViewCommand),
		   new PropertyMetadata(false, new PropertyChangedCallback(OnIsCheckSingleOrDoubleOrRepeatChanged)));

		/// <summary>
		/// Copies the new flag onto every gesture in the list.
		/// </summary>
		private static void OnIsCheckSingleOrDoubleOrRepeatChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ViewCommand viewcommand;
			viewcommand = d as ViewCommand;
			if (viewcommand != null)
			{
				foreach (var gesture in viewcommand.ContextGestures)
				{
					gesture.IsCheckSingleOrDoubleOrRepeat = viewcommand.IsCheckSingleOrDoubleOrRepeat;
				}
			}

		}

		public ICommand Command
		{
			get
			{
				return (ICommand)GetValue(CommandProperty);
			}
			set
			{
				SetValue(CommandProperty, value);
			}
		}
		// Using a DependencyProperty as the backing store for Command.
		public static readonly DependencyProperty CommandProperty =
			DependencyProperty.Register(nameof(Command), typeof(ICommand), typeof(ViewCommand),
			new PropertyMetadata(null, new PropertyChangedCallback(OnCommandChanged)));

		/// <summary>
		/// Puts the new command on every gesture. If it is a ModelCommand, its CanExecuteChanged is
		/// raised so bound controls query it again. Then PropertyChanged is raised for Command.
		/// </summary>
		private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ViewCommand viewcommand;
			viewcommand = d as ViewCommand;
			if (viewcommand == null)
				return;
			if (viewcommand.ContextGestures != null)
			{
				foreach (var gesture in viewcommand.ContextGestures)
				{
					gesture.Command = e.NewValue as ICommand;
				}
			}
			if (e.NewValue is ModelCommand)
				(e.NewValue as ModelCommand).OnCanExecuteChanged();

			viewcommand.NotifyPropertyChanged("Command");
		}
		/// <summary>
		/// Read only when BindingContext is set to a non-null object; changing it afterwards does
		/// not rebind.
		/// </summary>
		[Localizability(LocalizationCategory.NeverLocalize)]
		public string CommandBindingPath { get; set; }

		[Localizability(LocalizationCategory.NeverLocalize)]
		public Object Parameter
		{
			get
			{
				return (Object)GetValue(ParameterProperty);
			}
			set
			{
				SetValue(ParameterProperty, value);
			}
		}
		public static readonly DependencyProperty ParameterProperty =
			DependencyProperty.Register(nameof(Parameter), typeof(Object), typeof(ViewCommand),
			new PropertyMetadata(null, new PropertyChangedCallback(OnCommandParameterChanged)));

		/// <summary>
		/// Pushes the new parameter to every gesture, refreshes the remote parameter stored under
		/// this command's Name, and raises CanExecuteChanged on a current ModelCommand so its
		/// enabled state is checked against the new parameter.
		/// </summary>
		private static void OnCommandParameterChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ViewCommand viewcommand;
			viewcommand = d as ViewCommand;
			if (viewcommand == null)
				return;
			if (viewcommand.ContextGestures != null)
			{
				foreach (var gesture in viewcommand.ContextGestures)
				{
					gesture.CommandParameter = e.NewValue as Object;
				}
			}

			RemoteModelCommand.RefreshRemoteCommandParameter(viewcommand.Name);

			if (viewcommand.Command is ModelCommand)
				(viewcommand.Command as ModelCommand).OnCanExecuteChanged();
			viewcommand.NotifyPropertyChanged("Parameter");
		}
		[Localizability(LocalizationCategory.NeverLocalize)]
		public string ParameterBindingPath { get; set; }

		/// <summary>
		/// 参考XAML里的定义
		/// </summary>
		[Localizability(LocalizationCategory.NeverLocalize)]
		public string Name
		{
			get
			{
				return _name;
			}
			set
			{
				// Like the other plain properties, PropertyChanged is raised only when the new
				// string differs from the old one.
				if (_name != value)
				{
					_name = value;
					NotifyPropertyChanged(nameof(Name));
				}
			}
		}

		/// <summary>
		/// True after any public constructor and false after deserialization, because only Init
		/// sets it.
		/// </summary>
		[Localizability(LocalizationCategory.NeverLocalize)]
		public bool IsPublished
		{
			get
			{
				return _isPublished;
			}
			set
			{
				if (_isPublished != value)
				{
					_isPublished = value;
					NotifyPropertyChanged(nameof(IsPublished));
				}
			}
		}

		/// <summary>
		/// 显示的名称
		/// </summary>
		[Localizability(LocalizationCategory.Text)]
		public string DisplayName
		{
			get
			{
				return _displayName;
			}
			set
			{
				if (_displayName != value)
				{
					_displayName = value;
					NotifyPropertyChanged(nameof(DisplayName));
				}
			}
		}

		/// <summary>
		/// 这个值主要用于分组 标识这个命令所在的区域
		/// </summary>
		[Localizability(LocalizationCategory.Text)]
		public string Area
		{
			get
			{
				return _area;
			}
			set
			{
				if (_area != value)
				{
					_area = value;
					NotifyPropertyChanged(nameof(Area));
				}
			}
		}

		/// <summary>
		/// 参考XAML里的定义
		/// </summary>
		[Localizability(LocalizationCategory.Text)]
		public string Description
		{
			get
			{
				return _description;
			}
			set
			{
				if (_description != value)
				{
					_description = value;
					NotifyPropertyChanged(nameof(Description));
				}
			}
		}

		/// <summary>
		/// Command disable binding path.
		/// </summary>		
		[Localizability(LocalizationCategory.NeverLocalize)]
		public string IsCommandDisabledBindingPath { get; set; }

		/// <summary>
		/// 参考XAML里的定义
		/// </summary>
		[Localizability(LocalizationCategory.NeverLocalize)]
		public bool IsCommandDisabled
		{
			get
			{
				return (bool)GetValue(IsCommandDisabledProperty);
			}
			set
			{
				SetValue(IsCommandDisabledProperty, value);
			}
		}
		public static readonly DependencyProperty IsCommandDisabledProperty =
			DependencyProperty.Register(nameof(IsCommandDisabled), typeof(bool), typeof(ViewCommand),
			new PropertyMetadata(false, new PropertyChangedCallback(OnIsCommandDisabledChanged)));

		/// <summary>
		/// Mirrors the flag onto each gesture's IsDisabled.
		/// </summary>
		private static void OnIsCommandDisabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			ViewCommand viewcommand;
			viewcommand = d as ViewCommand;
			if (viewcommand != null)
			{
				bool disabled = viewcommand.IsCommandDisabled;
				foreach (var gesture in viewcommand.ContextGestures)
				{
					gesture.IsDisabled = disabled;
				}
			}
		}

		/// <summary>
		/// Gets the target view's collection of gestures available.
		/// </summary>
		public ContextGestureList ContextGestures
		{
			get
			{
				return _contextGestures;
			}
		}

		void InitGestureList()
		{
			_contextGestures = new ContextGestureList();
			_contextGestures.CollectionChanged += OnCollectionChanged;
		}

		/// <summary>
		/// Added gestures take the current Command, Parameter, disabled flag and check flag.
		/// Removed gestures lose their UI link.
		/// </summary>
		void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			if (sender == _contextGestures && e.Action == NotifyCollectionChangedAction.Add && e.NewItems != null)
			{
				foreach (ContextGesture c in e.NewItems)
				{
					c.Command = Command;
					c.CommandParameter = Parameter;
					c.IsDisabled = IsCommandDisabled;
					c.IsCheckSingleOrDoubleOrRepeat = IsCheckSingleOrDoubleOrRepeat;
				}
			}

			if (sender == _contextGestures && e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
			{
				foreach (var item in e.OldItems)
				{
					((ContextGesture)item).UI = null;
				}
			}

			// A Reset (Clear) names no old items: the gestures held before it that the list no
			// longer holds lose their UI link too, so their key bindings stop firing.
			if (sender == _contextGestures && e.Action == NotifyCollectionChangedAction.Reset)
			{
				foreach (ContextGesture c in _heldGestures)
				{
					if (!_contextGestures.Contains(c))
						c.UI = null;
				}
			}
			// The snapshot is retaken after every event, so the next Reset compares against the
			// contents just before it. Example: the list holds A and B, Clear fires Reset, neither
			// is still contained, so both lose UI.
			_heldGestures = new List<ContextGesture>(_contextGestures);

			NotifyPropertyChanged(nameof(ContextGestures));
		}
	}
}
