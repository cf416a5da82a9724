using System.Diagnostics.CodeAnalysis;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    public class DVDMenuListBoxItem : ListBoxItem
    {
        #region RoutedEvents
        
        public static readonly RoutedEvent MouseDoubleClickEvent;
        static DVDMenuListBoxItem()
        {
            MouseDoubleClickEvent = EventManager.RegisterRoutedEvent("MouseDoubleClick",
            RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(DVDMenuListBoxItem));
        }
        #endregion

        /// <summary>
        /// Stays null if the template lacks a Grid named PART_ThumbnailGrid; callers of
        /// ThumbnailGrid must allow that.
        /// </summary>
        private Grid _thumbnailGrid = null;

        public DVDMenuListBoxItem(double ListBoxItemRightMargin) : base()
        {
            
            this.Focusable = true;
            // Right margin only, giving the gap between horizontally laid out thumbnails.
            this.Margin = new Thickness(0,0,ListBoxItemRightMargin ,0);
            this.Padding = new Thickness(0);
                        
        }

        //-------------------------------------------------
        // Expose the thumbnail grid.
        public Panel ThumbnailGrid
        {
            get { return _thumbnailGrid; }
        }
        //-------------------------------------------------
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            object thumbnailPart = this.Template.FindName("PART_ThumbnailGrid", this);
            if (thumbnailPart is Grid)
            {
                _thumbnailGrid = thumbnailPart as Grid;
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // force the selection over drag or context menu.
            if (this.IsSelected)
            {
                // Deselecting first makes the selection change fire again even when the item was
                // already selected.
                this.IsSelected = false;
            }
            this.IsSelected = true;

            // Focus moves here because the base click handling is not called.
            this.Focus();                  
        }

        /// <summary>
        /// Left empty so ListBoxItem's own selection handling does not run on top of ours.
        /// </summary>
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            //Disable default, we set the selection on left button down
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            // Disable default, this allow us set the selection on the context menu open event.
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            //For Nav pane keyboard navigation support we disable this, and handle it on the list box.
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // For Nav pane keyboard navigation we disable our key up event handler.
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
            // Raises the item-level routed event with this item as source; the view listens for it
            // to open the menu for editing.
            this.RaiseEvent(new RoutedEventArgs(MouseDoubleClickEvent, this));
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            StateButton button = e.OriginalSource as StateButton;  
        }
    }
}
