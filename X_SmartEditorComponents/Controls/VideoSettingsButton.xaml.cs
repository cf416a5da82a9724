/*
 * A tab-style button that raises a bubbling VideoSettingsClicked event when it is clicked, or when
 * Return is pressed while it has focus.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;


namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
    public partial class VideoSettingsButton : TabSelectionControl
    {
        public static readonly RoutedEvent VideoSettingsClickedEvent = EventManager.RegisterRoutedEvent(
            "VideoSettingsClicked", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( VideoSettingsButton ) );

        public event RoutedEventHandler VideoSettingsClicked
        {
            add { AddHandler( VideoSettingsClickedEvent, value ); }
            remove { RemoveHandler( VideoSettingsClickedEvent, value ); }
        }

        public VideoSettingsButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Click handler wired in XAML; a click and a Return press raise the same event, so
        /// handlers need not tell them apart.
        /// </summary>
        void OnVideoSettings_Click( object sender, RoutedEventArgs e )
        {
            RaiseEvent( new RoutedEventArgs( VideoSettingsClickedEvent, this ) );
        }

        /// <summary>
        /// Only Return is acted on; other keys are ignored here.
        /// </summary>
        protected override void OnKeyDown( KeyEventArgs e )
        {
            if ( e.Key == Key.Return )
            {
                RaiseEvent( new RoutedEventArgs( VideoSettingsClickedEvent, this ) );
            }
        }
    }
}
