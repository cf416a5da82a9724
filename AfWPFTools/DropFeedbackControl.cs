/*
 * Shows drop-target feedback by placing this control on a DropFeedbackAdorner over another
 * element. Assigning AdornedUIElement detaches any earlier adorner and creates and attaches a new
 * one. That new adorner is built from the container, MatchAttachedElementSize, ClipToContainer and
 * control drop flags as they are at that moment, and the target's DataContext is copied over. The
 * DropFlags, MatchAttachedElementSize and ClipToContainer setters then ask the adorner to refresh.
 * Values set through bindings or SetValue go past these CLR setters and do not trigger that
 * refresh.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    public class DropFeedbackControl : Control
    {
        static DropFeedbackControl()
        {
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(DropFeedbackControl), new FrameworkPropertyMetadata(typeof(DropFeedbackControl)));
        }

        public DropFeedbackControl(UIElement adornerContainer, ControlDropFlags controlDropFlags = ControlDropFlags.None)
        {
            // Not hit-testable, so the feedback does not catch mouse input meant for the elements
            // beneath it.
            IsHitTestVisible = false;
            _AdornerContainer = adornerContainer;
            _controlDropFlags = controlDropFlags;
        }

        public DropFeedbackControl()
        {
        }

        public DropFlags DropFlags
        {
            get { return (DropFlags)GetValue(DropFlagsProperty); }
            set 
            { 
                SetValue(DropFlagsProperty, value);
                if (_Adorner != null)
                {
                    _Adorner.UpdateAdorner();
                }   
            }
        }

        public bool MatchAttachedElementSize
        {
            get { return (bool)GetValue(MatchAttachedElementSizeProperty); }
            set 
            { 
                SetValue(MatchAttachedElementSizeProperty, value);
                if (_Adorner != null)
                {
                    _Adorner.UpdateAdorner();
                }   
            }
        }

        public bool ClipToContainer
        {
            get { return (bool)GetValue(ClipToContainerProperty); }
            set
            {
                SetValue(ClipToContainerProperty, value);
                if (_Adorner != null)
                {
                    _Adorner.UpdateAdorner();
                }   
            }
        }

        public Point TopLeft
        {
            get
            {
                // With no adorner attached, TopLeft reads as (0,0) and writes are ignored.
                if (_Adorner == null)
                {
                    return new Point(0, 0);
                }
                return _Adorner.TopLeft;
            }
            set
            {
                if (_Adorner != null)
                {
                    _Adorner.TopLeft = value;
                }
            }
        }
        
        public UIElement AdornedUIElement
        {
            get { return _AdornedUIElement; }
            set
            {
                // Assigning the same element again is a no-op and keeps the existing adorner.
                if (_AdornedUIElement == value)
                {
                    return;
                }

                if (_Adorner != null)
                {
                    // The old adorner is detached before the field changes, so at most one adorner
                    // from this control is attached at a time.
                    _Adorner.Detach();
                    _Adorner = null;
                }

                _AdornedUIElement = value;

                if (_AdornedUIElement != null)
                {
                    // MatchAttachedElementSize, ClipToContainer and the flags are passed in as
                    // their current values. Later changes reach the adorner only through
                    // UpdateAdorner in the setters above.
                    _Adorner = new DropFeedbackAdorner(this,
                                                       _AdornedUIElement,
                                                       _AdornerContainer,
                                                       MatchAttachedElementSize,
                                                       ClipToContainer,
                                                       _controlDropFlags);
                    // The adorner's clipping follows this control's ClipToBounds at the moment of
                    // attachment.
                    _Adorner.IsClipEnabled = ClipToBounds;
                    _Adorner.Attach();

                    FrameworkElement attachedElement = _AdornedUIElement as FrameworkElement;
                    if (attachedElement != null)
                    {
                        // Copied once at attach time; later changes to the target's DataContext
                        // are not followed.
                        DataContext = attachedElement.DataContext;
                    }
                }
            }
        }

        private UIElement _AdornerContainer;

        private UIElement _AdornedUIElement;

        private DropFeedbackAdorner _Adorner;

        #region Dependency Properties

        public static readonly DependencyProperty DropFlagsProperty =
            DependencyProperty.Register("DropFlags", typeof(DropFlags), typeof(DropFeedbackControl), new FrameworkPropertyMetadata(DropFlags.None));

        public static readonly DependencyProperty MatchAttachedElementSizeProperty =
            DependencyProperty.Register("MatchAttachedElementSize", typeof(bool), typeof(DropFeedbackControl), new FrameworkPropertyMetadata(true));

        public static readonly DependencyProperty ClipToContainerProperty =
            DependencyProperty.Register("ClipToContainer", typeof(bool), typeof(DropFeedbackControl), new FrameworkPropertyMetadata(false));

        #endregion
        #region Control Drop Flags
        /// <summary>
        /// Assigned only by the constructor in the code here, then handed to each new adorner.
        /// </summary>
        protected ControlDropFlags _controlDropFlags = ControlDropFlags.None;

        #endregion



    }
}
