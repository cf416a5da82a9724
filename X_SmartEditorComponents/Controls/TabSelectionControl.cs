/*
 * Base for focusable tab-like controls that highlight themselves through TabSelectionBrush and
 * announce selection through a bubbling routed event. The highlight brush is loaded from
 * application resources once the template is applied. It is swapped in on focus and set back to
 * transparent when focus is lost. The event fires on mouse down and on keyboard focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
    public abstract class TabSelectionControl : UserControl
    {
        /// <summary>
        /// Bubbles, so a parent can handle it for all of its tab controls and learn from the source
        /// which one was selected.
        /// </summary>
        public static readonly RoutedEvent TabSelectionControlGotFocusEvent = EventManager.RegisterRoutedEvent(
                    "TabSelectionControlGotFocus",
                    RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( TabSelectionControl ) );

        public static readonly DependencyProperty TabSelectionBrushProperty = DependencyProperty.Register( "TabSelectionBrush", typeof( Brush ), typeof( TabSelectionControl ), new FrameworkPropertyMetadata( Brushes.Transparent ) );

        private Brush _defaultBrush;
        private Brush _focusBrush;

        public event RoutedEventHandler TabSelectionControlGotFocus
        {
            add { AddHandler( TabSelectionControlGotFocusEvent, value ); }
            remove { RemoveHandler( TabSelectionControlGotFocusEvent, value ); }
        }

        public Brush TabSelectionBrush
        {
            get { return (Brush)GetValue( TabSelectionBrushProperty ); }
            set { SetValue( TabSelectionBrushProperty, value ); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // Resolved through Application.Current, so the resource must be at application scope.
            _focusBrush = (Brush)Application.Current.FindResource( "SkinMenuTextLightBrush" );
            _defaultBrush = Brushes.Transparent;
        }

        protected override void OnGotFocus( RoutedEventArgs e )
        {
            TabSelectionBrush = _focusBrush;
            base.OnGotFocus( e );
        }

        protected override void OnLostFocus( RoutedEventArgs e )
        {
            TabSelectionBrush = _defaultBrush;
            base.OnLostFocus( e );
        }

        /// <summary>
        /// Raised in the tunnelling preview phase after the base handler, so the selection is
        /// announced before child elements handle the press.
        /// </summary>
        protected override void OnPreviewMouseDown( MouseButtonEventArgs e )
        {
            base.OnPreviewMouseDown( e );
            RaiseEvent( new RoutedEventArgs( TabSelectionControlGotFocusEvent, this ) );
        }

        protected override void OnGotKeyboardFocus( KeyboardFocusChangedEventArgs e )
        {
            base.OnGotKeyboardFocus( e );
            RaiseEvent( new RoutedEventArgs( TabSelectionControlGotFocusEvent, this ) );
        }
    }
}
