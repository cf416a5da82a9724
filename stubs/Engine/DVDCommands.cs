// Stand-in for the native media engine, which is outside this code: the DVD project commands
// (part 004's IDVD...Command) that the DVD editor's components run on the DVD project document of
// DVDProjectDocument.cs: menus added, deleted, selected and moved; chapters set, deleted
// and selected; a scene selection menu filled with buttons linked to chapters; buttons selected,
// renamed, linked to a position, a chapter or a menu, inserted, unlinked, sorted and given a
// thumbnail; programs moved, given a return and deleted; menus given a template, a page, and
// connected to the next. A command keeps the project as it was and puts it back on undo.
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    /// <summary>
    /// What the DVD commands share: the project they edit, and undo by putting it back as it was.
    /// </summary>
    [Serializable]
    public abstract class DVDCommandBase : EngineCommand
    {
        private ObjectIdentifier _project;
        private DVDProjectState _before;
        private DVDProjectState _after;

        public ID DVDProjectId { set { _project = value as ObjectIdentifier; } }
        public ID BucketId { protected get; set; }

        protected DVDProjectDocument Document
        {
            get
            {
                DVDProjectDocument document = _project == null ? null
                    : PublicInterface.Get<IDocumentManager>().GetDocument(_project.DocumentId) as DVDProjectDocument;
                return document != null && document.RootObjectId.Equals(_project) ? document : null;
            }
        }

        public override CommandContext OperationContext
        {
            get { return Document == null ? CommandContext.Empty : Document.Context; }
        }

        /// <summary>
        /// Selection commands change only what is selected.
        /// </summary>
        protected virtual DocumentChangeType ChangeType { get { return DocumentChangeType.Modified; } }

        public override bool CanDo()
        {
            DVDProjectDocument document = Document;
            return document != null && (BucketId == null || document.Bucket.ObjectId.Equals(BucketId)) && CanEdit(document.State);
        }

        protected abstract bool CanEdit(DVDProjectState project);

        protected abstract void Edit(DVDProjectState project);

        /// <summary>
        /// A preview is taken back first, so that previews replace each other and the edit that
        /// ends them starts from where they began; a preview keeps that state for its cancelling.
        /// </summary>
        public override void Do()
        {
            DVDProjectDocument document = Document;
            DVDProjectState shown = document.State;
            _before = document.SimulationBase ?? shown;
            document.SimulationBase = Simulate ? _before : null;
            _after = _before.Copy();
            Edit(_after);
            Success = true;
            document.SetState(shown, _after.Copy(), ChangeType);
        }

        /// <summary>
        /// Takes back the project's preview.
        /// </summary>
        public override ICommand CancelSimulationCommand
        {
            get { return new CancelSimulationDVDCommand { DVDProjectId = _project, Simulate = true }; }
        }

        public override void Undo()
        {
            Document.SetState(Document.State, _before.Copy(), DocumentChangeType.UndoRedo);
        }

        public override void Redo()
        {
            Document.SetState(Document.State, _after.Copy(), DocumentChangeType.UndoRedo);
        }

        /// <summary>
        /// A button linked to a chapter is named after the chapter's number in time order.
        /// </summary>
        protected static string ChapterName(DVDProjectState project, DVDAnchorState chapter)
        {
            return "Chapter " + (project.Anchors.IndexOf(chapter) + 1);
        }

        protected static void Select<T>(IList<T> items, Func<T, bool> listed, Func<T, bool> isSelected, Action<T, bool> setSelected, SelectionType type)
        {
            foreach (T item in items)
            {
                if (listed(item))
                    setSelected(item, type != SelectionType.Toggle || !isSelected(item));
                else if (type == SelectionType.Exclusive)
                    setSelected(item, false);
            }
        }

        /// <summary>
        /// A menu is made from a menu (or menu project) record.
        /// </summary>
        protected static bool IsMenuRecord(Guid guid)
        {
            IAssetTypeRegistry types = PublicInterface.Get<IAssetTypeRegistry>();
            IDbObject item = PublicInterface.Get<IAssetDbQuery>().GetDbObject(guid);
            return item != null && item.Record != null
                && (item.Record.AssetType == types.GetTypeIdByName("DVDMenu") || item.Record.AssetType == types.GetTypeIdByName("MenuProject"));
        }

        /// <summary>
        /// An anchor that no program starts or ends at any more goes.
        /// </summary>
        protected static void DropIfUnused(DVDProjectState project, uint anchorUID)
        {
            if (!project.Chains.Any(c => c.StartAnchorUID == anchorUID || c.EndAnchorUID == anchorUID))
                project.Anchors.RemoveAll(a => a.UID == anchorUID);
        }

        public static void Register()
        {
            Register(typeof(DVDAddItemsCommand), typeof(DVDDeleteItemsCommand), typeof(DVDSelectMenuCommand), typeof(DVDMenuMoveCommand),
                typeof(DVDBucketAnchorSetCommand), typeof(DVDBucketChaptersDeleteCommand), typeof(DVDProgramChainSelectCommand),
                typeof(DVDPopulateSceneSelectionCommand), typeof(DVDMenuSelectButtonCommand), typeof(DVDMenuSetButtonNameCommand),
                typeof(DVDLinkButtonToPositionCommand), typeof(DVDLinkButtonToMenuCommand), typeof(DVDMenuInsertLinkCommand), typeof(DVDLinkDeleteCommand),
                typeof(DVDAdjustProgramCommand), typeof(DVDBucketAnchorMoveCommand), typeof(DVDDeleteReturnCommand), typeof(DVDLinkAnchorToLayerCommand),
                typeof(DVDMenuAddPageCommand), typeof(DVDMenuSetButtonThumbnailCommand), typeof(DVDMenuSortCommand), typeof(DVDMenusConnectCommand),
                typeof(DVDProgramChainDeleteCommand), typeof(DVDSetMenuTemplateCommand), typeof(DVDSetProgramChainReturnCommand));
        }
    }

    /// <summary>
    /// Adds a menu for each menu (or menu project) record, before the index; the first one added
    /// becomes the selected menu.
    /// </summary>
    [Serializable]
    public class DVDAddItemsCommand : DVDCommandBase, IDVDAddItemsCommand
    {
        private readonly List<Guid> _records = new List<Guid>();
        private uint _insertBeforeIndex;
        private double _duration;

        public override Type CommandType { get { return typeof(IDVDAddItemsCommand); } }
        public int TrackIndex { set { } }
        public MTime DefaultDuration { set { _duration = value; } }
        public uint InsertBeforeIndex { set { _insertBeforeIndex = value; } }

        public bool AddInsertInfo(RecordInsertInfo info)
        {
            _records.Add(info.RecordGuid);
            return true;
        }

        protected override bool CanEdit(DVDProjectState project)
        {
            return _insertBeforeIndex <= project.Menus.Count && _records.Count > 0 && _records.All(IsMenuRecord);
        }

        protected override void Edit(DVDProjectState project)
        {
            project.Menus.ForEach(m => m.Selected = false);
            project.Menus.InsertRange((int)_insertBeforeIndex, _records.Select((guid, i) => new DVDMenuState
            {
                Number = ++project.LastObjectNumber, UID = ++project.LastUID, Template = guid, Duration = _duration, Selected = i == 0,
            }).ToList());
        }
    }

    /// <summary>
    /// Deletes menus; the links to and from them go with them.
    /// </summary>
    [Serializable]
    public class DVDDeleteItemsCommand : DVDCommandBase, IDVDDeleteItemsCommand
    {
        private List<ObjectIdentifier> _items = new List<ObjectIdentifier>();

        public override Type CommandType { get { return typeof(IDVDDeleteItemsCommand); } }
        public IList<ID> ItemId { set { _items = value.Select(id => id as ObjectIdentifier).ToList(); } }

        private bool Listed(DVDMenuState menu)
        {
            return _items.Any(id => id != null && id.Number == menu.Number);
        }

        protected override bool CanEdit(DVDProjectState project)
        {
            return _items.Count > 0 && _items.All(id => id != null && project.Menus.Any(m => m.Number == id.Number));
        }

        protected override void Edit(DVDProjectState project)
        {
            List<DVDMenuState> deleted = project.Menus.Where(Listed).ToList();
            foreach (DVDButtonState button in project.Menus.SelectMany(m => m.Buttons))
            {
                DVDChainState chain = project.Chain(button.ChainUID);
                if (chain != null && deleted.Any(m => m.UID == chain.TargetMenuUID))
                    project.Unlink(button);
            }
            deleted.SelectMany(m => m.Buttons).ToList().ForEach(project.Unlink);
            project.Menus.RemoveAll(Listed);
            if (project.Menus.Count > 0 && !project.Menus.Any(m => m.Selected))
                project.Menus[0].Selected = true;
        }
    }

    [Serializable]
    public class DVDSelectMenuCommand : DVDCommandBase, IDVDSelectMenuCommand
    {
        private readonly List<uint> _menus = new List<uint>();
        private SelectionType _type;

        public override Type CommandType { get { return typeof(IDVDSelectMenuCommand); } }
        protected override DocumentChangeType ChangeType { get { return DocumentChangeType.SelectionChanged; } }
        public SelectionType MenuSelectionType { set { _type = value; } }
        public void AddMenu(uint menuIndex) { _menus.Add(menuIndex); }

        protected override bool CanEdit(DVDProjectState project)
        {
            return _menus.Count > 0 && _menus.All(i => i < project.Menus.Count);
        }

        protected override void Edit(DVDProjectState project)
        {
            Select(project.Menus, m => _menus.Contains((uint)project.Menus.IndexOf(m)), m => m.Selected, (m, s) => m.Selected = s, _type);
        }
    }

    /// <summary>
    /// Moves the menus, in their order, before the menu that was at InsertBeforeIndex.
    /// </summary>
    [Serializable]
    public class DVDMenuMoveCommand : DVDCommandBase, IDVDMenuMoveCommand
    {
        private readonly List<uint> _menus = new List<uint>();
        private uint _insertBeforeIndex;

        public override Type CommandType { get { return typeof(IDVDMenuMoveCommand); } }
        public void AddMenu(uint menuIndex) { _menus.Add(menuIndex); }
        public uint InsertBeforeIndex { set { _insertBeforeIndex = value; } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return _menus.Count > 0 && _menus.All(i => i < project.Menus.Count) && _insertBeforeIndex <= project.Menus.Count;
        }

        protected override void Edit(DVDProjectState project)
        {
            List<DVDMenuState> moved = project.Menus.Where((m, i) => _menus.Contains((uint)i)).ToList();
            int before = project.Menus.Take((int)_insertBeforeIndex).Count(m => !moved.Contains(m));
            project.Menus.RemoveAll(moved.Contains);
            project.Menus.InsertRange(before, moved);
        }
    }

    /// <summary>
    /// Sets a chapter mark (an anchor) on the movie, where there is none yet.
    /// </summary>
    [Serializable]
    public class DVDBucketAnchorSetCommand : DVDCommandBase, IDVDBucketAnchorSetCommand
    {
        private double _position;
        private string _name;

        public override Type CommandType { get { return typeof(IDVDBucketAnchorSetCommand); } }
        public MTime Position { set { _position = value; } }
        public string AnchorName { set { _name = value; } }
        public bool PTT { set { } }
        public bool Pinned { set { } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return _position >= 0 && !project.Anchors.Any(a => a.Position == _position);
        }

        protected override void Edit(DVDProjectState project)
        {
            project.AnchorAt(_position, _name);
        }
    }

    /// <summary>
    /// Deletes chapter marks: the buttons linked to them are unlinked, and the programs that return
    /// there play to the end.
    /// </summary>
    [Serializable]
    public class DVDBucketChaptersDeleteCommand : DVDCommandBase, IDVDBucketChaptersDeleteCommand
    {
        private List<uint> _anchors = new List<uint>();

        public override Type CommandType { get { return typeof(IDVDBucketChaptersDeleteCommand); } }
        public IList<uint> AnchorUids { set { _anchors = value.ToList(); } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return _anchors.Count > 0 && _anchors.All(uid => project.Anchor(uid) != null);
        }

        protected override void Edit(DVDProjectState project)
        {
            foreach (DVDButtonState button in project.Menus.SelectMany(m => m.Buttons))
            {
                DVDChainState chain = project.Chain(button.ChainUID);
                if (chain != null && _anchors.Contains(chain.StartAnchorUID))
                    project.Unlink(button);
            }
            project.Chains.Where(c => _anchors.Contains(c.EndAnchorUID)).ToList().ForEach(c => c.EndAnchorUID = 0);
            project.Anchors.RemoveAll(a => _anchors.Contains(a.UID));
        }
    }

    /// <summary>
    /// Selects chapter marks: those added, and the chapter or return of the chains added.
    /// </summary>
    [Serializable]
    public class DVDProgramChainSelectCommand : DVDCommandBase, IDVDProgramChainSelectCommand
    {
        private readonly List<uint> _anchors = new List<uint>();
        private readonly List<Tuple<uint, bool>> _chains = new List<Tuple<uint, bool>>();
        private SelectionType _type;

        public override Type CommandType { get { return typeof(IDVDProgramChainSelectCommand); } }
        protected override DocumentChangeType ChangeType { get { return DocumentChangeType.SelectionChanged; } }
        public SelectionType AnchorSelectionType { set { _type = value; } }
        public void AddAnchor(uint anchorUID) { _anchors.Add(anchorUID); }
        public void AddProgramChain(uint programChainUID, bool selectStart) { _chains.Add(Tuple.Create(programChainUID, selectStart)); }

        private List<uint> Listed(DVDProjectState project)
        {
            return _anchors.Concat(_chains.Select(c => project.Chain(c.Item1)).Where(c => c != null)
                .Select(c => _chains.First(t => t.Item1 == c.UID).Item2 ? c.StartAnchorUID : c.EndAnchorUID)).ToList();
        }

        protected override bool CanEdit(DVDProjectState project)
        {
            List<uint> listed = Listed(project);
            return listed.Count > 0 && listed.All(uid => project.Anchor(uid) != null);
        }

        protected override void Edit(DVDProjectState project)
        {
            List<uint> listed = Listed(project);
            Select(project.Anchors, a => listed.Contains(a.UID), a => a.Selected, (a, s) => a.Selected = s, _type);
        }
    }

    /// <summary>
    /// Makes the menu a scene selection menu: chapters are set at the intervals and (or) at the
    /// movie's markers, in the selected clips only if asked; unless only chapters are wanted, the
    /// menu's buttons become one per chapter, linked to it, each played to the next chapter or to
    /// the movie's end.
    /// </summary>
    [Serializable]
    public class DVDPopulateSceneSelectionCommand : DVDCommandBase, IDVDPopulateSceneSelectionCommand
    {
        private uint _menuIndex;
        private int _interval;
        private bool _markers;
        private bool _selectedClipsOnly;
        private bool _movieEndReturn;
        private bool _chaptersOnly;

        public override Type CommandType { get { return typeof(IDVDPopulateSceneSelectionCommand); } }
        public uint MenuIndex { set { _menuIndex = value; } }
        public int OptimalInterval { set { _interval = value; } }
        public bool TimelineMarkers { set { _markers = value; } }
        public bool SelectedClipsOnly { set { _selectedClipsOnly = value; } }
        public bool MovieEndReturn { set { _movieEndReturn = value; } }
        public bool ChaptersOnly { set { _chaptersOnly = value; } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return _menuIndex < project.Menus.Count && (_interval > 0 || _markers);
        }

        protected override void Edit(DVDProjectState project)
        {
            ISequence movie = Document.Movie.Sequence;
            double length = movie.ClipDuration;
            List<double> positions = new List<double>();
            for (double position = 0; _interval > 0 && (position < length || position == 0); position += _interval)
                positions.Add(position);
            for (uint i = 0; _markers && i < movie.GetNumberOfMarkers(); i++)
                positions.Add(movie.GetMarkerPosition(i));
            if (_selectedClipsOnly)
            {
                positions.RemoveAll(p => !Enumerable.Range(0, (int)movie.GetTrackCount()).Select(t => movie.GetTrack((uint)t)).Any(track =>
                    Enumerable.Range(0, (int)track.GetClipCount()).Any(c => track.IsSelected((uint)c)
                        && track.GetRecIn((uint)c) <= p && p < track.GetRecIn((uint)c) + track.GetDuration((uint)c))));
            }
            List<DVDAnchorState> chapters = positions.Distinct().OrderBy(p => p).Select(p => project.AnchorAt(p, null)).ToList();

            DVDMenuState menu = project.Menus[(int)_menuIndex];
            menu.IsSceneSelection = true;
            if (_chaptersOnly)
                return;
            menu.Buttons.ForEach(project.Unlink);
            menu.Buttons.Clear();
            for (int i = 0; i < chapters.Count; i++)
            {
                DVDButtonState button = new DVDButtonState { UID = ++project.LastUID, Name = ChapterName(project, chapters[i]) };
                menu.Buttons.Add(button);
                project.Link(button, chapters[i].UID, 0);
                if (!_movieEndReturn && i + 1 < chapters.Count)
                    project.Chain(button.ChainUID).EndAnchorUID = chapters[i + 1].UID;
            }
        }
    }

    /// <summary>
    /// Selects a button of a menu, given by its render id.
    /// </summary>
    [Serializable]
    public class DVDMenuSelectButtonCommand : DVDCommandBase, IDVDMenuSelectButtonCommand
    {
        private uint _menuIndex;
        private int _refId;
        private SelectionType _type;

        public override Type CommandType { get { return typeof(IDVDMenuSelectButtonCommand); } }
        protected override DocumentChangeType ChangeType { get { return DocumentChangeType.SelectionChanged; } }
        public uint MenuIndex { set { _menuIndex = value; } }
        public int RefID { set { _refId = value; } }
        public SelectionType ButtonSelectionType { set { _type = value; } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return _menuIndex < project.Menus.Count && project.Menus[(int)_menuIndex].Buttons.Any(b => b.RenderID == _refId);
        }

        protected override void Edit(DVDProjectState project)
        {
            Select(project.Menus[(int)_menuIndex].Buttons, b => b.RenderID == _refId, b => b.Selected, (b, s) => b.Selected = s, _type);
        }
    }

    [Serializable]
    public class DVDMenuSetButtonNameCommand : DVDCommandBase, IDVDMenuSetButtonNameCommand
    {
        private uint _link;
        private string _name;

        public override Type CommandType { get { return typeof(IDVDMenuSetButtonNameCommand); } }
        public uint LinkUID { set { _link = value; } }
        public string ButtonName { set { _name = value; } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return project.Button(_link) != null && _name != null;
        }

        protected override void Edit(DVDProjectState project)
        {
            project.Button(_link).Name = _name;
        }
    }

    /// <summary>
    /// Links a button to the chapter at a position of the movie (set there when there is none).
    /// </summary>
    [Serializable]
    public class DVDLinkButtonToPositionCommand : DVDCommandBase, IDVDLinkButtonToPositionCommand
    {
        protected uint Link;
        protected double At;

        public override Type CommandType { get { return typeof(IDVDLinkButtonToPositionCommand); } }
        public uint LinkUID { set { Link = value; } }
        public MTime Position { set { At = value; } }
        public int SnapFrames { set { } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return project.Button(Link) != null && At >= 0;
        }

        protected override void Edit(DVDProjectState project)
        {
            project.Link(project.Button(Link), project.AnchorAt(At, null).UID, 0);
        }
    }

    /// <summary>
    /// Sets a chapter at a position of the movie and, after the button, a new button linked to it.
    /// </summary>
    [Serializable]
    public class DVDMenuInsertLinkCommand : DVDLinkButtonToPositionCommand, IDVDMenuInsertLinkCommand
    {
        public override Type CommandType { get { return typeof(IDVDMenuInsertLinkCommand); } }

        protected override void Edit(DVDProjectState project)
        {
            DVDMenuState menu = project.MenuOf(Link);
            DVDButtonState after = project.Button(Link);
            DVDAnchorState chapter = project.AnchorAt(At, null);
            DVDButtonState button = new DVDButtonState { UID = ++project.LastUID, Name = ChapterName(project, chapter) };
            menu.Buttons.Insert(menu.Buttons.IndexOf(after) + 1, button);
            project.Link(button, chapter.UID, 0);
        }
    }

    [Serializable]
    public class DVDLinkButtonToMenuCommand : DVDCommandBase, IDVDLinkButtonToMenuCommand
    {
        private uint _menuIndex;
        private uint _link;

        public override Type CommandType { get { return typeof(IDVDLinkButtonToMenuCommand); } }
        public uint MenuIndex { set { _menuIndex = value; } }
        public uint LinkUID { set { _link = value; } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return project.Button(_link) != null && _menuIndex < project.Menus.Count && project.MenuOf(_link) != project.Menus[(int)_menuIndex];
        }

        protected override void Edit(DVDProjectState project)
        {
            project.Link(project.Button(_link), 0, project.Menus[(int)_menuIndex].UID);
        }
    }

    /// <summary>
    /// Unlinks a linked button.
    /// </summary>
    [Serializable]
    public class DVDLinkDeleteCommand : DVDCommandBase, IDVDLinkDeleteCommand
    {
        private uint _link;

        public override Type CommandType { get { return typeof(IDVDLinkDeleteCommand); } }
        public uint LinkUID { set { _link = value; } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return project.Button(_link) != null && project.Button(_link).ChainUID != 0;
        }

        protected override void Edit(DVDProjectState project)
        {
            project.Unlink(project.Button(_link));
        }
    }

    /// <summary>
    /// Gives a menu the template of a menu record (the stand-in knows no template's layout: the
    /// buttons stay).
    /// </summary>
    [Serializable]
    public class DVDSetMenuTemplateCommand : DVDCommandBase, IDVDSetMenuTemplateCommand
    {
        private uint _menuIndex;
        private Guid _template;

        public override Type CommandType { get { return typeof(IDVDSetMenuTemplateCommand); } }
        public uint MenuIndex { set { _menuIndex = value; } }
        public RecordInsertInfo MenuTemplate { set { _template = value.RecordGuid; } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return _menuIndex < project.Menus.Count && IsMenuRecord(_template);
        }

        protected override void Edit(DVDProjectState project)
        {
            project.Menus[(int)_menuIndex].Template = _template;
        }
    }

    [Serializable]
    public class DVDMenuAddPageCommand : DVDCommandBase, IDVDMenuAddPageCommand
    {
        private uint _menuIndex;

        public override Type CommandType { get { return typeof(IDVDMenuAddPageCommand); } }
        public uint MenuIndex { set { _menuIndex = value; } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return _menuIndex < project.Menus.Count;
        }

        protected override void Edit(DVDProjectState project)
        {
            project.Menus[(int)_menuIndex].Pages++;
        }
    }

    /// <summary>
    /// Puts the buttons linked to chapters in the time order of their chapters, in the places
    /// they hold; the other buttons stay where they are.
    /// </summary>
    [Serializable]
    public class DVDMenuSortCommand : DVDCommandBase, IDVDMenuSortCommand
    {
        private uint _menuIndex;

        public override Type CommandType { get { return typeof(IDVDMenuSortCommand); } }
        public uint MenuIndex { set { _menuIndex = value; } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return _menuIndex < project.Menus.Count;
        }

        protected override void Edit(DVDProjectState project)
        {
            List<DVDButtonState> buttons = project.Menus[(int)_menuIndex].Buttons;
            Func<DVDButtonState, DVDAnchorState> chapter = b => project.Chain(b.ChainUID) == null ? null : project.Anchor(project.Chain(b.ChainUID).StartAnchorUID);
            List<int> places = Enumerable.Range(0, buttons.Count).Where(i => chapter(buttons[i]) != null).ToList();
            List<DVDButtonState> sorted = places.Select(i => buttons[i]).OrderBy(b => chapter(b).Position).ToList();
            for (int i = 0; i < places.Count; i++)
                buttons[places[i]] = sorted[i];
        }
    }

    /// <summary>
    /// Connects two neighbouring scene selection menus (next/previous), or parts them. Connected
    /// tells how they are now, as the menu list's group link button shows it; the command turns
    /// that over.
    /// </summary>
    [Serializable]
    public class DVDMenusConnectCommand : DVDCommandBase, IDVDMenusConnectCommand
    {
        private uint _a;
        private uint _b;
        private bool _connected;

        public override Type CommandType { get { return typeof(IDVDMenusConnectCommand); } }
        public uint MenuIndexA { set { _a = value; } }
        public uint MenuIndexB { set { _b = value; } }
        public bool Connected { set { _connected = value; } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return Math.Max(_a, _b) < project.Menus.Count && Math.Max(_a, _b) - Math.Min(_a, _b) == 1
                && project.Menus[(int)_a].IsSceneSelection && project.Menus[(int)_b].IsSceneSelection;
        }

        protected override void Edit(DVDProjectState project)
        {
            project.Menus[(int)Math.Min(_a, _b)].NextMenuUID = _connected ? 0 : project.Menus[(int)Math.Max(_a, _b)].UID;
        }
    }

    [Serializable]
    public class DVDMenuSetButtonThumbnailCommand : DVDCommandBase, IDVDMenuSetButtonThumbnailCommand
    {
        private uint _link;
        private double _position;

        public override Type CommandType { get { return typeof(IDVDMenuSetButtonThumbnailCommand); } }
        public uint LinkUID { set { _link = value; } }
        public MTime ThumbnailPosition { set { _position = value; } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return project.Button(_link) != null && _position >= 0;
        }

        protected override void Edit(DVDProjectState project)
        {
            project.Button(_link).Thumbnail = _position;
        }
    }

    /// <summary>
    /// Links the button (the layer, by its render id) of a menu's page to the chapter.
    /// </summary>
    [Serializable]
    public class DVDLinkAnchorToLayerCommand : DVDCommandBase, IDVDLinkAnchorToLayerCommand
    {
        private uint _anchor;
        private int _layer;
        private uint _menuIndex;
        private uint _pageIndex;

        public override Type CommandType { get { return typeof(IDVDLinkAnchorToLayerCommand); } }
        public uint AnchorUID { set { _anchor = value; } }
        public int LayerID { set { _layer = value; } }
        public uint MenuIndex { set { _menuIndex = value; } }
        public uint PageIndex { set { _pageIndex = value; } }

        private DVDButtonState Button(DVDProjectState project)
        {
            return _menuIndex < project.Menus.Count ? project.Menus[(int)_menuIndex].Buttons.FirstOrDefault(b => b.RenderID == _layer) : null;
        }

        protected override bool CanEdit(DVDProjectState project)
        {
            return project.Anchor(_anchor) != null && Button(project) != null && _pageIndex < project.Menus[(int)_menuIndex].Pages;
        }

        protected override void Edit(DVDProjectState project)
        {
            project.Link(Button(project), _anchor, 0);
        }
    }

    /// <summary>
    /// Sets where the programs of the buttons return to: a menu, or a button (of its menu).
    /// </summary>
    [Serializable]
    public class DVDSetProgramChainReturnCommand : DVDCommandBase, IDVDSetProgramChainReturnCommand
    {
        private List<uint> _links = new List<uint>();
        private uint? _menuIndex;
        private uint? _target;

        public override Type CommandType { get { return typeof(IDVDSetProgramChainReturnCommand); } }
        public IList<uint> LinkUIDs { set { _links = value.ToList(); } }
        public uint MenuIndex { set { _menuIndex = value; } }
        public uint TargetLinkUID { set { _target = value; } }

        private IEnumerable<DVDChainState> Programs(DVDProjectState project)
        {
            return _links.Select(uid => project.Button(uid) == null ? null : project.Chain(project.Button(uid).ChainUID));
        }

        protected override bool CanEdit(DVDProjectState project)
        {
            return _links.Count > 0 && Programs(project).All(c => c != null && c.TargetMenuUID == 0)
                && (_menuIndex.HasValue ? _menuIndex < project.Menus.Count : _target.HasValue && project.Button(_target.Value) != null);
        }

        protected override void Edit(DVDProjectState project)
        {
            uint target = _menuIndex.HasValue ? project.Menus[(int)_menuIndex.Value].UID : _target.Value;
            foreach (DVDChainState chain in Programs(project))
                chain.ReturnUID = target;
        }
    }

    /// <summary>
    /// Deletes the programs whose chapter is selected: their buttons are unlinked.
    /// </summary>
    [Serializable]
    public class DVDProgramChainDeleteCommand : DVDCommandBase, IDVDProgramChainDeleteCommand
    {
        public override Type CommandType { get { return typeof(IDVDProgramChainDeleteCommand); } }

        private static List<DVDButtonState> Selected(DVDProjectState project)
        {
            return project.Chains.Where(c => c.TargetMenuUID == 0 && project.Anchor(c.StartAnchorUID) != null && project.Anchor(c.StartAnchorUID).Selected)
                .Select(c => project.Button(c.ButtonUID)).ToList();
        }

        protected override bool CanEdit(DVDProjectState project)
        {
            return Selected(project).Count > 0;
        }

        protected override void Edit(DVDProjectState project)
        {
            Selected(project).ForEach(project.Unlink);
        }
    }

    /// <summary>
    /// Moves a chapter mark to a position where there is none yet.
    /// </summary>
    [Serializable]
    public class DVDBucketAnchorMoveCommand : DVDCommandBase, IDVDBucketAnchorMoveCommand
    {
        private uint _anchor;
        private double _position;

        public override Type CommandType { get { return typeof(IDVDBucketAnchorMoveCommand); } }
        public uint AnchorUID { set { _anchor = value; } }
        public MTime Position { set { _position = value; } }
        public int SnapFrames { set { } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return project.Anchor(_anchor) != null && _position >= 0 && !project.Anchors.Any(a => a.Position == _position);
        }

        protected override void Edit(DVDProjectState project)
        {
            project.Anchor(_anchor).Position = _position;
            project.Anchors = project.Anchors.OrderBy(a => a.Position).ToList();
        }
    }

    /// <summary>
    /// Moves the start (chapter) or the end (return) of the programs at an anchor to a position,
    /// each staying longer than nothing; the anchor goes when no program uses it any more. With
    /// no anchor it sets the return of the program that plays at the position there.
    /// </summary>
    [Serializable]
    public class DVDAdjustProgramCommand : DVDCommandBase, IDVDAdjustProgramCommand
    {
        private uint _anchor;
        private bool _start;
        private double _position;

        public override Type CommandType { get { return typeof(IDVDAdjustProgramCommand); } }
        public uint AnchorUID { set { _anchor = value; } }
        public bool AdjustStart { set { _start = value; } }
        public MTime NewPosition { set { _position = value; } }
        public int SnapFrames { set { } }

        private static double Position(DVDProjectState project, uint anchorUID)
        {
            return anchorUID == 0 ? double.MaxValue : project.Anchor(anchorUID).Position;
        }

        private List<DVDChainState> Programs(DVDProjectState project)
        {
            IEnumerable<DVDChainState> programs = project.Chains.Where(c => c.TargetMenuUID == 0);
            if (_anchor != 0)
                return programs.Where(c => (_start ? c.StartAnchorUID : c.EndAnchorUID) == _anchor).ToList();
            return programs.Where(c => !_start && Position(project, c.StartAnchorUID) < _position && _position < Position(project, c.EndAnchorUID))
                .OrderByDescending(c => Position(project, c.StartAnchorUID)).Take(1).ToList();
        }

        protected override bool CanEdit(DVDProjectState project)
        {
            List<DVDChainState> programs = Programs(project);
            return _position >= 0 && programs.Count > 0 && programs.All(c => _start
                ? _position < Position(project, c.EndAnchorUID) : Position(project, c.StartAnchorUID) < _position);
        }

        protected override void Edit(DVDProjectState project)
        {
            List<DVDChainState> programs = Programs(project);
            uint anchor = project.AnchorAt(_position, null).UID;
            foreach (DVDChainState chain in programs)
            {
                if (_start)
                    chain.StartAnchorUID = anchor;
                else
                    chain.EndAnchorUID = anchor;
            }
            if (_anchor != 0 && _anchor != anchor)
                DropIfUnused(project, _anchor);
        }
    }

    /// <summary>
    /// The programs that return at the anchor play to the movie's end; the anchor goes when no
    /// program uses it any more.
    /// </summary>
    [Serializable]
    public class DVDDeleteReturnCommand : DVDCommandBase, IDVDDeleteReturnCommand
    {
        private uint _anchor;

        public override Type CommandType { get { return typeof(IDVDDeleteReturnCommand); } }
        public uint AnchorUID { set { _anchor = value; } }

        protected override bool CanEdit(DVDProjectState project)
        {
            return _anchor != 0 && project.Chains.Any(c => c.EndAnchorUID == _anchor);
        }

        protected override void Edit(DVDProjectState project)
        {
            project.Chains.Where(c => c.EndAnchorUID == _anchor).ToList().ForEach(c => c.EndAnchorUID = 0);
            DropIfUnused(project, _anchor);
        }
    }

    /// <summary>
    /// Takes back the preview of a simulated DVD edit.
    /// </summary>
    [Serializable]
    public class CancelSimulationDVDCommand : DVDCommandBase, ICommand
    {
        public override Type CommandType { get { return typeof(ICommand); } }

        protected override bool CanEdit(DVDProjectState project) { return true; }
        protected override void Edit(DVDProjectState project) { throw new NotSupportedException(); }

        public override void Do()
        {
            DVDProjectDocument document = Document;
            Success = true;
            if (document == null || document.SimulationBase == null)
                return;
            DVDProjectState simulationBase = document.SimulationBase;
            document.SimulationBase = null;
            document.SetState(document.State, simulationBase.Copy(), DocumentChangeType.UndoRedo);
        }
    }
}
