/*
 * Code-behind for the transition menu list that adds keyboard navigation and focus on hover. Down,
 * Up and Right move focus from the focused element in that direction. Enter runs the replace
 * command of the TransitionItem bound to the focused element. The mouse entering an item focuses
 * it, so keyboard and mouse work from the same focused item.
 */
using System.Windows;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TransitionMenuList : System.Windows.Controls.UserControl
    {
        public TransitionMenuList()
        {
            InitializeComponent();
        }

        private void transitionMenuList_KeyDown(object sender, KeyEventArgs e)
        {
            FocusNavigationDirection? fnDirection = null;

            // Left has no case, so it passes through unhandled like any other key.
            switch (e.Key)
            {
            case Key.Down:
                fnDirection = FocusNavigationDirection.Down;
                break;
            case Key.Up:
                fnDirection = FocusNavigationDirection.Up;
                break;
            case Key.Right:
                fnDirection = FocusNavigationDirection.Right;
                break;
            case Key.Enter:
                FrameworkElement focusedElement = Keyboard.FocusedElement as FrameworkElement;
                if (focusedElement != null)
                {
                    // The item is found through the focused element's DataContext, so only
                    // elements bound to a TransitionItem react to Enter.
                    TransitionItem transitionItem = focusedElement.DataContext as TransitionItem;
                    if (transitionItem != null)
                    {
                        transitionItem.ReplaceTransitionHandleCommand.Execute(null);
                    }
                }
                // Enter leaves fnDirection null, so the event is not marked handled and keeps
                // routing.
                break;
            default:
                break;
            }

            if (fnDirection != null)
            {
                TraversalRequest trRequest = new TraversalRequest((FocusNavigationDirection)fnDirection);
                
                FrameworkElement focusedElement = Keyboard.FocusedElement as FrameworkElement;
                if (focusedElement != null)
                {
                    focusedElement.MoveFocus(trRequest);
                }

                // Marking arrow keys as handled stops later handlers from also processing them.
                e.Handled = true;
            }
        }

        private void transitionMouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            (sender as FrameworkElement).Focus();
        }
    }
}
