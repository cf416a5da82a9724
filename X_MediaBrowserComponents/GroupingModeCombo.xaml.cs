/*
 * Combo box for choosing how the media browser groups items, kept in step with the GroupKey
 * dependency property. A dictionary maps each supported BrowserSortKey to its label resource,
 * whether it is available, and the row it was last given; UpdateComboList rebuilds the rows from
 * the available entries and records each row index. Setting GroupKey selects the matching row
 * through UpdateSelectionFromGroupKey, and selecting a row maps its index back to a key. Setting
 * AvailableGroups changes which keys get rows and rebuilds the list.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// One grouping choice; ItemIndex is only meaningful while IsAvailable is true, because
    /// rebuilds skip unavailable entries and leave their old index in place.
    /// </summary>
    internal class GroupComboItemInfo
    {
        public GroupComboItemInfo(string labelRsc)
        {
            LabelResource = labelRsc;
            // New entries start out available, so every key gets a row until AvailableGroups says
            // otherwise.
            IsAvailable = true;
        }
        
        public string LabelResource;
        public int ItemIndex;
        public bool IsAvailable;
    }
    
    /// <summary>
    /// Interaction logic for GroupingModeCombo.xaml
    /// </summary>
    public partial class GroupingModeCombo: System.Windows.Controls.ComboBox
    {
        #region properties

        public static readonly DependencyProperty GroupKeyProperty = DependencyProperty.Register("GroupKey",
            typeof (BrowserSortKey), typeof (GroupingModeCombo),
            new FrameworkPropertyMetadata(BrowserSortKey.None, FrameworkPropertyMetadataOptions.AffectsMeasure,
                new PropertyChangedCallback(OnGroupKeyChanged)));

        public BrowserSortKey GroupKey
        {
            get { return (BrowserSortKey) GetValue(GroupKeyProperty); }
            set { SetValue(GroupKeyProperty, value); }
        }
        
        static void OnGroupKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            GroupingModeCombo ctrl = d as GroupingModeCombo;
            // The callback runs only when the value actually changes.
            ctrl.UpdateSelectionFromGroupKey();
        }
        
        public System.Collections.Generic.IList<BrowserSortKey> AvailableGroups
        {
            get 
            {
                return _availableGroups; 
            }
            
            set
            {
                _availableGroups = value;
                // Every entry is first marked unavailable, and then only the listed keys are
                // turned back on; each listed key must be one of the dictionary's keys, or the
                // indexer throws KeyNotFoundException.
                foreach (GroupComboItemInfo info in _groupKeys.Values)
                {
                    info.IsAvailable = false;
                }
                
                foreach (BrowserSortKey key in _availableGroups)
                {
                    _groupKeys[key].IsAvailable = true;
                }
                UpdateComboList();
            }
        }
        #endregion
        
        #region construction
        static GroupingModeCombo()
        {
            // Looked up once for the type and shared by every instance; each row label is this
            // prefix followed by the translated group name.
            _groupPrefix = StringTranslator.GetString("groupByPrefixString");
        }

        internal System.Collections.Generic.Dictionary<BrowserSortKey, GroupComboItemInfo> GroupKeyDict 
        { 
            get 
            { 
                return _groupKeys; 
            } 
        }
        
        System.Collections.Generic.Dictionary<BrowserSortKey, GroupComboItemInfo> _groupKeys = 
            new System.Collections.Generic.Dictionary<BrowserSortKey, GroupComboItemInfo>();
        public GroupingModeCombo()
        {
            // These four keys are the only groupings the combo can show; they are filled in before
            // InitializeComponent, so any property set from the XAML already finds them.
            _groupKeys[BrowserSortKey.DirectoryName] = new GroupComboItemInfo("groupNameFolderString");
            _groupKeys[BrowserSortKey.Rating] = new GroupComboItemInfo("groupNameRatingString");
            _groupKeys[BrowserSortKey.CreationDate] = new GroupComboItemInfo("groupNameCreationDateString");
			_groupKeys[BrowserSortKey.FileExtension] = new GroupComboItemInfo("groupNameFileExtensionString");
            InitializeComponent();
        }
        
        protected override void OnInitialized(System.EventArgs e)
        {
            base.OnInitialized(e);
            // Builds the rows once the control is initialized and then selects the first one.
            UpdateComboList();
            SelectedIndex = 0;
        }

        #endregion construction

        #region implementation
        
        /// <summary>
        /// None, and a key the combo has no row for (the navigation reports FileName for a
        /// category whose trees are not built yet), clear the selection. Any other key must be
        /// available, because an unavailable key still holds the row index from an older rebuild.
        /// </summary>
        void UpdateSelectionFromGroupKey()
        {
            if (GroupKey == BrowserSortKey.None || !_groupKeys.ContainsKey(GroupKey)) 
            {
                SelectedIndex = -1;
                return;
            }
                
            SelectedIndex = _groupKeys[GroupKey].ItemIndex;
        }

        void OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // An empty selection, as after the rows are cleared, maps back to no grouping.
            if (SelectedIndex == -1)
            {
                GroupKey = BrowserSortKey.None;
                return;
            }
            
            foreach (var pair in _groupKeys)
            {
                // Example: a key that once held row 0 and is now unavailable still has ItemIndex 0
                // while another key owns that row; this check keeps the loop from picking the
                // stale key.
                if (pair.Value.IsAvailable && pair.Value.ItemIndex == SelectedIndex) 
                {
                    GroupKey = pair.Key;
                }
            }
        }
        
        void UpdateComboList()
        {
            // Read before the rows are cleared, because clearing the items drops the current
            // selection.
            BrowserSortKey lastGroupKey = GroupKey;
            Items.Clear();
            foreach (var pair in _groupKeys) 
            {
                if (pair.Value.IsAvailable)
                {
                    ComboBoxItem noneItem = new ComboBoxItem();
                    noneItem.Content = _groupPrefix + StringTranslator.GetString(pair.Value.LabelResource);
                    Items.Add(noneItem);
                    // Rows are numbered in the order the available entries are enumerated; with
                    // Rating unavailable, for example, the other three get rows 0, 1 and 2 while
                    // Rating keeps its old index.
                    pair.Value.ItemIndex = Items.Count - 1;
                }
            }

            // reselect what was selected before if it is still available
            if (lastGroupKey != BrowserSortKey.None && _groupKeys[lastGroupKey].IsAvailable)
            {
                GroupKey = lastGroupKey;
                // Called directly because assigning a GroupKey that has not changed does not fire
                // the change callback, yet the rebuilt rows still need their selection set again.
                UpdateSelectionFromGroupKey();
            }
        }
        System.Collections.Generic.IList<BrowserSortKey> _availableGroups;
        static string _groupPrefix;
		#endregion implementation
    }
}
