using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// Derived from ListBoxItem, this class implements the ability to move the 'End' marker
    /// to the left of its normal display position
    /// (which has its right edge flush with its container's right edge).
    /// We need to move it so that its left edge is flush with its container's right edge.
    /// The ChapterTrackListBox will keep track of which item is flagged as 'End',
    /// and make all items appear normally, except the one with an 'End' marker!
    /// </summary>
    public class ChapterTrackListBoxItem :ListBoxItem
    {
        public ChapterTrackListBoxItem()
		{
            this.DataContextChanged += this.ChapterTrackListBoxItem_DataContextChanged;
            this.SizeChanged += ChapterTrackListBoxItem_SizeChanged;
        }

        void ChapterTrackListBoxItem_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            UpdateMarkerPosition();
        }

        void ChapterTrackListBoxItem_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateMarkerPosition();
        }

        private void UpdateMarkerPosition()
        {
            if (this.DataContext is IChapterListItem)
            {
                IChapterListItem itemModel = this.DataContext as IChapterListItem;
                // Only End items get a transform; an existing transform is not cleared when the
                // DataContext changes to another type.
                if (itemModel.ItemType == ChapterListItemType.End)
                {
                    // Shifting by the full width moves the marker from ending at the right edge to
                    // starting there; e.g. a 40-wide item is translated by -40. It is recalculated
                    // on size changes so the shift tracks ActualWidth.
                    TranslateTransform trans = new TranslateTransform(-this.ActualWidth, 0.0);
                    this.RenderTransform = trans;
                }
            }
        }


        //  because the ChapterTrackListBoxItem's parent is a Panel with its ClipToBounds == false,
        //  we need the item to hit-test, and capture the MouseDown event,
        //  but only respond at the mouse-up-inside-bounds event!
        //  This prevents clicking on the "Deleted Chapter" ('End markder')
        //  and having that item automatically selected without mouse move/up confirmation...

        // As this technique doesn't work on ListBoxItems directly,
        // we need to set e.Handled = false and simulate a ListBoxItem 
        // that has the same 'mosue button' down status during mouse move/up,
        // otherwise there is no capture, Panel won't forward events, etc...:
        #region Mouse Over/mouse down and move testing
        protected override void OnMouseDown(MouseButtonEventArgs e)
        {
            // Leaving the event unhandled lets the parent panel see the press and capture the
            // mouse, so selection waits for the matching mouse up inside bounds instead of
            // occurring on press.
            e.Handled = false;
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = false;
        }

        protected override void OnMouseRightButtonDown(MouseButtonEventArgs e)
        {
            e.Handled = false;
        }
        #endregion Mouse Over/mouse down and move testing


    }

    /// <summary>
    /// The chapter track's list: its items' containers are ChapterTrackListBoxItems.
    /// </summary>
    public class ChapterTrackListBox : ListBox
    {
        protected override DependencyObject GetContainerForItemOverride()
        {
            return new ChapterTrackListBoxItem();
        }

        protected override bool IsItemItsOwnContainerOverride(object item)
        {
            return item is ChapterTrackListBoxItem;
        }
    }
}
