/*
 * Keeps one floating tool window as bindable state and builds or removes the real window from it.
 * When IsActivated becomes true and a panel model is present, ConstructWindow resolves a view for
 * the model and creates the collapse and close commands. It then shows a borderless FloatingWindow
 * whose DataContext is this item, sized, owned and placed from the item's properties. When
 * IsActivated becomes false, DestructWindow closes and releases that window; the close command
 * triggers exactly this. HostControl and the binding path strings are filled in from outside, as
 * FloatingWindowRegistry does.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Windows;
using System.Windows.Input;
using System.Windows.Forms;

namespace Braveren.AppFramework.WPF.Controls.FloatingWindow
{
	using ICommand = System.Windows.Input.ICommand;
	using Screen = System.Windows.Forms.Screen;
	public class FloatingWindowItem : DependencyObject, IFloatingWindowItem, ISerializable
	{
        /// <summary>
        /// Static initializers run in textual order, so these three strings must stay above the
        /// property registrations that use them as default values; declared below them, those
        /// defaults would be null.
        /// </summary>
        private static readonly string Maximize = StringTranslator.GetString("Braveren.NGStudio.AppFramework.FloatingWindow.Maximize");
		private static readonly string Minimize = StringTranslator.GetString("Braveren.NGStudio.AppFramework.FloatingWindow.Minimize");
		private static readonly string Close = StringTranslator.GetString("Braveren.NGStudio.AppFramework.FloatingWindow.Close");

		#region constructors

		public FloatingWindowItem()
		{
		}
		#endregion

		#region DockingItem Implementation
		/// <summary>
		/// The live window while activated and null otherwise; set in ConstructWindow and cleared
		/// in DestructWindow.
		/// </summary>
		private Window FWindow { get; set; }

		#region IsActivated

		public const string IsActivatedPropertyName = "IsActivated";

		/// <summary>
		/// BindsTwoWayByDefault lets a plain binding on this property carry a close (IsActivated
		/// turning false) back to its source.
		/// </summary>
		public static readonly DependencyProperty IsActivatedProperty =
			DependencyProperty.Register(
                IsActivatedPropertyName, 
                typeof(bool), 
                typeof(FloatingWindowItem),
				new FrameworkPropertyMetadata(
                    false,
					FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
					new PropertyChangedCallback(OnActiveStateChanged)));

		public bool IsActivated { get { return (bool)GetValue(IsActivatedProperty); } set { SetValue(IsActivatedProperty, value); } }

		private static void OnActiveStateChanged(
            DependencyObject d,
		    DependencyPropertyChangedEventArgs args)
		{
		    var win = d as FloatingWindowItem;
		    // Without a panel model, IsActivated changes neither build nor remove a window.
		    if (win == null || win.FloatingWindowPanelModel == null)
		    {
		        return;
		    }
		    if (win.IsActivated)
		    {
		        win.ConstructWindow();
		    }
		    else if (win.FWindow != null)
		    {
		        // DestructWindow dereferences FWindow, so this path runs only for a window built by an
		        // earlier activation.
		        win.DestructWindow();
		    }
		}

		#endregion
		#region FloatingWindowPanelModel

		/// <summary>
		/// Has no change callback, so setting the model alone builds no window; only an IsActivated
		/// change does.
		/// </summary>
		public static readonly DependencyProperty FloatingWindowPanelModelProperty =
			DependencyProperty.Register("FloatingWindowPanelModel", typeof(IFloatingWindowPanelModel), typeof(FloatingWindowItem)
				, new UIPropertyMetadata((PropertyChangedCallback)null));

		public IFloatingWindowPanelModel FloatingWindowPanelModel { get { return (IFloatingWindowPanelModel)GetValue(FloatingWindowPanelModelProperty); } set { SetValue(FloatingWindowPanelModelProperty, value); } }
		#endregion

		#region CloseButtonToolTipText

		public static readonly DependencyProperty CloseButtonToolTipTextProperty =
			DependencyProperty.Register(
				"CloseButtonToolTipText", 
                typeof(string), 
                typeof(FloatingWindowItem),
                new UIPropertyMetadata(Close));

		public string CloseButtonToolTipText { get => (string)GetValue(CloseButtonToolTipTextProperty); set => SetValue(CloseButtonToolTipTextProperty, value); }
		#endregion

		#region CanClose

		public static readonly DependencyProperty CanCloseProperty =
			DependencyProperty.Register("CanClose", typeof(bool), typeof(FloatingWindowItem),
				new UIPropertyMetadata(true));

		public bool CanClose { get => (bool)GetValue(CanCloseProperty); set => SetValue(CanCloseProperty, value); }
		#endregion

		#region Header

		public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register(
                "Header",
                typeof(object),
                typeof(FloatingWindowItem),
				new PropertyMetadata(null));

		public object Header
		{
			get => GetValue(HeaderProperty);
			set => SetValue(HeaderProperty, value);
		}
		#endregion

		#region CanCollapse

		public static readonly DependencyProperty CanCollapseProperty =
			DependencyProperty.Register("CanCollapse", typeof(bool), typeof(FloatingWindowItem),
				new UIPropertyMetadata(true));

		public bool CanCollapse { get => (bool)GetValue(CanCollapseProperty); set => SetValue(CanCollapseProperty, value); }
		#endregion

		#region CanDoc

		public static readonly DependencyProperty CanDocProperty =
			DependencyProperty.Register("CanDoc", typeof(bool), typeof(FloatingWindowItem),
				new UIPropertyMetadata(true));

		public bool CanDoc { get => (bool)GetValue(CanDocProperty); set => SetValue(CanDocProperty, value); }
		#endregion

		#region CanBeResized

		public static readonly DependencyProperty CanBeResizedProperty =
			DependencyProperty.Register(
                "CanBeResized",
                typeof(bool), 
                typeof(FloatingWindowItem),
                new UIPropertyMetadata(false));

		public bool CanBeResized { get => (bool)GetValue(CanBeResizedProperty); set => SetValue(CanBeResizedProperty, value); }
		#endregion

		#region ContentWidth

		/// <summary>
		/// Registered under the name FloatingWindowWidth, matching the CLR wrapper, so bindings and
		/// styles use that name rather than ContentWidth.
		/// </summary>
		public static readonly DependencyProperty ContentWidthProperty =
			DependencyProperty.Register(
                "FloatingWindowWidth", 
                typeof(double),
				typeof(FloatingWindowItem), 
                new UIPropertyMetadata((double)0));

		public double FloatingWindowWidth { get => (double)GetValue(ContentWidthProperty); set => SetValue(ContentWidthProperty, value); }
		#endregion

		#region ContentHeight

		public static readonly DependencyProperty ContentHeightProperty =
			DependencyProperty.Register(
                "FloatingWindowHeight", 
                typeof(double),
                typeof(FloatingWindowItem), 
                new UIPropertyMetadata((double)0));

		public double FloatingWindowHeight { get => (double)GetValue(ContentHeightProperty); set => SetValue(ContentHeightProperty, value); }
		#endregion

		#region FloatingWindowMaxWidth

		/// <summary>
		/// Zero means no limit: ConstructWindow then leaves the window's own MaxWidth in place.
		/// </summary>
		public static readonly DependencyProperty FloatingWindowMaxWidthProperty =
			DependencyProperty.Register(
                "FloatingWindowMaxWidth", 
                typeof(double),
				typeof(FloatingWindowItem), 
                new UIPropertyMetadata((double)0));

		public double FloatingWindowMaxWidth { get => (double)GetValue(FloatingWindowMaxWidthProperty); set => SetValue(FloatingWindowMaxWidthProperty, value); }
		#endregion

		#region FloatingWindowMaxHeight

		/// <summary>
		/// Zero means the height is capped at the smallest screen working area; see
		/// ConstructWindow.
		/// </summary>
		public static readonly DependencyProperty FloatingWindowMaxHeightProperty =
			DependencyProperty.Register(
                "FloatingWindowMaxHeight", 
                typeof(double),
                typeof(FloatingWindowItem), 
                new UIPropertyMetadata((double)0));

		public double FloatingWindowMaxHeight { get => (double)GetValue(FloatingWindowMaxHeightProperty); set => SetValue(FloatingWindowMaxHeightProperty, value); }
		#endregion

		#region ContentCanBeScrolled

		/// <summary>
		/// Registered without metadata, so it defaults to false.
		/// </summary>
		public static readonly DependencyProperty ContentCanBeScrolledProperty =
			DependencyProperty.Register("ContentCanBeScrolled", typeof(bool), typeof(FloatingWindowItem));

		public bool ContentCanBeScrolled { get => (bool)GetValue(ContentCanBeScrolledProperty); set => SetValue(ContentCanBeScrolledProperty, value); }
		#endregion

		#region MinimizeToolTipText

		public static readonly DependencyProperty MinimizeToolTipTextProperty =
			DependencyProperty.Register("MinimizeToolTipText", typeof(string), typeof(FloatingWindowItem),
				new UIPropertyMetadata(Minimize));

		public string MinimizeToolTipText { get => (string)GetValue(MinimizeToolTipTextProperty); set => SetValue(MinimizeToolTipTextProperty, value); }
		#endregion

		#region MaximizeToolTipText

		public static readonly DependencyProperty MaximizeToolTipTextProperty =
			DependencyProperty.Register(
                "MaximizeToolTipText", 
                typeof(string), 
                typeof(FloatingWindowItem),
                new UIPropertyMetadata(Maximize));

		public string MaximizeToolTipText { get => (string)GetValue(MaximizeToolTipTextProperty); set => SetValue(MaximizeToolTipTextProperty, value); }
		#endregion

		#region CollapseButtonToolTipText

		/// <summary>
		/// Starts with the Maximize text; ExecuteCollapseWindowCommand swaps it on each toggle.
		/// </summary>
		public static readonly DependencyProperty CollapseButtonToolTipTextProperty =
			DependencyProperty.Register(
                "CollapseButtonToolTipText", 
                typeof(string),
                typeof(FloatingWindowItem),
                new UIPropertyMetadata(Maximize));

		public string CollapseButtonToolTipText { get => (string)GetValue(CollapseButtonToolTipTextProperty); set => SetValue(CollapseButtonToolTipTextProperty, value); }
		#endregion

		#region IsHeaderVisible

		public static readonly DependencyProperty IsHeaderVisibleProperty =
			DependencyProperty.Register("IsHeaderVisible", typeof(bool), typeof(FloatingWindowItem),
				new FrameworkPropertyMetadata(false));

		public bool IsHeaderVisible { get => (bool)GetValue(IsHeaderVisibleProperty); set => SetValue(IsHeaderVisibleProperty, value); }
		#endregion

		#region ContentNotCollapsed

		public static readonly DependencyProperty ContentNotCollapsedProperty =
			DependencyProperty.Register("ContentNotCollapsed", typeof(bool), typeof(FloatingWindowItem),
				new FrameworkPropertyMetadata(true));

		public bool ContentNotCollapsed { get => (bool)GetValue(ContentNotCollapsedProperty); set => SetValue(ContentNotCollapsedProperty, value); }
		#endregion
		#endregion

		# region SizeToContent

		/// <summary>
		/// Copied to the window once, when ConstructWindow builds it.
		/// </summary>
		public static readonly DependencyProperty SizeToContentProperty =
			DependencyProperty.Register("SizeToContent", typeof(SizeToContent), typeof(FloatingWindowItem),
				new PropertyMetadata(SizeToContent.WidthAndHeight));

		public SizeToContent SizeToContent { get => (SizeToContent)GetValue(SizeToContentProperty); set => SetValue(SizeToContentProperty, value); }

		#endregion

		#region PlacementTarget

		/// <summary>
		/// Element the window is placed beside, looked up by PlacementTargetName under HostControl;
		/// it keeps its value from one construction to the next.
		/// </summary>
		private FrameworkElement PlacementTarget
        {
			get;
			set;
		}

        #endregion

        // Implement ISerializable
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
			// Only Name is written; every other property is left out of the serialized data.
			info.AddValue("Name", _name);
		}

        /// <summary>
        /// Gets or sets the name of the docking window.
        /// </summary>
        /// <value>The name of the docking window - Default: null</value>
        /// <remarks>It is recommended to ensure that the name is unique.</remarks>
		[Localizability(LocalizationCategory.NeverLocalize)]
		public string Name {
			get { return _name; }
			set { _name = value; }
		}
		private string _name;

		/// <summary>
		/// These three paths are read by FloatingWindowRegistry.BindFloatingWindowsToDataContext to
		/// bind the panel model, IsActivated and Header to the host's DataContext; an empty path
		/// makes SetBinding reuse an existing binding's path instead.
		/// </summary>
		[Localizability(LocalizationCategory.NeverLocalize)]
		public string PanelModelBindingPath { get; set; }

		[Localizability(LocalizationCategory.NeverLocalize)]
		public string IsWindowActivatedBindingPath { get; set; }

		[Localizability(LocalizationCategory.NeverLocalize)]
		public string HeaderBindingPath { get; set; }

		/// <summary>
		/// Searched for under HostControl while the window is built; a null or empty name skips the
		/// search.
		/// </summary>
		[Localizability(LocalizationCategory.NeverLocalize)]
		public string PlacementTargetName { get; set; }

		public void DestructWindow()
		{
			FWindow.Close();
			// Clearing DataContext detaches the closed window's bindings from this item, which may
			// be activated again later.
			FWindow.DataContext = null;
			FWindow = null;
			// With PanelView null, the collapse command's CanExecute turns false.
			PanelView = null;
		}

		public void ConstructWindow()
		{
			// Same guard as in OnActiveStateChanged, for callers that reach this method directly.
			if (FloatingWindowPanelModel == null)
			{
				return;
			}

			// The collapse command's CanExecute depends on this view being present.
			PanelView = ModelViewManager.GetView(FloatingWindowPanelModel);

			// Both commands are recreated on every construction, replacing those of any earlier
			// window.
			CollapseWindowCommand = new ModelCommand
			        ((t) => ExecuteCollapseWindowCommand(t),
			         (t) => PanelView != null && CanCollapse);

			CloseWindowCommand = new ModelCommand
				((t) => ExecuteCloseWindowCommand(t),
						(t) => CanClose);

						
			// DataContext = this lets the window's content bind to this item's properties and
			// commands.
			FWindow = new FloatingWindow
						{ 
							DataContext = this,
							Height = FloatingWindowHeight,
							Width = FloatingWindowWidth
						};

			if (HostControl != null)
			{
				// The owner is the window containing HostControl; CenterOwner below centers on it.
				FWindow.Owner = Window.GetWindow(HostControl);
				HostControl.Focus();
				if (!string.IsNullOrEmpty(PlacementTargetName))
				{
					PlacementTarget = (FrameworkElement)VisualTree.FindChild(HostControl, PlacementTargetName);
				}
			}

			// Without a placement target the window centers on its owner. Otherwise its top-left
			// corner goes to the target's top-right corner: a target at screen (100, 200) with
			// width 50 gives Left 150, Top 200.
			if (PlacementTarget == null)
			{
				FWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			}
			else
			{
				Point z = PlacementTarget.PointToScreen(new Point(0, 0));
				FWindow.Top = z.Y;
				FWindow.Left = z.X + PlacementTarget.ActualWidth;
			}
			                                           
			// A zero maximum height caps the window at the smallest working-area height among all
			// screens; with screens of 1040 and 1400 the cap is 1040. Starting from Int32.MaxValue
			// makes the first screen always set the cap.
			if (FloatingWindowMaxHeight == 0)
			{
				int ScreenHeight = Int32.MaxValue;
				foreach(Screen scr in Screen.AllScreens)
				{
					if(ScreenHeight > scr.WorkingArea.Height)
					{
						ScreenHeight = scr.WorkingArea.Height;
					}
				}
				FWindow.MaxHeight = ScreenHeight;
			}
			else
			{
				FWindow.MaxHeight = FloatingWindowMaxHeight;
			}

			// A zero maximum width leaves the window's own limit in place.
			if (FloatingWindowMaxWidth != 0)
			{
				FWindow.MaxWidth = FloatingWindowMaxWidth;
			}


			// Resizing stays allowed when CanBeResized is true.
			if (!CanBeResized)
			{
				FWindow.ResizeMode = ResizeMode.NoResize;
			}
			
            FWindow.SizeToContent = SizeToContent;
			// WPF requires WindowStyle.None when AllowsTransparency is true, and both must be set
			// before Show, since transparency cannot change once the window is shown.
			FWindow.WindowStyle = WindowStyle.None;
			FWindow.AllowsTransparency = true;
			FWindow.Show();
		}

		public ICommand CollapseWindowCommand
		{
			get;
			private set;
		}

		/// <summary>
		/// Each call flips the collapse state: collapsing (ContentNotCollapsed turning false) sets
		/// the tooltip to MinimizeToolTipText, and expanding sets it back to MaximizeToolTipText.
		/// </summary>
		private void ExecuteCollapseWindowCommand(Object param)
		{
			ContentNotCollapsed = !ContentNotCollapsed;
			CollapseButtonToolTipText = (ContentNotCollapsed ? MaximizeToolTipText : MinimizeToolTipText);
		}

		public ICommand CloseWindowCommand
		{
			get;
			private set;
		}

		/// <summary>
		/// Only clears IsActivated; the change callback then closes the window, and a two-way
		/// binding carries false to the source.
		/// </summary>
		private void ExecuteCloseWindowCommand(Object param)
		{
			IsActivated = false;
		}

		#region IFloatingWindowItem
		/// <summary>
		/// Set in ConstructWindow and cleared in DestructWindow.
		/// </summary>
		public IView PanelView { get; private set; }

		/// <summary>
		/// Set by FloatingWindowRegistry to the element that holds the collection; it supplies the
		/// owner window and is the search root for the placement target.
		/// </summary>
		public UIElement HostControl { get; set; }

		#endregion
	}
}
