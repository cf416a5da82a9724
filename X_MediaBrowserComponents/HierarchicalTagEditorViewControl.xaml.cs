/*
 * Drives a tag tree editor: it attaches create, delete and rename commands to named entries of a
 * view command list, handles dragging and dropping in the tree, and keeps the first selected tag
 * in `_selectedTag`. Dropped or pasted data takes one of two paths. A database object list is
 * tagged, or moved between tags; any other data is read as a list of dragged Tag objects and moved
 * within the hierarchy. OnLoaded hooks the tree, clipboard and selection events, and OnUnloaded
 * unhooks them. The DataContext must be a tag editor model by then. The View property must be set
 * before the delete commands run, because they read their texts from its Config.
 */
#region

using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Braveren.NGStudio.Api;
using Braveren.AppFramework.WPF;
using StringTranslator = Braveren.AppFramework.WPF.StringTranslator;
using Braveren.NGStudio.ElromexTools;
#endregion

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public partial class HierarchicalTagEditorViewControl : Braveren.AppFramework.WPF.ISelectionInfo<TagSelectCheckBox, Tag>
    {
    	#region Member vars
    	
    	 /// <summary>
    	 /// Created on load only when the model has a filter selection model, and detached on
    	 /// unload; it calls back into this control's ISelectionInfo members to resolve ranges, hit
    	 /// items and navigation.
    	 /// </summary>
    	 private SelectionAdorner<TagSelectCheckBox, Tag> _selectionAdorner;
        /// <summary>
        /// Makes OnLoaded run its setup once per load, so a repeated Loaded event does not
        /// subscribe every handler twice; OnUnloaded resets it.
        /// </summary>
        private bool _isLoaded;
        private ModelCommand _deleteSelectedTagsCmd;
        private ModelCommand _createTagCmd;
        private ModelCommand _createSubTagCmd;
        private ModelCommand _startRenameTagCmd;
        private ModelCommand _deleteTagCmd;
        private ClipboardManager _clipboardManager;
        /// <summary>
        /// Tag box last right-clicked. CreateSubTagExec and CreateSubTagCanExec read it, so the
        /// sub-tag command acts on whichever box was right-clicked most recently, not on the
        /// selection.
        /// </summary>
        private TagSelectCheckBox _currentTagBox;
        /// <summary>
        /// Tag highlighted by the latest drag-over check, kept so ClearDropFeedback can remove that
        /// highlight; only the most recent candidate is tracked.
        /// </summary>
        private Tag _lastDropCandidate;
        /// <summary>
        /// First item of the filter selection model. It is the paste target, the tag replaced on
        /// non-copy drops of database objects, and the subject of delete and rename.
        /// </summary>
        private Tag _selectedTag;
        /// <summary>
        /// Source of the delete confirmation text and caption through its Config.
        /// </summary>
        private HierarchicalTagEditorView _view;
        /// <summary>
        /// Private format that carries dragged Tag objects unserialized, so a drop inside this tree
        /// gets the same instances back that the drag started with.
        /// </summary>
        private  readonly string _tagObjectListDataFormat = "TagObjectList";

        
        #endregion
        
        #region Construction

        static HierarchicalTagEditorViewControl()
        {
            // Every DataContext change on this control type is routed to OnDataContextChanged,
            // which forwards the new value to the data providers in the resources.
            DataContextProperty.OverrideMetadata(typeof(HierarchicalTagEditorViewControl), new FrameworkPropertyMetadata(OnDataContextChanged));
        }
        #region Instance methods
        /// <summary>
        /// Ctor
        /// </summary>
        public HierarchicalTagEditorViewControl()
        {
            // Initialize the content
            InitializeComponent();

            // Must follow InitializeComponent, because InitCommands looks up the command list with
            // FindResource.
            InitCommands();

            // Activates on focus; OnPreviewMouseDown also activates it on any mouse press inside
            // the control.
            _clipboardManager = new ClipboardManager(this, ClipboardManager.Activation.Focused);
        }

        /// <summary>
        /// Delete commands have no can-execute check. Create and rename depend on the AssetTagging
        /// feature, and sub-tag creation also needs a right-clicked tag box.
        /// </summary>
        private void InitCommands()
        {
            _deleteSelectedTagsCmd = new AppFramework.WPF.ModelCommand(DeleteSelectedTagsExec, null);
            _deleteTagCmd = new AppFramework.WPF.ModelCommand(DeleteTagExec, null);
            _createTagCmd = new AppFramework.WPF.ModelCommand(CreateTagExec, TagCommandsCanExec);
            _createSubTagCmd = new AppFramework.WPF.ModelCommand(CreateSubTagExec, CreateSubTagCanExec);
            _startRenameTagCmd = new AppFramework.WPF.ModelCommand(StartRenameTagExec, TagCommandsCanExec);

            ViewCommandList commands = FindResource("tagTreeEditorViewCommands") as ViewCommandList;
            // Commands are matched by exact name; entries with other names keep whatever command
            // they already had.
            foreach (ViewCommand cmd in commands)
            {
                if (cmd.Name == "CollectionEditorView.DeleteCollection")
                {
                    cmd.Command = _deleteTagCmd;
                }
                else if (cmd.Name == "CollectionEditorView.DeleteSelectedCollections")
                {
                    cmd.Command = _deleteSelectedTagsCmd;
                }
                else if (cmd.Name == "CollectionEditorView.AddCollection")
                {
                    cmd.Command = _createTagCmd;
                }
                else if (cmd.Name == "CollectionEditorView.AddSubCollection")
                {
                    cmd.Command = _createSubTagCmd;
                }
                else if (cmd.Name == "CollectionEditorView.RenameCollection")
                {
                    cmd.Command = _startRenameTagCmd;
                }
            }
        }

        public UserControl GetUserControl() { return this; }

        #endregion

        #endregion
        
        #region Event handling

        /// <summary>
        /// Puts the new DataContext into the "model" provider and this control into the "control"
        /// provider, then refreshes both so bindings through those resources see the current model
        /// and command properties.
        /// </summary>
        private static void OnDataContextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            HierarchicalTagEditorViewControl tagTreeEditorViewControl = d as HierarchicalTagEditorViewControl;  
            BraverenObjectDataProvider modelProvider = tagTreeEditorViewControl.Resources["model"] as BraverenObjectDataProvider;
            modelProvider.ObjectInstance = e.NewValue;
            modelProvider.Refresh();
            BraverenObjectDataProvider viewProvider = tagTreeEditorViewControl.Resources["control"] as BraverenObjectDataProvider;
            viewProvider.ObjectInstance = tagTreeEditorViewControl;
            viewProvider.Refresh();
        }

        /// <summary>
        /// Hooks drag, drop and clipboard events, gives the model the UI dispatcher, and attaches a
        /// selection adorner only when the model exposes a filter selection model.
        /// </summary>
        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
            {
                return;
            }
            _isLoaded = true;
            
             // Drops are accepted only relative to child items; OnCanDrop narrows the flags
             // further on each drag-over.
             treeView.AllowDragFlags = DragFlags.DefaultPresetReposSelf;
            treeView.AllowDropFlags = DropFlags.Child;
            treeView.CanDrag += new CanDragEventHandler(OnTagListCanDrag);
            treeView.BeginDrag += new DraggingEventHandler(OnTagListBeginDrag);
            treeView.Dropped += new DroppedEventHandler(OnDropped);
            treeView.CanDrop += OnCanDrop;
            treeView.DragLeave += OnDragLeave;

            _clipboardManager.Activated += this.OnClipboardActivated;
            _clipboardManager.Paste += new ClipboardEventHandler(OnPaste);


            var model = this.DataContext as TagEditorModel;
            model.UiDispatcher = Dispatcher;
            var selModel = model.FilterSelectionModel;
            if (selModel != null)
            {
                _selectionAdorner = new SelectionAdorner<TagSelectCheckBox, Tag>(treeView, this, selModel);
                // Single manual selection with no lasso, no keyboard navigation and no clearing of
                // the one selected item, so one tag normally stays selected.
                _selectionAdorner.IsLassoEnabled = false;
                _selectionAdorner.CanClearSingleSelection = false;
                _selectionAdorner.ManualSelectionMode = SelectionAdornerSelectionMode.Single;
                _selectionAdorner.IsNavigationEnabled = false;

                selModel.SelectionChanged += OnTagSelectionChanged;
                // Syncs right away so `_selectedTag` reflects a selection that existed before the
                // handler was attached.
                UpdateSelectedTagFromSelectionModel(selModel);
            }
        }

        /// <summary>
        /// Reverses OnLoaded and clears `_isLoaded` so the next Loaded event attaches everything
        /// again. Removing a freshly created delegate works because delegates compare by target and
        /// method.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = false;

            if (_selectionAdorner != null)
            {
                _selectionAdorner.Detach();
                _selectionAdorner = null;
            }

            var model = this.DataContext as TagEditorModel;
            var selModel = model.FilterSelectionModel;
            if (selModel != null)
            {
                selModel.SelectionChanged -= OnTagSelectionChanged;
            }

            _clipboardManager.Paste -= new ClipboardEventHandler(OnPaste);
            _clipboardManager.Activated -= this.OnClipboardActivated;
 
            treeView.CanDrag -= new CanDragEventHandler(OnTagListCanDrag);
            treeView.BeginDrag -= new DraggingEventHandler(OnTagListBeginDrag);
            treeView.Dropped -= new DroppedEventHandler(OnDropped);
            treeView.CanDrop -= OnCanDrop;
            treeView.DragLeave -= OnDragLeave;

            }
        #endregion

        #region Drag & Drop Handling
        private void OnTagListCanDrag(object sender, CanDragEventArgs e)
        {
            var model = this.DataContext as TagEditorModel;
            // Dragging needs both a model and the HierarchicalTags feature.
            e.CanDrag = model != null && model.IsFeatureEnabled[PixieFeatureenum.HierarchicalTags.ToString()];
        }

        // Drag Only
        private void OnTagListBeginDrag(object sender, DraggingEventArgs e)
        {
            // The feedback lists every selected tag, but the payload carries only the tag under
            // the pointer. For example, with "A" and "B" selected and "B" dragged, the feedback
            // shows "A\nB" while the data holds only "B".
            var tagEditorModel = this.DataContext as HierarchicalTagEditorModel;
            var tvItem = e.RelatedSource as TreeViewItem;
            if (tvItem == null)
            {
                return;
            }
            var tag = tvItem.Header as Tag;
            if (tag == null)
            {
                return;
            }

            // Add the feedback list of items for Copy drag effect
            var dragText = "";
            var first = true;
            foreach (Tag t in tagEditorModel.FilterSelectionModel.SelectedItems)
            {
                if (first == false)
                {
                    // A newline goes before every label but the first, so there is no trailing or
                    // leading blank line.
                    dragText += "\n";
                }
                dragText += t.Label;
                first = false;
            }
 
            
            TextBlock textBlock = new TextBlock();
            textBlock.Text = dragText;
            textBlock.HorizontalAlignment = HorizontalAlignment.Center;
            textBlock.VerticalAlignment = VerticalAlignment.Center;
            textBlock.TextAlignment = TextAlignment.Center;
            textBlock.Foreground = new SolidColorBrush(Colors.White);
            // Measuring with unbounded size gives the text block its desired size before the
            // feedback control wraps it.
            textBlock.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
  
            DragFeedbackControl tagFeedback = new DragFeedbackControl(textBlock);
            e.DragFeedback = tagFeedback;
            // Shows the feedback 20 units left of the pointer.
            e.DragFeedbackOffset = new Point(-20, 0);
            // Adds Copy to the effects already allowed instead of replacing them.
            e.AllowedEffects |= DragDropEffects.Copy;

            // Prepare the data for drag.
            if (e.DataObject == null)
            {
                // An existing data object is reused, so formats already placed on it stay
                // alongside the ones added below.
                e.DataObject = new DataObject();    
            }
            // The tag travels twice: as a serializable TagList of its label and class id for other
            // targets, and as the live object under the private format for moves inside this tree.
            var tagsLabels = new List<string>();
            tagsLabels.Add(tag.Label);
            var tagList = new TagList { Tags = tagsLabels, SystemTagClassId = tagEditorModel.SystemTagClassId };
            DataObjectHelper.SetData(e.DataObject, DragDropFormats.TagList, tagList);
            var tagObjectList = new List<Tag>();
            tagObjectList.Add(tag);
            DataObjectHelper.SetDataNonSerialized(e.DataObject, _tagObjectListDataFormat, tagObjectList);
        }

        // Drop Only
        private void OnDropped(object sender, AppFramework.WPF.DropEventArgs e)
        {
            // A drop away from any item gives a null target tag.
            var tvItem = e.RelatedTarget as TreeViewItem;
            // drop on (even near) a TreeItem
            var targetTag = tvItem != null ? tvItem.Header as Tag : null;
            if (e.DragEventArgs.Effects == DragDropEffects.Copy)
            {
                // A Copy drop passes no tag to replace, so dropped objects only gain the target
                // tag; any other effect passes the selected tag so it can be swapped for the
                // target.
                PasteData(e.DragEventArgs.Data, targetTag, null, e.DropFlags);
            }
            else
            {
                PasteData(e.DragEventArgs.Data, targetTag, _selectedTag, e.DropFlags);

            }
            // Clears the highlight in either case, because no drag-over check follows the drop.
            ClearDropFeedback();
        }
 
        
        private void OnClipboardActivated(object sender, ClipboardEventArgs e)
        {
            var clipboard = sender as ClipboardManager;
            // Enables paste only when the clipboard carries a database object list.
            clipboard.CanPaste = e.DataObject.GetDataPresent(DragDropFormats.DbObjectList);
        }

        private void OnPaste(object sender, ClipboardEventArgs e)
        {
            // paste path will be SelectedItem
                if (_selectedTag != null )
                {
                        // Pastes onto the selected tag as if dropped onto an item; with no
                        // selected tag nothing happens.
                        PasteData(e.DataObject, _selectedTag, null,DropFlags.OntoChild);

                }
        }

        /// <summary>
        /// Dispatches on data format the same way OnCanDrop does, so drag-over checks and drops
        /// follow the same branch.
        /// </summary>
        private void PasteData(IDataObject dataObject, Tag tag, Tag replacedTag, DropFlags dropFlags)
		{
            if (dataObject.GetDataPresent(DragDropFormats.DbObjectList))
			{
                OnDbObjectsDropped(dataObject, tag, replacedTag);
            }
			else
			{
                OnTagSelfDropped(dataObject, tag, dropFlags);
            }
        }

        /// <summary>
        /// With a target, only its label is applied; with none, every selected tag's label is
        /// applied. If there is both a tag to remove and a target, and their labels differ, the old
        /// label is replaced by the new one on the objects. Equal labels skip the replace step.
        /// </summary>
        private void OnDbObjectsDropped(IDataObject dataObject, Tag tag, Tag tagToRemove)
        {
            var tagEditorModel = this.DataContext as HierarchicalTagEditorModel;
            var dragDbObjects = DataObjectHelper.GetData(dataObject, DragDropFormats.DbObjectList) as IList<Braveren.TaltaNia.AssetDb.IDbObject>;

            if (tag != null)
            {
                   tagEditorModel.ApplyTagToDbObjects(tagEditorModel.SystemTagClassId, tag.Label, dragDbObjects);

            }
            else
            {
                foreach (Tag t in tagEditorModel.FilterSelectionModel.SelectedItems)
                {
                    tagEditorModel.ApplyTagToDbObjects(tagEditorModel.SystemTagClassId, t.Label, dragDbObjects);
                }
            }
            if (tagToRemove != null && tag != null)
            {
                if (tagToRemove.Label != tag.Label)
                {
                    tagEditorModel.ReplaceTagOnDbObjects(tagEditorModel.SystemTagClassId, tagToRemove.Label, tag.Label, dragDbObjects);
                }
            }
        }

        /// <summary>
        /// Drops with no target tag are ignored. For each dragged tag whose Name matches a child of
        /// the target, the user confirms a merge. Declined tags leave the list before MoveTags
        /// runs.
        /// </summary>
        private void OnTagSelfDropped(IDataObject dataObject, Tag tag, DropFlags dropFlags)
        {
            // drop on (even near) a TreeItem
            var dragTagObjects = DataObjectHelper.GetData(dataObject, _tagObjectListDataFormat) as List<Tag>;
            if (tag == null) // for now, don't allow drop onto root item or near it
            {
                return;
            }
            
            for (int i = 0; i < dragTagObjects.Count; i++)
            {
                Tag dragTag = dragTagObjects[i];
                // Check for and give option if already exists at drop target 
                foreach (Tag childTag in tag.Children)
                {
                    if (dragTag.Name == childTag.Name)
                    {
                        var point = Mouse.GetPosition(null);
                        // Places the dialog 10 units left of and 60 above the pointer.
                        point.Offset(-10, -60);
                        
                        // keep the tag only if the user confirmed the merge
                        if (LibraryCollectionsConnector.CreateMergeConfirmationCollectionDialog(childTag.Name, Screen.PointToNormalizedScreen(this, point)))
                        {
                            // Merge confirmed: the tag stays in the list, and its remaining
                            // siblings need no check.
                            break;
                        }
                        else
                        {
                                dragTagObjects.Remove(dragTag);
                                // Steps back because Remove shifted later items down one place.
                                // With three tags, removing index 0 makes the old index 1 the new
                                // index 0, which the loop's i++ then visits.
                                i--;
                                break;
                        }
                    }
                }
            }
            
            // Dragging
            if ((int)dropFlags == (int)DropFlags.BesideChild)
            {
                // A null parent is what OnTagSelfCanDrop passes to QueryMoveTags for a root drop.
                // Non-root beside-drops were forced to OntoChild there, so only root drops reach
                // this branch.
                tag = null;
            }

            var tagEditorModel = this.DataContext as HierarchicalTagEditorModel;
            // Runs even if every dragged tag was declined, with whatever list remains.
            tagEditorModel.MoveTags(dragTagObjects, tag);
        }

        void OnDragLeave(object sender, DragEventArgs e)
        {
        	// Hide drag drop feedback decorations
        	// remove higlighting - entereing (possibly later) the same source is not recognized
         ClearDropFeedback();
		}

        #endregion

        #region Tag selection handling

        /// <summary>
        /// The sender is the selection model whose SelectionChanged was subscribed in OnLoaded.
        /// </summary>
        private void OnTagSelectionChanged(object sender, EventArgs e)
        {
            var selModel = sender as SelectionModel<Tag>;
            UpdateSelectedTagFromSelectionModel(selModel);
        }

        private void UpdateSelectedTagFromSelectionModel(SelectionModel<Tag> selModel)
        {
            // Only the first selected item counts; an empty selection clears `_selectedTag`.
            if (selModel.SelectedItems.Count > 0)
                _selectedTag = selModel.SelectedItems[0];
            else
                _selectedTag = null;
        }

        /// <summary>
        /// Removes the highlight from the last candidate only, and hides the root-drop marker.
        /// </summary>
        private void ClearDropFeedback()
        {
            if (_lastDropCandidate != null)
            {
                _lastDropCandidate.IsDropHighlighted = false;
            }

            topDrop.Visibility = Visibility.Hidden;
        }


        private void OnCanDrop(object sender, AppFramework.WPF.DropEventArgs e)
        {
            // Chooses between the database object check and the tag move check by data format.
            if (e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DbObjectList) == true)
            {
                OnDbObjectCanDrop(sender, e);
            }
            else
            {
                OnTagSelfCanDrop(sender, e);
            }
        }

        /// <summary>
        /// Database objects may drop only onto an item, never beside it or onto empty space. A
        /// rejected drop clears the effect and both flag sets.
        /// </summary>
        private void OnDbObjectCanDrop(object sender, AppFramework.WPF.DropEventArgs e)
        {
            // find the tree item this is dropped on 
            var tvItem = e.RelatedTarget as TreeViewItem;

            var validDrag = false;

            if (e.DropFlags != DropFlags.OntoChild)
            {
                validDrag = false;
            }
            else if (tvItem != null)
            {
                validDrag = true;
            }

            if (!validDrag)
            {
                e.DragEventArgs.Effects = DragDropEffects.None;
                e.DropFlags = DropFlags.None;
                e.FeedbackDropFlags = DropFlags.None;
                return;
            }

            // Highlights the target and remembers it so ClearDropFeedback can undo the highlight.
            var tag = tvItem.Header as Tag;
            if (tag != null)
            {
                tag.IsDropHighlighted = true;
                _lastDropCandidate = tag;
            }

            // If the source allows exactly Copy or exactly Move, that effect is used as is.
            if (e.DragEventArgs.AllowedEffects == DragDropEffects.Copy || e.DragEventArgs.AllowedEffects == DragDropEffects.Move)
            {
               e.DragEventArgs.Effects = e.DragEventArgs.AllowedEffects;
               return;
            }

            // When both are allowed, Ctrl selects Copy and otherwise Move. For example, Copy|Move
            // allowed with Ctrl held gives Copy, which OnDropped turns into tagging without
            // replacement.
            if ((e.DragEventArgs.KeyStates & DragDropKeyStates.ControlKey) != 0)
            {
                e.DragEventArgs.Effects = DragDropEffects.Copy;
            }
            else
            {
                e.DragEventArgs.Effects = DragDropEffects.Move;
            }

        }

        private void OnTagSelfCanDrop(object sender, AppFramework.WPF.DropEventArgs e)
        {
            // find the tree item this is dropped on (even near) 
            var dragTagObjects = DataObjectHelper.GetData(e.DragEventArgs.Data, _tagObjectListDataFormat) as List<Tag>;
            
            var tagEditorModel = this.DataContext as HierarchicalTagEditorModel;
            var possibleDropTarget = false;

            Tag dropTag = null;
            var tvItem = e.RelatedTarget as TreeViewItem;
            if (tvItem != null)
            {
                dropTag = tvItem.Header as Tag;
            }
            // determine if dropping at the root
            bool rootDrop = false;
            // A beside-drop counts as a root drop only next to the tag whose Label equals the
            // FullPath of the tree's first top-level child.
            if ((int)e.DropFlags == (int)DropFlags.BesideChild)
            {
                if (dropTag != null && dropTag.Label == tagEditorModel.TagTree.Children[0].FullPath)
                {
                    rootDrop = true;
                }
            }
            // Root drops are queried with a null parent, all others with the item under the
            // pointer, which is null away from any item.
            if (tagEditorModel.QueryMoveTags(dragTagObjects, rootDrop ? null : dropTag))
            {
                possibleDropTarget = true;
            }

            if (dropTag != null)
            {
                // The item shows a highlight only when the model accepts the move.
                dropTag.IsDropHighlighted = possibleDropTarget;
                _lastDropCandidate = dropTag;
            }
            if (!possibleDropTarget)
            {
                e.DragEventArgs.Effects = DragDropEffects.None;
                e.DropFlags = DropFlags.None;
                e.FeedbackDropFlags = DropFlags.None;
                topDrop.Visibility = Visibility.Hidden;
                return;
            }
            if (!rootDrop)
            {
                // Forces OntoChild so a beside-drop near an ordinary item acts as a drop into it,
                // which matches the non-null parent just queried.
                e.DropFlags = DropFlags.OntoChild;
                e.FeedbackDropFlags = DropFlags.OntoChild;                        
                topDrop.Visibility = Visibility.Hidden;
            }
            else
            {
                if (dropTag != null)
                {
                    // A root drop shows the top marker instead of an item highlight.
                    dropTag.IsDropHighlighted = false;
                }
                topDrop.Visibility = Visibility.Visible;
            }
            // Every accepted tag drop is a Move.
            e.DragEventArgs.Effects = DragDropEffects.Move;
        }

        #endregion

        #region Filtering
        public void OnNotTaggedClicked(object sender, RoutedEventArgs e)
        {
            ToggleNotTaggedFilter();
        }

        private void OnAnyAllTagFilterClicked(object sender, RoutedEventArgs e)
        {
            var model = this.DataContext as HierarchicalTagEditorModel;
            // Flips between Any and All; any other mode becomes Any.
            model.FilterMode = (model.FilterMode == TagFilterMode.Any) ? TagFilterMode.All : TagFilterMode.Any;
        }

        private void ToggleNotTaggedFilter()
        {
            var model = this.DataContext as HierarchicalTagEditorModel;
            // XOR toggles only the NotTagged flag and leaves any other check flags as they are.
            model.CheckMode ^= TagCheckMode.NotTagged;
        }
        #endregion

        #region CreateTag, CreateSubTag, DeleteSelectedTags, DeleteTag, StartRenameTag

        /// <summary>
        /// These properties expose the same command instances that InitCommands placed on the view
        /// command list, so bindings and menu entries share one can-execute state.
        /// </summary>
        public ICommand CreateTag
        {
            get { return _createTagCmd; }
        }

        public ICommand CreateSubTag
        {
            get { return _createSubTagCmd; }
        }

        public ICommand DeleteSelectedTags
        {
            get { return _deleteSelectedTagsCmd; }
        }

        public ICommand DeleteTag
        {
            get { return _deleteTagCmd; }
        }

        public ICommand StartRenameTag
        {
            get { return _startRenameTagCmd; }
        }

        /// <summary>
        /// Deletes the selected tag. If items carry it, the count is formatted into the configured
        /// message and Cancel aborts; a count of 0 deletes without asking. For example, 3 tagged
        /// items fill the message's format slot with 3.
        /// </summary>
        private void DeleteTagExec(object param)
        {
            var activeTag = GetActiveTag();
            if (activeTag == null)
            {
                return;
            }

            var tagEditorModel = this.DataContext as HierarchicalTagEditorModel;
            int taggedItemCount = tagEditorModel.GetTaggedItemCount(activeTag);
            if (taggedItemCount > 0)
            {
                MessageBoxResult result = BraverenMessageBox.Show(Window.GetWindow(this), 
                    string.Format(_view.Config.DeleteTagsMessageText, taggedItemCount), 
                    _view.Config.DeleteTagsMessageCaption, MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
            }
            tagEditorModel.DeleteTag.Execute(activeTag);
        }

        /// <summary>
        /// Same confirmation as DeleteTagExec, but it counts items across all selected tags and
        /// lets the model delete the whole selection.
        /// </summary>
        private void DeleteSelectedTagsExec(object param)
        {
            var tagEditorModel = this.DataContext as HierarchicalTagEditorModel;
            int selectedTagsItemCount = tagEditorModel.GetSelectedTagsItemCount();
            if (selectedTagsItemCount > 0)
            {
                MessageBoxResult result = BraverenMessageBox.Show(Window.GetWindow(this), 
                    string.Format(_view.Config.DeleteTagsMessageText, selectedTagsItemCount), 
                    _view.Config.DeleteTagsMessageCaption, MessageBoxButton.OKCancel);
                if (result == MessageBoxResult.Cancel)
                {
                    return;
                }
            }

            tagEditorModel.DeleteSelectedTags.Execute(null);
        }

        /// <summary>
        /// Opens the new-collection dialog near the pointer with a null prefix, which is where
        /// CreateSubTagExec passes a parent path.
        /// </summary>
        private void CreateTagExec(object param)
        {
            var point = Mouse.GetPosition(this);
            point.Offset(-10, -60);
            LibraryCollectionsConnector.CreateNewCollectionDialog(StringTranslator.GetString("newCollectionWindowTitleString"), this.DataContext as TagEditorModel, Screen.PointToNormalizedScreen(this, point), null);
        }

        /// <summary>
        /// Uses the right-clicked box's tag as parent: label "Animals" gives the prefix "Animals/".
        /// If the box's DataContext is not a Tag, the prefix is null and the dialog opens as for a
        /// top-level tag.
        /// </summary>
        private void CreateSubTagExec(object param)
        {
            if (_currentTagBox == null)
            {
                return;
            }

            Tag tag = _currentTagBox.DataContext as Tag;
            
            var point = Mouse.GetPosition(this);
            point.Offset(-10, -60);
            LibraryCollectionsConnector.CreateNewCollectionDialog(StringTranslator.GetString("newSubCollectionWindowTitleString"), 
                this.DataContext as TagEditorModel, Screen.PointToNormalizedScreen(this, point), tag != null ? tag.Label + '/' : null);
        }

        /// <summary>
        /// True only when the HierarchicalTags feature is on and some tag box has been
        /// right-clicked.
        /// </summary>
        private bool CreateSubTagCanExec(object param)
        {
            var tagTreeEditorModel = this.DataContext as TagEditorModel;
            var enableFeature = tagTreeEditorModel != null && tagTreeEditorModel.IsFeatureEnabled[PixieFeatureenum.HierarchicalTags.ToString()];
            
            if(_currentTagBox != null)
                return enableFeature;
            
            return false;
        }

        /// <summary>
        /// Without a model both create and rename are disabled; otherwise the AssetTagging feature
        /// decides.
        /// </summary>
        private bool TagCommandsCanExec(object param)
        {
            var tagTreeEditorModel = this.DataContext as TagEditorModel;
            if (tagTreeEditorModel == null)
            {
                return false;
            }
            return tagTreeEditorModel.IsFeatureEnabled[PixieFeatureenum.AssetTagging.ToString()];
        }

        /// <summary>
        /// The selected tag is the one that delete and rename act on.
        /// </summary>
        private Tag GetActiveTag()
        {
            return _selectedTag;
        }

        private void StartRenameTagExec(object param)
        {
            var activeTag = GetActiveTag();
            if (activeTag != null)
            {
                // Rename only sets the tag's editing flag; the label change itself happens
                // elsewhere.
                activeTag.IsEditing = true;
            }
        }
        #endregion

        #region ISelectionInfo<TagSelectCheckBox, Tag> Members

        /// <summary>
        /// The first pass finds which endpoint comes first in the model's flat Tags order and swaps
        /// them if the end comes first. The second pass collects the tags from begin to end
        /// inclusive. With order A, B, C, D, begin C and end A, A is found first, the two swap, and
        /// A, B, C is returned.
        /// </summary>
        public IEnumerable<Tag> GetItemsInRange(TagSelectCheckBox beginElement, Tag beginItem, TagSelectCheckBox endElement, Tag endItem)
        {
            var tagTreeEditorModel = this.DataContext as HierarchicalTagEditorModel;

            // Accommodate ascending and descending ranges
            bool reverse = false;
            foreach (var tag in tagTreeEditorModel.Tags)
            {
                if (tag == beginItem)
                {
                    break;
                }
                else if (tag == endItem)
                {
                    reverse = true;
                    break;
                }
            }
            if (reverse == true)
            {
                var tagTemp = endItem;
                endItem = beginItem;
                beginItem = tagTemp;
            }

            // Get all the tags in range
            var range = new List<Tag>();
            bool adding = false;
            foreach (var tag in tagTreeEditorModel.Tags)
            {
                // If the begin tag is missing the range stays empty; if the end tag is missing,
                // collection runs to the end of the list.
                if (!adding && tag == beginItem)
                {
                    adding = true;
                }
                if (adding)
                {
                    range.Add(tag);
                    if (tag == endItem)
                    {
                        break;
                    }
                }
            }

            return range;
        }

        public IEnumerable<Tag> GetItemsInRect(Rect rect)
        {
            return null;
        }

        public IEnumerable<Tag> GetSelectableItems(TagSelectCheckBox testElement, HitTestParameters adornedParam, HitTestParameters hitParam)
        {
            // A hit on a tag box selects exactly that box's tag.
            return new Tag[] { testElement.DataContext as Tag };
        }

        public IEnumerable<Tag> GetAllItems()
        {
            return null;
        }

        /// <summary>
        /// Up and Down move to the element WPF predicts focus would reach. Any other direction, or
        /// a target that is not a tag box, keeps the origin element and item.
        /// </summary>
        public void Navigate(TagSelectCheckBox originElement, Tag originItem, SelectionAdornerNavigationPoint nav, object param, out TagSelectCheckBox visual, out Tag item)
        {
            DependencyObject nextFocusElem = null;

            if (nav == SelectionAdornerNavigationPoint.Down)
            {
                nextFocusElem = originElement.PredictFocus(FocusNavigationDirection.Down);
            }
            else if (nav == SelectionAdornerNavigationPoint.Up)
            {
                nextFocusElem = originElement.PredictFocus(FocusNavigationDirection.Up);
            }

            var ctrl = nextFocusElem as TagSelectCheckBox;
            if (ctrl != null)
            {
                visual = ctrl;
                item = ctrl.DataContext as Tag;
            }
            else
            {
                visual = originElement;
                item = originItem;
            }
        }
        #endregion
        private void OnTagBoxPreviewRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The preview handler records the box before later handlers see the right click, then
            // raises CanExecuteChanged so the sub-tag command is reevaluated for that box.
            _currentTagBox = sender as TagSelectCheckBox;
            _createSubTagCmd.OnCanExecuteChanged();
        }

        private void OnPreviewMouseDown(object sender, RoutedEventArgs e)
        {
            // Any mouse press activates the clipboard manager, which raises Activated and so
            // reruns the paste check in OnClipboardActivated.
            _clipboardManager.Activate();
        }

        #region Public methods
        /// <summary>
        /// Sets focus for the first visible tag in the tagTreeView.
        /// </summary>
        public void FocusFirstVisibleTag()
        {
            // Searches the visual tree below treeView; if no item has been generated yet, focus
            // stays where it is.
            var firstTagInTree = VisualTree.FindAssignableChild<TagTreeViewItem>(treeView);

            if (firstTagInTree != null)
            {
                firstTagInTree.Focus();
            }
        }
        #endregion
        #region Branched code
        public HierarchicalTagEditorView View
        {
            get { return _view; }
            set { _view = value; }
        }
        #endregion
    
    }
}
