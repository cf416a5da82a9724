/*
 * Places a template thumb inside a field and keeps a normalized Position point, with each axis in
 * 0..1, in step with where the thumb sits. The field is the thumb's parent element, or the control
 * itself when there is no such parent. ArrangeOverride turns Position into a pixel offset inside
 * the field's padded area. A drag turns the thumb's new pixel offset back into Position, which
 * coercion clamps and, in stereo mode, pins Y to 0. Changes to Position, IsStereoMode and
 * IsSelected request a new arrange, so each drag step moves the thumb through ArrangeOverride,
 * while drag start and end toggle IsDragging and raise the start/stop events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF.Controls.AudioControls
{
    [TemplatePart(Name = "PART_Thumb", Type = typeof(Thumb))]
    public partial class MiniSurroundControl : Control
    {
        private Thumb _thumb;

        /// <summary>
        /// The setter moves the three drag handlers from the old thumb to the new one, so applying
        /// a template again neither leaves handlers on a discarded thumb nor attaches them twice.
        /// </summary>
        private Thumb Thumb
        {
            get { return _thumb; }
            set
            {
                if (_thumb != null)
                {
                    _thumb.DragDelta -= OnThumbDragDelta;
                    _thumb.DragStarted -= OnThumbDragStarted;
                    _thumb.DragCompleted -= OnThumbDragCompleted;
                }
                _thumb = value;
                if (_thumb != null)
                {
                    _thumb.DragDelta += OnThumbDragDelta;
                    _thumb.DragStarted += OnThumbDragStarted;
                    _thumb.DragCompleted += OnThumbDragCompleted;
                }
            }
        }

        #region IsEnabledThumb Dependency Property
        public static readonly DependencyProperty IsEnabledThumbProperty =
            DependencyProperty.Register("IsEnabledThumb", typeof(bool), typeof(MiniSurroundControl), new FrameworkPropertyMetadata(true));

        public bool IsEnabledThumb
        {
            get { return (bool)GetValue(IsEnabledThumbProperty); }
            set { SetValue(IsEnabledThumbProperty, value); }
        }
        #endregion

        #region IsSelected Dependency Property
        public static readonly DependencyProperty IsSelectedProperty =
            DependencyProperty.Register("IsSelected", typeof(bool), typeof(MiniSurroundControl), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange));

        public bool IsSelected
        {
            get { return (bool) GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }
        #endregion
        
        /// <summary>
        /// Null when there is no thumb or its parent is not a FrameworkElement; callers then fall
        /// back to the control itself via "Field ?? this".
        /// </summary>
        private FrameworkElement Field
        {
            get { return (Thumb != null) ? Thumb.Parent as FrameworkElement : null; }
        }

        /// <summary>
        /// The padded inner area at the current actual size; it is Rect.Empty when the padding is
        /// larger than the field.
        /// </summary>
        protected Rect ThumbFieldRect
        {
            get { return GetInnerFieldRect(new Size(ActualWidth, ActualHeight)); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            Thumb = GetTemplateChild("PART_Thumb") as Thumb;
            if (Thumb != null)
            {
                // One-way binding, so IsEnabledThumb can disable dragging while the control itself
                // stays enabled.
                Thumb.SetBinding(IsEnabledProperty, new Binding("IsEnabledThumb") { Source = this, Mode = BindingMode.OneWay });
            }
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            var result = base.ArrangeOverride(arrangeBounds);

            var innerFieldRect = GetInnerFieldRect(arrangeBounds);
            // Rect.Empty means the padding swallowed the whole field, leaving no room to place the
            // thumb.
            if (Thumb != null && innerFieldRect != Rect.Empty)
            {
                // Example: a 100x60 field with padding 10 on each side and a 20x20 thumb gives an
                // 80x40 inner area; Position (0.5, 0.5) maps to (30, 10), and adding the padding
                // places the thumb at (40, 20).
                var thumbLocation = PositionToFieldThumbLocation(Position, innerFieldRect.Size, Thumb.DesiredSize);
                var fieldPadding = GetPadding(Field ?? ((FrameworkElement)this));
                thumbLocation.Offset(fieldPadding.Left, fieldPadding.Top);
                Thumb.Arrange(new Rect(thumbLocation, Thumb.DesiredSize));
            }

            return result;
        }

        /// <summary>
        /// When a Field exists, its own offset and actual size are used and arrangeBounds is
        /// ignored; otherwise the control's bounds at the origin are used. The owner's padding is
        /// then subtracted on all four sides.
        /// </summary>
        protected Rect GetInnerFieldRect(Size arrangeBounds)
        {
            var fieldOwner = Field ?? ((FrameworkElement)this);
            var fieldPadding = GetPadding(fieldOwner);

            var fieldRect = (Field != null) ? 
                new Rect(Field.TranslatePoint(new Point(0, 0), this), new Size(Field.ActualWidth, Field.ActualHeight)) :
                new Rect(arrangeBounds);

            var resultWidth = fieldRect.Width - fieldPadding.Left - fieldPadding.Right;
            var resultHeight = fieldRect.Height - fieldPadding.Top - fieldPadding.Bottom;

            if (resultWidth < 0 || resultHeight < 0)
            {
                return Rect.Empty;
            }

            return new Rect(fieldRect.Left + fieldPadding.Left,
                fieldRect.Top + fieldPadding.Top, resultWidth, resultHeight);
        }

        /// <summary>
        /// Only Control and Border expose Padding here; a null element or any other element type
        /// counts as zero padding.
        /// </summary>
        private Thickness GetPadding(FrameworkElement element)
        {
            if (element == null) { return new Thickness(); }

            var control = element as Control;
            if (control != null)
            {
                return control.Padding;
            }

            var border = element as Border;
            if (border != null)
            {
                return border.Padding;
            }
            
            return new Thickness();
        }

        /// <summary>
        /// Inverse of PositionToFieldThumbLocation: the offset is divided by the travel range,
        /// which is the field size minus the thumb size. Example: x = 30 in an 80-wide field with a
        /// 20-wide thumb gives 30/60 = 0.5. A zero range yields 0 instead of dividing by zero, and
        /// results outside 0..1 are clamped later by Position coercion.
        /// </summary>
        private Point FieldThumbLocationToPosition(Point thumbLocation, Size thumbFieldSize, Size thumbSize)
        {
            Point position = new Point();

            var xdenomenator = thumbFieldSize.Width - thumbSize.Width;
            position.X = xdenomenator == 0 ? 0 : thumbLocation.X/xdenomenator;

            var ydenomenator = thumbFieldSize.Height - thumbSize.Height;
            position.Y = (IsStereoMode || ydenomenator == 0) ? 0 : thumbLocation.Y/ydenomenator;

            return position;
        }

        /// <summary>
        /// In stereo mode the stored Y is ignored and VerticalContentAlignment picks the row: Top
        /// and Stretch give 0, Center 0.5, Bottom 1. Point is a struct, so only the local copy
        /// changes, not Position.
        /// </summary>
        private Point PositionToFieldThumbLocation(Point position, Size thumbFieldSize, Size thumbSize)
        {
            if (IsStereoMode)
            {
                switch (VerticalContentAlignment)
                {
                    case VerticalAlignment.Top:
                    case VerticalAlignment.Stretch:
                        position.Y = 0;
                        break;

                    case VerticalAlignment.Center:
                        position.Y = 0.5;
                        break;

                    case VerticalAlignment.Bottom:
                        position.Y = 1;
                        break;
                }
            }

            return new Point
            {
                X = position.X*(thumbFieldSize.Width - thumbSize.Width),
                Y = position.Y*(thumbFieldSize.Height - thumbSize.Height),
            };
        }

        /// <summary>
        /// Clamps to [0, 1]; for example 1.3 becomes 1 and -0.2 becomes 0.
        /// </summary>
        protected static double CoerceToNormalRange(double value)
        {
            return Math.Max(0, Math.Min(1, value));
        }

        #region Circular Thumb Position Properties

        public event System.Action SliderValueStartChanging;
        public event System.Action SliderValueStopChanging;

        /// <summary>
        /// Raised from the thumb's DragStarted handler after IsDragging is set.
        /// </summary>
        protected virtual void SliderValueStartChangingInvoke()
        {
            if (SliderValueStartChanging != null)
            {
                SliderValueStartChanging();
            }
        }

        /// <summary>
        /// Raised from the thumb's DragCompleted handler after IsDragging is cleared.
        /// </summary>
        protected virtual void SliderValueStopChangingInvoke()
        {
            if (SliderValueStopChanging != null)
            {
                SliderValueStopChanging();
            }
        }

        private void OnThumbDragDelta(object sender, DragDeltaEventArgs e)
        {
            OnThumbDragDelta(e);
        }
        private void OnThumbDragStarted(object sender, DragStartedEventArgs e)
        {
            IsDragging = true;
            SliderValueStartChangingInvoke();
        }
        private void OnThumbDragCompleted(object sender, DragCompletedEventArgs e)
        {
            IsDragging = false;
            SliderValueStopChangingInvoke();
        }

        /// <summary>
        /// Rebuilds Position from the thumb's current pixel offset plus the drag change, using the
        /// same padded coordinates that ArrangeOverride uses.
        /// </summary>
        protected virtual void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            if (Thumb != null)
            {
                var thumbLocation = Thumb.TranslatePoint(new Point(0, 0), Field ?? this);
                var fieldPadding = GetPadding(Field ?? ((FrameworkElement)this));
                // Subtracts the padding so the offset is measured from the inner area, matching
                // what FieldThumbLocationToPosition expects.
                thumbLocation.Offset(-fieldPadding.Left, -fieldPadding.Top);
                // When vertical shift is not allowed, the vertical drag change is dropped and only
                // X moves.
                if (!IsVerticalShiftAllowed)
                {
                    thumbLocation.Offset(e.HorizontalChange, 0);
                }
                else
                {
                    thumbLocation.Offset(e.HorizontalChange, e.VerticalChange);
                }

                // Setting Position triggers coercion and, through AffectsArrange, a new arrange
                // that moves the thumb. Marking the event handled stops the drag delta from
                // routing further.
                Position = FieldThumbLocationToPosition(thumbLocation, ThumbFieldRect.Size, Thumb.RenderSize);
                e.Handled = true;
            }
        }
        #endregion //Circular Thumb Position Properties

        #region IsDragging Dependency Property
        public static readonly DependencyProperty IsDraggingProperty =
            DependencyProperty.Register("IsDragging", typeof(bool), typeof(MiniSurroundControl), new FrameworkPropertyMetadata(false));

        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            set { SetValue(IsDraggingProperty, value); }
        }
        #endregion //IsDragging Dependency Property
        
        #region Position Dependency Property
        /// <summary>
        /// Defaults to the centre (0.5, 0.5); the coerce callback keeps both axes in range.
        /// </summary>
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(Point), typeof(MiniSurroundControl),
            new FrameworkPropertyMetadata(new Point(0.5, 0.5), FrameworkPropertyMetadataOptions.AffectsArrange, OnPositionChanged, CoercePositionValue));

        public Point Position
        {
            get { return (Point)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        private static void OnPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MiniSurroundControl)d).OnPositionChanged(e);
        }

        protected virtual void OnPositionChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Clamps X to 0..1; Y is clamped the same way, or forced to 0 while IsStereoMode is true.
        /// </summary>
        private static object CoercePositionValue(DependencyObject d, object value)
        {
            MiniSurroundControl thisControl = (MiniSurroundControl)d;
            Point position = (Point)value;

            return new Point
            {
                X = CoerceToNormalRange(position.X),
                Y = (thisControl.IsStereoMode) ? 0 : CoerceToNormalRange(position.Y)
            };
        }
        #endregion //Position Dependency Property

        #region IsStereoMode Dependency Property
        public static readonly DependencyProperty IsStereoModeProperty =
            DependencyProperty.Register("IsStereoMode", typeof(bool), typeof(MiniSurroundControl), 
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.AffectsArrange, OnIsStereoModeChanged, CoerceIsStereoModeValue));

        public bool IsStereoMode
        {
            get { return (bool)GetValue(IsStereoModeProperty); }
            set { SetValue(IsStereoModeProperty, value); }
        }

        private static void OnIsStereoModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((MiniSurroundControl)d).OnIsStereoModeChanged(e);
        }

        protected virtual void OnIsStereoModeChanged(DependencyPropertyChangedEventArgs e)
        {
        }

        private static object CoerceIsStereoModeValue(DependencyObject d, object value)
        {
            return ((MiniSurroundControl) d).CoerceIsStereoModeValue((bool) value);
        }
        
        /// <summary>
        /// Virtual hook for derived controls to veto or adjust stereo mode; the base version
        /// accepts the value unchanged.
        /// </summary>
        protected virtual bool CoerceIsStereoModeValue(bool value)
        {
            return value;
        }
        #endregion //IsStereoMode Dependency Property

        #region IsVerticalShiftAllowed Dependency Property
        /// <summary>
        /// Defaults to true; when false, drags move the thumb only horizontally.
        /// </summary>
        public static readonly DependencyProperty IsVerticalShiftAllowedProperty =
            DependencyProperty.Register("IsVerticalShiftAllowed", typeof(bool), typeof(MiniSurroundControl), new FrameworkPropertyMetadata(true, (d, e) => ((MiniSurroundControl)d).OnIsVerticalShiftAllowedChanged(e)));

        public bool IsVerticalShiftAllowed
        {
            get { return (bool)GetValue(IsVerticalShiftAllowedProperty); }
            set { SetValue(IsVerticalShiftAllowedProperty, value); }
        }

        protected virtual void OnIsVerticalShiftAllowedChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion
    }
}
