/*
 * Tracks which button of the selected DVD menu is chosen and drives the editor toolbar commands
 * that act on it: creating, inserting and removing a link at the timeline scrubber time, cycling
 * the selection, setting a thumbnail and renaming. Document change notifications go through
 * UpdateDocument into UpdateSelectedButton, which compares the old and new link UID and link
 * status to decide which commands must re-raise CanExecuteChanged. Scrubber time changes from the
 * timeline model are held back while scrubbing, while playing, or while a simulated command runs.
 * They are recorded in _scrubberTimeNeedsUpdating and applied when playback stops, scrubbing ends,
 * or a non-simulated command starts. The two timeline model setters move event subscriptions, and
 * Shutdown detaches them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    public class DVDToolbarModel : BaseDVDEditorModel, IDVDToolbarModel
    {
        /// <summary>
        /// Starts true to match the "no button selected" strings the constructor assigns, so the
        /// first setter call raises nothing.
        /// </summary>
        private bool _isNoButtonSelected = true;
        private string _selectedButtonName = String.Empty;
        private string _selectedEditButtonName = String.Empty;

        private string _noButtonSelectedString;
        /// <summary>
        /// Link UID of the selected button on page 0, or null when no button is selected; every
        /// link command checks it for null before casting.
        /// </summary>
        private UInt32? _selectedButtonUID;
        /// <summary>
        /// Menu last seen with its Selected flag set; DoSelectNextCmd needs it to find the menu
        /// index and the button links.
        /// </summary>
        private IDVDMenu _selectedMenu;
        /// <summary>
        /// True when the selected button's link target UID is nonzero; only the thumbnail command's
        /// can-execute test reads it.
        /// </summary>
        private bool _isButtonLinked;

        /// <summary>
        /// Set when a scrubber time change was skipped; UpdateScrubberTime clears it, so at most
        /// one deferred refresh is pending.
        /// </summary>
        private bool _scrubberTimeNeedsUpdating;
        /// <summary>
        /// Holds the Simulate flag of the most recent command reported by OnCommandExecuting; while
        /// true, scrubber changes are only deferred.
        /// </summary>
        private bool _isCmdExecSimMode;
        private IBasePlayerModel _timelinePlayerModel = null;
        public IBasePlayerModel TimelinePlayerModel
        {
            private get { return _timelinePlayerModel; }
            // Unhooks the old player before hooking the new one, so replacing it never leaves two
            // handlers attached; assigning null only detaches.
            set
            {
                if (_timelinePlayerModel != null)
                {
                    _timelinePlayerModel.PropertyChanged -= OnTimelinePlayerModel_PropertyChanged;
                }
                _timelinePlayerModel = value;
                if (_timelinePlayerModel != null)
                {
                    _timelinePlayerModel.PropertyChanged += OnTimelinePlayerModel_PropertyChanged;
                }
            }
        }
        /// <summary>
        /// Applies a deferred scrubber refresh once playback stops; a stop with nothing deferred
        /// does no work.
        /// </summary>
        private void OnTimelinePlayerModel_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsPlaying")
            {
                if (_timelinePlayerModel != null
                && !_timelinePlayerModel.IsPlaying
                && _scrubberTimeNeedsUpdating)
                {
                    UpdateScrubberTime();
                }
            }
        }

        private IDVDTimelineModel _timelineModel = null;
        public IDVDTimelineModel TimelineModel
        {
            private get { return _timelineModel; }
            // Same detach-then-attach order as TimelinePlayerModel, so only the current timeline
            // model can reach the handler.
            set {
                if (_timelineModel != null)
                {
                    _timelineModel.PropertyChanged -= OnTimelineModel_PropertyChanged;
                }
                _timelineModel = value;
                if (_timelineModel != null)
                {
                    _timelineModel.PropertyChanged += OnTimelineModel_PropertyChanged;
                }
            }

        }
        /// <summary>
        /// Create and insert link read ScrubberTime inside their can-execute tests, so they are
        /// re-queried here, but only when the UI is not busy with a scrub or with playback.
        /// </summary>
        private void OnTimelineModel_PropertyChanged(Object sender, PropertyChangedEventArgs e)
        {
            if (_timelineModel == null)
                return;

            if (e.PropertyName == "ScrubberTime")
            {
                if (_timelineModel.IsScrubbing)
                    return; //Do not update scrubber yet, wait for scrubbing to end...

                //Do not update UI if the timeline is playing as it will be called many times, one for each frame and that really slow down the system.
                //It is better to update the UI when the playback is finished instead of update is constantly.
                if (_isCmdExecSimMode 
                || (_timelinePlayerModel != null && _timelinePlayerModel.IsPlaying)
                )
                {
                    //Set this bool that we will need to update when ever the timeline stoped its playback...
                    _scrubberTimeNeedsUpdating = true;
                    return; //Wait for the timeline to stop his playback...
                }
                UpdateScrubberTime();
            }
            else if (e.PropertyName == "IsScrubbing")
            {
               // The end of a scrub always refreshes, even with the flag clear, because every
               // ScrubberTime change during the scrub returned early without setting it.
               if (!_timelineModel.IsScrubbing)
                   UpdateScrubberTime();
            }
        }

        /// <summary>
        /// Only the create and insert commands depend on the scrubber position, so only those two
        /// are re-queried.
        /// </summary>
        private void UpdateScrubberTime()
        {
            _scrubberTimeNeedsUpdating = false;
            RefreshLinkCmds();
        }

        protected override void OnCommandExecuting(object sender, CommandExecutingEventArgs e)
        {
            // Stores the mode before the check below, so a simulated command leaves any pending
            // refresh for a later real one.
            _isCmdExecSimMode = e.CustomCommandInfo.Simulate;

            //If a non-simulated command is about to execute, apply a pending UI update.
            if (!_isCmdExecSimMode && _scrubberTimeNeedsUpdating)
            {
                UpdateScrubberTime();
            }
            
            base.OnCommandExecuting(sender, e);
        }

        /// <summary>
        /// The placeholder is loaded first because the name setters and the reset paths reuse it.
        /// The next and previous commands get no can-execute delegate; DoSelectNextCmd returns
        /// early instead when it cannot act.
        /// </summary>
        public DVDToolbarModel()
        {
            _noButtonSelectedString = StringTranslator.GetString("DVDEditorComponents.NoButtonSelected");
            SelectedButtonName = _noButtonSelectedString;
            SelectedEditButtonName = _noButtonSelectedString;
            IsNoButtonSelected = true;

            _createLinkForSelectedButton = new ModelCommand(ExecuteCreateLinkForSelectedButton, CanExecuteCreateLinkForSelectedButton);
            _removeLinkForSelectedButton = new ModelCommand(ExecuteRemoveLinkForSelectedButton, CanExecuteRemoveLinkForSelectedButton);
            _insertLinkForSelectedButton = new ModelCommand(ExecuteInsertLinkForSelectedButton, CanExecuteInsertLinkForSelectedButton);
            _selectNextButton = new ModelCommand(ExecuteSelectNextButton, null);
            _selectPreviousButton = new ModelCommand(ExecuteSelectPreviousButton, null);
            _setThumbnailForSelectedButton = new ModelCommand(ExecuteSetThumbnailForSelectedButton, CanExecuteSetThumbnailForSelectedButton);
            _setButtonNameCommand = new ModelCommand(ExecuteSetButtonNameCommand, CanExecuteSetButtonNameCommand);
        }

        public override void InitializeModel()
        {
        }

        /// <summary>
        /// Scans the menus in index order and adopts the first one flagged Selected. With zero
        /// menus it resets the button state and forces a command refresh. When menus exist but none
        /// is selected, the button state is left as it was. Once a project exists, the final
        /// scrubber refresh always runs and clears any deferred flag.
        /// </summary>
        public override void OnDocumentSet()
        {
            if (Project == null)
                return;

            uint nMenus = Project.MenuCount;
            _selectedMenu = null;

            for (uint i = 0; i < nMenus; ++i)
            {
                IDVDMenu menu = Project.GetMenu(i);
                if(menu.Selected)
                {
                    _selectedMenu = menu;
                    UpdateSelectedButton(menu);
                    break;
                }
            }

            if (nMenus == 0)
                UpdateNoMenus(true);

            UpdateScrubberTime();
        }

        protected override void ForceDocumentUpdate()
        {
            UpdateDocument();
        }

        public override void OnDocumentChangedUIThread(IDocument SenderDocument, DocumentChangedEventArgs ChangedArgs)
        {
            base.OnDocumentChangedUIThread(SenderDocument, ChangedArgs);

            //some events just require gui to redraw or are not related to the document at hand
            if (ChangedArgs.ChangeType == DocumentChangeType.ToolBarListChanged
            || ChangedArgs.ChangeType == DocumentChangeType.ToolBarStatusChanged
            )
            {
                return;
            }

            UpdateDocument();
        }

        /// <summary>
        /// Pulls the change list from Document.Refresh and handles only the first added or modified
        /// menu that is selected; it returns at once, so later entries in the list are not
        /// examined.
        /// </summary>
        private void UpdateDocument()
        {
            if (Document == null)
                return;

            IList<ObjectChangedInfo> changeList = Document.Refresh();
            foreach (ObjectChangedInfo change in changeList)
            {
                switch (change.ChangeType)
                {
                    case ObjectChangeType.Added:
                    case ObjectChangeType.Modified:
                        {
                            IObjectSnapshot objInQuestion = Document.GetObject(change.ObjectId);
                            // A change whose object can no longer be fetched is skipped, and the
                            // loop goes on to the next entry.
                            if (objInQuestion == null)
                                continue;

                            if (objInQuestion.Is<IDVDMenu>())
                            {
                                IDVDMenu menu = objInQuestion.As<IDVDMenu>();
                                if (menu.Selected)
                                {
                                    _selectedMenu = menu;
                                    UpdateSelectedButton(menu);

                                    return;
                                }
                            }

                        }
                        break;

                    case ObjectChangeType.TreeReload:
                        // A tree reload clears the selection only when it targets the tracked menu
                        // and the project now has no menus. Passing false means commands are
                        // refreshed only if a button UID was held before.
                        if (_selectedMenu != null && _selectedMenu.ObjectId == change.ObjectId && Project != null && Project.MenuCount == 0)
                            UpdateNoMenus(false);
                        break;

                    case ObjectChangeType.Deleted:
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Clears all selection state. Example: a held UID of 7 becomes null, the two differ, so
        /// the commands refresh; if the UID was already null and forceRefresh is false, nothing is
        /// raised.
        /// </summary>
        private void UpdateNoMenus(bool forceRefresh)
        {
            _selectedMenu = null;
            UInt32? oldLinkUID = _selectedButtonUID;

            SelectedButtonName = _noButtonSelectedString;
            SelectedEditButtonName = _noButtonSelectedString;
            IsNoButtonSelected = true;
            _selectedButtonUID = null;
            _isButtonLinked = false;

            if (forceRefresh || oldLinkUID != _selectedButtonUID)
            {
                RefreshCmdCanExec();
            }
        }

        public override string Description
        {
            get { return "DVD Toolbar Model"; }
        }

        public override bool Shutdown()
        {
            if(_timelineModel != null)
            {
                _timelineModel.PropertyChanged -= OnTimelineModel_PropertyChanged;
            }
            if(_timelinePlayerModel != null)
            {
                _timelinePlayerModel.PropertyChanged -= OnTimelinePlayerModel_PropertyChanged;
            }
            return base.Shutdown();
        }

        /// <summary>
        /// Takes the first selected button on page 0 and copies its name, template name, link UID
        /// and link status; with no selected button it falls back to the placeholder state.
        /// Example: UID 5 stays 5 but the target goes from 0 to 12, so only the thumbnail command
        /// is re-raised; UID 5 becoming 9 refreshes every selection-bound command.
        /// </summary>
        private void UpdateSelectedButton(IDVDMenu menu)
        {
            uint nButtons = menu.Page_GetNButtons(GetPageIndex);

            bool pageHasSelectedButton = false;
            UInt32? oldLinkUID = _selectedButtonUID;
            bool oldIsButtonLinked = _isButtonLinked;

            for (uint i = 0; i < nButtons; ++i)
            {
                if (menu.Page_Button_IsSelected(GetPageIndex, i))
                {
                    SelectedButtonName = menu.Page_Button_GetName(GetPageIndex, i);
                    SelectedEditButtonName = menu.Page_Button_GetTemplateName(GetPageIndex, i);
                    IsNoButtonSelected = false;
                    _selectedButtonUID = menu.Page_GetLinkUID(GetPageIndex, i);
                    pageHasSelectedButton = true;

                    // A nonzero target UID counts as linked; zero counts as unlinked.
                    uint targetUID = menu.Link_GetTargetUID(i);
                    _isButtonLinked = targetUID != 0;

                    break;
                }
            }

            if (!pageHasSelectedButton)
            {
                SelectedButtonName = _noButtonSelectedString;
                SelectedEditButtonName = _noButtonSelectedString;
                IsNoButtonSelected = true;
                _selectedButtonUID = null;
                _isButtonLinked = false;
            }

            if (oldLinkUID != _selectedButtonUID)
            {
                RefreshCmdCanExec();
            }
            else
            {
                if (oldIsButtonLinked != _isButtonLinked)
                {
                    // If we only changed the link status we just need to update the Set Thumbnail button
                    _setThumbnailForSelectedButton.OnCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Fixed at page 0; every page-based menu query in this class passes it.
        /// </summary>
        private uint GetPageIndex
        {
            get { return 0; }
        }

        /// <summary>
        /// Re-raises CanExecuteChanged for every command whose state depends on the selected
        /// button; next and previous are not included.
        /// </summary>
        private void RefreshCmdCanExec()
        {
            RefreshLinkCmds();
            _removeLinkForSelectedButton.OnCanExecuteChanged();
            _setThumbnailForSelectedButton.OnCanExecuteChanged();
            _setButtonNameCommand.OnCanExecuteChanged();
        }

        private void RefreshLinkCmds()
        {
            using (new GBMess(RD.User, RD.DVDEditorPerformance, "RefreshLinkCmds"))
            {
                _createLinkForSelectedButton.OnCanExecuteChanged();
                _insertLinkForSelectedButton.OnCanExecuteChanged();
            }
        }

        #region LinkButtonCommands

        private ModelCommand _createLinkForSelectedButton;
        public ICommand CreateLinkForSelectedButton { get { return _createLinkForSelectedButton; } }
        private void ExecuteCreateLinkForSelectedButton(object parameter)
        {
            CreateLinkForSelectedButton_Do(false);
        }
        private bool CanExecuteCreateLinkForSelectedButton(object parameter)
        {
            return CreateLinkForSelectedButton_Do(true);
        }
        /// <summary>
        /// Shared by execute and can-execute so both build the command the same way. In test mode
        /// it returns CanDo without running anything. To execute, both CanDo and a TryLockContext
        /// call with 0 must succeed; otherwise nothing runs and false is returned. The position is
        /// the scrubber time converted through double to MTime.
        /// </summary>
        private bool CreateLinkForSelectedButton_Do(bool CanDoTestOnly)
        {
            if (Document == null || TimelineModel == null)
                return false;

            IDVDLinkButtonToPositionCommand cmd = CreateCommand<IDVDLinkButtonToPositionCommand>();

            cmd.DVDProjectId = Document.RootObjectId;
            cmd.BucketId = BucketId;
            cmd.Simulate = false;
            if (_selectedButtonUID == null)
                return false;
            cmd.LinkUID = (UInt32)_selectedButtonUID;
            cmd.Position = (MTime)(double)TimelineModel.ScrubberTime;
            cmd.SnapFrames = TimelineModel.MagneticFrames;

            if (CanDoTestOnly)
                return cmd.CanDo();

            if (cmd.CanDo() && CommandSequence.TryLockContext(cmd, 0))
            {
                CommandSequence.Execute(cmd);
                return true;
            }
            return false;
        }

        private ModelCommand _removeLinkForSelectedButton;
        public ICommand RemoveLinkForSelectedButton { get { return _removeLinkForSelectedButton; } }
        private void ExecuteRemoveLinkForSelectedButton(object parameter)
        {
            RemoveLinkForSelectedButton_Do(false);
        }
        private bool CanExecuteRemoveLinkForSelectedButton(object parameter)
        {
            // Checks the UID first, so no delete command is created just to test an empty
            // selection.
            return _selectedButtonUID != null && RemoveLinkForSelectedButton_Do(true);
        }
        private bool RemoveLinkForSelectedButton_Do(bool CanDoTestOnly)
        {
            if (Document == null)
                return false;

            IDVDLinkDeleteCommand cmd = CreateCommand<IDVDLinkDeleteCommand>();

            cmd.DVDProjectId = Document.RootObjectId;
            cmd.Simulate = false;
            if (_selectedButtonUID == null)
                return false;
            cmd.LinkUID = (UInt32)_selectedButtonUID;

            if (CanDoTestOnly)
                return cmd.CanDo();

            if (cmd.CanDo() && CommandSequence.TryLockContext(cmd, 0))
            {
                CommandSequence.Execute(cmd);
                return true;
            }
            return false;
        }

        private ModelCommand _insertLinkForSelectedButton;
        public ICommand InsertLinkForSelectedButton { get { return _insertLinkForSelectedButton; } }
        private void ExecuteInsertLinkForSelectedButton(object parameter)
        {
            InsertLinkForSelectedButton_Do(false);
        }
        private bool CanExecuteInsertLinkForSelectedButton(object parameter)
        {
            return InsertLinkForSelectedButton_Do(true);
        }
        /// <summary>
        /// Mirrors CreateLinkForSelectedButton_Do step for step, using the insert-link command type
        /// with the same link UID, scrubber position and snap frames.
        /// </summary>
        private bool InsertLinkForSelectedButton_Do(bool CanDoTestOnly)
        {
            if (Document == null || TimelineModel == null)
                return false;

            IDVDMenuInsertLinkCommand cmd = CreateCommand<IDVDMenuInsertLinkCommand>();

            cmd.DVDProjectId = Document.RootObjectId;
            cmd.BucketId = BucketId;
            cmd.Simulate = false;
            if (_selectedButtonUID == null)
                return false;
            cmd.LinkUID = (UInt32)_selectedButtonUID;
            cmd.Position = (MTime)(double)TimelineModel.ScrubberTime;
            cmd.SnapFrames = TimelineModel.MagneticFrames;

            if (CanDoTestOnly)
                return cmd.CanDo();

            if (cmd.CanDo() && CommandSequence.TryLockContext(cmd, 0))
            {
                CommandSequence.Execute(cmd);
                return true;
            }
            return false;
        }

        private ModelCommand _selectNextButton;
        public ICommand SelectNextButton { get { return _selectNextButton; } }
        private void ExecuteSelectNextButton(object parameter)
        {
            DoSelectNextCmd(true);
        }

        private ModelCommand _selectPreviousButton;
        public ICommand SelectPreviousButton { get { return _selectPreviousButton; } }
        private void ExecuteSelectPreviousButton(object parameter)
        {
            DoSelectNextCmd(false);
        }

        /// <summary>
        /// Moves exclusive selection through the regular-button links of the selected menu,
        /// wrapping at both ends. Example: links [10,20,30] with 30 selected; next gives index 3,
        /// which wraps to 0, so 10 is chosen. With 10 selected, previous gives -1, which wraps to
        /// 2, so 30 is chosen. With nothing selected, the first link is taken. If the selected UID
        /// is not in the list, nothing happens.
        /// </summary>
        private void DoSelectNextCmd(bool SelectNext)
        {
            if (_selectedMenu == null || Project == null)
                return;

            UInt32? selectLinkUid = default(UInt32?);
            IList<UInt32> links = GetMenuLinkUIDs(_selectedMenu);

            if (_selectedButtonUID != null)
            {
                int selectedIndex = links.IndexOf((UInt32)_selectedButtonUID);
                // The selected link is not among the regular-button links, so there is no position
                // to step from.
                if (selectedIndex == -1)
                    return;

                if (SelectNext)
                {
                    selectedIndex++;
                    if (selectedIndex >= links.Count)
                        selectedIndex = 0;
                }
                else
                {
                    selectedIndex--;
                    if (selectedIndex < 0)
                        selectedIndex = links.Count - 1;
                }


                selectLinkUid = links[selectedIndex];
            }
            else if(links.Count > 0)
            {
                selectLinkUid = links[0];
            }

            if (selectLinkUid == null)
                return;

            // The select command addresses the menu by index, so the selected menu's position is
            // found by matching UIDs; with no match it gives up.
            uint menuCount = Project.MenuCount;
            UInt32? sMenuIndex = default(UInt32?);
            for (uint i = 0; i < menuCount; ++i)
            {
                var menu = Project.GetMenu(i);
                if (menu.UID == _selectedMenu.UID)
                {
                    sMenuIndex = i;
                    break;
                }
            }

            if (sMenuIndex == null)
                return;

            var cmd = CreateCommand<IDVDMenuSelectButtonCommand>();
            cmd.DVDProjectId = Project.ObjectId;
            cmd.MenuIndex = (UInt32)sMenuIndex;
            // The command identifies the button by its render ID, which the project resolves from
            // the link UID.
            cmd.RefID = (int)Project.Link_GetRenderID((UInt32)selectLinkUid);
            cmd.ButtonSelectionType = SelectionType.Exclusive;
            // Runs straight through the command sequence, with no CanDo or TryLockContext check as
            // used by the link commands.
            CommandSequence.Execute(cmd);
        }

        /// <summary>
        /// Collects page-0 link UIDs in button order and keeps only the Regular button type; this
        /// order is the order that next and previous follow.
        /// </summary>
        private IList<UInt32> GetMenuLinkUIDs(IDVDMenu menu)
        {
            List<UInt32> links = new List<UInt32>();
            uint nButtons = menu.Page_GetNButtons(GetPageIndex);
            for (uint i = 0; i < nButtons; ++i)
            {
                UInt32 linkUId = menu.Page_GetLinkUID(GetPageIndex, i);
                if (Project.Link_GetType(linkUId) == eMenuButtonType.Regular)
                {
                    links.Add(linkUId);
                }
            }
            return links;
        }

        private ModelCommand _setThumbnailForSelectedButton;
        public ICommand SetThumbnailForSelectedButton { get { return _setThumbnailForSelectedButton; } }
        private void ExecuteSetThumbnailForSelectedButton(object parameter)
        {
            IDVDMenuSetButtonThumbnailCommand cmd = CreateCommand<IDVDMenuSetButtonThumbnailCommand>();

            // Nothing runs without a Document and TimelineModel; the command is only enabled while a
            // linked button is selected.
            if (Document == null || TimelineModel == null)
                return;
            cmd.DVDProjectId = Document.RootObjectId;
            cmd.Simulate = false;
            if (_selectedButtonUID == null)
                return;
            cmd.LinkUID = (UInt32)_selectedButtonUID;
            cmd.ThumbnailPosition = (MTime)(double)TimelineModel.ScrubberTime;

            if (cmd.CanDo() && CommandSequence.TryLockContext(cmd, 0))
            {
                CommandSequence.Execute(cmd);
            }
        }
        /// <summary>
        /// The feature flag is checked first: the helper raises a property change for the feature
        /// key, then a disabled feature returns false. When no helper is available, the flag does
        /// not gate the command. Otherwise the command needs a selected button that is linked.
        /// </summary>
        private bool CanExecuteSetThumbnailForSelectedButton(object parameter)
        {
            if (IsFeatureEnabled != null)
            {
                IsFeatureEnabled.RaiseFeaturePropertyChanged(PixieFeatureenum.PROD6363_ExternalStillsSupport.ToString());
                if (!IsFeatureEnabled[PixieFeatureenum.PROD6363_ExternalStillsSupport.ToString()])
                {
                    return false;
                }
            }
            return _selectedButtonUID != null && _isButtonLinked;
        }

        private IPixieHelper _isFetureEnabled;

        public IPixieHelper IsFeatureEnabled
        {
            // Resolved on first read and cached in the field; while the lookup returns null, it is
            // repeated on every read.
            get { return _isFetureEnabled ?? (_isFetureEnabled = PublicInterface.Get<IPixieHelper>()); }
        }


        private ModelCommand _setButtonNameCommand;
        public ICommand SetButtonNameCommand { get { return _setButtonNameCommand; } }
        /// <summary>
        /// Renames the selected button to the string parameter; any other parameter type is
        /// ignored. Like the link commands, it runs only when CanDo succeeds and TryLockContext
        /// with 0 takes the lock.
        /// </summary>
        private void ExecuteSetButtonNameCommand(object parameter)
        {
            if(parameter is string)
            {
                String param = parameter as String;
                IDVDMenuSetButtonNameCommand cmd = CreateCommand<IDVDMenuSetButtonNameCommand>();

                cmd.DVDProjectId = Document.RootObjectId;
                cmd.Simulate = false;
                if (_selectedButtonUID == null)
                    return;
                cmd.LinkUID = (UInt32)_selectedButtonUID;
                cmd.ButtonName = param;

                if (cmd.CanDo() && CommandSequence.TryLockContext(cmd, 0))
                {
                    CommandSequence.Execute(cmd);
                }
            }
        }
        private bool CanExecuteSetButtonNameCommand(object parameter)
        {
            return _selectedButtonUID != null;
        }

        #endregion

        #region IDVDToolbarModel properties

        /// <summary>
        /// Like the two name properties below, the setter raises PropertyChanged only on a real
        /// change, so repeated resets to the no-button state stay silent.
        /// </summary>
        public bool IsNoButtonSelected
        {
            get { return _isNoButtonSelected; }
            private set
            {
                if (_isNoButtonSelected == value)
                    return;
                _isNoButtonSelected = value;
                OnPropertyChanged("IsNoButtonSelected");
            }
        }

        public String SelectedButtonName
        {
            get { return _selectedButtonName; }
            set
            {
                if (_selectedButtonName == value)
                    return;
                _selectedButtonName = value;
                OnPropertyChanged("SelectedButtonName");
            }
        }

        public String SelectedEditButtonName
        {
            get { return _selectedEditButtonName; }
            set
            {
                if (_selectedEditButtonName == value)
                    return;
                _selectedEditButtonName = value;
                OnPropertyChanged("SelectedEditButtonName");
            }
        }

        /// <summary>
        /// The up and down tooltips share the same translation keys and look them up again on every
        /// read.
        /// </summary>
        public String PART_DownButtonToolTipText
        {
            get { return StringTranslator.GetString("DVDEditorComponents.Toolbar.ChangeButtonToolTip"); }
        }

        public String PART_UpButtonToolTipText
        {
            get { return StringTranslator.GetString("DVDEditorComponents.Toolbar.ChangeButtonToolTip"); }
        }

        public String PART_DownButtonToolTipCaption
        {
            get { return StringTranslator.GetString("DVDEditorComponents.Toolbar.ChangeButtonToolTipCaption"); }
        }

        public String PART_UpButtonToolTipCaption
        {
            get { return StringTranslator.GetString("DVDEditorComponents.Toolbar.ChangeButtonToolTipCaption"); }
        }

        #endregion

        #region Command events

        /// <summary>
        /// After a real link delete or link-to-position finishes, the remove command is re-queried,
        /// because whether the selected button has a link may have changed; simulated runs are
        /// ignored.
        /// </summary>
        protected override void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            base.OnCommandExecuted(sender, e);
            if (e.CustomCommandInfo != null && !e.CustomCommandInfo.Simulate)
            {
                if (e.CustomCommandInfo.CommandType == typeof(IDVDLinkDeleteCommand)
                || e.CustomCommandInfo.CommandType == typeof(IDVDLinkButtonToPositionCommand))
                {
                    _removeLinkForSelectedButton.OnCanExecuteChanged();
                }
            }
        }

        #endregion
    }
}
