using System;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Input;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /* Following features are defined here :
        1) Allow the mouse wheel to scrub through timeline
        2) Make the mouse wheel scroll through scrubbing instead of scrolling
        3) Make the mouse wheel ZOOM in/out, only if ctrl key is pressed 
    */
    public static class MouseWheelProps
    {
        #region SCRUB_BY_WHEEL

        /// <summary>
        /// Attached to any UIElement; turning it on adds the wheel and key handlers, turning it off
        /// removes them, so setting true twice adds the handlers twice.
        /// </summary>
        public static readonly DependencyProperty ScrubByWheelEnabledProperty = DependencyProperty.RegisterAttached(
            "ScrubByWheelEnabled", typeof(bool), typeof(MouseWheelProps), new PropertyMetadata(false, ScrubByWheelEnabledChanged));

        public static bool GetScrubByWheelEnabled(DependencyObject d)
        {
            return (bool)d.GetValue(ScrubByWheelEnabledProperty);
        }

        public static void SetScrubByWheelEnabled(DependencyObject d, bool isEnabled)
        {
            d.SetValue(ScrubByWheelEnabledProperty, isEnabled);
        }

        private static void ScrubByWheelEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                if ((bool)args.NewValue)
                {
                    // Handled events are included so the scrub still runs when a child control has
                    // already consumed the wheel.
                    uie.AddHandler(UIElement.PreviewMouseWheelEvent, new MouseWheelEventHandler(ScrubByWheelPreviewMouseWheel), true); // handledEventsToo = true 
                    uie.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKeyDown), true);
                }
                else
                {
                    // RemoveHandler matches on the method, so a fresh delegate for the same static
                    // method removes the one added above.
                    uie.RemoveHandler(UIElement.PreviewMouseWheelEvent, new MouseWheelEventHandler(ScrubByWheelPreviewMouseWheel));
                    uie.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKeyDown));
                }
            }
        }

        private static void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Shared by scrub and zoom; an element with both enabled gets this handler twice,
            // which only sets Handled twice.
            if (!(sender is UIElement dependencyObject)) return;

            // Alt is swallowed only while the pointer is over the element, so keyboard use
            // elsewhere keeps normal Alt behaviour.
            if (!dependencyObject.IsMouseOver) return;

            // to allow the scrubbing w/ the wheel we need to handle the Preview Key Down event so no freeze up css issues.
            // should only have to handle key down and not up events
            if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt)
            {
                e.Handled = true;
            }
        }

        static void ScrubByWheelPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!(sender is DependencyObject dependencyObject)) return;

            // Modifiers is compared as a whole value, so Ctrl+Shift or Alt+Shift still scrub; only
            // Ctrl alone or Alt alone skip it.
            if ((System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Control) &&
                (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Alt))
            {
                // Sign reduces any wheel delta to one frame step: a delta of 120 gives 1, -240
                // gives -1, 0 gives 0.
                int frameCount = Math.Sign(e.Delta);
                // Get Scrub Async Callback
                GetScrubByWheelCallback(dependencyObject).Invoke(frameCount, System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Shift);
                // Marking it handled keeps an enclosing ScrollViewer from scrolling the same wheel
                // notch.
                e.Handled = true;
            }
            //when alt pressed, could be NOTCHING, and alt key does not close wheel or it will behave differently:
            //1.it will be handled by the upper components
            //2.couldn't get the mouse wheel event anymore
        }

        /// <summary>
        /// Receives the frame step and the Shift flag; it must be set wherever scrubbing is
        /// enabled.
        /// </summary>
        public static readonly DependencyProperty ScrubByWheelCallbackProperty = DependencyProperty.RegisterAttached("ScrubByWheelCallback", typeof(Action<int, bool>), typeof(MouseWheelProps));

        public static Action<int, bool> GetScrubByWheelCallback(DependencyObject d)
        {
            return (Action<int, bool>)d.GetValue(ScrubByWheelCallbackProperty);
        }

        public static void SetScrubByWheelCallback(DependencyObject d, Action<int, bool> args)
        {
            d.SetValue(ScrubByWheelCallbackProperty, args);
        }
        #endregion // SCRUB_BY_WHEEL

        #region ZOOM_BY_WHEEL

        public static readonly DependencyProperty ZoomByWheelEnabledProperty = DependencyProperty.RegisterAttached(
            "ZoomByWheelEnabled", typeof(bool), typeof(MouseWheelProps), new PropertyMetadata(false, ZoomByWheelEnabledChanged));

        private static void ZoomByWheelEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs args)
        {
            UIElement uie = d as UIElement;
            if (uie != null)
            {
                if ((bool)args.NewValue)
                {
                    uie.AddHandler(UIElement.PreviewMouseWheelEvent, new MouseWheelEventHandler(ZoomByWheelPreviewMouseWheel), true); // handledEventsToo = true 
                    // The same key handler as scrub, so Alt is suppressed over zoom-enabled
                    // elements as well.
                    uie.AddHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKeyDown), true);
                }
                else
                {
                    uie.RemoveHandler(UIElement.PreviewMouseWheelEvent, new MouseWheelEventHandler(ZoomByWheelPreviewMouseWheel));
                    uie.RemoveHandler(UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKeyDown));
                }
            }
        }

        private static void ZoomByWheelPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (!(sender is DependencyObject dependencyObject)) return;

            // zoom only in control key, but not in alt key or it will introduce css issues 
            if ((System.Windows.Input.Keyboard.Modifiers == System.Windows.Input.ModifierKeys.Control) &&
                (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Alt) &&
                (System.Windows.Input.Keyboard.Modifiers != System.Windows.Input.ModifierKeys.Shift))
            {
                // Delta is reduced to -1, 0 or 1 zoom steps per event, whatever the wheel
                // resolution.
                int frameCount = Math.Sign(e.Delta);

                // Get Zoom Async Callback
                GetZoomByWheelCallback(dependencyObject).Invoke(frameCount);
                e.Handled = true;
            }
        }

        public static bool GetZoomByWheelEnabled(DependencyObject elem)
        {
            return (bool)elem.GetValue(ZoomByWheelEnabledProperty);
        }

        public static void SetZoomByWheelEnabled(DependencyObject elem, bool isEnabled)
        {
            elem.SetValue(ZoomByWheelEnabledProperty, isEnabled);
        }

        public static readonly DependencyProperty ZoomByWheelCallbackProperty = DependencyProperty.RegisterAttached("ZoomByWheelCallback", typeof(Action<int>), typeof(MouseWheelProps));

        public static Action<int> GetZoomByWheelCallback(DependencyObject d)
        {
            return (Action<int>)d.GetValue(ZoomByWheelCallbackProperty);
        }

        public static void SetZoomByWheelCallback(DependencyObject d, Action<int> args)
        {
            d.SetValue(ZoomByWheelCallbackProperty, args);
        }

        #endregion // ZOOM_BY_WHEEL
    }
}
