/*
 * Backs one group header in a media browser's tiled layout, holding the text, rating and item
 * counts that the header shows. Refresh builds that display text from a raw group description, the
 * library model's grouping key and the item counts. RefreshLayout takes the panel's layout info,
 * which sets the collapsed state and the start index that select-all uses. Expand, collapse and
 * toggle requests are forwarded to core commands supplied by the owner. Activate, deactivate and
 * double-click commands change only local state or trigger the toggle.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using static Braveren.AppFramework.WPF.VirtualizingTilePanel;
using System.Windows.Input;
using System.IO;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    class GroupHeaderModel : Model, IGroupHeaderModel
    {
        /// <summary>
        /// Shared library model; it supplies the grouping key, the flat asset record view and the
        /// selection model used by select-all.
        /// </summary>
        IMediaLibraryModel _libModel;
        GroupLayoutInfo _groupInfo;
        /// <summary>
        /// Position of this group among all groups; the toggle command passes it to the core
        /// command so the owner knows which group to expand or collapse.
        /// </summary>
        int _groupIndex;
        ModelCommand _activateCommand;
        ModelCommand _deactivateCommand;
        ModelCommand _selectAllCommand;
        ModelCommand _mouseDownCommand;
        ModelCommand _toggleExpandGroupCommand;
        ModelCommand _expandAllGroupsCommand;
        ModelCommand _collapseAllGroupsCommand;
        /// <summary>
        /// Core commands come from the owner and do the real expand/collapse work; the public
        /// ModelCommands below only forward to them.
        /// </summary>
        ICommand _toggleExpandGroupCoreCommand;
        ICommand _expandAllGroupsCoreCommand;
        ICommand _collapseAllGroupsCoreCommand;
        bool _isActive;
        bool _isCollapsed;
        bool _showRating;
        int _rating;
        string _headerText;
        string _subHeaderText;
        string _infoText;
        int _itemsCount;
        int _selectedItemsCount;

        /// <summary>
        /// Every ModelCommand is created here with no can-execute delegate, and RefreshLayout is
        /// called last so IsCollapsed starts in step with the supplied layout info.
        /// </summary>
        public GroupHeaderModel(IMediaLibraryModel libModel, int groupIndex, GroupLayoutInfo groupInfo, ICommand toggleExpandGroupCoreCommand, ICommand expandAllGroupsCoreCommand, ICommand collapseAllGroupsCoreCommand)
        {
            _activateCommand = new ModelCommand(new ModelCommandExecute(ExecuteActivate), null);
            _deactivateCommand = new ModelCommand(new ModelCommandExecute(ExecuteDeactivate), null);
            _selectAllCommand = new ModelCommand(new ModelCommandExecute(ExecuteSelectAll), null);
            _mouseDownCommand = new ModelCommand(new ModelCommandExecute(ExecuteMouseDown), null);
            _toggleExpandGroupCommand = new ModelCommand(new ModelCommandExecute(ExecuteToggleExpandGroup), null);
            _expandAllGroupsCommand = new ModelCommand(new ModelCommandExecute(ExecuteExpandAllGroups), null);
            _collapseAllGroupsCommand = new ModelCommand(new ModelCommandExecute(ExecuteCollapseAllGroups), null);
            _toggleExpandGroupCoreCommand = toggleExpandGroupCoreCommand;
            _expandAllGroupsCoreCommand = expandAllGroupsCoreCommand;
            _collapseAllGroupsCoreCommand = collapseAllGroupsCoreCommand;
            _libModel = libModel;
            _groupIndex = groupIndex;
            RefreshLayout(groupInfo);
        }

        public double GetVerticalOffset()
        {
            return _groupInfo.VerticalOffset;
        }
        public double GetHeaderSpacing()
        {
            return _groupInfo.HeaderSpace;
        }

        public object Clone()
        {
            var newModel = new GroupHeaderModel(_libModel, _groupIndex, _groupInfo, _toggleExpandGroupCoreCommand, _expandAllGroupsCommand, _collapseAllGroupsCommand);
            // The constructor sets only layout and commands; CopyFrom then fills in the header
            // text, rating and counts from this instance.
            newModel.CopyFrom(this);
            return newModel;
        }

        public void CopyFrom(IGroupHeaderModel otherModel)
        {
            GroupHeaderModel otherModelAsHeader = otherModel as GroupHeaderModel;
            // Any IGroupHeaderModel that is not a GroupHeaderModel is ignored and leaves this
            // instance unchanged.
            if (otherModelAsHeader == null)
            {
                return;
            }
            HeaderText = otherModelAsHeader.HeaderText;
            SubHeaderText = otherModelAsHeader.SubHeaderText;
            InfoText = otherModelAsHeader.InfoText;
            ShowRating = otherModelAsHeader.ShowRating;
            Rating = otherModelAsHeader.Rating;
            ItemsCount = otherModelAsHeader.ItemsCount;
            SelectedItemsCount = otherModelAsHeader.SelectedItemsCount;
            // Commands, library model and group index are copied as well, so the copy forwards to
            // the same core commands as its source.
            _toggleExpandGroupCoreCommand = otherModelAsHeader._toggleExpandGroupCoreCommand;
            _expandAllGroupsCoreCommand = otherModelAsHeader._expandAllGroupsCoreCommand;
            _collapseAllGroupsCoreCommand = otherModelAsHeader._collapseAllGroupsCoreCommand;
            _libModel = otherModelAsHeader._libModel;
            _groupIndex = otherModelAsHeader._groupIndex;
            RefreshLayout(otherModelAsHeader._groupInfo);
        }

        public void RefreshLayout(GroupLayoutInfo groupLayoutInfo)
        {
            _groupInfo = groupLayoutInfo;
            // Setting the field before IsCollapsed makes the property reflect the new layout; it
            // raises a change notification only if the value differs.
            IsCollapsed = _groupInfo.IsCollapsed;
        }

        /// <summary>
        /// Counts are stored first because the sub-header text below is formatted from the
        /// properties rather than the parameters.
        /// </summary>
        public void Refresh(string groupDesc, int itemsCount, int selectedItemsCount)
        {
            BrowserSortKey groupType = LibModel.GroupKey;
            // Forward slashes become the platform separator, so the splitting below works on one
            // separator character only.
            groupDesc = FilePathHelper.GetDisplayPathName(groupDesc.Replace('/', Path.DirectorySeparatorChar));
            ItemsCount = itemsCount;
            SelectedItemsCount = selectedItemsCount;
            bool showRating = false;
            string infoText = "";
            if (groupType == BrowserSortKey.Rating)
            {
                int rating = 0;
                // Try to parse the rating as an int.
                // If this fails, the rating stays 0.
                try
                {
                    // For example "3" gives a rating of 3, while a non-numeric description such as
                    // "abc" raises FormatException and leaves the rating at 0.
                    rating = int.Parse(groupDesc);
                }
                catch (FormatException)
                {
                }
                Rating = rating;
                showRating = true;
            }
            else if (groupType == BrowserSortKey.Library || groupType == BrowserSortKey.LibrarySubGroup)
            {
                //// get rid of trailing directory separator e.g. C:/Project Folders/ (we only need it for icon display)
                groupDesc = groupDesc.TrimEnd(Path.DirectorySeparatorChar);
                // split group description into path and name
                // e.g.: "C:/Project Name/Folder Name" --> "C:/Project Name" + "Folder Name"
                var sep = groupDesc.LastIndexOf(Path.DirectorySeparatorChar);
                // Splits only when a separator exists and is not the last character. For example
                // "C:\Proj\Folder" gives info "C:\Proj" and header "Folder", while a description
                // with no separator stays whole and the info text stays empty.
                if (sep >= 0 && sep < groupDesc.Length - 1)
                {
                    infoText = groupDesc.Substring(0, sep);  // the path
                    groupDesc = groupDesc.Substring(sep + 1);   // the actual name
                }
            }
            else if (groupType == BrowserSortKey.CreationTime || groupType == BrowserSortKey.CreationTimeSubGroup)
            {
                // the description holds two parts separated by a directory separator; show them in reverse order
                string[] parts = groupDesc.Split(new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries);
                // With exactly two non-empty parts, "A\B" becomes "B A"; any other count of parts
                // shows the fixed placeholder instead.
                if (parts.Length == 2)
                {
                    groupDesc = parts[1] + " " + parts[0];
                }
                else
                {
                    groupDesc = "????";
                }
            }
            HeaderText = groupDesc;
            // The translated format string receives ItemsCount as argument 0 and
            // SelectedItemsCount as argument 1.
            SubHeaderText = String.Format(StringTranslator.GetString("groupHeaderStatusString"), ItemsCount, SelectedItemsCount);
            InfoText = infoText ;
            ShowRating = showRating;
        }

        public IMediaLibraryModel LibModel
        {
            get { return _libModel; }
            // All property setters raise a change notification only when the value actually
            // changes, so refreshing with identical data causes no UI updates.
            private set
            {
                if (_libModel != value)
                {
                    _libModel = value;
                    OnPropertyChanged("LibModel");
                }
            }
        }

        public bool IsActive
        {
            get { return _isActive; }
            private set
            {
                if (_isActive != value)
                {
                    _isActive = value;
                    OnPropertyChanged("IsActive");
                }
            }
        }

        public bool IsCollapsed
        {
            get { return _isCollapsed; }
            private set
            {
                if (_isCollapsed != value)
                {
                    _isCollapsed = value;
                    OnPropertyChanged("IsCollapsed");
                }
            }
        }

        public string HeaderText
        {
            get { return _headerText; }
            private set
            {
                if (_headerText != value)
                {
                    _headerText = value;
                    OnPropertyChanged("HeaderText");
                }
            }
        }
        public string SubHeaderText
        {
            get { return _subHeaderText; }
            private set
            {
                if (_subHeaderText != value)
                {
                    _subHeaderText = value;
                    OnPropertyChanged("SubHeaderText");
                }
            }
        }
        public string InfoText
        {
            get { return _infoText; }
            private set
            {
                if (_infoText != value)
                {
                    _infoText = value;
                    OnPropertyChanged("InfoText");
                }
            }
        }

        public bool ShowRating
        {
            get { return _showRating; }
            private set
            {
                if (_showRating != value)
                {
                    _showRating = value;
                    OnPropertyChanged("ShowRating");
                }
            }
        }

        public int Rating
        {
            get { return _rating; }
            private set
            {
                if (_rating != value)
                {
                    _rating = value;
                    OnPropertyChanged("Rating");
                }
            }
        }

        public int ItemsCount
        {
            get { return _itemsCount; }
            set
            {
                if (_itemsCount != value)
                {
                    _itemsCount = value;
                    OnPropertyChanged("ItemsCount");
                }
            }
        }

        public int SelectedItemsCount
        {
            get { return _selectedItemsCount; }
            set
            {
                if (_selectedItemsCount != value)
                {
                    _selectedItemsCount = value;
                    OnPropertyChanged("SelectedItemsCount");
                }
            }
        }

        public ICommand SelectAllCommand
        {
            get { return _selectAllCommand; }
        }

        private void ExecuteSelectAll(object param)
        {
            // Without Ctrl the existing selection is cleared first; with Ctrl held the group's
            // items are added to the current selection.
            if ((Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                _libModel.SelectionModel.SelectedItems.Clear();
            }

            List<uint> itemsToSelect = new List<uint>(ItemsCount);

            // The group's items are assumed to sit contiguously in AssetRecordView, starting at
            // the layout's Index, ItemsCount entries long. For example Index 10 with 4 items
            // covers indices 10 to 13.
            int first = _groupInfo.Index;
            int last = first + ItemsCount;

            for (int idx = first; idx < last; ++idx)
            {
                uint mobId = _libModel.AssetRecordView[idx];
                // Items already selected are skipped, so AddItems receives only new ids.
                if (!_libModel.SelectionModel.IsSelected(mobId))
                {
                    itemsToSelect.Add(mobId);
                }
            }

            _libModel.SelectionModel.AddItems(itemsToSelect);
        }

        public ICommand ToggleExpandGroupCommand
        {
            get { return _toggleExpandGroupCommand; }
        }

        private void ExecuteToggleExpandGroup(object param)
        {
            // Ignores the command parameter and always sends this group's index to the core toggle
            // command.
            _toggleExpandGroupCoreCommand.Execute(_groupIndex);
        }

        public ICommand ExpandAllGroupsCommand
        {
            get { return _expandAllGroupsCommand; }
        }

        /// <summary>
        /// The parameter is passed through unchanged; unlike toggle, expand-all and collapse-all do
        /// not concern a single group.
        /// </summary>
        private void ExecuteExpandAllGroups(object param)
        {
            _expandAllGroupsCoreCommand.Execute(param);
        }

        public ICommand CollapseAllGroupsCommand
        {
            get { return _collapseAllGroupsCommand; }
        }

        private void ExecuteCollapseAllGroups(object param)
        {
            _collapseAllGroupsCoreCommand.Execute(param);
        }

        public ICommand ActivateCommand
        {
            get { return _activateCommand; }
        }

        private void ExecuteActivate(object param)
        {
            IsActive = true;
        }

        public ICommand DeactivateCommand
        {
            get { return _deactivateCommand; }
        }

        private void ExecuteDeactivate(object param)
        {
            IsActive = false;
        }

        public ICommand MouseDownCommand
        {
            get { return _mouseDownCommand; }
        }

        private void ExecuteMouseDown(object param)
        {
            var eventCommandParam = EventCommandParameter<object, System.Windows.Input.MouseButtonEventArgs>.Cast(param);
            if (eventCommandParam != null)
            {
                // Only a double click toggles the group; single clicks and any parameter that does
                // not cast to mouse-button event data do nothing.
                if (eventCommandParam.EventArgs.ClickCount == 2)
                {
                    ToggleExpandGroupCommand.Execute(null);
                }
            }
        }
    }
}
