using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using System.Windows.Threading;
using System.Windows.Automation.Peers;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;

namespace DesktopNS
{
    /// <summary>
    /// Interaction logic for EditorWindow.xaml
    /// </summary>
    public partial class EditorWindow : CustomWindowBase
    {
        public delegate void CancelHandler(object sender, RoutedEventArgs e);

        #region IEditorWindow Members
        /// <summary>
		/// dp for binding the OK button's tip string.
		/// </summary>
		public static readonly DependencyProperty OkBtnToolTipTextProperty = DependencyProperty.Register("OkBtnToolTipText", typeof(string), typeof(EditorWindow), new UIPropertyMetadata(string.Empty));
		
		/// <summary>
		/// dp for binding the Cancel button's tip string.
		/// </summary>
		public static readonly DependencyProperty CancelBtnToolTipTextProperty = DependencyProperty.Register("CancelBtnToolTipText", typeof(string), typeof(EditorWindow), new UIPropertyMetadata(string.Empty));

		/// <summary>
		/// Tool tip text of the OK button.
		/// </summary>
		public string OkBtnToolTipText
		{
			get { return (string)GetValue(OkBtnToolTipTextProperty); }
			set { SetValue(OkBtnToolTipTextProperty, value); }
		}

		/// <summary>
		/// Tool tip text of the Cancel button.
		/// </summary>
		public string CancelBtnToolTipText
		{
			get { return (string)GetValue(CancelBtnToolTipTextProperty); }
			set { SetValue(CancelBtnToolTipTextProperty, value); }
		}

		/// <summary>
		/// Model of the editor window.
		/// </summary>
		public IEditorModel Model
		{
			get { return _model; }
		}

		/// <summary>
		/// View of the editor window.
		/// </summary>
		public IEditorView View
		{
			get { return _view; }
		}

		/// <summary>
		/// Creates a new Editor window.
		/// </summary>
		/// <param name="model">the Editor window's model (for ex. the EditorModel)</param>
		/// <param name="view">the Editor window's view (for ex. the EditorView)</param>
		public EditorWindow(IEditorModel model, IEditorView view, Size initialSize)
        {
			// Everything inside this block is timed as part of opening the editor.
			using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "new EditorWindow"))
			{
				InitializeComponent();

				string toolTip;
				// The commands are created before DataContext is set and before the model is
				// subscribed, so bindings and the PropertyChanged handler never see them as null.
				_undoCmd = new ModelCommand2(UndoCommandExecute, UndoCommandCanExecute);
				_redoCmd = new ModelCommand2(RedoCommandExecute, RedoCommandCanExecute);
				_saveCmd = new ModelCommand2(SaveCommandExecute, SaveCommandCanExecute);
				_closeCmd = new ModelCommand(CloseCommandExecute, CloseCommandCanExecute);

				DataContext = this;

				// The lookup key is the model's full type name plus ".CancelToolTipText"; when no
				// string exists, the tooltip stays empty.
				if (StringTranslator.TryGetString(model.GetType().FullName + ".CancelToolTipText", out toolTip))
				{
					CancelBtnToolTipText = toolTip;
				}

				_model = model;
				_view = view;
				ContentBorder.Child = view.UIElement;

				if (view.UIElement != null)
				{
					// A MaxWidth of zero or infinity means no limit, so the window keeps its own
					// default.
					if (view.UIElement.MaxWidth > 0 &&
						!Double.IsInfinity(view.UIElement.MaxWidth))
					{
						if (view.UIElement.MaxWidth < initialSize.Width)
						{
							initialSize.Width = view.UIElement.MaxWidth;
						}

						MaxWidth = view.UIElement.MaxWidth;
					}

					if (view.UIElement.MaxHeight > 0 &&
						!Double.IsInfinity(view.UIElement.MaxHeight))
					{

						// View limits cover only the content area, so the 32-pixel header row is
						// added; e.g. a view MaxHeight of 600 gives a window MaxHeight of 632.
						if (view.UIElement.MaxHeight < initialSize.Height - wndHeaderRow.Height.Value)
						{
							initialSize.Height = view.UIElement.MaxHeight + wndHeaderRow.Height.Value;
						}

						MaxHeight = view.UIElement.MaxHeight + wndHeaderRow.Height.Value;
					}

					// The view MinWidth is applied as given, with no header adjustment, because
					// the header row adds height but no width.
					if (view.UIElement.MinWidth > 0 &&
						!Double.IsInfinity(view.UIElement.MinWidth))
					{
						MinWidth = view.UIElement.MinWidth;
					}
					else
					{
						// Arbitrary min width (ie. Title plus buttons and window padding)
						MinWidth = Math.Min(1200, initialSize.Width);
					}

					if (view.UIElement.MinHeight > 0 &&
						!Double.IsInfinity(view.UIElement.MinHeight))
					{
						// The header row height is added here for the same reason as for
						// MaxHeight.
						MinHeight = view.UIElement.MinHeight + wndHeaderRow.Height.Value;
					}
					else
					{
						// Arbitrary min height
						MinHeight = Math.Min(750, initialSize.Height);
					}

					// When the view is bounded in both directions, the maximize button is
					// disabled, but the window can still be resized within the limits.
					if (MaxWidth > 0 &&
						MaxHeight > 0 &&
						!Double.IsInfinity(MaxWidth) &&
						!Double.IsInfinity(MaxHeight))
					{
						CanMaximize = false;
						ResizeMode = System.Windows.ResizeMode.CanResize;
					}
				}

				// The size is applied after the limits, so the clamped initialSize takes effect.
				Width = initialSize.Width;
				Height = initialSize.Height;

				// setup model propertychanged, shutdown, loaded and preview mouse down events
				_model.PropertyChanged += new PropertyChangedEventHandler(_model_PropertyChanged);
				_model.ShuttingDown += new ModelShuttingDownEventHandler(_model_ShuttingDown);
				Loaded += new RoutedEventHandler(EditorWindow_Loaded);
				PreviewMouseDown += new MouseButtonEventHandler(Editor_PreviewMouseDown);
			}
        }

		#endregion

		#region IModelObserver Members

		/// <summary>
		/// _model's propertychanged event handler
		/// </summary>
		void _model_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Undo and redo availability is refreshed only when "Dirty" changes; other property
			// changes do not update the buttons.
			if (e.PropertyName == "Dirty")
			{
				_undoCmd.OnCanExecuteChanged();
				_redoCmd.OnCanExecuteChanged();
				_saveCmd.OnCanExecuteChanged();
			}
		}

		#endregion

		#region Initialization

		/// <summary>
		/// called when the CloseCommand is executed.
		/// </summary>
		private void CloseCommandExecute(object parameter)
		{
			// The close command applies the edit with the close flag true; the bool passed to
			// Apply is false only for the OK button.
			if (Apply != null)
			{
                this.Apply(this, true);
			}

            // The parameter is true only from CloseAppExecuted (Alt+F4); only then is the
            // application close command run as well.
            if (parameter != null && parameter is Boolean)
            {
                Boolean exitApp = (Boolean)parameter;
                if (exitApp)
                {
                    // Shutdown application if no more docs currently open for edit
                    IDesktop desktop = PublicInterface.Get<IDesktop>();
                    if (desktop is Desktop)
                    {
                        Desktop desktopImp = desktop as Desktop;
                        desktopImp.CloseAppCommand.Execute(null);
                    }
                }
            }
		}

		/// <summary>
		/// called when the ClodeCommand's CanExecute is checked
		/// </summary>
		private bool CloseCommandCanExecute(object parameter)
		{
			return true;
		}

		/// <summary>
		/// Alt+F4 goes through ApplicationCommands.Close, so it applies the edit and also closes
		/// the application.
		/// </summary>
		private void CloseAppExecuted(object sender, ExecutedRoutedEventArgs e)
		{
			_closeCmd.Execute(true);
			e.Handled = true;
		}

		private void CloseAppCanExecute(object sender, CanExecuteRoutedEventArgs e)
		{
			e.CanExecute = true;
			e.Handled = true;
		}

		/// <summary>
		/// The bindings are added on Loaded, not in the constructor; each further Loaded adds them
		/// a second time.
		/// </summary>
		void EditorWindow_Loaded(object sender, RoutedEventArgs e)
		{
			// Add competing command bindings for undo/redo for when editor has focus.

			// Hook up undo: ctrl-z
			this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo,
				_undoCmd.ExecutedRoutedEventHandler,
				_undoCmd.CanExecuteRoutedEventHandler));
			// The key bindings invoke the commands directly, so Ctrl+Z and Ctrl+Y work even when
			// focus is outside the routed command path.
			this.InputBindings.Add(new KeyBinding(_undoCmd, new KeyGesture(Key.Z,
				ModifierKeys.Control)));

			// Hook up redo: ctrl-y
			this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo,
				_redoCmd.ExecutedRoutedEventHandler,
				_redoCmd.CanExecuteRoutedEventHandler));
			this.InputBindings.Add(new KeyBinding(_redoCmd, new KeyGesture(Key.Y,
				ModifierKeys.Control)));

			// Hook up save: ctrl-s (the Save button) saves the hosted editor and keeps it open
			this.CommandBindings.Add(new CommandBinding(ApplicationCommands.Save,
				_saveCmd.ExecutedRoutedEventHandler,
				_saveCmd.CanExecuteRoutedEventHandler));
			this.InputBindings.Add(new KeyBinding(_saveCmd, new KeyGesture(Key.S,
				ModifierKeys.Control)));

			if (ContentBorder.Child != null)
			{
				// give the loaded content the keyboard focus
				Keyboard.Focus(ContentBorder.Child);
			}
            // Hook up close windows command: Ctrl+F4 and Alt+F4

            InputBindings.Add(new KeyBinding(_closeCmd, Key.F4, ModifierKeys.Control));
            InputBindings.Add(new KeyBinding(ApplicationCommands.Close, Key.F4, ModifierKeys.Alt));

            CommandBindings.Add(new CommandBinding(ApplicationCommands.Close, CloseAppExecuted, CloseAppCanExecute));
		}

		#endregion

		#region Shutdown

		/// <summary>
		/// _model's shutting down event
		/// </summary>
		private void _model_ShuttingDown(object sender, ModelShuttingDownEventArgs e)
		{
			// The bindings are cleared first so that no key press reaches the commands, which are
			// set to null below.
			CommandBindings.Clear();
			InputBindings.Clear();

			_model.PropertyChanged -= new PropertyChangedEventHandler(_model_PropertyChanged);
			_model.ShuttingDown -= new ModelShuttingDownEventHandler(_model_ShuttingDown);

			_model = null;
			_view = null;

			_undoCmd = null;
			_redoCmd = null;
			_saveCmd = null;

			ContentBorder.Child = null;
			// The editing line control is detached so that it no longer holds the model through
			// its DataContext.
			editor_nav.EditingLineHolder.Child = null;
			// This must be set before Close(); otherwise OnClosing would cancel the close and
			// queue another apply.
			_Shutdown = true;
			Close();
		}

		private bool _Shutdown = false;

		#endregion

		#region Event handlers

		/// <summary>
		/// Event fired when the Editor Window is to be applied.
		/// </summary>
		public event Action<EditorWindow, bool> Apply;

		/// <summary>
		/// Event fired when the Editor Window is cancelled.
		/// </summary>
		public event Action<EditorWindow> Cancel;

		/// <summary>
		/// Window close button handler.
		/// </summary>
		private void WindowClose_Click(object sender, RoutedEventArgs e)
		{
			if (Apply != null)
			{
                this.Apply(this, true);
			}
		}

		/// <summary>
		/// Cancel button handler.
		/// </summary>
		private void WindowCancel_Click(object sender, RoutedEventArgs e)
		{
			if (Cancel != null)
			{
				this.Cancel(this);
			}
		}

		/// <summary>
		/// Called when the OK button is pressed.
		/// </summary>
		void WindowOK_Click(object sender, RoutedEventArgs e)
		{
			if (Apply != null)
			{
                this.Apply(this, false);
			}
		}

		/// <summary>
		/// Called before the window is closed.
		/// </summary>
		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			if (!_Shutdown)
			{
				// A user close, such as the title bar or the system menu, is cancelled and sent
				// through the apply path instead; the window really closes only after the model
				// shuts down.
				Dispatcher.CurrentDispatcher.BeginInvoke(DispatcherPriority.Normal, new CancelHandler(this.WindowClose_Click), this, null);
                e.Cancel = true;
			}
		}
		
		#endregion

		#region Methods

		/// <summary>
		/// Sets the editing line control.
		/// </summary>
		/// <param name="eline">The editor line to set</param>
		public void SetEditingLine(EditorLine eline)
		{
			EditorLineControl ctrl = new EditorLineControl();
			ctrl.DataContext = eline;
			editor_nav.EditingLineHolder.Child = ctrl;
		}
		#endregion

		#region Commands
		/// <summary>
		/// Undo command.
		/// </summary>
		private void UndoCommandExecute(object Parameter)
		{
			ICommandSequence completeCommandSequence = this.Model.CommandSequence;
			if (completeCommandSequence != null)
			{
				// A step of -1 undoes one command, and +1 redoes one.
				completeCommandSequence.Wind(-1); // undo
			}
		}

		/// <summary>
		/// Undo command delegate.
		/// </summary>
		private bool UndoCommandCanExecute(object Parameter)
		{
			ICommandSequence completeCommandSequence = this.Model.CommandSequence;
			return (completeCommandSequence != null && completeCommandSequence.UndoCount > 0);
		}

		/// <summary>
		/// Redo command.
		/// </summary>
		private void RedoCommandExecute(object Parameter)
		{
			ICommandSequence completeCommandSequence = this.Model.CommandSequence;
			if (completeCommandSequence != null)
			{
				completeCommandSequence.Wind(1); // redo
			}
		}

		/// <summary>
		/// Redo command delegate.
		/// </summary>
		private bool RedoCommandCanExecute(object Parameter)
		{
			ICommandSequence completeCommandSequence = this.Model.CommandSequence;
			return (completeCommandSequence != null && completeCommandSequence.RedoCount > 0);
		}

		/// <summary>
		/// Save command: the hosted editor saves its edit (a new file asks for its name) and stays
		/// open; OK saves and closes it.
		/// </summary>
		private void SaveCommandExecute(object Parameter)
		{
			this.Model.Save();
		}

		/// <summary>
		/// Save command delegate: only an edit with unsaved changes can be saved.
		/// </summary>
		private bool SaveCommandCanExecute(object Parameter)
		{
			return this.Model.Dirty;
		}

        /// <summary>
        /// Undo (ctrl + z) command
        /// </summary>
        public ICommand UndoCommand
        {
            get { return _undoCmd; }
        }

		/// <summary>
		/// Redo (ctrl + y) command
		/// </summary>
		public ICommand RedoCommand
		{
			get { return _redoCmd; }
		}
		#endregion

		/// <summary>
		/// whichever control that has the focus has the help focus id.
		/// while the help window is visible, the help follows the focused control.
		/// </summary>
		private void OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if (Help.HelpWindowVisible)
			{
				Help.ShowF1Help(e.NewFocus as FrameworkElement);
			}
		}

		#region Private

		/// <summary>
		/// Model for the editor window.
		/// </summary>
		IEditorModel _model;

		/// <summary>
		/// View for the editor window.
		/// </summary>
		IEditorView _view;

		/// <summary>
		/// Undo command for the window.
		/// </summary>
		ModelCommand2 _undoCmd;

		/// <summary>
		/// Redo command for the window.
		/// </summary>
		ModelCommand2 _redoCmd;

		/// <summary>
		/// Save command for the window.
		/// </summary>
		ModelCommand2 _saveCmd;

		/// <summary>
		/// CloseCommand command for the window
		/// </summary>
		ModelCommand _closeCmd;

		/// <summary>
		/// opens cut history popup list window on right button click event 
		/// </summary>
		public void UndoRedoButtonMouseRightButtonDown(object sender, MouseButtonEventArgs e)
		{
			// The event is marked handled so that the right-click does not also trigger the
			// button's own context handling.
			e.Handled = true;
			ICommandSequence commandSequence = this.Model.CommandSequence;
			if (commandSequence != null)
			{
				bool redo;
				if (sender == RedoButton)
				{
					redo = true;
				}
				else if (sender == UndoButton)
				{
					redo = false;
				}
				else
				{
					return;
				}

				// QueryWindInfo uses offsets relative to the current position: positive for redo
				// steps and negative for undo steps, starting one step away.
				int adj = redo ? 1 : -1; // adjust index to redo stack or undo stack

				// list the undo or redo steps
				UndoRedoPopupListBox.Items.Clear();
				IWindInfo cc;
				uint count = 0;
				// The loop walks outward until the sequence returns null; if the first query
				// already returns null, the popup stays closed.
				for (int i = adj; (cc = commandSequence.QueryWindInfo(i)) != null; )
				{
					ListBoxItem item = new ListBoxItem();
					item.Content = cc.Name;
					UndoRedoPopupListBox.Items.Add(item);
					if (redo) 
						i++;
					else
						i--;
					count++;
				}
				if (count > 0) 
				{
					UndoRedoPopup.PlacementTarget = sender as UIElement;
					UndoRedoPopup.IsOpen = true;
				}
			}
		}

		#region Selectively supressing this window, because it has child window(s) opend

		/// <summary>
		/// close the undoredopopup when an entry is selected
		/// </summary>
		void UndoRedoPopupSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
		{
			UndoRedoPopup.IsOpen = false;
		}

		/// <summary>
		/// close the undoredopopup when the mouse leaves the control
		/// </summary>
		private void OnUndoRedoMouseLeave(object sender, MouseEventArgs e)
		{
			e.Handled = true;

			// Close the popup
			UndoRedoPopup.IsOpen = false;
		}
		
        /// <summary>
        /// Reports user activity to the statistics service.
        /// </summary>
        private void Editor_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_Statistics == null)
            {
                _Statistics = PublicInterface.Get<IStatistics>();

                if (_Statistics == null)
                {
                    return;
                }
            }

            _Statistics.ReportUptimeActivity(ActivityType.MainWindowActivity);
        }

        private IStatistics _Statistics;
        #endregion

		/// <summary>
		/// Overridden to process OnActivated
		/// </summary>
		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
		}

		/// <summary>
		/// Overridden to process OnDeactivated
		/// </summary>
		protected override void OnDeactivated(EventArgs e)
		{
			base.OnDeactivated(e);
		}
		#endregion

		#region Routed command support

		/// <summary>
		/// Model command that can also handle routed command bindings.
		/// </summary>
		private class ModelCommand2 : ModelCommand
		{
			public ModelCommand2(ModelCommandExecute execute, ModelCommandCanExecute canExecute) :
				base(execute, canExecute)
				{  }

			/// <summary>
			/// Routed bindings ignore the routed parameter and call the command with null.
			/// </summary>
			public void ExecutedRoutedEventHandler(object sender, ExecutedRoutedEventArgs e)
			{
				Execute(null);
				e.Handled = true;
			}

			public void CanExecuteRoutedEventHandler(object sender, CanExecuteRoutedEventArgs e)
			{
				e.CanExecute = CanExecute(null);
				e.Handled = true;
			}
		}
		#endregion

		#region Window finding for automation

		/// <summary>
		/// An automation peer that reports no children.
		/// </summary>
		private class _FakeWindowsPeer : WindowAutomationPeer
		{
			public _FakeWindowsPeer(Window window) :
				base(window)
				{  }

			protected override System.Collections.Generic.List<AutomationPeer> GetChildrenCore()
			{
				return null;
			}
		}

		/// <summary>
		/// OnCreateAutomationPeer.  This function is called when an Automation client attempts to find a pattern.  
		/// </summary>
		protected override AutomationPeer OnCreateAutomationPeer()
		{
			// When UI automation is disabled, the reduced peer is returned; when automation is
			// enabled, the base peer is returned; when there is no desktop, the result is null.
			IDesktop desktop = PublicInterface.Get<IDesktop>();
			if (desktop == null)
			{
				return null;
			}

			if (!desktop.bUIAutomation)
			{
				return new _FakeWindowsPeer(this);
			}
			else
			{
				return base.OnCreateAutomationPeer();
			}
		}
		#endregion
	}
}
