/*
 * Provides the DVD menu list box: it turns off arrow-key navigation, takes keyboard focus on mouse
 * down, reports drop state and shrinks the drag feedback while items are dragged over it, and
 * serves as the ISelectionInfo source for a SelectionAdorner. OnApplyTemplate looks up the items
 * panel and scroll viewer parts, and OnLoaded attaches to the DragManager. The selection adorner
 * can only be built once both the items panel and a DVDMenuListModel DataContext with a
 * MenuSelectionModel are present, so TryLoadSelectionAdorner runs from both OnApplyTemplate and
 * OnLoaded. OnUnloaded detaches the adorner and unsubscribes from DragEnded, so a later Loaded can
 * set everything up again.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;


namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    public class DVDMenuListBox : BraverenListBox,
                                    ISelectionInfo<DVDMenuListBoxItem, IMenuListItem>
    {
        /// <summary>
        /// Holds the flags from the most recent OnCanDrop and goes back to None when the drag
        /// leaves or drops; as a dependency property it can be bound or used in style triggers.
        /// </summary>
        public DropFlags DropFlags
        {
            get { return (DropFlags)GetValue(DropFlagsProperty); }
            set { SetValue(DropFlagsProperty, value); }
        }

        public static readonly DependencyProperty DropFlagsProperty =
            DependencyProperty.Register("DropFlags", typeof(DropFlags),
            typeof(DVDMenuListBox), new PropertyMetadata(DropFlags.None));


        /// <summary>
        /// Not calling the base method stops ListBox from moving the selection with the arrow keys.
        /// </summary>
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // The DVD editor does not support keyboard arrow direction
        }


        protected override void OnKeyUp(KeyEventArgs e)
        {
            // The DVD editor does not support keyboard arrow direction
        }

    
        public DVDMenuListBox() : base()
        {
            this.Loaded += OnLoaded;
            this.Unloaded += OnUnloaded;

            // Together with the MouseDown handler, this keeps keyboard focus inside the list after
            // a click, even when the click lands on an item that does not take focus itself.
            this.Focusable = true;
            this.MouseDown += OnDVDMenuListBox_MouseDown;
        }


        void OnDVDMenuListBox_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (!this.IsKeyboardFocusWithin)
            {
                this.Focus();
            }
        }

        /// <summary>
        /// True while the DragManager's feedback offset has been replaced; it makes sure the
        /// original offset is captured once per drag and put back once.
        /// </summary>
        private bool _bOverrideDefaultDragFeedback = false;
        private Point? _initialDragFeedbackOverrideOffset;

        /// <summary>
        /// OnCanDrop can run many times during one drag, and the flag limits the scaling to the
        /// first call. The scale is the panel height divided by the feedback width, and the offset
        /// moves to the feedback's centre. For example, a panel 120 high and feedback 240 by 160
        /// give a scale of 0.5 and an offset of (120, 80). Scaling is skipped when there is no
        /// feedback, when the panel height is NaN or below 1, or when the feedback is shorter than
        /// the panel.
        /// </summary>
        private void ScaleDragFeedback()
        {
            if (!_bOverrideDefaultDragFeedback)      
            {
                if (DragManager.AttachedDragFeedback == null)
                    return;

                Size feedbackSize = DragManager.AttachedDragFeedback.RenderSize;

                double height = _myItemsPanel.ActualHeight;
                if (double.IsNaN(height) || height < 1 || feedbackSize.Height < height)
                    return;

                _initialDragFeedbackOverrideOffset = DragManager.DragFeedbackOverrideOffset;

                double scale = height / feedbackSize.Width;
                DragManager.AttachedDragFeedback.RenderTransform = new ScaleTransform(scale, scale);
                DragManager.AttachedDragFeedback.RenderTransformOrigin = new Point(0.5, 0.5);
                DragManager.DragFeedbackOverrideOffset = new Point(feedbackSize.Width/2, feedbackSize.Height/2);

                _bOverrideDefaultDragFeedback = true;
            }
        }

        /// <summary>
        /// Puts back the offset saved by ScaleDragFeedback and clears the flag so the next drag can
        /// scale again; the RenderTransform set on the feedback is not reset here.
        /// </summary>
        private void RestoreDragFeedbackOverride()
        {
            if (_bOverrideDefaultDragFeedback)
            {
                DragManager.DragFeedbackOverrideOffset = _initialDragFeedbackOverrideOffset;
                _bOverrideDefaultDragFeedback = false;
                _initialDragFeedbackOverrideOffset = null;
            }            
        }

        protected override void OnDragLeave(DragEventArgs e)
        {
            base.OnDragLeave(e);
            DropFlags = DropFlags.None;
        }

        protected override void OnDropped(object sender, DropEventArgs e)
        {
            base.OnDropped(sender, e);
            DropFlags = DropFlags.None;
        }

        /// <summary>
        /// Runs at the end of any drag, whether or not it ended on this list, so the feedback
        /// override never outlives its drag.
        /// </summary>
        private void OnDragManagerDragEnded(object sender, DraggingEventArgs e)
        {
            RestoreDragFeedbackOverride();
        }

        protected override void OnCanDrop(object sender, DropEventArgs e)
        {
            base.OnCanDrop(sender, e);
            DropFlags = e.DropFlags;
            ScaleDragFeedback();
        }


        /// <summary>
        /// Stops a repeated Loaded without a matching Unloaded from subscribing to DragEnded a
        /// second time.
        /// </summary>
        private bool _isLoaded = false;

        void OnLoaded( object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
                return;

            _isLoaded = true;

            var feedbackResource = this.FindResource("DropFeedbackControlStyleWithOffset") as Style;
            this.DropFeedBackStyle = feedbackResource;
            DragManager.DragEnded += OnDragManagerDragEnded;
            TryLoadSelectionAdorner();
        }

        /// <summary>
        /// Returns early if an adorner already exists. It builds nothing until the template has
        /// supplied the items panel and the DataContext is a DVDMenuListModel with a selection
        /// model, whichever of those comes last.
        /// </summary>
        void TryLoadSelectionAdorner()
        {
            if (_selectionAdorner != null)
                return;

            if (this.DataContext is DVDMenuListModel)
            {
                DVDMenuListModel listModel = this.DataContext as DVDMenuListModel;
                var selInfo = listModel.MenuSelectionModel;
                if (selInfo != null && _myItemsPanel != null)
                {
                    _selectionAdorner = new SelectionAdorner
                        <DVDMenuListBoxItem, IMenuListItem>(_myItemsPanel, this, selInfo);
                    _selectionAdorner.IsLassoEnabled = true;
                }
            }
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = false;

            if (_selectionAdorner != null)
            {
                _selectionAdorner.Detach();
                _selectionAdorner = null;
            }

            DragManager.DragEnded -= OnDragManagerDragEnded;
        }

        private SelectionAdorner<DVDMenuListBoxItem, IMenuListItem> _selectionAdorner;

        private Panel _myItemsPanel = null;
        private SoftScrollViewer _scrollViewer = null;

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // FindName returns null if a part is missing or is of another type; without a panel no
            // adorner is built, and without a scroll viewer Navigate does no scrolling.
            _myItemsPanel = this.Template.FindName("PART_ItemsPanel", this) as Panel;
            _scrollViewer = this.Template.FindName("PART_scrollViewer", this) as SoftScrollViewer;

            TryLoadSelectionAdorner();
        }

        protected override System.Windows.DependencyObject GetContainerForItemOverride()
        {
            // Uses the "ListBoxItemMargin" resource only when it is a double; otherwise each item
            // container gets a margin of 0.
            object resource = TryFindResource("ListBoxItemMargin");
            double margin = 0.0;
            if (resource != null && resource is double)
            {
                margin = (double)resource;
            }

            return new DVDMenuListBoxItem(margin);
        }

        #region ISelectionInfo Members

        /// <summary>
        /// Returns null when the DataContext is not a DVDMenuListModel.
        /// </summary>
        public IEnumerable<IMenuListItem> GetAllItems()
        {
            if (this.DataContext is DVDMenuListModel)
            {
                return ((DVDMenuListModel)DataContext).MenuList;
            }

            return null;
        }

        /// <summary>
        /// The first pass finds whichever of beginItem and endItem comes first in MenuList and
        /// swaps them if endItem does. The second pass then collects items from beginItem through
        /// endItem inclusive. Example: with the list A, B, C, D, beginning at C and ending at A,
        /// the first pass meets A first, so the pair is swapped and the result is A, B, C. If both
        /// items are the same, the result holds that one item. If beginItem is not in the list, the
        /// result is empty.
        /// </summary>
        public IEnumerable<IMenuListItem> GetItemsInRange(DVDMenuListBoxItem beginElement,
            IMenuListItem beginItem, DVDMenuListBoxItem endElement, IMenuListItem endItem)
        {
            DVDMenuListModel listModel = DataContext as DVDMenuListModel;
            if (listModel == null)
                return null;

            var items = listModel.MenuList;

            // determine direction (list begins with chapters displayed in right-to-left order).
            bool bScanRightward = false;
            foreach (IMenuListItem item in items)
            {
                if (item == beginItem)
                    break;  // confirmed leftward, so exit loop now!

                if (item == endItem)
                {
                    bScanRightward = true;  // there were none of the range up to now
                    break;
                }
            }
            if (bScanRightward)
            {
                // swap begin & end!
                IMenuListItem temp = endItem;
                endItem = beginItem;
                beginItem = temp;
            }

            List<IMenuListItem> rv = new List<IMenuListItem>();
            bool bScanning = false;
            foreach (IMenuListItem item in items)
            {
                if (!bScanning)
                {
                    if (item == beginItem)
                        bScanning = true;
                }
                if (bScanning)
                {
                    rv.Add(item);
                    if (item == endItem)
                        break;
                }
            }
            return rv;
        }

        public IEnumerable<IMenuListItem> GetItemsInRect(Rect rect)
        {
            // Rubber-band region selection is not supported here
            return null;
        }

        //  Return 'null' when no item is to be selected
        //         (including when the testElement is not a MenuListModelItem).
        //  Return the List of MenuListModelItem for only the ONE DataContext of testElement!
        //  (never return more than 1 item!)
        public IEnumerable<IMenuListItem> GetSelectableItems(DVDMenuListBoxItem testElement,
                                HitTestParameters adornedParam, HitTestParameters hitParam)
        {
            // If the location is specified, we must verify that it is over the thumbnail of the item!
            if (testElement.ThumbnailGrid != null)
            {
                // The thumbnail's content bounds are moved into _myItemsPanel coordinates, because
                // that is the element the adorner was built on and the space the hit parameters
                // are given in.
                Rect thumbRect = VisualTreeHelper.GetContentBounds(testElement.ThumbnailGrid);
                Point offset = testElement.ThumbnailGrid.TranslatePoint(thumbRect.TopLeft, _myItemsPanel);
                Rect adornedRect = new Rect(offset, thumbRect.Size);
                // A point must fall inside the thumbnail, and a lasso geometry need only overlap
                // it. Any other parameter type, or an item with no ThumbnailGrid, skips the check.
                if (adornedParam is PointHitTestParameters)
                {
                    PointHitTestParameters pointParams = (PointHitTestParameters)adornedParam;
                    Point point = pointParams.HitPoint;
                    if (!adornedRect.Contains(point))
                    {
                        // this point cannot be matched to be inside the element's thumbnail!
                        return null;
                    }
                }
                else if (adornedParam is GeometryHitTestParameters)
                {
                    GeometryHitTestParameters geoParams = (GeometryHitTestParameters)adornedParam;
                    Rect geoRect = geoParams.HitGeometry.Bounds;
                    if (!adornedRect.IntersectsWith(geoRect))
                    {
                        // this selection area does not match with the element's thumbnail!
                        return null;
                    }
                }


            }
            // The array always has exactly one slot; the cast leaves that slot null when the
            // element's DataContext is not a MenuListItem.
            DVDMenuListModel.MenuListItem[] rv = new DVDMenuListModel.MenuListItem[1];
            rv[0] = testElement.DataContext as DVDMenuListModel.MenuListItem;
            return rv;
        }



        /// <summary>
        /// Only First (leftward) and Last (rightward) move the focus; any other navigation value
        /// leaves predictedFocus null and returns the origin unchanged without scrolling.
        /// </summary>
        public void Navigate(DVDMenuListBoxItem originElement, IMenuListItem originItem,
                            SelectionAdornerNavigationPoint nav, Object param,
                            out DVDMenuListBoxItem visual, out IMenuListItem item)
        {
            DependencyObject predictedFocus = null;
            if (nav == SelectionAdornerNavigationPoint.First)
            {
                predictedFocus = originElement.PredictFocus(FocusNavigationDirection.Left);
            }
            else if (nav == SelectionAdornerNavigationPoint.Last)
            {
                predictedFocus = originElement.PredictFocus(FocusNavigationDirection.Right);
            }

            DVDMenuListBoxItem predictedElement = predictedFocus as DVDMenuListBoxItem;
            if (predictedElement != null)
            {
                visual = predictedElement;
                item = predictedElement.DataContext as IMenuListItem;

                // still need to prepare scroll position, in case it's needed,
                // so predict the next navigation, in prep for a possible 'ScrollLeft|Right'
                DependencyObject nextPredictedFocus = null;
                // Looks one step past the new element; if nothing focusable lies beyond it, the
                // view scrolls a line now so that the next call can find an element there.
                if (nav == SelectionAdornerNavigationPoint.First)
                {
                    nextPredictedFocus = predictedElement.PredictFocus(FocusNavigationDirection.Left);
                    DVDMenuListBoxItem tryItem = nextPredictedFocus as DVDMenuListBoxItem;
                    if (tryItem == null && _scrollViewer != null)
                    {
                        // nothing more towards the 'Left' so Scroll that away!
                        _scrollViewer.LineLeft();
                    }
                }
                else if (nav == SelectionAdornerNavigationPoint.Last)
                {
                    nextPredictedFocus = predictedElement.PredictFocus(FocusNavigationDirection.Right);
                    DVDMenuListBoxItem tryItem = nextPredictedFocus as DVDMenuListBoxItem;
                    if (tryItem == null && _scrollViewer != null)
                    {
                        // nothing more towards the 'Right' so Scroll that away!
                        _scrollViewer.LineRight();
                    }
                }

                return;
            }


            // NOTE:  if navigation is followed by special scrolling,
            //        because the normal focus-prediction would fail
            //        (e.g. occurs on the 2nd incremental iteration during keyup),
            //        then will find  predictedFocus == null,
            //                     and we will get here...
            if (_scrollViewer != null)
            {
                // scrolling will begin, so prepare the scroll viewer to do so
                //  Navigation needs to take place in DVD Editor, at same time!
                if (nav == SelectionAdornerNavigationPoint.First)
                {
                    _scrollViewer.LineLeft();
                }
                else if (nav == SelectionAdornerNavigationPoint.Last)
                {
                    _scrollViewer.LineRight();
                }
            }

            // if 'Leftmost' or 'Rightmost', else fall through to this...
            //   return same single item!
            visual = originElement;
            item = originItem;
        }



        #endregion

    }
}
