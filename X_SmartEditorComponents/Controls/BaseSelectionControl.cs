/*
 * Provides a base for a tile list of media clips that works with a selection adorner for mouse,
 * lasso and arrow-key selection. Subclasses supply the tile panel and the scroll viewer. The
 * DataContext must be a SmartModel, and IsAudioContainer chooses whether that model's audio or
 * video lists, selection model and metadata names are used. Assigning Clips rebuilds the panel's
 * items, and the adorner calls back through the ISelectionInfo methods to get positions for
 * ranges, rectangles, hits and arrow moves. InitSelectionLogic builds the adorner and subscribes
 * to the model, and DeinitSelectionLogic undoes that; while subscribed, list changes refresh Clips
 * and selection changes scroll the last selected item into view.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Braveren.AppFramework.WPF;
using System.Collections.Generic;
using System.Windows.Media;
using System.ComponentModel;
using Braveren.AppFramework;
using System.Linq;

namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
    /// <summary>
    /// Selected values are uint positions in Panel.Items, but GetItemsInRect and GetSelectableItems
    /// return MediaItem.Index, so each item's Index is expected to equal its position in Clips.
    /// </summary>
    public abstract class BaseSelectionControl : UserControl, ISelectionInfo<FrameworkElement, uint>
    {
        #region Private fields
        /// <summary>
        /// Created on the first InitSelectionLogic call and set back to null by
        /// DeinitSelectionLogic; the lasso and mouse-up callbacks forward values only while it
        /// exists.
        /// </summary>
        protected SelectionAdorner<FrameworkElement, uint> _selectionAdorner;
        #endregion

        #region Protected properties

        protected abstract VirtualizingTilePanel Panel { get; }
        protected abstract SoftScrollViewer ScrollViwer { get; }

        #endregion

        #region Dependency properties

        #region IsAudioContainer

        public static readonly DependencyProperty IsAudioContainerProperty =
            DependencyProperty.Register("IsAudioContainer", typeof(bool), typeof(BaseSelectionControl), new FrameworkPropertyMetadata(false));

        public bool IsAudioContainer
        {
            get { return (bool)GetValue(IsAudioContainerProperty); }
            set { SetValue(IsAudioContainerProperty, value); }
        }

        #endregion

        #region Clips

        /// <summary>
        /// The default is one empty list held in the metadata, which every instance shares until it
        /// sets its own value.
        /// </summary>
        public static readonly DependencyProperty ClipsProperty =
            DependencyProperty.Register("Clips", typeof(IList<MediaItem>), typeof(BaseSelectionControl), new FrameworkPropertyMetadata(new List<MediaItem>(),
                new PropertyChangedCallback(ClipsPropertyChanged)));

        public IList<MediaItem> Clips
        {
            get
            {
                return (IList<MediaItem>)GetValue(ClipsProperty);
            }
            set
            {
                // Assigning the same clips in the same order through this wrapper is skipped, so
                // the panel is not rebuilt; bindings and direct SetValue calls do not pass through
                // this check.
                if (!Clips.SequenceEqual(value))
                {
                    SetValue(ClipsProperty, value);
                }
            }
        }

        #region Dependency property event handlers

        private static void ClipsPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bs = d as BaseSelectionControl;

            if (bs == null) return;

            // Builds a new collection on each change, so the panel never holds the model's list
            // itself.
            bs.Panel.Items = bs.GetConvertedItems(bs.Clips);
        }

        #endregion
        #endregion

        #region ScrollingFields

        public static readonly DependencyProperty ScrollingFieldsProperty =
            DependencyProperty.Register("ScrollingFields", typeof(double), typeof(BaseSelectionControl), new FrameworkPropertyMetadata(0.05d));

        public double ScrollingFields
        {
            get { return (double)GetValue(ScrollingFieldsProperty); }
            set { SetValue(ScrollingFieldsProperty, value); }
        }

        #endregion

        #region IsLassoEnabled

        public static readonly DependencyProperty IsLassoEnabledProperty =
            DependencyProperty.Register("IsLassoEnabled", typeof(bool), typeof(BaseSelectionControl), new PropertyMetadata(true, OnIsLassoEnabledChanged));

        public bool IsLassoEnabled
        {
            get { return (bool)GetValue(IsLassoEnabledProperty); }
            set { SetValue(IsLassoEnabledProperty, value); }
        }

        #region Dependency property event handlers

        private static void OnIsLassoEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bs = d as BaseSelectionControl;
            // While no adorner exists, the value is only stored; InitSelectionLogic copies it when
            // it creates the adorner.
            if (bs != null && bs._selectionAdorner != null)
            {
                bs._selectionAdorner.IsLassoEnabled = bs.IsLassoEnabled;
            }
        }

        #endregion
        #endregion

        #region SelectOnMouseUp

        public static readonly DependencyProperty SelectOnMouseUpProperty =
            DependencyProperty.Register("SelectOnMouseUp", typeof(bool), typeof(BaseSelectionControl), new PropertyMetadata(true, OnSelectOnMouseUpChanged));

        public bool SelectOnMouseUp
        {
            get { return (bool)GetValue(SelectOnMouseUpProperty); }
            set { SetValue(SelectOnMouseUpProperty, value); }
        }

        #region Dependency property event handlers

        private static void OnSelectOnMouseUpChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var bs = d as BaseSelectionControl;
            if (bs != null && bs._selectionAdorner != null)
            {
                bs._selectionAdorner.SelectOnMouseUp = bs.SelectOnMouseUp;
            }
        }

        #endregion
        #endregion

        #endregion

        #region Protected Properties

        protected SmartModel SmartModel
        {
            get
            {
                // Yields null when DataContext is not a SmartModel; the accessors below
                // dereference it without a check.
                return DataContext != null ? DataContext as SmartModel : null;
            }
        }

        protected SelectionModel<uint> SelectionModel
        {
            get
            {
                return IsAudioContainer ? SmartModel.SelectionAudioModel : SmartModel.SelectionVideoModel;
            }
        }

        protected List<MediaItem> ItemsList
        {
            get
            {
                return IsAudioContainer ? SmartModel.AudioList : SmartModel.VideoList;
            }
        }

        protected IList<uint> SelectedItemsList
        {
            get
            {
                return IsAudioContainer ? SmartModel.SelectedAudioItems : SmartModel.SelectedVideoItems;
            }
        }

        protected String ItemsListPropertyName
        {
            get
            {
                return IsAudioContainer ? TransferingMetadata.AudioItemsListPropertyName : TransferingMetadata.VideoItemsListPropertyName;
            }
        }

        protected String ItemsListDataName
        {
            get
            {
                return IsAudioContainer ? TransferingMetadata.AudioItemsListDataName : TransferingMetadata.VideoItemsListDataName;
            }
        }

        #endregion

        #region Public methods
        /// <summary>
        /// Requires a SmartModel DataContext. The adorner is built only on the first call, but both
        /// event subscriptions are added on every call, so each call should be paired with
        /// DeinitSelectionLogic. The lasso and mouse-up flags are copied here because their
        /// callbacks do not forward while no adorner exists.
        /// </summary>
        public virtual void InitSelectionLogic()
        {
            if (SelectionModel != null)
            {
            SelectionModel.SelectedItems.PropertyChanged += new PropertyChangedEventHandler(OnSelectionModelPropertyChanged);
                if (_selectionAdorner == null)
                {
                    _selectionAdorner = new SelectionAdorner<FrameworkElement, uint>(this.ScrollViwer, this, SelectionModel);
                    _selectionAdorner.ModifySelectionModel = true;
                    _selectionAdorner.IsLassoEnabled = this.IsLassoEnabled;
                    // FindResource throws when the key can't be found, so both skin brushes must
                    // be reachable from this control.
                    _selectionAdorner.LassoBorderBrush = this.FindResource("SkinLassoBorderBrush") as Brush;
                    _selectionAdorner.LassoBorderThickness = 1.5;
                    _selectionAdorner.LassoFillBrush = this.FindResource("SkinLassoFillBrush") as Brush;
                    _selectionAdorner.SelectOnPreviewMouseDown = false;
                    _selectionAdorner.SelectOnMouseUp = this.SelectOnMouseUp;
                }
            }
            this.SmartModel.PropertyChanged += new PropertyChangedEventHandler(SmartModel_PropertyChanged);
        }

        /// <summary>
        /// SelectionModel is looked up again from the current DataContext and IsAudioContainer, so
        /// both must be unchanged since InitSelectionLogic for the handler to come off the same
        /// object.
        /// </summary>
        public virtual void DeinitSelectionLogic()
        {
            this.SmartModel.PropertyChanged -= new PropertyChangedEventHandler(SmartModel_PropertyChanged);
            if (_selectionAdorner != null)
            {
                _selectionAdorner.Detach();
                _selectionAdorner = null;
                SelectionModel.SelectedItems.PropertyChanged -= new PropertyChangedEventHandler(OnSelectionModelPropertyChanged); 
            }
        }
        #endregion

        #region ISelectionInfo<FrameworkElement,uint> Members
        /// <summary>
        /// Ignores the elements and returns every position between the two items in ascending
        /// order, clipped to the last index. Example: with 5 items, begin 7 and end 2 give 2, 3, 4;
        /// begin 6 and end 9 give an empty list because 6 is past index 4.
        /// </summary>
        public IEnumerable<uint> GetItemsInRange(FrameworkElement beginElement, 
                                                  uint beginItem, 
                                                  FrameworkElement endElement, 
                                                  uint endItem)
        {
            var itemsRange = new List<uint>();

            if (this.Panel == null || this.Panel.Items == null || this.Panel.Items.Count == 0) 
                return itemsRange;

            // Count is at least 1 here, so the subtraction can't wrap below zero.
            var totalItems = (uint)(Panel.Items.Count - 1);
            var firstItem = Math.Min(beginItem, endItem);
            if (firstItem > totalItems) 
                return itemsRange;

            var lastItem = Math.Max(beginItem, endItem);
            if (lastItem > totalItems) lastItem = totalItems;

            for (uint i = firstItem; i <= lastItem; i++ )
                itemsRange.Add(i);

            return itemsRange;
        }


        public IEnumerable<uint> GetAllItems() { return null; }

        public IEnumerable<uint> GetItemsInRect(Rect rect)
        {
            var itemsRange = new List<uint>();

            // The rectangle arrives in this control's coordinates; only its corner is translated
            // into panel space, and the size is kept as given.
            var panelPoint = TranslatePoint(rect.TopLeft, Panel);
            var panelRectangle = new Rect(panelPoint.X, panelPoint.Y, rect.Width, rect.Height);
            var items = Panel.GetItemsInRect(panelRectangle);

            // The panel's items come from Clips, so each one is cast to MediaItem and its Index is
            // collected.
            foreach (MediaItem item in items)
            {
                itemsRange.Add(item.Index);
            }

            return itemsRange;
        }

        /// <summary>
        /// A hit on anything whose DataContext is not a MediaItem yields null, not an empty
        /// sequence.
        /// </summary>
        public IEnumerable<uint> GetSelectableItems(FrameworkElement testElement, HitTestParameters adornedParam, HitTestParameters hitParam)
        {
            var mediaItemTest = testElement.DataContext as MediaItem;
            if (mediaItemTest == null) return null;

            return new uint[] { mediaItemTest.Index };
        }

        /// <summary>
        /// The target element is always the origin element. The position stops at the list edges
        /// instead of wrapping, and row moves use the number of tiles that fit in the panel's
        /// rendered width.
        /// </summary>
        public void Navigate(FrameworkElement originElement, 
            uint originItem, 
            SelectionAdornerNavigationPoint nav, 
            object param, 
            out FrameworkElement targetControl, 
            out uint item)
        {
            targetControl = originElement;
            uint targetWrapPanelIndex = originItem;
            switch (nav)
            {
                case SelectionAdornerNavigationPoint.Previous:
                    if (targetWrapPanelIndex > 0) targetWrapPanelIndex--;
                    break;
                case SelectionAdornerNavigationPoint.Next:
                    // With no clips, Count - 1 is -1 and the mixed uint/int comparison is done as
                    // long, so the position stays the same.
                    if (targetWrapPanelIndex < Clips.Count - 1) targetWrapPanelIndex++;
                    break;
                case SelectionAdornerNavigationPoint.Up:
                    // Example: with 4 tiles per row, position 6 moves to 2, and position 2 gives
                    // -2, which is clamped to 0.
                    int itemsPerRow = Panel.CalculateChildrenPerRow(Panel.RenderSize.Width);
                    int newIndex = (int)targetWrapPanelIndex - itemsPerRow;
                    if (newIndex >= 0)
                    {
                        targetWrapPanelIndex = (uint)newIndex;
                    }
                    else
                    {
                        targetWrapPanelIndex = 0;
                    }
                    break;
                case SelectionAdornerNavigationPoint.Down:
                    int itemsPerRow2 = Panel.CalculateChildrenPerRow(Panel.RenderSize.Width);
                    // Example: with 10 clips and 4 per row, position 7 gives 11, which is past the
                    // last index 9, so it lands on 9.
                    int newIndex2 = (int)targetWrapPanelIndex + itemsPerRow2;
                    if (newIndex2 > Clips.Count - 1)
                    {
                        targetWrapPanelIndex = (uint)(Clips.Count - 1);
                    }
                    else
                    {
                        targetWrapPanelIndex = (uint)(newIndex2);
                    }
                    break;
                case SelectionAdornerNavigationPoint.First:
                    targetWrapPanelIndex = 0;
                    break;
                case SelectionAdornerNavigationPoint.Last:
                    if (Panel.GetPaddedItemsCount() > 0)
                    {
                        //to avoid negative index when queue is empty
                        targetWrapPanelIndex = (uint)(Panel.GetPaddedItemsCount() - 1);
                    }
                    else
                    {
                        targetWrapPanelIndex = 0;
                    }
                    break;
                default:
                    break;
            }
            item = targetWrapPanelIndex;
        }


        #endregion

        #region Protected methods

        /// <summary>
        /// Gives the panel an empty collection so Panel.Items is not null before any Clips value
        /// arrives.
        /// </summary>
        protected void Init()
        {
            IList<MediaItem> newItemsSource = new List<MediaItem>();

            Panel.Items = GetConvertedItems(newItemsSource);
        }

        #endregion

        #region Private methods

        private BraverenObservableCollection<object> GetConvertedItems(IList<MediaItem> items)
        {
            return new BraverenObservableCollection<object>(items.Select(clipItemModel => (object)clipItemModel));
        }

        #endregion

        #region Event Handlers

        private void SmartModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only the list property for this container's kind counts. countFrom keeps the count
            // from before the reassignment; example: 3 clips replaced by a list of 5 clears the
            // selection, while a list of 3 or fewer keeps it.
            if (e.PropertyName == ItemsListPropertyName)
            {
                int countFrom = Clips.Count;

                Clips = ItemsList;

                if (ItemsList.Count > countFrom)
                {
                    SelectedItemsList.Clear();
                }
            }
        }

        /// <summary>
        /// Handle the PropertyChanged event of the SelectionModel's SelectedItems property so we can make sure it's visible.
        /// </summary>
        /// <param name="sender">The object firing the event</param>
        /// <param name="e">Optional: event-specific data</param>
        private void OnSelectionModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (SelectedItemsList == null || SelectedItemsList.Count == 0) return;
            // The last selected entry is the item brought into view, and its value is used as a
            // position in Panel.Items.
            int selectedIndex = Convert.ToInt32(SelectedItemsList[SelectedItemsList.Count - 1]);

            if (Panel.Items == null || Panel.Items.Count == 0 || selectedIndex < 0 || selectedIndex > Panel.Items.Count - 1)
                return;

            if (ScrollViwer.ScrollableHeight <= 0d) //no need to scroll we already visable
                return;

            object element = Panel.Items[selectedIndex];

            // The rectangle is compared directly with VerticalOffset, so it is taken in the
            // scrolled content's coordinates.
            Rect rectItem = Panel.GetItemRealm(element);

            double offset = ScrollViwer.VerticalOffset;
            double visibleBottomLine = offset + ScrollViwer.ViewportHeight;
            // Both margins are zero, so the item ends up flush with the viewport edge.
            double verticalOffset = 0d;
            double additionalOffset = 0d;
            
            // A viewport shorter than the item scrolls to the top; an item above the view is
            // aligned to the top edge, and one below is aligned to the bottom edge. Example:
            // offset 100, viewport 200, item bottom 360 gives 100 + 360 - 300 = 160.
            if ((visibleBottomLine - offset) < rectItem.Height)
            {
                ScrollViwer.ScrollToVerticalOffsetHard(0d);
            }
            else if (rectItem.Top + additionalOffset < offset)
            {
                ScrollViwer.ScrollToVerticalOffsetHard(rectItem.Top - verticalOffset);
            }
            else if (rectItem.Bottom - additionalOffset > visibleBottomLine)
            {
                ScrollViwer.ScrollToVerticalOffsetHard(offset + rectItem.Bottom - visibleBottomLine + verticalOffset);
            }
        }
        #endregion
    }
}
