// Stand-in for the native media engine, which is outside this code: its commands that edit a smart
// collection document (part 004's smart command interfaces), its clips, theme and the theme's
// settings. Each takes the document's state before and after its edit, so that undo and redo put
// that state back.
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands.Smart;

namespace EngineStandIn
{
    [Serializable]
    public abstract class SmartEditCommand : EngineCommand, ISmartEditCommand
    {
        private ObjectIdentifier _collection;
        private SmartState _before;
        private SmartState _after;

        public static void Register()
        {
            Register(typeof(SmartInsertCommand), typeof(SmartDeleteCommand), typeof(SmartMoveCommand),
                typeof(SmartSelectThemeCommand), typeof(SmartSetVideoSettingsCommand), typeof(SmartClearContentCommand),
                typeof(SmartInterpolationCommand), typeof(SmartParameterCommand));
        }

        public override CommandContext OperationContext
        {
            get { return Document == null ? CommandContext.Empty : Document.Context; }
        }

        /// <summary>
        /// The collection edited: the document's root collection or one of its sub-collections.
        /// </summary>
        public bool SetSmartCollection(ID id)
        {
            _collection = id as ObjectIdentifier;
            return Document != null && Document.GetObject(id) is SmartCollection;
        }

        private SmartCollectionDocument Document
        {
            get
            {
                return _collection == null ? null
                    : PublicInterface.Get<IDocumentManager>().GetDocument(_collection.DocumentId) as SmartCollectionDocument;
            }
        }

        /// <summary>
        /// The index of the edited sub-collection in the document; -1 for the root collection.
        /// </summary>
        protected int ListIndex(SmartCollectionDocument document)
        {
            return document.Lists.Select(l => l.ObjectId).ToList().IndexOf(_collection);
        }

        public override bool CanDo()
        {
            return Document != null && Document.GetObject(_collection) is SmartCollection;
        }

        public override void Do()
        {
            SmartCollectionDocument document = Document;
            _before = document.TakeState();
            SmartState state = document.TakeState();
            Success = Edit(document, state);
            if (Success)
            {
                _after = state;
                document.SetState(state);
            }
        }

        public override void Undo()
        {
            Document.SetState(_before);
        }

        public override void Redo()
        {
            Document.SetState(_after);
        }

        /// <summary>
        /// Makes the edit on the state; false when there is nothing to do.
        /// </summary>
        protected abstract bool Edit(SmartCollectionDocument document, SmartState state);
    }

    /// <summary>
    /// Inserts clips of asset DB records, of scenes of records, or copies of clips of other
    /// documents at InsertIndex (at the end when past it), in the order given.
    /// </summary>
    [Serializable]
    public class SmartInsertCommand : SmartEditCommand, ISmartInsertCommand
    {
        private RecordInsertInfo[] _insertInfos = new RecordInsertInfo[0];
        private IDInsertInfo[] _idInsertInfos = new IDInsertInfo[0];
        private SceneInsertInfo[] _sceneInsertInfos = new SceneInsertInfo[0];
        private uint _insertIndex;

        public override Type CommandType { get { return typeof(ISmartInsertCommand); } }
        public RecordInsertInfo[] InsertInfos { set { _insertInfos = value; } }
        public IDInsertInfo[] IDInsertInfos { set { _idInsertInfos = value; } }
        public SceneInsertInfo[] SceneInsertInfos { set { _sceneInsertInfos = value; } }
        public uint InsertIndex { set { _insertIndex = value; } }

        protected override bool Edit(SmartCollectionDocument document, SmartState state)
        {
            int listIndex = ListIndex(document);
            if (listIndex < 0)
                return false;
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            List<ClipState> clips = new List<ClipState>();
            foreach (RecordInsertInfo info in _insertInfos)
            {
                IDbObject dbObject = query.GetDbObject(info.RecordGuid);
                if (dbObject != null)
                    clips.Add(document.NewClip(dbObject.Record, null, info.MarkIn, info.Duration));
            }
            foreach (SceneInsertInfo info in _sceneInsertInfos)
            {
                IDbObject dbObject = query.GetDbObject(info.SuperRecordId);
                if (dbObject != null)
                    clips.Add(document.NewClip(dbObject.Record, info.SubIdPath, info.MarkIn, info.Duration));
            }
            foreach (IDInsertInfo info in _idInsertInfos)
            {
                ObjectIdentifier id = info.ObjectId as ObjectIdentifier;
                SmartCollectionDocument source = id == null ? null
                    : PublicInterface.Get<IDocumentManager>().GetDocument(id.DocumentId) as SmartCollectionDocument;
                SmartClip clip = source == null ? null : source.GetObject(id) as SmartClip;
                if (clip != null)
                {
                    ClipState copy = document.NewClip(clip.State);
                    if (info.MarkIn.IsAssigned)
                        copy.ClipIn = info.MarkIn.Seconds;
                    if (info.Duration.IsAssigned)
                        copy.Duration = info.Duration.Seconds;
                    clips.Add(copy);
                }
            }
            clips.RemoveAll(c => c == null);
            List<ClipState> target = state.Lists[listIndex];
            target.InsertRange((int)Math.Min(_insertIndex, (uint)target.Count), clips);
            return clips.Count > 0;
        }
    }

    /// <summary>
    /// Removes the clips at the indices; indices past the end are left out.
    /// </summary>
    [Serializable]
    public class SmartDeleteCommand : SmartEditCommand, ISmartDeleteCommand
    {
        private uint[] _objectIndices = new uint[0];

        public override Type CommandType { get { return typeof(ISmartDeleteCommand); } }
        public uint[] ObjectIndices { set { _objectIndices = value; } }

        protected override bool Edit(SmartCollectionDocument document, SmartState state)
        {
            int listIndex = ListIndex(document);
            if (listIndex < 0)
                return false;
            List<ClipState> clips = state.Lists[listIndex];
            int before = clips.Count;
            foreach (uint index in _objectIndices.Distinct().Where(i => i < clips.Count).OrderByDescending(i => i))
                clips.RemoveAt((int)index);
            return clips.Count < before;
        }
    }

    /// <summary>
    /// Moves the clips at the indices, in their order in the collection, to the place
    /// PositionShift from the first index: before the clip that is there now.
    /// </summary>
    [Serializable]
    public class SmartMoveCommand : SmartEditCommand, ISmartMoveCommand
    {
        private uint[] _objectIndices = new uint[0];
        private int _positionShift;

        public override Type CommandType { get { return typeof(ISmartMoveCommand); } }
        public uint[] ObjectIndices { set { _objectIndices = value; } }
        public int PositionShift { set { _positionShift = value; } }

        protected override bool Edit(SmartCollectionDocument document, SmartState state)
        {
            int listIndex = ListIndex(document);
            if (listIndex < 0 || _objectIndices.Length == 0)
                return false;
            List<ClipState> clips = state.Lists[listIndex];
            List<int> moved = _objectIndices.Distinct().Where(i => i < clips.Count).Select(i => (int)i).OrderBy(i => i).ToList();
            int target = Math.Max(0, Math.Min((int)_objectIndices[0] + _positionShift, clips.Count));
            List<ClipState> movedClips = moved.Select(i => clips[i]).ToList();
            int place = target - moved.Count(i => i < target);
            List<ClipState> rest = clips.Where((c, i) => !moved.Contains(i)).ToList();
            rest.InsertRange(place, movedClips);
            bool changed = !rest.SequenceEqual(clips);
            state.Lists[listIndex] = rest;
            return changed;
        }
    }

    [Serializable]
    public class SmartSelectThemeCommand : SmartEditCommand, ISmartSelectThemeCommand
    {
        private OperatorId _theme;

        public override Type CommandType { get { return typeof(ISmartSelectThemeCommand); } }
        public OperatorId Theme { set { _theme = value; } }

        /// <summary>
        /// The stand-in's themes share no settings: each starts from its own.
        /// </summary>
        public bool ApplyGlobalParameters { set { } }

        protected override bool Edit(SmartCollectionDocument document, SmartState state)
        {
            state.Theme = _theme;
            state.Parameters = TransformerService.ThemeSettings(_theme);
            return true;
        }
    }

    [Serializable]
    public class SmartSetVideoSettingsCommand : SmartEditCommand, ISmartSetVideoSettingsCommand
    {
        private VideoFormat _settings;

        public override Type CommandType { get { return typeof(ISmartSetVideoSettingsCommand); } }
        public VideoFormat Settings { set { _settings = value; } }

        protected override bool Edit(SmartCollectionDocument document, SmartState state)
        {
            state.VideoSettings = _settings;
            return true;
        }
    }

    /// <summary>
    /// Empties every sub-collection; with ResetSettings the video settings and the theme's too.
    /// </summary>
    [Serializable]
    public class SmartClearContentCommand : SmartEditCommand, ISmartClearContentCommand
    {
        private bool _resetSettings;

        public override Type CommandType { get { return typeof(ISmartClearContentCommand); } }
        public bool ResetSettings { set { _resetSettings = value; } }

        protected override bool Edit(SmartCollectionDocument document, SmartState state)
        {
            state.Lists = state.Lists.Select(l => new List<ClipState>()).ToList();
            if (_resetSettings)
            {
                state.VideoSettings = default(VideoFormat);
                state.Parameters = TransformerService.ThemeSettings(state.Theme);
            }
            return true;
        }
    }

    /// <summary>
    /// What the edits of the theme's settings share: the settings the document holds (the
    /// theme's own when it holds none), and each parameter edited.
    /// </summary>
    [Serializable]
    public abstract class SmartSettingsCommand : SmartEditCommand
    {
        private MTime _duration = MTime.Unassigned;

        public MTime EffectDuration { set { _duration = value; } }

        protected abstract IEnumerable<int> ParameterIds { get; }
        protected abstract bool Edit(EffectParameter parameter, int index);

        protected override bool Edit(SmartCollectionDocument document, SmartState state)
        {
            EffectProperty settings = state.Parameters ?? TransformerService.ThemeSettings(state.Theme);
            List<int> ids = ParameterIds.ToList();
            if (settings == null || ids.Count == 0 || ids.Any(id => settings.Find(id) == null))
                return false;
            bool edited = true;
            for (int i = 0; i < ids.Count; ++i)
                edited &= Edit(settings.Find(ids[i]), i);
            if (_duration.IsAssigned)
                settings.Duration = _duration;
            state.Parameters = settings;
            return edited;
        }
    }

    [Serializable]
    public class SmartInterpolationCommand : SmartSettingsCommand, ISmartInterpolationCommand
    {
        private OperatorInterpolationAction[] _actions = new OperatorInterpolationAction[0];

        public override Type CommandType { get { return typeof(ISmartInterpolationCommand); } }

        public bool SetActions(OperatorInterpolationAction[] actions)
        {
            _actions = actions ?? new OperatorInterpolationAction[0];
            return _actions.Length > 0;
        }

        protected override IEnumerable<int> ParameterIds { get { return _actions.Select(a => a.ParameterID); } }
        protected override bool Edit(EffectParameter parameter, int index) { return parameter.Apply(_actions[index]); }
    }

    [Serializable]
    public class SmartParameterCommand : SmartSettingsCommand, ISmartParameterCommand
    {
        private OperatorParameterAction _action;
        private int[] _ids = new int[0];

        public override Type CommandType { get { return typeof(ISmartParameterCommand); } }
        public bool SetAction(OperatorParameterAction action) { _action = action; return action != OperatorParameterAction.none; }
        public bool SetParameterIDs(int[] IDs) { _ids = IDs ?? new int[0]; return _ids.Length > 0; }
        public bool SetPosition(MTime pos) { return pos.IsAssigned; }

        protected override IEnumerable<int> ParameterIds { get { return _ids; } }
        protected override bool Edit(EffectParameter parameter, int index) { return parameter.Apply(_action); }
    }
}
