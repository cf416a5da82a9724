/*
 * Shows a heads-up panel on a parent Canvas that hosts one parameter UI element and hides itself
 * when none is set. InitPosition sizes the panel to the canvas width minus 300 at a left margin of
 * 150 and subscribes to canvas resizes to keep that layout while auto positioning is on. A press
 * on the panel starts a drag that hooks move and release handlers on the parent and captures the
 * mouse there. The drag clamps the panel inside the parent and switches auto positioning off.
 * Setting MoveToDefaultPosition to true puts the panel back at the bottom and blocks dragging
 * while it stays true.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MediaEditor
{
    /// <summary>
    /// Interaction logic for MediaEditorHeadsUp.xaml
    /// </summary>
    public partial class MediaEditorHeadsUp : UserControl
    {
        private FrameworkElement _ParameterUI = null;
        /// <summary>
        /// Last pointer position in parent coordinates during a drag; each axis is advanced only
        /// when that axis was not clamped.
        /// </summary>
        Point ptdrag;
        bool bDragging = false;
        /// <summary>
        /// While true, parent resizes recompute width and left; a mouse press or a too-narrow
        /// canvas clears it.
        /// </summary>
        bool bAutoPos = true;

        public MediaEditorHeadsUp()
        {
            InitializeComponent();
        }

        public static readonly DependencyProperty MoveToDefaultPositionProperty = DependencyProperty.Register(
        "MoveToDefaultPosition",
        typeof(bool),
        typeof(MediaEditorHeadsUp),
        new PropertyMetadata(false, MoveToDefaultPositionChanged)
    );

        public bool MoveToDefaultPosition
        {
            get { return (bool)GetValue(MoveToDefaultPositionProperty); }
            set { SetValue(MoveToDefaultPositionProperty, value); }
        }

        private static void MoveToDefaultPositionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MediaEditorHeadsUp ctrl = d as MediaEditorHeadsUp;
            // Only a change to true repositions the panel, and it puts the panel at bottom 0; a
            // change to false does nothing.
            if ((bool)e.NewValue)
            {
                ctrl.InitPosition(0);
            }
        }

        public void InitPosition(double ypos)
        {
            Canvas parentcanvas = this.Parent as Canvas;
            // A canvas narrower than 300 can't hold the two 150 margins. A 1000-wide canvas gives
            // a width of 700 at left 150.
            if (parentcanvas == null || parentcanvas.ActualWidth < 300)
            {
                bAutoPos = false;
                return;
            }
            this.Width = parentcanvas.ActualWidth - 300;
            Canvas.SetLeft(this, 150);
            Canvas.SetBottom(this, ypos);
            bAutoPos = true;
            ((parentcanvas) as Canvas).SizeChanged += new SizeChangedEventHandler(OnParentSizeChanged);
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Canvas parentcanvas = this.Parent as Canvas;
            if (parentcanvas != null)
            {
                (parentcanvas as Canvas).SizeChanged -= new SizeChangedEventHandler(OnParentSizeChanged);
            }
        }

        private void OnParentSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (!bAutoPos)
                return;

            Canvas parentcanvas = this.Parent as Canvas;

            if (parentcanvas == null || parentcanvas.ActualWidth < 300)
            {
                return;
            }
            // Only width and left are refreshed, so the bottom offset set by InitPosition or a
            // drag is kept.
            this.Width = parentcanvas.ActualWidth - 300;
            Canvas.SetLeft(this, 150);
        }

        public FrameworkElement ParameterUI
        {
            set
            {
                if (_ParameterUI != value)
                {
                    // An element that already has a parent is ignored, since WPF elements take one
                    // logical parent and adding it to the grid would throw.
                    if (value != null && value.Parent != null)
                        return;

                    if (_ParameterUI != null)
                        HeadsUpGrid.Children.Remove(_ParameterUI);

                    _ParameterUI = value;
                    if (_ParameterUI != null)
                    {
                        Grid.SetColumn(_ParameterUI, 0);
                        Grid.SetRow(_ParameterUI, 0);
                        HeadsUpGrid.Children.Add(_ParameterUI);
                    }

                    // With no element the panel is hidden and its border dimmed to half opacity.
                    this.Visibility = _ParameterUI == null ? Visibility.Hidden : Visibility.Visible;
                    HeadsUpBorder.Opacity = _ParameterUI == null ? 0.5 : 1.0;
                }
            }
            get
            {
                return _ParameterUI;
            }
        }

        void MouseDowned(object sender, MouseButtonEventArgs e)
        {
            UIElement parent = this.Parent as UIElement;
            if (null == parent)
                return;
            // Handlers on the parent plus mouse capture keep move and release events arriving when
            // the pointer leaves the panel; MouseUpped removes both.
            parent.MouseMove += new MouseEventHandler(MouseMoved);
            parent.MouseLeftButtonUp += new MouseButtonEventHandler(MouseUpped);
            Mouse.Capture(parent);
            ptdrag = e.GetPosition(parent);
            // A press while MoveToDefaultPosition is true starts no drag, but it still switches
            // auto positioning off.
            bDragging = !MoveToDefaultPosition;
            bAutoPos = false;
        }

        void MouseMoved(object sender, MouseEventArgs e)
        {
            if (bDragging)
            {
                FrameworkElement parent = this.Parent as FrameworkElement;
                if (null == parent)
                    return;

                Point ptCurrent = e.GetPosition(parent);
                double newLeft = Canvas.GetLeft(this) + ptCurrent.X - ptdrag.X;
                // Canvas bottom grows as the pointer moves up, so the Y change is subtracted.
                // Moving from X 400 to 420 turns left 150 into 170.
                double newBottom = Canvas.GetBottom(this) - ptCurrent.Y + ptdrag.Y;
                bool leftfix = false;
                bool bottomfix = false;
                if (newLeft < 0)
                {
                    newLeft = 0;
                    leftfix = true;
                }
                // When the panel is wider than the parent, this check runs after the left-edge one
                // and wins, leaving a negative left.
                if (newLeft + this.ActualWidth > parent.ActualWidth)
                {
                    newLeft = parent.ActualWidth - this.ActualWidth;
                    leftfix = true;
                }
                if (newBottom < 0)
                {
                    newBottom = 0;
                    bottomfix = true;
                }
                if (newBottom + this.ActualHeight > parent.ActualHeight)
                {
                    newBottom = parent.ActualHeight - this.ActualHeight;
                    bottomfix = true;
                }
                Canvas.SetLeft(this, newLeft);
                Canvas.SetBottom(this, newBottom);
                // Keeping the anchor on a clamped axis holds the panel still until the pointer
                // comes back past where clamping began. From anchor X 100 at left 0, pointer 90
                // still gives left 0, and pointer 110 gives left 10.
                if (!leftfix)
                    ptdrag.X = ptCurrent.X;
                if (!bottomfix)
                    ptdrag.Y = ptCurrent.Y;
            }
        }

        void MouseUpped(object sender, MouseButtonEventArgs e)
        {
            {
                UIElement parent = this.Parent as UIElement;
                if (null == parent)
                    return;
                // Ends the drag by removing both parent handlers and releasing mouse capture.
                parent.MouseMove -= new MouseEventHandler(MouseMoved);
                parent.MouseLeftButtonUp -= new MouseButtonEventHandler(MouseUpped);
                Mouse.Capture(null);
                bDragging = false;
            }
        }
    }
}
