using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A list of tracks on a common time axis: UIScale is the width of one second, EndTime the
    /// length of the axis. Its tracks panel (BraverenTimelineViewTracksPanel) takes both over.
    /// </summary>
    public class BraverenTimelineView : ItemsControl
    {
        public static readonly DependencyProperty UIScaleProperty =
            DependencyProperty.Register("UIScale", typeof(double), typeof(BraverenTimelineView),
                new FrameworkPropertyMetadata(1.0));

        public static readonly DependencyProperty EndTimeProperty =
            DependencyProperty.Register("EndTime", typeof(TimeSpan), typeof(BraverenTimelineView),
                new FrameworkPropertyMetadata(new TimeSpan(1, 0, 0)));

        public double UIScale
        {
            get { return (double)GetValue(UIScaleProperty); }
            set { SetValue(UIScaleProperty, value); }
        }

        public TimeSpan EndTime
        {
            get { return (TimeSpan)GetValue(EndTimeProperty); }
            set { SetValue(EndTimeProperty, value); }
        }
    }

    /// <summary>
    /// The panel of one track: each child sits at its StartTime and is as wide as its Duration, on
    /// the scale of the tracks panel the track is in.
    /// </summary>
    public class BraverenTimelineViewTrackPanel : Panel
    {
        public static readonly DependencyProperty StartTimeProperty =
            DependencyProperty.RegisterAttached("StartTime", typeof(TimeSpan), typeof(BraverenTimelineViewTrackPanel),
                new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.AffectsParentArrange));

        public static readonly DependencyProperty DurationProperty =
            DependencyProperty.RegisterAttached("Duration", typeof(TimeSpan), typeof(BraverenTimelineViewTrackPanel),
                new FrameworkPropertyMetadata(TimeSpan.Zero, FrameworkPropertyMetadataOptions.AffectsParentMeasure));

        public static TimeSpan GetStartTime(UIElement element)
        {
            return (TimeSpan)element.GetValue(StartTimeProperty);
        }

        public static void SetStartTime(UIElement element, TimeSpan value)
        {
            element.SetValue(StartTimeProperty, value);
        }

        public static TimeSpan GetDuration(UIElement element)
        {
            return (TimeSpan)element.GetValue(DurationProperty);
        }

        public static void SetDuration(UIElement element, TimeSpan value)
        {
            element.SetValue(DurationProperty, value);
        }

        private double Scale
        {
            get
            {
                BraverenTimelineViewTracksPanel tracks = VisualTree.FindAssignableParent<BraverenTimelineViewTracksPanel>(this);
                return tracks != null ? tracks.UIScale : 1.0;
            }
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            double scale = Scale;
            double width = 0;
            double height = 0;
            foreach (UIElement child in InternalChildren)
            {
                double childWidth = GetDuration(child).TotalSeconds * scale;
                child.Measure(new Size(childWidth, availableSize.Height));
                width = Math.Max(width, GetStartTime(child).TotalSeconds * scale + childWidth);
                height = Math.Max(height, child.DesiredSize.Height);
            }
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            double scale = Scale;
            foreach (UIElement child in InternalChildren)
            {
                child.Arrange(new Rect(GetStartTime(child).TotalSeconds * scale, 0,
                    GetDuration(child).TotalSeconds * scale, finalSize.Height));
            }
            return finalSize;
        }
    }
}
