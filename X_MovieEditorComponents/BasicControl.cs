/*
 * Three layered control bases for the timeline. BasicControl takes its sequence model and track
 * structure from ancestors through inherited dependency properties, listens to the model's
 * property changes and, on request, to its view refreshes, and drops both subscriptions the first
 * time it is unloaded. BasicScrollControl adds an inherited visible time window, copies it into
 * the ParentVisible properties and converts between times and x positions. BasicSelectionControl
 * adds bubbling fade events and reads the selection type from the model's keyboard flags.
 * Subclasses do their work by overriding the empty virtual hooks and render methods.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Base of the timeline's controls (clips, tracks, headers): it carries the sequence model, the
    /// track structure and the clip index that the control shows, inherited down the visual tree,
    /// and hands the model's view refreshes to Refresh when IsWantRefreshHandler is set.
    /// </summary>
    public class BasicControl : UserControl, INotifyPropertyChanged, IBasicControlInfo, IBasicClipRenderInfo
    {
        /// <summary>
        /// Because the property inherits, a model set on an ancestor reaches every BasicControl
        /// below it. The callback forwards each change to the virtual hook of the instance that
        /// received it.
        /// </summary>
        public static readonly DependencyProperty SequenceModelProperty =
            DependencyProperty.Register("SequenceModel", typeof(SequenceModel), typeof(BasicControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, (d, e) => ((BasicControl)d).OnSequenceModelChanged(e)));

        public static readonly DependencyProperty TrackStructureProperty =
            DependencyProperty.Register("TrackStructure", typeof(ITrackViewStructure), typeof(BasicControl),
                new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits, (d, e) => ((BasicControl)d).OnTrackStructureChanged(e)));

        /// <summary>
        /// Unlike the model and structure, ClipIndex does not inherit, so each clip control keeps
        /// its own index; it is 0 until set. The callback passes the old and new index to the hook.
        /// </summary>
        public static readonly DependencyProperty ClipIndexProperty =
            DependencyProperty.Register("ClipIndex", typeof(uint), typeof(BasicControl),
                new FrameworkPropertyMetadata(0u, (d, e) => ((BasicControl)d).OnClipIndexChanged((uint)e.OldValue, (uint)e.NewValue)));

        /// <summary>
        /// Plain brushes with fixed defaults (orange and white) and no change callback; the render
        /// overrides read them.
        /// </summary>
        public static readonly DependencyProperty ClipSelectionBrushProperty =
            DependencyProperty.Register("ClipSelectionBrush", typeof(Brush), typeof(BasicControl), new FrameworkPropertyMetadata(Brushes.Orange));

        public static readonly DependencyProperty ClipForeGroundProperty =
            DependencyProperty.Register("ClipForeGround", typeof(Brush), typeof(BasicControl), new FrameworkPropertyMetadata(Brushes.White));

        /// <summary>
        /// Unloaded can be raised more than once in a control's life, so this flag lets the cleanup
        /// in OnSingleUnloaded run only on the first one.
        /// </summary>
        private bool _unloadedOnce;

        public BasicControl()
        {
            IsUsed = true;
            // Visibility changes go to a virtual hook that does nothing here, for subclasses to
            // override.
            IsVisibleChanged += OnIsVisibleChanged;
            Unloaded += (s, e) =>
            {
                if (!_unloadedOnce)
                {
                    _unloadedOnce = true;
                    OnSingleUnloaded();
                }
            };
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // The handler is copied to a local, so a subscriber removed between the null check and
            // the call cannot cause a null call.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public SequenceModel SequenceModel
        {
            get { return (SequenceModel)GetValue(SequenceModelProperty); }
            set { SetValue(SequenceModelProperty, value); }
        }

        public ITrackViewStructure TrackStructure
        {
            get { return (ITrackViewStructure)GetValue(TrackStructureProperty); }
            set { SetValue(TrackStructureProperty, value); }
        }

        public uint ClipIndex
        {
            get { return (uint)GetValue(ClipIndexProperty); }
            set { SetValue(ClipIndexProperty, value); }
        }

        public Brush ClipSelectionBrush
        {
            get { return (Brush)GetValue(ClipSelectionBrushProperty); }
            set { SetValue(ClipSelectionBrushProperty, value); }
        }

        public Brush ClipForeGround
        {
            get { return (Brush)GetValue(ClipForeGroundProperty); }
            set { SetValue(ClipForeGroundProperty, value); }
        }

        /// <summary>
        /// The sequence of the model, or null while no model is set.
        /// </summary>
        public ISequence Sequence
        {
            get { return SequenceModel != null ? SequenceModel.Sequence : null; }
        }

        private ITrack _track;

        /// <summary>
        /// The track this control shows: the one set, else the sequence's track of the structure.
        /// </summary>
        public virtual ITrack Track
        {
            get
            {
                if (_track != null)
                    return _track;
                // With no track set, the track is looked up afresh on each read by the structure's
                // TrackIndex, so it follows the current sequence; setting Track back to null
                // restores this lookup. Without a sequence or structure the result is null.
                return (Sequence != null && TrackStructure != null) ? Sequence.GetTrack(TrackStructure.TrackIndex) : null;
            }
            set { _track = value; }
        }

        public ID ObjectId { get; set; }
        public bool IsUsed { get; set; }
        public string GenericViewID { get; set; }
        /// <summary>
        /// Plain properties with no change notice; BasicScrollControl copies its visible window
        /// into them whenever the start time or timespan changes.
        /// </summary>
        public double ParentVisibleStartTime { get; set; }
        public double ParentVisibleTimespan { get; set; }

        private bool _isWantRefreshHandler;

        /// <summary>
        /// When set, the control's Refresh is called on each view refresh of its sequence model.
        /// </summary>
        public bool IsWantRefreshHandler
        {
            get { return _isWantRefreshHandler; }
            set
            {
                // An unchanged value returns early; otherwise Refresh would be added twice and
                // then run twice per refresh, and one removal would leave it subscribed.
                if (_isWantRefreshHandler == value)
                    return;
                _isWantRefreshHandler = value;
                // With no model yet only the flag is stored; OnSequenceModelChanged subscribes
                // Refresh once a model arrives.
                if (SequenceModel != null)
                {
                    if (value)
                        SequenceModel.ViewRefreshEvent += Refresh;
                    else
                        SequenceModel.ViewRefreshEvent -= Refresh;
                }
            }
        }

        protected virtual void OnSequenceModelChanged(DependencyPropertyChangedEventArgs e)
        {
            // The old model is unsubscribed first, so a replaced model stops calling into this
            // control. Refresh is removed only when the flag is set, matching how it was added.
            SequenceModel oldModel = e.OldValue as SequenceModel;
            if (oldModel != null)
            {
                oldModel.PropertyChanged -= OnSequenceModelPropertyChanged;
                if (IsWantRefreshHandler)
                    oldModel.ViewRefreshEvent -= Refresh;
            }
            SequenceModel newModel = e.NewValue as SequenceModel;
            if (newModel != null)
            {
                newModel.PropertyChanged += OnSequenceModelPropertyChanged;
                if (IsWantRefreshHandler)
                    newModel.ViewRefreshEvent += Refresh;
            }
            // Listeners are told only after the subscriptions have moved to the new model.
            OnPropertyChanged("SequenceModel");
        }

        protected virtual void OnSequenceModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        protected virtual void OnTrackStructureChanged(DependencyPropertyChangedEventArgs e)
        {
            OnPropertyChanged("TrackStructure");
        }

        protected virtual void OnClipIndexChanged(uint oldClipIndex, uint newClipIndex)
        {
            OnPropertyChanged("ClipIndex");
        }

        protected virtual void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Called on the first Unloaded only: the control drops what it holds of the model.
        /// </summary>
        protected virtual void OnSingleUnloaded()
        {
            // Clearing through the property, not the field, makes the setter remove the Refresh
            // subscription from the model.
            IsWantRefreshHandler = false;
            if (SequenceModel != null)
                SequenceModel.PropertyChanged -= OnSequenceModelPropertyChanged;
        }

        public virtual void Refresh(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
        }

        #region IBasicClipRenderInfo

        public virtual ViewDetail GetViewDetail(double w)
        {
            // The control's own clip index and track are passed, so a subclass answers the detail
            // level from one override whether it is asked for itself or for another clip.
            return GetViewDetailOverride(w, ClipIndex, Track);
        }

        public virtual ViewDetail GetViewDetailOverride(double w, uint clipIndex, ITrack track)
        {
            // The base gives full detail at any width.
            return ViewDetail.full;
        }

        public virtual void RenderSimple(DrawingContext dc, Rect rect, ITrack track, uint clipIndex, bool isSelected)
        {
        }

        public virtual void RenderBlock(DrawingContext dc, Rect rect, ObjectType blockType, bool isSelected)
        {
        }

        public virtual void RenderFull(DrawingContext dc, Rect rect, uint clipIndex)
        {
        }

        #endregion
    }

    /// <summary>
    /// A control that shows a time window of the sequence: VisibleStartTime and VisibleTimespan
    /// map times to x positions across the control's width; AutoScroll is the speed at which the
    /// window scrolls while the mouse drags past an edge.
    /// </summary>
    public class BasicScrollControl : BasicControl, IBasicControlScrollInfo
    {
        /// <summary>
        /// Start time and timespan inherit, so one ancestor sets the window for every descendant
        /// scroll control. They default to a window from 0 lasting 1.
        /// </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty =
            DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(BasicScrollControl),
                new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.Inherits, (d, e) => ((BasicScrollControl)d).OnStartTimeChanged()));

        public static readonly DependencyProperty VisibleTimespanProperty =
            DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(BasicScrollControl),
                new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.Inherits, (d, e) => ((BasicScrollControl)d).OnTimeSpanChanged()));

        /// <summary>
        /// AutoScroll does not inherit and its hook is empty here; subclasses react to it.
        /// </summary>
        public static readonly DependencyProperty AutoScrollProperty =
            DependencyProperty.Register("AutoScroll", typeof(double), typeof(BasicScrollControl),
                new FrameworkPropertyMetadata(0.0, (d, e) => ((BasicScrollControl)d).OnAutoScrollChanged()));

        public double VisibleStartTime
        {
            get { return (double)GetValue(VisibleStartTimeProperty); }
            set { SetValue(VisibleStartTimeProperty, value); }
        }

        public double VisibleTimespan
        {
            get { return (double)GetValue(VisibleTimespanProperty); }
            set { SetValue(VisibleTimespanProperty, value); }
        }

        public double VisibleEndTime
        {
            // For example, a start of 10 and a timespan of 5 give an end of 15.
            get { return VisibleStartTime + VisibleTimespan; }
        }

        public double AutoScroll
        {
            get { return (double)GetValue(AutoScrollProperty); }
            set { SetValue(AutoScrollProperty, value); }
        }

        protected virtual void OnStartTimeChanged()
        {
            ParentVisibleStartTime = VisibleStartTime;
            OnPropertyChanged("VisibleStartTime");
        }

        protected virtual void OnTimeSpanChanged()
        {
            ParentVisibleTimespan = VisibleTimespan;
            OnPropertyChanged("VisibleTimespan");
        }

        protected virtual void OnAutoScrollChanged()
        {
        }

        public virtual double GetXFromTime(double time)
        {
            // A zero or negative timespan returns 0 rather than dividing by it.
            if (VisibleTimespan <= 0)
                return 0;
            // Time is scaled linearly across the width: with start 10, timespan 5 and a width of
            // 500, time 12 gives (12 - 10) * 500 / 5 = 200. Times outside the window give x values
            // below 0 or beyond the width.
            return (time - VisibleStartTime) * ActualWidth / VisibleTimespan;
        }

        public virtual double GetTimeFromX(double x)
        {
            // Before layout gives a width, any x maps to the start time instead of dividing by
            // zero.
            if (ActualWidth <= 0)
                return VisibleStartTime;
            // The inverse of GetXFromTime: with the same window, x 200 gives 10 + 200 * 5 / 500 =
            // 12.
            return VisibleStartTime + x * VisibleTimespan / ActualWidth;
        }
    }

    /// <summary>
    /// A scroll control that selects: it tells the selection type that the keyboard modifiers of
    /// the sequence model ask for, and can fade its content out and in.
    /// </summary>
    public class BasicSelectionControl : BasicScrollControl
    {
        /// <summary>
        /// Both events bubble, so raised on this control they reach its ancestors, which run the
        /// fade; this class registers them but does not raise them.
        /// </summary>
        public static readonly RoutedEvent FadeOutEvent =
            EventManager.RegisterRoutedEvent("FadeOut", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasicSelectionControl));

        public static readonly RoutedEvent FadeInEvent =
            EventManager.RegisterRoutedEvent("FadeIn", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BasicSelectionControl));

        public event RoutedEventHandler FadeOut
        {
            add { AddHandler(FadeOutEvent, value); }
            remove { RemoveHandler(FadeOutEvent, value); }
        }

        public event RoutedEventHandler FadeIn
        {
            add { AddHandler(FadeInEvent, value); }
            remove { RemoveHandler(FadeInEvent, value); }
        }

        /// <summary>
        /// Control toggles a clip in or out of the selection, Shift extends it, otherwise a click
        /// selects exclusively.
        /// </summary>
        public SelectionType KeyboardSelectionType
        {
            get
            {
                // Control is checked before Shift, so with both held the selection toggles; with
                // no model it is exclusive.
                if (SequenceModel == null)
                    return SelectionType.Exclusive;
                if (SequenceModel.KeyboardModeControl)
                    return SelectionType.Toggle;
                if (SequenceModel.KeyboardModeShift)
                    return SelectionType.Extend;
                return SelectionType.Exclusive;
            }
        }
    }
}
