/*
 * Supplies WPF plumbing for an application framework: command parameter wrappers, an attached
 * "Trigger" property, a view control, a search text box and a layout-performance helper. Setting
 * the Trigger property on an element calls Initialize on the new trigger with that element. A
 * CommandTriggerGroup passes that element on to each child trigger it has not yet initialized.
 * EventCommandTrigger then subscribes to a routed event and wraps each occurrence in an
 * EventCommandParameter that receivers unwrap through Cast. UserControlView forwards its view
 * contract to a private inner view. VisualTreePerfHelper uses reflection into WPF internals to
 * stamp elements with perf ids and to intercept the layout manager's update callback.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Xaml;
using System.Windows.Controls.Primitives;
using System.Runtime.InteropServices;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Simple parameter class that wraps a "custom parameter" and a routed event and its EventArgs.
	/// The RoutedEventArgs.Source is set to the WPF object that is the owner of the Command,
	/// while RoutedEventArgs.Sender is set to the UIElement target before raising the event.
	/// </summary>
	public class EventCommandParameter<TCustomParameter, TEventArgs> : CommandParameter<TCustomParameter> 
			where TEventArgs : RoutedEventArgs
	{		
		/// <summary>
		/// Only the four-argument constructor assigns Sender, so it stays null when the
		/// three-argument constructor is used.
		/// </summary>
		public Object Sender { get; private set; }
		public RoutedEvent RoutedEvent { get; private set; }
		public TEventArgs EventArgs { get; private set; }

		public EventCommandParameter(TCustomParameter customParameter, RoutedEvent routedEvent, TEventArgs eventArgs) : base(customParameter)
		{
			RoutedEvent = routedEvent;
			EventArgs = eventArgs;
		}

		
		/// <summary>
		/// Chains to the three-argument constructor, so the custom parameter, routed event and args
		/// are set before Sender.
		/// </summary>
		public EventCommandParameter(TCustomParameter customParameter, Object sender, RoutedEvent routedEvent, TEventArgs eventArgs) : this (customParameter, routedEvent, eventArgs)
		{
			Sender = sender;
		}

		//
		//
		// Have to use the <object, RoutedEventArgs> specification because we don't know what the actual
		// parameters are!
		//
		//
		new public static EventCommandParameter<TCustomParameter, TEventArgs> Cast(object parameter)
		{
			// Generic classes are not variant, so this as-cast succeeds only for objects built as
			// EventCommandParameter<object, RoutedEventArgs> or a subclass, which is the exact
			// type EventCommandTrigger creates. For a null parameter the message's
			// parameter.GetType() call raises NullReferenceException before the
			// InvalidCastException is thrown.
			var cast = parameter as EventCommandParameter<object, RoutedEventArgs>;

			if (cast == null)
			{
				throw new InvalidCastException(string.Format("Failed to case {0} to {1}", parameter.GetType(), typeof(EventCommandParameter<object, RoutedEventArgs>)));
			}

			// Returns a new wrapper, not the argument. The two explicit casts throw
			// InvalidCastException when the stored objects are not of the requested types, e.g.
			// asking for MouseButtonEventArgs when the event carried plain RoutedEventArgs.
			return new EventCommandParameter<TCustomParameter, TEventArgs>(
				(TCustomParameter) cast.CustomParameter, cast.RoutedEvent, (TEventArgs) cast.EventArgs);
		}
	}

	/// <summary>
	/// Simple parameter class that wraps a "custom parameter" and a DependencyProperty and its value
	/// owner of the Command. 
	/// </summary>
	public class PropertyCommandParameter<TCustomParameter, TValue> : CommandParameter<TCustomParameter>
	{
		public DependencyProperty Property { get; private set; }
		public TValue Value { get; private set; }

		public PropertyCommandParameter(TCustomParameter customParameter, DependencyProperty property, TValue value) : base(customParameter)
		{
			this.Property = property;
			this.Value = value;
		}

		new public static PropertyCommandParameter<TCustomParameter, TValue> Cast(object parameter)
		{
			// As with the event wrapper, only an instance built exactly as
			// PropertyCommandParameter<object, object> passes this check.
			var cast = parameter as PropertyCommandParameter<object, object>;

			if (cast == null)
			{
				throw new InvalidCastException(string.Format("Failed to case {0} to {1}", parameter.GetType(), typeof(PropertyCommandParameter<object, object>)));
			}

			// Casting Value unboxes when TValue is a value type, and unboxing needs the exact
			// type: a boxed int stored as Value cannot be read back as TValue = long and throws
			// InvalidCastException.
			return new PropertyCommandParameter<TCustomParameter, TValue>(
				(TCustomParameter) cast.CustomParameter, cast.Property, (TValue) cast.Value);
		}
	}

	//
	//  This class helps us hide the "trigger" property in the XAML toolkit.
	//
	public class CommandSource
	{
		/// <summary>
		/// Attached property with a null default. Its change callback is the only place where a
		/// trigger gets bound to an element.
		/// </summary>
		public static readonly DependencyProperty TriggerProperty =
				DependencyProperty.RegisterAttached("Trigger",
				typeof(ICommandTrigger), typeof(CommandSource),
				new UIPropertyMetadata(null, TriggerPropertyChanged));

        public static ICommandTrigger GetTrigger(FrameworkElement source)
        {
            return (ICommandTrigger)source.GetValue(TriggerProperty);
        }
        public static void SetTrigger(FrameworkElement source, ICommandTrigger value)
        {
            source.SetValue(TriggerProperty, value);
        }

        /// <summary>
        /// Only a non-null new value is initialized and OldValue is ignored, so clearing or
        /// replacing the property removes none of the handlers the earlier trigger added. If the
        /// target is not a FrameworkElement, the trigger receives null.
        /// </summary>
        private static void TriggerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
			var trigger = e.NewValue as ICommandTrigger;

			if (trigger != null)
			{
				trigger.Initialize(d as FrameworkElement);
			}
        }
	}

	//
	// XAML's CommandParameters class doesn't allow any windows or lists 
	// to appear in this list, so we have to wrap up the list in a new
	// class so we can have collection editor support.
	// 
	// The Freezable class needs to copied to the XAML because we live over 
	// in Common.Wpf
	//
	public sealed class CommandTriggerGroup : FreezableCollection<CommandTrigger>, ICommandTrigger
	{
		/// <summary>
		/// Records children that have already been initialized, so a second Initialize call does
		/// not initialize them again. The set belongs to the group, not to a source, so a child
		/// initialized for one element is skipped for any later element.
		/// </summary>
		private readonly HashSet<ICommandTrigger> _initList = new HashSet<ICommandTrigger>();

		void ICommandTrigger.Initialize(FrameworkElement source)
		{
			// Walks the current contents on each call, so children added after an earlier
			// Initialize are picked up the next time the group is initialized.
			foreach (ICommandTrigger trigger in this)
			{
				if (! _initList.Contains(trigger))
				{
					InitializeCommandSource(source, trigger);
				}
			}
		}

		private void InitializeCommandSource(FrameworkElement source, ICommandTrigger child)
		{
			// Initialize runs before the child is recorded, so a child whose Initialize throws is
			// not added and will be tried again on the next call.
			child.Initialize(source);
			_initList.Add(child);
		}
	}

	//
	//  This command source adds a handler for the indicated routed event, and executes
	//  the command when the event occurs.
	//
	//  This adds handlers for the indicated routed event
	//
	public sealed class EventCommandTrigger : CommandTrigger
	{
		/// <summary>
		/// Registered without metadata, so RoutedEvent is null until it is set in XAML or code.
		/// </summary>
		public static readonly DependencyProperty RoutedEventProperty =
				DependencyProperty.Register("RoutedEvent", typeof(RoutedEvent), typeof(EventCommandTrigger));

		public RoutedEvent RoutedEvent
		{
			get { return (RoutedEvent)GetValue(RoutedEventProperty); }
			set { SetValue(RoutedEventProperty, value); }
		}

		protected override Freezable CreateInstanceCore()
		{
			return new EventCommandTrigger();
		}

		/// <summary>
		/// Uses the RoutedEvent value current at initialization. Changing the property later does
		/// not move the handler, and the handler is added without handledEventsToo, so events
		/// already marked handled do not reach it.
		/// </summary>
		protected override void InitializeCore(FrameworkElement source)
		{
			source.AddHandler(RoutedEvent, new RoutedEventHandler(ExecuteCommand));
		}


		private void ExecuteCommand(object sender, RoutedEventArgs args)
		{
			// Builds exactly the <object, RoutedEventArgs> type that EventCommandParameter.Cast
			// accepts, carrying the sender and the args of this occurrence.
			ExecuteCommand(new EventCommandParameter<object, RoutedEventArgs>(CustomParameter, sender, RoutedEvent, args));
		}
	}

	/// <summary>
	/// Freezable that exposes a data context through its own DataContext property.
	/// </summary>
	public class DataContextSpy : System.Windows.Freezable
	{
		public DataContextSpy()
		{
			// An empty Binding has no Path and no Source, so it resolves to the data context
			// itself rather than to a property of it.
			BindingOperations.SetBinding(this, DataContextProperty, new System.Windows.Data.Binding());
		}

		public object DataContext
		{
			get
			{
				return GetValue(DataContextProperty);
			}
			set
			{
				SetValue(DataContextProperty, value);
			}
		}

		/// <summary>
		/// Freezable copies are made through CreateInstanceCore. A new instance runs the
		/// constructor, so each copy installs its own binding.
		/// </summary>
		protected override System.Windows.Freezable CreateInstanceCore()
		{
			return new DataContextSpy();
		}

		/// <summary>
		/// AddOwner reuses FrameworkElement's DataContext property identity and metadata instead of
		/// registering a separate property.
		/// </summary>
		static public readonly DependencyProperty DataContextProperty =
		  FrameworkElement.DataContextProperty.AddOwner(typeof(DataContextSpy));
	}

	/// <summary>
	/// WPF UserControl that keeps its view state in a private inner view and forwards the view
	/// members to it, raising PropertyChanged when Model, MvViewHint or ParentView is set.
	/// </summary>
	public class UserControlView : System.Windows.Controls.UserControl, IView, INotifyPropertyChanged, IPublicInterface, IChildViewsOnce
	{
		#region INotifyPropertyChanged implementation

		public event PropertyChangedEventHandler PropertyChanged;
		protected void OnPropertyChanged(string propertyName)
		{
			if (this.PropertyChanged != null)
			{
				this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		#endregion // INotifyPropertyChanged implementation

		#region IView implementation

		virtual public string Description
		{
			get
			{
				return "UserControlView base implementation (override Description !)";
			}
		}

		virtual public string ViewName
		{
			get
			{
				return "UserControlView base implementation (override ViewName !)";
			}
		}

		virtual public FrameworkElement UIElement
		{
			get
			{
				return this;
			}
		}

		#endregion

		#region IView

		public IModel Model
		{
			get
			{
				return m_View.Model;
			}
			set
			{
				// The inner view gets the model first. DataContext is then set so bindings inside
				// the control resolve against the model, and the change is announced last.
				m_View.Model = value;
				DataContext = value;
				OnPropertyChanged("Model");
			}
		}

		public MVCInfo MVCInfo
		{
			get
			{
				return m_View.MVCInfo;
			}
		}

		public MvViewHint MvViewHint
		{
			get
			{
				return m_View.MvViewHint;
			}
			set
			{
				m_View.MvViewHint = value;
				OnPropertyChanged("MvViewHint");
			}
		}

		public IView ParentView
		{
			get
			{
				return m_View.ParentView;
			}
			set
			{
				m_View.ParentView = value;
				OnPropertyChanged("ParentView");
			}
		}


		virtual public void Initialize(MVCInfo info)
		{
			m_View.Initialize(info);
		}

		/// <summary>
		/// Shuts down the inner view first and then asks the parent, if any, to drop this control
		/// from its nested views.
		/// </summary>
		virtual public void Shutdown()
		{
			m_View.Shutdown();
			if (ParentView != null)
			{
				ParentView.RemoveNestedView(this);
			}
		}

		public void AddNestedView(IView view)
		{
			m_View.AddNestedView(view);
		}

		public void RemoveNestedView(IView view)
		{
			m_View.RemoveNestedView(view);
		}

		public IList<IView> NestedViews
		{
			get
			{
				return m_View.NestedViews;
			}
		}

		//
		// Wahoo! one we can implement once, since we have a standard public interface!
		//
		public bool HasNestedViews
		{
			get
			{
				return m_View.HasNestedViews;
			}
		}

		public void CreateChildViews()
		{
			m_View.CreateChildViews();
		}

		/// <summary>
		/// Explicit implementation. The cast is needed because the field is typed as IView.
		/// </summary>
		void IChildViewsOnce.EnsureChildViews()
		{
			((IChildViewsOnce)m_View).EnsureChildViews();
		}

		public void DeleteChildViews()
		{
			m_View.DeleteChildViews();
		}

		public FrameworkElement GetElementByName(string name)
		{
			return m_View.GetElementByName(name);
		}

		public bool Configure(MvViewHint hint)
		{
			return m_View.Configure(hint);
		}

		public bool Inject(FrameworkElement element, string target)
		{
			return m_View.Inject(element, target);
		}

		public IView FindRootView()
		{
			return m_View.FindRootView();
		}

		public IView FindView(string toSearchFor, bool bRecurse)
		{
			return m_View.FindView(toSearchFor, bRecurse);
		}

		public IView FindView(string toSearchFor, bool bRecurse, int index)
		{
			return m_View.FindView(toSearchFor, bRecurse, index);
		}

		public IView FindView(string toSearchFor, bool bRecurse, IModel model, int index)
		{
			return m_View.FindView(toSearchFor, bRecurse, model, index);
		}

		public IModel FindModel(Type toSearchFor, bool bRecurse)
		{
			return m_View.FindModel(toSearchFor, bRecurse);
		}

		public IModel FindModel(Type toSearchFor, bool bRecurse, int index)
		{
			return m_View.FindModel(toSearchFor, bRecurse, index);
		}

		public FrameworkElement FindElementByName(string name, bool bRecurse)
		{
			return m_View.FindElementByName(name, bRecurse);
		}

		#endregion // IView

		#region IPublicInterface Implementation

		/// <summary>
		/// Walks up the ParentView chain starting at the parent, not at this control, and returns
		/// the first view whose runtime type is toSearchFor or derives from or implements it. For
		/// example, typeof(IView) yields the direct parent. It returns null if toSearchFor is null
		/// or nothing matches.
		/// </summary>
		public IView FindParentView(Type toSearchFor)
		{
			if (toSearchFor == null)
			{
				return null;
			}

			for (IView view = ParentView; view != null; view = view.ParentView)
			{
				if (toSearchFor.IsAssignableFrom(view.GetType()))
				{
					return view;
				}
			}

			return null;
		}

		#endregion // IPublicInterface Implementation

		#region private data

		/// <summary>
		/// Each control gets its own inner view. UCView reports a null UIElement while this
		/// control's UIElement returns the control itself.
		/// </summary>
		private IView m_View = new UCView(); // Dmist of a hack

		#endregion // private data

		private class UCView : View
		{
			override public string ViewName { get { return "UCView"; } }
			override public FrameworkElement UIElement { get { return null; } }
		}
	}

	public class SearchTextBox : BraverenInfoTextBox
	{
		/// <summary>
		/// A single static command is shared by all instances. Each instance binds it in its
		/// constructor, so executing it clears whichever box the command is routed to.
		/// </summary>
		public static RoutedCommand CmdDeleteText = new RoutedCommand();

		/// <summary>
		/// Overriding DefaultStyleKey makes WPF look up the default style keyed by SearchTextBox
		/// instead of the base class's style.
		/// </summary>
		static SearchTextBox()
		{
			//
			// Generic Style Stuff
			//
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(SearchTextBox), new FrameworkPropertyMetadata(typeof(SearchTextBox)));
		}

		public SearchTextBox() : base()
		{
			this.CommandBindings.Add(new CommandBinding(CmdDeleteText, ExecuteDeleteText));
			this.PreviewKeyDown += OnPreviewKeyDown;
		}

		/// <summary>
		/// When ResetOnEscape is false, Escape passes through untouched. Otherwise the text is
		/// cleared and focus moves away. Marking the tunneling preview event handled also keeps
		/// KeyDown handlers that do not ask for handled events from seeing the key.
		/// </summary>
		private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (ResetOnEscape && e.Key == System.Windows.Input.Key.Escape)
			{
				this.Text = null;
				this.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
				e.Handled = true;
			}
		}

		public static readonly DependencyProperty DropDownPopupProperty =
			DependencyProperty.Register("DropDownPopup", typeof(System.Windows.Controls.Primitives.Popup), typeof(SearchTextBox),
			new UIPropertyMetadata(null));

		public Popup DropDownPopup
		{
			get { return (Popup)GetValue(DropDownPopupProperty); }
			set { SetValue(DropDownPopupProperty, value); }
		}

		public static readonly DependencyProperty ResetOnEscapeProperty =
			DependencyProperty.Register("ResetOnEscape", typeof(bool), typeof(BraverenInfoTextBox),
			new PropertyMetadata(true));

		public bool ResetOnEscape
		{
			get { return (bool)GetValue(ResetOnEscapeProperty); }
			set { SetValue(ResetOnEscapeProperty, value); }
		}

		/// <summary>
		/// Marking the command handled stops it from routing to other bindings higher up the tree.
		/// </summary>
		private void ExecuteDeleteText(object sender, ExecutedRoutedEventArgs e)
		{
			e.Handled = true;
			this.Text = null;
		}
	}

    /// <summary>
    /// Plain data holder for timing values. Nothing in this class fills or reads its fields.
    /// </summary>
    public class EventSummary
    {
        public long ReportTime;
        public long TimeStamp;
        public int StackDepth;
    }

    // holds stats for individual exec of a measuring code units
    public class ElementLayoutSummary : EventSummary
    {
        public long elementID;
        public long endTime;
        public long exclusiveTime;
        public long inclusiveTime;
        public long startTime;
        public uint threadID;
        public Guid eventGuid;
        public int indent;
    }


    public class LayoutPassSummary : EventSummary
    {
        public int MeasuresStarted;
        public int MeasuresCompleted;
        public int ArrangesStarted;
        public int ArrangesCompleted;

        public long LayoutStartTime;
        public long LayoutEndTime;

        public List<ElementLayoutSummary> MeasuredElements = new List<ElementLayoutSummary>();
        public List<ElementLayoutSummary> ArrangedElements = new List<ElementLayoutSummary>();
    }

    public class RenderSummary : EventSummary
    {
        public Guid eventGuid;
        public long startTime;
        public long endTime;
        public long layoutTime;
        public long PresentationTime;
        public long LastPresentationTime;
    }

    public class DispatcherSummary : EventSummary
    {
        public uint priority;
        public string operationName;
        public long startTime;
        public long endTime;
    }


    /// <summary>
    /// Node of the id tree built by InstrumentElement. Id stays 0 for nodes whose object is not a
    /// UIElement, and ids handed out start at 1.
    /// </summary>
    public class IdNode
    {
        public long Id;
        public List<IdNode> Children;
    }

    public class VisualTreePerfHelper
    {
        /// <summary>
        /// Set to 1 by the static constructor and only incremented afterwards, so ids stay unique
        /// across all instrumentation calls.
        /// </summary>
        private static long _runningId;
        private static MethodInfo _setPerfElemId;
        private static DispatcherOperationCallback _updateLayoutCB;
        private static DispatcherOperationCallback _origUpdateCB;
        /// <summary>
        /// Maps each assigned id to a display name for lookup through GetElementName.
        /// </summary>
        private static Dictionary<long, string> _elementNames = new Dictionary<long, string>();
        private static object _layoutMgr;
        private static Type _layoutMgrType;
        private static IdNode _idTree;

        static VisualTreePerfHelper()
        {
            // grab relevant parts with reflection
            Assembly fwAssembly = typeof(UIElement).Assembly;
            // store ref to MS.Utility.PerfService.SetPerfElementID(d,elem#)
            _setPerfElemId = fwAssembly.GetType("MS.Utility.PerfService").GetMethod("SetPerfElementID", BindingFlags.Static | BindingFlags.NonPublic);
            // get ref to layout manager type and grab its _updateCallback so we can hook into layout start notification
            _layoutMgrType = fwAssembly.GetType("System.Windows.ContextLayoutManager");
           
            // The original callback must be read before it is replaced. LayoutMgrCallback forwards
            // to it, and swapping these two steps would lose WPF's own layout update.
            _origUpdateCB = (DispatcherOperationCallback)_layoutMgrType.InvokeMember("_updateCallback", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.GetField, null, null, null);
            // install our layout mgr callback
           
            _layoutMgrType.InvokeMember("_updateCallback", BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.SetField, null, null, new object[1] { new DispatcherOperationCallback(LayoutMgrCallback) });

            _runningId = 1;

            ElementsToInstrument = new List<DependencyObject>();
        }

        // elems that are queued & need element Ids instrumented during LayoutManager#UpdateLayout()
        public static List<DependencyObject> ElementsToInstrument { get; private set; }

        // intercept layout mgr callback here, and perform our instrumentation before installed layout mgr callback is invoked
        private static object LayoutMgrCallback(object o)
        {
            // Keeps the layout manager instance passed to the callback so IsLayoutDirty can query
            // it later.
            _layoutMgr = o;

            if (ElementsToInstrument.Count > 0)
            {
                // we need to go in reverse order (adding) since we've been TabTree-ing down to get to what we want!
                for (int i = ElementsToInstrument.Count - 1; i >= 0; i--)
                {
                    if (InstrumentElement(ElementsToInstrument[i], true))
                    {
                        ElementsToInstrument.RemoveAt(i);   // I done you need, remove 
                    }
                }
            }
            return (_origUpdateCB(o)); // forward to the originally installed layout mgr callback
        }

        public static bool IsLayoutDirty
        {
            get
            {
                // Before the first intercepted layout callback there is no manager instance, so
                // false is returned.
                if (_layoutMgr == null)
                    return false;
                return (bool)_layoutMgrType.InvokeMember("hasDirtiness", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.GetProperty, null, _layoutMgr, null);
            }
        }

        public static IdNode ElementIdTree
        {
            get { return _idTree; }
        }

        /// <summary>
        /// Instrument all visual elements in the tree owned by owner const DependencyObject d
        /// </summary>
        /// <returns> TRUE indicates immediate instrumentation; FALSE indicates queued for later instrumentation </returns>
        public static bool InstrumentElement(DependencyObject parent, bool recursive)
        {
            // Each call replaces the previous tree, so ElementIdTree reflects only the most recent
            // root.
            _idTree = new IdNode();
            return InstrumentElementRec(parent, recursive, _idTree);
        }


        /// <summary>
        /// Recurses through the logical tree. Every DependencyObject child gets an IdNode, even
        /// when it is not a UIElement and so keeps Id 0.
        /// </summary>
        private static bool InstrumentElementRec(DependencyObject parent, bool recursive, IdNode currentIdNode)
        {
            UIElement elem = parent as UIElement;

            if (elem != null)
            {
                _setPerfElemId.Invoke(null, new object[2] { elem, _runningId });

                FrameworkElement fElem = elem as FrameworkElement;
                if (fElem != null && !String.IsNullOrEmpty(fElem.Name))
                {
                    // A Button named OkButton is stored as "OkButton
                    // (System.Windows.Controls.Button)". An unnamed Border is stored as
                    // "(System.Windows.Controls.Border)".
                    _elementNames[_runningId] = fElem.Name + " (" + fElem.GetType().ToString() + ")";
                }
                else
                {
                    _elementNames[_runningId] = "(" + elem.GetType().ToString() + ")";
                }
                currentIdNode.Id = _runningId;
                ++_runningId;
            }

            if (recursive)
            {
                // When recursive is false, Children stays null rather than empty.
                currentIdNode.Children = new List<IdNode>();
                foreach (Object childObj in LogicalTreeHelper.GetChildren(parent))
                {
                    DependencyObject childDO = childObj as DependencyObject;
                    if (childDO != null)
                    {
                        IdNode childIdNode = new IdNode();
                        currentIdNode.Children.Add(childIdNode);
                        InstrumentElementRec(childDO, recursive, childIdNode);
                    }
                }
            }
            return (true);
        }

        /// <summary>
        /// Unlike InstrumentElement, this walks the visual tree, assigns ids only to named
        /// FrameworkElements, stores the bare name without the type, and leaves _idTree untouched.
        /// </summary>
        public static void InstrumentNamedElements(DependencyObject parent)
        {
            UIElement elem = parent as UIElement;

            if (elem != null)
            {
                FrameworkElement fElem = elem as FrameworkElement;
                if (fElem != null && !String.IsNullOrEmpty(fElem.Name))
                {
                    _setPerfElemId.Invoke(null, new object[2] { elem, _runningId });
                    _elementNames[_runningId] = fElem.Name;
                    ++_runningId;
                }
            }

            for (Int32 i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                InstrumentNamedElements(VisualTreeHelper.GetChild(parent, i));
            }
        }

        public static string GetElementName(long elementId)
        {
            // The dictionary indexer throws KeyNotFoundException for an id that was never
            // assigned, such as the 0 left on a node whose object was not a UIElement.
            return _elementNames[elementId];
        }
    }
}
