/*
 * Context menu built from XAML and reached through one lazily created shared instance. When a menu
 * item wired to the focus handler gains focus itself, keyboard focus moves on to the next element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for ClipContextMenu.xaml
    /// </summary>
    public partial class ClipContextMenu : ContextMenu
    {
        static ClipContextMenu _instance;

        public ClipContextMenu()
        {
            InitializeComponent();
        }

        public static ClipContextMenu Instance
        {
            get
            {
                // Created on first access and reused afterward, so every caller gets the same menu
                // object.
                if (_instance == null)
                {
                    _instance = new ClipContextMenu();
                }

                return _instance;

            }
        }

        private void TransitionMenuItem_GotFocus(object sender, RoutedEventArgs e)
        {
            MenuItem menuItem = e.OriginalSource as MenuItem;

            var tr = new TraversalRequest(System.Windows.Input.FocusNavigationDirection.Next);
            var ue = Keyboard.FocusedElement as FrameworkElement;
            
            // Reacts only when the item the handler is attached to gains focus, not when a nested
            // element's focus event bubbles up. It then pushes focus to the next element so the
            // item doesn't keep it.
            if (menuItem == sender && ue != null)
            {
                ue.MoveFocus(tr);
            }
        }

    }
}
