/*
 * Abstract user control that forwards mouse, keyboard, text and clipboard input to an
 * IMGPlayerModel taken from its DataContext. Most of the mouse and key input comes from the
 * InlayPreview element. Setting InlayPreview moves every handler from the old element to the new
 * one, and MouseEventHooked records whether an element is wired; the model mirrors that as
 * IsInlayEnabled. Loading builds the drop and clipboard managers and hooks the topmost ancestor so
 * that any mouse press commits pending text; unloading unhooks those events. Subclasses supply the
 * drop check and the drop action.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    public abstract class IMGPlayerViewControl : System.Windows.Controls.UserControl
    {
        protected IMGPlayerModel MyModel { get; set; }
		/// <summary>
		/// Guards Loaded against running twice without an Unloaded in between; Unloaded resets it.
		/// </summary>
		private bool _isLoaded = false;
		private DropManager _dropManager;
        private FrameworkElement _inlayPreview = null;
        private bool _mouseEventHooked = false;
        /// <summary>
        /// Topmost FrameworkElement ancestor found on load, kept so that Unloaded can remove its
        /// PreviewMouseDown handler.
        /// </summary>
        private FrameworkElement _top;

        public FrameworkElement InlayPreview
        {
            get { return _inlayPreview; }
            set
            {
                // Handlers come off the old element before the field changes, so swapping previews
                // never leaves input arriving from two elements.
                if (_inlayPreview != null)
                {
                    // remove eventhandlers
                    _inlayPreview.MouseEnter -= OnMouseEnter;
                    _inlayPreview.MouseLeave -= OnMouseLeave;
                    _inlayPreview.MouseRightButtonDown -= OnMouseRightButtonDown;
                    _inlayPreview.MouseLeftButtonDown -= OnMouseLeftButtonDown;
                    _inlayPreview.MouseMove -= OnMouseMove;
                    _inlayPreview.MouseLeftButtonUp -= OnMouseLeftButtonUp;
                    _inlayPreview.PreviewKeyDown -= OnPreviewKeyDown;
                    _inlayPreview.KeyDown -= OnKeyDown;
                    _inlayPreview.KeyUp -= OnKeyUp;
                    _inlayPreview.SizeChanged -= OnSizeChanged;
                    _inlayPreview.LostKeyboardFocus -= InlayFrame_LostKeyboardFocus;
                    MouseEventHooked = false;
                }
                _inlayPreview = value;
                if (_inlayPreview != null)
                {
                    // hook around it
                    _inlayPreview.MouseEnter += OnMouseEnter;
                    _inlayPreview.MouseLeave += OnMouseLeave;
                    _inlayPreview.MouseRightButtonDown += OnMouseRightButtonDown;
                    _inlayPreview.MouseLeftButtonDown += OnMouseLeftButtonDown;
                    _inlayPreview.MouseMove += OnMouseMove;
                    _inlayPreview.MouseLeftButtonUp += OnMouseLeftButtonUp;
                    _inlayPreview.PreviewKeyDown += OnPreviewKeyDown;
                    _inlayPreview.KeyDown += OnKeyDown;  
                    _inlayPreview.KeyUp += OnKeyUp;
                    _inlayPreview.SizeChanged += OnSizeChanged;
                    _inlayPreview.LostKeyboardFocus += InlayFrame_LostKeyboardFocus;
                    MouseEventHooked = true;
                }
            }
        }
        /// <summary>
        /// Keeps the model's IsInlayEnabled in step with the hook state. If no model is set yet,
        /// OnDataContextChanged copies the flag once one arrives.
        /// </summary>
        private bool MouseEventHooked
        {
            get { return _mouseEventHooked; }
            set
            {
                _mouseEventHooked = value;
                if (MyModel != null)
                    MyModel.IsInlayEnabled = value;
            }
        }

        private ClipboardManager _clipboardMgr;

        public IMGPlayerViewControl()
        {
            Loaded += IMGPlayerViewControl_Loaded;
            Unloaded += IMGPlayerViewControl_Unloaded;
            DataContextChanged += OnDataContextChanged;
            // Text input is hooked on this control itself, not on the inlay element.
            TextCompositionManager.AddTextInputHandler(this, OnTextComposition);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Unsubscribes from the previous model first, so a replaced model no longer moves
            // focus here.
            if (MyModel != null)
                MyModel.PropertyChanged -= OnLayerPropertyChanged;
            MyModel = DataContext as IMGPlayerModel;
            if (MyModel == null)
                return;

            MyModel.PropertyChanged += OnLayerPropertyChanged;
            // Pushes the current hook state onto the new model, because the MouseEventHooked
            // setter only reaches a model that was present when it ran.
            MyModel.IsInlayEnabled = this.MouseEventHooked;
        }

        private void OnLayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Acts only when InlayHasKeyboardFocus becomes true. The check against the focused
            // element avoids refocusing an inlay that already holds focus.
            if (e.PropertyName == "InlayHasKeyboardFocus" && MyModel != null && MyModel.InlayHasKeyboardFocus &&
                (System.Windows.Input.Keyboard.FocusedElement != this.InlayPreview))
            {
                System.Windows.Input.Keyboard.Focus(this.InlayPreview);
            }
        }

        private void IMGPlayerViewControl_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            if (_isLoaded)
                return;

            // Reapplies any focus request the model already holds, now that the control is loaded.
            OnLayerPropertyChanged(this, new PropertyChangedEventArgs("InlayHasKeyboardFocus"));

            _isLoaded = true;

            // The drop manager is built around the InlayPreview set at load time.
            _dropManager = new DropManager(InlayPreview);
            Style dropStyle = this.FindResource("TitlePlayerDropFeedbackControl") as Style;
            // The feedback style is applied only when the resource resolves to a Style.
            if (dropStyle != null)
                _dropManager.DropFeedBackStyle = dropStyle;
            _dropManager.AllowDropFlags = DropFlags.OntoRoot;
            _dropManager.CanDrop += OnCanDrop;
            // The same handler answers both the first drop check and the repeated ones.
            _dropManager.CanDropRepeated += OnCanDrop;
            _dropManager.Dropped += OnDropped;

            // Clipboard commands from the manager are routed to the model's Cut, Copy and Paste
            // commands through the handlers below.
            _clipboardMgr = new ClipboardManager(this, ClipboardManager.Activation.OnMouseEnter);
            _clipboardMgr.Activate();
            _clipboardMgr.Cut += _clipboardMgr_Cut;
            _clipboardMgr.Copy += _clipboardMgr_Copy;
            _clipboardMgr.Paste += _clipboardMgr_Paste;
            _clipboardMgr.Activated += _clipboardMgr_Activated;

            // Walks the logical parents up to the outermost FrameworkElement. A mouse press
            // anywhere under it then tunnels through top_PreviewMouseDown first.
            _top = this;
            while (_top.Parent != null && _top.Parent is FrameworkElement)
            {
                _top = (FrameworkElement)_top.Parent;
            }
            _top.PreviewMouseDown += new MouseButtonEventHandler(top_PreviewMouseDown);
        }

        void top_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Commits the model's text before the press reaches its target, because Preview events
            // tunnel from the top element down.
            if (MyModel != null)
                MyModel.CommitTextCommand();
        }

		/// <summary>
		/// Unhooks the ancestor, drop and clipboard events. The InlayPreview handlers stay in
		/// place, and resetting _isLoaded lets a later load build new managers.
		/// </summary>
		private void IMGPlayerViewControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
		{
			_isLoaded = false;
            if (_top != null)
            {
                // A new delegate for the same method and target compares equal, so this removes
                // the handler that was added on load.
                _top.PreviewMouseDown -= new MouseButtonEventHandler(top_PreviewMouseDown);
            }
            if (_dropManager != null)
			{
				_dropManager.CanDrop -= OnCanDrop;
                _dropManager.CanDropRepeated -= OnCanDrop;
				_dropManager.Dropped -= OnDropped;
			}
            
            if (_clipboardMgr != null)
            {
                _clipboardMgr.Cut -= _clipboardMgr_Cut;
                _clipboardMgr.Copy -= _clipboardMgr_Copy;
                _clipboardMgr.Paste -= _clipboardMgr_Paste;
                _clipboardMgr.Activated -= _clipboardMgr_Activated;
            }
		}

        /// <summary>
        /// Subclasses decide whether a drag may land and what a drop does.
        /// </summary>
        protected abstract void OnCanDrop(object sender, DropEventArgs e);
        protected abstract void OnDropped(object sender, DropEventArgs e);

        #region MouseHandlers

        protected virtual void OnMouseEnter(object sender, MouseEventArgs e)
        {
        }

        protected virtual void OnMouseLeave(object sender, MouseEventArgs e)
        {
        }

        /// <summary>
        /// A right press only claims keyboard focus in the model; the property change then moves
        /// WPF focus through OnLayerPropertyChanged.
        /// </summary>
        protected virtual void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (MyModel != null)
                MyModel.InlayHasKeyboardFocus = true;
        }

        /// <summary>
        /// On a left press the inlay claims focus and reactivates the clipboard manager if it
        /// lacked focus. The element then captures the mouse so the matching button-up still
        /// arrives when the pointer has left it. Finally the position relative to the element and
        /// the click count (2 on a double click) go to the model.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement frame = sender as FrameworkElement;
            if (MyModel != null)
            {
                if (!MyModel.InlayHasKeyboardFocus)
                {
                    MyModel.InlayHasKeyboardFocus = true;
                    _clipboardMgr.Activate();
                }
                Point pos = e.GetPosition(frame);
                frame.CaptureMouse();
                MyModel.MouseButtonDownCommand(pos, e.ClickCount);
            }
        }

        /// <summary>
        /// Mouse moves send no position; they only ask the model to refresh its natural position.
        /// </summary>
        protected virtual void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (MyModel != null)
                MyModel.SetNaturalPositionCommand();
        }

        /// <summary>
        /// Sends the release position, then releases the capture taken on button down.
        /// </summary>
        private void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            FrameworkElement frame = sender as FrameworkElement;
            if (MyModel != null)
            {
                Point pos = e.GetPosition(frame);
                MyModel.MouseButtonUpCommand(pos);
                frame.ReleaseMouseCapture();
            }
        }

        /// <summary>
        /// Reports the element's rendered width and height to the model on every resize.
        /// </summary>
        private void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            FrameworkElement frame = sender as FrameworkElement;
            if (MyModel != null)
                MyModel.UpdateInlaySizeCommand(frame.ActualWidth, frame.ActualHeight);
        }

        #endregion MouseHandlers


        #region KeyboardHandlers

        /// <summary>
        /// Arrow keys are taken in the preview phase and marked handled, so they do not arrive
        /// again as ordinary KeyDown and reach the model exactly once.
        /// </summary>
        private void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (MyModel != null)
            {
                if (e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Left || e.Key == Key.Right)
                {
                    e.Handled = true;
                    MyModel.KeyDownCommand(e.Key, e.SystemKey, Keyboard.Modifiers, e.IsRepeat);
                }
            }
        }

        /// <summary>
        /// All other keys reach the model here, with the modifier state read from Keyboard at the
        /// time of the event.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (MyModel != null)
                MyModel.KeyDownCommand(e.Key, e.SystemKey, Keyboard.Modifiers, e.IsRepeat);
        }

        private void OnKeyUp(object sender, KeyEventArgs e)
        {
            if (MyModel != null)
                MyModel.KeyUpCommand(e.Key, e.SystemKey, Keyboard.Modifiers);
        }

        private void OnTextComposition(object sender, TextCompositionEventArgs e)
        {
            if (MyModel != null)
                MyModel.TextCompositionInputCommand(e.Text);
        }

        /// <summary>
        /// Clearing the model's flag on focus loss lets a later request from the model move focus
        /// again.
        /// </summary>
        private void InlayFrame_LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            if (MyModel != null)
                MyModel.InlayHasKeyboardFocus = false;
        }

        #endregion KeyboardHandlers


        /// <summary>
        /// On activation, cut, copy and paste availability is refreshed from the model's commands.
        /// </summary>
        private void _clipboardMgr_Activated(object sender, ClipboardEventArgs e)
        {
            if (MyModel == null)
                return;
            _clipboardMgr.CanCut = MyModel.CutCommand.CanExecute(e);
            _clipboardMgr.CanCopy = MyModel.CopyCommand.CanExecute(e);
            _clipboardMgr.CanPaste = MyModel.PasteCommand.CanExecute(e);
        }

        private void _clipboardMgr_Cut(object sender, ClipboardEventArgs e)
        {
            if (MyModel == null)
                return;
            MyModel.CutCommand.Execute(e);
            // Cut and copy can change the clipboard contents, so paste availability is checked
            // again.
            _clipboardMgr.CanPaste = MyModel.PasteCommand.CanExecute(e);
        }

        private void _clipboardMgr_Copy(object sender, ClipboardEventArgs e)
        {
            if (MyModel == null)
                return;
            MyModel.CopyCommand.Execute(e);
            _clipboardMgr.CanPaste = MyModel.PasteCommand.CanExecute(e);
        }

        private void _clipboardMgr_Paste(object sender, ClipboardEventArgs e)
        {
            if (MyModel == null)
                return;
            MyModel.PasteCommand.Execute(e);
        }
    }
}
