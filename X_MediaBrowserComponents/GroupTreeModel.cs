using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia.AssetDb;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Threading;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class GroupTreeModel : CommandEnabledModel
    {
        public CustomFilterDescription Filter
        {
            get;
            set;
        }

        public BrowserSortKey GroupKey
        {
            get
            {
                // EffectGroup is never reported publicly. Internally it stands for folder grouping
                // of non-file media (see InternalGroupKey), so callers always see Folder for both.
                if (_groupKey == BrowserSortKey.EffectGroup)
                    return BrowserSortKey.DirectoryName;
                return _groupKey;
            }
            set
            {
                if (_groupKey != value)
                {
                    // The old selection belongs to the old grouping and its path will not exist
                    // after the rebuild. Selection is therefore moved to the root before the key
                    // changes.
                    GroupTreeNode selected = SelectedNode;
                    if (selected != null)
                    {
                        selected.IsSelected = false;
                        RootNode.IsSelected = true;
                    }

                    // The new key must be stored before the settings write.
                    // WriteTreeStateToLibrarySettings persists InternalGroupKey, which is derived
                    // from it.
                    _groupKey = value;

                    // update the landmark
                    WriteTreeStateToLibrarySettings();

                    BuildGroupTree();
                }
            }
        }

        public bool IsFileBased
        {
            get;
            set;
        }

        // some sort modes can be mapped to others internally.
        // this is because we're using the browser group keys to talk to Media Browser 
        // rather than the SortKeys.
        // effect is a view sort and you cant group by effect, so it maps to folder
        private BrowserSortKey InternalGroupKey
        {
            get
            {
                // This is the inverse of the getter above. For non-file media, Folder is stored
                // and queried as EffectGroup. For example, with IsFileBased false, setting Folder
                // stores EffectGroup, InternalGroupKey reads EffectGroup, and GroupKey reads Folder.
                if (GroupKey == BrowserSortKey.DirectoryName && !IsFileBased)
                    return BrowserSortKey.EffectGroup;
                
                return GroupKey;
            }
            set
            {
                // The setter writes the backing field directly, so no tree rebuild and no settings
                // write happen here. Callers must call BuildGroupTree themselves, as
                // InitFromLibrarySettings does.
                if (IsFileBased == false &&  value == BrowserSortKey.DirectoryName)
                {
                    _groupKey = BrowserSortKey.EffectGroup;
                    return;
                }

                _groupKey = value;
            }
        }

        public IList<string> SelectedGroups
        {
            get
            {
                var selectedPaths = new List<string>();
                TraverseTreeYieldSelected(RootNode, selectedPaths);
                return selectedPaths;
            }
        }

        public GroupTreeNode SelectedNode
        {
            get
            {
                GroupTreeNode root = RootNode;
                
                return FindSelectedNode(root);
            }
        }

        GroupTreeNode FindSelectedNode(GroupTreeNode root)
        {
            if (root.IsSelected)
                return root;
            foreach (GroupTreeNode child in root.Children)
            {
                GroupTreeNode result = FindSelectedNode(child);
                if (result != null)
                    return result;
            }

            return null;
        }

        public IList<IDbObject> SelectedDbObjectsTree
        {
            get
            {
                var query = GroupDbHelper.BuildGroupTreeQuery(SelectedNode, Filter, InternalGroupKey);
                List<uint> assetObjectIds = _assetDbQuery.Query(query);

                var dbObjects = new List<IDbObject>(assetObjectIds.Count);
                foreach (uint objId in assetObjectIds)
                    dbObjects.Add(_assetDbQuery.GetDbObject(objId));

                return dbObjects;
            }
        }

        public System.Windows.Threading.Dispatcher UiDispatcher
        {
            get
            {
                return _dispatcher;
            }
            set
            {
                _dispatcher = value;
            }
        }

        // Set to true if we don't want to show subdirectories in the folder view.
        public bool IsTreeTrimmed
        {
            get;
            set;
        }

        public string Name { get; private set; }
        internal MediaLibraryModel LibraryModel { get; private set; }


        public GroupTreeNode RootNode
        {
            get
            {
                if (_treeBuilder.RootNode == null)
                    return null;

                // Trimming applies to hierarchical groupings only; CreationDate and Usage are the
                // internal keys for the date groupings (see the switch in
                // UpdateLibraryFilterFromSelectedGroups), which stay flat, so they always get the
                // untrimmed builder root.
                if (IsTreeTrimmed && InternalGroupKey != BrowserSortKey.CreationDate && InternalGroupKey != BrowserSortKey.Usage)
                {
                    if (_needRebuildTrimmedNodes)
                    {
                        ObservableCollection<TreeNode> childCollection = BuildTrimmedTreeNodes();
                        if (_trimmedRoot != null)
                            _trimmedRoot.PropertyChanged -= OnTrimmedRootPropertyChanged;

                        // The trimmed root is a clone of the builder root with the trimmed
                        // children attached. The builder keeps its own root, so the two roots must
                        // be kept in step through the two PropertyChanged handlers below.
                        _trimmedRoot = (GroupTreeNode)_treeBuilder.RootNode.Clone();
                        _trimmedRoot.Children = childCollection;
                        _needRebuildTrimmedNodes = false;

                        _trimmedRoot.PropertyChanged += OnTrimmedRootPropertyChanged;
                        // A fresh clone starts with default expand flags, so the saved expand list
                        // for the current key is applied to it again here.
                        SetExpandStatesFromList();
                    }
                    return _trimmedRoot;
                }

                return _treeBuilder.RootNode;
            }
        }

        GroupTreeNode RootNodeNoUpdate
        {
            get
            {
                // Reading RootNode can rebuild the trimmed tree and reset expand states. Clearing
                // the flag for the duration returns the current root as it is, so collecting
                // expanded names reflects what the user sees. The flag is then restored, so a
                // pending rebuild is not lost.
                bool saveNeedRebuild = _needRebuildTrimmedNodes;
                _needRebuildTrimmedNodes = false;
                GroupTreeNode result = RootNode;
                _needRebuildTrimmedNodes = saveNeedRebuild;
                return result;
            }
        }

        /// <summary>
        /// Mirrors selection and expansion from the trimmed root onto the builder root. The
        /// builder's PropertyChanged, which drives settings and filter updates, is only wired to
        /// the builder's nodes.
        /// </summary>
        void OnTrimmedRootPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_trimmedRoot == null)
                return;
            
            if (e.PropertyName == "IsSelected")
                _treeBuilder.RootNode.IsSelected = _trimmedRoot.IsSelected;
            else if (e.PropertyName == "IsNodeExpanded")
                _treeBuilder.RootNode.IsNodeExpanded = _trimmedRoot.IsNodeExpanded;
        }

        /// <summary>
        /// Reverse direction of the mirror above. Each side only assigns the other's value, so once
        /// both hold the same value the ping-pong stops, provided the node raises PropertyChanged
        /// only on an actual change.
        /// </summary>
        void OnTreeBuilderRootPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_trimmedRoot == null)
                return;

            if (e.PropertyName == "IsSelected")
                _trimmedRoot.IsSelected = _treeBuilder.RootNode.IsSelected;
            else if (e.PropertyName == "IsNodeExpanded")
                _trimmedRoot.IsNodeExpanded = _treeBuilder.RootNode.IsNodeExpanded;
        }

        public ObservableCollection<GroupTreeNode> RootNodes
        {
            get
            {
                // The collection always holds exactly one element, the current root. It is created
                // once and then updated in place, so a bound tree view keeps the same ItemsSource
                // and sees a replace rather than a reset.
                if (_rootNodeCollection == null || _rootNodeCollection.Count == 0)
                {
                    _rootNodeCollection = new ObservableCollection<GroupTreeNode>();
                    _rootNodeCollection.Add(RootNode);
                }
                else if (_rootNodeCollection[0] != RootNode)
                {
                    GroupTreeNode root = RootNode;
                    // The selected node is looked up on the new root before the swap. Re-asserting
                    // it afterwards lets the view pick up the selection on the swapped-in root.
                    GroupTreeNode selected = FindSelectedNode(root);
                    _rootNodeCollection[0] = root;

                    if (selected != null)
                    {
                        // The selection is being re-asserted, not chosen by the user. Suppressing
                        // OnNodePropertyChanged keeps it from rewriting the selected-node setting
                        // and re-applying the library filter.
                        _ignoreNodeSelectionChange = true;
                        selected.IsSelected = true;
                        _ignoreNodeSelectionChange = false;
                    }
                }

                return _rootNodeCollection;
            }
        }

        public bool HideIfEmpty
        {
            get
            {
                return _hideIfEmpty;
            }
            set
            {
                if (_hideIfEmpty != value)
                {
                    _hideIfEmpty = value;
                    UpdateIsHidden();
                    OnPropertyChanged("HideIfEmpty");
                }
            }
        }

        public bool IsHidden
        {
            get
            {
                return _isHidden;
            }
            private set
            {
                if (value != _isHidden)
                {
                    _isHidden = value;
                    OnPropertyChanged("IsHidden");
                }
            }
        }

        public event EventHandler<GroupTreeItemAddedEventArgs> ItemAdded;
        public event EventHandler<GroupTreeGroupDeletedEventArgs> GroupDeleted;
        
        #region privates

        public GroupTreeModel(IMediaLibraryModel libModel, string name)
        {
            this.LibraryModel = (MediaLibraryModel)libModel;
            this.Name = name;
            IsFileBased = true;
            this.HideIfEmpty = false;
            _groupKey = BrowserSortKey.DirectoryName;
        }

        public override void Initialize(AppFramework.WPF.MVCInfo info)
        {
            base.Initialize(info);

            // Initialize may run more than once. The guard keeps the event subscription and timers
            // from being created twice.
            if (_assetDbQuery != null)
                return;

            _assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
            _assetDbQuery.AssetDbChanged += this.OnAssetDbChanged;

            _updateTreeTimer = new System.Windows.Threading.DispatcherTimer();
            // Both timers coalesce bursts of asset changes into one refresh or one rebuild about a
            // second after the first change.
            _updateTreeTimer.Interval = TimeSpan.FromSeconds(1);
            _updateTreeTimer.Tick += OnUpdateTreeViewTick;

            _rebuildTreeTimer = new System.Windows.Threading.DispatcherTimer();
            _rebuildTreeTimer.Interval = TimeSpan.FromSeconds(1);
            _rebuildTreeTimer.Tick += OnRebuildTreeTick;

            _treeBuilder = new TreeBuilder<GroupTreeNode>();

        }


        public void InitFromLibrarySettings(string presetName)
        {
			using( new GBMess( AppFramework.DebugUser.Perf.Misc.OpenEditor, "GroupTreeModel.InitFromLibrarySettings()" ) )
			{
                var readString = _settings.ReadSettingString(LibraryModel.SettingsCategory,
                                                           GetGroupModeSettingsTag(presetName),
                                                           System.Enum.GetName(typeof(BrowserSortKey), IsFileBased ? BrowserSortKey.DirectoryName : BrowserSortKey.EffectGroup));
                // Enum.Parse throws if the stored string is not a BrowserSortKey name.
                var newGroupKey = (BrowserSortKey)System.Enum.Parse(typeof(BrowserSortKey), readString);

                // This is decided before the key changes. Settings are rewritten only when an
                // earlier key (not None) is being replaced.
                var writeSettings = (newGroupKey != InternalGroupKey && InternalGroupKey != BrowserSortKey.None);
                // we're defaulting this to effects in the framework, but for file-based media, we don't
                // support effects at all. set the group back to Folder (and save it afterwards)
                if (newGroupKey != InternalGroupKey)
                {
                    InternalGroupKey = newGroupKey;
                    BuildGroupTree(); // buildTree will restore the tree state

                    if (writeSettings)
                        WriteTreeGroupKeyToLibrarySettings();
                }
                else
                {
                    if (_groupTreeInitialized)
                    {
                        // Important note: we don't rebuild the tree here because that involves a query that
                        // for some reason can take more than a second.  Since we're calling into this method
                        // when we switch between the recording and clip libraries, the undue performance hit
                        // was unacceptable.
                        RestoreTreeState();
                    }
                    else
                        BuildGroupTree(); // need to build the tree at least once.
                }
			}
        }

        public void ClearSelection()
        {
            // The settings refuse an empty string: a separator alone holds no entry, which reads
            // back as no selected node.
            _settings.WriteSettingString(LibraryModel.SettingsCategory, SelectedNodeSettingsTag, ";");
            ClearTreeSelection();
        }

        void ClearTreeSelection()
        {
            _treeBuilder.VisitNodes(RootNode, (n) => { n.IsSelected = false; });
        }

        public void SelectGroup(string groupPath)
        {
            List<GroupTreeNode> group = _treeBuilder.FindNode(groupPath);
            // FindNode returns the path from the top down, with the target node last.
            if (group != null && group.Count > 0)
            {
                if (group.Count > 1)
                {
                    // If there's a parent, need to expand up so that the child is visible.
                    for (int i = group.Count - 2; i >= 0; i--)
                        group[i].IsNodeExpanded = true;
                }
                group[group.Count - 1].IsSelected = true;
            }
        }

        void ClearSelectionRec(GroupTreeNode node)
        {
            node.IsSelected = false;
            foreach (GroupTreeNode child in node.Children)
                ClearSelectionRec(child);
        }

        private void BuildGroupTree()
        {
            if (_treeBuilder == null)
                return;

            using (new GBMess(AppFramework.DebugUser.Perf.Misc.OpenEditor, "GroupTreeModel.BuildGroupTree()"))
            {
                // Braveren lesson learned: always detach property changed events when old property owner goes out of
                // scope.  It's very easy to forget, and difficult to track down memory leaks that result.
                if (_treeBuilder.RootNode != null)
                    _treeBuilder.RootNode.PropertyChanged -= OnTreeBuilderRootPropertyChanged;
                // The node handler is detached before Clear and reattached before records are
                // added, so the clearing does not reach the settings and filter code.
                _treeBuilder.PropertyChanged -= OnNodePropertyChanged;

                _treeBuilder.Clear();
                _needRebuildTrimmedNodes = true;

                // An infinite timeout is used, so this blocks until any reader or writer on
                // another thread is done.
                _dictRwLock.AcquireWriterLock(-1);
                _groupToRecordSetDict.Clear();
                _dictRwLock.ReleaseWriterLock();

                List<uint> recordIds;

                using (new GBMess(AppFramework.DebugUser.Perf.Misc.OpenEditor, "GroupTreeModel.BuildGroupTree(): QueryAssetsGrouped()"))
                {
                    // All matching records are fetched with no grouping. The grouping comes later
                    // from each record's value ranges.
                    recordIds = GroupDbHelper.QueryAssetsGrouped(Filter, BrowserSortKey.None);
                }

                _treeBuilder.PropertyChanged += OnNodePropertyChanged;
                
                using (new GBMess(AppFramework.DebugUser.Perf.Misc.OpenEditor, string.Format("GroupTreeModel.BuildGroupTree(): AddRecords({0})", recordIds.Count)))
                {
                    AddRecordGroups(recordIds);
                }

                // re-hook the events. see note on _treeBuilder.PropertyChanged earlier in method.
                if (_treeBuilder.RootNode != null)
                    _treeBuilder.RootNode.PropertyChanged += OnTreeBuilderRootPropertyChanged;

                // State is restored before the view is told to refresh, so the first view of the
                // new tree already has its saved selection and expansion.
                RestoreTreeState();
                InvalidateTree();
                _groupTreeInitialized = true;
            }
        }

        private void RestoreTreeState()
        {
            using (new GBMess(AppFramework.DebugUser.Perf.Misc.OpenEditor, "GroupTreeModel.RestoreTreeState()"))
            {
                ReadTreeStateFromLibrarySettings(LibPresetName);
                SetExpandStatesFromList();
            }
        }

        private ObservableCollection<TreeNode> BuildTrimmedTreeNodes()
        {
            var collection = new List<TreeNode>();
            // With more than one volume under the root, each volume is trimmed separately and its
            // nodes get the volume name appended, because the volume level itself is removed from
            // the display.
            if (IsFileBased && GroupKey == BrowserSortKey.DirectoryName && _treeBuilder.RootNode.Children.Count > 1)
            {
                foreach (TreeNode rootNode in _treeBuilder.RootNode.Children)
                {
                    // Since we're collapsing multiple volumes into one levevl, caption each node with the drive letter
                    var newNodes = BuildTrimmedTreeNodes(rootNode, true);
                    foreach (var node in newNodes)
                        node.DisplayName = string.Format("{0} ({1})", FilePathHelper.GetDisplayName(node.FullPath.Replace("/", "\\"), node.Name), rootNode.Name);

                    collection.AddRange(newNodes);
                }
            }
            else
            {
                // Need to crawl through the tree to find all the non-empty leaf nodes.
                // After we find those, we need to back track up the tree and remove any
                // common nodes between those non-empty leaves.  Once we remove a common node,
                // we also need to remove any ancestor of the common node.
                // For example:
                // Given this tree:
                //
                //                    Root
                //           FolderA         FolderB
                //          X1      X2     Y1     Y2
                //
                // Assuming xs and ys are non-empty, we need to collapse the tree into a single node:
                //           X1    X2    Y1    Y2
                foreach(TreeNode rootNode in _treeBuilder.RootNode.Children)
                {
                    // Children named like a drive root (second character ':') are collected first
                    // and with empty nodes trimmed. All other roots follow in a second pass,
                    // untrimmed, so drive-based groups always precede the rest.
                    if (rootNode.Name.Length >= 2 && rootNode.Name[1] == ':')
                    {
                        List<TreeNode> newNodes = BuildTrimmedTreeNodes(rootNode, true);
                        collection.AddRange(newNodes);
                    }
                }

                foreach (TreeNode rootNode in _treeBuilder.RootNode.Children)
                {
                    if (rootNode.Name.Length < 2 || rootNode.Name[1] != ':')
                    {
                        List<TreeNode> newNodes = BuildTrimmedTreeNodes(rootNode, false);
                        collection.AddRange(newNodes);
                    }
                }
            }

            return new ObservableCollection<TreeNode>(collection);
        }

        private List<TreeNode> BuildTrimmedTreeNodes(TreeNode rootNode, bool trimEmptyNodes)
        {
            var collection = new List<TreeNode>();
            List<TreeNode> leafNodes = null;

            if (trimEmptyNodes)
            {
                leafNodes = new List<TreeNode>();
                TraverseTreeFindNonEmptyNodesRec(rootNode, leafNodes);
            }
            else
            {
                // Without trimming, the whole subtree is passed in. The common-root search then
                // collapses it back to the top of that subtree.
                leafNodes = TreeBuilder<TreeNode>.EnumSubTree(rootNode);
            }

            if (leafNodes.Count > 0)
            {
                ICollection<TreeNode> newRootCollection = FindCommonRootNodes(leafNodes, 0);
                foreach (TreeNode newRoot in newRootCollection)
                {
                    // A common root with no records of its own is dropped in favour of its
                    // children, so an empty folder never appears as a trimmed entry. When empty
                    // nodes are not being trimmed, every root is kept.
                    if (!trimEmptyNodes || newRoot.Count > 0)
                    {
                        collection.Add(newRoot);
                    }
                    else
                    {
                        foreach (TreeNode subRoot in newRoot.Children)
                            collection.Add(subRoot);
                    }
                }
            }

            return collection;
        }

        /// <summary>
        /// Repeatedly replaces every node deeper than the shallowest one with its parent, until one
        /// root remains or the level drops below topLevel. A pass that lifts nothing lowers
        /// minLevel, so nodes already at the shallowest level get lifted on the next pass. For
        /// example, leaves X1 and X2 at level 2 under FolderA give FolderA alone, while X1 and Y1
        /// under different folders climb to their common parent. The HashSet merges siblings that
        /// lift to the same parent.
        /// </summary>
        private ICollection<TreeNode> FindCommonRootNodes(ICollection<TreeNode> nodes, int topLevel)
        {
            HashSet<TreeNode> rootsA = new HashSet<TreeNode>(nodes);
            HashSet<TreeNode> rootsB = new HashSet<TreeNode>();

            // Min throws on an empty sequence. The only caller checks that leafNodes.Count is
            // greater than 0 first.
            int minLevel = rootsA.Min(node => node.Level);

            do
            {
                bool foundCommonRoot = false;

                foreach (TreeNode node in rootsA)
                {
                    minLevel = Math.Min(node.Level, minLevel);
                    if (node.Level > minLevel && node.Parent != null)
                    {
                        rootsB.Add(node.Parent);
                        foundCommonRoot = true;
                    }
                    else
                    {
                        rootsB.Add(node);
                    }
                }

                if (!foundCommonRoot)
                    minLevel--;

                rootsA.Clear();
                // The two sets are swapped rather than reallocated. rootsA is cleared first, so
                // the swapped-in rootsB starts empty for the next pass.
                HashSet<TreeNode> temp = rootsA;
                rootsA = rootsB;
                rootsB = temp;
            }
            while (rootsA.Count > 1 && minLevel >= topLevel);

            return rootsA;
        }

        private void TraverseTreeFindNonEmptyNodesRec(TreeNode node, ICollection<TreeNode> rootCollection)
        {
            if (node == null)
                return;

            if (rootCollection == null)
                return;

            // The search stops at the first node with records. Its descendants are reached later
            // through it, so only the topmost non-empty nodes are collected.
            if (node.Count > 0)
            {
                rootCollection.Add(node);
            }
            else
            {
                foreach (TreeNode child in node.Children)
                {
                    TraverseTreeFindNonEmptyNodesRec(child, rootCollection);
                }
            }
        }

        private void TraverseTreeYieldSelected(GroupTreeNode node, IList<string> paths)
        {
            if (node.IsSelected)
            {
                paths.Add(node.FullPath);
            }
            foreach (GroupTreeNode child in node.Children)
                TraverseTreeYieldSelected(child, paths);
        }

        #region Asset DB Callbacks

        /// <summary>
        /// This can run on a non-UI thread. Tree changes therefore go through the Dispatch methods,
        /// and the view refresh goes through a coalescing timer.
        /// </summary>
        public void OnAssetDbChanged(object sender, AssetDbChangedEventArgs e)
        {
            // In theory, we should never run into this case, as this action is used for
            // compacting the DB or resetting it.
            if (e.Action == AssetDbChangedAction.EndSession)
            {
                DispatchClearTree();
                return;
            }

            if (e.Action == AssetDbChangedAction.MarkerRebuild)
            {
                // A marker rebuild can regroup many records. A full rebuild is scheduled through a
                // one-second timer, so several such events in a row cause one rebuild.
                DispatchRebuildTree();
                return;
            }

            bool changedTree = false;

            //filter the record ids against those that match our filter criteria
            foreach (uint recordId in e.RecordIds)
            {
                IDbObject dbObj = MediaBrowserSharedBackEnd.Instance.GetDbObject(recordId);
                if (dbObj == null)
                    continue; //weird, but not all IDs may be for objects we can find.
                DbRecord record = dbObj.Record;
                if (record == null)
                    continue;
                if (record.AssetType == 0)
                    continue; // weird too, but true sometimes

                // Hack-a-oof: Don't add sub-clips, it screws up the group node count.

				// This is not exactly true.  Sub-records and Markers have the substantive flag
				// unset.  Any record type can have the flag set or unset.  Whether or not we
				// choose to include or exclude substantive records is up to us.  This code
				// properly checks the substantive flag for sub-records.  We want
				// markers in. so we don't flag them in the UI or the DB.

				// Note that it does make the most sense that all markers be substantive, 
                // otherwise you can't select or copy or do anything with the clip that has
				// a marker associated with it.  If we decide that we don't want to see markers
				// in the UI, then handle filtering it in the selection code which extracts
				// records from the _groups dictionary rather than here.

                if (record is DbSubRecord && (record.StatusFlags & DbRecordStatusFlags.Substantive) == 0)
                    continue;

                //see if we match the filter
                if (!Filter.AssetTypes.Contains(record.AssetType))
                    continue;
                // Records must carry every flag in Filter.RecordFlags. A modified record that no
                // longer does is taken out of its group. For Add and Delete a mismatch is ignored.
                if ((Filter.RecordFlags & record.StatusFlags) != Filter.RecordFlags)
                {
                    if (e.Action == AssetDbChangedAction.RecordChanged)
                    {
                        //hackish: It is going to get removed because it doesn't match RecordFlags
                        RemoveRecordFromGroupTree(record);
                        changedTree = true;
                    }
                    continue;
                }
                if ((Filter.ExcludedRecordFlags & record.StatusFlags) != 0)
                {
                    continue;
                }
                if ((record.StatusFlags & DbRecordStatusFlags.RetentionCompressed) != 0)
                {
                    continue;
                }

                switch (e.Action)
                {
                    case AssetDbChangedAction.RecordChanged: //changing record data, so might change the grouping
                        {
                            // The record's current group comes from the local dictionary, not the
                            // database, so it reflects where the record was last placed.
                            string groupFromTree = FindRecordGroup(record.Id);
                            if (GroupDbHelper.IsRecordMatchingFilter(record, Filter))
                            {
                                IList<GroupValueRange> valueRanges = GetGroupValueRanges(record.Id);
                                string groupName = GroupNameForValueRanges(valueRanges);
                                // The record is still in the same group, so the tree is left
                                // untouched.
                                if (groupFromTree == groupName)
                                    continue;   // it's a nochangemo

                                if (!string.IsNullOrEmpty(groupFromTree))
                                    DispatchRemoveRecordFromGroup(groupFromTree, record.Id);
                                if (!string.IsNullOrEmpty(groupName))
                                    NotifyItemAdded(record, groupName);

                                // The name computed above is passed along, so the add does not
                                // recompute it from InternalGroupKey after it may have changed.
                                DispatchAddRecord(record.Id, valueRanges, groupName);
                                changedTree = true;
                            }
                            else
                            {
                                if (string.IsNullOrEmpty(groupFromTree))
                                    continue;
                                DispatchRemoveRecordFromGroup(groupFromTree, record.Id);
                                changedTree = true;
                            }
                            break;
                        }
                    case AssetDbChangedAction.RecordAdded:
                        {
                            string group = GetGroupPath(record.Id);
                            if (string.IsNullOrEmpty(group))
                                continue;
                            
                            NotifyItemAdded(record, group);

                            // This overload recomputes the group name from the value ranges when
                            // it runs, which may be later on the UI thread.
                            DispatchAddRecord(record.Id, GetGroupValueRanges(record.Id));
                            changedTree = true;
                            break;
                        }
                    case AssetDbChangedAction.RecordDeleted:
                        {
                            string group = FindRecordGroup(record.Id);
                            if (!string.IsNullOrEmpty(group))
                            {
                                DispatchRemoveRecordFromGroup(group, record.Id);
                                changedTree = true;
                            }
                            break;
                        }
                }
            }

            // Many record changes in one event lead to one refresh. UpdateTreeView only starts the
            // one-second timer if it is not already running.
            if (changedTree)
                UpdateTreeView();
        }

        private void NotifyItemAdded(DbRecord record, string groupPath)
        {
            if (ItemAdded != null && (record.StatusFlags & DbRecordStatusFlags.Intrinsic) == 0)
            {
                ItemAdded(this, new GroupTreeItemAddedEventArgs(this, record, groupPath));
            }
        }

        private void NotifyGroupDeleted(string groupPath, bool isGroupSelected)
        {
            if (GroupDeleted != null)
            {
                GroupDeleted(this, new GroupTreeGroupDeletedEventArgs(this, groupPath, isGroupSelected));
            }
        }

        private void RemoveRecordFromGroupTree(DbRecord record)
        {
            // find the group for the record
            string group = FindRecordGroup(record.Id);
            if (!string.IsNullOrEmpty(group))
                DispatchRemoveRecordFromGroup(group, record.Id);
        }

        string FindRecordGroup(uint recordId)
        {
            // The lock is released on both exits from the loop, so an early return never leaves
            // the reader lock held.
            _dictRwLock.AcquireReaderLock(-1);

            foreach (var pair in _groupToRecordSetDict)
            {
                if (pair.Value.Contains(recordId))
                {
                    string groupName = pair.Key;
                    _dictRwLock.ReleaseReaderLock();
                    return groupName;
                }
            }
            _dictRwLock.ReleaseReaderLock();
            return null;
        }




        #endregion

        #endregion
        #region Shutdown

        /// <summary>
        /// Shuts down a component.  This method will be called at the correct time in the programs
        /// shutdown sequence to properly clean up any connections that might exist.
        /// </summary>
        /// <returns>If shutdown completes successfully, the result will be true.  A false value indicates that the
        /// program should not quit.  The AppFramework will not automatically shutdown the component if this
        /// method returns false have trouble quitting.  It is the responsibility of the component developer to
        /// notify the user that they have not completed all of their work. </returns>
        public override bool Shutdown()
        {
            base.Shutdown();
            _assetDbQuery.AssetDbChanged -= this.OnAssetDbChanged;
            return true; //assume success
        }
#endregion

        #region Modifiers

        void DispatchRemoveRecordFromGroup(string groupPath, uint recordId)
        {
            // The dictionary and tree changes run on the UI thread when a dispatcher is set and
            // this is another thread. Otherwise they run inline. Queued calls run in BeginInvoke
            // order, after this handler returns.
            if (UiDispatcher != null && !UiDispatcher.CheckAccess())
                UiDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<string, uint>(RemoveRecordFromGroup), groupPath, recordId);
            else
                RemoveRecordFromGroup(groupPath, recordId);
        }

        void DispatchAddRecord(uint recordId, IList<GroupValueRange> valueRanges, string groupName)
        {
            if (UiDispatcher != null && !UiDispatcher.CheckAccess())
                UiDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<uint, IList<GroupValueRange>, string>(AddRecord), recordId, valueRanges, groupName);
            else
                AddRecord(recordId, valueRanges, groupName);
        }

        void DispatchAddRecord(uint recordId, IList<GroupValueRange> valueRanges)
        {
            if (UiDispatcher != null && !UiDispatcher.CheckAccess())
                UiDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<uint, IList<GroupValueRange>>(AddRecord), recordId, valueRanges);
            else
                AddRecord(recordId, valueRanges);
        }

        string GroupNameForValueRanges(IList<GroupValueRange> valueRanges)
        {
            // The last range is the deepest level, and it names the group. Last throws on an empty
            // list.
            var range = valueRanges.Last();
            var dbGroupKey = MediaBrowserBackEnd.ToDbSortKey(InternalGroupKey);
            // A null range string becomes the empty name, which FormatGroupName turns into "*"
            // under folder grouping.
            return FormatGroupName(range.RangeAsString == null ? "" : range.RangeAsString, dbGroupKey);
        }

        private void AddRecord(uint recordId, IList<GroupValueRange> valueRanges)
        {
            if (valueRanges == null)
                return;

            var groupName = GroupNameForValueRanges(valueRanges);
            AddRecord(recordId, valueRanges, groupName);
        }
        
        /// <summary>
        /// The dictionary is the record-to-group map. A record already in the group returns early,
        /// so the tree node is not added twice for it.
        /// </summary>
        private void AddRecord(uint recordId, IList<GroupValueRange> valueRanges, string groupPath)
        {
            if (valueRanges == null)
                return;
            
            _dictRwLock.AcquireWriterLock(-1);
            HashSet<uint> idSet;
            if (!_groupToRecordSetDict.TryGetValue(groupPath, out idSet))
            {
                idSet = new HashSet<uint>();
                _groupToRecordSetDict.Add(groupPath, idSet);
            }
            
            if (idSet.Contains(recordId))
            {
                _dictRwLock.ReleaseWriterLock();
                return;
            }

            idSet.Add(recordId);
            _dictRwLock.ReleaseWriterLock();

            // The callback gets the level of each node created along the path, and that level
            // indexes valueRanges. The list therefore needs an entry for every level of groupPath.
            _treeBuilder.AddNode(groupPath, (node, level) => { node.ValueRange = valueRanges[level]; });
            _needRebuildTrimmedNodes = true;
        }

        private void RemoveRecordFromGroup(string groupPath, uint recordId)
        {
            HashSet<uint> idSet = null;

            _dictRwLock.AcquireWriterLock(-1);
            // The writer lock is held across the tree update and the GroupDeleted event, so
            // handlers run with it held.
            if (_groupToRecordSetDict.TryGetValue(groupPath, out idSet))
            {
                idSet.Remove(recordId);
                // GroupDeleted is raised only when the group's last record goes. It reports
                // whether the node was selected, and that is read before the node is removed.
                if (idSet.Count == 0)
                {
                    _needRebuildTrimmedNodes = true;
                    bool isGroupSelected = false;
                    var node = _treeBuilder.FindNode(groupPath);
                    if (node != null && node.Count > 0)
                    {
                        isGroupSelected = node[node.Count - 1].IsSelected;
                    }
                    _treeBuilder.RemoveNode(groupPath);

                    NotifyGroupDeleted(groupPath, isGroupSelected);
                }
                else
                {
                    _treeBuilder.RemoveNode(groupPath);
                }
            }
            _dictRwLock.ReleaseWriterLock();
        }
        private bool IsGroupEmpty(String group)
        {
            var assetObjectIds = GroupDbHelper.QueryAssetsGrouped(Filter, InternalGroupKey);
            foreach (uint objId in assetObjectIds)
            {
                var mbGroupKey = InternalGroupKey;
                var dbGroupKey = MediaBrowserBackEnd.ToDbSortKey(mbGroupKey);
                var gn = _assetDbQuery.GetGroupNameForRecord(objId, dbGroupKey);
                if (group == gn)
                    return false;
            }
            return true;
        }

        /// <summary>
        /// This function is here because there's some significant back and forth in the code because the representations
        /// for a folder-group and a date-group are specified differently between the legacy DB and the new asset DB.
        /// </summary>
        private void AddRecordGroups(IList<uint> recordIds)
        {
            // Records are first bucketed by group name. The tree is then filled group by group,
            // with each node's count given once, instead of adding one node per record.
            var groups = new Dictionary<string, Group>();

            foreach (uint recordId in recordIds)
            {
                IList<GroupValueRange> valueRanges = GetGroupValueRanges(recordId);
                if (valueRanges == null)
                    continue;

                var groupName = GroupNameForValueRanges(valueRanges);

                Group group;
                if (!groups.TryGetValue(groupName, out group))
                {
                    group = new Group { GroupName = groupName, ValueRanges = valueRanges };
                    groups.Add(groupName, group);
                }

                group.RecordIds.Add(recordId);
            }

            var recordsByRepresentativeRecordId = new Dictionary<uint, Group>();
            var representativeRecordIds = new List<uint>();

            // Find a representative record for each group so we can sort by the
            // representative record, then use the sorted list to put the groups
            // in order.  (use sub-recordID to get subclip grouped together)
            foreach (Group group in groups.Values)
            {
                // Every group has at least one record here, since a group is only created for a
                // record that is then added to it. A record belongs to one group only, so the
                // representative ids are distinct dictionary keys.
                representativeRecordIds.Add(group.RecordIds[0]);
                recordsByRepresentativeRecordId.Add(group.RecordIds[0], group);
            }

            // Groups are ordered by sorting one representative record per group on the grouping
            // key, with record type as the tie-break. Nodes are added in that order, which sets
            // the sibling order in the tree.
            var sortedRecordIds = _assetDbQuery.Sort(representativeRecordIds, MediaBrowserBackEnd.ToDbSortKey(InternalGroupKey), DbRecordSortOrder.Ascending, DbRecordSortKey.AssetType, DbRecordSortOrder.Ascending);

            foreach (uint recordId in sortedRecordIds)
            {
                Group group = recordsByRepresentativeRecordId[recordId];

                _treeBuilder.AddNode(group.GroupName, (node, level) => { node.ValueRange = group.ValueRanges[level]; }, group.RecordIds.Count);
            }

            _dictRwLock.AcquireWriterLock(-1);
            foreach (var group in groups.Values)
            {
                HashSet<uint> recordSet;
                if (!_groupToRecordSetDict.TryGetValue(group.GroupName, out recordSet))
                {
                    recordSet = new HashSet<uint>();
                    _groupToRecordSetDict.Add(group.GroupName, recordSet);
                }

                group.RecordIds.ForEach(x => recordSet.Add(x));
            }
            _dictRwLock.ReleaseWriterLock();
        
            _needRebuildTrimmedNodes = true;
        }

        class Group
        {
            public string GroupName;
            public IList<GroupValueRange> ValueRanges;
            public List<uint> RecordIds = new List<uint>();
        }
        
        void AddRecords(IList<uint> recordIds)
        {
            foreach (uint recordId in recordIds)
            {
                IList<GroupValueRange> valueRanges = GetGroupValueRanges(recordId);
                if (valueRanges != null)
                    AddRecord(recordId, valueRanges);
            }
        }

        string FormatGroupName(string groupName, DbRecordSortKey dbGroupKey)
        {
            if (dbGroupKey == DbRecordSortKey.Folder)
                groupName = "*" + groupName;   // special prefix to make group node sort before normal subfolders

            return groupName;
        }

        string GetGroupPath(DbRecord record)
        {
            var mbGroupKey = InternalGroupKey;
            var dbGroupKey = MediaBrowserBackEnd.ToDbSortKey(mbGroupKey);
            var groupName = _assetDbQuery.GetGroupNameForRecord(record, dbGroupKey);
            return FormatGroupName(groupName, dbGroupKey);
        }

        string GetGroupPath(uint recordId)
        {
            var mbGroupKey = InternalGroupKey;
            var dbGroupKey = MediaBrowserBackEnd.ToDbSortKey(mbGroupKey);
            var groupName = _assetDbQuery.GetGroupNameForRecord(recordId, dbGroupKey);
            return FormatGroupName(groupName, dbGroupKey);
        }

        IList<GroupValueRange> GetGroupValueRanges(uint recordId)
        {
            var mbGroupKey = InternalGroupKey;
            var dbGroupKey = MediaBrowserBackEnd.ToDbSortKey(mbGroupKey);
            return _assetDbQuery.GetGroupValueRangeForRecord(recordId, dbGroupKey);
        }
        #endregion

        #region callbacks
        void UpdateTreeView()
        {
            // Restarting a running DispatcherTimer would push the tick back. Starting only when
            // idle keeps the refresh at most one second after the first change.
            if (!_updateTreeTimer.IsEnabled)
                _updateTreeTimer.Start();
        }

        void OnUpdateTreeViewTick(object sender, EventArgs e)
        {
            _updateTreeTimer.Stop();

            InvalidateTree();
        }

        void DispatchRebuildTree()
        {
            if (!_rebuildTreeTimer.IsEnabled)
                _rebuildTreeTimer.Start();
        }

        void DispatchClearTree()
        {
            // When a dispatcher is set, the clear is always queued, even from the UI thread. Both
            // paths schedule a view refresh.
            if (UiDispatcher != null)
                UiDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action(ClearTree));
            else
            {
                ClearTree();
                UpdateTreeView();
            }
        }

        void ClearTree()
        {
            _treeBuilder.Clear();
            _needRebuildTrimmedNodes = true;

            _dictRwLock.AcquireWriterLock(-1);
            _groupToRecordSetDict.Clear();
            _dictRwLock.ReleaseWriterLock();

            UpdateTreeView();
        }

        void OnRebuildTreeTick(object sender, EventArgs e)
        {
            _rebuildTreeTimer.Stop();

            BuildGroupTree();
        }

        void OnNodePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Changes made while restoring state or re-asserting selection are ignored via
            // _ignoreNodeSelectionChange, so they neither rewrite settings nor apply a filter.
            if (e.PropertyName == "IsSelected" && !_ignoreNodeSelectionChange)
            {
                GroupTreeNode node = sender as GroupTreeNode;
                if (!node.IsSelected)
                {
                    // remove it from the selected list
                    RemoveFromSelectedNodeSettings(node);
                }
                else
                {
                    // append is false, so this replaces the stored list with just this node, and
                    // only one selected entry is persisted.
                    AddToSelectedNodeSettings(node, false);

                    // The filter is applied in a later dispatcher pass, after the selection change
                    // that raised this has finished.
                    if (_dispatcher != null)
                        _dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, new Action<GroupTreeNode>(UpdateFromSelection), node);
                    else
                        UpdateFromSelection(node);
                }
            }
        }

        void RemoveFromSelectedNodeSettings(GroupTreeNode node)
        {
            var nodeNames = _settings.ReadSettingString(LibraryModel.SettingsCategory, SelectedNodeSettingsTag, "");
            if (!string.IsNullOrEmpty(nodeNames))
            {
                // Entries are stored as ":<Name>:<path>;" one after another, so several models can
                // share one setting. For example, Name "Nav" and path "*C:/Video" give
                // ":Nav:*C:/Video;".
                var suffix = ":" + this.Name + ":" + node.FullPath + ";";
                var suffixIndex = nodeNames.IndexOf(suffix);
                if (suffixIndex >= 0)
                {
                    // remove the name; the settings refuse an empty string, and a separator alone
                    // reads back as no selected node
                    var newString = nodeNames.Remove(suffixIndex, suffix.Length);
                    _settings.WriteSettingString(LibraryModel.SettingsCategory, SelectedNodeSettingsTag, newString.Length > 0 ? newString : ";");
                }
            }
        }

        void AddToSelectedNodeSettings(GroupTreeNode node, bool append)
        {
            //Not v pretty, but we intentionally delay much of the auxiliary session state management
            //to the UI that consumes it.  So by the time this method gets called, the surrounding
            //logic may have changed.  We want to cache the last N folders we've visited between launches
            //and there's no simple way to determine if we're encountering this folder again because we 
            //were actually navigated to it vs. switching from effects->folders or from Filter->Media.

            //We might be able to solve this by using filter change "events" to clear/add/remove selection.
            string nodeNames = "";
            if (append)
                nodeNames = _settings.ReadSettingString(LibraryModel.SettingsCategory, SelectedNodeSettingsTag, "");
            var suffix = ":" + this.Name + ":" + node.FullPath + ";";
            if (!nodeNames.Contains(suffix))
            {
                // add the name
                nodeNames += suffix;
                _settings.WriteSettingString(LibraryModel.SettingsCategory, SelectedNodeSettingsTag, nodeNames);
            }
        }

        void UpdateFromSelection(GroupTreeNode selectedNode)
        {
            UpdateLibraryFilterFromSelectedGroups(null);
            
            // Broadcast the event to anyone who needs to know
            OnPropertyChanged("SelectedGroups");
        }

        void InvalidateTree()
        {
            OnPropertyChanged("RootNodes");
            UpdateIsHidden();
        }

        void UpdateIsHidden()
        {
            // Hidden means HideIfEmpty is set and the root has no children. A hidden tree has its
            // selection cleared, so it does not keep a filter the user cannot see.
            IsHidden = HideIfEmpty && this.RootNode.Children.Count == 0;
            if (IsHidden)
                this.ClearTreeSelection();
        }

        void UpdateLibraryFilterFromSelectedGroups(GroupTreeNode selectedNode)
        {
            if (selectedNode == null)
                selectedNode = SelectedNode;
            if (selectedNode == null)
                return;

            InitFilterFromDescription();

            // Leaving rating grouping, or selecting the root, resets the rating filter to "at
            // least 0" and makes it editable again. This undoes the exact, locked rating that
            // UpdateFilterFromRating sets.
            if ((LibraryModel.GroupKey == BrowserSortKey.Rating && InternalGroupKey != BrowserSortKey.Rating) ||
                selectedNode == RootNode)
            {
                LibraryModel.CurrentViewFilter.IsRatingModifiable = true;
                LibraryModel.CurrentViewFilter.Rating = 0;
                LibraryModel.CurrentViewFilter.RatingMode = RatingMode.GreaterOrEqual;
            }

            // The library's key is set after the comparison above, which needs the previous value.
            LibraryModel.GroupKey = InternalGroupKey;

            // The root stands for all records, so it adds no group term to the filter.
            if (selectedNode != RootNode && selectedNode.ValueRange != null)
            {
                switch (InternalGroupKey)
                {
                    case BrowserSortKey.DirectoryName:
                        UpdateFilterFromDirectoryNames(selectedNode.ValueRange);
                        break;
                    // EffectGroup is the internal key for the folder grouping of non-file media,
                    // so it maps to the effect-group filter.
                    case BrowserSortKey.EffectGroup:
                        UpdateFilterFromEffectGroups(selectedNode.ValueRange);
                        break;
                    case BrowserSortKey.Rating:
                        UpdateFilterFromRating(selectedNode.ValueRange);
                        break;
                    case BrowserSortKey.CreationDate:
                        UpdateFilterFromDate(selectedNode.ValueRange, DateRangeFilterMode.Created);
                        break;
                    case BrowserSortKey.Usage:
                        UpdateFilterFromDate(selectedNode.ValueRange, DateRangeFilterMode.Modified);
                        break;
                    case BrowserSortKey.FileExtension:
                        UpdateFilterFromFileExtension(selectedNode.ValueRange);
                        break;
                }
            }

            LibraryModel.SaveOptions(LibraryOptionsBlock.CurrentPreset);
        }

        void InitFilterFromDescription()
        {
            GroupDbHelper.InitFilterFromDescription(LibraryModel, Filter);
        }

        void UpdateFilterFromDirectoryNames(GroupValueRange range)
        {
            GroupStringValueRange strRange = range as GroupStringValueRange;
            if (strRange != null)
                LibraryModel.CurrentViewFilter.AddToNamedPatternGroup("folder:", AssetFilter.WrapFolderIntoPattern(strRange.RangeStart));
        }

        void UpdateFilterFromFileExtension(GroupValueRange range)
        {
            GroupStringValueRange strRange = range as GroupStringValueRange;
            if (strRange != null)
                LibraryModel.CurrentViewFilter.AddToNamedPatternGroup("ext:", "ext:\"" + strRange.RangeStart + "\"");
        }

        void UpdateFilterFromEffectGroups(GroupValueRange range)
        {
            GroupStringValueRange strRange = range as GroupStringValueRange;

            // MOSR hack. Throw a : in the beginning of a string so we can accomodate this hack.
            // That way the normal effects set will move over when the filter is applied, and the mosr
            // will appear by itself in the list.
            if (strRange.RangeStart.Length >= 2 && strRange.RangeStart[1] == ':')
            {
                UpdateFilterFromDirectoryNames(strRange);
            }
            else
            {
                // Hack attack! In media's past, effect groups were delimited by // which means that if you
                // searched for group 'Flip' you'd match 'Flip', 'Flip/2D', 'Flip/3D/Quad', 'Flip/Library', etc.
                // We're now delimiting them using / which means that searching for groups means you
                // want the exact match as well as any children.  To restore the old behaviour, add
                // two group terms: one exact, one anything with a / after it.  The two are alternatives
                // within their own pattern group (a record matches one or the other), which the filter
                // requires together with its other groups.
                LibraryModel.CurrentViewFilter.AddToNamedPatternGroup("effectgroup:", string.Format("exact:{0}\"{1}\"", "effectgroup:", strRange.RangeStart));
                LibraryModel.CurrentViewFilter.AddToNamedPatternGroup("effectgroup:", string.Format("{0}\"{1}\"/", "effectgroup:", strRange.RangeStart));
                LibraryModel.CurrentViewFilter.SetNamedPatternConjunction("effectgroup:", BoolConjunction.Or);
            }
        }

        void UpdateFilterFromRating(GroupValueRange range)
        {
            GroupIntValueRange rateRange = range as GroupIntValueRange;

            // The rating has to be made modifiable before it is set, then locked again so the user
            // cannot change it while a rating group is selected.
            LibraryModel.CurrentViewFilter.IsRatingModifiable = true;
            LibraryModel.CurrentViewFilter.Rating = rateRange.RangeStart;
            LibraryModel.CurrentViewFilter.RatingMode = RatingMode.Equal;
            LibraryModel.CurrentViewFilter.IsRatingModifiable = false;
        }

        void UpdateFilterFromDate(GroupValueRange range, DateRangeFilterMode dateMode)
        {
            GroupDateValueRange dateRange = range as GroupDateValueRange;

            LibraryModel.CurrentViewFilter.StartDate = dateRange.RangeStart;
            LibraryModel.CurrentViewFilter.EndDate = dateRange.RangeEnd;
            LibraryModel.CurrentViewFilter.DateRangeMode = dateMode;
            LibraryModel.CurrentViewFilter.IsDateRangeEnabled = true;
            LibraryModel.CurrentViewFilter.IsDateRangeApplied = true;
        }

        #endregion

        #region settings library persistence
        public void UpdateExpandedNodeList()
        {
            // SetExpandStatesFromList raises expand changes that could call back here. Skipping
            // them keeps the saved list from being rebuilt while it is being applied.
            if (_inSetExpandStates == true)
                return;

            IList<string> list = null;
            if (_expandedNodes.TryGetValue(InternalGroupKey, out list) == false)
            {
                list = new List<string>();
                _expandedNodes.Add(InternalGroupKey, list);
            }
            // The list is rebuilt from the live tree each time, so collapsed nodes drop out.
            list.Clear();
            AddExpandedNodeNamesRec(RootNodeNoUpdate, list);

            WriteTreeStateToLibrarySettings();
        }
        // we also serialize the expanded groups into the settings file
        void AddExpandedNodeNamesRec(GroupTreeNode node, IList<string> nodeList)
        {
            if (node.IsNodeExpanded)
                nodeList.Add(node.FullPath);

            foreach (GroupTreeNode childNode in node.Children)
                AddExpandedNodeNamesRec(childNode, nodeList);
        }

        void SetExpandStatesFromList()
        {
            _inSetExpandStates = true;
            IList<string> list = null;
            if (_expandedNodes.TryGetValue(InternalGroupKey, out list) == true)
                SetExpandStatesRec(RootNode, list);
            _inSetExpandStates = false;
        }

        void SetExpandStatesRec(GroupTreeNode node, IList<string> nodeList)
        {
            // Every node is set, not only the listed ones, so nodes missing from the list are
            // collapsed.
            node.IsNodeExpanded = nodeList.Contains(node.FullPath);

            foreach (GroupTreeNode childNode in node.Children)
                SetExpandStatesRec(childNode, nodeList);
        }

        void WriteTreeStateToLibrarySettings()
        {
            // Store as string in user settings file
            var dictStr = new DictionaryString();
            foreach (var kvp in _expandedNodes)
                dictStr.AddStringList(kvp.Key.ToString(), kvp.Value);
            // Expanded lists for all keys are written together, keyed by the enum name, which
            // ReadTreeStateFromLibrarySettings parses back. With no list yet a separator alone is
            // written, which reads back as no list, since the settings refuse an empty string.
            string expanded = dictStr.ToString();
            _settings.WriteSettingString(LibraryModel.SettingsCategory, GetExpandSettingsTag(LibPresetName), expanded.Length > 0 ? expanded : ";");
            WriteTreeGroupKeyToLibrarySettings();
        }

        void WriteTreeGroupKeyToLibrarySettings()
        {
            _settings.WriteSettingString(LibraryModel.SettingsCategory,
                                      GetGroupModeSettingsTag(LibPresetName),
                                      System.Enum.GetName(typeof(BrowserSortKey), InternalGroupKey));
        }


        string GetExpandSettingsTag(string presetName)
        {
            // For example, preset "Clips" and Name "Nav" give "Clips_ExpandedNavNodes2_Nav". A
            // null preset name concatenates as empty, giving "_ExpandedNavNodes2_Nav".
            return presetName + "_ExpandedNavNodes" + "2" + "_" + this.Name;
        }

        string GetGroupModeSettingsTag(string presetName)
        {
            return presetName + "_GroupMode_" + this.Name;
        }

        string GetSelectedNodeSettingsTag(string presetName)
        {
            // Unlike the other tags, this one does not include Name. Models share the value and
            // tell their entries apart by the ":Name:" prefix.
            return presetName + "_SelectedNode" + "2";
        }

        private string LibPresetName
        {
            get
            {
                if (LibraryModel.CurrentViewFilterPreset == null)
                    return null;
                return LibraryModel.CurrentViewFilterPreset.Name;
            }
        }

        string SelectedNodeSettingsTag
        {
            get
            {
                return LibPresetName + "_SelectedNode" + "2";
            }
        }

        void ReadTreeStateFromLibrarySettings(string presetName)
        {
            // The whole restore runs with selection changes suppressed, so restoring does not
            // write settings or apply a filter.
            _ignoreNodeSelectionChange = true;

            var settings = _settings.ReadSettingString(LibraryModel.SettingsCategory, GetExpandSettingsTag(presetName), "");
            var dictStr = new DictionaryString(settings);

            // note that the tree expand status is stored with the string version of BrowserSortKey
            foreach (BrowserSortKey key in System.Enum.GetValues(typeof(BrowserSortKey)))
            {
                var list = dictStr.GetStringList(key.ToString(), null);
                // Keys with no saved list keep their in-memory list rather than being cleared.
                if (list != null)
                    _expandedNodes[key] = list;
            }

            string treeSettings = _settings.ReadSettingString(LibraryModel.SettingsCategory, GetSelectedNodeSettingsTag(presetName), "");

            ClearTreeSelection();

            if (!string.IsNullOrEmpty(treeSettings))
            {
                var prefix = ":" + this.Name + ":";
                int prefixIndex = treeSettings.IndexOf(prefix);
                if (prefixIndex >= 0)
                {
                    int nameEnd = treeSettings.IndexOf(';', prefixIndex + prefix.Length);
                    if (nameEnd >= 0)
                    {
                        // Only the first entry for this model's Name is used, taken up to the next
                        // ';'.
                        string name = treeSettings.Substring(prefixIndex + prefix.Length, nameEnd - prefixIndex - prefix.Length);
                        var selected = _treeBuilder.FindNode(name);
                        if (selected != null && selected.Count > 0)
                            selected[selected.Count - 1].IsSelected = true;
                        else
                        {
                            // The saved path no longer exists, so the root is selected with
                            // notifications enabled. That saves the root as the selection and
                            // applies it to the filter.
                            _ignoreNodeSelectionChange = false;
                            _treeBuilder.RootNode.IsSelected = true;
                        }
                    }
                }
            }

            _ignoreNodeSelectionChange = false;
        }

        #endregion
        
        #region Member Variables
        GroupTreeNode _trimmedRoot = null;

        Braveren.TaltaNia.AssetDb.IAssetDbQuery _assetDbQuery;

        System.Windows.Threading.DispatcherTimer _updateTreeTimer;
        System.Windows.Threading.DispatcherTimer _rebuildTreeTimer;

        System.Windows.Threading.Dispatcher _dispatcher = null;

        ObservableCollection<Braveren.NGStudio.EditorComponents.MediaBrowser.GroupTreeNode> _rootNodeCollection = null;

        TreeBuilder<GroupTreeNode>  _treeBuilder = null;
        bool _needRebuildTrimmedNodes = true;

        private BrowserSortKey _groupKey;
        // tree state
        Dictionary<BrowserSortKey, IList<string>> _expandedNodes = new Dictionary<BrowserSortKey, IList<string>>();

        // Mapping group names to records
        Dictionary<string, HashSet<uint>> _groupToRecordSetDict = new Dictionary<string, HashSet<uint>>();
        ReaderWriterLock _dictRwLock = new ReaderWriterLock();

        bool _inSetExpandStates = false;

        bool _ignoreNodeSelectionChange = false;
        
        private bool _isHidden;

        private bool _hideIfEmpty;

        private bool _groupTreeInitialized = false;   // Have we built the tree at least once yet?

        static Braveren.AppFramework.ISettings _settings = PublicInterface.Get<Braveren.AppFramework.ISettings>();

        #endregion

    }
}
