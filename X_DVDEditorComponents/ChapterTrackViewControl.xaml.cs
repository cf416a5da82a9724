/*
 * A timeline view of DVD chapters that keeps the DVDChapterListModel taken from its DataContext
 * and builds a selection adorner over its chapter thumbs on first load. It detaches that adorner
 * on unload. It serves the adorner's callbacks: range selection by start time, single-thumb hit
 * selection, and left/right moves found through focus prediction. A double click puts the timeline
 * scrubber at the clicked time and runs the model's add-chapter command, and the mouse-up that
 * follows is then marked handled.
 */
using System.Collections.Generic;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Resources;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// Interaction logic for ChapterTrackViewControl.xaml
    /// </summary>
    public partial class ChapterTrackViewControl : ChapterTrackViewControlBase, ISelectionInfo<ChapterThumbControl, IChapterListItem>
    {
        /// <summary>
        /// Updated only when the DataContext is a DVDChapterListModel, so any other DataContext
        /// value leaves the last model in place.
        /// </summary>
        private DVDChapterListModel _model;
        /// <summary>
        /// Exists only between an OnLoaded that found a model with a selection model and the next
        /// OnUnloaded.
        /// </summary>
        private SelectionAdorner<ChapterThumbControl, IChapterListItem> _selectionAdorner;
        #region Constructor
        public ChapterTrackViewControl()
        {
            InitializeComponent();
            // OnLoaded reads _model, so the DataContext must already hold the model at load time;
            // a model that arrives after Loaded gets no adorner until the control is unloaded and
            // loaded again.
            DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);
            Loaded += new RoutedEventHandler(OnLoaded);
            Unloaded += new RoutedEventHandler(OnUnloaded);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (DataContext is DVDChapterListModel)
            {
                _model = DataContext as DVDChapterListModel;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // A repeated Loaded without an Unloaded between them returns here, so a second adorner
            // is never attached on top of the first.
            if (_isLoaded)
            {
                return;
            }
            // Set before the model checks, so a load with no model still counts as loaded; only
            // OnUnloaded clears the flag.
            _isLoaded = true;

            if (_model == null)
            {
                return;
            }

            SelectionModel<IChapterListItem> selectionModel = _model.ChapterSelectionModel;
            if (selectionModel != null)
            {
                _selectionAdorner = new SelectionAdorner<ChapterThumbControl, IChapterListItem>(this, this, selectionModel);
                // Both adorner options are switched off before any user input reaches it.
                _selectionAdorner.EnableSelectionChangeEndedAfterDragging = false;
                _selectionAdorner.IsLassoEnabled = false;
            }
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Clearing the flag lets the next Loaded build a fresh adorner against whatever model
            // is current then.
            _isLoaded = false;
            if (_selectionAdorner != null)
            {
                _selectionAdorner.Detach();
                _selectionAdorner = null;
            }
        }
        #endregion
        #region ISelectionInfo
        /// <summary>
        /// Takes the model from DataContext and not from _model, and returns null when there is no
        /// model or either end item is null. The ends are swapped so begin has the earlier start,
        /// and every list item whose StartTime lies in that inclusive span is kept in list order.
        /// For example, begin 30 s and end 10 s are swapped, and items at 10, 20 and 30 s are
        /// returned while 35 s is not.
        /// </summary>
        public IEnumerable<IChapterListItem> GetItemsInRange(ChapterThumbControl beginElement, IChapterListItem beginItem, ChapterThumbControl endElement, IChapterListItem endItem)
        {
        
            DVDChapterListModel model = DataContext as DVDChapterListModel;
            if (model == null)
            {
                return null;
            }
            ChapterListCollection list = model.ChapterList;

            if (beginItem == null || endItem == null)
            {
                return null;
            }

            if (beginItem.StartTime > endItem.StartTime)
            {
                var tmp = endItem;
                endItem = beginItem;
                beginItem = tmp;
            }

            List<IChapterListItem> selectableList = new List<IChapterListItem>();

            foreach (var item in list)
            {
                if (item.StartTime >= beginItem.StartTime && item.StartTime <= endItem.StartTime)
                {
                    selectableList.Add(item);
                }
            }
            return selectableList;
        }

        public IEnumerable<IChapterListItem> GetAllItems()
        {
            return null;
        }

        public IEnumerable<IChapterListItem> GetItemsInRect(Rect rect)
        {
            return null;
        }

        /// <summary>
        /// Always returns a one-element array that holds the hit thumb's DataContext; that element
        /// is null when the DataContext is not a DVDChapterListModel.ChapterListItem.
        /// </summary>
        public IEnumerable<IChapterListItem> GetSelectableItems(ChapterThumbControl testElement, HitTestParameters adornedParam, HitTestParameters hitParam)
        {
            IChapterListItem[] currentItem = new DVDChapterListModel.ChapterListItem[1];
            currentItem[0] = testElement.DataContext as DVDChapterListModel.ChapterListItem;
            return currentItem;
        }

        /// <summary>
        /// Previous and Next map to left and right focus prediction from the origin thumb. Any
        /// other navigation point leaves focusedElement null, so the origin thumb and item come
        /// back unchanged. When a neighbouring thumb is found, its DataContext item is returned and
        /// the model scrolls to show it.
        /// </summary>
        public void Navigate(ChapterThumbControl originElement, IChapterListItem originItem, SelectionAdornerNavigationPoint nav, object param, out ChapterThumbControl visual, out IChapterListItem item)
        {
            DependencyObject focusedElement = null;
            if (nav == SelectionAdornerNavigationPoint.Previous)
            {
                focusedElement = originElement.PredictFocus(FocusNavigationDirection.Left);
            }
            else if (nav == SelectionAdornerNavigationPoint.Next)
            {
                focusedElement = originElement.PredictFocus(FocusNavigationDirection.Right);
            }

            ChapterThumbControl targetElem = focusedElement as ChapterThumbControl;
            if (targetElem != null)
            {
                visual = targetElem;
                item = targetElem.DataContext as IChapterListItem;
                if (_model != null)
                {
                    _model.UpdateScrollArea(item);
                }
            }
            else
            {
                visual = originElement;
                item = originItem;
            }
        }
        #endregion




        /// <summary>
        /// The scrubber is moved to the time under the pointer before AddChapterCommand runs, so
        /// the command runs with the scrubber already at that point. Nothing happens without a
        /// model and timeline model.
        /// </summary>
        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            base.OnMouseDoubleClick(e);
           
            if (_model != null && _model.TimelineModel != null)
            {
                _model.TimelineModel.ScrubberTime = GetTimeFromX(e.GetPosition(this).X, ActualWidth);
                _model.AddChapterCommand.Execute(null);
                // Marks the next mouse-up to be swallowed.
                _chainSelectRefuse = true;
            }
        }
        bool _chainSelectRefuse = false;
        /// <summary>
        /// Marks only the first mouse-up after a chapter-adding double click as handled and then
        /// clears the flag, so that release goes no further up the route; other mouse-ups pass
        /// through unchanged.
        /// </summary>
        protected override void OnMouseUp(MouseButtonEventArgs e)
        {
            if(_chainSelectRefuse == true) {
                _chainSelectRefuse = false;
                e.Handled = true;
            }
        }
        bool _isLoaded = false;
        
    }
}
