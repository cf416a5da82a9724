/*
 * Supplies range selection and keyboard navigation for the tag editor's list, working on the
 * editor model's Tags collection and the TagListItem visuals that show them. GetItemsInRange
 * orders the two endpoints by their position in Tags and returns every tag between them, and
 * Navigate moves up or down using WPF focus prediction.
 */
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using System.Windows.Media;
using System.Windows;
using System.Collections.Generic;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    class TagEditorListSelectionInfo : ISelectionInfo<TagListItem, Tag>
    {
        TagEditorModel _tagEditorModel;

        public TagEditorListSelectionInfo(TagEditorModel model)
        {
            _tagEditorModel = model;
        }

        public IEnumerable<Tag> GetItemsInRange(TagListItem beginElement, Tag beginItem, TagListItem endElement, Tag endItem)
        {
            // first check which one is first
            bool swap = false;
            // Whichever endpoint appears first in Tags decides the order; if endItem comes first
            // the endpoints are swapped.
            foreach (Tag tag in _tagEditorModel.Tags)
            {
                if (tag == beginItem)
                {
                    break;
                }
                if (tag == endItem)
                {
                    swap = true;
                    break;
                }
            }
            if (swap)
            {
                Tag temp = endItem;
                endItem = beginItem;
                beginItem = temp;
            }

            // For example, with Tags [a, b, c, d], begin c and end a, the swap gives a to c and
            // the result is [a, b, c]; begin equal to end yields just that tag.
            List<Tag> result = new List<Tag>();
            bool append = false;
            foreach (Tag tag in _tagEditorModel.Tags)
            {
                if (!append && tag == beginItem)
                {
                    append = true;
                }
                if (append)
                {
                    result.Add(tag);
                    // If endItem never appears after beginItem, collection runs to the end of the
                    // list; if beginItem is absent, the result is empty.
                    if (tag == endItem)
                        break;
                }
            }
            return result;
        }

        public IEnumerable<Tag> GetAllItems()
        {
            return null;
        }

        public IEnumerable<Tag> GetItemsInRect(Rect rect)
        {
            return null;
        }

        public IEnumerable<Tag> GetSelectableItems(TagListItem testElement, HitTestParameters adornedParam, HitTestParameters hitParam)
        {
            // Always returns exactly one element, the tag bound to the element; it is null when
            // the DataContext is not a Tag.
            return new Tag[] { testElement.DataContext as Tag };
        }

        public void Navigate(TagListItem originElement, Tag originItem, SelectionAdornerNavigationPoint nav, object param,
            out TagListItem visual, out Tag item)
        {
            DependencyObject nextVisual = null;
            // Only Up and Down are handled; every other navigation point leaves nextVisual null
            // and so keeps the origin.
            if (nav == SelectionAdornerNavigationPoint.Down)
            {
                nextVisual = originElement.PredictFocus(FocusNavigationDirection.Down);
            }
            else if (nav == SelectionAdornerNavigationPoint.Up)
            {
                nextVisual = originElement.PredictFocus(FocusNavigationDirection.Up);
            }
            TagListItem nextItem = nextVisual as TagListItem;
            if (nextItem != null)
            {
                visual = nextItem;
                item = nextItem.DataContext as Tag;
            }
            else
            {
                // When no TagListItem lies in that direction, the origin element and item are
                // returned, so the selection stays where it is.
                visual = originElement;
                item = originItem;
            }
        }
    }
}
