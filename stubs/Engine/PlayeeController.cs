// Stand-in for the native media engine, which is outside this code: its playee controller, which
// makes the playable views of the objects of a document (what a player plays, PlayerController.cs)
// and of the inputs of an effect (the montage drop zones' pictures). Playees are rendered by the
// engine: a playee of an object answers its length and format from the object, and renders
// nothing; the stand-in makes no playees of an effect's inputs, so a drop zone shows no picture.
using System;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class PlayeeController : IPlayeeController
    {
        public string Description
        {
            get { return "PlayeeController"; }
        }

        public IPlayee CreateEWPInputPlayee(ID ewpID, ID clipID)
        {
            return null;
        }

        /// <summary>
        /// The playee of an object of an open document (a disc's project plays as a disc); null
        /// when no open document holds it.
        /// </summary>
        public IPlayee CreatePlayee(ID id)
        {
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            IDocument document = documents == null ? null : documents.GetDocument(id);
            IObjectSnapshot obj = document == null ? null : document.GetObject(id);
            return obj == null ? null : obj is StandInDVDProject ? new DVDPlayee(obj) : new Playee(obj);
        }

        public bool CanCreatePlayee(ID id) { return CreatePlayee(id) != null; }

        public IPlayee CreatePlayee(string fileName) { throw new NotSupportedException(); }
        public IPlayee CreatePlayee(Guid guidDB) { throw new NotSupportedException(); }
    }

    /// <summary>
    /// An object as a player plays it: from its start to its end (a title's duration, a clip's or
    /// movie's length), in its format.
    /// </summary>
    public class Playee : IPlayee
    {
        private readonly IObjectSnapshot _object;

        public Playee(IObjectSnapshot obj)
        {
            _object = obj;
        }

        public bool IsNullPlayee { get { return false; } }
        public MTime Start { get { return MTime.Zero; } }

        public MTime End
        {
            get
            {
                Titler title = Titles.Of(_object.ObjectId);
                IBaseClip clip = _object.As<IBaseClip>();
                return title != null ? new MTime(title.GetSceneDuration()) : clip != null ? clip.ClipDuration : MTime.Zero;
            }
        }

        public SourceCategories Categories
        {
            get { return _object.Is<ICategories>() ? _object.As<ICategories>().Categories : SourceCategories.None; }
        }

        public Routings GetRoutings(SourceCategories categories)
        {
            return _object.Is<IRouting>() ? _object.As<IRouting>().GetRoutings(categories) : Routings.None;
        }

        /// <summary>
        /// A title shows in the format it was prepared for, a disc in its movie's.
        /// </summary>
        public bool GetVideoSourceInfo(MTime position, out VideoSourceInfo info)
        {
            Titler title = Titles.Of(_object.ObjectId);
            IDVDProject disc = _object.As<IDVDProject>();
            IObjectSnapshot source = disc != null ? disc.GetBucket(0).GetSequence() : _object;
            info = new VideoSourceInfo { VideoFormat = title == null ? new VideoFormat() : title.SceneFormat, FrameStart = MTime.Zero };
            return title != null || (source.Is<IResolution>() && source.As<IResolution>().GetVideoSourceInfo(position, out info));
        }

        public bool GetAudioSourceInfo(MTime position, out AudioSourceInfo info)
        {
            info = new AudioSourceInfo();
            return _object.Is<IResolution>() && _object.As<IResolution>().GetAudioSourceInfo(position, out info);
        }

        public bool SetBoundaryMode(PlayeeBoundaryMode mode) { return true; }
        public bool SetPreviewAdjustMode(bool active) { return true; }
        public bool Has3DContent() { return false; }
    }

    /// <summary>
    /// A disc's project as a player plays it: its menus, one of them selected.
    /// </summary>
    public class DVDPlayee : Playee, IDVDPlayee
    {
        public DVDPlayee(IObjectSnapshot project) : base(project) { }

        public IMGMode RenderMode { get; set; }
        public int SelectedMenu { get; private set; }

        public bool SetSelectedMenu(int ID)
        {
            SelectedMenu = ID;
            return true;
        }
    }
}
