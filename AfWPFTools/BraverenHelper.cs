using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Lets a selection adorner query and walk the selectable items of a visual without knowing its
    /// layout.
    /// </summary>
    public interface ISelectionInfo<TVisual, TDataItem>
    {
        IEnumerable<TDataItem> GetSelectableItems(TVisual testElement, HitTestParameters adornedParam, HitTestParameters hitParam);

        /// <summary>
        /// Moves from an origin element and item in the given direction and returns the new element
        /// and item through the out parameters.
        /// </summary>
        void Navigate(TVisual originElement, TDataItem originItem, SelectionAdornerNavigationPoint nav, object param, out TVisual visual, out TDataItem item);

        IEnumerable<TDataItem> GetItemsInRect(Rect rect);

        /// <summary>
        /// Yields the items between two element and item pairs, as used for range selection.
        /// </summary>
        IEnumerable<TDataItem> GetItemsInRange(TVisual beginElement, TDataItem beginItem, TVisual endElement, TDataItem endItem);

        IEnumerable<TDataItem> GetAllItems();
    }

    /// <summary>
    /// Reports why activation changed, so a receiver can react differently to keyboard and mouse
    /// activation.
    /// </summary>
    public enum ActivationChangeInfo
    {
        /// <summary>
        /// The default. Nothing out of the ordinary happened
        /// </summary>
        None,

        /// <summary>
        /// The change in activation is a result of keyboard navigation
        /// (Tabbing between controls, for example)
        /// </summary>
        KeyboardNavigation,

        /// <summary>
        /// The change in activation is a result of a mouse click, such
        /// as when a user clicks on a control or link somewhere on the window
        /// </summary>
        Click,

        /// <summary>
        /// The change in activation is a result of a command
        /// </summary>
        Command
    };
}
