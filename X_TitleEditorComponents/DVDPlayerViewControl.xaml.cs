using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.ElromexTools;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// View for the DVD Player control.  This is shared by both VideoOut and InlayPreview.
    /// </summary>
    public partial class DVDPlayerViewControl : IMGPlayerViewControl
    {
        /// <summary>
        /// Asset type ids are looked up once in the constructor and reused, so every drag test
        /// compares against the same ids.
        /// </summary>
        private uint _titleMotionAssetType;
        private uint _titleLookAssetType;
        private uint _pictureAssetType;
        private uint _videoAssetType;
        private DVDPlayerModel _myDVDModel;
        private InlayToolTip _tt;
        private MouseFeedbackTypes? _lastFeedback;

        //
        // Initialize the DVD Player View Control.
        //
        public DVDPlayerViewControl(IModel model)
        {
            // Tie my data context to the model
            DataContext = model;

            // Initialize my UI
            InitializeComponent();

            // Setup Asset Type id's
            _titleMotionAssetType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleMotion);
            _titleLookAssetType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleLook);
            _pictureAssetType = AssetDbHelper.GetTypeId("Picture");
            _videoAssetType = AssetDbHelper.GetTypeId("Video");

            // This could change based on data context
            this.DataContextChanged += new DependencyPropertyChangedEventHandler(DVDPlayerViewControl_DataContextChanged);

            // Initialize the Tool Tip service for this control
            _tt = new InlayToolTip(InlayFrame, ToolTipService.GetInitialShowDelay(this));

            // The constructor sets DataContext before InitializeComponent, so the model is cached
            // here directly as well as on later context changes.
            InitUI();
        }

        void DVDPlayerViewControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Init my UI
            InitUI();
        }

        private void InitUI()
        {
            // If the new context is not a DVDPlayerModel this becomes null, and every drop check
            // and drop then does nothing.
            _myDVDModel = DataContext as DVDPlayerModel;
        }

        //
        // Decide whether the dragged data may be dropped on the player.
        //
        protected override void OnCanDrop(object sender, DropEventArgs e)
        {
            // A drag that lacks a DbObjectList, or that fails the checks, always ends with Effects
            // set to None.
            bool ok = false;
            if( e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DbObjectList) )
            {
                ok = OnDbObjectsCanDrop( sender, e );
                if( ok )
                    e.DragEventArgs.Effects = DragDropEffects.All;
            }
            if( !ok )
                e.DragEventArgs.Effects = DragDropEffects.None;
        }

        //
        // We actually have DB objects dropping in our drag
        //
        private bool OnDbObjectsCanDrop(object sender, Braveren.AppFramework.WPF.DropEventArgs e)
        {
            if (_myDVDModel == null)
            {
                // With no player model nothing can be dropped.
                return false;
            }

            // Grab the list of MediaObjects
            List<IDbObject> objList = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DbObjectList) as List<IDbObject>;

            // An empty list falls through and refuses the drop.
            if (objList.Count > 0)
            {
                // Get the mouse position relative to DVD Player tool
                Point mousePos = MouseUtil.GetPosition(InlayPreview);

                //
                // Can we add a button with the dragged objects?
                //
                if ( _myDVDModel.CanAddButtonToInlayCommand( objList, mousePos ) )
                    return true;

                // Grab the object and type IDs of the layer at the given mouse position
                int objectID = _myDVDModel.GetObjectIdAtPosition( mousePos );

                // Kind of strange, since you can't drop anything else other than a look
                // on a title, but this could change in the future.
                if ( _myDVDModel.DbObjectsContains( _titleLookAssetType, objList) && _myDVDModel.DoesLayerAcceptLooks( objectID ) )
                    return true;

                //
                // Ok, how about the other direction? Something other than a title look.
                //
                TitlerObjectTypes objectType = _myDVDModel.GetObjectTypeFromId( objectID );

                // Allow the drop of a Title Motion on most layer types
                if ( _myDVDModel.DbObjectsContains( _titleMotionAssetType, objList ) && _myDVDModel.DoesTypeAcceptMotion( objectType ) )
                    return true;

                // Allow the drop of an image or video out on a title
                bool pictureContains = _myDVDModel.DbObjectsContains( _pictureAssetType, objList );
                // Pictures and videos share one branch; the order below matters because the button
                // test must be able to refuse the drop before a layer that takes looks accepts it.
                if ( pictureContains || _myDVDModel.DbObjectsContains( _videoAssetType, objList ) )
                {
                    //
                    // If this is a drop on a button, we may handle it upper in this function
                    // or ignore it completely if using a button parent.
                    //
                    if ( _myDVDModel.IgnoreMediaDropOnButton( objectID ) )
                       return false;

                    // not button layers will always accept media drops
                    if ( _myDVDModel.DoesLayerAcceptLooks( objectID ) )
                       return true;

                    // must be a button
                    if ( objectType == TitlerObjectTypes.Unknown )
                       return true;
                }
            }

            // Any combination not matched above refuses the drop, including media on a layer that
            // takes neither looks nor buttons.
            return false;
        }

        protected override void OnDropped(object sender, Braveren.AppFramework.WPF.DropEventArgs e)
        {
            // The checks here follow the same order as OnDbObjectsCanDrop, so a drop does what the
            // drag preview promised: a new button comes first, then adding to the layer under the
            // mouse.
            if ( _myDVDModel == null )
                 return;

            // Handle db object drops
            if( e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DbObjectList) )
            {
                // Grab the list of MediaObjects
                List<IDbObject> objList = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DbObjectList) as List<IDbObject>;

                // Get the mouse position relative to DVD Player tool
                Point mousePos = MouseUtil.GetPosition(InlayPreview);

                //
                // Can we add a button with the dragged objects?
                //
                if ( _myDVDModel.CanAddButtonToInlayCommand( objList, mousePos ) )
                {
                    _myDVDModel.AddButtonToInlayCommand( objList, mousePos );
                    // Once a button is added, the objects are not also added to the layer under
                    // it.
                    return;
                }

                // Grab the object and type IDs of the layer at the given mouse position
                int objectID = _myDVDModel.GetObjectIdAtPosition( mousePos );
                // Focus moves to the inlay only when a layer was actually created, so a failed
                // drop leaves focus where it was.
                bool wasLayerAdded = _myDVDModel.AddDbObjectsToInlayCommand( objectID, objList, mousePos );

                // Give the inlay keyboard focus when a layer was added
                if ( wasLayerAdded == true ) 
                    _myDVDModel.InlayHasKeyboardFocus = true;
            }
        }

        protected override void OnMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if ( MyModel == null ) 
                 return;

            // First determine our selection?
            MyModel.DoneSelectingLayers += new Action(OnDoneSelecting);
            // The context menu is chosen in OnDoneSelecting, once the model reports that selection
            // has finished.
            MyModel.SelectLayersAtCurrentMousePoint();
        }

        /// <summary>
        /// Called when DVDControl has done object selection.
        /// </summary>
        private void OnDoneSelecting()
        {
             // If the model or adapter is gone, the handler stays subscribed and the menu keeps
             // its previous value.
             if (MyModel == null || MyModel.Adapter == null) 
                 return;

            // Unsubscribing here keeps one right-click from picking a menu more than once; each
            // right-click subscribes again.
            MyModel.DoneSelectingLayers -= new Action(OnDoneSelecting);

            string resKey;
            // Zero selected layers gives the background menu, one gives a menu chosen by layer
            // type, and two or more give the multi-select menu.
            if (MyModel.SelectedLayers.Count == 0)
            {
                resKey = "BackgroundContextMenu";
            }
            else if (MyModel.SelectedLayers.Count == 1)
            {
                // Selected single layer.
                int objectID = MyModel.SelectedLayers[0];

                TitlerObjectTypes objtype = MyModel.Adapter.Titler.GetObjectType(objectID);
                switch (objtype)
                {
                    case TitlerObjectTypes.Text:
                        // The text editing menu is shown only while the selected text layer is the
                        // one in text edit mode; other text layers get the generic menu.
                        if (MyModel.Mode is ITextMode && MyModel.Mode.ID == objectID)
                        {
                            resKey = "TextLayerEditOnContextMenu";
                        }
                        else
                        {
                            resKey = "GenericContextMenu";
                        }
                        break;
                    default:
                        resKey = "GenericContextMenu";
                        break;
                }
            }
            else
            {
                resKey = "MultiSelectContextMenu";
            }

            ContextMenu menu = this.FindResource(resKey) as ContextMenu;
            InlayPreview.ContextMenu = menu;
            // The menu gets the model as its data context so its commands bind to the model rather
            // than the control.
            InlayPreview.ContextMenu.DataContext = MyModel;
        }

       private void OnClickAddTextMenu(object sender, RoutedEventArgs e)
       {
            if (MyModel == null)
                 return;

            Point p = Mouse.GetPosition(InlayPreview);

            // The click point is normalized to screen space before the model uses it to place the
            // new text layer.
            MyModel.AddTextLayerCommand.Execute(MyModel.NormalizeXY(p, NormalizeTypes.scale));
        }

        protected override void OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Clearing the last feedback on enter and leave makes the next move always refresh the
            // tooltip.
            _lastFeedback = null;
            base.OnMouseEnter(sender, e);
        }

        protected override void OnMouseLeave(object sender, MouseEventArgs e)
        {
            _lastFeedback = null;
            base.OnMouseLeave(sender, e);
        }

        protected override void OnMouseMove(object sender, MouseEventArgs e)
        {
            base.OnMouseMove(sender, e); 
            
            FrameworkElement control = sender as FrameworkElement;

            if ( MyModel != null && MyModel.Adapter != null )
            {
                Point relativePoint = e.GetPosition(control);
                Point normalizedPoint = MyModel.NormalizeXY(relativePoint, NormalizeTypes.scale);

                // Only update the feedback when the actual type changes, not just by being over a different layer
                MouseFeedbackTypes feedback = MyModel.Adapter.Titler.GetMouseFeedbackType(normalizedPoint.X, normalizedPoint.Y, 0, 0);
                // A nullable comparison: after a reset, any feedback value, including None, counts
                // as a change.
                if (feedback != _lastFeedback)
                {
                    _lastFeedback = feedback;
                    switch (feedback)
                    {
                        case MouseFeedbackTypes.None:
                            // Passing onto empty space hides a tooltip already showing; if none is
                            // showing, the None hint appears instead.
                            if (_tt.HasToolTipShown)
                                _tt.HideToolTip();
                            else
                                _tt.ShowToolTip(StringTranslator.GetString("Titler.Player.NoneToolTip"));
                            break;

                        case MouseFeedbackTypes.Handle_Rotate:
                            _tt.ShowToolTip(StringTranslator.GetString("Titler.Player.Rotate"));
                            break;
                        case MouseFeedbackTypes.Handle_Move:
                            _tt.ShowToolTip(StringTranslator.GetString("Titler.Player.Move"));
                            break;
                        case MouseFeedbackTypes.Handle_ScaleLT:
                        case MouseFeedbackTypes.Handle_ScaleRT:
                        case MouseFeedbackTypes.Handle_ScaleRB:
                        case MouseFeedbackTypes.Handle_ScaleLB:
                        case MouseFeedbackTypes.Handle_ScaleCT:
                        case MouseFeedbackTypes.Handle_ScaleLC:
                        case MouseFeedbackTypes.Handle_ScaleCB:
                        case MouseFeedbackTypes.Handle_ScaleRC:
                            _tt.ShowToolTip(StringTranslator.GetString("Titler.Player.Resize"));
                            break;    

                        default:
                            // Hide the tooltip for any other feedback
                            _tt.HideToolTip();
                            break;
                    }
                }

                // The model gets the raw control-relative point, not the normalized one used for
                // the hit test.
                MyModel.MouseMoveCommand(relativePoint);
            }
        }
    }
    /// <summary>
    /// Derived Timeline tree view to get the mouse to scrub the timeline position.
    /// Best to implement seek in here because it will work on all derived controls.
    /// We also shouldn't need to pass in StartPos/End/Position, since this can all 
    /// be discovered through Model properties.
    /// </summary>
    public class TimelineTreeView : BraverenTreeView
    {
        #region Properties

        //==============================================================
        // VisibleStartTime property.  Visible start time (not scrolled) 
        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }
        /// <summary> 
        /// VisibleStartTime is used to determine the initial time on a timeline at the left side of the control, 
        /// derived infomation to mouse clicked time value.
        /// Note: this probably must always match with StartPos property.
        /// </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(TimelineTreeView),
            new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.AffectsRender, null));

        //==============================================================
        // VisibleTimespan property.  Visible timespan (not scrolled) 
        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }
        /// <summary>
        /// VisibleTimespan is used to determine the overall timespan value represented from the left side to 
        /// the right side of the control, derived infomation to mouse clicked time value
        /// </summary>
        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(TimelineTreeView),
            new FrameworkPropertyMetadata((double)10, FrameworkPropertyMetadataOptions.AffectsRender, null));

        //==============================================================
        // StartPos property.  The real start position in entire time span.
        public double StartPos
        {
            get { return (double)GetValue(StartPosProperty); }
            set { SetValue(StartPosProperty, value); }
        }
        /// <summary>
        /// StartPos
        /// Note: this should match the earliest position of non-empty space in the Timespan. Use to 
        /// determine the value for VisibleStartTime property.
        /// </summary>
        public static readonly DependencyProperty StartPosProperty =
            DependencyProperty.Register("StartPos", typeof(double), typeof(TimelineTreeView),
            new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.None,
                                                                        OnStartPosChanged));

        private static void OnStartPosChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The handler does nothing unless the sender is a TimelineTreeView.
            if ((d as TimelineTreeView) is TimelineTreeView)
                (d as TimelineTreeView).UpdateVisibleTimeSpan();
        }

        //==============================================================
        // EndPos property.  The real end position in the timespan
        public double EndPos
        {
            get { return (double)GetValue(EndPosProperty); }
            set { SetValue(EndPosProperty, value); }
        }
        /// <summary>
        /// EndPos
        /// Note: this should match the latest position of non-empty space in the Timespan. Use to 
        /// determine the value for VisibleTimespan property.
        /// </summary>
        public static readonly DependencyProperty EndPosProperty =
            DependencyProperty.Register("EndPos", typeof(double), typeof(TimelineTreeView),
            new FrameworkPropertyMetadata((double)0, FrameworkPropertyMetadataOptions.None,
                                                                        OnEndPosChanged));

        private static void OnEndPosChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((d as TimelineTreeView) is TimelineTreeView)
                (d as TimelineTreeView).UpdateVisibleTimeSpan();
        }


       /// <summary>
        /// UpdateVisibleTimespan
        /// Only do this if our StartPos or EndPos have changed!
        /// </summary>
        private void UpdateVisibleTimeSpan()
        {
            // Update position
            VisibleTimespan = Math.Max( 1, EndPos - StartPos );
            // The visible span is at least 1, so the scrub math never divides by zero. For example
            // StartPos 5 and EndPos 5 give a span of 1 starting at 5.
            VisibleStartTime = StartPos;
        }
        #endregion

        #region Scrubbing tracks

        #region Scrubbing Support
        //==============================================================
        // IsScrubbing property.  Used for setting the timeline cursor.
        public bool IsScrubbing
        {
            get { return (bool)GetValue(IsScrubbingProperty); }
            set { SetValue(IsScrubbingProperty, value); }
        }
        public static readonly DependencyProperty IsScrubbingProperty =
            DependencyProperty.Register("IsScrubbing", typeof(bool), typeof(TimelineTreeView),
            new FrameworkPropertyMetadata((bool)false, FrameworkPropertyMetadataOptions.None, null));
        #endregion


        /// <summary>
        /// Seek command used by mouseLeftButtonDownHandler.  
        /// This must be an ICommand, not a normal EventHandler or RoutedEventHandler.
        /// The command takes a string argument and "Executes" it vs. calling it normally.
        /// </summary>
        public ICommand SeekCommand
        {
            get { return (ICommand)GetValue(SeekCommandProperty); }
            set { SetValue(SeekCommandProperty, value); }
        }
        public static readonly DependencyProperty SeekCommandProperty =
            DependencyProperty.Register("SeekCommand", typeof(ICommand), typeof(TimelineTreeView));

        #endregion

        private System.Windows.Input.Cursor _cursor;
        private System.Windows.Threading.DispatcherTimer _Timer;
        private int _TimerSkipCnt;
        /// <summary>
        /// NaN never equals anything, so the first computed position is always sent.
        /// </summary>
        private double _prevPos = double.NaN; // force initial set to skip test.

        public TimelineTreeView()
        {
            // Every 30 ms at Send priority, the timer keeps seeking while the button is held even
            // if the mouse does not move. It is created stopped and started only on a button
            // press.
            _Timer = new System.Windows.Threading.DispatcherTimer(
                TimeSpan.FromSeconds(0.03), System.Windows.Threading.DispatcherPriority.Send,
                OnTimerChange, Dispatcher);
            _Timer.Stop();
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Capturing the mouse keeps button-up arriving here even if the pointer leaves the
            // control, so the timer is always stopped.
            CaptureMouse();
            _cursor = Cursor;
            Cursor = System.Windows.Input.Cursors.SizeWE;

            IsScrubbing = true;
            _TimerSkipCnt = 0;
            // With the skip count at zero, the press seeks at once; the count is then raised so
            // the timer waits three ticks, about 90 ms, before repeating.
            OnTimerChange(this, new EventArgs());
            _TimerSkipCnt = 3;  // skip timer for 3 periods, shorter scrubbing delay than for slider.

            // Keep scrubbing periodically while the button is held
            _Timer.Start();
        }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            // Base class behavior
            base.OnMouseLeftButtonUp(e);

            _Timer.Stop();
            ReleaseMouseCapture();
            // The cursor saved on button-down is restored.
            Cursor = _cursor;

            // Cleanup our stuff
            _Timer.Stop();
            IsScrubbing = false;
        }

        /// <summary>
        /// This will get called periodically during the Left button down 
        /// of the timeline.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected void OnTimerChange(object sender, EventArgs e)
        {
            // Skipped ticks use up the delay set on button-down before any seek happens.
            if (_TimerSkipCnt > 0)
            {
                _TimerSkipCnt--;
                return;
            }

            if (!IsScrubbing)
                return;

            if (SeekCommand == null)
                return;

            // Calculate new position
            Point mousePoint = Mouse.GetPosition(this);
            // Maps the mouse X to time. For example, with start 10, span 20, width 400 and X 100,
            // the position is 10 + 100*20/400 = 15.
            double newPos = VisibleStartTime + (mousePoint.X * VisibleTimespan / (this.ActualWidth));

            // keep within bounds
            if (newPos < StartPos)
                newPos = StartPos;
            // Clamping to StartPos and EndPos also covers drags past either edge while the mouse
            // is captured.
            if (newPos > EndPos)
                newPos = EndPos;

            // Only do the command, if different from last executed
            if (newPos == _prevPos)
                return;

            _prevPos = newPos;
            // A RoutedCommand is run with this control as the target so routing starts here; in
            // both cases the argument is the position as a string.
            if (SeekCommand is RoutedCommand)
                (SeekCommand as RoutedCommand).Execute(newPos.ToString(), this);
            else
                SeekCommand.Execute(newPos.ToString());
        }
    }
}
