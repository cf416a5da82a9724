using System;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// The state that kinetic scrolling and drag starting share on a scroll viewer: whether a
    /// scroll runs (ScrollViewerExtension's), whether a drag has started, whether drags may start
    /// at all, and a callback that may veto one.
    /// </summary>
    public static class KineticBehaviour
    {
        public static readonly DependencyProperty IsDragStartedProperty =
            DependencyProperty.RegisterAttached("IsDragStarted", typeof(bool), typeof(KineticBehaviour), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty SupportDragAndDropProperty =
            DependencyProperty.RegisterAttached("SupportDragAndDrop", typeof(bool), typeof(KineticBehaviour), new FrameworkPropertyMetadata(false));

        public static readonly DependencyProperty CanDragCallbackProperty =
            DependencyProperty.RegisterAttached("CanDragCallback", typeof(Func<bool>), typeof(KineticBehaviour), new FrameworkPropertyMetadata(null));

        public static bool GetIsScrolling(DependencyObject d)
        {
            return d != null && ScrollViewerExtension.GetIsScrolling(d);
        }

        public static void SetIsDragStarted(DependencyObject d, bool value)
        {
            if (d != null)
            {
                d.SetValue(IsDragStartedProperty, value);
            }
        }

        public static bool GetSupportDragAndDrop(DependencyObject d)
        {
            return d != null && (bool)d.GetValue(SupportDragAndDropProperty);
        }

        public static Func<bool> GetCanDragCallback(DependencyObject d)
        {
            return d != null ? (Func<bool>)d.GetValue(CanDragCallbackProperty) : null;
        }
    }
}
