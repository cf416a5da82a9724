/*
 * Keeps an observable list of DVD menu items in step with the project's menus, and turns list
 * actions into project commands. Each action builds a command with CreateCommand, sets the project
 * id and indices, asks CanDo and runs it through CommandSequence; these actions do not edit the
 * list themselves. Within this class, items are added or removed only by CreateInitialMenus and by
 * UpdateDocument, which reacts to document refreshes and then calls RefreshSelection.
 * RefreshSelection copies each project menu's Selected flag into the items and the selection
 * model, and opens or closes the player to match. The _ignoreSelectionChange flag stops
 * OnMenuSelectionChanged from running while the model changes the selection itself, and nested
 * MenuListItem objects hold per-item bindable state and send their commands back to this model.
 */
#region Using Directives
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using System.ComponentModel;
using System.Linq;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands;
using Braveren.TaltaNia.Commands.Sequence;

#endregion

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    public class DVDMenuListModel : BaseDVDEditorModel, IDVDMenuListModel
    {
        #region Properties

        /// <summary>
        /// Reads the Index of the first entry in the selection model's SelectedItems, in that
        /// collection's own order, and returns -1 when nothing is selected. LinkButtontoMenuCommand
        /// relies on -1 to refuse a link when no menu is selected.
        /// </summary>
        public int GetSelectedMenuIndex()
        {
            if (MenuSelectionModel.SelectedItems.Count > 0)
            {
                return (int)MenuSelectionModel.SelectedItems[0].Index;
            }
            return -1;
        }

        #region Colors
        //State for current selected menu color

        public SolidColorBrush SelectedMenuColor
        {
            get
            {
                return _selectedMenuColor;
            }
            // The setter is private, so only RefreshSelection writes this value. The == test
            // compares brush references, and RefreshSelection builds a new brush on each call, so
            // the check only skips the assignment when the very same brush instance is set again.
            private set
            {
                // Ignore it if no change
                if (this._selectedMenuColor == value)
                {
                    return;
                }
                _selectedMenuColor = value;
                OnPropertyChanged("SelectedMenuColor");
            }
        }
        /// <summary>
        /// Stays null until RefreshSelection finds a selected menu while EditorModel is set.
        /// </summary>
        private SolidColorBrush _selectedMenuColor;
        #endregion

        /// <summary>
        /// Raised by MouseDownOnMenuList, with this model as the only argument.
        /// </summary>
        public event MenuListActivatedDelegate MenuListActivated;

        /// <summary>
        /// Adds at the end by passing MenuList.Count as the insert position. For example, with 3
        /// menus the index is 3, which passes the InsertIndex &lt;= Count check in
        /// AddMenuCommand_Do. Nothing happens while MenuList is still null, which is the case
        /// before OnDocumentSet has built it.
        /// </summary>
        public void AppendMenuToList(IList<IDbObject> dbObjects)
        {
            if (MenuList != null)
            {
                AddMenuCommand_Do(dbObjects, MenuList.Count, false);
            }
        }

        /// <summary>
        /// The setter moves the PropertyChanged subscription from the old chapter list model to the
        /// new one, so only the current model drives the IsButtonTarget flags. Shutdown removes the
        /// last subscription. The getter is private, so outside code can only assign this property.
        /// </summary>
        public IDVDChapterListModel ChapterListModel
        {
            private get
            {
                return _chapterListModel;
            }
            set
            {
                if (_chapterListModel != null)
                {
                    _chapterListModel.PropertyChanged -= OnChapterListModel_PropertyChanged;
                }

                _chapterListModel = value;

                if (_chapterListModel != null)
                {
                    _chapterListModel.PropertyChanged += OnChapterListModel_PropertyChanged;
                }
            }
        }
        private IDVDChapterListModel _chapterListModel;

        /// <summary>
        /// Read only by PopulateSceneSelectionCommand to get the frame length. While it is null,
        /// that dialog gets a frame value of 0.
        /// </summary>
        public IDVDTimelineModel TimelineModel
        {
            private get
            {
                return _timelineModel;
            }
            set
            {
                _timelineModel = value;
            }
        }
        private IDVDTimelineModel _timelineModel;

        // Handles changes of the Model
        private void OnChapterListModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the return target is handled, and every item is then revisited so
            // that exactly the matching item is flagged. For example, a target of 2 sets
            // IsButtonTarget on the item whose Index is 2 and clears it on all others; a null
            // target clears every item.
            if (e.PropertyName == "TargetMenuIndexOfSelectedReturn")
            {
                foreach (IMenuListItem menuItem in MenuList)
                {
                    // Return button has target menu item?
                    if (menuItem.Index == ChapterListModel.TargetMenuIndexOfSelectedReturn &&
                        ChapterListModel.TargetMenuIndexOfSelectedReturn != null)
                    {
                        menuItem.IsButtonTarget = true;
                    }
                    else
                    {
                        menuItem.IsButtonTarget = false;
                    }
                }
            }
        }

        public void MouseDownOnMenuList()
        {
            if (MenuListActivated != null)
            {
                MenuListActivated(this);
            }
        }

        // Various Commands
        public void SelectMenusCommand(IList<int>SelectedIndexes, SelectionType SelectionType)
        {
            // Negative indices are dropped before the uint cast, so {-1, 0, 3} adds menus 0 and 3.
            // The caller's SelectionType goes to the command unchanged, and nothing runs if CanDo
            // refuses.
            IDVDSelectMenuCommand cmd = CreateCommand<IDVDSelectMenuCommand>();
            cmd.DVDProjectId = Project.ObjectId;
            cmd.MenuSelectionType = SelectionType;

            foreach (int i in SelectedIndexes)
            {
                if (i >= 0)
                {
                    cmd.AddMenu((uint)i);
                }
            }
            if (cmd.CanDo())
            {
                CommandSequence.Execute(cmd);
            }
        }

        public void NavigateToMenuItem(IMenuListItem item)
        {
            if (item == null)
                return;

            // Looks up the document object behind the item, turns it into an asset database record
            // guid, and navigates the browser only when a record was found.
            IObjectSnapshot menu = this.Document.GetObject(item.ObjectId);
            Guid guid;
            if (GetObjectSnapshotGuid(menu, out guid)) 
                this.EditorModel.BrowserModel.NavigateToDbItem(guid);
        }

        /// <summary>
        /// Follows a chain: the snapshot must expose IAccessProperty and ICategories, the
        /// categories must pick an operator property, and that property's engine, operator and UI
        /// ids form the record key pattern for the query. Any missing link returns false with guid
        /// left at Guid.Empty. Otherwise FindRecord supplies both the result and the guid.
        /// </summary>
        private static bool GetObjectSnapshotGuid(IObjectSnapshot os, out Guid guid)
        {
            guid = Guid.Empty;
            if (os == null)
                return false;

            IAccessProperty accessProp = os.As<IAccessProperty>();
            if (accessProp == null)
                return false;

            ICategories categories = os.As<ICategories>();
            if (categories == null)
                return false;

            IOperatorProperty operatorProperties = accessProp.GetProperty(categories.Categories);
            if (operatorProperties == null)
                return false;

            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            var rkp = new DbFxRecordKeyPattern(operatorProperties.ID.Engine, operatorProperties.ID.Operator, operatorProperties.ID.UI);
            return query.FindRecord(rkp, out guid);
        }

        public void EditMenuCommand(IMenuListItem menuListItem)
        {
            // Acts only on an item that is currently in the selection. Instead of building a
            // project command, it runs the named remote command "DVDEditor.EditMenu" with a null
            // parameter, and only if that command reports it can execute.
            if (MenuList != null && MenuSelectionModel.SelectedItems.Contains(menuListItem))
            {
                RemoteModelCommand cmd = new RemoteModelCommand();
                cmd.RemoteCommandName = "DVDEditor.EditMenu";
                if (cmd.CanExecute(null))
                {
                    cmd.Execute(null);
                }
            }
        }

        public ICommand AddPageCommand
        {
            get
            {
                return _addPageCommand;
            }
        }

        private void AddPageCommandExecute(object Parameter)
        {
            // The parameter must be a boxed uint. A boxed int, for example, fails the type test
            // and the call does nothing. MenuListItem passes its uint Index, so it matches.
            if (Parameter is uint)
            {
                uint menuIndex = (uint)Parameter;
                IDVDMenuAddPageCommand cmd = CreateCommand<IDVDMenuAddPageCommand>();
                cmd.DVDProjectId = Project.ObjectId;
                cmd.MenuIndex = menuIndex;
                if (cmd.CanDo())
                {
                    CommandSequence.Execute(cmd);
                }
            }
        }

        public ICommand DeleteMenuCommand
        {
            get
            {
                return _deleteMenuCommand;
            }
        }

        private void DeleteMenuCommandExecute(object Parameter)
        {
            var cmd = CreateCommand<IDVDDeleteItemsCommand>();
            cmd.DVDProjectId = this.Project.ObjectId;
            IList<Braveren.TaltaNia.ID> idList = new List<Braveren.TaltaNia.ID>();

            // When an explicit item is passed, only that item is deleted. Otherwise, including the
            // null that MenuListItem's delete command passes, every currently selected menu is
            // deleted. An empty selection leaves the list empty, and no command runs.
            if (Parameter is IMenuListItem)
            {
                idList.Add((Parameter as IMenuListItem).ObjectId);
            }
            else
            {
                foreach (IMenuListItem item in MenuSelectionModel.SelectedItems)
                {
                    idList.Add(item.ObjectId);
                }
            }
            if (idList.Count > 0)
            {
                cmd.ItemId = idList;
                if (cmd.CanDo())
                {
                    this.CommandSequence.Execute(cmd);
                }
            }
        }

        
        /// <summary>
        /// Checks if only a menu DVD asset is present in the list of DbObjects passed.
        ///  When atleast one non-menu asset is present this method return false.
        /// </summary>
        /// <param name="DbObjects"></param>
        /// <param name="InsertIndex"></param>
        /// <returns></returns>
        public bool CanAddMenu(IList<IDbObject> DbObjects, int InsertIndex)
        {
            // Runs the same path as the real add with CanDoTestOnly set, so no command is
            // executed. In test mode no message box appears and the check for an already existing
            // menu is skipped, so this can return true where AddMenuCommand then refuses.
            return AddMenuCommand_Do(DbObjects, InsertIndex, true);
        }

        public void AddMenuCommand(IList<IDbObject> DbObjects, int InsertIndex)
        {
            this.AddMenuCommand_Do(DbObjects, InsertIndex, false);
        }

        /// <summary>
        /// Checks whether the passed dbObject is a scene selection menu type.
        /// </summary>
        /// <param name="dbObject"></param>
        /// <returns></returns>
        private bool IsSceneSelectionMenu(IDbObject dbObject)
        {
            // Returns true only for a record of the DVD menu asset type (not the custom menu type)
            // that is a DbFxRecord, and whose operator buttons include at least one Root and at
            // least one Regular button. A missing operator manager, missing initialization data or
            // XML, or missing buttons gives false.
            IOperatorManager operatorMgr = PublicInterface.Get<IOperatorManager>();
            if (operatorMgr == null)
            {
                return false;
            }

            uint menuType = AssetDbHelper.GetTypeId(DVDEditorAssetTypes.DVDMenu);
            if ((dbObject != null) && (dbObject.Record != null) && (dbObject.Record.AssetType == menuType) && (dbObject.Record is DbFxRecord))
            {
                DbFxRecord fxRecord = dbObject.Record as DbFxRecord;
                OperatorId opId = new OperatorId(fxRecord.EngineGuid, fxRecord.EffectGuid, fxRecord.UIGuid);
                IOperatorInitializationData initData = operatorMgr.GetInitializationData(opId);
                if ((initData == null) || (initData.XML == null))
                {
                    return false;
                }
                IOperatorButtons buttons = operatorMgr.GetOperatorButtons(initData.XML);
                if (buttons == null)
                {
                    return false;
                }
                uint buttonCount = buttons.ButtonCount;
                bool hasReturn = false;
                bool hasLinkTo = false;
                // Stops at the first index where both kinds have been seen. For example, types
                // [Regular, other, Root] give true after the third button; a menu with only
                // Regular buttons runs to the end and returns false.
                for (uint i = 0; i < buttonCount; i++)
                {
                    eMenuButtonType type = buttons.Type(i);
                    if (type == eMenuButtonType.Root)
                    {
                        hasReturn = true;
                    }
                    else if (type == eMenuButtonType.Regular)
                    {
                        hasLinkTo = true;
                    }

                    if (hasLinkTo && hasReturn)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// actually does the task of add an menu to a given location and invokes the command to the logic.
        /// </summary>
        /// <param name="DbObjects"></param>
        /// <param name="InsertIndex"></param>
        /// <param name="CanDoTestOnly"></param>
        /// <returns></returns>
        private bool AddMenuCommand_Do(IList<IDbObject> DbObjects, int InsertIndex, bool CanDoTestOnly)
        {
            
            // InsertIndex may range from 0 to MenuList.Count inclusive, where Count means append.
            // MenuList must already exist, because its Count is read here. The command always
            // targets track 0.
            if (DbObjects != null && InsertIndex >= 0 && (InsertIndex <= MenuList.Count))
            {
                IDVDAddItemsCommand cmd = CreateCommand<IDVDAddItemsCommand>();
                cmd.DVDProjectId = Project.ObjectId;
                cmd.TrackIndex = 0;
                cmd.DefaultDuration = new MTime(1.0);
                cmd.InsertBeforeIndex = (uint)InsertIndex;
                // A deferred query that keeps objects with a non-null record whose asset type is
                // either the DVD menu type or the custom menu project type, both resolved in the
                // constructor.
                IEnumerable<IDbObject> shouldBeMenu = from o in DbObjects where (o.Record != null) &&
                                                          ((o.Record.AssetType == _dvdMenuAssetType) || (o.Record.AssetType == _dvdMenuAssetTypeCustom))
                                                      select o;

                // All or nothing: if any object is not a menu, or has no record, the whole drop is
                // rejected. For example, 3 objects of which 2 are menus give counts 3 and 2, so
                // the result is false. An empty list is rejected as well.
                if ((DbObjects.Count == 0) || (DbObjects.Count() != shouldBeMenu.Count()))
                {
                    return false;
                }

                // With the multiple-menus feature flag off, at most one menu is added: the list is
                // cut down to its first object. In a real add, an existing menu shows the message
                // and aborts. With no existing menu but several objects, the message is shown and
                // the first object is still added.
                if (!IsMultipleDvdMenusFeatureAllow)  
                {
                    if (!CanDoTestOnly)
                    {
                        if (IsDvdMenuExists) // check if atleast one menu asset exists in the menu list
                        {
                            ShowHDMessage();

                            return false;
                        }
                        // user is trying to drag an multiple assets no menu is present in the menu list..
                        else if (DbObjects.Count > 1) 
                        {
                            ShowHDMessage();
                        }
                    }
                    var oneObjectList = new List<IDbObject>();
                    oneObjectList.Add(DbObjects.First());
                    DbObjects = oneObjectList;
                }

                foreach (IDbObject dbObject in DbObjects)
                {
                    // Each record guid becomes one insert entry, in the caller's order, all placed
                    // before InsertBeforeIndex.
                    cmd.AddInsertInfo(new RecordInsertInfo(dbObject.Record.Guid));
                }
                // Test mode only reports CanDo. A real add returns true only when the command
                // actually runs.
                if (CanDoTestOnly)
                {
                    return cmd.CanDo();
                }
                else
                {
                    if (cmd.CanDo())
                    {
                        CommandSequence.Execute(cmd);
                        return true;
                    }
                }
            }
            return false;
        }

        private void ShowHDMessage()
        {
            // Shows a modal OK box with an exclamation icon. Its text and caption come from string
            // resources.
            BraverenMessageBox.Show(StringTranslator.GetString("DVD.DVDEditorNS.DVDEditorControl.MenuList.HDMessage.Content"),
                                        StringTranslator.GetString("DVD.DVDEditorNS.DVDEditorControl.MenuList.HDMessage.Caption"),
                                        MessageBoxButton.OK,
                                        MessageBoxImage.Exclamation);
        }

        public void PopulateSceneSelectionCommand(IMenuListItem menu)
        {
            // Runs only for an item that is still in MenuList, and uses its list position as the
            // menu index.
            if (menu == null)
            {
                return;
            }

            int menuIndex = MenuList.IndexOf(menu);

            if (menuIndex < 0)
            {
                return;
            }

            ISequence sequence = this.Bucket.GetSequence();
            bool isAnyClipSelection = true;
            bool isAnyItemsSelected = false;
            uint trackCnt = sequence.GetTrackCount();
            // Scans the tracks in order. isAnyClipSelection starts true and becomes false at the
            // first track that has any clips, so it stays true only when every track is empty.
            // isAnyItemsSelected becomes true at the first selected clip, which ends both loops.
            // For example, track 0 empty and track 1 with 3 unselected clips gives false and
            // false, and the scan goes on through later tracks.
            for (uint i = 0; i < trackCnt; i++)
            {
                ITrack track = sequence.GetTrack(i);
                uint clipCnt = track.GetClipCount();
                if (clipCnt > 0)
                {
                    for (uint clipIndex = 0; clipIndex < clipCnt; clipIndex++)
                    {
                        if (track.IsSelected(clipIndex))
                        {
                            isAnyItemsSelected = true;
                            break;
                        }
                    }

                    isAnyClipSelection = false;
                    if (isAnyItemsSelected)
                    {
                        break;
                    }
                }
            }

            // With no clips on any track, the dialog is never shown: an explanatory message box
            // appears, and the method returns before the dialog model is created.
            if (isAnyClipSelection)
            {
                string title = StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.Title");
                string msg = StringTranslator.GetString("DVDEditorComponents.CannotRunChapterWizard");

                BraverenMessageBox.Show(Application.Current.MainWindow, msg, title, MessageBoxButton.OK);
                return;
            }

            MTime sequenceLength = 10.0;
            if (sequence != null)
            {
                sequenceLength = sequence.ClipDuration;
            }
            // Takes a fifth of the sequence length and rounds it up to a multiple of 10. For
            // example, a length of 123 gives 24.6, then 2.46, ceiling 3, so 30. A short sequence
            // can overshoot: a length of 8 gives 10, which is then clamped to 8.
            MTime twentyPercentDuration = 10 * Math.Ceiling((double)(sequenceLength / 5 / 10));
            if (twentyPercentDuration > sequenceLength)
            {
                twentyPercentDuration = ((double)sequenceLength.Seconds);
            }

            // Becomes the reciprocal of the frame length, so 0.04 gives 25. It stays 0 without a
            // timeline model or when the frame length is 0, which avoids dividing by zero.
            double oneFrame = 0.0;
            if (TimelineModel != null)
            {
                VideoFormat fmt = TimelineModel.VideoFormat;
                if (TimelineModel.VideoFormat.FrameLength != 0.0)
                {
                    oneFrame = (double)(1.0 / TimelineModel.VideoFormat.FrameLength);
                }
            }

            // Seeds the dialog model with the menu's current scene-selection state, the rounded
            // interval and the frame value. It then hands over the command sequence and whether
            // any clip is selected and any timeline marker exists.
            SceneSelModifyMenuModel sceneSelectionModel = new SceneSelModifyMenuModel(menu.IsPartOfSceneSelection, twentyPercentDuration, oneFrame);
            sceneSelectionModel.CommandSequence = this.CommandSequence;
            sceneSelectionModel.IsAnySelectedItem = isAnyItemsSelected;
            sceneSelectionModel.IsAnyMarker = sequence.GetNumberOfMarkers() != 0;
            IView view = ModelViewManager.GetView(sceneSelectionModel, default(MvViewHint));

            // The title is a resource string plus the menu name. The 510 by 100 size is only a
            // starting value, because SizeToContent then sizes the window to its content, centred
            // on its owner.
            ViewDlgWindow dlg = new ViewDlgWindow(view, StringTranslator.GetString("DVDEditorComponents.ModifySceneSelMenuDialogTitle") + " - " + menu.Name, ViewDlgWindowButtons.OkCancel, new Size(510, 100), ViewDlgWindowDefaultButton.OkButton);
            dlg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dlg.SizeToContent = SizeToContent.WidthAndHeight;

            // ShowDialog returns a nullable bool, and only an explicit true counts; Cancel or
            // closing the window sends no command. Whatever the result, the dialog model is shut
            // down afterwards.
            if ((dlg.ShowDialog() == true))
            {
                IDVDPopulateSceneSelectionCommand cmd = this.CreateCommand<IDVDPopulateSceneSelectionCommand>();
                cmd.DVDProjectId = this.Project.ObjectId;
                // The optimal interval is set only when optimal positions were chosen, and it is
                // truncated to whole seconds, so 30.7 becomes 30.
                if (sceneSelectionModel.IsOptimalPositions)
                {
                    cmd.OptimalInterval = (int)sceneSelectionModel.OptimalInterval.Seconds;
                }
                cmd.TimelineMarkers = sceneSelectionModel.IsLinkAtTimelineMarkersChecked;
                cmd.SelectedClipsOnly = sceneSelectionModel.UseOnlySelectedClips;
                //command uses - end, but GUI uses - at end
                cmd.MovieEndReturn = !sceneSelectionModel.IsReturnAfterEveryChapter;
                // end of GUI - end command
                cmd.MenuIndex = (uint)menuIndex;
                // The command's flag is the inverse of the dialog's choice: linking chapters to
                // menu buttons means ChaptersOnly is false.
                cmd.ChaptersOnly = !sceneSelectionModel.LinkChaptersToMenuButtons;

                if (cmd.CanDo())
                {
                    this.CommandSequence.Execute(cmd);
                }
            }
            //Recently added shutdown to dispose off the resources properly - fix for "Macros don't work after opening scene selection dialog box."
            sceneSelectionModel.Shutdown();
        }

        public bool CanReplaceMenu(IList<IDbObject> DbObjects, int Index)
        {
            return ReplaceMenuCommand_Do(DbObjects, Index, true);
        }

        public void ReplaceMenuCommand(IList<IDbObject> DbObjects, int Index)
        {
            ReplaceMenuCommand_Do(DbObjects, Index, false);
        }

        private bool ReplaceMenuCommand_Do(IList<IDbObject> DbObjects, int Index, bool CanDoTestOnly)
        {
            // Requires exactly one object and a non-negative index. Any upper limit on the index
            // is left to the command's CanDo.
            if (DbObjects != null && DbObjects.Count == 1 && Index >= 0)
            {
                IDVDSetMenuTemplateCommand cmd = CreateCommand<IDVDSetMenuTemplateCommand>();
                cmd.DVDProjectId = Project.ObjectId;
                cmd.MenuIndex = (uint)Index;
                IDbObject dbObject = DbObjects[0];
                if (dbObject.Record != null)
                {
                    // Accepts the same two menu asset types as AddMenuCommand_Do. A record of any
                    // other type, or a missing record, returns false.
                    if (dbObject.Record.AssetType == _dvdMenuAssetType || dbObject.Record.AssetType == _dvdMenuAssetTypeCustom)
                    {
                        cmd.MenuTemplate = new RecordInsertInfo(dbObject.Record.Guid);
                        if (CanDoTestOnly)
                        {
                            return cmd.CanDo();
                        }
                        else
                        {
                            // Only a real replace that passes CanDo closes an open player before
                            // running. Test mode leaves the player alone.
                            if (cmd.CanDo())
                            {
                                // Clear the bitmap we're trying to replace
                                if (EditorModel.IsPlayerOpen())
                                {
                                    EditorModel.ClosePlayer();
                                }

                                CommandSequence.Execute(cmd);
                                return true;
                            }
                        }
                    }
                }
            }
            return false;
        }
        public bool LinkButtontoMenuCommand(int ButtonId, uint MenuIndex, bool CanDoTestOnly)
        {
            // Requires menu info, a non-negative ButtonId and a selected menu. It resolves the
            // button to its RefId by the first button whose ButtonId matches, then asks the
            // project for the link UID of that reference on the selected menu. For example, button
            // 5 with RefId 12 on selected menu 1 calls MenuRenderID_GetLink(1, 12). Any failed
            // step returns false.
            if (DVDMenuInfo == null)
            {
                return false;
            }

            IDVDLinkButtonToMenuCommand cmd = CreateCommand<IDVDLinkButtonToMenuCommand>();
            cmd.DVDProjectId = Project.ObjectId;
            // MenuIndex is the menu being linked to, while the source is always the currently
            // selected menu from GetSelectedMenuIndex.
            cmd.MenuIndex = MenuIndex;

            if (ButtonId < 0)
            {
                return false;
            }

            int MenuIndex_Selected = GetSelectedMenuIndex();
            if (MenuIndex_Selected < 0)
            {
                return false;
            }
            int RefId = -1;
            foreach (IDVDButton button in DVDMenuInfo.Buttons)
            {
                if (button.ButtonId == ButtonId)
                {
                    RefId = button.RefId;
                    break;
                }
            }
            if (RefId == -1)
            {
                return false;
            }
            uint linkUID, linkIndex;
            if (!Project.MenuRenderID_GetLink((uint)MenuIndex_Selected, (uint)RefId, out linkUID, out linkIndex))
            {
                return false;
            }

            cmd.LinkUID = linkUID;


            // Same pattern as the other commands here: test mode returns CanDo, and a real call
            // returns true only when the command runs.
            if (CanDoTestOnly)
            {
                return cmd.CanDo();
            }
            else
            {
                if (cmd.CanDo())
                {
                    CommandSequence.Execute(cmd);
                    return true;
                }
            }

            return false;
        }
        
        public bool DVDSetProgramChainReturnCommand(IList<uint> LinkUids, int TargetMenuIndex, bool CanDoTestOnly)
        {
            IDVDSetProgramChainReturnCommand cmd = CreateCommand<IDVDSetProgramChainReturnCommand>();
            cmd.DVDProjectId = Project.ObjectId;
            cmd.LinkUIDs = LinkUids;
            // -1 stands for no target and returns false before CanDo is asked.
            if (TargetMenuIndex == -1)
            {
                return false;
            }
            cmd.MenuIndex = (uint)TargetMenuIndex;
            if (CanDoTestOnly)
            {
                return cmd.CanDo();
            }
            else
            {
                if (cmd.CanDo())
                {
                    CommandSequence.Execute(cmd);
                    return true;
                }
            }
            return false;
        }

        public bool DVDMenuMoveCommand(IList<uint> MenuIndices, uint NewIndex, bool CanDoTestOnly)
        {
            IDVDMenuMoveCommand cmd = CreateCommand<IDVDMenuMoveCommand>();
            cmd.DVDProjectId = Project.ObjectId;
            // Menus are added in the caller's order, and NewIndex is the insert-before position
            // passed to the command.
            foreach (uint menuIndex in MenuIndices)
            {
                cmd.AddMenu(menuIndex);
            }
            cmd.InsertBeforeIndex = NewIndex;

            if (CanDoTestOnly)
            {
                return cmd.CanDo();
            }
            else
            {
                if (cmd.CanDo())
                {
                    CommandSequence.Execute(cmd);
                    return true;
                }
            }
            return false;
        }

        public void SetSceneSelectionModeCommand(IMenuListItem menuItem)
        {
            IDVDMenuSortCommand cmd = CreateCommand<IDVDMenuSortCommand>();
            cmd.DVDProjectId = Project.ObjectId;
            // Uses the item's position in MenuList as the menu index. An item not in the list
            // gives -1, and no command runs.
            int index = MenuList.IndexOf(menuItem);
            if (index >= 0)
            {
                cmd.MenuIndex = (uint)index;
                if (cmd.CanDo())
                {
                    CommandSequence.Execute(cmd);
                }
            }
        }

        private void ToggleLinkCommand(IMenuListItem menuA, IMenuListItem menuB, bool isConnected)
        {
            // Uses the items' stored Index values rather than their list positions. isConnected is
            // the state to set, not a toggle computed here.
            IDVDMenusConnectCommand cmd = CreateCommand<IDVDMenusConnectCommand>();
            cmd.DVDProjectId = Project.ObjectId;
            cmd.MenuIndexA = menuA.Index;
            cmd.MenuIndexB = menuB.Index;
            cmd.Connected = isConnected;
            if (cmd.CanDo())
            {
                CommandSequence.Execute(cmd);
            }
        }

        // The menu list and the menu selection
        public ObservableCollection<IMenuListItem> MenuList
        {
            get
            {
                return _menuList;
            }
            // Moves the CollectionChanged subscription to the new collection. IsMenuListEmpty is
            // reset to true even if the new collection already holds items. CreateInitialMenus
            // assigns an empty collection and then adds to it, and each Add flips the flag through
            // the handler.
            set
            {
                if (_menuList != null)
                {
                    _menuList.CollectionChanged -= OnMenuList_CollectionChanged;
                }
               
                _menuList = value;

                // Reset the menu list empty binding
                IsMenuListEmpty = true;
            
                _menuList.CollectionChanged += OnMenuList_CollectionChanged;

                OnPropertyChanged("MenuList");
            }
        }

        
        /// <summary>
        /// Recomputes the flag from Count after every change of any kind: add, remove, replace,
        /// move or reset.
        /// </summary>
        private void OnMenuList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Check if the menu list is empty or not. This flag is used to determine the breadcrumb title
            if (MenuList.Count == 0)
            {
                IsMenuListEmpty = true;
            }
            else
            {
                IsMenuListEmpty = false;
            }
        }
        
        //check if the current breadcrumb is opened.. is the menu list empty..
        public bool IsMenuListEmpty
        {
            get 
            {
                return _isMenuListEmpty;
            }
            // No equality check, so every assignment raises PropertyChanged, including the reset
            // in the MenuList setter.
            set
            {
                _isMenuListEmpty = value;
                OnPropertyChanged("IsMenuListEmpty");
            }
        }
        private bool _isMenuListEmpty = true;

        /// <summary>
        /// Created once in the constructor; the private setter keeps outside code from swapping it.
        /// </summary>
        public SelectionModel<IMenuListItem> MenuSelectionModel
        {
            get
            {
                return _menuSelectionModel;
            }
            private set
            {
                _menuSelectionModel = value;
            }
        }


        #endregion


        #region Initialize

        /// <summary>
        /// DVDMenu List Constructor. initializes the data fetched from asset db, added new menu, delete menu,.. etc commands.
        /// </summary>
        public DVDMenuListModel()
        {
            // Both menu asset type ids are resolved once, so the add and replace checks compare
            // plain uint values.
            _dvdMenuAssetType = AssetDbHelper.GetTypeId(DVDEditorAssetTypes.DVDMenu);
            _dvdMenuAssetTypeCustom = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.MenuProject);
            _deleteMenuCommand = new ModelCommand(DeleteMenuCommandExecute, null);
            _addPageCommand = new ModelCommand(AddPageCommandExecute, null);
            _menuString = StringTranslator.GetString("DVD.ToolTip.Menu");
            this.MenuSelectionModel = new SelectionModel<IMenuListItem>();
            this.AddNestedModel(this.MenuSelectionModel);
            // SelectionChanged copies membership into the items' IsSelected flags, and
            // SelectionChangeEnded sends the finished selection to the project.
            this.MenuSelectionModel.SelectionChanged += OnMenuSelectionChanged;
            this.MenuSelectionModel.SelectionChangeEnded += OnMenuSelectionChangeEnded;
        }

        #endregion

        public override string Description
        {
            get
            {
                return "DVD Menu List Model";
            }
        }

        /// <summary>
        /// Detaches the chapter list and selection handlers added by the ChapterListModel setter
        /// and the constructor, before base shutdown.
        /// </summary>
        public override bool Shutdown()
        {
            if (_chapterListModel != null)
            {
                _chapterListModel.PropertyChanged -= OnChapterListModel_PropertyChanged;
            }

            if (this.MenuSelectionModel != null)
            {
                MenuSelectionModel.SelectionChanged -= OnMenuSelectionChanged;
                MenuSelectionModel.SelectionChangeEnded -= OnMenuSelectionChangeEnded;
            }

            return base.Shutdown();
        }

        /// <summary>
        /// A backup to run some code on the UI thread if anything special needs to happen to initialize the model.
        /// Not normally required for most models  
        /// </summary>
        public override void InitializeModel()
        {
        }

        public override void OnDocumentSet()
        {
            // Each time a document is set, the menu list is rebuilt from scratch from the project.
            CreateInitialMenus();
        }


        /// <summary>
        /// This impacts drag and drop implementation. Since we need to be able to drag original menu items
        /// to drag and replace (copying the menu from one place to another to replace it for example) we need
        /// to get the source menu. If the source menu is selected then this will return the collection of
        /// selected menus. If the source isn't selected we'll return just that menu.
        /// </summary>
        /// <param name="source">menu item we are about to be dragged.</param>
        /// <returns>Either the collection of items being dragged, or just the source item</returns>
        public IList<IMenuListItem> GetMenusForDrag(IMenuListItem source)
        {
            // A selected source drags the whole selection. An unselected source gets a new
            // one-item list, so dragging it leaves the selection out.
            if (source.IsSelected)
            {
                return MenuSelectionModel.SelectedItems;
            }

            IList<IMenuListItem> menus = new List<IMenuListItem>();
            menus.Add(source);
            return menus;
        }

        public IList<IDVDMenu> GetIDVDMenuFromIMenuListItem(IList<IMenuListItem> menuListItems)
        {
            if (Project == null || menuListItems == null)
            {
                return null;
            }

            IList<IDVDMenu> menus = new List<IDVDMenu>();

            // Only pick out the menu item from the document
            uint count = this.Project.MenuCount;
            // An item contributes only if its Index is below the project's menu count and the
            // project menu at that index still has the same ObjectId, so items out of step with
            // the project are dropped. For example, with 3 menus an item with Index 3 is skipped.
            foreach (IMenuListItem item in menuListItems)
            {
                if (item.Index <= (count - 1))
                {
                    IDVDMenu menu = this.Project.GetMenu(item.Index);
                    if (menu.ObjectId == item.ObjectId)
                    {
                        menus.Add(menu);
                    }
                }
            }

            return menus;
        }


        /// <summary>
        /// Method which sets selection state when one or more menus are selected.
        /// </summary>
        /// <param name="sender">Event sender</param>
        /// <param name="e">Event args for menu selection change</param>
        private void OnMenuSelectionChanged(object sender, EventArgs e)
        {
            // Skipped while the model edits the selection itself (RefreshSelection and deletions),
            // so those edits do not echo back. Otherwise each item's IsSelected is set from its
            // membership in SelectedItems.
            if (_ignoreSelectionChange)
            {
                return;
            }

            if (this.MenuList != null)
            {
                foreach (IMenuListItem item in this.MenuList)
                {
                    if (this.MenuSelectionModel.SelectedItems.Contains(item))
                    {
                        item.IsSelected = true;
                    }
                    else
                    {
                        item.IsSelected = false;
                    }
                }
            }
        }

        // Handles the mouse up to complete the selection on the menu  
        private void OnMenuSelectionChangeEnded(object sender, EventArgs e)
        {
            // Only the end of a selection gesture reaches the project, so intermediate changes
            // while selecting update only the items' flags.
            MenuSelectionCmd();
        }

        /// <summary>
        /// Sends the whole selection as one exclusive selection of the selected items' indices. If
        /// CanDo refuses, RefreshSelection restores the items and the selection model from the
        /// project's stored Selected flags. Without a project, nothing happens.
        /// </summary>
        private void MenuSelectionCmd()
        {

            if (this.Project != null)
            {
                IDVDSelectMenuCommand cmd = CreateCommand<IDVDSelectMenuCommand>();
                cmd.DVDProjectId = this.Project.ObjectId;
                cmd.MenuSelectionType = Braveren.TaltaNia.SelectionType.Exclusive;

                foreach (IMenuListItem item in MenuSelectionModel.SelectedItems)
                {
                    if (item.Index >= 0)
                    {
                        cmd.AddMenu(item.Index);
                    }
                }

                if (cmd.CanDo())
                {
                    CommandSequence.Execute(cmd);
                }
                else
                {
                    // Undo the binding (can't do the selection)
                    RefreshSelection();
                }
            }
        }

        /// <summary>
        /// Create Menu List from IDVDMenu
        /// </summary>
        private void CreateInitialMenus()
        {
            // Without a project the existing list is kept, and it may still be null. Otherwise a
            // new collection is assigned first and filled in project order. RefreshSelection then
            // applies the project's selection.
            if (Project == null)
            {
                return;
            }

            uint count = Project.MenuCount;
            MenuList = new ObservableCollection<IMenuListItem>();			
            for (uint i = 0; i < count; i++)
            {
                IDVDMenu menu = Project.GetMenu(i);
                IMenuListItem item = CreateMenuListItem(menu);
                MenuList.Add(item);
            }
            RefreshSelection();
        }

        /// <summary>
        /// Create a single Menu List Item from IDVDMenu
        /// </summary>
        /// <param name="Menu">DVD Menu</param>
        private IMenuListItem CreateMenuListItem(IDVDMenu Menu)
        {
            // The new item keeps a reference to this model, which its commands and neighbour-based
            // properties use.
            IMenuListItem item = new MenuListItem(this);
            UpdateMenuListItem(Menu, item);
            return item;
        }

        /// <summary>
        /// Update a single Menu List Item from IDVDMenu
        /// </summary>
        /// <param name="Menu">DVD Menu</param>
        /// <param name="ItemToUpdate">Menu List Item</param>
        private void UpdateMenuListItem(IDVDMenu Menu, IMenuListItem ItemToUpdate)
        {
            // Only update setting that can change

            ItemToUpdate.PageRendererID = Menu.PageRendererId;

            // Refresh the Menu Index in case it changes
            uint Index = Project.GetMenuIndex(Menu.ObjectId);
            // The index comes from the project's lookup by ObjectId, so it matches the project
            // order even if the item's list position differs.
            ItemToUpdate.Index = Index;

            // Update the name based on location in menu list.  
            ItemToUpdate.Name = _menuString + " " + (Index + 1);

            // Get the menu itself (IBaseDVDMenu)
            ItemToUpdate.ObjectId = Menu.ObjectId;

            // Get the Menu Color based on its sequence index
            uint menuSequenceIndex = Project.Menu_GetMenuSequenceIndex(Index);
            // The colour follows the menu's sequence index, not its list position, so the brush is
            // picked by sequence grouping.
            ItemToUpdate.Color = new SolidColorBrush(GetColor(menuSequenceIndex));

            // Get reachable flag and set it
            ItemToUpdate.IsReachable = !Project.Menu_IsUnreachable(Index);

            // Update group links 
            ItemToUpdate.NextButtonState = Menu.NextButtonState;
            ItemToUpdate.PreviousButtonState = Menu.PreviousButtonState;
            ItemToUpdate.IsPartOfSceneSelection = Menu.IsSceneSelection;
            ItemToUpdate.IsAutoMode = Menu.IsAutoSceneLinkingMode;
            // Raises change notifications for the item's position-based properties. Its neighbours
            // are notified next, because their group-link visibility and right-button colour
            // depend on this item.
            ItemToUpdate.UpdateGroupLinkVisible();

            // Notify Neighbour Elements
            UpdateNeighbourElementsByIndex((int)Index);

            // Thumbnails
            if (Project.Is<IImageSource>())
            {
                // IsLoading is set on every update. The first thumbnail assignment leaves
                // IsReloading false. On later updates an IsReloading that is already true is first
                // cleared, because the setter ignores equal values; this makes setting it true
                // again raise PropertyChanged.
                ItemToUpdate.IsLoading = true;
                if (ItemToUpdate.MenuThumbnail == null)
                {
                    ItemToUpdate.IsReloading = false;
                    ItemToUpdate.MenuThumbnail = Project.As<IImageSource>();
                }
                else
                {
                    ItemToUpdate.MenuThumbnail = Project.As<IImageSource>();
                    if (ItemToUpdate.IsReloading)
                    {
                        ItemToUpdate.IsReloading = false;
                    }
                    ItemToUpdate.IsReloading = true;
                }
            }
        }

        // IModel Implementation
        protected override void ForceDocumentUpdate()
        {
            // Passes true so the selection is refreshed even when the refresh reports no changes.
            this.UpdateDocument(true);
        }

        // Handle Document Changes
        public override void OnDocumentChangedUIThread(IDocument SenderDocument, DocumentChangedEventArgs ChangedArgs)
        {
            base.OnDocumentChangedUIThread(SenderDocument, ChangedArgs);
            // Selection and buffer-copy changes return without refreshing the menu list.
            if (ChangedArgs.ChangeType == DocumentChangeType.SelectionChanged || ChangedArgs.ChangeType == DocumentChangeType.BufferCopy)
            {
                // Don't need to update the document for these changes
                return;
            }
            UpdateDocument(false);
        }

        private void UpdateNeighbourElementsByIndex(int index)
        {
            // Indices past the end are clamped to the last item. With 5 items, index 9 becomes 4,
            // which notifies items 3 and 4; index 0 notifies items 0 and 1. A negative index or an
            // empty list notifies nothing.
            if (index >= 0 && this.MenuList.Count > 0)
            {
                if (index > this.MenuList.Count - 1)
                {
                    index = this.MenuList.Count - 1;
                }

                if (index >= 1)
                {
                    //notify link button of left in previous item
                    this.MenuList[index - 1].UpdateGroupLinkVisible();
                }
                if (index + 1 <= this.MenuList.Count - 1)
                {
                    //notify link button of right in next item
                    this.MenuList[index + 1].UpdateGroupLinkVisible();
                }
                //notify items at the position
                this.MenuList[index].UpdateGroupLinkVisible();
            }
        }

        private void UpdateDocument(bool forceSelectionRefresh)
        {
            // Early Reject
            if (Document == null)
            {
                return;
            }

            // Document.Refresh supplies the changed objects. Each entry adjusts the list, and the
            // selection is refreshed once at the end instead of once per change.
            IList<ObjectChangedInfo> ChangedList = this.Document.Refresh();
            bool refreshSelection = forceSelectionRefresh;

            foreach (ObjectChangedInfo ChangedInfo in ChangedList)
            {
                switch (ChangedInfo.ChangeType)
                {
                    default:
                        {
                            break;
                        }

                    // New Item
                    case ObjectChangeType.Added:
                        {
                            IObjectSnapshot NewObject = Document.GetObject(ChangedInfo.ObjectId);
                            if (NewObject != null && NewObject.Is<IDVDMenu>())
                            {
                                IDVDMenu NewMenu = NewObject.As<IDVDMenu>();
                                // The project's own index places the new item, clamped to the list
                                // length. For example, a project index of 5 with 3 items in the
                                // list appends at 3.
                                int ind = (int)Project.GetMenuIndex(NewMenu.ObjectId);
                                if (ind > this.MenuList.Count)
                                    ind = this.MenuList.Count;
                                IMenuListItem newItem = CreateMenuListItem(NewMenu);
                                this.MenuList.Insert(ind, newItem);

                                UpdateNeighbourElementsByIndex(ind);
                                refreshSelection = true;
                            }
                        }
                        break;

                    // Menu Deleted
                    case ObjectChangeType.Deleted:
                        {
                            // Remove Menu from list
                            int i = 0;
                            // Finds the item by ObjectId. The break right after RemoveAt is
                            // needed, because going on enumerating a modified ObservableCollection
                            // throws. If no item matches, i ends at Count, and the neighbour
                            // update clamps it to the last item.
                            foreach (IMenuListItem Item in MenuList)
                            {
                                if (Item.ObjectId == ChangedInfo.ObjectId)
                                {
                                    this.MenuList.RemoveAt(i);
                                    // The flag is raised only around RemoveItem, so
                                    // OnMenuSelectionChanged does not run for that removal.
                                    _ignoreSelectionChange = true;
                                    this.MenuSelectionModel.RemoveItem(Item);
                                    _ignoreSelectionChange = false;
                                    refreshSelection = true;
                                    break;
                                }
                                i++;
                            }
                            UpdateNeighbourElementsByIndex(i);
                        }
                        break;

                    // Sub Document Changed
                    case ObjectChangeType.DependentModified:
                        {
                            // Get the changed object
                            IObjectSnapshot Object = Document.GetObject(ChangedInfo.ObjectId);
                            if (Object != null)
                            {
                                // Need to refresh this menu
                                if (Object.Is<IDVDMenu>())
                                {
                                    // A changed menu gets only its own item updated. A changed
                                    // project refreshes the reachability of every item through
                                    // RefreshMenuList.
                                    IDVDMenu ChangedMenu = Object.As<IDVDMenu>();
                                    refreshSelection = true;
                                    RefreshMenu(ChangedMenu);
                                }

                                else if (Object.Is<IDVDProject>())
                                {
                                    // This is a little heavy handly but I don't know what any of the object
                                    // changed object parameters mean in this event
                                    refreshSelection = true;
                                    RefreshMenuList();
                                }
                            }
                        }
                        break;
                }
            }

            // Set by any add, delete or dependent change that touched a menu or the project, or
            // forced by ForceDocumentUpdate.
            if (refreshSelection)
            {
                RefreshSelection();
            }
        }

        private void RefreshMenu(IDVDMenu Menu)
        {
            // Updates the first item with the menu's ObjectId. With no match, nothing changes.
            foreach (IMenuListItem Item in MenuList)
            {
                if (Item.ObjectId == Menu.ObjectId)
                {
                    UpdateMenuListItem(Menu, Item);
                    return;
                }
            }
        }

        private void RefreshMenuList()
        {
            if (MenuList == null)
            {
                return;
            }            

            // Make sure the lists match up first            
            uint ItemCount = Project.MenuCount;
            // Refreshes only when the list and the project hold the same number of menus.
            // Otherwise it returns without touching any item.
            if (MenuList.Count != ItemCount)
            {
                return;
            }

            // Refresh the menu list in place to avoid weird UI effects
            for (uint i = 0; i < ItemCount; i++)
            {
                IDVDMenu Menu = Project.GetMenu(i);
                IMenuListItem Item = MenuList[(int)i];
                // A position whose ObjectId differs gets a full update, which also reassigns its
                // ObjectId. A matching position only has its reachability refreshed.
                if (Item.ObjectId != Menu.ObjectId)
                {
                    // If there is an object mismatch then refresh the entire item, !NOTE! You might lose image 
                    // thumbnails in this case while rendering completes.
                    UpdateMenuListItem(Menu, Item);
                }
                else
                {
                    MenuList[(int)i].IsReachable = !Project.Menu_IsUnreachable(i);
                }
            }

        }

        /// <summary>
        /// Walks the project's menus and, for each, sets or clears the matching item's IsSelected
        /// and adds it to or removes it from the selection model. The first selected menu, found
        /// while EditorModel is set, becomes selectedMenu and sets SelectedMenuColor. With
        /// EditorModel null, selectedMenu stays null, so _prevSelectedMenu is cleared.
        /// </summary>
        private void RefreshSelection()
        {
            bool RefreshedMenu = false;
            uint MenuCount = Project.MenuCount;
            IDVDMenu selectedMenu = null; 

            // Ignore selection change
            _ignoreSelectionChange = true;
            
            for (uint i = 0; i < MenuCount; i++)
            {
                IDVDMenu Menu = Project.GetMenu(i);
                if (Menu == null)
                {
                    continue;
                }

                // Try to find the selected menu
                if (Menu.Selected)
                {
                    if (RefreshedMenu == false && EditorModel != null)
                    {
                        RefreshedMenu = true;
                        selectedMenu = Menu;
                        SelectedMenuColor = new SolidColorBrush(GetColor(Project.Menu_GetMenuSequenceIndex(Project.GetMenuIndex(Menu.ObjectId))));
                    }

                    // Select of UI
                    foreach (IMenuListItem item in MenuList)
                    {
                        if (item.ObjectId == Menu.ObjectId)
                        {
                            item.IsSelected = true;
                            if (!this.MenuSelectionModel.IsSelected(item))
                            {
                                this.MenuSelectionModel.AddItem(item);
                            }
                            break;
                        }
                    }
                }

                else
                {
                    // Deselect if previously selected
                    foreach (IMenuListItem item in MenuList)
                    {
                        if (item.ObjectId == Menu.ObjectId)
                        {
                            item.IsSelected = false;
                            if (this.MenuSelectionModel.IsSelected(item))
                            {
                                this.MenuSelectionModel.RemoveItem(item);
                            }
                            break;
                        }
                    }
                }
            }

            _ignoreSelectionChange = false;

            // NOTE: This is a bit heavyweight but I can't find another notification on when switching menus
            if (this.EditorModel != null)
            {
                // No selected menu clears the selection model and closes an open player. A newly
                // selected menu, or the same menu while the player is closed, opens the player.
                // The same menu with the player already open changes nothing.
                if (selectedMenu == null || MenuCount <= 0)
                {
                    this.MenuSelectionModel.SelectedItems.Clear();
                    if (EditorModel.IsPlayerOpen())
                    {
                        EditorModel.ClosePlayer();
                    }
                }
                else if (selectedMenu != null && (_prevSelectedMenu != selectedMenu || !EditorModel.IsPlayerOpen()))
                {
                    EditorModel.OpenPlayer(Document, Project, selectedMenu);
                }
            }
            // Remembered so that the next call can tell whether the selected menu changed, and for
            // the video-format handler in OnCommandExecuted.
            _prevSelectedMenu = selectedMenu;
        }

        //Handle command execution
        protected override void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            base.OnCommandExecuted(sender, e);
            ICommandInfo commandInfo = e.CustomCommandInfo;

            //Changing the video format resets the DVD document
            if (commandInfo.CommandType == typeof(ISetVideoFormatCommand))
            {
                //The player will not notice this change, so if the scene selection dialog is open
                //it won't update properly.  This is a heavyweight way to detect if the player
                //needs to update, but I don't really know how to get around this without updating my
                //dependencies
                if (EditorModel != null && Document != null && Project != null && _prevSelectedMenu != null)
                {
                    // Queued at Normal priority, so it runs after the current handler returns. The
                    // delegate reads _prevSelectedMenu when it runs, not when it is queued.
                    this.AppDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Action)delegate
                    {
                        EditorModel.UpdateMenuInfo(Project, _prevSelectedMenu);
                    });
                }
            }
        }

        /// <summary>
        /// Returns the index of the page that should be added to a menu
        /// </summary>
        /// <returns>The index of the page that will be added to the menu</returns>
        private uint GetPageIndex()
        {
            return (0);
        }

        public IPixieHelper IsFeatureEnabled
        {
            get
            {
                // Fetched on first use and cached. If Get returns null, the ?? retries the lookup
                // on the next access.
                return _isFetureEnabled ?? (_isFetureEnabled = PublicInterface.Get<IPixieHelper>());
            }
        }

        private bool IsMultipleDvdMenusFeatureAllow
        {
            get
            {
                // The helper's indexer is keyed by the enum member's name, taken with ToString.
                return IsFeatureEnabled[PixieFeatureenum.DvRAMCompatible.ToString()];
            }
        }

        private bool IsDvdMenuExists
        {
            get
            {
                // True when the list holds at least one item. A null list gives false.
                return this.MenuList != null && this.MenuList.Count >= 1;
            }
        }

        #region MenuListItem -------------------------------------------------

        /// <summary>
        /// Bindable state for one menu entry. Its commands ignore their parameter and call the
        /// owning model's private methods with this item's data, which a nested class may do. The
        /// mouse-over flags are mirrored between adjacent items.
        /// </summary>
        internal class MenuListItem : IMenuListItem
        {
            public MenuListItem(DVDMenuListModel parentModel)
            {
                _model = parentModel;
                _addPageCommand = new ModelCommand(AddPageCommandExecute, null);
                _deleteMenuCommand = new ModelCommand(DeleteMenuCommandExecute, null);
                _toggleGroupLinkLeftCommand = new ModelCommand(ToggleGroupLinkLeftCommandExecute, null);
                _toggleGroupLinkRightCommand = new ModelCommand(ToggleGroupLinkRightCommandExecute, null);

            }

            #region Menu Commands
            /// <summary>
            /// Adds a page to the current menu
            /// </summary>
            public ICommand AddPageCommand
            {
                get
                {
                    return _addPageCommand;
                }
            }

            private void AddPageCommandExecute(object Parameter)
            {
                // Boxes the uint Index, which satisfies the model's uint type check.
                _model.AddPageCommandExecute(Index);
            }

            public ICommand DeleteMenuCommand
            {
                get
                {
                    return _deleteMenuCommand;
                }
            }

            private void DeleteMenuCommandExecute(object Parameter)
            {
                // Passes null, so the model deletes the whole current selection rather than only
                // this item.
                _model.DeleteMenuCommandExecute(null);
            }

            public ICommand ToggleGroupLinkLeftCommand
            {
                get
                {
                    return _toggleGroupLinkLeftCommand;
                }
            }

            /// <summary>
            /// Link to the left neighbour. This item is passed as menu A. The state it sets comes
            /// from this item's PreviousButtonState.
            /// </summary>
            private void ToggleGroupLinkLeftCommandExecute(object Parameter)
            {
                // At list position 0 the left index is -1, and no command runs.
                bool doConnected = (PreviousButtonState != eNextPreviousButtonState.Inactive);
                int index = _model.MenuList.IndexOf(this) - 1;
                if (index >= 0)
                {
                    _model.ToggleLinkCommand(this, _model.MenuList[index], doConnected);
                }
            }

            public ICommand ToggleGroupLinkRightCommand
            {
                get
                {
                    return _toggleGroupLinkRightCommand;
                }
            }

            private void ToggleGroupLinkRightCommandExecute(object Parameter)
            {
                // Roles are reversed compared with the left toggle: the right neighbour is menu A
                // and this item is menu B, and the state comes from NextButtonState. For the last
                // item no command runs.
                bool doConnected = (NextButtonState != eNextPreviousButtonState.Inactive);
                int index = _model.MenuList.IndexOf(this) + 1;
                if (_model.MenuList.Count > index)
                {
                    _model.ToggleLinkCommand(_model.MenuList[index], this, doConnected);
                }
            }

            #endregion

            public ID PageRendererID 
            {
                get
                {
                    return _pageRenderedID;
                }
                set
                {
                    // Like most setters here, it returns early on an equal value, so bindings are
                    // notified only on real changes.
                    if (_pageRenderedID == value)
                    {
                        return;
                    }
                    _pageRenderedID = value;
                    OnPropertyChanged("PageRendererID");
                }
            }

            public uint Index
            {
                get
                {
                    return _index;
                }
                set
                {
                    // Unlike most setters here, it notifies on every assignment, even an unchanged
                    // index.
                    _index = value;
                    OnPropertyChanged("Index");
                }
            }

            public string Name
            {
                get
                {
                    return _name;
                }
                set
                {
                    if (_name == value)
                    {
                        return;
                    }
                    _name = value;
                    OnPropertyChanged("Name");
                }
            }



            public ID ObjectId
            {
                get
                {
                    return _objectId;
                }
                set
                {
                    if (_objectId == value)
                    {
                        return;
                    }
                    _objectId = value;
                    OnPropertyChanged("ObjectId");
                }
            }


            public IImageSource MenuThumbnail
            {
                get
                {
                    return _menuThumbnail;
                }
                set
                {
                    if (_menuThumbnail == value)
                    {
                        return;
                    }
                    _menuThumbnail = value;
                    OnPropertyChanged("MenuThumbnail");
                }
            }


            public SolidColorBrush Color
            {
                get
                {
                    return _color;
                }
                set
                {
                    if (_color == value)
                    {
                        return;
                    }

                    _color = value;
                    OnPropertyChanged("Color");
                }
            }


            public bool IsReachable
            {
                get
                {
                    return _isReachable;
                }
                set
                {
                    if (_isReachable == value)
                    {
                        return;
                    }
                    _isReachable = value;
                    OnPropertyChanged("IsReachable");
                }
            }


            // Keep the changes in sync with the selection model
            public bool IsSelected
            {
                get
                {
                    return _isSelected;
                }
                set
                {
                    // The setter only stores and notifies; the model keeps it in line with the
                    // selection model by assigning both together.
                    if (value == _isSelected)
                    {
                        return;
                    }
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                }
            }

            // indicate if this menu contains a return button target menu item
            public bool IsButtonTarget
            {
                get
                {
                    return _isButtonTarget;
                }
                set
                {
                    if (value == _isButtonTarget)
                    {
                        return;
                    }
                    _isButtonTarget = value;
                    OnPropertyChanged("IsButtonTarget");
                }
            }

            public bool IsRightGroupBtnVisible
            {
                get
                {
                    int index = _model.MenuList.IndexOf(this) + 1;
                    // Computed from list position and never stored. It is true when both this item
                    // and the next are part of a scene selection. For [S, S, N], item 0 shows its
                    // right button and item 1 its left, but item 1's right button is hidden.
                    return (_model.MenuList.Count > index) && (IsPartOfSceneSelection && _model.MenuList[index].IsPartOfSceneSelection);
                }
            }

            public bool IsLeftGroupBtnVisible
            {
                get
                {
                    int index = _model.MenuList.IndexOf(this) - 1;
                    // The mirror of the right-button test, using the previous item. For the first
                    // item the index is -1, so the result is false.
                    return index >= 0 && (IsPartOfSceneSelection && _model.MenuList[index].IsPartOfSceneSelection);
                }
            }

            public bool IsMouseOverLeftButton
            {
                get
                {
                    return _isMouseOverLeftButton;
                }
                set
                {
                    // The field is assigned before the previous item's right flag is set. That
                    // item then tries to set this flag again, finds it equal and stops. For
                    // example, item 2 set to true sets item 1's right flag to true, whose setter
                    // sets item 2's left flag to true again, which returns at once.
                    if (_isMouseOverLeftButton != value)
                    {
                        _isMouseOverLeftButton = value;

                        int index = _model.MenuList.IndexOf(this);
                        if (index > 0)
                        {
                            (_model.MenuList[index - 1] as MenuListItem).IsMouseOverRightButton = value;
                        }
                        OnPropertyChanged("IsMouseOverLeftButton");
                    }
                }
            }

            public bool IsMouseOverRightButton
            {
                get
                {
                    return _isMouseOverRightButton;
                }
                set
                {
                    if (_isMouseOverRightButton != value)
                    {
                        // The same mirroring toward the next item. Assigning the field first is
                        // what ends the back-and-forth between the two setters.
                        _isMouseOverRightButton = value;

                        int index = _model.MenuList.IndexOf(this) + 1;
                        if (_model.MenuList.Count > index)
                        {
                            (_model.MenuList[index] as MenuListItem).IsMouseOverLeftButton = value;
                        }

                        OnPropertyChanged("IsMouseOverRightButton");
                    }
                }
            }

            public SolidColorBrush ColorOfRigthBtn
            {
                get
                {
                    // Uses the next item's colour, or this item's own colour for the last item.
                    int index = _model.MenuList.IndexOf(this) + 1;
                    if (_model.MenuList.Count > index)
                    {
                        return _model.MenuList[index].Color;
                    }
                    else
                    {
                        return this.Color;
                    }
                }
            }

            public void UpdateGroupLinkVisible()
            {
                // Raises notifications for the computed properties, whose values depend on
                // neighbours, so bindings re-read them. It also re-notifies both button states
                // even when they did not change.
                OnPropertyChanged("IsRightGroupBtnVisible");
                OnPropertyChanged("IsLeftGroupBtnVisible");
                OnPropertyChanged("ColorOfRigthBtn");
                OnPropertyChanged("NextButtonState");
                OnPropertyChanged("PreviousButtonState");
            }

            public eNextPreviousButtonState NextButtonState
            {
                get
                {
                    return _nextButtonState;
                }
                set
                {
                    if (_nextButtonState == value) return;
                    _nextButtonState = value;
                    OnPropertyChanged("NextButtonState");
                }
            }

            public eNextPreviousButtonState PreviousButtonState
            {
                get
                {
                    return _previousButtonState;
                }
                set
                {
                    if (_previousButtonState == value) return;
                    _previousButtonState = value;
                    OnPropertyChanged("PreviousButtonState");
                }
            }

            public bool IsPartOfSceneSelection
            {
                get
                {
                    return _isPartOfSceneSelection;
                }
                set
                {
                    if (_isPartOfSceneSelection == value)
                    {
                        return;
                    }
                    _isPartOfSceneSelection = value;
                    OnPropertyChanged("IsPartOfSceneSelection");
                }
            }

            public bool IsAutoMode
            {
                get
                {
                    return _isAutoMode;
                }
                set
                {
                    if (_isAutoMode == value)
                    {
                        return;
                    }
                    _isAutoMode = value;
                    OnPropertyChanged("IsAutoMode");
                }
            }
            public bool IsLoading
            {
                get
                {
                    return _isLoading;
                }
                set
                {
                    if (_isLoading == value)
                    {
                        return;
                    }
                    _isLoading = value;
                    OnPropertyChanged("IsLoading");
                }
            }
            public bool IsReloading
            {
                get
                {
                    return _isReloading;
                }
                set
                {
                    if (_isReloading == value)
                    {
                        return;
                    }
                    _isReloading = value;
                    OnPropertyChanged("IsReloading");
                }
            }

            private void OnPropertyChanged(string PropertyName)
            {
                if (PropertyChanged != null)
                {
                    // Fires only when a handler is attached.
                    PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;

            #region MenuListItem Members

            // a field to hold reference to the dvd menu list model
            private DVDMenuListModel _model;

            // commands 
            private ModelCommand _addPageCommand;
            private ModelCommand _deleteMenuCommand;
            private ModelCommand _toggleGroupLinkLeftCommand;
            private ModelCommand _toggleGroupLinkRightCommand;

            //backing stores
            private ID _pageRenderedID;
            private uint _index;
            private string _name;
            private ID _objectId;
            private IImageSource _menuThumbnail;
            private SolidColorBrush _color;
            private bool _isReachable;
            private bool _isSelected;
            private bool _isButtonTarget;
            private bool _isMouseOverLeftButton;
            private bool _isMouseOverRightButton;
            private eNextPreviousButtonState _nextButtonState;
            private eNextPreviousButtonState _previousButtonState;
            private bool _isPartOfSceneSelection;
            /// <summary>
            /// Starts as true until UpdateMenuListItem copies the menu's value.
            /// </summary>
            private bool _isAutoMode = true;
            private bool _isLoading;
            private bool _isReloading;
            #endregion
        }
        #endregion

        /// <summary>
        /// Created in the constructor and exposed through the read-only AddPageCommand and
        /// DeleteMenuCommand properties.
        /// </summary>
        private ModelCommand _addPageCommand;
        private ModelCommand _deleteMenuCommand;
        private ObservableCollection<IMenuListItem> _menuList;
        private SelectionModel<IMenuListItem> _menuSelectionModel;
        private uint _dvdMenuAssetType;
        private uint _dvdMenuAssetTypeCustom;
        private string _menuString; // Cache the menu string so we aren't constantly getting the string resource
        /// <summary>
        /// True only during RefreshSelection's loop and around selection-model removals in
        /// UpdateDocument; OnMenuSelectionChanged returns at once while it is set.
        /// </summary>
        private bool _ignoreSelectionChange;
        /// <summary>
        /// The menu RefreshSelection last chose, or null. It decides whether the player must be
        /// reopened, and it is read later by the video-format handler.
        /// </summary>
        private IDVDMenu _prevSelectedMenu;
        /// <summary>
        /// Filled lazily by IsFeatureEnabled.
        /// </summary>
        private IPixieHelper _isFetureEnabled;
    }
}
