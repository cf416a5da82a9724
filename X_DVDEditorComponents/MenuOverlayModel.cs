using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands.Sequence;

#if !TRANSLATION
using System.Windows.Media;
#endif


namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    public class MenuOverlayModel : BaseDVDEditorModel, IMenuOverlayModel
    {
        private bool _isVisible = true;
        public bool IsVisible
        {
            get { return _isVisible;  }
            set
            {
                if (_isVisible == value)
                    return;
                _isVisible = value;
                OnPropertyChanged("IsVisible");
                if(_isVisible)
                    Refresh();
            }
        }
        private ObservableCollection<IOverlayInfoItem> _overlayInfo = new ObservableCollection<IOverlayInfoItem>();
        private Size _overlaySize = Size.Empty;

        private IDVDMenu _currSelectedMenu;
        private Point _currMousePosition;
        private Cursor _moveCursor;
        private UInt32 _menuAssetType;
        private string _unlinkedButton;
        private string _linkedToMenu;
        private string _linkedToChapter;

        internal class OverlayInfoItem : IOverlayInfoItem
        {
#if !TRANSLATION
            private System.Windows.Input.Cursor _cursor;
            private System.Windows.Media.Brush _backgroundColor = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.White);
#endif
            private Braveren.NGStudio.Api.IMenuOverlayModel _myModel;
            private double _x, _y, _width, _height;
            private bool _isMouseInRect;
            private string _info = String.Empty;
            private bool _isLinked = true;
            private string _toolTip;
            private string _linkedToolTip;
            private string _buttonName;
            private int _buttonId;
            private int _buttonRefId;
            private bool _moreThanOneMenu;
            private Braveren.TaltaNia.eMenuButtonType _buttonType = Braveren.TaltaNia.eMenuButtonType.Regular;

            public OverlayInfoItem(IMenuOverlayModel model, Cursor _moveCursor)
            {
                MyModel = model;
#if !TRANSLATION
                _cursor = _moveCursor;
#endif
            }

#if !TRANSLATION
            public System.Windows.Input.Cursor MyCursor
            {
                get { return _cursor; }
            }
#endif

            public Braveren.NGStudio.Api.IMenuOverlayModel MyModel
            {
                get { return _myModel; }
                private set
                {
                    _myModel = value;
                    OnPropertyChanged("MyModel");
                }
            }

            public IList<IDVDMenuItem> GetMenus()
            {
                if (MyModel == null)
                    return null;
                if (MyModel is MenuOverlayModel)
                    return ((MyModel as MenuOverlayModel)).GetMenus();
                return null;
            }

            public void LinkButtontoMenuCommand(IDVDMenu menu)
            {
                if (MyModel == null) 
                    return;
                if (MyModel is MenuOverlayModel)
                {
                    IList<IDVDMenu> DroppedMenus = new List<IDVDMenu>();
                    DroppedMenus.Add(menu);
                    (MyModel as MenuOverlayModel).LinkButtontoMenuCommand(this, DroppedMenus, false);
                }
            }

            #region INotifyPropertyChanged Members

            public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

            private void OnPropertyChanged(string PropertyName)
            {
                if (PropertyChanged != null)
                    PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(PropertyName));
            }
            #endregion

            #region IOverlayInfoItem Members

            public double X
            {
                get { return _x; }
                set
                {
                    if (value != _x)
                    {
                        _x = value;
                        OnPropertyChanged("X");
                    }
                }
            }
            public double Y
            {
                get { return _y; }
                set
                {
                    if (value != _y)
                    {
                        _y = value;
                        OnPropertyChanged("Y");
                    }
                }
            }

            public double Width
            {
                get { return _width; }
                set
                {
                    if (value != _width)
                    {
                        _width = value;
                        OnPropertyChanged("Width");
                    }
                }
            }

            public double Height
            {
                get { return _height; }
                set
                {
                    if (value != _height)
                    {
                        _height = value;
                        OnPropertyChanged("Height");
                    }
                }
            }

            public bool IsMouseInRect
            {
                get { return _isMouseInRect; }
                set
                {
                    if (_isMouseInRect != value)
                    {
                        _isMouseInRect = value;
                        OnPropertyChanged("IsMouseInRect");
                    }
                }
            }

#if !TRANSLATION
            public System.Windows.Media.Brush BackgroundColor
            {
                get { return _backgroundColor; }
                set
                {
                    if(value != _backgroundColor)
                    {
                        _backgroundColor = value;
                        OnPropertyChanged("BackgroundColor");
                    }
                }
            }
#endif

            public string Info
            {
                get { return _info; }
                set
                {
                    if (_info != value)
                    {
                        _info = value;
                        OnPropertyChanged("Info");
                    }
                }
            }

            public bool IsLinked
            {
                get { return _isLinked; }
                set
                {
                    if (_isLinked != value)
                    {
                        _isLinked = value;
                        OnPropertyChanged("IsLinked");
                    }
                }
            }

            public string ToolTip
            {
                get { return _toolTip; }
                set
                {
                    if (_toolTip != value)
                    {
                        _toolTip = value;
                        OnPropertyChanged("ToolTip");
                    }
                }
            }

            public string LinkedToolTip
            {
                get { return _linkedToolTip; }
                set
                {
                    if (_linkedToolTip != value)
                    {
                        _linkedToolTip = value;
                        OnPropertyChanged("LinkedToolTip");
                    }
                }
            }

            public Braveren.TaltaNia.eMenuButtonType ButtonType
            {
                get { return _buttonType; }
                set
                {
                    if (_buttonType != value)
                    {
                        _buttonType = value;
                        OnPropertyChanged("ButtonType");
                    }
                }
            }

            public string ButtonName
            {
                get { return _buttonName; }
                set
                {
                    if (_buttonName != value)
                    {
                        _buttonName = value;
                        OnPropertyChanged("ButtonName");
                    }
                }
            }

            public int ButtonId
            {
                get { return _buttonId; }
                set
                {
                    if (_buttonId != value)
                    {
                        _buttonId = value;
                        OnPropertyChanged("ButtonId");
                    }
                }
            }

            public int ButtonRefId
            {
                get { return _buttonRefId; }
                set
                {
                    if (_buttonRefId != value)
                    {
                        _buttonRefId = value;
                        OnPropertyChanged("ButtonRefId");
                    }
                }
            }
            
            public bool MoreThanOneMenu
            {
                get { return _moreThanOneMenu; }
                set 
                {
                    if (_moreThanOneMenu != value)
                    {
                        _moreThanOneMenu = value;
                        OnPropertyChanged("MoreThanOneMenu");
                    }
                }
            }

            #endregion
        } 

	    /// <summary>
	    /// Initializes a new instance of the MenuOverlayModel class.
	    /// </summary>
		public MenuOverlayModel()
        {
            _unlinkedButton      = StringTranslator.GetString("DVDEditorComponents.MenuOverlay.UnlinkedButton");
            _linkedToMenu        = StringTranslator.GetString("DVDEditorComponents.MenuOverlay.ButtonLinkedToMenu");
            _linkedToChapter     = StringTranslator.GetString("DVDEditorComponents.MenuOverlay.ButtonLinkedToChapterMarker");
#if !TRANSLATION
            _moveCursor = (Application.Current.FindResource("Skin02_TimelineCursorMove") as CursorHelper).Cursor;
            if (_moveCursor == null)
            {
                _moveCursor = Cursors.Hand;
            }
#endif
            _menuAssetType = AssetDbHelper.GetTypeId(DVDEditorAssetTypes.DVDMenu);
        }

        public override string Description
        {
            get { return "Menu Overlay Model"; }
        }

        private void UpdateRectangleHit()
        {
            bool bFound = false;
            foreach (IOverlayInfoItem overlayInfoItem in OverlayInfo)
            {
                if (bFound)
                {
                    overlayInfoItem.IsMouseInRect = false;
                }
                else
                {
                    if (_currMousePosition.X >= overlayInfoItem.X && _currMousePosition.X <= overlayInfoItem.X + overlayInfoItem.Width
                        && _currMousePosition.Y >= overlayInfoItem.Y && _currMousePosition.Y <= overlayInfoItem.Y + overlayInfoItem.Height
                        )
                    {
                        overlayInfoItem.IsMouseInRect = true;
                        bFound = true;
                    }
                    else
                    {
                        overlayInfoItem.IsMouseInRect = false;
                    }
                }
            }
        }

        #region IMenuOverlayModel Members

        public void ClearIsMouseInRect()
        {
            foreach (IOverlayInfoItem overlayInfoItem in OverlayInfo)
            {
                overlayInfoItem.IsMouseInRect = false;
            }
        }

        public void UpdateOverlayMousePosition(Point pos)
        {
            _currMousePosition = pos;
            UpdateRectangleHit();
        }

        public void UpdateOverlaySizeCommand(Size newSize)
        {
            _overlaySize = newSize;
            Refresh();
        }

        public void ReplaceMenuCommand(IList<IDbObject> DbObjects)
        {
            foreach ( IDbObject dbObject in DbObjects ) 
            {
                if (dbObject != null && 
                    dbObject.Record != null &&
                    dbObject.Record.AssetType == this._menuAssetType)
                {
                    IDVDSetMenuTemplateCommand cmd = CreateCommand<IDVDSetMenuTemplateCommand>();

                    cmd.DVDProjectId = Project.ObjectId;
                    cmd.MenuIndex = Project.GetMenuIndex(_currSelectedMenu.ObjectId); 
                    cmd.MenuTemplate = new RecordInsertInfo(dbObject.Record.Guid);

                    if (cmd.CanDo())
                    {
                        if (EditorModel.IsPlayerOpen())
                            EditorModel.ClosePlayer();
                
                        CommandSequence.Execute(cmd);

                        break;
                    }
                }
            }
        }

        public bool CanReplaceMenuCommand(List<IDbObject> dbObjects)
        {
            if (Project != null && DbObjectsContains(_menuAssetType, dbObjects)
				&& this._currSelectedMenu != null)
            {
                return true;
            }
            return false;
        }

        private bool DbObjectsContains(UInt32 DbAssetType, IList<IDbObject> DbObjects)
        {
			foreach (IDbObject dbObject in DbObjects)
			{
				if (dbObject.Record != null && dbObject.Record.AssetType == DbAssetType)
					return true;
			}
			return false;
        }

        internal bool DVDSetProgramChainReturnCommand(IOverlayInfoItem targetItem, IList<uint> LinkUids, bool CanDoTestOnly)
        {
            if (Project == null || targetItem == null)
                return false;

            IDVDSetProgramChainReturnCommand cmd = CreateCommand<IDVDSetProgramChainReturnCommand>();
            cmd.DVDProjectId = Project.ObjectId;
            cmd.LinkUIDs = LinkUids;

            if (_currSelectedMenu == null)
                return false;

            uint MenuId = Project.GetMenuIndex(_currSelectedMenu.ObjectId);

            if (targetItem.ButtonRefId == -1)
                return false;

            uint linkUID;
            uint linkIndex;
            if (!Project.MenuRenderID_GetLink(MenuId, (uint)targetItem.ButtonRefId, out linkUID, out linkIndex))
                return false;

            cmd.TargetLinkUID = linkUID;

            if (CanDoTestOnly)
                return cmd.CanDo();

            if (cmd.CanDo())
            {
                CommandSequence.Execute(cmd);
                return true;
            }
            
            return false;
        }

        public bool LinkButtontoMenuCommand(IOverlayInfoItem targetItem, IList<IDVDMenu> DroppedMenus, bool CanDoTestOnly)
        {
            if (Project == null || _currSelectedMenu == null || targetItem == null)
                return false;

            IDVDLinkButtonToMenuCommand cmd = CreateCommand<IDVDLinkButtonToMenuCommand>();

            cmd.DVDProjectId = Project.ObjectId;

            if (DroppedMenus == null || DroppedMenus.Count == 0)
                return false;

            cmd.MenuIndex = Project.GetMenuIndex(DroppedMenus[0].ObjectId);

            int RefId = targetItem.ButtonRefId;
            if (RefId == -1) 
                return false;

            uint CurrMenuIndex = Project.GetMenuIndex(_currSelectedMenu.ObjectId);
            if (CurrMenuIndex < 0)
                return false;

            uint LinkUID;
            uint linkIndex;
            if (!Project.MenuRenderID_GetLink(CurrMenuIndex, (uint)RefId, out LinkUID, out linkIndex))
                return false;

            cmd.LinkUID = LinkUID;

            if (CanDoTestOnly)
                return cmd.CanDo();
            
            if (cmd.CanDo())
            {
                CommandSequence.Execute(cmd);
                return true;
            }

            return false;
        }

        public bool DVDLinkAnchorToButtonCommand(IOverlayInfoItem targetItem, IChapterListItem item, bool CanDoTestOnly)
        {
            if (Project == null || targetItem == null || _currSelectedMenu == null)
                return false;

            IDVDLinkAnchorToLayerCommand cmd = CreateCommand<IDVDLinkAnchorToLayerCommand>();

            cmd.DVDProjectId = Project.ObjectId;
            cmd.AnchorUID = item.UID;
            int layerId = targetItem.ButtonRefId;
            if (layerId == -1)
                return false;

            cmd.LayerID = layerId;

            uint menuId = Project.GetMenuIndex(_currSelectedMenu.ObjectId);
            cmd.MenuIndex = menuId;

            cmd.PageIndex = PageIndex; // page zero for now

            if (CanDoTestOnly)
                return cmd.CanDo();

            if (cmd.CanDo())
            {
                CommandSequence.Execute(cmd);
                return true;
            }

            return false;
        }

        public void SelectButtonCommand(IOverlayInfoItem targetItem)
        {
            if (Project == null || _currSelectedMenu == null)
                return;
            IDVDMenuSelectButtonCommand cmd = CreateCommand<IDVDMenuSelectButtonCommand>();

            cmd.DVDProjectId = Project.ObjectId;
            cmd.MenuIndex = Project.GetMenuIndex(_currSelectedMenu.ObjectId);
            cmd.RefID = targetItem.ButtonRefId;
            cmd.ButtonSelectionType = SelectionType.Exclusive;

            bool ctrlOrShiftDown = (Keyboard.Modifiers == ModifierKeys.Control) || (Keyboard.Modifiers == ModifierKeys.Shift);
            if (ctrlOrShiftDown)
            {
                cmd.ButtonSelectionType = SelectionType.Toggle;
            }

            CommandSequence.Execute(cmd);
        }

        public IDVDButtonInfo GetDVDButtonInfo(IOverlayInfoItem overlayInfo)
        {
            if (overlayInfo == null)
                return null;
            DVDButtonInfo ret = new DVDButtonInfo();
            ret.ButtonIds = new List<int>();
            ret.ButtonIds.Add(overlayInfo.ButtonId);
            return ret;
        }

        #endregion

        private class DVDButtonInfo : IDVDButtonInfo
        {
            private IList<int> _buttonIds;
            #region IDVDButtonInfo Members

            public IList<int> ButtonIds
            {
                set
                {
                    _buttonIds = value;
                }
                get
                {
                    return _buttonIds;
                }
            }

            #endregion
        }

        public ObservableCollection<IOverlayInfoItem> OverlayInfo
        {
            get { return _overlayInfo; }
            set
            {
                _overlayInfo = value;
                OnPropertyChanged("OverlayInfo");
            }
        }

        public override bool Shutdown()
        {
            return base.Shutdown();
        }
        #region IModel Members

        public override void InitializeModel()
        {
            Document.Refresh();
            uint nMenus = Project.MenuCount;
            _currSelectedMenu = null;
            for (uint menu = 0; menu < nMenus; menu++)
            {
                IDVDMenu currMenu = Project.GetMenu(menu);
                if (!currMenu.Selected) continue;

                _currSelectedMenu = currMenu;
                break;
            }

            Refresh();
        }

        #endregion

        #region BaseDVDEditorModel members

        public override void OnDocumentSet()
        {
            // n/a for this model
        }

        protected override void ForceDocumentUpdate()
        {
            OnUpdate();
        }

        public override void OnDocumentChangedUIThread(IDocument SenderDocument, DocumentChangedEventArgs ChangedArgs)
        {
            base.OnDocumentChangedUIThread(SenderDocument, ChangedArgs);

            if (ChangedArgs.ChangeType == DocumentChangeType.AssetDbChanged || 
                ChangedArgs.ChangeType == DocumentChangeType.EditSerialNumberChanged)
            {
                // no need for this model to update on these document change types.
                return;
            }

            OnUpdate();
        }

        private IList<IDVDMenuItem> GetMenus()
        {
            if (Project == null)
                return null;
            uint nMenus = Project.MenuCount;
            IList<IDVDMenuItem> list = new List<IDVDMenuItem>();
            string toolTipMenusPoster = StringTranslator.GetString("DVD.ToolTip.Menu");
            for (uint menu = 0; menu < nMenus; menu++)
            {
                IDVDMenu currMenu = Project.GetMenu(menu);
                if (currMenu.ObjectId == _currSelectedMenu.ObjectId)
                    continue;
                IDVDMenuItem dmi = new DVDMenuItem();
                uint index = Project.GetMenuIndex(currMenu.ObjectId);
                string name = toolTipMenusPoster + " " + (index + 1).ToString();
                dmi.Name = name;
                dmi.Menu = currMenu;
                list.Add(dmi);
            }
            return list;
        }

        private class DVDMenuItem : IDVDMenuItem
        {
            #region IDVDMenuItem Members

            public string Name { get;  set; }

            public IDVDMenu Menu { get; set;  }

            #endregion
        }

        private void OnUpdate()
        {
            // Is a refresh neccessery?
            if (Document == null)
                return;
            IList<ObjectChangedInfo> changedInfoList = Document.Refresh();
            if (changedInfoList == null)
                return;
            bool bForceRefresh = false;
            foreach (ObjectChangedInfo changedInfo in changedInfoList)
            {
                ObjectChangeType type = changedInfo.ChangeType;
                switch (type)
                {
                    case ObjectChangeType.Modified:
                        {
                            IObjectSnapshot obj = Document.GetObject(changedInfo.ObjectId);
                            if (obj != null)
                            {
                                if (obj.Is<IDVDMenu>())
                                {
                                    IDVDMenu oo = obj.As<IDVDMenu>();
                                    if (!oo.Selected)
                                        continue;
                                    else
                                    {
                                        if (_currSelectedMenu != null)
                                        {
                                            if ( oo.ObjectId == _currSelectedMenu.ObjectId)
                                            {
                                                bForceRefresh = true;
                                                continue;
                                            }
                                        }
                                        _currSelectedMenu = oo;
                                        Refresh();
                                        return;
                                    }
                                }
                                else if (obj.Is<IDVDProject>())
                                {
                                    // no need to force a refresh because of this.
                                    // the overlay cannot show anything related to the project
                                }
                            }
                        }
                        break;
                    default:
                        break;
                }
            }

            if (bForceRefresh)
                Refresh();
        }

        #endregion

        private uint PageIndex
        {
            get
            {
                // for now ... until we have menu paging.
                return 0;
            }
        }

        private void Refresh()
        {
            if (_currSelectedMenu == null || Document == null || Project == null)
                return;

            if(DVDMenuInfo == null)
            {
                this.OverlayInfo.Clear();
                return;
            }
            
            using (GBMess mes = new GBMess(RD.User, RD.DVDEditorPerformance, "DVD MenuOverlay Refresh"))
            {
                if (_overlaySize.IsEmpty)
                    return;
            
                int nButtons = DVDMenuInfo.Buttons.Count;
                 
                if (nButtons != _currSelectedMenu.Page_GetNButtons(PageIndex))
                    return;

                if (OverlayInfo == null)
                    OverlayInfo = new System.Collections.ObjectModel.ObservableCollection<IOverlayInfoItem>();

                uint MenuIndex = Project.GetMenuIndex(_currSelectedMenu.ObjectId);

                int nObjectsAdded = 0;
                int nReplaced = 0;
                int nObjects = OverlayInfo.Count;


                for (int idx = 0; idx < nButtons; idx++)
                {
                    IDVDButton button = DVDMenuInfo.Buttons[idx];

                    // skip if we have no button ref id
                    if (button.RefId < 0) // not a button ref(anchor/object) id
                        continue;

                    // skip this one if the geometry is empty
                    IObjectGeometry geometry = button.Geometry;
                    if (geometry == null)
                        continue;

                    uint linkUID, linkIndex;
                    bool b = Project.MenuRenderID_GetLink(MenuIndex, (uint)button.RefId, out linkUID, out linkIndex);
                    if (!b)
                        continue;


                    eMenuButtonType eLayerType = Project.Link_GetType(linkUID);
                    if (eLayerType != Braveren.TaltaNia.eMenuButtonType.Regular)
                        continue;

                    bool createNew = false;
                    IOverlayInfoItem overlayInfo;
                    if (nObjects > 0 && nObjects > nReplaced)
                    {
                        overlayInfo = OverlayInfo[nReplaced];
                        nReplaced++;
                    }
                    else
                    {
                        overlayInfo = new OverlayInfoItem(this, _moveCursor);
                        createNew = true;
                    }
                    overlayInfo.X = (_overlaySize.Width * geometry.LeftTopX);
                    overlayInfo.Y = (_overlaySize.Height * geometry.LeftTopY);
                    overlayInfo.Width = _overlaySize.Width * geometry.RightBottomX - overlayInfo.X;
                    overlayInfo.Height = _overlaySize.Height * geometry.RightBottomY - overlayInfo.Y;
                    overlayInfo.MoreThanOneMenu = Project.MenuCount > 1;
                    overlayInfo.ButtonType = eLayerType;
                    overlayInfo.ButtonName = _currSelectedMenu.Page_Button_GetName(PageIndex, linkIndex);
                    overlayInfo.ButtonId = button.ButtonId;
                    overlayInfo.ButtonRefId = button.RefId;

                    uint PGC_UID = _currSelectedMenu.Link_GetTargetUID(linkIndex);
                    if (PGC_UID == 0)
                    {
                        // Unlinked button
                        overlayInfo.Info = "?";
                        overlayInfo.IsLinked = false;
#if !TRANSLATION
                        overlayInfo.BackgroundColor = GetUnlinkedBrush();
#endif
                        overlayInfo.ToolTip = _unlinkedButton;
                        overlayInfo.LinkedToolTip = _unlinkedButton;
                    }
                    else
                    {
                        overlayInfo.IsLinked = true;
                        // It's a completed link.
                        uint PGC_Index = Project.PGC_GetIndex(PGC_UID);
                        uint LinkUID = Project.PGC_GetTargetUID(PGC_Index);
                        uint nPrograms = Project.PGC_GetNPrograms(PGC_Index);


                        if (nPrograms == 0)
                        {
                            // It's a link to a menu
                            uint MenuIndex_, LinkIndex_;
                            Project.MenuLinkUID_GetMenuAndLinkIndex(LinkUID, out MenuIndex_, out LinkIndex_);
                            uint MenuSequence_ = Project.Menu_GetMenuSequenceIndex(MenuIndex_);
#if !TRANSLATION
                            overlayInfo.BackgroundColor = GetBrush(MenuSequence_);
#endif
                            overlayInfo.Info = "M" + (MenuIndex_ + 1).ToString();
                            overlayInfo.ToolTip = _linkedToMenu + ": " +overlayInfo.Info;
                            overlayInfo.LinkedToolTip = "";

                        }
                        else
                        {
                            // It's a link to a chapter marker
                            uint AnchorUID = Project.PGC_Program_GetStartUID(Project.PGC_GetIndex(PGC_UID), 0);
                            overlayInfo.Info = Project.Anchor_GetLabel(AnchorUID, true);

                            uint MenuSequence = Project.PGC_GetMenuSequenceIndex(PGC_UID);
#if !TRANSLATION
                            overlayInfo.BackgroundColor = GetBrush(MenuSequence);
#endif
                            overlayInfo.ToolTip = _linkedToChapter + ": " + overlayInfo.Info;
                            overlayInfo.LinkedToolTip = "";
                        }
                    }

                    nObjectsAdded++;

                    if(createNew)
                        OverlayInfo.Add(overlayInfo);
                }

                if (nObjectsAdded < OverlayInfo.Count)
                {
                    for (int idx = OverlayInfo.Count - 1; idx >= nObjectsAdded; idx--)
                    {
                        OverlayInfo.RemoveAt(idx);
                    }
                }

                UpdateRectangleHit();
            }
        }
    }
}
