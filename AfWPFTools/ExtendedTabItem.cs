/*
 * Provides the tab container that ExtendedTabControl generates, turning clicks on close, pin and
 * arrow buttons in its template into routed events that bubble from the tab. OnApplyTemplate looks
 * up each template part by name and attaches handlers only to the parts it finds. The arrow
 * handler works with a press handler through the _ignoreClick flag, so a navigation-panel request
 * is raised only for a click that was preceded by a left press on that button. The pin and arrow
 * handlers, like a right press anywhere on the tab, select the tab first.
 */
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Represents a selectable item inside a <see cref="TabControl"/>.
    /// </summary>
    [TemplatePart(Name = "PART_CloseTabButton", Type = typeof(Button))]
    [Localizability(LocalizationCategory.Ignore)]
    public class ExtendedTabItem : TabItem
    {
        #region CloseTabClick Routed Event        

        /// <summary>
        /// Bubbles from this tab, so a handler on the owning tab control can learn which tab asked
        /// to close through the event's source.
        /// </summary>
        public static readonly RoutedEvent CloseTabClickEvent = EventManager.RegisterRoutedEvent("CloseTabClickEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExtendedTabItem));

        public event RoutedEventHandler CloseTabClick { add { AddHandler(CloseTabClickEvent, value); } remove { RemoveHandler(CloseTabClickEvent, value); } }

        #endregion

        public object CloseTabButtonContent
        {
            get { return GetValue(CloseTabButtonContentProperty); }
            set { SetValue(CloseTabButtonContentProperty, value); }
        }

        /// <summary>
        /// The default content is the string "(X)".
        /// </summary>
        public static readonly DependencyProperty CloseTabButtonContentProperty =
            DependencyProperty.Register("CloseTabButtonContent", typeof(object), typeof(ExtendedTabItem), new UIPropertyMetadata("(X)"));

        static ExtendedTabItem()
        {
            DefaultStyleKeyProperty.OverrideMetadata( typeof( ExtendedTabItem ), new FrameworkPropertyMetadata( typeof( ExtendedTabItem ) ) );
        }

        #region PinButtonClick Routed Event

        public static readonly RoutedEvent PinButtonClickEvent = EventManager.RegisterRoutedEvent("PinButtonClickEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExtendedTabItem));

        public event RoutedEventHandler PinButtonClick { add { AddHandler(PinButtonClickEvent, value); } remove { RemoveHandler(PinButtonClickEvent, value); } }

        #endregion

        /// <summary>
        /// The mouse button down event is raised when a key is pressed.  However the docs say no click event is raised
        /// if the mouse moves before the key is raised so this variable will capture that.  This way we can determine
        /// when to call the clicked event.
        /// </summary>
        private bool _ignoreClick;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // attach to close button event
            var closeButton = GetTemplateChild( "PART_CloseTabButton" ) as Button;
            if ( closeButton != null )
            {
                // Unsubscribing before subscribing keeps a single handler even when the template
                // is applied again to the same button.
                closeButton.Click -= OnCloseTabClicked;
                closeButton.Click += OnCloseTabClicked;
            }

            // attach to arrow button
            var arrowButton = GetTemplateChild( "PART_ContentButton" ) as Button;
            if ( arrowButton != null )
            {
                arrowButton.Click -= OnArrowButtonClicked;
                arrowButton.Click += OnArrowButtonClicked;
                // Preview press runs before Click, so the flag is cleared just before the click
                // that follows a real mouse press. A Click not preceded by this press finds the
                // flag still set.
                arrowButton.PreviewMouseLeftButtonDown -= OnArrowButtonPreviewMouseLeftButtonDown;
                arrowButton.PreviewMouseLeftButtonDown += OnArrowButtonPreviewMouseLeftButtonDown;                
            }

            // attach to PinButton
            var _pinButton = GetTemplateChild("PART_PinButton") as StateButton;
            if (_pinButton != null)
            {
                _pinButton.Click -= OnPinButtonClicked;
                _pinButton.Click += OnPinButtonClicked;
            }
        }

        /// <summary>
        /// Selects the tab before raising PinButtonClickEvent, so listeners see the pinned tab as
        /// the selected one. The original Click is left unhandled and keeps bubbling.
        /// </summary>
        private void OnPinButtonClicked(object sender, RoutedEventArgs e)
        {
            if (IsSelected == false)
                IsSelected = true;
            var newe = new RoutedEventArgs(PinButtonClickEvent);
            RaiseEvent(newe);
        }

        /// <summary>
        /// Marks the button click handled and replaces it with CloseTabClickEvent raised from this
        /// tab.
        /// </summary>
        private void OnCloseTabClicked( object sender, RoutedEventArgs e )
        {
            e.Handled = true;
            var newe = new RoutedEventArgs( CloseTabClickEvent );
            RaiseEvent( newe );
        }

        /// <summary>
        /// Selection happens on every arrow click. OpenNavigatonPanelEvent is raised only when the
        /// flag was cleared by a preceding press and the ancestor ExtendedTabControl has
        /// IsNavigationPanelEnabled true; its source is the original click source, not this tab.
        /// Setting the flag afterwards means a later Click without a new press, such as one
        /// triggered from the keyboard, raises nothing.
        /// </summary>
        private void OnArrowButtonClicked( object sender, RoutedEventArgs e )
        {
            IsSelected = true;
            if (_ignoreClick == false)
            {
                var parent = VisualTree.FindAssignableParent<ExtendedTabControl>(this);
                if ( parent.IsNavigationPanelEnabled == true )
                {
                    var newe = new RoutedEventArgs( ExtendedTabControl.OpenNavigatonPanelEvent, e.Source );
                    RaiseEvent( newe );
                }
            }
            _ignoreClick = true;
        }

        /// <summary>
        /// Re-arms the arrow click for the Click that follows this press.
        /// </summary>
        private void OnArrowButtonPreviewMouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            _ignoreClick = false;
        }

        /// <summary>
        /// Runs on the tunnelling preview, so the tab under the right press becomes selected before
        /// handlers further down the route process it.
        /// </summary>
        protected override void OnPreviewMouseRightButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseRightButtonDown(e);
            if (IsSelected == false)
                IsSelected = true;
        }
    }
}
