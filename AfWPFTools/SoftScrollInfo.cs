/*
 * Scrolls one content element, Children[0], inside a viewport and can animate offset changes
 * instead of jumping. Line, page, wheel and MakeVisible commands all funnel into
 * SetHorizontalOffset and SetVerticalOffset. These either jump at once, or store a target and
 * start a DispatcherTimer. Each timer tick moves the current offsets toward their targets with a
 * nonlinear step and invalidates measure, and the timer stops once both axes are within one pixel.
 * CoerceScrollData clamps offsets and targets into the extent after every change. Measure computes
 * extent and viewport, and arrange positions the content at the negative offsets, rescaling them
 * while zooming.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Threading;



namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Lets XAML children go straight into Children.
    /// </summary>
    [ContentProperty("Children")]
    public class SoftScrollInfo : FrameworkElement, IScrollInfo
    {
        /// <summary>
        /// Every child is a visual child, but layout measures and arranges only the first one,
        /// through ContentElement.
        /// </summary>
        public static readonly DependencyProperty ChildrenProperty =
            DependencyProperty.Register("Children", typeof(UIElementCollection),
                typeof(SoftScrollInfo),
                new FrameworkPropertyMetadata((UIElementCollection)null,
                    FrameworkPropertyMetadataOptions.AffectsMeasure |
                    FrameworkPropertyMetadataOptions.AffectsArrange));
        /// <summary>
        /// Updated on every timer tick: true while an offset still moved on that tick, false on the
        /// tick that stops the timer.
        /// </summary>
        public static readonly DependencyProperty IsScrollingProperty =
            DependencyProperty.Register("IsScrolling", typeof(bool),
                typeof(SoftScrollInfo),
                new PropertyMetadata(false));
        /// <summary>
        /// Defaults to true; turning it off stops the animation timer through the change callback.
        /// </summary>
        public static readonly DependencyProperty SoftScrollingEnabledProperty =
            DependencyProperty.Register("SoftScrollingEnabled",
                typeof(bool), typeof(SoftScrollInfo),
                new PropertyMetadata(true, OnSoftScrollingEnabledChanged));

        public UIElementCollection Children
        {
            get { return (UIElementCollection)GetValue(ChildrenProperty); }
            set { SetValue(ChildrenProperty, value); }
        }

        // This is used by ScrollViewer to prevent soft scrolling
        // when we actually want to jump to a certain part of the image
        internal bool NoSoftScrollOnNextAction
        {
            set { _noSoftScrollOnNextAction = value; }
        }
        /// <summary>
        /// One-shot override: both Set*Offset methods clear _noSoftScrollOnNextAction when they
        /// finish, so a true value affects exactly one call.
        /// </summary>
        bool ShouldScrollSoftlyOnNextAction
        {
            get { return SoftScrollingEnabled && !_noSoftScrollOnNextAction; }
        }
        public bool IsZooming
        {
            get { return _isZooming; }
            set { _isZooming = value; }
        }
        public bool IsScrolling
        {
            get { return (bool)GetValue(IsScrollingProperty); }
            // The setter always throws; the value changes only through SetValue in OnTimerTick.
            set { throw new NotImplementedException("IsScrolling property is read-only"); }
        }
        public bool SoftScrollingEnabled
        {
            get { return (bool)GetValue(SoftScrollingEnabledProperty); }
            set { SetValue(SoftScrollingEnabledProperty, value); }
        }
        private static void OnSoftScrollingEnabledChanged(DependencyObject d,
            DependencyPropertyChangedEventArgs e)
        {
            (d as SoftScrollInfo).OnSoftScrollingEnabledChanged();
        }
        /// <summary>
        /// Stopping the timer leaves the current offsets where the last tick put them, short of
        /// their targets, until the next offset call.
        /// </summary>
        private void OnSoftScrollingEnabledChanged()
        {
            if (!SoftScrollingEnabled)
            {
                StopScrollTimer();
            }
        }

        #region IScrollInfo measure,arrange data

        /// <summary>
        /// A change invalidates measure because MeasureOverride gives the content unlimited space
        /// on scrollable axes.
        /// </summary>
        public bool CanHorizontallyScroll
        {
            get { return _canHorizontallyScroll; }
            set
            {
                if (_canHorizontallyScroll != value)
                {
                    _canHorizontallyScroll = value;
                    InvalidateMeasure();
                }
            }
        }

        public bool CanVerticallyScroll
        {
            get { return _canVerticallyScroll; }
            set
            {
                if (_canVerticallyScroll != value)
                {
                    _canVerticallyScroll = value;
                    InvalidateMeasure();
                }
            }
        }

        public double ExtentHeight
        {
            get { return _extentSize.Height; }
        }
        public double ExtentWidth
        {
            get { return _extentSize.Width; }
        }
        public double HorizontalOffset
        {
            get { return _horizontalOffset; }
        }

        private bool _canHorizontallyScroll;
        private bool _canVerticallyScroll;
        private double _horizontalOffset;
        private double _verticalOffset;
        private double _horizontalOffsetTarget;
        private double _verticalOffsetTarget;
        private DispatcherTimer _timer;
        private Size _viewportSize;
        private Size _extentSize;
        private Size _oldExtentSize;
        private ScrollViewer _scrollOwner;

        #endregion

        #region IScrollInfo Scroll Methods

        /// <summary>
        /// _lineOffset starts at 32 and grows while the timer keeps ticking with fresh input, so
        /// held-down line scrolling speeds up.
        /// </summary>
        public virtual void LineDown()
        {
            double offset = _verticalOffset + _lineOffset;
            SetVerticalOffset(offset);
        }

        public virtual void LineLeft()
        {
            double offset = _horizontalOffset - _lineOffset;
            SetHorizontalOffset(offset);
        }

        public virtual void LineRight()
        {
            double offset = _horizontalOffset + _lineOffset;
            SetHorizontalOffset(offset);
        }

        public virtual void LineUp()
        {
            double offset = _verticalOffset - _lineOffset;
            SetVerticalOffset(offset);
        }

        /// <summary>
        /// Returns the new start of the view along one axis, moving as little as possible. With a
        /// view of 0–100: a child at 150–180 hits the final return, 180 − 100 = 80, aligning
        /// bottoms. A child at −50 to −20 returns −50, aligning tops. A child inside at 20–80, or
        /// one overlapping both edges, returns 0, so the view does not move. A child taller than
        /// the view, with its top below the view's top, returns its top.
        /// </summary>
        private static double ComputeScrollOffsetWithMinimalScroll(double topView, double bottomView, double topChild, double bottomChild)
        {
            bool case1Or2 = DoubleUtil.LessThan(topChild, topView) && DoubleUtil.LessThan(bottomChild, bottomView);
            bool case2Or3 = DoubleUtil.GreaterThan(bottomChild, bottomView) && DoubleUtil.GreaterThan(topChild, topView);
            bool childHigherThanView = (bottomChild - topChild) > (bottomView - topView);

            if ((case1Or2) && (!childHigherThanView))
            {
                return topChild;
            }

            if (case2Or3 && childHigherThanView)
            {
                return topChild;
            }

            if (!case1Or2 && !case2Or3)
            {
                return topView;
            }

            return bottomChild - (bottomView - topView);
        }

        /// <summary>
        /// Returns Rect.Empty for an empty rectangle, a null visual, this element itself or a
        /// non-descendant. Otherwise it scrolls both axes immediately and returns the part of the
        /// rectangle left visible, in viewport coordinates.
        /// </summary>
        public Rect MakeVisible(Visual visual, Rect rectangle)
        {
            if (rectangle.IsEmpty ||
                visual == null ||
                visual == this ||
                !IsAncestorOf(visual))
            {
                return Rect.Empty;
            }

            // for now compute whether the item is "above", "within" or below the viewport
            // if it's partially in view, then don't scroll.
            // if it's entirely above or peeking over, then show the top.
            // if it's entirely below or peeking over, then show the bottom.
            // Compute this for horizontal and vertical.

            Rect viewport = new Rect(HorizontalOffset, VerticalOffset, ViewportWidth, ViewportHeight);
            Rect newViewport = viewport;

            // Bounds relative to this element, which are viewport coordinates; adding the offsets
            // turns them into extent coordinates.
            Rect bounds = visual.TransformToAncestor(this).TransformBounds(rectangle);
            if (bounds.IsEmpty)
            {
                return Rect.Empty;
            }

            bounds.X += newViewport.X;
            bounds.Y += newViewport.Y;

            double newOffset;

            newOffset = ComputeScrollOffsetWithMinimalScroll(newViewport.Left,
                newViewport.Right,
                bounds.Left,
                bounds.Right);
            // Forces a jump rather than an animation. The flag resets inside each Set call, so it
            // is set again before the vertical call.
            NoSoftScrollOnNextAction = true;
            SetHorizontalOffset(newOffset);
            newViewport.X = newOffset;

            newOffset = ComputeScrollOffsetWithMinimalScroll(newViewport.Top,
                newViewport.Bottom,
                bounds.Top,
                bounds.Bottom);
            NoSoftScrollOnNextAction = true;
            SetVerticalOffset(newOffset);
            newViewport.Y = newOffset;

            // Clips the target to the new viewport, then shifts the remainder back into viewport
            // coordinates.
            bounds.Intersect(newViewport);

            if (!bounds.IsEmpty)
            {
                bounds.X -= newViewport.X;
                bounds.Y -= newViewport.Y;
                return bounds;
            }

            // If this code excuted, this Visual is not visible.
            return Rect.Empty;

        }

        /// <summary>
        /// Moves half a viewport per call, for example 300 for a 600-high viewport. When vertical
        /// scrolling is off, it moves horizontally instead.
        /// </summary>
        public void MouseWheelUp()
        {
            if (CanVerticallyScroll)
            {
                SetVerticalOffset(_verticalOffset - 0.5 * _viewportSize.Height);
            }
            else
            {
                SetHorizontalOffset(_horizontalOffset - 0.5 * _viewportSize.Width);
            }
        }

        public void MouseWheelDown()
        {
            if (CanVerticallyScroll)
            {
                SetVerticalOffset(_verticalOffset + 0.5 * _viewportSize.Height);
            }
            else
            {
                SetHorizontalOffset(_horizontalOffset + 0.5 * _viewportSize.Width);
            }
        }

        public void MouseWheelLeft()
        {
            SetHorizontalOffset(_horizontalOffset - 0.5 * _viewportSize.Width);
        }

        public void MouseWheelRight()
        {
            SetHorizontalOffset(_horizontalOffset + 0.5 * _viewportSize.Width);
        }

        /// <summary>
        /// A full viewport height is never less than the viewport height, so SetVerticalOffset
        /// always jumps for page steps. Horizontal page steps can still animate.
        /// </summary>
        public virtual void PageDown()
        {
            SetVerticalOffset(_verticalOffset + _viewportSize.Height);
        }

        public virtual void PageLeft()
        {
            SetHorizontalOffset(_horizontalOffset - _viewportSize.Width);
        }

        public virtual void PageRight()
        {
            SetHorizontalOffset(_horizontalOffset + _viewportSize.Width);
        }

        public virtual void PageUp()
        {
            SetVerticalOffset(_verticalOffset - _viewportSize.Height);
        }

        public ScrollViewer ScrollOwner
        {
            get { return _scrollOwner; }
            set { _scrollOwner = value; }
        }
        /// <summary>
        /// _isActivelyScrolling tells the next tick that new input arrived, which drives line-step
        /// acceleration. A soft scroll sets only the target and lets the timer move
        /// _horizontalOffset; a hard scroll sets both values and relayouts at once.
        /// </summary>
        public virtual void SetHorizontalOffset(double offset)
        {
            _isActivelyScrolling = true;
            if (ShouldScrollSoftlyOnNextAction)
            {
                _horizontalOffsetTarget = offset;
                CoerceScrollData();
                StartScrollTimer();
            }
            else
            {
                _horizontalOffset = offset;
                _horizontalOffsetTarget = offset;
                CoerceScrollData();
                InvalidateMeasure();
            }
            _noSoftScrollOnNextAction = false;
        }
        /// <summary>
        /// Unlike the horizontal case, animation also requires the move to be shorter than one
        /// viewport height. The target is always updated, so a running timer never pulls back
        /// toward an old value. With a 600-high viewport at offset 0, a target of 400 animates but
        /// 700 jumps.
        /// </summary>
        public virtual void SetVerticalOffset(double offset)
        {
            _isActivelyScrolling = true;
            bool softScroll = ShouldScrollSoftlyOnNextAction &&
                (Math.Abs(_verticalOffset - offset) < _viewportSize.Height);
            _verticalOffsetTarget = offset;
            if (softScroll)
            {
                CoerceScrollData();
                StartScrollTimer();
            }
            else
            {
                _verticalOffset = offset;
                CoerceScrollData();
                InvalidateMeasure();
            }
            _noSoftScrollOnNextAction = false;
        }

        public double VerticalOffset
        {
            get { return _verticalOffset; }
        }
        public double ViewportHeight
        {
            get { return _viewportSize.Height; }
        }
        public double ViewportWidth
        {
            get { return _viewportSize.Width; }
        }

        #endregion

        #region SoftScrolling
        /// <summary>
        /// Current line step, reset to 32 when the timer stops.
        /// </summary>
        private int _lineOffset = _initialLineOffset;
        private TimeSpan _scrollUpdateInterval = TimeSpan.FromMilliseconds(20.0);
        /// <summary>
        /// Grows by 1 per tick that follows input, capped at _maxLineOffset (480).
        /// </summary>
        private int _lineOffsetTickIncrement = 1;
        private int _maxLineOffset = 480;
        private bool _noSoftScrollOnNextAction;
        private const int _initialLineOffset = 32;
        /// <summary>
        /// Set by each Set*Offset call and cleared on every tick.
        /// </summary>
        private bool _isActivelyScrolling;
        /// <summary>
        /// Set from outside; ArrangeOverride rescales offsets while it is true.
        /// </summary>
        private bool _isZooming;
        #endregion

        #region Override Framework Element

        public SoftScrollInfo()
        {
            // The collection's visual parent and logical parent are both this element.
            Children = new UIElementCollection(this, this);
        }

        protected override IEnumerator LogicalChildren
        {
            get
            {
                if (Children != null)
                {
                    return Children.GetEnumerator();
                }
                else
                {
                    return new System.Collections.ArrayList(0).GetEnumerator();
                }
            }
        }
        protected override Visual GetVisualChild(int index)
        {
            if (Children == null)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            else
            {
                return Children[index];
            }
        }
        protected override int VisualChildrenCount
        {
            get
            {
                return Children != null ? Children.Count : 0;
            }
        }
        /// <summary>
        /// Measures the content with unlimited space on scrollable axes, so it reports its full
        /// size; on fixed axes the size is clipped to the constraint. The extent is that size, and
        /// the viewport is the smaller of constraint and extent. For example, an 800×600 constraint
        /// with vertical scrolling only and content wanting 800×2400 gives an 800×2400 extent and
        /// an 800×600 viewport. ScrollOwner is told to refresh its scroll bars.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            Dbg.Traceln(Dbg.Category.Controls, Dbg.Level.Verbose, "SoftScrollInfo", "Enter MeasureOverride()");
            Size measureSize = new Size(constraint.Width, constraint.Height);
            if (_canHorizontallyScroll)
            {
                measureSize.Width = double.PositiveInfinity;
            }
            if (_canVerticallyScroll)
            {
                measureSize.Height = double.PositiveInfinity;
            }
            ContentElement.Measure(measureSize);

            double xSize = ContentElement.DesiredSize.Width;
            double ySize = ContentElement.DesiredSize.Height;
            if (!_canHorizontallyScroll && constraint.Width < xSize)
            {
                xSize = constraint.Width;
            }
            if (!_canVerticallyScroll && constraint.Height < ySize)
            {
                ySize = constraint.Height;
            }

            _extentSize.Width = xSize;
            _extentSize.Height = ySize;

            _viewportSize.Width = Math.Min(constraint.Width, _extentSize.Width);
            _viewportSize.Height = Math.Min(constraint.Height, _extentSize.Height);

            if (ScrollOwner != null)
            {
                ScrollOwner.InvalidateScrollInfo();
            }

            return _viewportSize;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            // set viewport size to the arrange constraint
            _viewportSize = arrangeSize;

            // compute the new offset as a fraction of the extent size.
            if (IsZooming && !_oldExtentSize.IsEmpty)
            {
                // Keeps the viewport centre at the same fraction of the extent. For example,
                // offset 100, viewport width 400, old extent 1000 and new extent 2000 give a
                // centre of 300, which is 0.3 of the extent. That maps to 600, so the new offset
                // is 400. An offset of 0 is left alone.
                if (_extentSize.Width > 0 && _canHorizontallyScroll && _horizontalOffset > 0)
                {
                    _horizontalOffset = ((_horizontalOffset + 0.5 * _viewportSize.Width) / _oldExtentSize.Width * _extentSize.Width) - 0.5 * _viewportSize.Width;
                    _horizontalOffset = Math.Max(0, _horizontalOffset);
                }
                if (_extentSize.Height > 0 && _canVerticallyScroll && _verticalOffset > 0)
                {
                    _verticalOffset = ((_verticalOffset + 0.5 * _viewportSize.Height) / _oldExtentSize.Height * _extentSize.Height) - 0.5 * _viewportSize.Height;
                    _verticalOffset = Math.Max(0, _verticalOffset);
                }
            }
            // Remembered so the next zoomed arrange can compute the ratio.
            _oldExtentSize = _extentSize;

            // Ensure the content doesn't get inordinately repositioned as the
            // result of changing viewport or extent sizes.
            CoerceScrollData();

            // Ensure the extent view is as large as either the arrange size or
            // its desired size.
            Rect arrangeRect = new Rect(arrangeSize);
            // Places the content at the negative offsets and widens the rectangle by the same
            // amount, so its far edge still meets the viewport edge.
            arrangeRect.X = -_horizontalOffset;
            arrangeRect.Y = -_verticalOffset;
            arrangeRect.Width += _horizontalOffset;
            arrangeRect.Height += _verticalOffset;
            ContentElement.Arrange(arrangeRect);
            return arrangeSize;
        }
        #endregion

        #region Scroll Helpers
        /// <summary>
        /// Created lazily at Send priority with a 20 ms interval. Start is called only when the
        /// timer is stopped, so repeated scroll input does not restart it.
        /// </summary>
        private void StartScrollTimer()
        {
            if (_timer == null)
            {
                _timer = new DispatcherTimer(DispatcherPriority.Send);
                _timer.Tick += new EventHandler(OnTimerTick);
                _timer.Interval = _scrollUpdateInterval;
            }
            if (!_timer.IsEnabled)
            {
                _timer.Start();

            }
        }
        private void StopScrollTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
            }
        }
        /// <summary>
        /// Each axis moves only while at least one pixel remains, so any final sub-pixel gap stays
        /// unclosed.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            // soft scroll each offset
            double xOffsetDelta = _horizontalOffsetTarget - _horizontalOffset;
            double yOffsetDelta = _verticalOffsetTarget - _verticalOffset;
            bool scrolling = false;

            // vertical
            if (Math.Abs(yOffsetDelta) >= 1.0)
            {
                _verticalOffset += MapScrollOffset(yOffsetDelta);
                scrolling = true;
            }
            // horizontal
            if (Math.Abs(xOffsetDelta) >= 1.0)
            {
                _horizontalOffset += MapScrollOffset(xOffsetDelta);
                scrolling = true;
            }
            if (scrolling)
            {
                if (_isActivelyScrolling)
                {
                    _lineOffset += _lineOffsetTickIncrement;
                    _lineOffset = Math.Min(_maxLineOffset, _lineOffset);
                }
                InvalidateMeasure();
            }
            else
            {
                // Both axes have settled, so the line step returns to its initial 32.
                _timer.Stop();
                _lineOffset = _initialLineOffset;
            }

            _isActivelyScrolling = false;
            SetValue(IsScrollingProperty, scrolling);
        }
        /// <summary>
        /// Per-tick step for a remaining distance. Beyond 100 pixels it takes a quarter of the
        /// distance. From 1 to 100 pixels it follows 3·e^(d/30) − 2, which gives about 6.2 at d =
        /// 30 and 58.3 at d = 90. The −2 is not sign-adjusted, so a distance of −30 steps about
        /// −10.2.
        /// </summary>
        private double MapScrollOffset(double offset)
        {
            double absOffset = Math.Abs(offset);
            double sign = Math.Sign(offset);
            if (absOffset > 100.0)
            {
                return offset / 4.0;
            }
            else if (absOffset < 1.0)
            {
                return offset;
            }
            return (sign * 3.0 * Math.Exp(absOffset / 30 ) - 2.0);
        }

        /// <summary>
        /// Quadratic alternative to MapScrollOffset that returns the distance itself at both 2 and
        /// 2000 pixels. Outside that range the distance passes through unchanged.
        /// </summary>
        private double MapScrollOffsetQuadratic(double offset)
        {
            double absOffset = Math.Abs(offset);
            double sign = Math.Sign(offset);
            // only kick in (by default) if it's between 2 & 2000 pixels
            if (absOffset < 2 || absOffset > 2000)
            {
                return offset;
            }
            return (sign * (0.0004995004995004995 * (absOffset * absOffset - 4) + 2.0));
        }

        /// <summary>
        /// Clamps viewport sizes to be non-negative, and offsets and targets to 0 through extent
        /// minus viewport. With a 2400 extent and a 600 viewport, a target of 2000 becomes 1800. An
        /// extent smaller than the viewport forces 0.
        /// </summary>
        private void CoerceScrollData()
        {
            _viewportSize.Width = Math.Max(0, _viewportSize.Width);
            _viewportSize.Height = Math.Max(0, _viewportSize.Height);

            _horizontalOffset = Math.Max(0, Math.Min(_extentSize.Width - _viewportSize.Width, _horizontalOffset));
            _verticalOffset = Math.Max(0, Math.Min(_extentSize.Height - _viewportSize.Height, _verticalOffset));

            _horizontalOffsetTarget = Math.Max(0, Math.Min(_extentSize.Width - _viewportSize.Width, _horizontalOffsetTarget));
            _verticalOffsetTarget = Math.Max(0, Math.Min(_extentSize.Height - _viewportSize.Height, _verticalOffsetTarget));
        }
        #endregion
        /// <summary>
        /// Layout uses this without a null check, so a first child that is a FrameworkElement must
        /// exist before measure or arrange.
        /// </summary>
        protected FrameworkElement ContentElement
        {
            get { return Children[0] as FrameworkElement; }
        }
    }
}
