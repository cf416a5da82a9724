using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Shapes;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// A view on one control that is a connection pin: it keeps the range it is told, and its
    /// TranslateValue says where a time lies on its edge.
    /// </summary>
    public abstract class RangeConnectionPinView<T> : ControlView<T> where T : FrameworkElement
    {
        private MTime _connectionStart = MTime.Zero;
        private MTime _connectionEnd = MTime.Zero;

        protected RangeConnectionPinView(T control)
            : base(control)
        {
        }

        public void SetConnectionRange(MTime startValue, MTime endValue)
        {
            _connectionStart = startValue;
            _connectionEnd = endValue;
        }

        public void Disconnect()
        {
            _connectionStart = MTime.Zero;
            _connectionEnd = MTime.Zero;
        }

        public Point ConnectionStart
        {
            get { bool outOfView; return TranslateValue(_connectionStart, out outOfView); }
        }

        public Point ConnectionEnd
        {
            get { bool outOfView; return TranslateValue(_connectionEnd, out outOfView); }
        }

        public abstract Point TranslateValue(MTime value, out bool bOutOfView);
    }

    /// <summary>
    /// The timeline of a timeline model: the BasicTimelineControl shows the model's tracks in the
    /// model's visible time window. As a connection pin it tells where a time range of the
    /// sequence lies on its top edge (the storyline connector draws to it).
    /// </summary>
    public class TimelineView : RangeConnectionPinView<BasicTimelineControl>, ITimelineView, IViewRangeConnectionPin<MTime>
    {
        public TimelineView()
            : base(new BasicTimelineControl())
        {
            _control.AddHandler(BasicTimelineControl.TrackHeaderWidthChangedEvent, new TrackWidthChangedEventHandler(OnTrackHeaderWidthChanged));
            _control.AddHandler(BasicTimelineControl.TrackWidthChangedEvent, new TrackWidthChangedEventHandler(OnTrackWidthChanged));
        }

        public event TrackWidthChangedEventHandler TrackHeaderWidthChanged;
        public event TrackWidthChangedEventHandler TrackWidthChanged;

        public override string ViewName
        {
            get { return "TimelineView"; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                _control.SequenceModel = value as SequenceModel;
                if (value != null)
                {
                    _control.SetBinding(BasicScrollControl.VisibleStartTimeProperty, new Binding("VisibleStartTime") { Source = value, Mode = BindingMode.TwoWay });
                    _control.SetBinding(BasicScrollControl.VisibleTimespanProperty, new Binding("VisibleTimespan") { Source = value, Mode = BindingMode.TwoWay });
                    _control.SetBinding(BasicTimelineControl.ScrollToTrackIndexProperty, new Binding("ScrollToTrackIndex") { Source = value });
                }
                else
                {
                    BindingOperations.ClearAllBindings(_control);
                }
            }
        }

        private void OnTrackHeaderWidthChanged(object sender, TrackWidthChangedEventArgs e)
        {
            if (TrackHeaderWidthChanged != null)
                TrackHeaderWidthChanged(this, e);
        }

        private void OnTrackWidthChanged(object sender, TrackWidthChangedEventArgs e)
        {
            if (TrackWidthChanged != null)
                TrackWidthChanged(this, e);
        }

        #region IViewRangeConnectionPin<MTime>

        public bool CheckSyncReady(Action syncReadyCallback)
        {
            if (_control.IsLoaded)
                return true;
            RoutedEventHandler onLoaded = null;
            onLoaded = (s, e) =>
            {
                _control.Loaded -= onLoaded;
                syncReadyCallback();
            };
            _control.Loaded += onLoaded;
            return false;
        }

        /// <summary>
        /// Scrolls the timeline so that the time lies at the point's x.
        /// </summary>
        public void SyncValue(MTime value, Point point)
        {
            if (_control.VisibleTimespan > 0 && _control.ActualWidth > 0)
                _control.VisibleStartTime = (double)value - point.X * _control.VisibleTimespan / _control.ActualWidth;
        }

        /// <summary>
        /// The point on the timeline's top edge at that time, in the timeline's coordinates.
        /// </summary>
        public override Point TranslateValue(MTime value, out bool bOutOfView)
        {
            double x = _control.GetXFromTime((double)value);
            bOutOfView = x < 0 || x > _control.ActualWidth;
            return new Point(x, 0);
        }

        #endregion

        public override void Shutdown()
        {
            if (_control != null)
            {
                BindingOperations.ClearAllBindings(_control);
                _control.SequenceModel = null;
            }
            base.Shutdown();
        }
    }

    /// <summary>
    /// Builds the timeline view of a timeline model ("TimelineView").
    /// </summary>
    public class TimelineViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new TimelineView { Model = model };
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (!(model is TimelineModel))
                return MvRanking.MisMatch;
            return (string)hint.config == "TimelineView" ? MvRanking.PerfectMatch : MvRanking.PartialMatch;
        }
    }

    /// <summary>
    /// The movie editor's timeline tool bar; the editors inject their buttons into it.
    /// </summary>
    public class TimelineToolBarView : ControlView<TimelineToolBarViewControl>
    {
        public TimelineToolBarView()
            : base(new TimelineToolBarViewControl())
        {
        }

        public override string ViewName
        {
            get { return "TimelineToolBarView"; }
        }

        /// <summary>
        /// The tool bar has no child views: the views of the editor's nested models are the
        /// editor's own.
        /// </summary>
        public override void CreateChildViews()
        {
        }

        /// <summary>
        /// Adds a collection of tool bar items (buttons bound to commands) to the tool bar.
        /// </summary>
        public void AddToolBarButtonsCollection(IEnumerable items)
        {
            if (items != null)
                _control.ToolBarItemsCollection.Add(new CollectionContainer { Collection = items });
        }
    }

    /// <summary>
    /// Builds the tool bar of a movie editor ("ToolbarView").
    /// </summary>
    public class TimelineToolBarViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new TimelineToolBarView { Model = model };
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return (model is IMovieEditorModel && (string)hint.config == "ToolbarView") ? MvRanking.GoodMatch : MvRanking.MisMatch;
        }
    }

    /// <summary>
    /// The storyline of a storyline model: its items side by side in the storyline panel. As a
    /// connection pin it tells where a time range of the sequence lies on its bottom edge.
    /// </summary>
    internal class StorylineView : RangeConnectionPinView<StorylineViewControl>, IViewRangeConnectionPin<MTime>
    {
        public StorylineView()
            : base(new StorylineViewControl())
        {
            _control.Panel.ScrollOwner = _control.ScrollViewer;
        }

        public override string ViewName
        {
            get { return "StorylineView"; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                _control.Panel.StorylineModel = value as IStorylineModelInternal;
            }
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);
            if (e.PropertyName == "ChangeData" || e.PropertyName == "ClipsCount")
                _control.Panel.InvalidateLayout();
        }

        public bool CheckSyncReady(Action syncReadyCallback)
        {
            return _control.IsLoaded;
        }

        public void SyncValue(MTime value, Point point)
        {
        }

        /// <summary>
        /// The point on the storyline's bottom edge at that time of the sequence.
        /// </summary>
        public override Point TranslateValue(MTime value, out bool bOutOfView)
        {
            double x = _control.Panel.TranslateTime(value, _control);
            bOutOfView = x < 0 || x > _control.ActualWidth;
            return new Point(x, _control.ActualHeight);
        }

        public override void Shutdown()
        {
            if (_control != null)
                _control.Panel.StorylineModel = null;
            base.Shutdown();
        }
    }

    /// <summary>
    /// The trim editor: the left and right trim previews side by side with the trim transport.
    /// </summary>
    internal class TrimEditorView : View
    {
        private readonly Grid _grid = new Grid();

        public TrimEditorView()
        {
            _grid.ColumnDefinitions.Add(new ColumnDefinition());
            _grid.ColumnDefinitions.Add(new ColumnDefinition());
            _grid.RowDefinitions.Add(new RowDefinition());
            _grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
        }

        public override string ViewName
        {
            get { return "TrimEditorView"; }
        }

        public override FrameworkElement UIElement
        {
            get { return _grid; }
        }

        public override void CreateChildViews()
        {
            base.CreateChildViews();
            ITrimEditorModelInternal model = Model as ITrimEditorModelInternal;
            if (model == null)
                return;

            AddChild(ModelViewManager.GetView(model.LeftPreviewModel, new MvViewHint(MvExpertLevel.Expert, "TimelinePreview")), 0, 0);
            AddChild(ModelViewManager.GetView(model.RightPreviewModel, new MvViewHint(MvExpertLevel.Expert, "TimelinePreview")), 0, 1);
            IView transport = ModelViewManager.GetView(model, new MvViewHint(MvExpertLevel.Expert, "TrimEditorTransport"));
            if (AddChild(transport, 1, 0))
                Grid.SetColumnSpan(transport.UIElement, 2);
        }

        private bool AddChild(IView view, int row, int column)
        {
            if (view == null)
                return false;
            AddNestedView(view);
            Grid.SetRow(view.UIElement, row);
            Grid.SetColumn(view.UIElement, column);
            _grid.Children.Add(view.UIElement);
            return true;
        }
    }

    /// <summary>
    /// Builds the context menu views of the clip menus and keyframe strips.
    /// </summary>
    public class ClipContextMenuViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            BaseContextMenuView view = null;
            if (model is IClipContextMenuModel)
                view = new ClipContextMenuView();
            else if (model is IFiltersContextMenuModel)
                view = new ClipFiltersContextMenuView();
            else if (model is IClipTransitionMenuModel)
                view = new ClipTransitionMenuView();
            else if (model is IKeyframeContextMenuModel)
                view = new KeyframeContextMenuView();
            if (view != null)
                view.Model = model;
            return view;
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (model is IClipContextMenuModel || model is IFiltersContextMenuModel || model is IClipTransitionMenuModel || model is IKeyframeContextMenuModel)
                return MvRanking.PerfectMatch;
            return MvRanking.MisMatch;
        }
    }

    /// <summary>
    /// Builds the scroller strip of a navigator ("NavigatorScrollerView").
    /// </summary>
    public class NavigatorScrollerViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new NavigatorScrollerView(model) { Model = model };
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return (model is NavigatorModel && (string)hint.config == "NavigatorScrollerView") ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }

    /// <summary>
    /// Builds the time range strip of a navigator ("NavigatorTimeRangeView").
    /// </summary>
    public class NavigatorTimeRangeViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new NavigatorTimeRangeView(model) { Model = model };
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return (model is NavigatorModel && (string)hint.config == "NavigatorTimeRangeView") ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }

    /// <summary>
    /// A view that joins a range on a top view with the same range on a bottom view: for each
    /// top pin and bottom pin it draws the area between the top pin's connection points and the
    /// bottom pin's, translated into the connector's own coordinates.
    /// </summary>
    public abstract class BaseTopBottomRangeConnectorView<T> : View
    {
        private readonly Dictionary<string, IViewRangeConnectionPin<T>> _topPins = new Dictionary<string, IViewRangeConnectionPin<T>>();
        private readonly Dictionary<string, IViewRangeConnectionPin<T>> _bottomPins = new Dictionary<string, IViewRangeConnectionPin<T>>();

        protected void RegisterTopPin(string name, IViewRangeConnectionPin<T> pin)
        {
            if (pin != null)
                _topPins[name] = pin;
        }

        protected void RegisterBottomPin(string name, IViewRangeConnectionPin<T> pin)
        {
            if (pin != null)
                _bottomPins[name] = pin;
        }

        /// <summary>
        /// Connects the range on every pin and draws the connecting areas.
        /// </summary>
        public void Connect(T startValue, T endValue)
        {
            foreach (var pin in _topPins.Values)
                pin.SetConnectionRange(startValue, endValue);
            foreach (var pin in _bottomPins.Values)
                pin.SetConnectionRange(startValue, endValue);
            Redraw();
        }

        public void Disconnect()
        {
            foreach (var pin in _topPins.Values)
                pin.Disconnect();
            foreach (var pin in _bottomPins.Values)
                pin.Disconnect();
            Redraw();
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);
            if (e.PropertyName == "ConnectionRange")
            {
                StorylineConnectorModel model = Model as StorylineConnectorModel;
                if (model != null && typeof(T) == typeof(MTime))
                {
                    if (model.IsConnected)
                        Connect((T)(object)model.ConnectionStart, (T)(object)model.ConnectionEnd);
                    else
                        Disconnect();
                }
            }
        }

        private void Redraw()
        {
            Panel canvas = ((FrameworkElement)UIElement).FindName("connectorCanvas") as Panel;
            if (canvas == null)
                return;
            canvas.Children.Clear();
            foreach (var top in _topPins.Values)
            {
                foreach (var bottom in _bottomPins.Values)
                {
                    var polygon = new Polygon { Fill = Brushes.Gray, Opacity = 0.3 };
                    polygon.Points.Add(ToLocal(top, top.ConnectionStart));
                    polygon.Points.Add(ToLocal(top, top.ConnectionEnd));
                    polygon.Points.Add(ToLocal(bottom, bottom.ConnectionEnd));
                    polygon.Points.Add(ToLocal(bottom, bottom.ConnectionStart));
                    canvas.Children.Add(polygon);
                }
            }
        }

        private Point ToLocal(IViewRangeConnectionPin<T> pin, Point point)
        {
            IView pinView = pin as IView;
            if (pinView == null || pinView.UIElement == null || UIElement == null || !pinView.UIElement.IsVisible || !UIElement.IsVisible)
                return point;
            return pinView.UIElement.TranslatePoint(point, UIElement);
        }
    }

    /// <summary>
    /// Joins the storyline and the timeline of a movie editor: the range of the clip focused in
    /// the storyline is the range the connector shows on both.
    /// </summary>
    public class StorylineConnectorModel : Model, IStorylineConnectorModel
    {
        private readonly ITimelineModel _timelineModel;
        private readonly IStorylineModel _storylineModel;

        public StorylineConnectorModel(ITimelineModel timelineModel, IStorylineModel storylineModel)
        {
            _timelineModel = timelineModel;
            _storylineModel = storylineModel;
            if (_storylineModel != null)
                _storylineModel.SelectionChanged += OnStorylineSelectionChanged;
        }

        public bool IsConnected { get; private set; }
        public MTime ConnectionStart { get; private set; }
        public MTime ConnectionEnd { get; private set; }

        /// <summary>
        /// The selected storyline clip's range on the timeline: from its start to its end on the
        /// track of the selection.
        /// </summary>
        private void OnStorylineSelectionChanged(SelectionType selectionType, uint trackIndex, MTime position)
        {
            ISequence sequence = _timelineModel != null ? _timelineModel.Sequence : null;
            ITrack track = sequence != null && trackIndex < sequence.GetTrackCount() ? sequence.GetTrack(trackIndex) : null;
            uint clipIndex = 0;
            IsConnected = track != null && SequenceHelper.GetClipIndexFromTime(position, sequence, trackIndex, out clipIndex);
            if (IsConnected)
            {
                ConnectionStart = track.GetRecIn(clipIndex);
                ConnectionEnd = track.GetRecIn(clipIndex) + track.GetDuration(clipIndex);
            }
            OnPropertyChanged("ConnectionRange");
        }

        public override bool Shutdown()
        {
            if (_storylineModel != null)
                _storylineModel.SelectionChanged -= OnStorylineSelectionChanged;
            return base.Shutdown();
        }
    }

    /// <summary>
    /// Marks elements whose mouse clicks must not activate the editor tab they lie in (the movie
    /// editor looks for the flag up the visual tree).
    /// </summary>
    public static class MoveEditorHelper
    {
        public static readonly DependencyProperty IsElementIgnoredDueTabActivationProperty =
            DependencyProperty.RegisterAttached("IsElementIgnoredDueTabActivation", typeof(bool), typeof(MoveEditorHelper), new FrameworkPropertyMetadata(false));

        public static bool GetIsElementIgnoredDueTabActivation(UIElement element)
        {
            return element != null && (bool)element.GetValue(IsElementIgnoredDueTabActivationProperty);
        }
    }
}

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The header of a track of the timeline (name, lock, video/audio, level) for its track
    /// header model.
    /// </summary>
    internal class TrackHeaderView : View
    {
        private BasicTrackHeaderControl _control = new BasicTrackHeaderControl();

        public override string ViewName
        {
            get { return "TrackHeaderView"; }
        }

        public override FrameworkElement UIElement
        {
            get { return _control; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                TrackHeaderModel model = value as TrackHeaderModel;
                _control.DataContext = value;
                _control.SequenceModel = model != null ? model.SequenceModel : null;
                _control.TrackStructure = model != null ? model.TrackStructure : null;
            }
        }
    }

    public class TrackHeaderViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new TrackHeaderView { Model = model };
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return model is TrackHeaderModel ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }
}
