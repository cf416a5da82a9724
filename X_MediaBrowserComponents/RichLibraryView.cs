/*
 * Builds a media library browser view that embeds a library list, a tag editor, an asset inspector
 * and a collections editor in a RichLibraryControl, and supplies the context actions offered on
 * library items. The constructor links the control to this view and to the model and loads the
 * view commands. Initialize then registers item actions with the library model and starts the
 * scene helpers, and CreateChildViews finds and embeds the child views and starts listening for
 * collection changes. The tag, rating and send handlers act on the library model's current
 * selection rather than only on the clicked object. Shutdown undoes this work, so a later
 * Initialize registers everything again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.MediaPlayer;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.ElromexTools;
using System.ComponentModel;
using Braveren.NGStudio.Api.Import;
using System.Collections.Specialized;
using IDataObject = System.Windows.IDataObject;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    internal class RichLibraryView : EditorView, IRichLibraryView
    {
        private static ISettings _settings = PublicInterface.Get<ISettings>();
        private static IAssetDbQuery _assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
        private static IAssetDb _assetDb = PublicInterface.Get<IAssetDb>();
        /// <summary>
        /// Built once when the type is first used, so each label is translated at that moment.
        /// Every key that AvailableColumnSortKeys can return must have an entry here, because
        /// OnItemCreateSortByActions indexes this dictionary directly and a missing key throws
        /// KeyNotFoundException.
        /// </summary>
        private static Dictionary<BrowserSortKey, string> _sortKeyStringDict = new Dictionary<BrowserSortKey, string>()
        {
            { BrowserSortKey.FileName, StringTranslator.GetString("columnLabelNameString") },
            { BrowserSortKey.FileExtension, StringTranslator.GetString("columnLabelFileExtensionString") },
            { BrowserSortKey.FileSize, StringTranslator.GetString("columnLabelFileSizeString") },
            { BrowserSortKey.ModifiedDate, StringTranslator.GetString("columnLabelLastChangeString") },
            { BrowserSortKey.CreationTime, StringTranslator.GetString("columnLabelCreationTimeString") },
            { BrowserSortKey.Tags, StringTranslator.GetString("columnLabelTagsString") },
            { BrowserSortKey.Rating, StringTranslator.GetString("columnLabelRatingString") },
            { BrowserSortKey.Duration, StringTranslator.GetString("columnLabelDurationString") }
        };
        public override string ViewName { get { return "RichLibraryView"; } }

        /// <summary>
        /// Owns the file-operation item actions. It is registered and unregistered together with
        /// this view's own actions, and DeleteSelectedItems delegates to it.
        /// </summary>
        private FileOperationItemActions _fileOperationActions = new FileOperationItemActions();
        /// <summary>
        /// Set by CreateChildViews; GetMediaRect dereferences it, so GetMediaRect is only usable
        /// after the child views exist.
        /// </summary>
        private MediaLibraryView _libraryView;
        private IMediaLibraryModel _libraryModel;
        /// <summary>
        /// Model of the GlobalSysTagEditor child view; CreateChildViews subscribes to its Tags list
        /// and Shutdown unsubscribes, so the field is what keeps the handler removable.
        /// </summary>
        private TagEditorModel _collectionEditorModel;
        private RichLibraryControl _viewControl;
        /// <summary>
        /// Both scene helpers are created lazily in Initialize and set back to null in Shutdown;
        /// their null state is also what decides whether item actions get registered.
        /// </summary>
        private SceneDetection _sceneDetection;
        private CombineScenes _combineScenes;

        /// <summary>
        /// The model must implement IRichLibraryModel: the result of the as-cast is dereferenced at
        /// once, so any other model throws NullReferenceException here.
        /// </summary>
        public RichLibraryView(IModel model, RichLibraryControl viewControl)
        {
            IRichLibraryModel richModel = model as IRichLibraryModel;
            _libraryModel = richModel.LibraryModel;

            _viewControl = viewControl;
            // Gives the control a back reference to this view; Shutdown clears it again so the
            // control no longer points at a view that has been shut down.
            _viewControl.View = this;
            _viewControl.DataContext = model;

            InitSettings();
            InitCommands();
        }

        void InitSettings()
        {
        }

        /// <summary>
        /// Joins the view's own copy of its commands (RichLibraryViewCommands.xaml) to their
        /// handlers by name and gives it to the control. Showing the tags needs the GlobalSysTags
        /// feature.
        /// </summary>
        private void InitCommands()
        {
            // Each view loads its own ResourceDictionary, so the command objects it gets Command
            // handlers are its own rather than shared with other instances.
            ResourceDictionary commands = new ResourceDictionary();
            commands.Source = new Uri("pack://application:,,,/X_MediaBrowserComponents;component/RichLibraryCommon/RichLibraryViewCommands.xaml");
            ViewCommandList viewCommands = (ViewCommandList)commands["richLibraryViewCommands"];
            foreach (ViewCommand command in viewCommands)
            {
                if (command.Name == "RichLibraryView.DeleteSelectedItems")
                    command.Command = new ModelCommand(parameter => DeleteSelectedItems());
                else if (command.Name == "RichLibraryView.ToggleTaggingPanel")
                    command.Command = new ModelCommand(parameter => ToggleTaggingPanel(),
                        parameter => _libraryModel.IsFeatureEnabled[PixieFeatureenum.GlobalSysTags.ToString()]);
            }
            CommandRegistry.SetViewCommands(_viewControl, viewCommands);
        }

        /// <summary>
        /// The null checks make repeated Initialize calls reuse the existing scene helpers (and the
        /// item actions registered with them) instead of creating and initialising a second set.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            // RegisterItemActions sits inside this check so actions are registered once per
            // Initialize after construction or after a Shutdown, which sets _sceneDetection back
            // to null. It runs before SceneDetection.Init, so the actions exist when the scene
            // helper is set up.
            if (_sceneDetection == null)
            {
                RegisterItemActions();
                _sceneDetection = new SceneDetection();
                _sceneDetection.Init(_libraryModel, this);
            }
            if (_combineScenes == null)
            {
                _combineScenes = new CombineScenes();
                _combineScenes.Init(_libraryModel);
            }
        }

        public override void Shutdown()
        {
            // Teardown runs after the base shutdown, and each step is guarded because Shutdown may
            // run when CreateChildViews or Initialize never ran.
            base.Shutdown();
            if (_viewControl != null)
            {
                _viewControl.View = null;
            }
            if (_collectionEditorModel != null)
            {
                _collectionEditorModel.Tags.CollectionChanged -= OnCollectionsChanged;
            }

            // Separators and actions are removed by the same numbers and callbacks
            // RegisterItemActions used, so any change there must be matched here.
            UnregisterItemActions();

            if (_sceneDetection != null)
            {
                _sceneDetection.Shutdown();
            }
            if (_combineScenes != null)
            {
                _combineScenes.Shutdown();
            }
            // Clearing both helpers lets the null checks in Initialize create and register a fresh
            // set if the view is initialised again.
            _sceneDetection = null;
            _combineScenes = null;
        }

        public override Rect? GetMediaRect()
        {
            Rect rect;
            // In HighDensity display the rectangle is a 1×1 box at the mouse position over the
            // library view. In other modes it is the selected item's bounds; e.g. a mouse at (120,
            // 45) gives Rect(120, 45, 1, 1).
            if (_libraryModel.ItemDisplay == ItemDisplayStyle.HighDensity)
            {
                Point mPos = Mouse.GetPosition(_libraryView);
                rect = new Rect(mPos.X, mPos.Y, 1, 1);
            }
            else
            {
                rect = _libraryView.GetSelectedItemRect();
            }
            // An empty rectangle means there is nothing to point at, so the caller gets null
            // instead of a screen rectangle.
            if (rect == Rect.Empty)
            {
                return null;
            }
            try
            {
                // PointToScreen converts only the top-left corner, from library-view coordinates
                // to screen coordinates, and the width and height are kept unchanged. WPF throws
                // if the element is not connected to a presentation source, and that case returns
                // null, like an empty rectangle does.
                Point origin = _libraryView.UIElement.PointToScreen(rect.TopLeft);
                return new Rect(origin.X, origin.Y, rect.Width, rect.Height);
            }
            catch (Exception)
            {
                return null;
            }
        }

        #region Events

        /// <summary>
        /// Raised synchronously by RaiseItemPlayStarting before a preview window opens; handlers
        /// may change the Mode in the event args to decide whether the window opens.
        /// </summary>
        public event EventHandler<BrowserItemPlayEventArgs> ItemPlayStarting;

        #endregion Events

        #region IView implementation

        public override IModel Model
        {
            set
            {
                base.Model = value;
            }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                return _viewControl;
            }
        }

        #endregion IView implementation

        #region IRichLibraryView implementation

        /// <summary>
        /// Forwards straight to the control, so the control holds the only copy of which layout
        /// parts are visible.
        /// </summary>
        public BrowserLayoutParts VisibleParts
        {
            get { return _viewControl.VisibleParts; }
            set { _viewControl.VisibleParts = value; }
        }

        #endregion IRichLibraryView implementation

        #region Child control logic

        public override void CreateChildViews()
        {
            base.CreateChildViews();

            // The library view is found twice, once as the typed MediaLibraryView kept for
            // GetMediaRect and the control's LibView, and once as the IView whose UIElement is
            // embedded.
            _libraryView = FindView("MediaLibraryView", false) as MediaLibraryView;
            _viewControl.LibView = _libraryView;

            IView view = FindView("MediaLibraryView", true);
            _viewControl.AddEmbeddedLibraryControl(view.UIElement);

            // The tag-editor panel is embedded only when GlobalSysTags is enabled, the same flag
            // that controls the tag actions and the tagging-panel command.
            if (_libraryModel.IsFeatureEnabled[PixieFeatureenum.GlobalSysTags.ToString()])
            {
                view = FindView("TagEditor", true);
                _viewControl.AddEmbeddedTagControl(view.UIElement);
            }

            view = FindView("AssetInspectorHorizontal", true);
            _viewControl.AddEmbeddedInspectorControl(view.UIElement);

            // Unlike the TagEditor above, this editor is always fetched and configured; the config
            // hint gives it the collection strings, so it acts as the collections editor.
            view = FindView("GlobalSysTagEditor", true);

            view.Configure(
                new MvViewHint(
                    MvExpertLevel.None,
                    new TagEditorViewConfigHint(
                        StringTranslator.GetString("clickToAddCollectionString"),
                        StringTranslator.GetString("addToNewCollectionString"),
                        StringTranslator.GetString("notInCollectionString"),
                        StringTranslator.GetString("reallyDeleteCollectionsString"),
                        StringTranslator.GetString("deleteCollectionsString"))
                    )
                );

            _collectionEditorModel = view.Model as TagEditorModel;
            IView subView = null;

            // The "add" sub-view is created only with CollectionsEnabled; otherwise null is passed
            // as the second embedded element.
            if (_libraryModel.IsFeatureEnabled[PixieFeatureenum.CollectionsEnabled.ToString()])
            {
                subView = ModelViewManager.GetView(
                    _collectionEditorModel, new MvViewHint(MvExpertLevel.Rookie, "add"));
            }

            _viewControl.AddEmbeddedCollectionsControl(view.UIElement, subView != null ? subView.UIElement : null);

            // Any change to the collection editor's tag list, such as an add or a removal, expands
            // the Collections category in the control.
            _collectionEditorModel.Tags.CollectionChanged += OnCollectionsChanged;
        }

        private void OnCollectionsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            _viewControl.ExpandCategory(NavigationModel.GroupCategory.Collections);
        }
        #endregion Child control logic

        /// <summary>
        /// Registers the actions offered on library items. Plain actions are removed later by their
        /// callback, and dynamic actions are removed by the callback that builds their entries each
        /// time. The extra numbers passed with each registration are repeated exactly in
        /// UnregisterItemActions for the separators.
        /// </summary>
        internal void RegisterItemActions()
        {
            // The preview and info actions are the two marked as available in the scenes view.
            ItemAction action = _libraryModel.RegisterItemAction(_libraryModel.AllPreviewableAssetTypes, "preview", StringTranslator.GetString("showPreviewString"), OnItemShowPreview, 10);
            action.IsAvailableInScenesView = true;
            _libraryModel.RegisterSeparatorAction(_libraryModel.AllAssetTypes, 11);
            _libraryModel.RegisterSeparatorAction(_libraryModel.AllAssetTypes, 25);
            _libraryModel.RegisterSeparatorAction(_libraryModel.AllAssetTypes, 29);
            _libraryModel.RegisterDynamicItemAction(_libraryModel.ProjectBundlesAssetTypes, "unpackbundle", StringTranslator.GetString("MediaLibrary.UnpackBundle.MenuItemCaption"), OnItemUnpackBundleAction, 26);
            // The caption entry copies this registration's flags into the entry it builds, so the
            // Primary flag passed here reaches the generated item.
            _libraryModel.RegisterDynamicItemAction(_libraryModel.AllAssetTypes, "caption", "edit_caption", OnItemCreateEditCaptionAction, 30, ItemActionOptions.None, ItemActionFlags.Primary);
            _libraryModel.RegisterDynamicItemAction(_libraryModel.AllAssetTypes, "send", "send", OnItemCreateSendSelectionActions, 40);
            // The apply and remove tag actions exist only while GlobalSysTags is enabled when the
            // actions are registered; a later change to the flag does not add or remove them.
            if (_libraryModel.IsFeatureEnabled[PixieFeatureenum.GlobalSysTags.ToString()])
            {
                _libraryModel.RegisterDynamicItemAction(_libraryModel.AllAssetTypes, "apply tags",
                    StringTranslator.GetString("applyTagString"), OnItemCreateApplyTagActions, 50);
                _libraryModel.RegisterDynamicItemAction(_libraryModel.AllAssetTypes, "remove tags",
                    StringTranslator.GetString("removeTagString"), OnItemCreateRemoveTagActions, 60);
            }
            // Registers one action per rating, 0 to 5. The display text is "-" for 0 and otherwise
            // the last rating characters of "*****"; e.g. rating 3 gives Substring(2) = "***", and
            // the number passed last is 70 + 3 = 73.
            for (int rating = 0; rating <= 5; rating++)
            {
                string ratingDisplay = rating == 0 ? "-" : "*****".Substring(5 - rating);

                // OnItemApplyRating casts its object argument back to int, so the value given for
                // it must stay a boxed int; each rating is passed as an int here.
                _libraryModel.RegisterItemAction(_libraryModel.AllAssetTypes, rating,
                    StringTranslator.GetString("applyRatingString") + "|" + ratingDisplay, OnItemApplyRating, 70 + rating);
            }
            _libraryModel.RegisterSeparatorAction(_libraryModel.AllAssetTypes, 120);
            action = _libraryModel.RegisterItemAction(_libraryModel.AllAssetTypes, "info", StringTranslator.GetString("showInfoString"), OnItemShowInfo, 410, ItemActionOptions.None, ItemActionFlags.Default | ItemActionFlags.More);
            action.IsAvailableInScenesView = true;
            // Sort-by and quick import are registered with null instead of an asset type set,
            // unlike every other action in this method.
            _libraryModel.RegisterDynamicItemAction(null, "sort by", "sort by", OnItemCreateSortByActions, 10);
            _libraryModel.RegisterItemAction(null, "quick import", StringTranslator.GetString("quickImportString"), OnQuickImport, 30);
            _fileOperationActions.RegisterActions(_libraryModel);
        }

        /// <summary>
        /// Removing all callbacks by delegate means this method can run after registration with
        /// GlobalSysTags disabled too; it issues removals for the tag callbacks whatever the flag's
        /// state.
        /// </summary>
        internal void UnregisterItemActions()
        {
            _libraryModel.UnregisterSeparatorAction(11);
            _libraryModel.UnregisterSeparatorAction(25);
            _libraryModel.UnregisterSeparatorAction(29);
            _libraryModel.UnregisterSeparatorAction(120);

            _libraryModel.UnregisterItemAction(OnItemEditCaption);
            _libraryModel.UnregisterItemAction(OnItemShowPreview);
            _libraryModel.UnregisterItemAction(OnItemShowInfo);
            _libraryModel.UnregisterItemAction(OnItemCreateEditCaptionAction);
            _libraryModel.UnregisterItemAction(OnItemUnpackBundleAction);
            _libraryModel.UnregisterItemAction(OnItemCreateSendSelectionActions);
            _libraryModel.UnregisterItemAction(OnItemViewSelectedAsSlideShow);
            _libraryModel.UnregisterItemAction(OnItemCreateApplyTagActions);
            _libraryModel.UnregisterItemAction(OnItemCreateRemoveTagActions);
            _libraryModel.UnregisterItemAction(OnItemApplyRating);
            _libraryModel.UnregisterItemAction(OnItemCreateSortByActions);
            _libraryModel.UnregisterItemAction(OnLaunchImport);
            _libraryModel.UnregisterItemAction(OnQuickImport);
            _fileOperationActions.UnregisterActions();
        }

        /// <summary>
        /// Asks for a file name in a modal dialog owned by the main window and navigates the rich
        /// model to it.
        /// </summary>
        private void OnFindMediaFile(IDbObject dbObject, object dummy, IMediaLibraryModel libraryModel)
        {
            TextEntryWindow textEntryWindow = new TextEntryWindow();
            textEntryWindow.Title = "find file";
            textEntryWindow.Owner = Application.Current.MainWindow;
            textEntryWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            bool? dialogResult = textEntryWindow.ShowDialog();
            // ShowDialog returns bool?. For true the condition is false and the method goes on.
            // For false it is !false = true and it returns. For null, !null is null and ?? turns
            // it into true, so it also returns.
            if (!dialogResult ?? true) //user has cancelled or presented dialog failed
            {
                return;
            }
            // Assumes the view's model is a RichLibraryModel; the cast result is used without a
            // null check.
            RichLibraryModel richLibraryModel = Model as RichLibraryModel;
            richLibraryModel.NavigateToMediaFile(textEntryWindow.Text, MTime.Unassigned);
        }

        private void OnLaunchImport(IDbObject dbObject, object dummy, IMediaLibraryModel libraryModel)
        {
            RemoteModelCommand cmd = new RemoteModelCommand();
            cmd.RemoteCommandName = "Import.General";

            // The import targets the first collection named by the current view filter and is
            // started only if the remote command reports it can run.
            string targetCollection = libraryModel.CurrentViewFilter.GetFirstCollectionName();

            if (cmd.CanExecute(targetCollection))
            {
                cmd.Execute(targetCollection);
            }
        }

        private void OnQuickImport(IDbObject dbObject, object dummy, IMediaLibraryModel libraryModel)
        {
            LaunchQuickImport();
        }

        /// <summary>
        /// Quick import passes both the target collection and the current filter's media type mask,
        /// so the import is limited to the kinds of media currently shown.
        /// </summary>
        internal void LaunchQuickImport()
        {
            RemoteModelCommand cmd = new RemoteModelCommand();
            cmd.RemoteCommandName = "Import.Quick";

            string targetCollection = _libraryModel.CurrentViewFilter.GetFirstCollectionName();

            AssetTypeSet ats = _libraryModel.CurrentViewFilter.MediaTypeMask;

            ImportCommandParameters importparams = new ImportCommandParameters();
            importparams.AssetTypes = ats;
            importparams.TargetCollection = targetCollection;


            if (cmd.CanExecute(importparams))
            {
                cmd.Execute(importparams);
            }
        }

        internal virtual void ToggleTaggingPanel()
        {
            _viewControl.ToggleTaggingPanel();
        }

        private void OnSortBy(IDbObject dbObject, object sortKey, IMediaLibraryModel libraryModel)
        {
            // Choosing a sort key always resets the direction to ascending, even when the same key
            // is chosen again.
            libraryModel.SortKey = (BrowserSortKey)sortKey;
            libraryModel.SortOrder = ListSortDirection.Ascending;
        }

        private MenuItem CreateMenuItem(string header, RoutedEventHandler handler)
        {
            MenuItem newMenuItem = new MenuItem();
            newMenuItem.Header = header;
            // A null handler is allowed and gives a menu item with no click handler.
            if (handler != null)
            {
                newMenuItem.Click += handler;
            }
            return newMenuItem;
        }

        private void OnPresentMediaFullScreen(object sender, RoutedEventArgs args)
        {
        }

        private void OnItemShowPreview(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
        {
            // Playable items start in WindowPlay mode, others in WindowPreview mode. Handlers of
            // ItemPlayStarting can change args.Mode before it is read back below.
            BrowserItemPlayMode mode = libraryModel.IsItemPlayable(dbObject) ? BrowserItemPlayMode.WindowPlay : BrowserItemPlayMode.WindowPreview;
            BrowserItemPlayEventArgs args = new BrowserItemPlayEventArgs(dbObject, mode);
            RaiseItemPlayStarting(args);
            // The player window opens only if the mode is still one of the two window modes; a
            // handler that sets any other mode stops it from opening.
            if (args.Mode == BrowserItemPlayMode.WindowPlay || args.Mode == BrowserItemPlayMode.WindowPreview)
            {
                // The window that contains this view's control is passed to the info/player
                // window, which is shown in player mode here and in info mode by OnItemShowInfo.
                Window window = VisualTree.FindAssignableParent<Window>(UIElement);
                InfoPlayerWindow.EnsureVisible(libraryModel, InfoPlayerMode.Player, window);
            }
        }

        private void OnItemShowInfo(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
        {
            Window window = VisualTree.FindAssignableParent<Window>(UIElement);
            InfoPlayerWindow.EnsureVisible(libraryModel, InfoPlayerMode.Info, window);
        }

        /// <summary>
        /// Builds the caption entry for one item each time the menu is built.
        /// </summary>
        private List<ItemAction> OnItemCreateEditCaptionAction(IDbObject dbObject, ItemAction action)
        {
            List<ItemAction> actions = new List<ItemAction>();

            // Virtual clip records get an empty list, so no caption entry appears for them.
            if ((dbObject.Record.StatusFlags & DbRecordStatusFlags.VirtualClip) != 0)
                return actions;

            ItemAction captionAction = new ItemAction();
            captionAction.ActionCallback = OnItemEditCaption;
            captionAction.Label = StringTranslator.GetString("editCaptionString");
            // Enabled when captions are among the displayed item options or when the display is
            // HighDensity; e.g. a normal display with captions hidden shows the entry disabled.
            captionAction.IsEnabled = (_libraryModel.ItemDisplayOptions & ItemDisplayOptions.Caption) != 0 || _libraryModel.ItemDisplay == ItemDisplayStyle.HighDensity;
            captionAction.Flags = action.Flags;

            actions.Add(captionAction);
            return actions;
        }

        private void OnItemEditCaption(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
        {
            libraryModel.ExecuteChangeCaption(dbObject.Record.Id);
        }

        /// <summary>
        /// Always returns exactly one entry; which items it applies to comes from the
        /// ProjectBundlesAssetTypes set used at registration.
        /// </summary>
        private List<ItemAction> OnItemUnpackBundleAction(IDbObject dbObject, ItemAction action)
        {
            List<ItemAction> actions = new List<ItemAction>();

            ItemAction unpackBundleAction = new ItemAction();
            unpackBundleAction.ActionCallback = OnItemUnpackBundle;
            unpackBundleAction.Label = StringTranslator.GetString("MediaLibrary.UnpackBundle.MenuItemCaption");

            actions.Add(unpackBundleAction);
            return actions;
        }

        private void OnItemUnpackBundle(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
        {
            // If the model is not a RichLibraryModel the action does nothing.
            RichLibraryModel richLibraryModel = Model as RichLibraryModel;
            if (richLibraryModel != null)
            {
                richLibraryModel.ProcessUnpackBundleInLibrary(dbObject);
            }
        }

        public void DeleteSelectedItems()
        {
            _fileOperationActions.DeleteSelectedItems();
        }

        public void RemoveSelectedItemsFromCollection(string collection)
        {
            // The key is passed with the prompt, and the removal goes ahead only when the returned
            // result is OK; Cancel or any other result leaves the collections untouched.
            string notShowDialogKey = "removeSelectedFromCollectionDontAskAgain";
            MessageBoxResult result = BraverenMessageBox.Show(
                notShowDialogKey,
                MessageBoxResult.OK,
                Application.Current.MainWindow,
                StringTranslator.GetString("removeSelectedFromCollectionString"),
                StringTranslator.GetString("removeSelectedFromCollectionCaptionString"),
                MessageBoxButton.OKCancel,
                MessageBoxImage.Question,
                MessageBoxResult.Cancel);

            if (result != MessageBoxResult.OK)
            {
                return;
            }

            RichLibraryModel richLibraryModel = Model as RichLibraryModel;
            // Removes the selected items from the active collections of the rich model; the cast
            // result is used without a null check.
            richLibraryModel.RemoveSelectedItemsFromActiveCollections();
        }

        private void OnItemViewSelectedAsSlideShow(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
        {
            PresentImageSlideSow(libraryModel);
        }

        /// <summary>
        /// Builds one remove entry per tag on the clicked record. Each entry carries its tag, but
        /// OnItemRemoveTag removes that tag from every selected item.
        /// </summary>
        private List<ItemAction> OnItemCreateRemoveTagActions(IDbObject dbObject, ItemAction action)
        {
            List<ItemAction> actions = new List<ItemAction>();
            foreach (string tag in dbObject.Record.Tags)
            {
                ItemAction tagAction = new ItemAction();
                tagAction.Tag = tag;
                tagAction.Label = StringTranslator.GetString("removeTagString") + "|" + tag;
                tagAction.ActionCallback = OnItemRemoveTag;
                actions.Add(tagAction);
            }
            return actions;
        }

        /// <summary>
        /// Builds the apply-tag submenu in this order: a "create tag" entry, then up to five recent
        /// tags, then a "--" entry when both tag groups are non-empty, then the other known tags.
        /// </summary>
        private List<ItemAction> OnItemCreateApplyTagActions(IDbObject dbObject, ItemAction action)
        {
            List<ItemAction> actions = new List<ItemAction>();

            ItemAction createNewTagAction = new ItemAction();
            createNewTagAction.ActionCallback = OnItemCreateTag;
            createNewTagAction.Label = StringTranslator.GetString("applyTagString") + "|" + StringTranslator.GetString("createTagString");
            actions.Add(createNewTagAction);

            List<String> recentTags = new List<String>();

            int count = 0;
            foreach (String tag in _assetDbQuery.RecentlyAddedTags)
            {
                // The count is raised before the test, so the sixth tag breaks the loop and at
                // most five recent tags are kept.
                if (++count > 5)  // 5 is the max number of recent tags to be added.
                    break;
                recentTags.Add(tag);
            }

            int recentTagCount = 0;
            foreach (string tag in recentTags)
            {
                // Recent tags already on the record or not among the known tags are dropped. E.g.
                // recent [a, b, c, d, e, f] on a record tagged b gives entries a, c, d, e.
                if (CheckAddTagAction(dbObject, tag))
                {
                    AddTagAction(tag, actions);
                    recentTagCount++;
                }
            }


            List<String> notRecentTags = new List<String>();

            int notRecentTagCount = 0;
            foreach (string tag in _assetDbQuery.Tags)
            {
                // This loop skips tags already shown as recent, using a case-sensitive
                // List.Contains, and only counts the others for the separator test.
                if (!recentTags.Contains(tag) && CheckAddTagAction(dbObject, tag))
                {
                    notRecentTags.Add(tag);
                    notRecentTagCount++;
                }
            }


            // The "--" entry has no callback and only separates the recent group from the rest;
            // with only one group there is nothing to separate, so it is left out.
            if (recentTagCount > 0 && notRecentTagCount > 0)
            {
                ItemAction itemAction = new ItemAction();
                itemAction.Label = StringTranslator.GetString("applyTagString") + "|--";
                actions.Add(itemAction);
            }

            foreach (string tag in notRecentTags)
            {
                AddTagAction(tag, actions);
            }

            return actions;
        }

        private void OnItemCreateTag(IDbObject dbObject, object editorModelFactory, IMediaLibraryModel libraryModel)
        {
            // Creating a tag focuses the tagging panel instead of adding a tag directly.
            _viewControl.FocusTaggingPanel();
        }

        /// <summary>
        /// Builds one sort entry per available column key, with the current sort key checked; the
        /// key is stored in Tag for OnSortBy to cast back.
        /// </summary>
        private List<ItemAction> OnItemCreateSortByActions(IDbObject dbObject, ItemAction action)
        {
            IList<BrowserSortKey> sortKeys = _libraryModel.AvailableColumnSortKeys;
            List<ItemAction> actions = new List<ItemAction>();
            for (int i = 0; i < sortKeys.Count; i++)
            {
                ItemAction sortByAction = new ItemAction();
                sortByAction.Tag = sortKeys[i];
                sortByAction.Label = StringTranslator.GetString("sortByString") + "|" + _sortKeyStringDict[sortKeys[i]];
                sortByAction.ActionCallback = OnSortBy;
                sortByAction.IsChecked = _libraryModel.SortKey == sortKeys[i];
                actions.Add(sortByAction);
            }
            return actions;
        }

        private bool CheckAddTagAction(IDbObject dbObject, string tag)
        {
            // Dont apply tags that are already in object
            if (dbObject.Record.Tags.Contains(tag))
                return false;

            // Dont apply free text tags that are unkown
            if (!_assetDbQuery.Tags.Contains(tag, StringComparer.CurrentCultureIgnoreCase))
                return false;

            return true;
        }

        private void AddTagAction(string tag, List<ItemAction> actions)
        {
            ItemAction tagAction = new ItemAction();
            tagAction.Tag = tag;
            tagAction.Label = StringTranslator.GetString("applyTagString") + "|" + tag;
            tagAction.ActionCallback = OnItemApplyTag;

            actions.Add(tagAction);
        }

        /// <summary>
        /// The tag is wrapped in a one-element list because the model removes a list of tags from
        /// the whole selection.
        /// </summary>
        private void OnItemRemoveTag(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
        {
            List<string> tags = new List<string>();
            tags.Add((string)tag);
            libraryModel.RemoveTagsFromSelectedItems(tags);
        }

        private void OnItemApplyTag(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
        {
            List<string> tags = new List<string>();
            tags.Add((string)tag);
            libraryModel.AddTagsToSelectedItems(tags);
        }

        private void OnItemApplyRating(IDbObject dbObject, object rating, IMediaLibraryModel libraryModel)
        {
            // The cast needs the boxed int that the rating actions were registered with; another
            // type throws InvalidCastException.
            libraryModel.ApplyRatingToSelectedItems((int)rating);
        }

        private void PresentImageSlideSow(IMediaLibraryModel libraryModel)
        {
            MediaPlayerModel player = new MediaPlayerModel();
            IView view = ModelViewManager.GetView(player);
            // The picture type id is looked up once; only selected objects whose file record has
            // that asset type are put in the slide show, in selection order.
            uint assetTypeId = AssetDbHelper.GetTypeId("Picture");
            // Without a player view or its UI element nothing happens, and the player is never
            // started.
            if (view != null)
            {
                UIElement element = view.UIElement;
                if (element != null)
                {
                    List<string> pictures = new List<string>();
                    foreach (IDbObject dbObject in libraryModel.SelectedDbObjects)
                    {
                        DbFileRecord fileRecord = dbObject.Record as DbFileRecord;
                        if (fileRecord.AssetType == assetTypeId)
                        {
                            pictures.Add(fileRecord.FullPath);
                        }
                    }
                    player.Source = pictures;
                    // The player starts at the first picture before the window is shown.
                    player.CurrentPosition = 0;
                    player.Run();
                    Window slideShowWindow = new Window();
                    slideShowWindow.WindowStyle = WindowStyle.None;
                    slideShowWindow.WindowState = WindowState.Maximized;
                    slideShowWindow.ShowInTaskbar = false;
                    slideShowWindow.Background = Brushes.Black;
                    slideShowWindow.Content = element;
                    // A borderless, maximised, black window hosts the player element; ShowDialog
                    // blocks this handler until the window closes.
                    slideShowWindow.ShowDialog();
                }
            }
        }

        private List<ItemAction> OnItemCreateSendSelectionActions(IDbObject dbObject, ItemAction action)
        {
            IEditorModelManager editorModelManager = PublicInterface.Get<IEditorModelManager>();
            List<ItemAction> actions = new List<ItemAction>();
            // Editors are matched on the current selection with a key made of this view's config
            // hint and ":sendTo"; e.g. a config of "library" gives "library:sendTo". A config that
            // is not a string becomes null, which gives ":sendTo".
            foreach (IEditorModelFactory editor in editorModelManager.GetMatchingEditors(
                _libraryModel.SelectedDbObjects, (MvViewHint.config as string) + ":sendTo"))
            {
                ItemAction sendAction = new ItemAction();
                // The factory is stored in Tag so OnItemSendSelection can create the editor model
                // later.
                sendAction.Tag = editor;
                sendAction.Label = StringTranslator.GetString("sendToEditorString") + " " + editor.EditorName;
                sendAction.ActionCallback = OnItemSendSelection;
                actions.Add(sendAction);
            }
            return actions;
        }

        private void OnItemSendSelection(IDbObject dbObject, object editorModelFactory, IMediaLibraryModel libraryModel)
        {
            IEditorModelFactory factory = editorModelFactory as IEditorModelFactory;

            RichLibraryModel richLibraryModel = Model as RichLibraryModel;
            // The factory builds an editor model from the whole selection, with null for its other
            // two arguments, and the rich model opens it.
            richLibraryModel.OpenSelectedItemsInEditor(factory.Create(libraryModel.SelectedDbObjects, null, null));
        }

        internal void RaiseItemPlayStarting(BrowserItemPlayEventArgs e)
        {
            // With no subscribers the event is null and nothing is raised. Handlers run
            // synchronously, so their changes to the args are visible to the caller once this
            // returns.
            if (ItemPlayStarting != null)
                ItemPlayStarting(this, e);
        }
    }
}
