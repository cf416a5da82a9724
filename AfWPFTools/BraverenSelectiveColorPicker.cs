/*
 * Edits a list of selective-color hue ranges stored as a flat byte array. SelectiveColorHelper
 * converts between that array, held in a ValuePropertyBinary, and an ObservableCollection of
 * SelectiveColorItem, each holding a hue angle, a tolerance in degrees and an RGB color.
 * BraverenSelectiveColorPicker reloads the collection whenever Value is replaced and shows each
 * item as a BraverenSelectiveColorPickerItem on a Canvas. The item control places itself from hue
 * and tolerance and changes them as its handles are dragged. The picker writes the collection back
 * into Value on removal or on a Move-tool mouse release.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Both methods share one byte layout: a 4-byte count, then count pairs of 4-byte unsigned
    /// values, hue then tolerance, each in the machine's native byte order as Buffer.BlockCopy
    /// copies it. Two items therefore take 4 + 2 * 8 = 20 bytes.
    /// </summary>
    public class SelectiveColorHelper
    {
        /// <summary>
        /// ValuePropertyBinary -> SelectiveColorItem{List}
        /// </summary>
        public static void ValuePropertyBinaryToSelectiveColorItemList(ValuePropertyBinary value, ObservableCollection<SelectiveColorItem> list)
        {
            const int SIZE_INT = 4;
            const int SIZE_2INT = 8;
            // The target list is emptied first, so missing or malformed input leaves it empty
            // rather than holding stale items.
            list.Clear();

            // The loop body runs at most once. A null value skips it, and each break is an early
            // exit for a null or too short array or for an array whose length does not match its
            // count.
            while (value != null)
            {
                if (value.Value == null || value.Value.Length < SIZE_INT)
                {
                    break;
                }

                uint[] cnt = new uint[1];
                Buffer.BlockCopy(value.Value, 0, cnt, 0, SIZE_INT);

                // The whole array is rejected unless its length is exactly 4 plus 8 per item. A
                // count of 3 with 20 bytes, or any trailing bytes, loads nothing.
                if ((SIZE_INT + cnt[0] * SIZE_2INT) != value.Value.Length)
                {
                    break;
                }

                uint[] ht = new uint[2];
                for (int i = 0; i < cnt[0]; ++i)
                {
                    Buffer.BlockCopy(value.Value, SIZE_INT + i * SIZE_2INT, ht, 0, SIZE_2INT);
                    // ht[0] is a uint passed as the double angle, so the two-argument constructor
                    // runs SetColor and the RGB channels are recomputed from the stored hue.
                    list.Add(new SelectiveColorItem(ht[0], ht[1]));
                }
                break;
            }
        }

        /// <summary>
        /// SelectiveColorItem{List} -> byte[]
        /// </summary>
        public static byte[] SelectiveColorItemListToByteArray(ObservableCollection<SelectiveColorItem> list)
        {
            const int SIZE_INT = 4;
            const int SIZE_2INT = 8;

            byte[] bytes = new byte[SIZE_INT + list.Count * SIZE_2INT];
            // The count is written from an int, while the reader takes it as a uint. Both are four
            // bytes, so the count round-trips unchanged.
            Buffer.BlockCopy(new int[] { list.Count }, 0, bytes, 0, SIZE_INT);

            uint[] ht = new uint[2];
            for (int i = 0; i < list.Count; ++i)
            {
                // Hue is a double and is rounded to a whole degree here, with midpoints going to
                // the even number as Convert.ToUInt32 does. So 120.5 is stored as 120, and a hue
                // dragged to a fraction comes back whole after a reload.
                ht[0] = Convert.ToUInt32(list[i].Hue);
                ht[1] = list[i].Tolerance;
                Buffer.BlockCopy(ht, 0, bytes, SIZE_INT + i * SIZE_2INT, SIZE_2INT);
            }
            return bytes;
        }
    }

    /// <summary>
    /// A hue range: Hue in degrees, Tolerance as the full width of the range in degrees, and an RGB
    /// color. The two constructors differ in which value they start from. One computes the color
    /// from a hue, and the other computes the hue from a color through the native library.
    /// </summary>
    public class SelectiveColorItem
    {
        /// <summary>
        /// Native hue conversion in GraphCalculate.dll, given the three channels and the Bit value.
        /// Its integer result becomes Hue, so hues from this path are whole numbers.
        /// </summary>
        [DllImport("GraphCalculate.dll", EntryPoint = "GraphCalculate_SelectiveColor_RGBConvertToHue", CharSet = CharSet.Unicode)]
        public static extern Int32 GraphCalculate_SelectiveColor_RGBConvertToHue(
                Int32 R, Int32 G, Int32 B, Int32 bit);

        private uint _maxColor = Convert.ToUInt32(255);
        private uint _bit = Convert.ToUInt32(8);

        public SelectiveColorItem(double angle, uint t)
        {
            SetColor(angle);
            this.Tolerance = t;
        }

        public SelectiveColorItem(uint r, uint g, uint b, uint t)
        {
            SelectiveColor_R = r;
            SelectiveColor_G = g;
            SelectiveColor_B = b;
            this.Tolerance = t;
            // Bit is still its initializer value 8 here, since nothing can set it before the
            // constructor body runs. Setting Bit later does not recompute Hue.
            this.Hue = GetHueAngle();
        }

        public double Hue { get; private set; }

        public Brush SelectiveBrush
        {
            // A new SolidColorBrush is built on every read.
            get { return new SolidColorBrush(SelectiveColor); }
        }

        public Color SelectiveColor
        {
            get
            {
                // Convert.ToByte throws OverflowException for a channel above 255. SetColor never
                // produces such a channel, but the RGB constructor stores whatever it is given.
                return Color.FromArgb(255, Convert.ToByte(SelectiveColor_R), Convert.ToByte(SelectiveColor_G), Convert.ToByte(SelectiveColor_B));
            }
        }

        public uint SelectiveColor_R { get; private set; }
        public uint SelectiveColor_G { get; private set; }
        public uint SelectiveColor_B { get; private set; }

        public uint Tolerance { get; set; }

        public uint Bit
        {
            get { return _bit; }
            set { _bit = value; }
        }

        private double GetHueAngle()
        {
            return GraphCalculate_SelectiveColor_RGBConvertToHue(
                Convert.ToInt32(SelectiveColor_R),
                Convert.ToInt32(SelectiveColor_G),
                Convert.ToInt32(SelectiveColor_B),
                Convert.ToInt32(this.Bit));
        }

        /// <summary>
        /// Converts a hue to RGB with chroma c fixed at 1 and offset m at 0, so one channel is 255,
        /// one is 0 and the third lies between. Hue keeps the value passed in, before the reduction
        /// below, so SetColor(420) stores 420 but takes its color from 60.
        /// </summary>
        public void SetColor(double h)
        {
            this.Hue = h;

            // Only values above 360 are reduced. 360 itself stays and falls into sextant 6, which
            // the default case treats like 0, giving pure red.
            while (h > 360)
                h -= 360;

            double c = 1;
            double x;
            double m = 0;

            // i is the 60-degree sextant of the hue, 0 to 5 for hues below 360, and it selects the
            // channel order in the switch.
            int i = Convert.ToInt32(Math.Floor(h / 60));

            // Hues in the last sextant are shifted to just below zero, so the fraction computed
            // next lands in the same range as in the other odd sextants.
            if (300 <= h)
                h -= 360;

            h = h / 60;
            // After this step h lies in [0, 1) for even sextants and in [-1, 0) for odd ones. So x
            // below rises from 0 to 1 across an even sextant and falls from 1 to 0 across an odd
            // one. For 90 degrees: i = 1, h = 1.5 - 2 = -0.5, and x = 0.5.
            h -= 2 * (float)Math.Floor(((i + 1) % 6) / 2.0);

            if (i % 2 == 0)
                x = h * (c - m) + m;
            else
                x = m - h * (c - m);

            // Channel levels are scaled to 0..255. x = 0.5 gives Convert.ToUInt32(127.5) = 128,
            // because the midpoint rounds to even, so 90 degrees becomes R 128, G 255, B 0.
            uint fmc = Convert.ToUInt32(c * _maxColor);
            uint fmx = Convert.ToUInt32(x * _maxColor);
            uint fmn = Convert.ToUInt32(m * _maxColor);
            // Each case places the maximum, the varying value and zero for its sextant. Case 1 is
            // yellow toward green, 2 green toward cyan, 3 cyan toward blue, 4 blue toward magenta
            // and 5 magenta toward red. The default covers 0 and 360, red toward yellow.
            switch (i)
            {
                case 1:
                    this.SelectiveColor_R = fmx;
                    this.SelectiveColor_G = fmc;
                    this.SelectiveColor_B = fmn;
                    break;
                case 2:
                    this.SelectiveColor_R = fmn;
                    this.SelectiveColor_G = fmc;
                    this.SelectiveColor_B = fmx;
                    break;
                case 3:
                    this.SelectiveColor_R = fmn;
                    this.SelectiveColor_G = fmx;
                    this.SelectiveColor_B = fmc;
                    break;
                case 4:
                    this.SelectiveColor_R = fmx;
                    this.SelectiveColor_G = fmn;
                    this.SelectiveColor_B = fmc;
                    break;
                case 5:
                    this.SelectiveColor_R = fmc;
                    this.SelectiveColor_G = fmn;
                    this.SelectiveColor_B = fmx;
                    break;
                default:
                    this.SelectiveColor_R = fmc;
                    this.SelectiveColor_G = fmx;
                    this.SelectiveColor_B = fmn;
                    break;
            }
        }
    }

    /// <summary>
    /// Visual for one SelectiveColorItem, which is its DataContext, inside the picker's Canvas
    /// panel. It sizes and places itself from the item and draws a bracket spanning the tolerance.
    /// When the picker's tool is Move, its top handle moves the hue and its bottom-left and
    /// bottom-right handles change the tolerance.
    /// </summary>
    public class BraverenSelectiveColorPickerItem : UserControl
    {
        private enum DragType
        {
            None,
            Top,
            Left,
            Right,
        }
        public BraverenSelectiveColorPickerItem()
        {
            this.DataContextChanged += OnDataContextChanged;
            this.Loaded += OnLoaded;
            this.MouseMove += OnMouseMove;
            this.MouseLeftButtonDown += OnMouseLeftButtonDown;
            this.MouseLeftButtonUp += OnMouseLeftButtonUp;
            this.MouseLeave += OnMouseLeave;
        }

        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            InitPlace();
        }

        protected void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            InitPlace();
        }

        /// <summary>
        /// Runs on Loaded and on DataContextChanged because either can come first. Until the
        /// control is in the Canvas and has its ContentPresenter and item, it returns without
        /// changes.
        /// </summary>
        private void InitPlace()
        {
            var item = this.DataContext as SelectiveColorItem;
            var canvas = VisualTree.FindParent<Canvas>(this);
            var presenter = this.TemplatedParent as ContentPresenter;

            if (item == null || canvas == null || presenter == null)
            {
                return;
            }

            var hue = item.Hue;

            while (hue > 360)
                hue -= 360;

            // x and w make the inner span between the two bottom handles cover hue ± Tolerance / 2
            // in canvas pixels, with bottomMarkHalfWidth of extra room on each side for the
            // handles. For a canvas 360 wide, hue 90 and tolerance 40: x = 70 - 5 = 65 and w = 40
            // + 10 = 50, so the center line sits at 90.
            var x = canvas.Width * (hue - Convert.ToDouble(item.Tolerance) / 2) / 360 - bottomMarkHalfWidth;
            var w = canvas.Width * Convert.ToDouble(item.Tolerance) / 360 + 2 * (bottomMarkHalfWidth);

            this.Height = canvas.Height;
            this.Width = w;

            // Canvas.Left is set on the ContentPresenter that the ItemsControl wraps around this
            // control, since that presenter, not this control, is the Canvas child.
            Canvas.SetLeft(presenter, x);
        }

        // Item additornal graphics
        private double topBottomMargin = 9;
        private double topMarkHalfWidth = 10;
        private double topMarkHeight = 9;
        private double bottomMarkHalfWidth = 5;
        private double bottomarkHeight = 9;
        /// <summary>
        /// Draws in control coordinates: top and bottom lines inset by topBottomMargin, and
        /// vertical lines at both handle centers and at the middle. The handles are filled
        /// triangles: the top one points down at the middle above the top line, and the bottom ones
        /// point up at each end below the bottom line.
        /// </summary>
        protected override void OnRender(DrawingContext drawingContext)
        {
            double w = this.ActualWidth / 2;
            // Brushes come from application resources keyed by hover state, and FindResource
            // throws if either key is missing. The hover color only appears because the mouse
            // handlers call InvalidateVisual.
            Brush b = this.IsMouseOver ? (Application.Current.FindResource("Skin05_TextColor_Hover") as Brush) : (Application.Current.FindResource("Skin05_TextColor_Normal") as Brush);

            PathGeometry topMark = new PathGeometry();
            var topPathFigure = new PathFigure();
            topPathFigure.StartPoint = new Point(w, topBottomMargin);
            // The triangle segments are not stroked; each shape is filled through DrawGeometry
            // with no pen.
            topPathFigure.Segments.Add(new LineSegment(new Point(w + topMarkHalfWidth, topBottomMargin - topMarkHeight), false));
            topPathFigure.Segments.Add(new LineSegment(new Point(w - topMarkHalfWidth, topBottomMargin - topMarkHeight), false));
            topMark.Figures.Add(topPathFigure);
            topMark.Freeze();

            PathGeometry leftMark = new PathGeometry();
            var leftMarkFigure = new PathFigure();
            leftMarkFigure.StartPoint = new Point(bottomMarkHalfWidth, this.ActualHeight - topBottomMargin);
            leftMarkFigure.Segments.Add(new LineSegment(new Point(bottomMarkHalfWidth + bottomMarkHalfWidth, this.ActualHeight - topBottomMargin + bottomarkHeight), false));
            leftMarkFigure.Segments.Add(new LineSegment(new Point(bottomMarkHalfWidth - bottomMarkHalfWidth, this.ActualHeight - topBottomMargin + bottomarkHeight), false));
            leftMark.Figures.Add(leftMarkFigure);
            leftMark.Freeze();

            PathGeometry rightMark = new PathGeometry();
            var rightMarkFigure = new PathFigure();
            rightMarkFigure.StartPoint = new Point(this.ActualWidth - bottomMarkHalfWidth, this.ActualHeight - topBottomMargin);
            rightMarkFigure.Segments.Add(new LineSegment(new Point(this.ActualWidth, this.ActualHeight - topBottomMargin + bottomarkHeight), false));
            rightMarkFigure.Segments.Add(new LineSegment(new Point(this.ActualWidth - bottomMarkHalfWidth - bottomMarkHalfWidth, this.ActualHeight - topBottomMargin + bottomarkHeight), false));
            rightMark.Figures.Add(rightMarkFigure);
            rightMark.Freeze();

            Pen p = new Pen(b, 2);
            drawingContext.DrawLine(p, new Point(bottomMarkHalfWidth, topBottomMargin), new Point(this.ActualWidth - bottomMarkHalfWidth, topBottomMargin));
            drawingContext.DrawLine(p, new Point(bottomMarkHalfWidth, this.ActualHeight - topBottomMargin), new Point(this.ActualWidth - bottomMarkHalfWidth, this.ActualHeight - topBottomMargin));
            drawingContext.DrawLine(p, new Point(bottomMarkHalfWidth, topBottomMargin), new Point(bottomMarkHalfWidth, this.ActualHeight - topBottomMargin));
            drawingContext.DrawLine(p, new Point(w, topBottomMargin), new Point(w, this.ActualHeight - topBottomMargin));
            drawingContext.DrawLine(p, new Point(this.ActualWidth - bottomMarkHalfWidth, topBottomMargin), new Point(this.ActualWidth - bottomMarkHalfWidth, this.ActualHeight - topBottomMargin));

            drawingContext.DrawGeometry(b, null, topMark);
            drawingContext.DrawGeometry(b, null, leftMark);
            drawingContext.DrawGeometry(b, null, rightMark);

            // A fill with alpha 1 over the whole bounds makes every point of the control
            // hit-testable, so clicks between the lines still reach the mouse handlers.
            drawingContext.DrawRectangle(new SolidColorBrush(Color.FromArgb(1, 255, 255, 255)), null, new Rect(0, 0, this.ActualWidth, this.ActualHeight));
        }

        private DragType _dragType;
        private Point _lastPt;

        /// <summary>
        /// Starts a drag only with the picker's Move tool. The handle hit boxes match the triangles
        /// drawn in OnRender and are tested top, then left, then right, so a later match wins. At
        /// tolerance 0 the control is 10 wide, both bottom boxes cover the same pixels, and Right
        /// is chosen.
        /// </summary>
        public void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The press is marked handled even when no drag starts, so it goes no further up the
            // tree.
            e.Handled = true;

            var canvas = VisualTree.FindParent<Canvas>(this);
            var parent = VisualTree.FindParent<BraverenSelectiveColorPicker>(this);

            if (parent == null || parent.CurTool != BraverenSelectiveColorPicker.EditTool.Move || canvas == null)
            {
                return;
            }

            _dragType = DragType.None;

            var w = this.ActualWidth / 2;
            var pt = e.GetPosition(this);
            if (pt.X >= w - topMarkHalfWidth && pt.X < w + topMarkHalfWidth &&
                pt.Y >= topBottomMargin - topMarkHeight && pt.Y < topBottomMargin)
            {
                _dragType = DragType.Top;
            }

            if (pt.X >= 0 && pt.X < 2 * bottomMarkHalfWidth &&
                pt.Y >= this.ActualHeight - topBottomMargin &&
                pt.Y < this.ActualHeight - topBottomMargin + bottomarkHeight)
            {
                _dragType = DragType.Left;
            }

            if (pt.X >= this.ActualWidth - 2 * bottomMarkHalfWidth && pt.X < this.ActualWidth &&
                pt.Y >= this.ActualHeight - topBottomMargin &&
                pt.Y < this.ActualHeight - topBottomMargin + bottomarkHeight)
            {
                _dragType = DragType.Right;
            }

            if (_dragType != DragType.None)
            {
                // Capture keeps move and release events coming to this control when the pointer
                // leaves it mid-drag. No capture is taken for a press outside the handles.
                this.CaptureMouse();
            }

            // The start point is taken in canvas coordinates, because DealMouseMove measures
            // deltas there. This control's own coordinates shift as InitPlace moves it.
            _lastPt = e.GetPosition(canvas);
        }

        /// <summary>
        /// With the Remove tool a plain click removes the item, since the press never starts a drag
        /// in that mode; otherwise the last pointer position is applied. The event is left
        /// unhandled, so it bubbles to the picker, which stores the collection.
        /// </summary>
        public void OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var parent = VisualTree.FindParent<BraverenSelectiveColorPicker>(this);
            if (parent.CurTool == BraverenSelectiveColorPicker.EditTool.Remove)
            {
                parent.RemoveColorItem(this.DataContext as SelectiveColorItem);
            }
            else
            {
                DealMouseMove(e, true);
            }
            this.InvalidateVisual();

            this.ReleaseMouseCapture();
            // Resetting here ends the drag, so later moves without a pressed button change
            // nothing.
            _dragType = DragType.None;
        }

        public void OnMouseLeave(object sender, MouseEventArgs e)
        {
            this.InvalidateVisual();
        }

        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            DealMouseMove(e);
            this.InvalidateVisual();
        }

        /// <summary>
        /// Applies the pointer movement since _lastPt to the item and repositions the control. With
        /// no drag in progress it does nothing, so plain hovering only repaints.
        /// </summary>
        private void DealMouseMove(MouseEventArgs e, bool commit = false)
        {
            if (_dragType == DragType.None)
            {
                return;
            }
            var canvas = VisualTree.FindParent<Canvas>(this);
            var pt = e.GetPosition(canvas);

            var item = this.DataContext as SelectiveColorItem;

            switch (_dragType)
            {
                case DragType.Top:
                    var hue = item.Hue;
                    while (hue > 360)
                        hue -= 360;
                    // A horizontal move maps to degrees through the canvas width: on a 720-pixel
                    // canvas, 10 pixels to the right adds 5 degrees. The result is clamped to
                    // 0..360 before SetColor recomputes the RGB color.
                    hue += (pt.X - _lastPt.X) / canvas.Width * 360;
                    hue = Math.Max(0, Math.Min(hue, 360));
                    item.SetColor(hue);
                    break;
                case DragType.Left:
                    double tolerance_Left = item.Tolerance;
                    // The range stays centered on Hue, so moving one edge by d degrees changes the
                    // full width by 2d. On a 360-pixel canvas, dragging the left handle 10 pixels
                    // left adds 20 to Tolerance. Clamping to 0 keeps Convert.ToUInt32 from
                    // throwing on a negative value, and the result is rounded to whole degrees.
                    tolerance_Left -= (pt.X - _lastPt.X) / canvas.Width * 360 * 2;
                    tolerance_Left = Math.Max(0, tolerance_Left);
                    item.Tolerance = Convert.ToUInt32(tolerance_Left);
                    break;
                case DragType.Right:
                    double tolerance_Right = item.Tolerance;
                    // Mirrors the left handle: moving right widens the range.
                    tolerance_Right += (pt.X - _lastPt.X) / canvas.Width * 360 * 2;
                    tolerance_Right = Math.Max(0, tolerance_Right);
                    item.Tolerance = Convert.ToUInt32(tolerance_Right);
                    break;
            }

            // Deltas are incremental, so the reference point advances on each call.
            _lastPt = pt;

            // Repositions and resizes after the change so the bracket follows the pointer; the
            // caller's InvalidateVisual refreshes the drawing.
            InitPlace();
        }
    }

    /// <summary>
    /// Edits a list of selective-color hue ranges, kept in a ValuePropertyBinary: the ranges are
    /// drawn as markers on a hue strip. With the Move tool the markers are dragged, with Remove a
    /// clicked marker is removed. Each change is written back to Value.
    /// </summary>
    public class BraverenSelectiveColorPicker : ItemsControl
    {
        public enum EditTool
        {
            Move,
            Remove
        }

        public static readonly DependencyProperty CurToolProperty =
            DependencyProperty.Register("CurTool", typeof(EditTool), typeof(BraverenSelectiveColorPicker),
                new FrameworkPropertyMetadata(EditTool.Move));

        /// <summary>
        /// The change callback reloads the collection only when Value is replaced by another
        /// object. StoreColorItems writes into the existing object, which does not fire it.
        /// </summary>
        public static readonly DependencyProperty ValueProperty =
            DependencyProperty.Register("Value", typeof(ValuePropertyBinary), typeof(BraverenSelectiveColorPicker),
                new FrameworkPropertyMetadata(null, (d, e) => ((BraverenSelectiveColorPicker)d).LoadColorItems()));

        /// <summary>
        /// This one collection serves as ItemsSource for the control's whole lifetime. Loading
        /// clears and refills it in place, so its change notifications rebuild the markers.
        /// </summary>
        private readonly ObservableCollection<SelectiveColorItem> _colorItems = new ObservableCollection<SelectiveColorItem>();

        public BraverenSelectiveColorPicker()
        {
            FrameworkElementFactory canvas = new FrameworkElementFactory(typeof(Canvas));
            // The Canvas is sized to the picker through bindings, because InitPlace and
            // DealMouseMove read canvas.Width and canvas.Height. On a Canvas with no explicit size
            // those stay NaN.
            canvas.SetBinding(FrameworkElement.WidthProperty, new System.Windows.Data.Binding("ActualWidth") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(BraverenSelectiveColorPicker), 1) });
            canvas.SetBinding(FrameworkElement.HeightProperty, new System.Windows.Data.Binding("ActualHeight") { RelativeSource = new System.Windows.Data.RelativeSource(System.Windows.Data.RelativeSourceMode.FindAncestor, typeof(BraverenSelectiveColorPicker), 1) });
            ItemsPanel = new ItemsPanelTemplate(canvas);
            // Each generated BraverenSelectiveColorPickerItem gets its SelectiveColorItem as
            // DataContext and the generated ContentPresenter as TemplatedParent; InitPlace needs
            // both.
            ItemTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(BraverenSelectiveColorPickerItem)) };
            ItemsSource = _colorItems;
            // A transparent background, unlike none, makes empty parts of the picker hit-testable.
            Background = Brushes.Transparent;
        }

        public EditTool CurTool
        {
            get { return (EditTool)GetValue(CurToolProperty); }
            set { SetValue(CurToolProperty, value); }
        }

        public ValuePropertyBinary Value
        {
            get { return (ValuePropertyBinary)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public void RemoveColorItem(SelectiveColorItem item)
        {
            // Stores only when the item was actually in the collection; a null or unknown item
            // changes nothing.
            if (item != null && _colorItems.Remove(item))
            {
                StoreColorItems();
            }
        }

        /// <summary>
        /// Runs after a marker has handled the release, so a finished drag is stored as well.
        /// </summary>
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (CurTool == EditTool.Move)
            {
                StoreColorItems();
            }
        }

        private void LoadColorItems()
        {
            SelectiveColorHelper.ValuePropertyBinaryToSelectiveColorItemList(Value, _colorItems);
        }

        private void StoreColorItems()
        {
            // With no Value object there is nowhere to write, and the edits stay only in the
            // collection.
            if (Value != null)
            {
                Value.Value = SelectiveColorHelper.SelectiveColorItemListToByteArray(_colorItems);
            }
        }
    }
}
