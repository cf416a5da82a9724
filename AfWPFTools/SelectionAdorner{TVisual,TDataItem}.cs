using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.AppFramework.WPF;

namespace Braveren.AppFramework.WPF
{
	public class SelectionAdorner<TVisual, TDataItem> : SelectionAdornerBase where TVisual : Visual
	{
		// Items collected during a batch (lasso or range) selection
		List<TDataItem> _selectionBuffer = new List<TDataItem>();

		// Used to track if we are lassoing or not. It's easier to avoid this
		// trying to work out a state from various values
		enum LassoStage { None, Initialized, Dragging }

		// If true, will only handle MouseDown & MouseUp if the button pressed is the
		// left mouse button. You might want to turn this off if you can't use the right
		// mouse button for other operations such as performing a context menu
		bool _handleOnlyLeftMouseButton = true;

		// Whether lasso selection is enabled
		private bool _isLassoEnabled = true;

		// The selection model that is updated by this adorner
		private SelectionModel<TDataItem> _selectionModel;

		// Provides the selectable items for the visuals
		private ISelectionInfo<TVisual, TDataItem> _selectionInfo;

		// The element this adorner listens to
		private UIElement _target;

		// The visual holding the current item
		private TVisual _currentVisual;

		// Used when hit-testing in the visual tree. This must be frozen as it can be used from the UI thread
		private HitTestParameters
			_hitTestParameters,
			_adornedHitTestParameters;

		// Used to draw the lasso; should also be frozen
		private Pen _lassoPen;

		// Where the rect is anchored; may appear below LassoEndPoint if dragged up/left
		private Point _lassoAnchorPoint = new Point();

		// Where the rect ends, used to calculate the size & location of the rect
		private Point _lassoEndPoint = new Point();


		// The following is a record of the anchor point relative to the
		// top-level window's coordinate space. Everything else is relative
		// to this target.
		private Point _absoluteAnchorPoint = new Point();


		// Used to flag which selection mode we are going to apply when an item is clicked
		private SelectionAdornerSelectionMode _selectionMode = SelectionAdornerSelectionMode.Single;

		// Used to indicate if we need to flag an element being dragged (performed as-needed)
		private LassoStage _lassoSelect = LassoStage.None;

		// The associated adorner layer
		private AdornerLayer _adornerLayer = null;

		private bool _modifySelectionModel = true;

		private bool _selectionPending = false;
		private TVisual _selectedVisualPending = default(TVisual);
		private TDataItem _selectedItemPending = default(TDataItem);
		private bool _selectOnMouseMove              = true;
		private bool _canClearSingleSelection                = true;
		private bool _enableSelectionChangeEndedAfterDragging = true;

		private bool  _hitTestSuccessful = false;
		private bool  _selectOnPreviewMouseDown = false;
		private bool  _selectOnMouseUp = false;

		// Used to determine the selection mode if it has been manually overriden
		private SelectionAdornerSelectionMode _manualSelectionMode = SelectionAdornerSelectionMode.Auto;


		public Rect LassoRect
		{
			get { return new Rect(_lassoAnchorPoint, _lassoEndPoint); }
		}

		public override Point LassoActivePoint
		{
			get { return _lassoEndPoint; }
		}

		public bool HandleOnlyLeftMouseButton
		{
			get { return _handleOnlyLeftMouseButton; }
			set { _handleOnlyLeftMouseButton = value; }
		}

		// Returns/sets whether lasso selection is currently enabled
		public bool IsLassoEnabled
		{
			get { return _isLassoEnabled;  }
			set { _isLassoEnabled = value; }
		}

		// Lets you know if navigation is enabled or not, and lets you enable/disable it
		public bool IsNavigationEnabled { get; set; }

		// If true then makes selections occur when the mouse is first pressed down
		// (instead of when the mouse button is released)
		public bool SelectOnPreviewMouseDown
		{
			get { return _selectOnPreviewMouseDown; }
			set
			{
				// The handler has to be removed from the same event it was added to, so it is
				// detached under the old value and reattached under the new one.
				if (_selectOnPreviewMouseDown == value) return;
				DetachMouseDown();
				_selectOnPreviewMouseDown = value;
				AttachMouseDown();
			}
		}

		// When true, selects items on MouseUp. When false, select on MouseDown.
		// Selecting on MouseUp allows the user to easily drag a selection at the
		// time it is clicked.
		public bool SelectOnMouseUp
		{
			get { return _selectOnMouseUp; }
			set { _selectOnMouseUp = value; }
		}

		// When true, a pending selection is applied as soon as the mouse moves
		// with the left button pressed.
		public bool SelectOnMouseMove
		{
			get { return _selectOnMouseMove; }
			set { _selectOnMouseMove = value; }
		}

		// When true, changes the current item in the SelectionModel whenever
		// a new selection occurs. When false, the implementer is responsible
		// for handling keeping the SelectionModel updated with the current item. 
		public bool ModifySelectionModel
		{
			get { return _modifySelectionModel; }
			set
			{
				_modifySelectionModel = value;
			}
		}

		// Manually specifies the type of selection mode used when items are eventually
		// selected. If the value is 'UseModifierKeys', the selection mode is determined
		// by the keyboard input.
		public SelectionAdornerSelectionMode ManualSelectionMode
		{
			get { return _manualSelectionMode; }
			set { _manualSelectionMode = value; }
		}

		// When true, then clicking on an already selected item (but which wasn't the last
		// selected item) will clear all other selected items and just leave that item
		// selected. When false, selecting an already-selected item will leave the selection
		// unchanged.
		public bool CanClearSingleSelection
		{
			get { return _canClearSingleSelection; }
			set { _canClearSingleSelection = value; }
		}
        
		// When true, this object will generate a selection changed ended event
		// after a drag operation has ended. This can cause other controls to be
		// triggered and a new selection event to occur. When false, the selection
		// changed ended event will be suppressed and must be trigger by other
		// events to be generated.
		public bool EnableSelectionChangeEndedAfterDragging
		{
			get { return _enableSelectionChangeEndedAfterDragging; }
			set { _enableSelectionChangeEndedAfterDragging = value; }
		}


		// Brush used to fill the highlighted rectangle
		public Brush LassoFillBrush
		{
			get { return (Brush)GetValue(LassoFillBrushProperty); }
			set { SetValue(LassoFillBrushProperty, value); }
		}

		// Accepts a brush used to paint the border thickness
		public Brush LassoBorderBrush
		{
			get { return (Brush)GetValue(LassoBorderBrushProperty); }
			set { SetValue(LassoBorderBrushProperty, value); }
		}

		// Sets/returns the border thickness of the lasso
		public double LassoBorderThickness
		{
			get { return (double)GetValue(LassoBorderThicknessProperty); }
			set { SetValue(LassoBorderThicknessProperty, value); }
		}

		public SelectionAdorner(UIElement target, ISelectionInfo<TVisual, TDataItem> info, SelectionModel<TDataItem> selectionModel)
			: base(target)
		{
			_selectionModel = selectionModel;
			_selectionInfo = info;

			_target = target;

			AttachMouseDown();
			_target.MouseUp += OnTargetMouseUp;
			_target.MouseMove += OnTargetMouseMove;
			_target.MouseEnter += OnTargetMouseEnter;
			_target.KeyDown += OnTargetKeyDown;
			_target.KeyUp += OnTargetKeyUp;
			_target.QueryContinueDrag += OnTargetContinueDrag;

			_lassoPen = new Pen();
			// The adorner must stay out of hit testing, otherwise it would cover the items beneath
			// it and intercept every hit test.
			IsHitTestVisible = false;
			IsNavigationEnabled = true;
		}

		// Call to detach this adorner from its target; must be called if you wish
		// to stop listening to notifications from the target.
		public void Detach()
		{
			DetachMouseDown();
			_target.MouseUp -= OnTargetMouseUp;
			_target.MouseMove -= OnTargetMouseMove;
			_target.MouseEnter -= OnTargetMouseEnter;
			_target.KeyDown -= OnTargetKeyDown;
			_target.KeyUp -= OnTargetKeyUp;
			_target.QueryContinueDrag -= OnTargetContinueDrag;

			_lassoPen.Brush = null;
			_lassoPen.Thickness = 0;

			// The adorner is only removed if a layer was ever found, since it is added to one
			// lazily.
			if (_adornerLayer != null) _adornerLayer.Remove(this);
		}

		void AttachMouseDown()
		{
			_target.MouseDown += OnTargetLassoMouseDown;

			if (_selectOnPreviewMouseDown)
				_target.PreviewMouseDown += OnTargetMouseDown;
			else
				_target.MouseDown += OnTargetMouseDown;

			// The handler delegate passed to RemoveHandler is a new instance, but delegates over
			// the same method and target compare equal, so removal still works.
			_target.AddHandler(SelectionAdorner.SelectEvent,
			                  new EventHandler<SelectionAdorner.SelectEventArgs>(OnTargetSelect));
		}
		void DetachMouseDown()
		{
			_target.MouseDown -= OnTargetLassoMouseDown;

			if (_selectOnPreviewMouseDown)
				_target.PreviewMouseDown -= OnTargetMouseDown;
			else
				_target.MouseDown -= OnTargetMouseDown;

			_target.RemoveHandler(SelectionAdorner.SelectEvent,
			                      new EventHandler<SelectionAdorner.SelectEventArgs>(OnTargetSelect));
		}

		// When the mouse is pressed we reset the selection change started flag
		// and then perform a hittest to see if the mouse pressed on anything.
		void OnTargetMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Ignore double-clicks
			if (e.ClickCount > 1) return;

			// The pending flag is cleared before the hit test so that a miss cannot apply a
			// selection left over from an earlier click.
			_selectionModel.ResetSelectionChangeStarted();
			_selectionPending = false;
			Point p = e.GetPosition(AdornedElement);
			HandlePointSelect(p, e.ChangedButton == MouseButton.Left);
		}

		void OnTargetSelect(object sender, SelectionAdorner.SelectEventArgs e)
		{
			UIElement originalSource = e.OriginalSource as UIElement;
			Point p = e.MousePosition;
			if (originalSource != null)
			{
				// The event position is relative to its source element and has to be converted
				// into target coordinates before hit testing.
				p = originalSource.TranslatePoint(p, _target);
			}
			// A routed select event behaves as a full click: press and release run together, so
			// any pending selection is applied at once.
			HandlePointSelect(p, true);
			HandlePointSelectUp();
		}

		void HandlePointSelect(Point p, bool clearIfMissed)
		{
			InitSelectionModeFromKeyboard();

			// Do a hittest which will apply selection if we hit anything. If we don't
			// hit anything and SelectOnMouseDown has been set and SelectionMode is
			// set to Single, then we clear the selection
			if (!DoPointHitTest(p) && CanClearSingleSelection
				&& clearIfMissed
				&& _selectionMode != SelectionAdornerSelectionMode.Toggle)
				ClearSelection();
		}

		// When the mouse is pressed we reset the selection change started flag
		// and then perform a hittest to see if the mouse pressed on anything.
		void OnTargetLassoMouseDown(object sender, MouseButtonEventArgs e)
		{
			// Ignore double-clicks
			if (e.ClickCount > 1) return;

			// The anchor is recorded in both coordinate spaces: adorner coordinates for the
			// rectangle, and main-window coordinates to detect a press with no real movement.
			_selectionModel.ResetSelectionChangeStarted();

			// Only respond to left mouse-clicks here
			if (e.ChangedButton == MouseButton.Left && _isLassoEnabled)
			{
				// Start a lasso selection
				Point p = e.GetPosition(AdornedElement);
				_lassoAnchorPoint = p;
				_lassoEndPoint = p;

				// Record the position in terms of the top-level window
				_absoluteAnchorPoint = e.GetPosition(Application.Current.MainWindow);

				_lassoSelect = LassoStage.Initialized;
			}
		}

		// Does a point based hittest on the associated visual tree
		bool DoPointHitTest(Point p)
		{
			// Store the points for hittesting
			_hitTestParameters  = new PointHitTestParameters(p);
			_adornedHitTestParameters = new PointHitTestParameters(p);

			_hitTestSuccessful = false;

			// Do a hittest on the adorned element, and call back for every element that might
			// be hit.
			VisualTreeHelper.HitTest(AdornedElement,
			                         HitTestFilterCB,
			                         HitTestResultCB,
			                         _hitTestParameters);
			return _hitTestSuccessful;
		}

		void InitSelectionModeFromKeyboard()
		{
			// If set manually, then we don't do any modifier key testings
			if (_manualSelectionMode != SelectionAdornerSelectionMode.Auto)
			{
				_selectionMode = _manualSelectionMode;
				return;
			}

			// Determine if shift or ctrl are being pressed; the logic is based on I
			// believe the rules used by the Windows Explorer and ObjectExplorer
			bool shiftPressed = (Keyboard.Modifiers & ModifierKeys.Shift) != 0;
			bool ctrlPressed = (Keyboard.Modifiers & ModifierKeys.Control) != 0;

			if (ctrlPressed && shiftPressed)
				_selectionMode = SelectionAdornerSelectionMode.AddRange;
			else if (ctrlPressed)
				_selectionMode = SelectionAdornerSelectionMode.Toggle;
			else if (shiftPressed)
				_selectionMode = SelectionAdornerSelectionMode.Range;
			else
				_selectionMode = SelectionAdornerSelectionMode.Single;
		}

		// The MouseMove has to deal with both storing target nodes (for dragging),
		// and if a left button press is detected it performs the lasso rect updates
		void OnTargetMouseEnter(object sender, MouseEventArgs e)
		{
			if (e.LeftButton != MouseButtonState.Pressed)
				_lassoSelect = LassoStage.None;
		}
		void OnTargetMouseMove(object sender, MouseEventArgs e)
		{
			// With preview-down selection another element may own the capture, for example during
			// its own drag; moves are then ignored so the lasso and pending selection are not
			// disturbed.
			if (_selectOnPreviewMouseDown && Mouse.Captured != null
			    && Mouse.Captured != _target)
				return;

			if (e.LeftButton == MouseButtonState.Pressed)
			{
				if (_lassoSelect == LassoStage.None ||
				    _lassoSelect == LassoStage.Initialized)
				{
					// A pending click is applied when the user starts moving with the button held,
					// so the item is selected before any drag begins; items already selected are
					// left pending so a multi-selection survives the drag.
					if (_selectOnMouseMove
					    && _selectionPending
					    && !_selectionModel.IsSelected(_selectedItemPending))
					{
						SelectItem(_selectedVisualPending, _selectedItemPending);
						_currentVisual = _selectedVisualPending;

						if (_modifySelectionModel)
							_selectionModel.SetCurrentItemActivate(_selectedItemPending, ActivationChangeInfo.Click);

						_selectionPending = false;
					}
				}
			}

			// Ignore this if we haven't flagged the lasso selection has started
			if (_lassoSelect == LassoStage.None) return;
			Point p = e.GetPosition(AdornedElement);
			_lassoEndPoint = p;

			if (_lassoSelect == LassoStage.Initialized)
			{
				// If the mouse hasn't moved beyond a threshold then ignore this
				// event
				Point absolutePoint = e.GetPosition(Application.Current.MainWindow);
				// A move event whose position in the main window equals the press position is not
				// a real movement, so it is ignored and the lasso stays ready for the real drag.
				if (_absoluteAnchorPoint == absolutePoint)
				{
					return;
				}

				// If the rectangle is large enough to perform the drag operation,
				// then mark the lasso as being dragged
				Rect rect = GetLassoRect();
				// Both width and height must exceed the system drag distances, so a mostly
				// horizontal or vertical slide keeps the lasso in Initialized and no rectangle
				// appears. Capturing the mouse keeps move and up events coming while the pointer
				// leaves the target.
				if (rect.Width > SystemParameters.MinimumHorizontalDragDistance
				    &&
				    rect.Height > SystemParameters.MinimumVerticalDragDistance)
				{
					_target.CaptureMouse();
					_lassoSelect = LassoStage.Dragging;

				}
			}

			if (_lassoSelect == LassoStage.Dragging)
			{
				var args = new RoutedEventArgs(SelectionAdornerBase.LassoRectChangedEvent);
				RaiseEvent(args);
				// Update the lasso by forcing the adorner to update
				if (TargetAdornerLayer != null) TargetAdornerLayer.Update();
			}
		}

		// Does a rect based hittest on the visual tree
		void DoRectHitTest(Rect rect)
		{
			_hitTestParameters = new GeometryHitTestParameters(new RectangleGeometry(rect));
			_adornedHitTestParameters = new GeometryHitTestParameters(new RectangleGeometry(rect));

			// Do a hittest on the adorned element, and call back for every element that might
			// be hit.
			VisualTreeHelper.HitTest(AdornedElement,
			                         HitTestFilterCB,
			                         HitTestResultCB,
			                         _hitTestParameters);
		}

		void OnTargetContinueDrag(object sender, QueryContinueDragEventArgs e)
		{
			// No keys or buttons held means the drag ended by drop or cancel, so the
			// selection-change cycle is closed here.
			if (e.KeyStates == DragDropKeyStates.None)
			{
				if (EnableSelectionChangeEndedAfterDragging)
					_selectionModel.RaiseSelectionChangeEnded();
				else
					_selectionModel.ResetSelectionChangeStarted();
			}

		}

		// For a MouseUp, we reset the selection change started flag. We only need to do
		// this for the rect-based hittest since the point-based one does it in the
		// MouseDown call anyway
		void OnTargetMouseUp(object sender, MouseButtonEventArgs e)
		{
			// Ignore the mouse if HandleOnlyLeftMouseButton is set
			if (_handleOnlyLeftMouseButton && e.ChangedButton != MouseButton.Left)
			{
				// These steps are only here in case the programmer changes
				// HandleOnlyLeftMouseButton to false in the middle of processing
				_target.ReleaseMouseCapture();
				if (TargetAdornerLayer != null) TargetAdornerLayer.Update();

				_selectionPending = false;
				_selectionModel.RaiseSelectionChangeEnded();
				return;
			}
			HandlePointSelectUp();
			_selectionModel.RaiseSelectionChangeEnded();
		}

		void HandlePointSelectUp()
		{
			// Stop forcing the update off the adorner layer
			if (TargetAdornerLayer != null) TargetAdornerLayer.Update();

			// A finished drag replaces the selection unless Toggle is active, in which case
			// lassoed items are added to it. The first selected item becomes the range anchor for
			// later Shift clicks.
			if (_lassoSelect == LassoStage.Dragging)
			{
				// Select anything in the adorner
				if (_selectionMode != SelectionAdornerSelectionMode.Toggle)
					ClearSelection();

				SelectItemsInRect(new Rect(_lassoAnchorPoint, _lassoEndPoint));

				// With an empty selection the anchor is left as it was rather than set to a
				// missing item.
				if (_selectionModel.SelectedItems.Count > 0)
					_selectionModel.RangeAnchorItem = _selectionModel.SelectedItems[0];
			}
			else if (_selectionPending)
			{
				SelectItem(_selectedVisualPending, _selectedItemPending);
				_currentVisual = _selectedVisualPending;

				if (_modifySelectionModel)
					_selectionModel.SetCurrentItemActivate(_selectedItemPending, ActivationChangeInfo.Click);

				_selectionPending = false;
			}
			// Forgot the last point for next time; irrelevant when lasso is off, but
			// will appear on a second lasso operation unless this adorner is destroyed
			_lassoEndPoint = _lassoAnchorPoint;

			_lassoSelect = LassoStage.None;
			_target.ReleaseMouseCapture();
		}

		void BeginBatchSelection()
		{
			_selectionBuffer.Clear();
		}

		void EndBatchSelection()
		{
			SelectRange(_selectionBuffer);
		}

		void AddToBatchSelection(TDataItem item)
		{
			_selectionBuffer.Add(item);
		}

		// We lasso the elements by doing rect-based hit-tests and then marking
		// anything that appears in the IsChild branch as being selected. At the same
		// time, we keep track of the last element to appear in the IsChild branch.
		// This is used as the primary-selected element when the lasso operation
		// has finished.
		void SelectItemsInRect(Rect rect)
		{
			// Ask the selection information if they can provide an answer for this rect
			// If they can, then we don't need to hittest the associated visual
			IEnumerable<TDataItem> items = _selectionInfo.GetItemsInRect(rect);
			// A non-null answer from the selection info replaces the visual hit test, even when
			// the sequence is empty.
			if (items != null)
			{
				SelectRange(items);
				return;
			}

			BeginBatchSelection();
			DoRectHitTest(rect);
			EndBatchSelection();
		}

		// This logic is based on a combination of the WinForms ListBox and my
		// experience with the MS Windows Explorer and Object Explorer UIs.
		void OnTargetKeyDown(object sender, KeyEventArgs e)
		{
			TVisual currentVisual = _currentVisual;
			TDataItem targetItem = default(TDataItem);
			bool navOccurred = false;
			// We always want to reset the selection change started flag; the tree
			// does it in a TreeView.PreviewKeyDown

			if (!e.IsRepeat)
				_selectionModel.ResetSelectionChangeStarted();

			if (IsNavigationEnabled)
			{
				// Navigate to the next & previous selectable point if a key is pressed
				navOccurred = true;
				// Each case replaces currentVisual and targetItem through the out parameters; any
				// other key clears navOccurred so the key is not handled.
				switch(e.Key)
				{
				case Key.Left: _selectionInfo.Navigate(_currentVisual, _selectionModel.CurrentItem, SelectionAdornerNavigationPoint.Previous, null, out currentVisual, out targetItem); break;
				case Key.Right: _selectionInfo.Navigate(_currentVisual, _selectionModel.CurrentItem, SelectionAdornerNavigationPoint.Next, null, out currentVisual, out targetItem); break;
				case Key.Up: _selectionInfo.Navigate(_currentVisual, _selectionModel.CurrentItem, SelectionAdornerNavigationPoint.Up, null, out currentVisual, out targetItem); break;
				case Key.Down: _selectionInfo.Navigate(_currentVisual, _selectionModel.CurrentItem, SelectionAdornerNavigationPoint.Down, null, out currentVisual, out targetItem); break;
				case Key.Home: _selectionInfo.Navigate(_currentVisual, _selectionModel.CurrentItem, SelectionAdornerNavigationPoint.First, null, out currentVisual, out targetItem); break;
				case Key.End: _selectionInfo.Navigate(_currentVisual, _selectionModel.CurrentItem, SelectionAdornerNavigationPoint.Last, null, out currentVisual, out targetItem); break;
				case Key.PageUp: _selectionInfo.Navigate(_currentVisual, _selectionModel.CurrentItem, SelectionAdornerNavigationPoint.PageUp, null, out currentVisual, out targetItem); break;

				case Key.PageDown: _selectionInfo.Navigate(_currentVisual, _selectionModel.CurrentItem, SelectionAdornerNavigationPoint.PageDown, null, out currentVisual, out targetItem); break;
				default: navOccurred = false; break;
				}
			}

			// This is Ctrl+A, 'Select All'
			if (e.Key == Key.A && (e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
			{
				IEnumerable<TDataItem> allItems = _selectionInfo.GetAllItems();
				if (allItems != null)
				{
					// Ctrl+A selects everything, while Ctrl+Shift+A clears the selection. The
					// current item then becomes the default item value, because targetItem is
					// never set on this path.
					_selectionModel.ClearSelectedItems(false);
					if ((e.KeyboardDevice.Modifiers & ModifierKeys.Shift) == 0)
						_selectionModel.AddItems(allItems);
					navOccurred = true;
				}
			}

			// At the very end, if the selection has changed, make that
			// the new current item of the selection but don't activate it. This
			// ideally happens last so that drag & drop operations & such can occur
			// before & after the selection is updated
			if (navOccurred && _modifySelectionModel)
				_selectionModel.CurrentItem = targetItem;

			_currentVisual = currentVisual;

			// Init the selection mode please; in KeyUp we reset the
			// selection change, and in MouseDown we cancel out any
			// lasso rect additions
			InitSelectionModeFromKeyboard();

			// If both shift & ctrl aren't pressed, then change the selection to
			// be only the current item (only occurs for non-mouse navigation)
			if (new Key[] {
				Key.Up, Key.Down, Key.PageUp, Key.PageDown,
				Key.Left, Key.Right, Key.Home, Key.End}.Contains(e.Key)
				&& _selectionMode != SelectionAdornerSelectionMode.Toggle || e.Key == Key.Space)
				SelectItem(_currentVisual, _selectionModel.CurrentItem);

			if (navOccurred && _modifySelectionModel)
				_selectionModel.SetCurrentItemActivate(targetItem, ActivationChangeInfo.KeyboardNavigation);

			// Flag this as being handled
			if (navOccurred) e.Handled = true;
		}
		/// <summary>
		/// Unlike the navigation switch, this list has no page keys and does include Space.
		/// </summary>
		static Key[] _navigationKeys = new Key[] {
			Key.Up, Key.Down, Key.Left, Key.Right,
			Key.Home, Key.End, Key.Space };

		void OnTargetKeyUp(object sender, KeyEventArgs e)
		{
			KeyboardDevice d = e.KeyboardDevice;
			foreach (Key k in _navigationKeys)
			{
				// If a key is still down, don't report the selection change ended
				if ((d.GetKeyStates(k) & KeyStates.Down) != 0)
					return;
			}
			// Ending the cycle also waits until every modifier is released, so a Shift or Ctrl
			// range built over several keys counts as one change.
			if (d.Modifiers == ModifierKeys.None)
				_selectionModel.RaiseSelectionChangeEnded();
		}

		// This is called when something in the element's children have been hit by the hittest.
		// All hits are passed in here, and they are passed from front to back. We can choose to
		// ignore an element by returning HitTestFilterBehavior.Continue, or stop hit-testing
		// by returning EitherStopOrContinue. When we get called it always means something has been
		// hit.
		HitTestFilterBehavior HitTestFilterCB(DependencyObject d)
		{
			TVisual v = d as TVisual;
			if (v != null)
			{
				// If the visual is there but not visible, then skip it
				UIElement e = v as UIElement;
				// Collapsed or hidden visuals and their whole subtree are skipped, so items in
				// them can never be hit or lassoed.
				if (e != null && e.Visibility != Visibility.Visible)
					return HitTestFilterBehavior.ContinueSkipSelfAndChildren;

				// The visual can either handle everything itself, or it can return
				// nothing and we will handle it below
				IEnumerable<TDataItem> items = _selectionInfo.GetSelectableItems(v,
				                                                                                 _adornedHitTestParameters,
				                                                                                 _hitTestParameters);
				// A null result means this visual has nothing to offer itself, so the walk
				// continues into its children to look for selectable descendants.
				if (items == null) return HitTestFilterBehavior.Continue;

				bool itemSelected = false;

				// While dragging, every returned item goes into the batch buffer and nothing is
				// selected here; EndBatchSelection applies them all in one step after the walk.
				if (_lassoSelect == LassoStage.Dragging)
				{
					// Any results while we're dragging the rect are added
					foreach(TDataItem item in items)
					{
						// Add this item to any items waiting to be lassoed into the
						// selection
						AddToBatchSelection(item);
						itemSelected = true;
					}
				}
				else
				{
					// This is not a lasso event so process the returned results
					// in order until the first item is 'selected'
					foreach(TDataItem item in items)
					{
						if (itemSelected) break;

						// A click on an already-selected item, a Toggle click, or SelectOnMouseUp
						// defers the change to mouse-up or mouse-move, so pressing on a selected
						// item keeps the multi-selection intact for a drag; only an unselected
						// item in Single or Range mode is selected at once.
						if (_selectionModel.SelectedItems.Contains(item)
						    ||
						    _selectionMode == SelectionAdornerSelectionMode.Toggle || _selectOnMouseUp)
						{
							// Delay selection change from OnMouseDown till OnMouseUp
							_selectionPending = true;
							_selectedVisualPending = v;
							_selectedItemPending = item;
						}
						else
						{
							_selectionPending = false;
							SelectItem(v, item);
							_currentVisual = v;

							if (_modifySelectionModel)
								_selectionModel.SetCurrentItemActivate(item, ActivationChangeInfo.Click);
						}
						itemSelected = true;
					}
				}

				// Flag a success in the hittest if necessary
				if (itemSelected) _hitTestSuccessful = true;

				if (itemSelected)
				{
					// If the hit parameters is a point, then stop hittesting (there's
					// just no point otherwise).
					if (_hitTestParameters.GetType() == typeof (PointHitTestParameters))
						return HitTestFilterBehavior.Stop;

					// Otherwise continue onto the next result; there might be multiple
					// items within the rectangle
					return HitTestFilterBehavior.ContinueSkipChildren;
				}
				return HitTestFilterBehavior.Continue;
			}
			return HitTestFilterBehavior.Continue;
		}

		void SelectItem(TVisual visual, TDataItem item)
		{
			switch(_selectionMode)
			{
			case SelectionAdornerSelectionMode.Toggle:
				ToggleSelection(item);
				_selectionModel.RangeAnchorItem = item;
				break;

			case SelectionAdornerSelectionMode.Range:
				RangeSelect(visual, item, true);
				break;

			case SelectionAdornerSelectionMode.Single:
				SingleSelect(item);
				_selectionModel.RangeAnchorItem = item;
				break;

			case SelectionAdornerSelectionMode.AddRange:
				RangeSelect(visual, item, false);
				break;
			}
		}
		// Clears the selection unless we can't modify the selection model
		void ClearSelection(bool isNotifyChanged = true)
		{
			if (_modifySelectionModel)
				_selectionModel.ClearSelectedItems(isNotifyChanged);
		}

		// Turns on the selection if it is off
		void Select(TDataItem item)
		{
			// If we can't change the selection model then just return
			// without doing anything
            if (!_modifySelectionModel)
                return;

			// A null item or one already selected is ignored, so the selection never holds the
			// same item twice.
			if (item != null && !_selectionModel.SelectedItems.Contains(item)) _selectionModel.AddItem(item);
		}

		// Called to select a series of items one after another
		void SelectRange(IEnumerable<TDataItem> items)
		{
			if (items == null) return;

			// If we can't change the selection model then just return
			// without doing anything
            if (!_modifySelectionModel)
                return;

			// Any items not currently in the selected items are
			// added to a secondary list
			List<TDataItem> newSelection = new List<TDataItem>();
			// Only items not yet selected are passed on, so duplicates are never added and the
			// model gets one notification for the whole batch.
			foreach(TDataItem item in items)
			{
				if (!_selectionModel.SelectedItems.Contains(item))
					newSelection.Add(item);
			}

			// Lastly we add the new selection to the existing selection
			// with one action (and one notification)
			_selectionModel.AddItems(newSelection);
		}

		void SingleSelect(TDataItem item)
		{
			// Reselecting a member of a multi-selection keeps only that item: the items after it
			// go first so that index still points at it, then the items before it. For 5 items
			// with the clicked one at index 2, RemoveItems(3, 2) then RemoveItems(0, 2) leave one
			// item.
			int index = _selectionModel.SelectedItems.IndexOf(item);

			// If the item is currently selected then we clear all others and it
			// becomes the only mSel item
			if (index >= 0)
			{
				_selectionModel.RaiseSingleItemReselected();

				// An item that is already the only selection is not changed, only the reselect
				// notification is raised.
				if (_selectionModel.SelectedItems.Count == 1) return;

				_selectionModel.RemoveItems(index + 1,
				                             _selectionModel.SelectedItems.Count - index - 1);
				_selectionModel.RemoveItems(0, index);

			}
			else
			{
				ClearSelection(false);
				Select(item);
			}
		}

		// Toggles the selection state of an item
		void ToggleSelection(TDataItem item)
		{
			// If we can't change the selection model then just return
			// without doing anything
            if (!_modifySelectionModel)
                return;

			if (_selectionModel.IsSelected(item))
			{
				// The last selected item is only removed when CanClearSingleSelection allows an
				// empty selection.
				if (_canClearSingleSelection || _selectionModel.SelectedItems.Count > 1)
					_selectionModel.RemoveItem(item);
			}
			else
			{
				Select(item);
			}
		}

		void RangeSelect(TVisual visual, TDataItem item, bool clearSelection)
		{
			// If we don't have an anchor point for the selection then we assume the
			// first element in the selection; if that doesn't exist either, use
			// the last item to be clicked
			TDataItem anchorItem;
			// Anchor fallback order is the stored anchor, then the first selected item, then the
			// clicked item itself, which yields a one-item range.
			if (!_selectionModel.HasRangeAnchorItem)
			{
				if (_selectionModel.SelectedItems.Count > 0)
					anchorItem = _selectionModel.SelectedItems[0];
				else
					anchorItem = item;
			}
			else
			{
				anchorItem = _selectionModel.RangeAnchorItem;
			}

			// Range clears first, while AddRange keeps the current selection and adds the new span
			// to it.
			if (clearSelection) ClearSelection();

			// Find out all of the revelant items between the first and second item
			var items = _selectionInfo.GetItemsInRange(default(TVisual), anchorItem, visual, item);
			if (items != null)
			{
				BeginBatchSelection();
				foreach (var i in items)
					AddToBatchSelection(i);
				EndBatchSelection();
			}

			// Restore the selection model's range anchor point
			_selectionModel.RangeAnchorItem = anchorItem;
		}

		// When your hittest is passed to the routine, you can specify a callback
		// which gets called when things are hit. This code is always called after
		// the HitTestFilterCB routine.
		HitTestResultBehavior HitTestResultCB(HitTestResult result)
		{
			return HitTestResultBehavior.Continue;
		}

		#region Properties

		public static readonly DependencyProperty LassoFillBrushProperty =
			DependencyProperty.Register("LassoFillBrush", typeof(Brush),
			typeof(SelectionAdorner<TVisual, TDataItem>),
			new FrameworkPropertyMetadata(
				new SolidColorBrush(Colors.Transparent),
				FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty LassoBorderBrushProperty =
			DependencyProperty.Register("LassoBorderBrush", typeof(Brush),
			typeof(SelectionAdorner<TVisual, TDataItem>),
			new FrameworkPropertyMetadata(
				new SolidColorBrush(Colors.White),
				FrameworkPropertyMetadataOptions.AffectsRender));

		public static readonly DependencyProperty LassoBorderThicknessProperty =
			DependencyProperty.Register("LassoBorderThickness", typeof(double),
			typeof(SelectionAdorner<TVisual, TDataItem>),
			new FrameworkPropertyMetadata((double)1, FrameworkPropertyMetadataOptions.AffectsRender));

		#endregion

		protected override void OnRender(DrawingContext drawingContext)
		{
			base.OnRender(drawingContext);

			// Only draw if applicable
			if (_lassoAnchorPoint.X == _lassoEndPoint.X || _lassoAnchorPoint.Y == _lassoEndPoint.Y)
				return;

			_lassoPen.Brush = LassoBorderBrush;
			_lassoPen.Thickness = LassoBorderThickness;
			// Draw the rubber-band. You need to make sure that the Adorner is not IsHitTestVisible otherwise
			// you will need to exclude the Adorner from the hit-test in the HitTestFilter callback.
			drawingContext.DrawRectangle( LassoFillBrush, _lassoPen, GetLassoRect());
		}

		Rect GetLassoRect()
		{
			// The rectangle is normalised so dragging up or to the left still gives a positive
			// size; an anchor of (50,40) with an end of (20,70) gives x 20, y 40, width 30, height
			// 30.
			return new Rect(Math.Min(_lassoAnchorPoint.X, _lassoEndPoint.X),
			                Math.Min(_lassoAnchorPoint.Y, _lassoEndPoint.Y),
			                Math.Abs(_lassoEndPoint.X - _lassoAnchorPoint.X),
			                Math.Abs(_lassoEndPoint.Y - _lassoAnchorPoint.Y));
		}

		// The main idea here is to find the associated adorner layer if possible.
		// When returning the trigger for the rubber-band, it's displayed and updated
		// from the result set
		AdornerLayer TargetAdornerLayer
		{
			get
			{
				// The layer is looked up and this adorner added on first use, because the layer
				// may not exist when the constructor runs; while none is found, every access tries
				// again.
				if (_adornerLayer == null)
				{
					_adornerLayer = AdornerLayer.GetAdornerLayer(_target);
					if (_adornerLayer != null) _adornerLayer.Add(this);
				}
				return _adornerLayer;
			}
		}


	};
}
