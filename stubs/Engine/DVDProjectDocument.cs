// Stand-in for the native media engine, which is outside this code: the DVD project document
// that the DVD editor and its components (parts 014, 027) show and edit. It keeps the project in
// memory: its menus in order, each with its buttons; its one bucket, which holds the movie (a
// movie document of its own) and the chapters (anchors) set on it, in time order; and the program
// chains that link a button to a chapter (played from there to the next chapter or to the end) or
// to a menu. Each menu is a menu sequence of its own, and its page is a title (its page renderer,
// of type DVD) whose button layers are the menu's buttons, laid out in rows, each under its render
// id; the title editor (the menu editor) edits it, and the project keeps the page as it was left
// there: a layer made a button there is a button of the menu. The stand-in's disc menu operator
// (Operators.cs) lays out no buttons, so a menu made from it has none until scene selection fills
// it or the menu editor makes them, and it renders no images. Each change is reported to Changed
// with the objects it changed;
// Refresh answers the changes of the document's last version to every model that asks (the DVD
// editor's components each ask). The commands (DVDCommands.cs) put the project back as it
// was on undo. Its versions are its movie's (EngineDocument.cs): a change of the project is a new
// version of the movie too, and each change of the movie (the timeline's edits) is the project's,
// reported with its bucket; it is modified when either changed since it was saved, and it uses its
// movie's media. Members that no code calls throw NotSupportedException.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    [Serializable]
    public class DVDProjectState
    {
        public List<DVDMenuState> Menus = new List<DVDMenuState>();
        public List<DVDAnchorState> Anchors = new List<DVDAnchorState>();   // in time order
        public List<DVDChainState> Chains = new List<DVDChainState>();
        public uint LastUID;
        public uint LastObjectNumber = 2;   // 1: the project, 2: its bucket

        public DVDProjectState Copy()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                BinaryFormatter formatter = new BinaryFormatter();
                formatter.Serialize(stream, this);
                stream.Position = 0;
                return (DVDProjectState)formatter.Deserialize(stream);
            }
        }

        public DVDMenuState Menu(uint uid) { return Menus.FirstOrDefault(m => m.UID == uid); }
        public DVDButtonState Button(uint uid) { return Menus.SelectMany(m => m.Buttons).FirstOrDefault(b => b.UID == uid); }
        public DVDMenuState MenuOf(uint buttonUID) { return Menus.FirstOrDefault(m => m.Buttons.Any(b => b.UID == buttonUID)); }
        public DVDAnchorState Anchor(uint uid) { return Anchors.FirstOrDefault(a => a.UID == uid); }
        public DVDChainState Chain(uint uid) { return Chains.FirstOrDefault(c => c.UID == uid); }

        /// <summary>
        /// The anchor at the position, made (in time order) when there is none yet.
        /// </summary>
        public DVDAnchorState AnchorAt(double position, string name)
        {
            DVDAnchorState anchor = Anchors.FirstOrDefault(a => a.Position == position);
            if (anchor == null)
            {
                anchor = new DVDAnchorState { UID = ++LastUID, Position = position, Name = name };
                Anchors.Insert(Anchors.Count(a => a.Position < position), anchor);
            }
            return anchor;
        }

        /// <summary>
        /// Links the button to a new chain (its old one goes).
        /// </summary>
        public void Link(DVDButtonState button, uint startAnchorUID, uint targetMenuUID)
        {
            Unlink(button);
            DVDChainState chain = new DVDChainState { UID = ++LastUID, ButtonUID = button.UID, StartAnchorUID = startAnchorUID, TargetMenuUID = targetMenuUID };
            Chains.Add(chain);
            button.ChainUID = chain.UID;
        }

        public void Unlink(DVDButtonState button)
        {
            Chains.RemoveAll(c => c.UID == button.ChainUID);
            button.ChainUID = 0;
        }
    }

    [Serializable]
    public class DVDMenuState
    {
        public uint Number;
        public uint UID;
        public Guid Template;
        public double Duration;
        public bool Selected;
        public bool IsSceneSelection;
        public uint Pages = 1;
        public uint NextMenuUID;    // the menu after it, when the two are connected (next/previous)
        public List<DVDButtonState> Buttons = new List<DVDButtonState>();
        public TitleState PageTitle;    // its page, as the last change left it
    }

    /// <summary>
    /// A button (link) of a menu; its render id is the id of its layer on the menu's page: its
    /// UID, or the layer's id for a layer that the menu editor made a button.
    /// </summary>
    [Serializable]
    public class DVDButtonState
    {
        public uint UID;
        public int LayerId;         // 0: its layer is made under its UID
        public string Name;
        public bool Selected;
        public uint ChainUID;
        public double? Thumbnail;   // the movie position whose frame it shows

        public int RenderID { get { return LayerId != 0 ? LayerId : (int)UID; } }
    }

    [Serializable]
    public class DVDAnchorState
    {
        public uint UID;
        public double Position;
        public string Name;
        public bool Selected;
    }

    /// <summary>
    /// A program chain of a button: to a menu (TargetMenuUID), or one program from a chapter to
    /// the return (EndAnchorUID; 0: the movie's end).
    /// </summary>
    [Serializable]
    public class DVDChainState
    {
        public uint UID;
        public uint ButtonUID;
        public uint StartAnchorUID;
        public uint EndAnchorUID;
        public uint TargetMenuUID;
        public uint ReturnUID;      // the menu or button it returns to; 0: its button's menu
    }

    public class DVDProjectDocument : IDocument
    {
        private class ChangedArgs : DocumentChangedEventArgs
        {
            private readonly DocumentChangeType _type;
            private readonly uint _version;
            private readonly IList<ObjectChangedInfo> _changes;

            public ChangedArgs(DocumentChangeType type, uint version, IList<ObjectChangedInfo> changes)
            {
                _type = type;
                _version = version;
                _changes = changes;
            }

            public override DocumentChangeType ChangeType { get { return _type; } }
            public override uint DocumentVersion { get { return _version; } }
            public override IList<ObjectChangedInfo> ChangedObjectIds { get { return _changes; } }
        }

        private readonly CommandContext _context;
        private readonly Dictionary<DVDMenuState, StandInDVDMenu> _menus = new Dictionary<DVDMenuState, StandInDVDMenu>();
        private readonly Dictionary<uint, Titler> _pages = new Dictionary<uint, Titler>();
        private const int PageRendererBit = 0x40000000;     // of a menu's number, the id of its page
        private List<ObjectChangedInfo> _lastChanges = new List<ObjectChangedInfo>();
        private uint _savedVersion;
        private bool _settingPages;     // while the pages take the project's state

        public DVDProjectDocument(uint documentId, SequenceDocument movie, string name, DVDProjectState state = null)
        {
            DocumentId = documentId;
            Name = name;
            Movie = movie;
            State = state ?? new DVDProjectState();
            _context = new CommandContext(this);
            Project = new StandInDVDProject(this, new ObjectIdentifier(documentId, 1));
            Bucket = new StandInDVDBucket(this, new ObjectIdentifier(documentId, 2));
            movie.Changed += OnMovieChanged;
        }

        /// <summary>
        /// A change of the movie is the project's, in the movie's version: its objects and the
        /// bucket that holds it are reported changed.
        /// </summary>
        private void OnMovieChanged(object sender, DocumentChangedEventArgs e)
        {
            List<ObjectChangedInfo> changes = Movie.Refresh();
            changes.Add(new ObjectChangedInfo { ObjectId = Bucket.ObjectId, ChangeType = ObjectChangeType.Modified });
            _lastChanges = changes;
            if (Changed != null)
                Changed(this, new ChangedArgs(e.ChangeType, e.DocumentVersion, changes));
        }

        public event EventHandler<DocumentChangedEventArgs> Changed;
        public event EventHandler<DocumentStoredEventArgs> Stored { add { } remove { } }

        internal DVDProjectState State { get; private set; }

        /// <summary>
        /// The project from before a preview (a simulated edit), while one is shown.
        /// </summary>
        internal DVDProjectState SimulationBase;
        internal SequenceDocument Movie { get; private set; }
        internal StandInDVDProject Project { get; private set; }
        internal StandInDVDBucket Bucket { get; private set; }

        public uint DocumentId { get; private set; }
        public string Name { get; private set; }
        public string FileName { get { return Name; } }
        public CommandContext Context { get { return _context; } }
        public uint DocumentVersion { get { return Movie.DocumentVersion; } }
        public uint InstanceId { get { return DocumentId; } }
        public ID RootObjectId { get { return Project.ObjectId; } }
        public bool Modified { get { return Movie.DocumentVersion > _savedVersion; } }

        /// <summary>
        /// The project is saved as it is now: it is no longer modified.
        /// </summary>
        internal void Saved() { _savedVersion = Movie.DocumentVersion; }
        public bool IsReadOnly { get { return false; } }

        internal ObjectIdentifier MenuId(DVDMenuState menu)
        {
            return new ObjectIdentifier(DocumentId, menu.Number);
        }

        internal ObjectIdentifier PageId(DVDMenuState menu)
        {
            return new ObjectIdentifier(DocumentId, menu.Number | PageRendererBit);
        }

        /// <summary>
        /// The titler of the menu's page (as the project keeps it, or new), with a button layer (a
        /// text layer of its name, under its render id) for each of the menu's buttons: a new
        /// button's layer goes after the others, three to a row; a button that is gone takes its
        /// layer with it; a renamed one's layer takes its name. The page's changes are the project's.
        /// </summary>
        internal Titler Page(DVDMenuState menu)
        {
            Titler page;
            if (!_pages.TryGetValue(menu.UID, out page))
            {
                page = menu.PageTitle != null ? Titler.Load(menu.PageTitle) : new Titler(0, 0, menu.Duration > 0 ? menu.Duration : 5.0, PageRendererBit);
                if (menu.PageTitle == null)
                    page.SetFormat(Movie.Sequence.VideoFormat);
                _pages.Add(menu.UID, page);
                uint uid = menu.UID;
                page.Modified += () => OnPageModified(uid, page);
            }
            List<int> layers = page.GetTopLevelLayers().Where(page.IsDVDButton).ToList();
            foreach (int gone in layers.Where(id => !menu.Buttons.Any(b => b.RenderID == id)))
                page.RemoveObject(gone);
            foreach (DVDButtonState renamed in menu.Buttons.Where(b => layers.Contains(b.RenderID)))
                page.SetButtonLabel(renamed.RenderID, renamed.Name);
            foreach (DVDButtonState button in menu.Buttons.Where(b => !layers.Contains(b.RenderID)))
            {
                int index = menu.Buttons.IndexOf(button);
                Titler.TitleObject layer = page.NewObject(TitlerObjectTypes.Text, button.Name, page.GetScene(), button.RenderID);
                layer.Text = button.Name ?? string.Empty;
                layer.Font = new Titler.Font { FontFamily = "Arial", PointsHeight = 36 };
                layer.LookId = page.CreateDefaultLook();
                layer.ButtonType = button.Thumbnail != null ? DVDButtonType.Thumbnail : DVDButtonType.Normal;
                layer.X = -0.3 + 0.3 * (index % 3);
                layer.Y = 0.25 - 0.2 * (index / 3);
                layer.Width = 0.25;
                layer.Height = 0.12;
            }
            return page;
        }

        /// <summary>
        /// A change of a menu's page (in the menu editor) is the project's, in a new version: its
        /// button layers are the menu's buttons, a layer made a button is a new one (unlinked, of
        /// the layer's name), and a button whose layer is gone or no button any more goes with its
        /// link.
        /// </summary>
        private void OnPageModified(uint menuUID, Titler page)
        {
            if (_settingPages || State.Menu(menuUID) == null)
                return;
            DVDProjectState after = State.Copy();
            DVDMenuState menu = after.Menu(menuUID);
            List<int> layers = page.GetTopLevelLayers().Where(page.IsDVDButton).Reverse().ToList();
            foreach (DVDButtonState gone in menu.Buttons.Where(b => !layers.Contains(b.RenderID)).ToList())
            {
                after.Unlink(gone);
                menu.Buttons.Remove(gone);
            }
            foreach (int layer in layers.Where(id => !menu.Buttons.Any(b => b.RenderID == id)))
            {
                string name = page.GetObjectName(layer);
                menu.Buttons.Add(new DVDButtonState { UID = ++after.LastUID, LayerId = layer, Name = name });
            }
            SetState(State, after, DocumentChangeType.Modified);
        }

        internal StandInDVDMenu Menu(DVDMenuState menu)
        {
            StandInDVDMenu snapshot;
            if (!_menus.TryGetValue(menu, out snapshot))
                _menus.Add(menu, snapshot = new StandInDVDMenu(this, menu));
            return snapshot;
        }

        public IObjectSnapshot GetObject(ID objectId)
        {
            if (Project.ObjectId.Equals(objectId))
                return Project;
            if (Bucket.ObjectId.Equals(objectId))
                return Bucket;
            DVDMenuState menu = State.Menus.FirstOrDefault(m => MenuId(m).Equals(objectId));
            DVDMenuState paged = State.Menus.FirstOrDefault(m => PageId(m).Equals(objectId));
            return menu != null ? Menu(menu) : paged != null ? new StandInDVDMenuPage(this, paged) : Movie.GetObject(objectId);
        }

        /// <summary>
        /// The project takes the state, and its menus' pages (put back as they were on undo and
        /// redo) with it; the menus added, gone and changed, and the project and its bucket are
        /// reported changed, in a new version.
        /// </summary>
        internal void SetState(DVDProjectState before, DVDProjectState after, DocumentChangeType type)
        {
            State = after;
            _menus.Clear();
            _settingPages = true;
            foreach (DVDMenuState menu in after.Menus)
            {
                Titler page;
                if (type == DocumentChangeType.UndoRedo && menu.PageTitle != null && _pages.TryGetValue(menu.UID, out page))
                    page.SetState(menu.PageTitle.Scene);
                menu.PageTitle = Page(menu).Save();
            }
            _settingPages = false;
            List<ObjectChangedInfo> changes = new List<ObjectChangedInfo>();
            foreach (DVDMenuState menu in after.Menus.Where(m => !before.Menus.Any(b => b.Number == m.Number)))
                changes.Add(new ObjectChangedInfo { ObjectId = MenuId(menu), ChangeType = ObjectChangeType.Added });
            foreach (DVDMenuState menu in before.Menus.Where(m => !after.Menus.Any(a => a.Number == m.Number)))
                changes.Add(new ObjectChangedInfo { ObjectId = MenuId(menu), ChangeType = ObjectChangeType.Deleted });
            foreach (DVDMenuState menu in after.Menus.Where(m => before.Menus.Any(b => b.Number == m.Number)))
            {
                changes.Add(new ObjectChangedInfo { ObjectId = MenuId(menu), ChangeType = ObjectChangeType.Modified });
                changes.Add(new ObjectChangedInfo { ObjectId = MenuId(menu), ChangeType = ObjectChangeType.DependentModified });
            }
            changes.Add(new ObjectChangedInfo { ObjectId = Bucket.ObjectId, ChangeType = ObjectChangeType.Modified });
            changes.Add(new ObjectChangedInfo { ObjectId = Project.ObjectId, ChangeType = ObjectChangeType.Modified });
            changes.Add(new ObjectChangedInfo { ObjectId = Project.ObjectId, ChangeType = ObjectChangeType.DependentModified });
            _lastChanges = changes;
            uint version = Movie.AddVersion();
            if (Changed != null)
                Changed(this, new ChangedArgs(type, version, changes));
        }

        public List<ObjectChangedInfo> Refresh()
        {
            return new List<ObjectChangedInfo>(_lastChanges);
        }

        public bool IsChangedFromVersion(uint version) { return Movie.IsChangedFromVersion(version); }
        public bool HasLockedContent() { return false; }
        public bool SetVersionProtection(uint version, bool bProtected) { return Movie.SetVersionProtection(version, bProtected); }
        public uint GetPreviousVersion() { return Movie.GetPreviousVersion(); }
        public bool PurgeBetween(uint purgeAfterVersion, uint purgeBeforeVersion) { return Movie.PurgeBetween(purgeAfterVersion, purgeBeforeVersion); }
        public int OwningThreadId { get { throw new NotSupportedException(); } }
        public IMediaContainer GetUsedMedia() { return Movie.GetUsedMedia(); }
    }

    /// <summary>
    /// What the project's objects share: their document, id and kind.
    /// </summary>
    public abstract class StandInDVDObject : IObjectSnapshot
    {
        protected StandInDVDObject(DVDProjectDocument document, ID id)
        {
            Document = document;
            ObjectId = id;
        }

        internal DVDProjectDocument Document { get; private set; }
        internal DVDProjectState State { get { return Document.State; } }

        public ID ObjectId { get; private set; }
        public uint DocumentInstanceId { get { return Document.InstanceId; } }
        public string Name { get { return Document.Name; } }
        public virtual ObjectType ObjectType { get { return ObjectType.NGObject; } }
        public bool Valid { get { return true; } }

        public string GetMetadata(string tagName) { return null; }
        public uint GetNumberOfMarkers() { return 0; }
        public MTime GetMarkerPosition(uint index) { throw new ArgumentOutOfRangeException("index"); }
        public MTime GetMarkerDuration(uint index) { throw new ArgumentOutOfRangeException("index"); }
        public string GetMarkerProperty(uint index, string tagName) { throw new ArgumentOutOfRangeException("index"); }

        /// <summary>
        /// The stand-in renders no images: its objects are no image sources.
        /// </summary>
        public T As<T>() { return Is<T>() ? (T)(object)this : default(T); }
        public bool Is<T>() { return this is T && typeof(T) != typeof(IImageSource); }

        public bool IsVersioned { get { throw new NotSupportedException(); } }
        public ChangeCount ObjectVersion { get { throw new NotSupportedException(); } }
        public int OwningThreadId { get { throw new NotSupportedException(); } }
    }

    public class StandInDVDBucket : StandInDVDObject, IDVDBucket
    {
        public StandInDVDBucket(DVDProjectDocument document, ID id) : base(document, id) { }

        public ISequence GetSequence() { return Document.Movie.Sequence; }
        public ID GetSequenceID() { return Document.Movie.Sequence.ObjectId; }
    }

    public class StandInDVDMenu : StandInDVDObject, IDVDMenu
    {
        private readonly DVDMenuState _menu;

        public StandInDVDMenu(DVDProjectDocument document, DVDMenuState menu)
            : base(document, document.MenuId(menu))
        {
            _menu = menu;
        }

        private DVDButtonState Button(uint index)
        {
            if (index >= _menu.Buttons.Count)
                throw new ArgumentOutOfRangeException("index");
            return _menu.Buttons[(int)index];
        }

        private uint Index(uint linkUID)
        {
            int index = _menu.Buttons.FindIndex(b => b.UID == linkUID);
            return index < 0 ? uint.MaxValue : (uint)index;
        }

        public uint UID { get { return _menu.UID; } }
        public ID PageRendererId { get { return Document.PageId(_menu); } }
        public uint LinkCount { get { return (uint)_menu.Buttons.Count; } }
        public MTime Duration { get { return _menu.Duration; } }
        public bool Selected { get { return _menu.Selected; } }
        public bool IsSceneSelection { get { return _menu.IsSceneSelection; } }
        public bool IsAutoSceneLinkingMode { get { return true; } }
        public eNextPreviousButtonState NextButtonState { get { return Connection(_menu, Neighbour(1)); } }
        public eNextPreviousButtonState PreviousButtonState { get { return Connection(Neighbour(-1), _menu); } }
        public uint PageCount { get { return _menu.Pages; } }

        /// <summary>
        /// The menu beside it in the project, when both are scene selection menus.
        /// </summary>
        private DVDMenuState Neighbour(int offset)
        {
            int index = State.Menus.IndexOf(_menu) + offset;
            return index >= 0 && index < State.Menus.Count && _menu.IsSceneSelection && State.Menus[index].IsSceneSelection ? State.Menus[index] : null;
        }

        private static eNextPreviousButtonState Connection(DVDMenuState first, DVDMenuState second)
        {
            return first == null || second == null ? eNextPreviousButtonState.None
                : first.NextMenuUID == second.UID ? eNextPreviousButtonState.Active : eNextPreviousButtonState.Inactive;
        }

        public uint GetLinkUID(uint uIndex) { return Button(uIndex).UID; }
        public uint GetLinkIndex(uint linkUID) { return Index(linkUID); }
        public uint Links_GetRenderID(uint uIndex) { return (uint)Button(uIndex).RenderID; }
        public uint Link_GetTargetUID(uint uIndex) { return Button(uIndex).ChainUID; }

        public bool Links_GetPageAndButtonIndex(uint uLinkIndex, out uint uPageIndex, out uint uButtonIndex)
        {
            uPageIndex = 0;
            uButtonIndex = uLinkIndex;
            return uLinkIndex < _menu.Buttons.Count;
        }

        public bool Page_Button_IsAutoplay(uint uPageIndex, uint uButtonIndex) { Button(uButtonIndex); return false; }
        public bool Page_Button_IsDefault(uint uPageIndex, uint uButtonIndex) { Button(uButtonIndex); return uButtonIndex == 0; }
        public bool Page_Button_IsSelected(uint uPageIndex, uint uButtonIndex) { return Button(uButtonIndex).Selected; }
        public string Page_Button_GetName(uint uPageIndex, uint uButtonIndex) { return Button(uButtonIndex).Name; }
        public string Page_Button_GetTemplateName(uint uPageIndex, uint uButtonIndex) { return Button(uButtonIndex).Name; }    // no templates: a button's label is its name
        public uint Page_GetNButtons(uint uPageIndex) { return uPageIndex == 0 ? (uint)_menu.Buttons.Count : 0; }
        public uint Page_GetLinkIndex(uint uPageIndex, uint uButtonIndex) { Button(uButtonIndex); return uButtonIndex; }
        public uint Page_GetLinkUID(uint uPageIndex, uint uButtonIndex) { return Button(uButtonIndex).UID; }

        public uint Page_GetDefaultLinkUID(uint uPageIndex, bool bIncludeUnlinkedButtons)
        {
            DVDButtonState button = _menu.Buttons.FirstOrDefault(b => bIncludeUnlinkedButtons || b.ChainUID != 0);
            return button == null ? 0 : button.UID;
        }

        public bool Page_GetNonDefaultRange(uint uPageIndex, out MTime tStart, out MTime tEnd)
        {
            tStart = MTime.Zero;
            tEnd = MTime.Zero;
            return false;
        }
    }

    /// <summary>
    /// A menu's page renderer: the title of its page.
    /// </summary>
    public class StandInDVDMenuPage : StandInDVDObject
    {
        private readonly DVDMenuState _menu;

        public StandInDVDMenuPage(DVDProjectDocument document, DVDMenuState menu)
            : base(document, document.PageId(menu))
        {
            _menu = menu;
        }

        public override ObjectType ObjectType { get { return ObjectType.DVD; } }
        internal Titler Titler { get { return Document.Page(_menu); } }
    }

    public class StandInDVDProject : StandInDVDObject, IDVDProject
    {
        public StandInDVDProject(DVDProjectDocument document, ID id) : base(document, id) { }

        private const uint None = uint.MaxValue;

        private DVDMenuState MenuAt(uint index)
        {
            if (index >= State.Menus.Count)
                throw new ArgumentOutOfRangeException("index");
            return State.Menus[(int)index];
        }

        private DVDChainState ChainAt(uint index)
        {
            if (index >= State.Chains.Count)
                throw new ArgumentOutOfRangeException("index");
            return State.Chains[(int)index];
        }

        private DVDAnchorState AnchorAt(uint bucketIndex, uint index)
        {
            if (bucketIndex != 0 || index >= State.Anchors.Count)
                throw new ArgumentOutOfRangeException("index");
            return State.Anchors[(int)index];
        }

        private uint MenuIndex(DVDMenuState menu) { return menu == null ? None : (uint)State.Menus.IndexOf(menu); }

        public uint BucketCount { get { return 1; } }
        public IDVDBucket GetBucket(uint index) { return index == 0 ? Document.Bucket : null; }
        public uint GetBucketIndex(ID bucketId) { return Document.Bucket.ObjectId.Equals(bucketId) ? 0 : None; }

        public uint MenuCount { get { return (uint)State.Menus.Count; } }
        public IDVDMenu GetMenu(uint index) { return Document.Menu(MenuAt(index)); }
        public uint GetMenuIndex(ID menuId) { return MenuIndex(State.Menus.FirstOrDefault(m => Document.MenuId(m).Equals(menuId))); }

        public bool UID_IsMenuLink(uint linkUID) { return State.Button(linkUID) != null; }
        public bool UID_IsMenu(uint menuUID) { return State.Menu(menuUID) != null; }

        /// <summary>
        /// Takes a button's UID, or a menu's (then its first link index).
        /// </summary>
        public bool MenuLinkUID_GetMenuAndLinkIndex(uint linkUID, out uint menuIndex, out uint linkIndex)
        {
            DVDMenuState menu = State.MenuOf(linkUID) ?? State.Menu(linkUID);
            menuIndex = MenuIndex(menu);
            linkIndex = menu == null ? None : (uint)Math.Max(0, menu.Buttons.FindIndex(b => b.UID == linkUID));
            return menu != null;
        }

        public bool MenuRenderID_GetLink(uint uMenuIndex, uint renderID, out uint linkUID, out uint uLinkIndex)
        {
            DVDMenuState menu = uMenuIndex < State.Menus.Count ? State.Menus[(int)uMenuIndex] : null;
            int index = menu == null ? -1 : menu.Buttons.FindIndex(b => b.RenderID == renderID);
            linkUID = index < 0 ? 0 : menu.Buttons[index].UID;
            uLinkIndex = index < 0 ? None : (uint)index;
            return index >= 0;
        }

        /// <summary>
        /// The first menu is where the disc starts; another is reached through a button linked to it.
        /// </summary>
        public bool Menu_IsUnreachable(uint uMenuIndex)
        {
            DVDMenuState menu = MenuAt(uMenuIndex);
            return uMenuIndex != 0 && !State.Chains.Any(c => c.TargetMenuUID == menu.UID);
        }

        public bool Link_IsSelected(uint linkUID) { return State.Button(linkUID) != null && State.Button(linkUID).Selected; }
        public uint Link_GetRenderID(uint linkUID) { return State.Button(linkUID) == null ? linkUID : (uint)State.Button(linkUID).RenderID; }
        public string Link_GetName(uint linkUID) { return State.Button(linkUID) == null ? null : State.Button(linkUID).Name; }
        public uint Link_GetTargetUID(uint linkUID) { return State.Button(linkUID) == null ? 0 : State.Button(linkUID).ChainUID; }
        public eMenuButtonType Link_GetType(uint linkUID) { return State.Button(linkUID) == null ? eMenuButtonType.None : eMenuButtonType.Regular; }

        public uint Menu_GetMenuSequenceIndex(uint menuIndex) { MenuAt(menuIndex); return menuIndex; }
        public uint MenuSequenceCount { get { return MenuCount; } }
        public uint MenuSequence_GetFirst(uint sequenceIndex) { return sequenceIndex; }
        public uint MenuSequence_GetLast(uint sequenceIndex) { return sequenceIndex; }
        public uint MenuSequence_GetActive() { return MenuIndex(State.Menus.FirstOrDefault(m => m.Selected)); }

        public uint ProgramChainCount { get { return (uint)State.Chains.Count; } }
        public uint PGC_GetIndex(uint pgcUID) { int index = State.Chains.FindIndex(c => c.UID == pgcUID); return index < 0 ? None : (uint)index; }
        public bool UID_IsPGC(uint pgcUID) { return State.Chain(pgcUID) != null; }

        /// <summary>
        /// A chain to a menu leads to the menu's UID, one with a program to its chapter.
        /// </summary>
        public uint PGC_GetTargetUID(uint uPGCIndex)
        {
            DVDChainState chain = ChainAt(uPGCIndex);
            return chain.TargetMenuUID != 0 ? chain.TargetMenuUID : chain.StartAnchorUID;
        }

        public uint PGC_GetOriginUID(uint uPGCIndex, out uint uMenuIndex, out uint uLinkIndex)
        {
            DVDChainState chain = ChainAt(uPGCIndex);
            MenuLinkUID_GetMenuAndLinkIndex(chain.ButtonUID, out uMenuIndex, out uLinkIndex);
            return chain.ButtonUID;
        }

        public bool PGC_IsStartSelected(uint uPGCIndex) { DVDAnchorState a = State.Anchor(ChainAt(uPGCIndex).StartAnchorUID); return a != null && a.Selected; }
        public bool PGC_IsEndSelected(uint uPGCIndex) { DVDAnchorState a = State.Anchor(ChainAt(uPGCIndex).EndAnchorUID); return a != null && a.Selected; }
        public uint PGC_GetNPrograms(uint uPGCIndex) { return ChainAt(uPGCIndex).TargetMenuUID != 0 ? 0u : 1u; }
        public uint PGC_Program_GetStartUID(uint uPGCIndex, uint uPGIndex) { return ChainAt(uPGCIndex).StartAnchorUID; }
        public uint PGC_Program_GetEndUID(uint uPGCIndex, uint uPGIndex) { return ChainAt(uPGCIndex).EndAnchorUID; }

        public uint PGC_GetMenuSequenceIndex(uint pgcUID)
        {
            DVDChainState chain = State.Chain(pgcUID);
            return chain == null ? None : MenuIndex(State.MenuOf(chain.ButtonUID));
        }

        public bool Anchor_GetLinks(uint uAnchorUID, out List<uint> StartLinkUIDs, out List<uint> EndLinkUIDs)
        {
            StartLinkUIDs = State.Chains.Where(c => c.StartAnchorUID == uAnchorUID).Select(c => c.ButtonUID).ToList();
            EndLinkUIDs = State.Chains.Where(c => c.EndAnchorUID == uAnchorUID).Select(c => c.ButtonUID).ToList();
            return State.Anchor(uAnchorUID) != null;
        }

        public bool Anchor_GetProgramChains(uint uAnchorUID, out List<uint> StartProgramChainUIDs, out List<uint> EndProgramChainUIDs)
        {
            StartProgramChainUIDs = State.Chains.Where(c => c.StartAnchorUID == uAnchorUID).Select(c => c.UID).ToList();
            EndProgramChainUIDs = State.Chains.Where(c => c.EndAnchorUID == uAnchorUID).Select(c => c.UID).ToList();
            return State.Anchor(uAnchorUID) != null;
        }

        public bool Anchor_GetTopmostProgramChains(uint uAnchorUID, out List<uint> StartProgramChainUIDs, out List<uint> EndProgramChainUIDs)
        {
            return Anchor_GetProgramChains(uAnchorUID, out StartProgramChainUIDs, out EndProgramChainUIDs);
        }

        /// <summary>
        /// In time order: a chapter for each chain that starts at an anchor, a return for each one
        /// that ends there, else the anchor as a mark.
        /// </summary>
        public bool AnchorList_GetInfo(out List<IAnchorInfo> Info)
        {
            Info = new List<IAnchorInfo>();
            foreach (DVDAnchorState anchor in State.Anchors)
            {
                string label = Anchor_GetLabel(anchor.UID, true);
                List<DVDChainState> starts = State.Chains.Where(c => c.StartAnchorUID == anchor.UID).ToList();
                List<DVDChainState> ends = State.Chains.Where(c => c.EndAnchorUID == anchor.UID).ToList();
                foreach (DVDChainState chain in starts)
                    Info.Add(new AnchorInfo(eAnchorType.Chapter, anchor, label, chain, State.Button(chain.ButtonUID).Name, PGC_GetMenuSequenceIndex(chain.UID), ReturnMenuIndex(chain), starts.Count > 1));
                foreach (DVDChainState chain in ends)
                    Info.Add(new AnchorInfo(eAnchorType.Return, anchor, label, chain, State.Button(chain.ButtonUID).Name, PGC_GetMenuSequenceIndex(chain.UID), ReturnMenuIndex(chain), ends.Count > 1));
                if (starts.Count == 0 && ends.Count == 0)
                    Info.Add(new AnchorInfo(eAnchorType.Mark, anchor, label, null, string.Empty, None, None, false));
            }
            return true;
        }

        /// <summary>
        /// A program returns to the menu it was set to return to (or that holds the button it was
        /// set to), else to the menu of its button.
        /// </summary>
        private uint ReturnMenuIndex(DVDChainState chain)
        {
            DVDMenuState menu = State.Menu(chain.ReturnUID) ?? State.MenuOf(chain.ReturnUID);
            return menu == null ? PGC_GetMenuSequenceIndex(chain.UID) : MenuIndex(menu);
        }

        public List<uint> Anchor_FindPGStart(uint uAnchorUID) { return State.Chains.Where(c => c.StartAnchorUID == uAnchorUID).Select(c => c.UID).ToList(); }
        public List<uint> Anchor_FindPGEnd(uint uAnchorUID) { return State.Chains.Where(c => c.EndAnchorUID == uAnchorUID).Select(c => c.UID).ToList(); }
        public bool UID_IsAnchor(uint UID) { return State.Anchor(UID) != null; }

        public bool AnchorUID_GetBucketAndAnchorIndex(uint anchorUID, out uint bucketIndex, out uint anchorIndex)
        {
            bucketIndex = 0;
            anchorIndex = Anchor_GetIndex(0, anchorUID);
            return anchorIndex != None;
        }

        /// <summary>
        /// An anchor is labelled with its number in time order.
        /// </summary>
        public string Anchor_GetLabel(uint anchorUID, bool start)
        {
            uint index = Anchor_GetIndex(0, anchorUID);
            return index == None ? string.Empty : (index + 1).ToString();
        }

        public uint Anchor_GetTopmostMenuSequenceIndex(uint anchorUID, bool start)
        {
            DVDChainState chain = State.Chains.FirstOrDefault(c => (start ? c.StartAnchorUID : c.EndAnchorUID) == anchorUID);
            return chain == null ? None : PGC_GetMenuSequenceIndex(chain.UID);
        }

        public uint Anchor_GetCount(uint uBucketIndex) { return uBucketIndex == 0 ? (uint)State.Anchors.Count : 0; }
        public MTime Anchor_GetPosition(uint uBucketIndex, uint uIndex) { return AnchorAt(uBucketIndex, uIndex).Position; }
        public bool Anchor_IsSelected(uint uBucketIndex, uint uIndex) { return AnchorAt(uBucketIndex, uIndex).Selected; }
        public uint Anchor_GetUID(uint uBucketIndex, uint uIndex) { return AnchorAt(uBucketIndex, uIndex).UID; }
        public uint Anchor_GetIndex(uint uBucketIndex, uint uAnchorUID) { int index = State.Anchors.FindIndex(a => a.UID == uAnchorUID); return index < 0 || uBucketIndex != 0 ? None : (uint)index; }

        public ImageParameterUsageFlags[] SupportedParameterUsages { get { throw new NotSupportedException(); } }
        public ICacheRequest GetImage(ICacheDataTarget target, ImageParameters parameters, ThumbnailRequestOptions options, object state) { throw new NotSupportedException(); }

        private class AnchorInfo : IAnchorInfo
        {
            public AnchorInfo(eAnchorType type, DVDAnchorState anchor, string label, DVDChainState chain, string linkName, uint menuSequenceIndex, uint returnMenuIndex, bool multiple)
            {
                AnchorType = type;
                AnchorUID = anchor.UID;
                LinkUID = chain == null ? 0 : chain.ButtonUID;
                LinkName = linkName;
                Position = anchor.Position;
                IsSelected = anchor.Selected;
                Label = label;
                MenuSequenceIndex = menuSequenceIndex;
                MultipleMenuSequences = multiple;
                ReturnMenuIndex = returnMenuIndex;
                ReturnMenuSequenceIndex = returnMenuIndex;
            }

            public eAnchorType AnchorType { get; private set; }
            public uint AnchorUID { get; private set; }
            public uint LinkUID { get; private set; }
            public string LinkName { get; private set; }
            public MTime Position { get; private set; }
            public bool IsSelected { get; private set; }
            public string Label { get; private set; }
            public uint MenuSequenceIndex { get; private set; }
            public bool MultipleMenuSequences { get; private set; }
            public uint ReturnMenuIndex { get; private set; }
            public uint ReturnMenuSequenceIndex { get; private set; }
        }
    }

    public partial class DocumentManager
    {
        /// <summary>
        /// A new DVD project with no menus, whose movie is a new movie with the number of tracks.
        /// </summary>
        public uint NewDVDProjectDocument(uint trackCount, VideoFormat videoFormat, AudioFormat audioFormat, string tempName)
        {
            SequenceDocument movie = Add(id => new SequenceDocument(id, trackCount, videoFormat, tempName));
            return Add(id => new DVDProjectDocument(id, movie, tempName)).DocumentId;
        }

        /// <summary>
        /// A new DVD project with no menus, whose movie is a copy of the movie; uint.MaxValue when
        /// the id is no movie's.
        /// </summary>
        public uint NewDVDProjectDocument(ID sequenceId, string tempName)
        {
            ObjectIdentifier id = sequenceId as ObjectIdentifier;
            SequenceDocument source = id == null ? null : GetDocument(id.DocumentId) as SequenceDocument;
            if (source == null || !source.Sequence.ObjectId.Equals(sequenceId))
                return uint.MaxValue;
            SequenceDocument movie = NewMovie(source, tempName);
            return Add(documentId => new DVDProjectDocument(documentId, movie, tempName)).DocumentId;
        }

        /// <summary>
        /// A new movie document, a copy of the DVD project's movie; uint.MaxValue when the
        /// document is no DVD project.
        /// </summary>
        public uint CopyAsSequenceDocument(uint documentId)
        {
            DVDProjectDocument disc = GetDocument(documentId) as DVDProjectDocument;
            return disc == null ? uint.MaxValue : NewMovie(disc.Movie, disc.Name).DocumentId;
        }
    }
}
