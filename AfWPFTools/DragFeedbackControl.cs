/*
 * Builds the preview shown while elements are dragged. Each given element becomes a Rectangle
 * sized from the element's rendered or desired size. That Rectangle is painted either with a live
 * VisualBrush of the element or with a bitmap snapshot taken at construction. The resulting list
 * is published through the read-only Items dependency property, next to DisplayCount and
 * PreferredLayoutType, for the control's template to arrange. The bool passed to a constructor
 * must be stored before ConvertList runs, because ConvertList reads it to pick the brush kind.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;

namespace Braveren.AppFramework.WPF
{
    public class DragFeedbackControl : Control
    {
        static DragFeedbackControl()
        {
            // Points the default style key at this type, so the control takes its look from a
            // theme style keyed on DragFeedbackControl rather than from Control's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DragFeedbackControl), new FrameworkPropertyMetadata(typeof(DragFeedbackControl)));
        }

        public DragFeedbackControl(UIElement uiElement)
            : this(uiElement, true)
        {
        }

        public DragFeedbackControl(UIElement uiElement, bool isLiveElement)
        {
            // Must be assigned before ConvertList below, which reads this field to choose between
            // a live brush and a snapshot.
            _isLiveElement = isLiveElement;
            List<UIElement> uiElements = new List<UIElement>();

            uiElements.Add(uiElement);

            // An element with no positive size is dropped by ConvertList, so Items can end up
            // empty even though DisplayCount is still set to 1.
            ConvertList(uiElements);

            DisplayCount = 1;
        }

        public DragFeedbackControl(UIElement uiElement, Rectangle rectangle)
        {
            List<UIElement> uiElements = new List<UIElement>();

            uiElements.Add(uiElement);

            ConvertList(rectangle);

            DisplayCount = 1;
        }

        public DragFeedbackControl()
        {
        }

        public DragFeedbackControl(List<UIElement> uiElements, int displayCount)
        {
            // This overload leaves _isLiveElement at its field default of true, so every item gets
            // a live VisualBrush.
            ConvertList(uiElements);

            DisplayCount = displayCount;
        }

        public DragFeedbackControl(List<UIElement> uiElements, int displayCount, bool isLiveElement)
        {
            _isLiveElement = isLiveElement;

            ConvertList(uiElements);

            DisplayCount = displayCount;
        }

        public ReadOnlyObservableCollection<UIElement> Items
        {
            get { return (ReadOnlyObservableCollection<UIElement>)GetValue(ItemsProperty); }
        }

        public int DisplayCount
        {
            get { return (int)GetValue(DisplayCountProperty); }
            set { SetValue(DisplayCountProperty, value); }
        }

        public LayoutType PreferredLayoutType
        {
            get { return (LayoutType)GetValue(PreferredLayoutTypeProperty); }
            set { SetValue(PreferredLayoutTypeProperty, value); }
        }

        /// <summary>
        /// The key is private, so only this class can replace Items; outside code sees the public
        /// ItemsProperty and can only read it.
        /// </summary>
        private static readonly DependencyPropertyKey ItemsPropertyKey =
            DependencyProperty.RegisterReadOnly("Items", typeof(ReadOnlyObservableCollection<UIElement>), typeof(DragFeedbackControl),
                                                new FrameworkPropertyMetadata((PropertyChangedCallback)null));

        public static readonly DependencyProperty ItemsProperty = ItemsPropertyKey.DependencyProperty;

        public static readonly DependencyProperty DisplayCountProperty =
            DependencyProperty.Register("DisplayCount", typeof(int), typeof(DragFeedbackControl), new FrameworkPropertyMetadata((object)0));

        public static readonly DependencyProperty PreferredLayoutTypeProperty =
            DependencyProperty.Register("PreferredLayoutType", typeof(LayoutType), typeof(DragFeedbackControl), new FrameworkPropertyMetadata(LayoutType.Pile));

        /// <summary>
        /// Static, so a change made through the property below applies to every instance at once;
        /// it starts at 10.
        /// </summary>
        private static int _sMaxNumOfUIElements = 10;
        public static int PreferredMaximumNumberOfUIElements
        {
            get { return _sMaxNumOfUIElements; }
            set { _sMaxNumOfUIElements = value; }
        }

        /// <summary>
        /// True paints items with a VisualBrush that keeps following the element; false paints them
        /// with a one-time bitmap snapshot.
        /// </summary>
        private bool _isLiveElement = true;

        /// <summary>
        /// Turns each element into a filled Rectangle, trying RenderSize first and then
        /// DesiredSize. An element is skipped when neither size has both width and height above
        /// zero. For example, an element not yet laid out with RenderSize 0x0 but DesiredSize
        /// 120x30 gets a 120x30 rectangle.
        /// </summary>
        private void ConvertList(List<UIElement> uiElements)
        {
            ObservableCollection<UIElement> internalList = new ObservableCollection<UIElement>();

            foreach (UIElement elem in uiElements)
            {
                var rect = new Rectangle();
                if (elem.RenderSize.Width > 0 && elem.RenderSize.Height > 0)
                {
                    rect.Width = elem.RenderSize.Width;
                    rect.Height = elem.RenderSize.Height;
                }
                else if (elem.DesiredSize.Width > 0 && elem.DesiredSize.Height > 0)
                {
                    rect.Width = elem.DesiredSize.Width;
                    rect.Height = elem.DesiredSize.Height;
                }
                else
                    continue;

                if (_isLiveElement)
                {
                    // A VisualBrush keeps drawing the element's current visual, so later changes
                    // to the element appear in the preview.
                    VisualBrush brush = new VisualBrush(elem);
                    brush.Stretch = Stretch.Uniform;
                    brush.AlignmentX = AlignmentX.Left;
                    rect.Fill = brush;
                }
                else
                {
                    // Casting truncates, so a width of 120.7 gives a 120-pixel bitmap.
                    int width = (int)rect.Width;
                    int height = (int)rect.Height;
                    // At 96 DPI one bitmap pixel equals one device-independent unit, so the
                    // snapshot matches the rectangle's size.
                    var rtb = new RenderTargetBitmap(width, height, 96.0, 96.0, PixelFormats.Default);
                    var dv = new DrawingVisual();
                    using (var ctx = dv.RenderOpen())
                    {
                        var vb = new VisualBrush(elem);
                        // Draws the element through a VisualBrush into a DrawingVisual, which is
                        // then rendered once into the bitmap. The image stays fixed after this
                        // point.
                        ctx.DrawRectangle(vb, null, new Rect(new Point(), new Size(width, height)));
                    }
                    rtb.Render(dv);
                    var brush = new ImageBrush(rtb);
                    brush.Stretch = Stretch.Uniform;
                    brush.AlignmentX = AlignmentX.Left;
                    rect.Fill = brush;
                }

                internalList.Add(rect);
            }

            // A new collection replaces Items on every call rather than the old one being changed
            // in place.
            SetValue(ItemsPropertyKey, new ReadOnlyObservableCollection<UIElement>(internalList));
        }

        /// <summary>
        /// The given rectangle is stored as it is, with no sizing or brush applied.
        /// </summary>
        private void ConvertList(Rectangle rect)
        {
            ObservableCollection<UIElement> internalList = new ObservableCollection<UIElement>();

            internalList.Add(rect);

            SetValue(ItemsPropertyKey, new ReadOnlyObservableCollection<UIElement>(internalList));
        }
    }
}
