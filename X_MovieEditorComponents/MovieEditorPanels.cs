/*
 * Lays out and draws the editor's clip views: a panel for one timeline track, the storyline panel,
 * and the navigator strip with its scroll bar and time labels. Small hosts are included for a
 * preset picker, the trim transport and the surround keyframe buttons. The track panel and the
 * storyline panel ask IClipControlRegister for clip controls by view id and keep one child per
 * clip. They reuse children by index, trim the surplus, and then give each child its track or
 * storyline index again. Times become pixels through a scale of width over timespan. A navigator
 * click or a scroll writes TimelineModel.VisibleStartTime back, and the navigator redraws when its
 * model raises PropertyChanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Lays out the clips of one track of the timeline: one clip control per clip (created by the
    /// clip control register for the timeline view), placed by the clip's time in the visible
    /// time window. The sequence model, the track structure and the time window come down the
    /// visual tree from the track control.
    /// </summary>
    public class GenericTrackPanel : Panel
    {
        /// <summary>
        /// Passed to the register to pick the timeline kind of clip control, and stored on each
        /// control as its GenericViewID.
        /// </summary>
        private const string ViewId = "TimelineView";

        /// <summary>
        /// Has no setter; the value arrives through BasicControl's dependency property, and
        /// OnPropertyChanged reacts when it changes.
        /// </summary>
        public SequenceModel SequenceModel
        {
            get { return (SequenceModel)GetValue(BasicControl.SequenceModelProperty); }
        }

        public ITrackViewStructure TrackStructure
        {
            get { return (ITrackViewStructure)GetValue(BasicControl.TrackStructureProperty); }
        }

        private double VisibleStartTime
        {
            get { return (double)GetValue(BasicScrollControl.VisibleStartTimeProperty); }
        }

        private double VisibleTimespan
        {
            get { return (double)GetValue(BasicScrollControl.VisibleTimespanProperty); }
        }

        /// <summary>
        /// Null unless the model, its sequence and the track structure all exist and the index is
        /// in range, so a TrackIndex of 3 on a sequence with 3 tracks gives null.
        /// </summary>
        private ITrack Track
        {
            get
            {
                ISequence sequence = SequenceModel != null ? SequenceModel.Sequence : null;
                return (sequence != null && TrackStructure != null && TrackStructure.TrackIndex < sequence.GetTrackCount()) ? sequence.GetTrack(TrackStructure.TrackIndex) : null;
            }
        }

        /// <summary>
        /// The old model is unsubscribed before the new one is hooked, so a replaced model stops
        /// triggering rebuilds. A change to the visible start or span only rearranges, because the
        /// number of clips is unchanged.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == BasicControl.SequenceModelProperty)
            {
                SequenceModel oldModel = e.OldValue as SequenceModel;
                if (oldModel != null)
                    oldModel.ViewRefreshEvent -= OnViewRefresh;
                SequenceModel newModel = e.NewValue as SequenceModel;
                if (newModel != null)
                    newModel.ViewRefreshEvent += OnViewRefresh;
                UpdateChildren();
            }
            else if (e.Property == BasicControl.TrackStructureProperty)
            {
                UpdateChildren();
            }
            else if (e.Property == BasicScrollControl.VisibleStartTimeProperty || e.Property == BasicScrollControl.VisibleTimespanProperty)
            {
                InvalidateArrange();
            }
        }

        /// <summary>
        /// Any refresh rebuilds the children; the change list and the force flag are not inspected.
        /// </summary>
        private void OnViewRefresh(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            UpdateChildren();
        }

        /// <summary>
        /// One clip control per clip of the track: existing controls are reused by index, the
        /// surplus is removed.
        /// </summary>
        private void UpdateChildren()
        {
            ITrack track = Track;
            uint count = track != null ? track.GetClipCount() : 0;
            IClipControlRegister register = PublicInterface.Get<IClipControlRegister>();

            // Removing from the end keeps the remaining children at the same indexes, so they can
            // be reused for the same clip positions.
            while (Children.Count > count)
                Children.RemoveAt(Children.Count - 1);
            // Creation stops when there is no register or it returns no UIElement, which leaves
            // fewer children than clips. ArrangeOverride then lays out only the children that
            // exist.
            for (uint c = (uint)Children.Count; c < count && register != null; c++)
            {
                UIElement control = register.CreateControl(ViewId) as UIElement;
                if (control == null)
                    break;
                Children.Add(control);
            }
            // Every child is re-bound, reused ones included, because after an edit a given index
            // can refer to a different clip.
            for (int c = 0; c < Children.Count; c++)
            {
                ITimelineClipControl clipControl = Children[c] as ITimelineClipControl;
                if (clipControl != null)
                {
                    clipControl.GenericViewID = ViewId;
                    clipControl.Track = track;
                    clipControl.ClipIndex = (uint)c;
                    clipControl.IsUsed = true;
                    // The visible window is copied here at rebuild time; a scroll alone only
                    // triggers InvalidateArrange.
                    clipControl.ParentVisibleStartTime = VisibleStartTime;
                    clipControl.ParentVisibleTimespan = VisibleTimespan;
                }
            }
            InvalidateMeasure();
        }

        /// <summary>
        /// Pixels per time unit: a width of 800 over a span of 40 gives 20. A span of zero gives 0,
        /// which arranges every clip at x 0 with width 0.
        /// </summary>
        private double Scale(double width)
        {
            return VisibleTimespan > 0 ? width / VisibleTimespan : 0;
        }

        /// <summary>
        /// Children are measured with unlimited width because their width is set by time in
        /// ArrangeOverride. With a finite available height the panel takes that height; with an
        /// infinite one it takes the tallest child's desired height, and an infinite width is
        /// reported as 0.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            double height = double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height;
            foreach (UIElement child in Children)
            {
                child.Measure(new Size(double.PositiveInfinity, availableSize.Height));
                height = Math.Max(height, double.IsInfinity(availableSize.Height) ? child.DesiredSize.Height : 0);
            }
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            ITrack track = Track;
            double scale = Scale(finalSize.Width);
            for (int c = 0; c < Children.Count; c++)
            {
                // Children beyond the track's clip count, or every child when there is no track,
                // get an empty rectangle so that they take no space.
                if (track == null || c >= track.GetClipCount())
                {
                    Children[c].Arrange(new Rect());
                    continue;
                }
                // With RecIn 50, a visible start of 40 and a scale of 20, x is 200; clips that
                // start before the window get a negative x.
                double x = ((double)track.GetRecIn((uint)c) - VisibleStartTime) * scale;
                // A duration of 10 at a scale of 20 gives 200 pixels, and the width is clamped at
                // 0 when it is passed to Arrange.
                double width = (double)track.GetDuration((uint)c) * scale;
                Children[c].Arrange(new Rect(x, 0, Math.Max(0, width), finalSize.Height));
            }
            return finalSize;
        }
    }

    /// <summary>
    /// Lays out the items of the storyline side by side, each as a storyline clip control of the
    /// same size; fake insertions widen the gap before an item while something is dragged over.
    /// </summary>
    internal class GenericStorylinePanel : Panel, IStorylinePanel
    {
        private const string ViewId = "StorylineView";
        /// <summary>
        /// Every storyline item has this size, whatever its duration, so an item's offset depends
        /// only on its index and the fake insertions.
        /// </summary>
        private static readonly Size DefaultClipSize = new Size(120, 90);
        private IStorylineModelInternal _storylineModel;
        private IEnumerable<FakeInsertionInfo> _fakeInsertions = Enumerable.Empty<FakeInsertionInfo>();

        public ScrollViewer ScrollOwner { set; private get; }

        public IEnumerable<FakeInsertionInfo> FakeInsertions
        {
            set
            {
                // A null value becomes an empty sequence so that GetOffset can always enumerate
                // it. Only arrangement is invalidated, because the children's sizes do not change.
                _fakeInsertions = value ?? Enumerable.Empty<FakeInsertionInfo>();
                InvalidateArrange();
            }
        }

        public Size ClipSize
        {
            get { return DefaultClipSize; }
        }

        public IStorylineModelInternal StorylineModel
        {
            get { return _storylineModel; }
            // Assigning a model rebuilds the children at once.
            set
            {
                _storylineModel = value;
                InvalidateLayout();
            }
        }

        /// <summary>
        /// Rebuilds the item controls from the storyline model.
        /// </summary>
        public void InvalidateLayout()
        {
            // Same reuse scheme as the track panel; a child that is not an IStorylineClipModel
            // keeps its place but gets no model or index.
            uint count = _storylineModel != null ? _storylineModel.ClipsCount : 0;
            IClipControlRegister register = PublicInterface.Get<IClipControlRegister>();
            while (Children.Count > count)
                Children.RemoveAt(Children.Count - 1);
            for (uint i = (uint)Children.Count; i < count && register != null; i++)
            {
                UIElement control = register.CreateControl(ViewId) as UIElement;
                if (control == null)
                    break;
                Children.Add(control);
            }
            for (int i = 0; i < Children.Count; i++)
            {
                IStorylineClipModel clipModel = Children[i] as IStorylineClipModel;
                if (clipModel != null)
                {
                    clipModel.StorylineModel = _storylineModel;
                    clipModel.StorylineClipIndex = (uint)i;
                }
            }
            InvalidateMeasure();
        }

        /// <summary>
        /// Insertions at or before the index push the item right. With a width of 120, index 2
        /// starts at 240; an insertion at index 1 with size 60 makes it 300, and one at index 3 has
        /// no effect on it.
        /// </summary>
        private double GetOffset(uint storylineIndex)
        {
            double offset = storylineIndex * ClipSize.Width;
            foreach (FakeInsertionInfo insertion in _fakeInsertions)
            {
                if (insertion.StorylineIndex <= storylineIndex)
                    offset += insertion.Size;
            }
            return offset;
        }

        public Rect GetRectByIndex(uint storylineIndex)
        {
            // Only the x position varies; every rectangle has y 0 and the fixed clip size.
            return new Rect(GetOffset(storylineIndex), 0, ClipSize.Width, ClipSize.Height);
        }

        public UIElement GetChildFromIndex(uint storylineIndex)
        {
            // An index past the last child gives null instead of throwing.
            return storylineIndex < Children.Count ? Children[(int)storylineIndex] : null;
        }

        /// <summary>
        /// The storyline index at the point (the last item for points past the end).
        /// </summary>
        public uint TranslatePoint(Point p)
        {
            uint count = (uint)Children.Count;
            // This returns the first item whose right edge lies beyond the point. A point inside a
            // fake gap therefore counts as the item after the gap, and a negative x gives 0.
            for (uint i = 0; i < count; i++)
            {
                if (p.X < GetOffset(i) + ClipSize.Width)
                    return i;
            }
            // With no children this returns 0, the same value as a hit on the first item.
            return count > 0 ? count - 1 : 0;
        }

        /// <summary>
        /// The x position of a time of the sequence on the storyline, relative to the element:
        /// within the item that holds the time, in proportion to the time's place in the item.
        /// </summary>
        public double TranslateTime(MTime time, UIElement relativeTo)
        {
            double x = 0;
            if (_storylineModel != null && _storylineModel.ClipsCount > 0)
            {
                // With start 10, duration 4 and time 11, the fraction is 0.25, so x is the item's
                // offset plus 30. Times outside the item clamp to its left or right edge.
                uint index = _storylineModel.GetClosestStorylineIndex(time);
                double start = _storylineModel.GetStart(index);
                double duration = _storylineModel.GetDuration(index);
                // A zero duration places the time at the item's left edge, which avoids dividing
                // by zero.
                double fraction = duration > 0 ? Math.Max(0, Math.Min(1, ((double)time - start) / duration)) : 0;
                x = GetOffset(index) + fraction * ClipSize.Width;
            }
            if (relativeTo != null && relativeTo != this && IsVisible && relativeTo.IsVisible)
                return TranslatePoint(new Point(x, 0), relativeTo).X;
            return x;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            foreach (UIElement child in Children)
                child.Measure(ClipSize);
            uint count = (uint)Children.Count;
            // Three items with no insertions give a width of 240 + 120 = 360 and a height of 90.
            // Insertions whose index is past the last item add nothing.
            return new Size(count > 0 ? GetOffset(count - 1) + ClipSize.Width : 0, ClipSize.Height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // Placement comes only from GetRectByIndex; finalSize does not affect where items go.
            for (int i = 0; i < Children.Count; i++)
                Children[i].Arrange(GetRectByIndex((uint)i));
            return finalSize;
        }
    }

    /// <summary>
    /// The navigator strip: the whole movie in small, every track a row of clips drawn by the
    /// navigator clip control; the timeline's visible window is framed. Clicking moves the
    /// timeline's window there (CanMoveView).
    /// </summary>
    public class BasicNavigatorControl : BasicSelectionControl
    {
        private const string ViewId = "NavigatorView";
        /// <summary>
        /// Created once, on the first render that has a sequence, and reused to draw every clip. It
        /// is never added to the visual tree and serves only for its render methods.
        /// </summary>
        private IBasicClipRenderInfo _renderer;

        public static readonly DependencyProperty CanSelectProperty =
            DependencyProperty.Register("CanSelect", typeof(bool), typeof(BasicNavigatorControl), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// When false, clicks are ignored and the timeline window stays where it is.
        /// </summary>
        public static readonly DependencyProperty CanMoveViewProperty =
            DependencyProperty.Register("CanMoveView", typeof(bool), typeof(BasicNavigatorControl), new FrameworkPropertyMetadata(true));

        public BasicNavigatorControl()
        {
            DataContextChanged += OnDataContextChanged;
        }

        public bool CanSelect
        {
            get { return (bool)GetValue(CanSelectProperty); }
            set { SetValue(CanSelectProperty, value); }
        }

        public bool CanMoveView
        {
            get { return (bool)GetValue(CanMoveViewProperty); }
            set { SetValue(CanMoveViewProperty, value); }
        }

        private NavigatorModel NavigatorModel
        {
            get { return DataContext as NavigatorModel; }
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Any property change of the current model repaints the whole strip; the old model is
            // unhooked first so that it stops causing repaints.
            INotifyPropertyChanged oldModel = e.OldValue as INotifyPropertyChanged;
            if (oldModel != null)
                oldModel.PropertyChanged -= OnNavigatorPropertyChanged;
            INotifyPropertyChanged newModel = e.NewValue as INotifyPropertyChanged;
            if (newModel != null)
                newModel.PropertyChanged += OnNavigatorPropertyChanged;
            InvalidateVisual();
        }

        private void OnNavigatorPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);
            NavigatorModel model = NavigatorModel;
            ISequence sequence = (model != null && model.TimelineModel != null) ? model.TimelineModel.Sequence : null;
            // Nothing beyond the base rendering is drawn without a sequence, a positive navigator
            // span or a width; the scale below needs a non-zero span.
            if (sequence == null || model.NavigatorTimespan <= 0 || ActualWidth <= 0)
                return;

            if (_renderer == null)
            {
                IClipControlRegister register = PublicInterface.Get<IClipControlRegister>();
                _renderer = register != null ? register.CreateControl(ViewId) as IBasicClipRenderInfo : null;
            }

            double scale = ActualWidth / model.NavigatorTimespan;
            uint trackCount = sequence.GetTrackCount();
            // Tracks share the height equally, so 4 tracks in 200 pixels get rows of 50.
            double rowHeight = trackCount > 0 ? ActualHeight / trackCount : 0;
            for (uint t = 0; t < trackCount && _renderer != null; t++)
            {
                ITrack track = sequence.GetTrack(t);
                for (uint c = 0; track != null && c < track.GetClipCount(); c++)
                {
                    double x = ((double)track.GetRecIn(c) - model.NavigatorStartTime) * scale;
                    double width = (double)track.GetDuration(c) * scale;
                    var rect = new Rect(x, t * rowHeight, Math.Max(0, width), rowHeight);
                    // The renderer picks the detail level from the clip's pixel width; at block
                    // level only the clip's object type and selection are drawn.
                    if (_renderer.GetViewDetail(width) == ViewDetail.block)
                        _renderer.RenderBlock(dc, rect, track.GetClip(c).ObjectType, track.IsSelected(c));
                    else
                        _renderer.RenderSimple(dc, rect, track, c, track.IsSelected(c));
                }
            }

            ITimelineModel timeline = model.TimelineModel;
            // With a visible start of 30, a navigator start of 0 and a scale of 2, the frame
            // begins at x 60, and its width is the visible span times the scale.
            var window = new Rect((timeline.VisibleStartTime - model.NavigatorStartTime) * scale, 0, Math.Max(0, timeline.VisibleTimespan * scale), ActualHeight);
            dc.DrawRectangle(null, new Pen(ClipSelectionBrush, 1), window);
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            NavigatorModel model = NavigatorModel;
            if (!CanMoveView || model == null || model.TimelineModel == null || ActualWidth <= 0)
                return;
            // On a 500-pixel strip showing span 100 from start 0, a click at x 250 gives time 50.
            double time = model.NavigatorStartTime + e.GetPosition(this).X * model.NavigatorTimespan / ActualWidth;
            // The window is centred on the click, so a visible span of 20 starts at 40. It is
            // clamped so that it never starts before the navigator's start.
            model.TimelineModel.VisibleStartTime = Math.Max(model.NavigatorStartTime, time - model.TimelineModel.VisibleTimespan / 2);
            e.Handled = true;
        }
    }

    /// <summary>
    /// The navigator's scroll bar: it moves the timeline's visible window within the navigator's
    /// span.
    /// </summary>
    public class NavigatorScrollerViewControl : UserControl
    {
        private readonly ScrollBar _scrollBar = new ScrollBar { Orientation = Orientation.Horizontal };
        /// <summary>
        /// Set while the bar is being filled from the model so that OnScroll does not write those
        /// values back to the timeline.
        /// </summary>
        private bool _updating;

        public NavigatorScrollerViewControl(IModel model)
        {
            Content = _scrollBar;
            DataContext = model;
            // This handler is added after DataContext is first set, so it does not see the initial
            // model; that model is subscribed explicitly below.
            DataContextChanged += (s, e) =>
            {
                INotifyPropertyChanged oldModel = e.OldValue as INotifyPropertyChanged;
                if (oldModel != null)
                    oldModel.PropertyChanged -= OnModelPropertyChanged;
                INotifyPropertyChanged newModel = e.NewValue as INotifyPropertyChanged;
                if (newModel != null)
                    newModel.PropertyChanged += OnModelPropertyChanged;
                UpdateScrollBar();
            };
            INotifyPropertyChanged notifier = model as INotifyPropertyChanged;
            if (notifier != null)
                notifier.PropertyChanged += OnModelPropertyChanged;
            _scrollBar.ValueChanged += OnScroll;
            UpdateScrollBar();
        }

        private NavigatorModel NavigatorModel
        {
            get { return DataContext as NavigatorModel; }
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            UpdateScrollBar();
        }

        private void UpdateScrollBar()
        {
            NavigatorModel model = NavigatorModel;
            if (model == null || model.TimelineModel == null)
                return;
            _updating = true;
            double visible = model.TimelineModel.VisibleTimespan;
            _scrollBar.Minimum = model.NavigatorStartTime;
            // A span of 100 from 0 with a visible span of 20 gives a maximum of 80. If the visible
            // span exceeds the navigator's, the maximum equals the minimum and the bar cannot
            // move.
            _scrollBar.Maximum = Math.Max(model.NavigatorStartTime, model.NavigatorStartTime + model.NavigatorTimespan - visible);
            // The viewport is measured in time units, so the thumb's length reflects how much of
            // the navigator span the timeline shows.
            _scrollBar.ViewportSize = visible;
            _scrollBar.Value = model.TimelineModel.VisibleStartTime;
            _updating = false;
        }

        private void OnScroll(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            NavigatorModel model = NavigatorModel;
            // Only user scrolling reaches the timeline; changes made by UpdateScrollBar are
            // skipped through _updating.
            if (!_updating && model != null && model.TimelineModel != null)
                model.TimelineModel.VisibleStartTime = e.NewValue;
        }
    }

    /// <summary>
    /// The navigator's time range: the times at its start and at its end.
    /// </summary>
    public class NavigatorTimeRangeViewControl : UserControl
    {
        public NavigatorTimeRangeViewControl(IModel model)
        {
            var grid = new Grid();
            var start = new TextBlock { HorizontalAlignment = HorizontalAlignment.Left };
            // Both labels bind to the model set as DataContext and show two decimals; the right
            // one shows NavigatorTimespan.
            start.SetBinding(TextBlock.TextProperty, new Binding("NavigatorStartTime") { StringFormat = "{0:0.00}" });
            var span = new TextBlock { HorizontalAlignment = HorizontalAlignment.Right };
            span.SetBinding(TextBlock.TextProperty, new Binding("NavigatorTimespan") { StringFormat = "{0:0.00}" });
            grid.Children.Add(start);
            grid.Children.Add(span);
            Content = grid;
            DataContext = model;
        }
    }

    /// <summary>
    /// Picks a video format among the presets (size, frame rate, aspect).
    /// </summary>
    public class ResolutionControl : UserControl
    {
        private readonly ComboBox _presets = new ComboBox { DisplayMemberPath = "Name" };
        private VideoFormat _videoFormat;

        public ResolutionControl()
        {
            // Without presets the combo box stays empty and SelectedVideoFormat returns only the
            // last format set.
            if (VideoFormatPresets.Presets != null)
                _presets.ItemsSource = VideoFormatPresets.Presets;
            Content = _presets;
        }

        /// <summary>
        /// The format of the chosen preset; the format set when none matches it.
        /// </summary>
        public VideoFormat SelectedVideoFormat
        {
            get
            {
                VideoFormatPresets.Preset preset = _presets.SelectedItem as VideoFormatPresets.Preset;
                // A chosen preset wins; otherwise the last value assigned is returned unchanged.
                return preset != null ? preset.VideoSourceInfo.VideoFormat : _videoFormat;
            }
            set
            {
                _videoFormat = value;
                // The first preset whose IsVideoFormat accepts the value is selected. When none
                // matches, the selection becomes null and the getter falls back to the stored
                // format.
                _presets.SelectedItem = VideoFormatPresets.Presets != null ? VideoFormatPresets.Presets.FirstOrDefault(p => p.IsVideoFormat(value)) : null;
            }
        }
    }

    /// <summary>
    /// Shows the trim editor's transport bar (the view's TrimTransportView).
    /// </summary>
    public class TrimEditorTransportControl : ContentControl
    {
        public TrimEditorTransportControl()
        {
            // The path is resolved against the DataContext, which must expose a TrimTransportView
            // with a UIElement to show.
            SetBinding(ContentProperty, new Binding("TrimTransportView.UIElement"));
        }
    }

    /// <summary>
    /// A transport view that can insert the previewed source into the timeline.
    /// </summary>
    public interface ISourceTransportView
    {
        System.Windows.Input.ICommand InsertToTimelineCommand { get; set; }
    }

    /// <summary>
    /// The model of a floating panel that edits items of a canvas (the surround panel).
    /// </summary>
    public interface ICanvasItemPanelModel : IModel
    {
    }

    /// <summary>
    /// The surround panel: buttons for the surround keyframes of the panel's track.
    /// </summary>
    public class SurroundCustomPanel : UserControl
    {
        public SurroundCustomPanel()
        {
            var panel = new StackPanel { Orientation = Orientation.Horizontal };
            // Buttons bind Command to paths on the DataContext, so the panel's model must expose
            // these commands.
            panel.Children.Add(CreateButton("MECNS.SurroundPanel.PreviousKeyFrame", "MoveToLeftKeyFrame", null));
            panel.Children.Add(CreateButton("MECNS.KeyframeContextMenu.Add", "SetKeyFrame", "IsAddKeyFrameButtonVisible"));
            panel.Children.Add(CreateButton("MECNS.KeyframeContextMenu.Delete", "DeleteKeyFrame", "IsDeleteKeyFrameButtonVisible"));
            panel.Children.Add(CreateButton("MECNS.SurroundPanel.NextKeyFrame", "MoveToRightKeyFrame", null));
            panel.Children.Add(CreateButton("MECNS.KeyframeContextMenu.DeleteAll", "DeleteAllKeyFrames", null));
            Content = panel;

            // The panel's command list, bound to the surround panel model's commands.
            var commands = new ResourceDictionary { Source = new Uri("pack://application:,,,/X_MovieEditorComponents;component/TimelineView/ToolControls/SurroundPanel/SurroundPanelCommands.xaml", UriKind.Absolute) };
            CommandRegistry.SetViewCommands(this, (ViewCommandList)commands["SurroundPanelViewCommands"]);
        }

        /// <summary>
        /// The view that shows this panel.
        /// </summary>
        public SurroundPanelView View { get; set; }

        /// <summary>
        /// A null visibilityPath leaves the button always visible. Otherwise the bound boolean
        /// drives Visibility, and false collapses the button.
        /// </summary>
        private static Button CreateButton(string textKey, string commandPath, string visibilityPath)
        {
            var button = new Button { Content = StringTranslator.GetString(textKey) };
            button.SetBinding(Button.CommandProperty, new Binding(commandPath));
            if (visibilityPath != null)
                button.SetBinding(VisibilityProperty, new Binding(visibilityPath) { Converter = new BooleanToVisibilityConverter() });
            return button;
        }
    }
}
