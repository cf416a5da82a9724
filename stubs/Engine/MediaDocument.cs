// Stand-in for the native media engine, which is outside this code: the document of a library item
// (a video, audio or picture record) that its document manager opens from the record
// (DocumentManager.cs) for the media editor, and its root object, the record's media as a source.
// The document keeps in memory the part of the media the source plays (clip in/out), its volume,
// its scenes, and its effects, corrections and markers (SourceEffects.cs); the source commands
// (EffectCommands.cs) and the scene commands here (part 004's IAddClipSceneCommand,
// IDeleteClipScenesCommand, IMoveClipSceneCommand, IHideClipSceneCommand,
// IToggleHiddenClipScenesCommand, IRehideClipScenesCommand) set them, a change is reported to
// Changed and to the next Refresh, and undo puts the state back. The document manager saves the state under a record
// of the media file (DocumentManager.SaveVariation), and the record opens with the state it
// saved last. It decodes no media (as the media manager,
// MediaManager.cs): the media's length and frame length are the record's (a picture's length is
// endless), each file has one stream of each of its kinds, and it gives no frames or effects and
// detects no scenes; its sound's format and samples are those a PCM WAV file holds
// (MediaInfo.WavInfo, MediaInfo.Wav). What the media editor asks of a timeline clip as a source
// (StandInClip, SequenceDocument.cs) is answered here too (MediaInfo).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    /// <summary>
    /// What a library item's source holds, as the document keeps it and the commands carry it
    /// (the command sequence keeps commands serialized).
    /// </summary>
    [Serializable]
    public class MediaState
    {
        [Serializable]
        public class Scene
        {
            public MTime Start;
            public bool Hidden;
        }

        public MTime ClipIn;
        public MTime ClipOut;
        public double Volume = 1.0;
        public Routings VideoRouting;   // the stream played (None: the first)
        public Routings AudioRouting;
        public List<Scene> Scenes = new List<Scene>();
        public bool HiddenScenesEnabled = true;
        public SourceExtras Extras = new SourceExtras();
        public uint LastNumber = 1;     // of the source's effects (the source is number 1)

        internal MediaState Copy()
        {
            MediaState copy = (MediaState)MemberwiseClone();
            copy.Scenes = Scenes.Select(b => new Scene { Start = b.Start, Hidden = b.Hidden }).ToList();
            copy.Extras = Parts.Copy(Extras);
            return copy;
        }
    }

    public class MediaDocument : EngineDocument
    {
        /// <summary>
        /// The source holds the state saved under the record; without one, it plays the part of
        /// its file's media that the record stands for (a scene's part of its video, else all).
        /// </summary>
        public MediaDocument(uint documentId, DbRecord record, SourceCategories categories, MediaState saved)
            : base(documentId)
        {
            Record = record;
            Categories = categories;
            RootObject = new MediaSource(this, new ObjectIdentifier(documentId, 1));
            MTime clipIn, clipOut;
            MediaInfo.ClipInOut(record, categories, out clipIn, out clipOut);
            State = saved ?? new MediaState { ClipIn = clipIn, ClipOut = clipOut };
        }

        /// <summary>
        /// The end of the media: its file's.
        /// </summary>
        internal MTime MediaEnd { get { return MediaInfo.MediaEnd(MediaInfo.FileOf(Record), Categories); } }

        internal DbRecord Record { get; private set; }
        internal SourceCategories Categories { get; private set; }
        internal MediaState State { get; private set; }

        public override string Name { get { return Record.DisplayName; } }
        public override string FileName { get { return MediaInfo.FileOf(Record)?.FullPath; } }

        /// <summary>
        /// The source plays its record's media from clip in to clip out.
        /// </summary>
        protected override IEnumerable<UsedMedia.Range> UsedRanges()
        {
            return new[] { new UsedMedia.Range { Record = Record.Guid, In = State.ClipIn, Out = State.ClipOut } };
        }

        /// <summary>
        /// The id of a new document of the video, audio or picture record (or of a sub-record of
        /// one); uint.MaxValue for other records.
        /// </summary>
        internal static uint Open(Guid dbRecord)
        {
            DbRecord record = MediaInfo.RecordOf(dbRecord);
            DbFileRecord file = record == null ? null : MediaInfo.FileOf(record);
            SourceCategories categories = file == null ? SourceCategories.None : MediaInfo.CategoriesOf(file.AssetType);
            if (categories == SourceCategories.None)
                return uint.MaxValue;
            return DocumentManager.Add(id => new MediaDocument(id, record, categories, DocumentManager.SavedState<MediaState>(dbRecord))).DocumentId;
        }

        /// <summary>
        /// Whether the record is of the document's media file: the file, or a sub-record of it.
        /// </summary>
        internal bool IsOfFile(Guid dbRecord)
        {
            DbRecord record = MediaInfo.RecordOf(dbRecord);
            DbFileRecord file = record == null ? null : MediaInfo.FileOf(record);
            return file != null && file.Guid == MediaInfo.FileOf(Record).Guid;
        }

        /// <summary>
        /// Makes the source hold the state, and reports it changed.
        /// </summary>
        public void SetState(MediaState state)
        {
            List<ObjectChangedInfo> changes = new List<ObjectChangedInfo> { Change(RootObjectId, ObjectChangeType.Modified) };
            changes.AddRange(state.Extras.ChangedSince(RootObjectId, State.Extras).Select(id => Change(id, ObjectChangeType.Modified)));
            Report(DocumentChangeType.Modified, changes, () => State = state);
        }

        /// <summary>
        /// The source; one of its effect lists or effects.
        /// </summary>
        public override IObjectSnapshot GetObject(ID objectId)
        {
            ObjectIdentifier id = objectId as ObjectIdentifier;
            uint part = id == null || id.DocumentId != DocumentId ? 0 : Parts.PartOf(id);
            EffectList list = part == 0 || part == Parts.Effect ? null : State.Extras.List(part);
            EffectState effect = part == Parts.Effect ? State.Extras.AllEffects.FirstOrDefault(e => e.Number == id.Number) : null;
            return list != null ? new StandInEffects(id, list) : effect != null ? new StandInEffect(DocumentId, effect) : base.GetObject(objectId);
        }
    }

    /// <summary>
    /// The record's media as a source, the root object of its document.
    /// </summary>
    public class MediaSource : EngineObject<MediaDocument>, ISource, IBaseClip, IMediaExtern, ISceneList, ICorrections, IImageSource
    {
        public MediaSource(MediaDocument document, ID id)
            : base(document, id)
        {
        }

        protected override SourceExtras Extras { get { return Document.State.Extras; } }

        /// <summary>
        /// A clip of the record's kind of media.
        /// </summary>
        public override ObjectType ObjectType
        {
            get { return MediaInfo.ClipTypeOf(Categories); }
        }

        public override string Name { get { return Document.Name; } }
        public MTime ClipIn { get { return Document.State.ClipIn; } }
        public MTime ClipOut { get { return Document.State.ClipOut; } }
        public MTime ClipDuration { get { return ClipOut - ClipIn; } }
        public double Volume { get { return Document.State.Volume; } }
        public SourceCategories Categories { get { return Document.Categories; } }
        public Guid MediaGuid { get { return Document.Record.Guid; } }

        public IMediaObject GetMediaObject(SourceCategories category) { return MediaInfo.MediaObject(MediaGuid, category); }
        public Routings GetAllowedRoutings(SourceCategories categories) { return MediaInfo.Routing(Categories, categories); }
        public Routings GetRoutings(SourceCategories categories) { return SourceSetRoutingCommand.Routing(Categories, categories, Document.State.VideoRouting, Document.State.AudioRouting); }
        public bool GetVideoSourceInfo(MTime position, out VideoSourceInfo info) { return MediaInfo.VideoInfo(Document.Record, Categories, out info); }
        public bool GetAudioSourceInfo(MTime position, out AudioSourceInfo info) { return MediaInfo.AudioInfo(out info); }
        public MTime GetMediaStart() { return MTime.Zero; }
        public MTime GetMediaEnd() { return Document.MediaEnd; }
        public bool GetWavInfo(double SamplesPerSec, out Wavform WavInfo) { return MediaInfo.WavInfo(MediaGuid, SamplesPerSec, out WavInfo); }
        public ICacheRequest GetWav(ICacheDataTarget target, Wavform WavInfo, ThumbnailRequestOptions options, object state) { return MediaInfo.Wav(MediaGuid, target, WavInfo, state); }
        public ICacheRequest GetImage(ICacheDataTarget target, ImageParameters parameters, ThumbnailRequestOptions options, object state) { return MediaInfo.Image(MediaGuid, target, parameters, options, state); }
        public IEffectCollection SourceEffects { get { return List(Parts.SourceEffects); } }
        public IEffectCollection Corrections { get { return List(Parts.Corrections); } }
        public IEffectCollection PropertyOverrides { get { return List(Parts.Overrides); } }
        public IClipboardObject CorrectionsClipboard { get { return EngineStandIn.EffectsClipboard.Copy(Extras.Corrections); } }
        public IClipboardObject EffectsClipboard { get { return EngineStandIn.EffectsClipboard.Copy(Extras.SourceEffects); } }
        public bool HasCorrection { get { return Extras.Corrections.Items.Count > 0; } }
        public bool HasPropertyOverride { get { return Extras.Overrides.Items.Count > 0; } }

        private IEffectCollection List(uint part)
        {
            return new StandInEffects(Parts.Of(ObjectId, part), Extras.List(part));
        }

        /// <summary>
        /// The scenes' boundaries in the media, in their order (copies: the list is the reader's).
        /// </summary>
        public IList<SceneBoundary> Scenes { get { return Document.State.Scenes.Select(b => new SceneBoundary { SceneStart = b.Start, IsHidden = b.Hidden }).ToList(); } }
        public bool HiddenScenesEnabled { get { return Document.State.HiddenScenesEnabled; } }

        public bool GetLinearRange(out MTime inTime, out MTime outTime) { throw new NotSupportedException(); }
        public IMediaObject GetMediaObject(SourceCategories category, uint stream) { throw new NotSupportedException(); }
        public IMediaObject GetMediaObject(SourceCategories category, uint stream, uint index) { throw new NotSupportedException(); }
        public ImageParameterUsageFlags[] SupportedParameterUsages { get { return MediaInfo.ImageUsages; } }
    }

    /// <summary>
    /// What a source of a library record's media answers, without decoding it: a library item's
    /// source, and a timeline clip of the record.
    /// </summary>
    internal static class MediaInfo
    {
        /// <summary>
        /// The file record of a record: itself, or the file that a sub-record is part of.
        /// </summary>
        internal static DbFileRecord FileOf(DbRecord record)
        {
            DbSubRecord sub = record as DbSubRecord;
            return (sub != null ? sub.SuperRecord : record) as DbFileRecord;
        }

        /// <summary>
        /// The kind of clip of media of these kinds: a still picture, a sound or a video.
        /// </summary>
        internal static ObjectType ClipTypeOf(SourceCategories categories)
        {
            return categories == SourceCategories.Video ? ObjectType.Still : categories == SourceCategories.Audio ? ObjectType.Audio_Clip : ObjectType.AV_Clip;
        }

        /// <summary>
        /// The kinds of media of an asset type: a picture is video, a video has sound too; None
        /// for records that are no media.
        /// </summary>
        internal static SourceCategories CategoriesOf(uint assetType)
        {
            string typeName = PublicInterface.Get<IAssetTypeRegistry>().GetTypeNameById(assetType);
            return typeName == "Audio" ? SourceCategories.Audio : typeName == "Picture" ? SourceCategories.Video
                : typeName == "Video" ? SourceCategories.AV : SourceCategories.None;
        }

        /// <summary>
        /// The end of the media: the record's length; a picture (video without sound) lasts for
        /// ever.
        /// </summary>
        internal static MTime MediaEnd(DbRecord record, SourceCategories categories)
        {
            return categories == SourceCategories.Video ? MTime.PInfinity : record == null ? MTime.Unassigned : record.Duration;
        }

        /// <summary>
        /// The part of its file's media that the record stands for: a scene's part of its video,
        /// all of it for another record.
        /// </summary>
        internal static void ClipInOut(DbRecord record, SourceCategories categories, out MTime clipIn, out MTime clipOut)
        {
            if (!(record is DbSubRecord && PublicInterface.Get<IAssetDbQuery>().GetRecordClipInOut(record.Guid, out clipIn, out clipOut)))
            {
                clipIn = MTime.Zero;
                clipOut = MediaEnd(FileOf(record), categories);
            }
        }

        /// <summary>
        /// The picture of the library's record of the guid, of the size asked for (0: the picture's
        /// own), as the record's thumbnail; null when the library doesn't hold the record.
        /// </summary>
        internal static ICacheRequest Image(Guid dbRecord, ICacheDataTarget target, ImageParameters parameters, ThumbnailRequestOptions options, object state)
        {
            IDbObject item = PublicInterface.Get<IAssetDbQuery>().GetDbObject(dbRecord);
            return item == null ? null : item.GetImage(target, parameters, options, state);
        }

        internal static readonly ImageParameterUsageFlags[] ImageUsages = { ImageParameterUsageFlags.Width, ImageParameterUsageFlags.Height, ImageParameterUsageFlags.DontKeepAspect };

        /// <summary>
        /// The library's record of the guid; null when it holds none.
        /// </summary>
        internal static DbRecord RecordOf(Guid dbRecord)
        {
            IDbObject item = PublicInterface.Get<IAssetDbQuery>().GetDbObject(dbRecord);
            return item == null ? null : item.Record;
        }

        internal static IMediaObject MediaObject(Guid dbRecord, SourceCategories category)
        {
            DbRecord record = RecordOf(dbRecord);
            DbFileRecord file = record == null ? null : FileOf(record);
            return file == null ? null : PublicInterface.Get<IMediaManager>().GetMediaObject(file.FullPath, category);
        }

        /// <summary>
        /// A file has one stream of each of its kinds: the first.
        /// </summary>
        internal static Routings Routing(SourceCategories has, SourceCategories category)
        {
            return (has & category) == category && category != SourceCategories.None ? Routings.Channel0 : Routings.None;
        }

        /// <summary>
        /// The video's frame length is the record's; its size is not known.
        /// </summary>
        internal static bool VideoInfo(DbRecord record, SourceCategories categories, out VideoSourceInfo info)
        {
            info = new VideoSourceInfo
            {
                VideoFormat = new VideoFormat { FrameLength = record == null ? MTime.Unassigned : record.FrameLength, PixelX = 0, PixelY = 0, PixelAspect = 1.0, InterlacedType = InterlacedType.Progressive, StereoscopicType = StereoscopicType.None },
                FrameStart = MTime.Zero,
            };
            return record != null && (categories & SourceCategories.Video) != 0 && record.FrameLength.IsAssigned && record.FrameLength > 0;
        }

        /// <summary>
        /// The sound's format is not known.
        /// </summary>
        internal static bool AudioInfo(out AudioSourceInfo info)
        {
            info = new AudioSourceInfo();
            return false;
        }

        private static int _lastWavRequest;

        /// <summary>
        /// The sound of the record's file where it is a PCM WAV file, as the media editor and the
        /// timeline's waveform ask for it (Normalize, WaveView): from the first sample asked for, as
        /// many as asked for while the file lasts, at the rate asked for (each sample the loudest of
        /// the file's samples it stands for), in the bits asked for as a WAV file holds them (8 bits
        /// about 128, more signed, low byte first; 8 when none are asked for), one list for each
        /// channel asked for (the file's when none are: fewer take the loudest of the file's
        /// channels that fold onto them, more repeat the file's in turn);
        /// the target gets them at once, in the waveform cache's description (WavCacheResult). Null
        /// when the file holds no such sound.
        /// </summary>
        internal static ICacheRequest Wav(Guid dbRecord, ICacheDataTarget target, Wavform info, object state)
        {
            WavFile wav = info.SamplesPerSec <= 0 ? null : WavFile.Of(dbRecord);
            WavSamples samples = wav == null ? null : wav.Read(Math.Max(0, info.FirstSample), info.SampleCount, info.SamplesPerSec, Math.Max(1, Math.Min(4, info.BitsPerSample / 8)), info.Channels > 0 ? info.Channels : wav.Channels);
            if (samples == null)
                return null;
            ThumbnailCache.Request request = new ThumbnailCache.Request((uint)Interlocked.Increment(ref _lastWavRequest), state);
            if (target.NotifyNewRequest(request) && target.Create(request, (byte[])null, new WavCacheResult(samples, info.FirstSample)))
                request.State = CacheRequestState.Complete;
            return request;
        }

        /// <summary>
        /// The sound's format as its WAV file's header tells it (channels, bits a sample), and how
        /// many samples it lasts at the rate asked for; false, with only the rate, for a record
        /// whose file is no PCM WAV file.
        /// </summary>
        internal static bool WavInfo(Guid dbRecord, double samplesPerSec, out Wavform info)
        {
            info = new Wavform { SamplesPerSec = (int)samplesPerSec };
            WavFile wav = info.SamplesPerSec <= 0 ? null : WavFile.Of(dbRecord);
            if (wav == null)
                return false;
            info.Channels = (byte)wav.Channels;
            info.BitsPerSample = (byte)(wav.Bytes * 8);
            info.SampleCount = (int)Math.Ceiling(wav.Frames / wav.Step(info.SamplesPerSec));
            return true;
        }

        /// <summary>
        /// A PCM WAV file (of 8 to 32 bits) as its "fmt " and "data" chunks tell it.
        /// </summary>
        private class WavFile
        {
            private string _path;
            private long _data;
            private int _rate;

            public int Channels { get; private set; }
            public int Bytes { get; private set; }
            public long Frames { get; private set; }

            /// <summary>
            /// How many of the file's samples one sample at the rate stands for.
            /// </summary>
            public double Step(int rate)
            {
                return (double)_rate / rate;
            }

            /// <summary>
            /// The record's file where it is a PCM WAV file; null else.
            /// </summary>
            public static WavFile Of(Guid dbRecord)
            {
                DbRecord record = RecordOf(dbRecord);
                DbFileRecord file = record == null ? null : FileOf(record);
                if (file == null || !File.Exists(file.FullPath))
                    return null;
                using (BinaryReader reader = new BinaryReader(File.OpenRead(file.FullPath)))
                {
                    Stream stream = reader.BaseStream;
                    byte[] head = reader.ReadBytes(12);
                    if (head.Length < 12 || Encoding.ASCII.GetString(head, 0, 4) != "RIFF" || Encoding.ASCII.GetString(head, 8, 4) != "WAVE")
                        return null;
                    int format = 0;
                    WavFile wav = new WavFile { _path = file.FullPath };
                    while (stream.Position + 8 <= stream.Length)
                    {
                        string chunk = Encoding.ASCII.GetString(reader.ReadBytes(4));
                        long size = reader.ReadUInt32(), next = stream.Position + size + (size & 1);
                        if (chunk == "fmt " && size >= 16)
                        {
                            format = reader.ReadUInt16();
                            wav.Channels = reader.ReadUInt16();
                            wav._rate = reader.ReadInt32();
                            reader.ReadBytes(6);
                            wav.Bytes = (reader.ReadUInt16() + 7) / 8;
                        }
                        else if (chunk == "data" && (format == 1 || format == 0xFFFE) && wav.Channels > 0 && wav._rate > 0 && wav.Bytes > 0 && wav.Bytes <= 4)
                        {
                            wav._data = stream.Position;
                            wav.Frames = Math.Min(size, stream.Length - stream.Position) / (wav.Channels * wav.Bytes);
                            return wav;
                        }
                        stream.Position = next;
                    }
                    return null;
                }
            }

            /// <summary>
            /// From the frames of the data chunk: sample i (counted from first) of each of the
            /// channels is the loudest of the frames from i * step to (i + 1) * step (one at least)
            /// in the file's channels that fold onto it, in bytes of size (as Wav gives them).
            /// </summary>
            public WavSamples Read(int first, int count, int rate, int size, int channels)
            {
                double step = Step(rate);
                int n = (int)Math.Max(0, Math.Min(count, Math.Ceiling(Frames / step) - first));
                long from = (long)(first * step), to = Math.Min(Frames, (long)((first + n) * step) + 1);
                byte[] data;
                using (BinaryReader reader = new BinaryReader(File.OpenRead(_path)))
                {
                    reader.BaseStream.Position = _data + from * Channels * Bytes;
                    data = reader.ReadBytes((int)Math.Max(0, (to - from) * Channels * Bytes));
                }
                byte[][] peaks = Enumerable.Range(0, channels).Select(c => new byte[n * size]).ToArray();
                for (int i = 0; i < n; i++)
                    for (int o = 0; o < channels; o++)
                    {
                        int peak = 0;
                        long start = (long)((first + i) * step), end = Math.Max(start + 1, (long)((first + i + 1) * step));
                        for (int c = o % Channels; c < Channels; c += channels)
                            for (long f = start; f < end && f < to; f++)
                            {
                                int p = (int)((f - from) * Channels + c) * Bytes;
                                int value = Bytes == 1 ? (data[p] - 128) << 24 : 0;
                                for (int k = 0; Bytes > 1 && k < Bytes; k++)
                                    value |= data[p + k] << (32 - 8 * (Bytes - k));
                                if (Math.Abs((long)value) > Math.Abs((long)peak))
                                    peak = value;
                            }
                        if (size == 1)
                            peaks[o][i] = (byte)(128 + (peak >> 24));
                        for (int k = 0; size > 1 && k < size; k++)
                            peaks[o][i * size + k] = (byte)(peak >> (32 - 8 * (size - k)));
                    }
                return new WavSamples(first, n, peaks);
            }
        }
    }

    /// <summary>
    /// What the scene edits of a library item's source share: undo puts the source's state back.
    /// </summary>
    [Serializable]
    public abstract class ClipSceneCommandBase : EngineCommand
    {
        private ObjectIdentifier _source;
        private MediaState _before;
        private MediaState _after;

        public ID SourceId { set { _source = value as ObjectIdentifier; } }

        private MediaDocument Document
        {
            get { return _source == null ? null : PublicInterface.Get<IDocumentManager>().GetDocument(_source.DocumentId) as MediaDocument; }
        }

        public override CommandContext OperationContext
        {
            get { return Document == null ? CommandContext.Empty : Document.Context; }
        }

        public override bool CanDo()
        {
            return Document != null && Document.GetObject(_source) != null && CanEdit(Document.State, Document.MediaEnd);
        }

        protected abstract bool CanEdit(MediaState source, MTime mediaEnd);
        protected abstract void Edit(List<MediaState.Scene> scenes, MediaState source);

        public override void Do()
        {
            _before = Document.State;
            _after = _before.Copy();
            Edit(_after.Scenes, _after);
            Document.SetState(_after);
            Success = true;
        }

        public override void Undo()
        {
            Document.SetState(_before);
        }

        public override void Redo()
        {
            Document.SetState(_after);
        }

        protected static bool IsScene(MediaState source, uint index)
        {
            return index < source.Scenes.Count;
        }

        public static void Register()
        {
            Register(typeof(AddClipSceneCommand), typeof(DeleteClipScenesCommand), typeof(MoveClipSceneCommand),
                typeof(HideClipSceneCommand), typeof(ToggleHiddenClipScenesCommand), typeof(RehideClipScenesCommand));
        }
    }

    /// <summary>
    /// Splits the scene at the time: the media is one scene from its start until the first split.
    /// </summary>
    [Serializable]
    public class AddClipSceneCommand : ClipSceneCommandBase, IAddClipSceneCommand
    {
        private MTime _start = MTime.Unassigned;

        public override Type CommandType { get { return typeof(IAddClipSceneCommand); } }

        public MTime SceneStart { set { _start = value; } }

        protected override bool CanEdit(MediaState source, MTime mediaEnd)
        {
            return _start.IsAssigned && _start > 0 && !(mediaEnd.IsAssigned && _start >= mediaEnd) && !source.Scenes.Any(b => b.Start == _start);
        }

        protected override void Edit(List<MediaState.Scene> scenes, MediaState source)
        {
            if (scenes.Count == 0)
                scenes.Add(new MediaState.Scene { Start = MTime.Zero });
            scenes.Add(new MediaState.Scene { Start = _start });
            scenes.Sort((a, b) => ((double)a.Start).CompareTo((double)b.Start));
        }
    }

    /// <summary>
    /// Takes the boundaries out: each scene joins the one before.
    /// </summary>
    [Serializable]
    public class DeleteClipScenesCommand : ClipSceneCommandBase, IDeleteClipScenesCommand
    {
        private uint[] _indexes = new uint[0];

        public override Type CommandType { get { return typeof(IDeleteClipScenesCommand); } }

        public void SetSceneIndexes(uint[] sceneIndexes) { _indexes = sceneIndexes ?? new uint[0]; }

        protected override bool CanEdit(MediaState source, MTime mediaEnd)
        {
            return _indexes.Length > 0 && _indexes.All(i => IsScene(source, i));
        }

        protected override void Edit(List<MediaState.Scene> scenes, MediaState source)
        {
            foreach (uint index in _indexes.Distinct().OrderByDescending(i => i))
                scenes.RemoveAt((int)index);
        }
    }

    /// <summary>
    /// Moves a boundary between its neighbours.
    /// </summary>
    [Serializable]
    public class MoveClipSceneCommand : ClipSceneCommandBase, IMoveClipSceneCommand
    {
        private uint _index;
        private MTime _start = MTime.Unassigned;

        public override Type CommandType { get { return typeof(IMoveClipSceneCommand); } }

        public uint SceneIdx { set { _index = value; } }
        public MTime NewSceneStart { set { _start = value; } }

        protected override bool CanEdit(MediaState source, MTime mediaEnd)
        {
            if (!IsScene(source, _index) || !_start.IsAssigned || _start < 0)
                return false;
            MTime end = IsScene(source, _index + 1) ? source.Scenes[(int)_index + 1].Start : mediaEnd;
            return (_index == 0 || _start > source.Scenes[(int)_index - 1].Start) && !(end.IsAssigned && _start >= end);
        }

        protected override void Edit(List<MediaState.Scene> scenes, MediaState source)
        {
            scenes[(int)_index].Start = _start;
        }
    }

    [Serializable]
    public class HideClipSceneCommand : ClipSceneCommandBase, IHideClipSceneCommand
    {
        private uint _index;
        private bool _hide;

        public override Type CommandType { get { return typeof(IHideClipSceneCommand); } }

        public uint SceneIdx { set { _index = value; } }
        public bool HideScene { set { _hide = value; } }

        protected override bool CanEdit(MediaState source, MTime mediaEnd)
        {
            return IsScene(source, _index) && source.Scenes[(int)_index].Hidden != _hide;
        }

        protected override void Edit(List<MediaState.Scene> scenes, MediaState source)
        {
            scenes[(int)_index].Hidden = _hide;
        }
    }

    /// <summary>
    /// Leaves the hidden scenes out (hide), or plays them again.
    /// </summary>
    [Serializable]
    public class ToggleHiddenClipScenesCommand : ClipSceneCommandBase, IToggleHiddenClipScenesCommand
    {
        private bool _hide;

        public override Type CommandType { get { return typeof(IToggleHiddenClipScenesCommand); } }

        public bool HideScenes { set { _hide = value; } }

        protected override bool CanEdit(MediaState source, MTime mediaEnd)
        {
            return source.HiddenScenesEnabled == _hide;
        }

        protected override void Edit(List<MediaState.Scene> scenes, MediaState source)
        {
            source.HiddenScenesEnabled = !_hide;
        }
    }

    /// <summary>
    /// Leaves the hidden scenes out again, after they were played.
    /// </summary>
    [Serializable]
    public class RehideClipScenesCommand : ClipSceneCommandBase, IRehideClipScenesCommand
    {
        public override Type CommandType { get { return typeof(IRehideClipScenesCommand); } }

        protected override bool CanEdit(MediaState source, MTime mediaEnd)
        {
            return source.HiddenScenesEnabled && source.Scenes.Any(b => b.Hidden);
        }

        protected override void Edit(List<MediaState.Scene> scenes, MediaState source)
        {
            source.HiddenScenesEnabled = false;
        }
    }

    public partial class DocumentManager
    {
        /// <summary>
        /// Saves the source of the document's object as a new variation (a sub-record) of its
        /// media file: a library item's source as SaveNewVariation does; a timeline clip's part of
        /// its media, volume, effects and markers under the clip's name.
        /// </summary>
        public bool SaveNewVariationOfEmbeddedObject(uint documentId, ID objectID, out Guid dbSubRecord)
        {
            dbSubRecord = Guid.Empty;
            IDocument document = GetDocument(documentId);
            MediaDocument media = document as MediaDocument;
            if (media != null)
                return media.RootObjectId.Equals(objectID) && SaveNewVariation(documentId, media.Record.Guid, out dbSubRecord);
            StandInClip clip = document == null ? null : document.GetObject(objectID) as StandInClip;
            DbRecord record = clip == null ? null : MediaInfo.RecordOf(clip.MediaGuid);
            DbFileRecord file = record == null ? null : MediaInfo.FileOf(record);
            if (file == null)
                return false;
            DbSubRecord variation = new DbSubRecord(file.AssetType, file.Guid, new int[0]) { DisplayName = clip.Name, Duration = file.Duration, FrameLength = file.FrameLength };
            if (!PublicInterface.Get<IAssetDb>().AddRecord(variation))
                return false;
            lock (Saved)
            {
                Saved[variation.Guid] = new MediaState
                {
                    ClipIn = clip.MarkIn, ClipOut = clip.Type == ObjectType.Still ? MTime.PInfinity : clip.MarkIn + clip.Duration,
                    Volume = clip.Volume, Extras = Parts.Copy(clip.ClipExtras),
                };
            }
            dbSubRecord = variation.Guid;
            return true;
        }
    }
}
