/*
 * A header for one group of the media browser. Its buttons select all of the group's items, expand
 * every group or collapse every group. A press on the adorner's expand arrow, or a double-click
 * anywhere on the header, toggles this group's expansion. The owner sets GroupItemStartIndex,
 * GroupItemCount and GroupIndex before the handlers run. These values describe a contiguous run of
 * positions in the library model's AssetRecordView. After each toggle, the adorner refreshes
 * itself from the panel's group info.
 */
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows;
using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    partial class ActiveGroupHeaderControl: UserControl
    {
        /// <summary>
        /// Backing dependency property for ShowButtons, default false, so it can be bound or styled
        /// from XAML.
        /// </summary>
        public static readonly DependencyProperty ShowButtonsProperty =
            DependencyProperty.Register("ShowButtons", typeof(bool), typeof(ActiveGroupHeaderControl),
            new UIPropertyMetadata(false));

        IMediaLibraryModel _libModel;
        BrowserGroupPanel _groupPanel;
        GroupHeaderAdorner _adorner;

        /// <summary>
        /// Position of the group's first item in AssetRecordView; with _itemCount it bounds the
        /// select-all loop, e.g. start 10 and count 4 covers positions 10 to 13.
        /// </summary>
        int _startIndex;
        int _itemCount;
        int _groupIndex;

        public bool ShowButtons
        {
            get { return (bool)GetValue(ShowButtonsProperty); }
            set { SetValue(ShowButtonsProperty, value); }
        }

        public int GroupItemStartIndex
        {
            set { _startIndex = value; }
        }

        public int GroupItemCount
        {
            set { _itemCount = value; }
        }

        public int GroupIndex
        {
            set {_groupIndex = value; }
        }


        public ActiveGroupHeaderControl(GroupHeaderAdorner adorner, IMediaLibraryModel libModel, BrowserGroupPanel groupPanel)
        {
            InitializeComponent();
             _libModel = libModel;
            _groupPanel = groupPanel;
            _adorner = adorner;
        }

        void OnSelectAllClicked(object sender, RoutedEventArgs e)
        {
            // Without Ctrl held, the group's items replace the existing selection; with Ctrl they
            // are added to it.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                _libModel.SelectionModel.SelectedItems.Clear();
            }
            // Only records not already selected are gathered, so AddItems gets no duplicates; the
            // group size is the capacity since at most that many are added.
            var items = new List<uint>(_itemCount);
            for (int i = _startIndex; i < (_startIndex + _itemCount); i++)
            {
                var recId = _libModel.AssetRecordView[i];
                if (!_libModel.SelectionModel.IsSelected(recId))
                {
                    items.Add(recId);
                }
            }
            _libModel.SelectionModel.AddItems(items);
        }


        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            // Only a press on the expand arrow toggles; other presses pass straight to the base
            // handler.
            if (_adorner.IsPointOverExpandArrow(e.GetPosition(this)))
            {
                _groupPanel.ToggleExpandGroup(_groupIndex);
                // The refresh follows the toggle so the adorner shows the panel's new expand
                // state.
                _adorner.UpdateFromGroupInfo();
            }
            base.OnMouseLeftButtonDown(e);
        }

        protected override void OnMouseDoubleClick(MouseButtonEventArgs e)
        {
            _groupPanel.ToggleExpandGroup(_groupIndex);
            _adorner.UpdateFromGroupInfo();
            base.OnMouseDoubleClick(e);
        }

        void OnExpandAllClicked(object sender, RoutedEventArgs e)
        {
            // Applies to every group in the panel, not only this one.
            _groupPanel.SetAllGroupsExpandState(true);
        }

        void OnCollapseAllClicked(object sender, RoutedEventArgs e)
        {
            _groupPanel.SetAllGroupsExpandState(false);
        }
    }
}
