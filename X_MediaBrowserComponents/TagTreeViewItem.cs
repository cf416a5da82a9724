/*
 * Tree item for tags that creates its own type as the child container, so every nested level is a
 * TagTreeViewItem. A left mouse press, after base handling, raises a DragManager begin-drag
 * request carrying the mouse event. It then raises a SelectionAdorner select event at the press
 * position. Getting focus directly raises the same select event at the item's top-left corner.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    class TagTreeViewItem : GroupTreeViewItem
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new TagTreeViewItem();
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // The drag request is raised before the select event, so listeners receive the drag
            // request first.
            var dragRequest = new DragManager.RequestBeginDragEventArgs(DragManager.RequestBeginDragEvent);
            dragRequest.MouseDownEventArgs = e;
            RaiseEvent(dragRequest);

            SelectionAdorner.SelectEventArgs args = new SelectionAdorner.SelectEventArgs(SelectionAdorner.SelectEvent);
            args.MousePosition = e.GetPosition(this);
            RaiseEvent(args);
        }

        protected override void OnGotFocus(RoutedEventArgs e)
        {
            if (e.Source == e.OriginalSource)
            {
                // Do not process this event if it did not originate in this element (source is e.g. ComboBox Part_Popup)
                base.OnGotFocus(e);
                SelectionAdorner.SelectEventArgs args = new SelectionAdorner.SelectEventArgs(SelectionAdorner.SelectEvent);
                args.MousePosition = TranslatePoint(new Point(0, 0), this);
                RaiseEvent(args);
            }
        }
    }
}
