/*
 * Raises an IsScrolling flag on ScrollViewers that have DetectScrolling set, and lowers it 100 ms
 * after their last scroll offset change. Setting DetectScrolling subscribes a viewer's
 * ScrollChanged to one shared handler, which marks the sender as scrolling, records it as the
 * tracked viewer and restarts a single shared timer. When the timer ticks it lowers the flag on
 * the tracked viewer, forgets that viewer and stops itself.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
    #region ScrollViewerExtension

    /// <summary>
    /// One timer and one tracked ScrollViewer are shared by every viewer: the timer clears the most
    /// recently scrolled one, and a viewer that starts scrolling clears the one tracked before it.
    /// </summary>
    public class ScrollViewerExtension
    {
        /// <summary>
        /// Quiet period in milliseconds. Each scroll change restarts the countdown, so IsScrolling
        /// stays true until this long passes with no further change.
        /// </summary>
        const Double SCROLL_DELAY_THRESHOLD = 100.0;
        static DispatcherTimer ScrollDetectionTimer;
        static ScrollViewer AttachedScrollViewer;

        public static readonly DependencyProperty IsScrollingProperty;

        public static readonly DependencyProperty DetectScrollingProperty;

        /// <summary>
        /// Creating the timer with the parameterless DispatcherTimer constructor binds it to the
        /// dispatcher of the thread that first touches this type, so ticks run on that thread.
        /// </summary>
        static ScrollViewerExtension()
        {
            IsScrollingProperty = DependencyProperty.RegisterAttached("IsScrolling", typeof(Boolean), typeof(ScrollViewerExtension));
            DetectScrollingProperty = DependencyProperty.RegisterAttached("DetectScrolling", typeof(Boolean), typeof(ScrollViewerExtension), new PropertyMetadata(OnDetectScrollingChanged));

            ScrollDetectionTimer = new DispatcherTimer();
            ScrollDetectionTimer.Tick += OnScrollDetectionTimerTick;
            ScrollDetectionTimer.Interval = TimeSpan.FromMilliseconds(SCROLL_DELAY_THRESHOLD);
            ScrollDetectionTimer.IsEnabled = false;
        }

        public static Boolean GetIsScrolling(DependencyObject d)
        {
            return (Boolean)d.GetValue(IsScrollingProperty);
        }

        public static void SetIsScrolling(DependencyObject d, Boolean value)
        {
            d.SetValue(IsScrollingProperty, value);
        }

        public static Boolean GetDetectScrolling(DependencyObject d)
        {
            return (Boolean)d.GetValue(DetectScrollingProperty);
        }

        public static void SetDetectScrolling(DependencyObject d, Boolean value)
        {
            d.SetValue(DetectScrollingProperty, value);
        }

        private static void OnDetectScrollingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Reads back the property rather than e.NewValue; after a change both hold the same
            // value.
            Boolean value = ScrollViewerExtension.GetDetectScrolling(d);

            if (!(d is ScrollViewer scrollViewer)) return;

            if (value)
            {
                // The changed callback runs only when the value actually changes, so setting true
                // twice does not subscribe twice.
                scrollViewer.ScrollChanged += OnGlobalScrollChanged;
            }
            else
            {
                scrollViewer.ScrollChanged -= OnGlobalScrollChanged;
            }
        }

        private static void OnGlobalScrollChanged(Object sender, ScrollChangedEventArgs e)
        {
            // Only events that moved the offset count as scrolling; for example, a resize alone
            // reports zero horizontal and vertical change and is skipped.
            if (DoubleUtil.IsZero(e.HorizontalChange) && DoubleUtil.IsZero(e.VerticalChange))
                return;

            // ignore cases that were fired after extent (content) changed 
            if (!DoubleUtil.IsZero(e.ExtentWidthChange) || !DoubleUtil.IsZero(e.ExtentHeightChange))
                return;

            // A viewer still marked scrolling is reset before another viewer replaces it here.
            if (ScrollViewerExtension.AttachedScrollViewer != null && ScrollViewerExtension.AttachedScrollViewer != sender)
                ScrollViewerExtension.SetIsScrolling(ScrollViewerExtension.AttachedScrollViewer, false);
            // The sender is always a ScrollViewer, because the handler is only subscribed on
            // ScrollViewers.
            ScrollViewerExtension.AttachScrollViewer(sender as ScrollViewer);

            ScrollViewerExtension.SetIsScrolling(ScrollViewerExtension.AttachedScrollViewer, true);
            // Turning the timer off and on restarts its interval. Changes at 0, 60 and 120 ms
            // clear the flag at about 220 ms.
            ScrollDetectionTimer.IsEnabled = false;
            ScrollDetectionTimer.IsEnabled = true;
        }

        private static void AttachScrollViewer(ScrollViewer scrollViewer)
        {
            ScrollViewerExtension.AttachedScrollViewer = scrollViewer;
        }

        /// <summary>
        /// The argument is not used; the tracked viewer is always cleared.
        /// </summary>
        private static void DetachScrollViewer(ScrollViewer scrollViewer)
        {
            ScrollViewerExtension.AttachedScrollViewer = null;
        }

        private static void OnScrollDetectionTimerTick(object sender, EventArgs e)
        {
            // The timer is started only after a viewer is tracked, so this lowers the flag on the
            // viewer that scrolled last.
            ScrollViewerExtension.SetIsScrolling(ScrollViewerExtension.AttachedScrollViewer, false);
            ScrollViewerExtension.DetachScrollViewer(ScrollViewerExtension.AttachedScrollViewer);
            ScrollDetectionTimer.IsEnabled = false;
        }
    }

    #endregion // ScrollViewerExtension
}
