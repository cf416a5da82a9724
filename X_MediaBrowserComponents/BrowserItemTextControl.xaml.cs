using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    internal partial class BrowserItemTextControl : BrowserItemControlBase
    {
        private static readonly double _margin = 2;
        private static readonly double _initialControlHeight = 20;
        private ScaleTransform _layoutTransform = new ScaleTransform();
        private List<IBrowserColumnFieldView> _columnViews = new List<IBrowserColumnFieldView>();

        public BrowserItemTextControl()
        {
            InitializeComponent();
        }

        public static double GetItemHeightForItemDisplaySize(double itemDisplaySize)
        {
            // The item height is the display size plus a 2-pixel margin on each side, so 40 gives
            // 44.
            return itemDisplaySize + _margin * 2;
        }

        #region OVERRIDES

        // From BrowserItemControlBase
        protected override void InitFromItemModelOverride()
        {
            OnLibraryModelChanged(ItemModel.LibraryModel);
            UpdateTextSize();
            SetBorderState();
        }

        // From BrowserItemControlBase
        protected override void OnLoaded(Object sender, RoutedEventArgs e)
        {
            UpdateTextSize();

            base.OnLoaded(sender, e);
        }

        // From BrowserItemControlBase
        protected override void OnUnloaded(Object sender, RoutedEventArgs e)
        {
            itemBorder.Opacity = 1;
            itemBorder.BorderBrush = null;

            base.OnUnloaded(sender, e);
        }

        // From BrowserItemControlBase
        protected override DragFeedbackControl CreateCustomFeedbackControl(ref Nullable<Point> offset)
        {
            DbRecord rec = ItemModel.Record;
            if (rec == null)
                return null;

            TextBlock tb = new TextBlock();
            tb.Text = rec.DisplayName;
            tb.HorizontalAlignment = HorizontalAlignment.Center;
            tb.VerticalAlignment = VerticalAlignment.Center;
            tb.TextAlignment = TextAlignment.Center;
            tb.Style = FindResource("Skin02_BrowserTextItemTextBlockStyle") as Style;
            
            tb.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));

            // offset point relative to center top of element
            offset = new Point(0.5 * tb.DesiredSize.Width, -10);
            return new DragFeedbackControl(tb);
        }

        #endregion

        private void CreateFieldViews(IMediaLibraryModel libraryModel)
        {
            if (libraryModel == null)
            {
                return;
            }

            // Wipe out the old column views
            _columnViews.Clear();
            // The grid and _columnViews are cleared together so view indices keep matching grid
            // columns.
            itemGrid.Children.Clear();

            GridColumnHelper.SyncHeaderGridColumnCount(itemGrid, libraryModel.Columns.Count);

            // Add the new ones
            int i;
            ColumnDefinition columnDef;
            for (i = 0; i < itemGrid.ColumnDefinitions.Count; ++i)
            {
                columnDef = itemGrid.ColumnDefinitions[i];

                // The column width is driven by the model (namely stuff like name column width)
                BindingOperations.SetBinding(columnDef, ColumnDefinition.WidthProperty,
                                             new Binding("ColumnWidth") { Source = libraryModel.Columns[i] });
            }

            int colIndex = 0;
            IBrowserColumnFieldView columnView;
            foreach (IBrowserColumnModel columnModel in libraryModel.Columns)
            {
                // Assumes every column model maps to an IBrowserColumnFieldView. A null here fails
                // on the next line.
                columnView = ModelViewManager.GetView(columnModel) as IBrowserColumnFieldView;
                _columnViews.Add(columnView);
                Grid.SetColumn(columnView.UIElement, colIndex);
                itemGrid.Children.Add(columnView.UIElement);

                // Apply the same LayoutTransform as with the column headers
                // so they shrink/grow for each item display size change
                columnView.UIElement.LayoutTransform = _layoutTransform;

                // Constrain each item's height for determining the scale when
                // item display size changes via pixel height instead of the
                // built-in font size so we get more granularity
                columnView.UIElement.Height = _initialControlHeight;

                columnView.UIElement.Margin = new Thickness(2, 0, 2, 0);

                ++colIndex;
            }
        }

        private bool HaveColumnsChanged(IMediaLibraryModel libraryModel)
        {
            if (libraryModel == null)
                return false;

            // Model null and view list has columns
            if (libraryModel.Columns == null)
                return _columnViews.Count > 0;

            if(libraryModel.Columns.Count != _columnViews.Count)
                return true;

            int colIndex = 0;
            foreach (IBrowserColumnModel columnModel in libraryModel.Columns)
            {
                // Compared by reference and in order, so reordering the same columns also counts
                // as a change.
                if (_columnViews[colIndex].Model != columnModel)
                    return true;

                ++colIndex;
            }

            return false;
        }

        private void UpdateTextSize()
        {
            if (ItemModel == null)
                return;

            // This is the height of all the column children in the item grid
            itemGrid.Height = GetItemHeightForItemDisplaySize(ItemModel.LibraryModel.ItemDisplaySize);

            // Ratio of current item height to initial item height
            // This will tell us how to layout transform the
            // column views to adjust their font size, etc.
            double scale = itemGrid.Height / _initialControlHeight;
            _layoutTransform.ScaleX = scale;
            _layoutTransform.ScaleY = scale;
        }

        // This is an overridable method in the base class
        // that should be called whenever the data content
        // changes or, no doubt, other properties.
        protected override void UpdateUiFromItemModel(bool forceReload)
        {
            if (ItemModel.Record == null)
                return;

            foreach (IBrowserColumnFieldView columnView in _columnViews)
                columnView.UpdateContent(ItemModel);

            SetBorderState();
        }

        // From BrowserItemControlBase
        protected override void OnLibraryModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnLibraryModelPropertyChanged(sender, e);

            // Size changes are ignored unless the details view is showing. UpdateTextSize runs
            // again on load and on init.
            if (ItemModel == null || ItemModel.LibraryModel.ItemDisplay != ItemDisplayStyle.Text)
                return;

            if (e.PropertyName == "ItemDisplaySize")
            {
                UpdateTextSize();
            }
        }

        private void OnLibraryModelChanged(IMediaLibraryModel model)
        {
            if (HaveColumnsChanged(model) == true)
                CreateFieldViews(model);
        }

        // From BrowserItemControlBase
        protected override void ChangeCaption()
        {
            foreach (ColumnEditTextFieldView columnView in _columnViews.OfType<ColumnEditTextFieldView>())
            {
                if (columnView.Model is NameColumnModel)
                {
                    columnView.GoToEditMode();
                }
            }
        }

        // Handler for MouseLeftButtonDown
        private void OnMouseLeftButtonDown(Object sender, MouseButtonEventArgs e)
        {
            foreach (ColumnEditTextFieldView columnView in _columnViews.OfType<ColumnEditTextFieldView>())
            {
                if (columnView.Model is NameColumnModel)
                {
                    columnView.ExitEditMode();
                }
            }
        }

        // From BrowserItemControlBase
        protected override void OnLibraryModelColumnsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            CreateFieldViews(ItemModel.LibraryModel);

            // Make sure all our visual component are in sync with our model
            InvalidateContent();
        }

        // From BrowserItemControlBase
        protected override void OnItemSelectionStateChanged()
        {
            base.OnItemSelectionStateChanged();

            UpdateUiFromItemModel(false);
        }

        // From BrowserItemControlBase
        protected override void OnItemCurrentStateChanged(bool isCurrentChanged, bool isActiveChanged)
        {
            base.OnItemCurrentStateChanged(isCurrentChanged, isActiveChanged);

            UpdateUiFromItemModel(false);
        }

        private void SetBorderState()
        {
            //
            // Manage selection, current and offline state, giving all our elements
            // a combined "Selected"/"Current"/"Offline" tag for theming.
            //
            string tag = "";
            // Tags combine in a fixed order, for example "SelectedCurrentOffline". Theme triggers
            // must match the exact concatenated string.
            if (ItemModel.IsSelected == true)
            {
                tag = "Selected";
            }
            if (ItemModel.IsCurrent == true)
            {
                tag += "Current";
            }
            if (ItemModel.IsOffline == true)
            {
                tag += "Offline";
                // A resource reference, so the theme can change the offline opacity live. Setting
                // Opacity directly in the else branch replaces that reference.
                itemBorder.SetResourceReference(OpacityProperty, "Skin02_Browser_OfflineItemOpacity");
            }
            else
            {
                itemBorder.Opacity = 1;
            }
            itemBorder.Tag = tag;

            foreach (IBrowserColumnFieldView columnView in _columnViews)
            {
                columnView.UIElement.Tag = tag;
            }
        }

        /// <summary>
        /// Plays the item back in a player window. The item is made the
        /// only selected item first; if it cannot be played back nothing
        /// else happens.
        /// </summary>
        public override void PreviewItem(bool inPlacePlay, bool fullScreen)
        {
            // Ensure we are the only item selected and current
            ItemModel.LibraryModel.SingleSelect(ItemModel.RecordId);

            BrowserItemPlayMode playMode = GetPlayModeForItem(ItemModel, false);
            if (playMode == BrowserItemPlayMode.None)
                return;

            OpenPlayerWindowWithItem(ItemModel, playMode, fullScreen);
        }
    }
}
