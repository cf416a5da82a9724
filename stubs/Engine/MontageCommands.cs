// Stand-in for the native media engine, which is outside this code: the montage commands (part
// 004's IMontage...Command) on the montages of a movie (MontageClip.cs): prepare for editing, set,
// clear, mute and shift an input, set an input's filters and set the sections (a montage's
// settings change as an effect's do, EffectCommands.cs); and the opening of a document from
// its file (IOpenDocumentCommand, the title editor's Open). The title's background, look and
// stereoscopic panels run the input shift on a title's inputs too: no object of the titler is a
// montage, so there it can't be done and fails. A command may be previewed (Simulate): previews
// replace each other and are taken back by the cancel command, and the command that ends them
// starts from where they began; undo and redo put the montage back as it was.
using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands.Documents;

namespace EngineStandIn
{
    /// <summary>
    /// What the montage commands share: the montage they change, and undo by putting its state
    /// back.
    /// </summary>
    [Serializable]
    public abstract class MontageCommand : EngineCommand
    {
        private ObjectIdentifier _target;
        private MontageState _before;
        private MontageState _after;

        public static void Register()
        {
            Register(typeof(MontagePrepareForEditingCommand), typeof(MontageSetInputCommand), typeof(MontageClearInputCommand),
                typeof(MontageMuteAudioInputCommand), typeof(MontageSetFiltersInputCommand), typeof(MontageShiftInputCommand),
                typeof(MontageSetSectionsCommand), typeof(OpenDocumentCommand));
        }

        public ID TargetObjectId { set { _target = value as ObjectIdentifier; } }

        private SequenceDocument Document
        {
            get { return _target == null ? null : PublicInterface.Get<IDocumentManager>().GetDocument(_target.DocumentId) as SequenceDocument; }
        }

        protected MontageClip Clip
        {
            get { return Document == null ? null : Document.GetObject(_target) as MontageClip; }
        }

        public override CommandContext OperationContext
        {
            get { return Document == null ? CommandContext.Empty : Document.Context; }
        }

        public override bool CanDo()
        {
            MontageClip clip = Clip;
            return clip != null && CanChange(clip.SimulationBase ?? clip.State);
        }

        protected abstract bool CanChange(MontageState state);

        /// <summary>
        /// Changes the state (a copy of the montage's); false when it is left as it was.
        /// </summary>
        protected abstract bool Change(MontageState state);

        protected static MontageInput Input(MontageState state, int index)
        {
            return index >= 0 && index < state.Inputs.Count ? state.Inputs[index] : null;
        }

        /// <summary>
        /// A preview is taken back first; a preview keeps the state from before it for its
        /// cancelling.
        /// </summary>
        public override void Do()
        {
            MontageClip clip = Clip;
            MontageState start = clip.SimulationBase ?? clip.State;
            _before = start.Copy<MontageState>();
            MontageState changed = start.Copy<MontageState>();
            bool report = Change(changed) || clip.SimulationBase != null;
            clip.SimulationBase = Simulate ? _before : null;
            _after = changed.Copy<MontageState>();
            Success = true;
            if (report)
                Set(clip, changed, DocumentChangeType.Modified);
        }

        public override void Undo()
        {
            Set(Clip, _before.Copy<MontageState>(), DocumentChangeType.UndoRedo);
        }

        public override void Redo()
        {
            Set(Clip, _after.Copy<MontageState>(), DocumentChangeType.UndoRedo);
        }

        private static void Set(MontageClip clip, MontageState state, DocumentChangeType type)
        {
            clip.State = state;
            clip.Document.OnChanged(type, clip.ObjectId);
        }

        public override ICommand CancelSimulationCommand
        {
            get { return new CancelMontageSimulationCommand { Simulate = true, TargetObjectId = _target }; }
        }

        /// <summary>
        /// Takes back the preview of a montage command.
        /// </summary>
        [Serializable]
        private class CancelMontageSimulationCommand : MontageCommand, ICommand
        {
            public override Type CommandType { get { return typeof(ICommand); } }
            public override bool CanDo() { return true; }
            protected override bool CanChange(MontageState state) { return true; }
            protected override bool Change(MontageState state) { return false; }

            public override void Do()
            {
                MontageClip clip = Clip;
                Success = true;
                if (clip == null || clip.SimulationBase == null)
                    return;
                MontageState state = clip.SimulationBase;
                clip.SimulationBase = null;
                Set(clip, state, DocumentChangeType.UndoRedo);
            }
        }
    }

    /// <summary>
    /// Makes the montage ready for editing: it has an input for each of its operator's.
    /// </summary>
    [Serializable]
    public class MontagePrepareForEditingCommand : MontageCommand, IMontagePrepareForEditingCommand
    {
        public override Type CommandType { get { return typeof(IMontagePrepareForEditingCommand); } }

        protected override bool CanChange(MontageState state)
        {
            return EngineOperator.Find(state.Property.ID) != null;
        }

        protected override bool Change(MontageState state)
        {
            int count = EngineOperator.Find(state.Property.ID).InputNames.Count;
            bool changed = state.Inputs.Count != count;
            state.Inputs = state.Inputs.Take(count).ToList();
            while (state.Inputs.Count < count)
                state.Inputs.Add(new MontageInput { MarkIn = MTime.Zero, Duration = MTime.Zero });
            return changed;
        }
    }

    /// <summary>
    /// Puts a library record's media into an input, from the info's mark in for the info's length
    /// (else the part of its file the record stands for: a scene's part, or all of it). The input
    /// keeps its filters, and sounds.
    /// </summary>
    [Serializable]
    public class MontageSetInputCommand : MontageCommand, IMontageSetInputCommand
    {
        private int _input;
        private Guid _record;
        private MTime _markIn;
        private MTime _duration;

        public override Type CommandType { get { return typeof(IMontageSetInputCommand); } }
        public Int32 InputId { set { _input = value; } }

        public bool SetInsertInfo(RecordInsertInfo info)
        {
            _record = info.RecordGuid;
            _markIn = info.MarkIn;
            _duration = info.Duration;
            return true;
        }

        public bool SetInsertInfo(SceneInsertInfo info)
        {
            _record = SequenceInsertCommand.SceneOf(info.SuperRecordId, info.SubIdPath);
            _markIn = info.MarkIn;
            _duration = info.Duration;
            return true;
        }

        internal static DbFileRecord Media(Guid record)
        {
            DbRecord item = MediaInfo.RecordOf(record);
            DbFileRecord file = item == null ? null : MediaInfo.FileOf(item);
            return file != null && MediaInfo.CategoriesOf(file.AssetType) != SourceCategories.None ? file : null;
        }

        protected override bool CanChange(MontageState state)
        {
            return Input(state, _input) != null && Media(_record) != null;
        }

        protected override bool Change(MontageState state)
        {
            Fill(state.Inputs[_input], _record, _markIn, _duration);
            return true;
        }

        /// <summary>
        /// Puts the record's media into the input, from the mark in for the length where they are
        /// given; its sound is on.
        /// </summary>
        internal static void Fill(MontageInput input, Guid record, MTime markIn, MTime duration)
        {
            DbFileRecord file = Media(record);
            SourceCategories categories = MediaInfo.CategoriesOf(file.AssetType);
            input.MediaGuid = file.Guid;
            input.Name = file.DisplayName;
            input.Categories = categories;
            input.Type = MediaInfo.ClipTypeOf(categories);
            MTime clipIn, clipOut;
            MediaInfo.ClipInOut(MediaInfo.RecordOf(record), categories, out clipIn, out clipOut);
            input.MarkIn = markIn.IsAssigned ? markIn : clipIn;
            input.Duration = duration.IsAssigned ? duration : clipOut - input.MarkIn;
            input.Mute = false;
        }
    }

    /// <summary>
    /// Empties an input: it holds no media and no filters.
    /// </summary>
    [Serializable]
    public class MontageClearInputCommand : MontageCommand, IMontageClearInputCommand
    {
        private int _input;

        public override Type CommandType { get { return typeof(IMontageClearInputCommand); } }
        public Int32 InputId { set { _input = value; } }

        protected override bool CanChange(MontageState state)
        {
            return Input(state, _input) != null && Input(state, _input).MediaGuid != Guid.Empty;
        }

        protected override bool Change(MontageState state)
        {
            state.Inputs[_input] = new MontageInput { MarkIn = MTime.Zero, Duration = MTime.Zero };
            return true;
        }
    }

    /// <summary>
    /// Mutes an input's sound, or lets it sound again.
    /// </summary>
    [Serializable]
    public class MontageMuteAudioInputCommand : MontageCommand, IMontageMuteAudioInputCommand
    {
        private int _input;
        private bool _mute;

        public override Type CommandType { get { return typeof(IMontageMuteAudioInputCommand); } }
        public Int32 InputId { set { _input = value; } }
        public bool Mute { set { _mute = value; } }

        protected override bool CanChange(MontageState state)
        {
            return Input(state, _input) != null;
        }

        protected override bool Change(MontageState state)
        {
            bool changed = state.Inputs[_input].Mute != _mute;
            state.Inputs[_input].Mute = _mute;
            return changed;
        }
    }

    /// <summary>
    /// Gives an input the filters (their settings) of the list, in its order; settings of an
    /// operator the engine does not know are left out.
    /// </summary>
    [Serializable]
    public class MontageSetFiltersInputCommand : MontageCommand, IMontageSetFiltersInputCommand
    {
        private int _input;
        private List<EffectProperty> _filters = new List<EffectProperty>();

        public override Type CommandType { get { return typeof(IMontageSetFiltersInputCommand); } }
        public Int32 InputId { set { _input = value; } }

        public IList<IOperatorProperty> FilterProperties
        {
            set
            {
                _filters = (value ?? new List<IOperatorProperty>())
                    .Select(p => EngineOperator.Find(p.ID) == null ? null : EffectProperty.Of(p))
                    .Where(p => p != null).ToList();
            }
        }

        protected override bool CanChange(MontageState state)
        {
            return Input(state, _input) != null;
        }

        protected override bool Change(MontageState state)
        {
            state.Inputs[_input].Filters = _filters.Select(f => f.Copy()).ToList();
            return true;
        }
    }

    /// <summary>
    /// Sets where an input begins in its media: the time given, within the media.
    /// </summary>
    [Serializable]
    public class MontageShiftInputCommand : MontageCommand, IMontageShiftInputCommand
    {
        private int _input;
        private MTime _start;

        public override Type CommandType { get { return typeof(IMontageShiftInputCommand); } }
        public Int32 InputId { set { _input = value; } }
        public MTime TimeShift { set { _start = value; } }

        protected override bool CanChange(MontageState state)
        {
            MontageInput input = Input(state, _input);
            return input != null && input.MediaGuid != Guid.Empty && _start.IsAssigned && _start >= 0
                && (!input.Duration.IsAssigned || input.Duration.IsInfinity || _start < input.MarkIn + input.Duration);
        }

        protected override bool Change(MontageState state)
        {
            MontageInput input = state.Inputs[_input];
            if (input.Duration.IsAssigned && !input.Duration.IsInfinity)
                input.Duration = input.MarkIn + input.Duration - _start;
            bool changed = input.MarkIn != _start;
            input.MarkIn = _start;
            return changed;
        }
    }

    /// <summary>
    /// Sets the inner bounds of the montage's sections: times from the mark in, in order, within
    /// the stretch from the mark in to the mark out.
    /// </summary>
    [Serializable]
    public class MontageSetSectionsCommand : MontageCommand, IMontageSetSectionsCommand
    {
        private double[] _times;
        private MTime _markIn;
        private MTime _markOut;

        public override Type CommandType { get { return typeof(IMontageSetSectionsCommand); } }
        public MTime[] Times { set { _times = value == null ? null : value.Select(t => (double)t).ToArray(); } }
        public MTime MarkIn { set { _markIn = value; } }
        public MTime MarkOut { set { _markOut = value; } }

        protected override bool CanChange(MontageState state)
        {
            double length = _markIn.IsAssigned && _markOut.IsAssigned ? (double)(_markOut - _markIn) : double.NaN;
            return _times != null && _times.Length > 0 && _times.All(t => t >= 0 && t <= length)
                && _times.Zip(_times.Skip(1), (a, b) => a <= b).All(ordered => ordered);
        }

        protected override bool Change(MontageState state)
        {
            bool changed = state.Sections == null || !state.Sections.SequenceEqual(_times);
            state.Sections = (double[])_times.Clone();
            return changed;
        }
    }

    /// <summary>
    /// Opens a document from its file: the document manager opens the files that it reads
    /// (DocumentFiles.cs), and the command's info names the new document. Undo leaves the
    /// document open: whoever opened it closes it.
    /// </summary>
    [Serializable]
    public class OpenDocumentCommand : DocumentCommand, IOpenDocumentCommand, INewDocumentCommandInfo
    {
        private string _filePath;

        public override Type CommandType { get { return typeof(IOpenDocumentCommand); } }
        public string FilePath { set { _filePath = value; } }
        public uint DocumentId { get; private set; }

        public override bool CanDo()
        {
            return Documents != null && !string.IsNullOrEmpty(_filePath);
        }

        public override void Do()
        {
            DocumentId = CanDo() ? Documents.OpenDocument(_filePath, false) : uint.MaxValue;
            Success = DocumentId != uint.MaxValue;
        }

        public override void Undo() { }
        public override void Redo() { }
    }
}
