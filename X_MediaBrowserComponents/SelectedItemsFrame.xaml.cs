/*
 * Draws a frame around one browser list item, or, when that item is selected, around every visible
 * selected item, and sizes itself in MeasureOverride to cover those frames. The item's rectangle
 * comes from ItemsContainer, cast to BrowserListBox, using the record id of the DataContext item.
 * geometryGroup is rebuilt on each measure with one rectangle per framed item. An enclosing
 * DropFeedbackControl, if there is one, is placed relative to this item's rectangle.
 */
using System.Windows;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    internal partial class SelectedItemsFrame
    {
        private double _borderThickness;

        public static readonly DependencyProperty ItemsContainerProperty =
            DependencyProperty.Register("ItemsContainer", typeof (object), typeof(SelectedItemsFrame),
            new UIPropertyMetadata(0));

        public SelectedItemsFrame()
        {
            InitializeComponent();
            // Read once here, so later changes to the "borderThickness" resource do not affect the
            // frame.
            _borderThickness = (double) Resources["borderThickness"];
        }

        public object ItemsContainer
        {
            get { return GetValue(ItemsContainerProperty); }
            set { SetValue(ItemsContainerProperty, value); }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            var item = DataContext as IBrowserItemModel;
            var listContainer = (BrowserListBox)ItemsContainer;
            double halfBorderThickness = _borderThickness/2.0;
            Size requiredSize = new Size();
            geometryGroup.Children.Clear();

            // An empty rectangle means the item has no layout position in the list, so the frame
            // measures to zero with no geometry.
            Rect itemRect = listContainer.GetItemRect(item.RecordId);
            if (itemRect.IsEmpty)
                return requiredSize;

            // used to draw the frame around only this item
            // don't add it to the combined geometry group if this item isn't selected
            itemRect.Inflate(halfBorderThickness, halfBorderThickness);
            var rectangleGeometry = new System.Windows.Media.RectangleGeometry(itemRect);
            geometryGroup.Children.Add(rectangleGeometry);
            itemRect.Inflate(halfBorderThickness, halfBorderThickness);

            var dropFeedback = Braveren.AppFramework.WPF.VisualTree.FindAssignableParent<DropFeedbackControl>(this);
            // An unselected item frames only itself. The drop feedback is moved out by one
            // thickness so it lines up with the frame's outer edge.
            if (!item.LibraryModel.SelectedRecords.Contains(item.RecordId))
            {
                requiredSize.Width = itemRect.Width;
                requiredSize.Height = itemRect.Height;
                if (null != dropFeedback)
                {
                    dropFeedback.TopLeft =
                        new Point(-_borderThickness, -_borderThickness);
                }
                return requiredSize;
            }

            Rect rect = Rect.Empty;
            // if this item is selected, create a combined geometry group to include all the selected items
            foreach (Rect add in listContainer.SelectedItemsRectangles)
            {
                // Only selected rectangles that overlap the list's visible height, from 0 to
                // ActualHeight, are framed and counted in the size.
                if (
                    !add.IsEmpty
                    && (add.Bottom >= 0.0)
                    && (add.Top <= listContainer.ActualHeight))
                {
                    Rect itemRect2 = add;
                    itemRect2.Inflate(halfBorderThickness, halfBorderThickness);
                    rectangleGeometry = new RectangleGeometry(itemRect2);
                    geometryGroup.Children.Add(rectangleGeometry);
                    itemRect2.Inflate(halfBorderThickness, halfBorderThickness);
                    rect.Union(itemRect2);
                }
            }

            if (!rect.IsEmpty)
            {
                requiredSize.Width = rect.Width;
                requiredSize.Height = rect.Height;
            }
            if (null != dropFeedback)
            {
                dropFeedback.TopLeft =
                    new Point(rect.Left-itemRect.Left-_borderThickness, rect.Top-itemRect.Top-_borderThickness);
            }
            return requiredSize;
        }
    }
}
