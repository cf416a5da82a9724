// Stand-in for the native media engine, which is outside this code: its transformer service, as
// the smart generator (the unmanaged engine) and the export (the target engine being the export
// engine) use it. The engine's theme plugins are not in this code; the stand-in has one theme of
// its own, "Plain": the media in their order, each picture shown for its one setting's seconds
// (PictureSeconds until changed), the music under them. Do makes the movie on a worker thread: it
// goes through the media (reporting progress, and stopping when a handler cancels), then makes a
// new movie document (SequenceDocument.cs) with the media one after the other on its first track
// and the music on its second, and reports it as the new document.
// For the export, the formats of the selected target are those of ExportFormats.cs; the document
// is an export collection document. Do writes the export on a worker thread: it asks for the file
// (a disc image for a disc that is not burnt), reports progress (and stops when a handler
// cancels), and writes into the file what is exported with which settings: the media encoders are
// not in this code. A disc is not burnt (the stand-in has no disc writers) and nothing is
// uploaded: the upload service refuses the sign-in.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public class TransformerService : ITransformerService
    {
        /// <summary>
        /// The stand-in's theme: its description for the theme lists, and its editor description.
        /// </summary>
        private class Theme : OperatorDescription, IOperatorTypeDescription, IOperatorEditorDescription
        {
            public OperatorId ID { get { return PlainTheme; } }
            public string name { get { return "Plain"; } }
            public string description { get { return "The media in their order, each picture for " + PictureSeconds + " seconds, with the music under them."; } }
            public int EditorID { get { return 0; } }
            public bool IsValid { get { return true; } }
            public bool IsEmpty { get { return true; } }

            /// <summary>
            /// The stand-in's theme has no demo movie.
            /// </summary>
            public string DemoMovie { get { return null; } }

            public SourceCategories SupportedSourceCategories { get { throw new NotSupportedException(); } }
            public IList<string> Presets { get { throw new NotSupportedException(); } }
            IList<IOperatorPreset> IOperatorEditorDescription.Presets { get { throw new NotSupportedException(); } }
            public IList<IOperatorEditorElement> Elements { get { throw new NotSupportedException(); } }
            public CustomEditorType CustomEditor { get { throw new NotSupportedException(); } }
            public bool IsAutomaticActive { get { throw new NotSupportedException(); } }
            public bool IsStabilizeActive { get { throw new NotSupportedException(); } }
            string IOperatorEditorDescription.Theme { get { throw new NotSupportedException(); } }
        }

        public static readonly OperatorId PlainTheme =
            new OperatorId(SmartGeneratorDefines.UnmanagedEngineGuid, new Guid("5d0c3f4e-2a8b-4c61-9f7e-1b3a6d2e8c40"), Guid.Empty);

        public const double PictureSeconds = 4;
        public const int PictureSecondsParameter = 0;

        /// <summary>
        /// The settings a theme starts with: the plain theme's picture length; none for others.
        /// </summary>
        internal static EffectProperty ThemeSettings(OperatorId theme)
        {
            if (!theme.Equals(PlainTheme))
                return null;
            EffectProperty settings = new EffectProperty(PlainTheme);
            settings.Items.Add(new EffectParameter
            {
                ID = PictureSecondsParameter, name = "Picture seconds", ValueType = ParameterType.Double, SupportedInterpolationTypes = InterpolationTypes.none,
                Default = new TypedParameterValue<double>(ParameterType.Double, PictureSeconds), Min = 1, Max = 60, Granularity = 0.5, Numeric = true, IsActivated = true,
            });
            return settings;
        }

        /// <summary>
        /// Messages of CanDo: no media to make a movie of; ready, the movie (slideshow) will be the
        /// first parameter's seconds long.
        /// </summary>
        public const int NoMediaMessage = 0;
        public const int MovieReadyMessage = 4;
        public const int SlideshowReadyMessage = 7;

        private const int MediaList = 0;
        private const int MusicList = 1;

        private static readonly Theme Plain = new Theme();
        private Guid _targetEngine;
        private OperatorId _currentTransformer;
        private uint _documentId;

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler<UpdateEventArgs> Update;
        public event EventHandler<DisplayErrorEventArgs> DisplayError;
        public event EventHandler<EventArgs> TransformationStarted;
        public event EventHandler<TransformationFinishedEventArgs> TransformationFinished;

        public string Description
        {
            get { return "TransformerService"; }
        }

        public Guid TargetEngine
        {
            get { return _targetEngine; }
            set { _targetEngine = value; Notify("TargetEngine"); }
        }

        public Guid TargetType { get; set; }

        public uint DocumentId
        {
            get { return _documentId; }
        }

        /// <summary>
        /// The themes of the smart engine.
        /// </summary>
        public IList<IOperatorTypeDescription> Transformers
        {
            get
            {
                if (IsExport)
                    return ExportTransformers;
                return _targetEngine == SmartGeneratorDefines.UnmanagedEngineGuid
                    ? new List<IOperatorTypeDescription> { Plain } : new List<IOperatorTypeDescription>();
            }
        }

        public OperatorId CurrentTransformer
        {
            get { return _currentTransformer; }
            set { _currentTransformer = value; Notify("CurrentTransformer"); }
        }

        public IOperatorTypeDescription CurrentTransformerTypeDescription
        {
            get { return IsExport ? ExportFormats.Find(_currentTransformer) : _currentTransformer.Equals(PlainTheme) ? Plain : null; }
        }

        public IOperatorEditorDescription CurrentTransformerEditorDescription
        {
            get { return IsExport ? ExportFormats.Find(_currentTransformer) : _currentTransformer.Equals(PlainTheme) ? Plain : null; }
        }

        /// <summary>
        /// The smart document's theme settings (the current theme's own while it holds none), as
        /// long as the movie they make.
        /// </summary>
        public IOperatorProperty CurrentTransformerParameterSet
        {
            get
            {
                if (IsExport)
                    return ExportParameterSet;
                SmartCollectionDocument source = Source;
                SmartState state = source == null ? null : source.TakeState();
                EffectProperty settings = state == null || state.Parameters == null ? ThemeSettings(_currentTransformer) : state.Parameters;
                if (settings != null)
                    settings.Duration = new MTime(state == null ? 0 : state.Lists[MediaList].Sum(c => Length(c, settings)));
                return settings;
            }
            set { throw new NotSupportedException(); }
        }

        /// <summary>
        /// The smart collection document to make the movie of; false when there is no such document.
        /// </summary>
        public bool SetDocument(uint documentId)
        {
            _documentId = documentId;
            return Source != null || ExportSource != null;
        }

        private SmartCollectionDocument Source
        {
            get { return PublicInterface.Get<IDocumentManager>().GetDocument(_documentId) as SmartCollectionDocument; }
        }

        /// <summary>
        /// Whether there is media to make a movie of, and how long the movie will be.
        /// </summary>
        public bool CanDo(out PluginMediaInfo pluginInfo)
        {
            if (IsExport)
                return ExportCanDo(out pluginInfo);
            SmartCollectionDocument source = Source;
            List<ClipState> media = source == null ? new List<ClipState>() : source.TakeState().Lists[MediaList];
            if (media.Count == 0 || !_currentTransformer.Equals(PlainTheme))
            {
                pluginInfo = new PluginMediaInfo(NoMediaMessage, new List<string>(), null, null);
                return false;
            }
            EffectProperty settings = source.TakeState().Parameters;
            int seconds = (int)Math.Round(media.Sum(c => Length(c, settings)));
            int message = TargetType == SmartGeneratorDefines.SlideshowTarget ? SlideshowReadyMessage : MovieReadyMessage;
            pluginInfo = new PluginMediaInfo(message, new List<string> { seconds.ToString(CultureInfo.CurrentCulture) }, null, null);
            return true;
        }

        /// <summary>
        /// Starts making the movie; TransformationFinished tells the outcome, a failure too (no
        /// document, or no theme of the stand-in's).
        /// </summary>
        public bool Do(bool isSourcesChanged)
        {
            if (IsExport)
                return ExportDo();
            SmartCollectionDocument source = Source;
            OperatorId theme = _currentTransformer;
            bool canRun = source != null && theme.Equals(PlainTheme);
            SmartState state = canRun ? source.TakeState() : null;
            string name = canRun ? source.Name : null;
            ThreadPool.QueueUserWorkItem(unused =>
            {
                if (canRun)
                    Make(state, theme, name);
                else
                    Finish(new TransformationFinishedEventArgs(false, theme));
            });
            return canRun;
        }

        private void Make(SmartState state, OperatorId theme, string name)
        {
            if (TransformationStarted != null)
                TransformationStarted(this, EventArgs.Empty);
            List<ClipState> media = state.Lists[MediaList];
            for (int i = 0; i < media.Count; ++i)
            {
                if (!Report(UpdateEventArgs.SMARTStage.AnalyzingMedia, (uint)(i * 1000 / media.Count)))
                {
                    Finish(new TransformationFinishedEventArgs(false, theme));
                    return;
                }
            }
            if (!Report(UpdateEventArgs.SMARTStage.EDLCreation, 1000))
            {
                Finish(new TransformationFinishedEventArgs(false, theme));
                return;
            }
            SequenceDocument movie = DocumentManager.Add(id => new SequenceDocument(id, 2, state.VideoSettings, name));
            Lay(movie, movie.Sequence.Tracks[MediaList], media, state.Parameters);
            Lay(movie, movie.Sequence.Tracks[MusicList], state.Lists[MusicList], state.Parameters);
            Finish(new TransformationFinishedEventArgs(true, theme, movie.DocumentId));
        }

        /// <summary>
        /// Puts clips of the clips' records (or scenes) onto the track, one after the other.
        /// </summary>
        private static void Lay(SequenceDocument movie, StandInTrack track, IEnumerable<ClipState> clips, EffectProperty settings)
        {
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            MTime at = MTime.Zero;
            foreach (ClipState clip in clips)
            {
                IDbObject file = query.GetDbObject(clip.PrimaryDbRecordId);
                Guid record = file == null ? Guid.Empty : clip.SubIdPath.Length == 0 ? file.Record.Guid : SequenceInsertCommand.SceneOf(file.Record.Guid, clip.SubIdPath);
                StandInClip made = SequenceEditCommandBase.NewClip(movie, record, new MTime(clip.ClipIn), new MTime(Length(clip, settings)));
                if (made == null)
                    continue;
                made.RecIn = at;
                at = at + made.Duration;
                track.Clips.Add(made);
            }
        }

        /// <summary>
        /// A picture's length in the movie (the theme's setting); a clip's own length.
        /// </summary>
        private static double Length(ClipState clip, EffectProperty settings)
        {
            EffectParameter seconds = settings == null ? null : settings.Find(PictureSecondsParameter);
            return !double.IsInfinity(clip.Duration) ? clip.Duration : seconds == null ? PictureSeconds : EffectParameter.Number(seconds.InterpolatedValue(MTime.Zero));
        }

        /// <summary>
        /// False when a handler cancelled.
        /// </summary>
        private bool Report(UpdateEventArgs.SMARTStage stage, uint permille)
        {
            UpdateEventArgs args = new UpdateEventArgs(stage, string.Empty, permille, uint.MaxValue, uint.MaxValue, uint.MaxValue, string.Empty);
            if (Update != null)
                Update(this, args);
            return !args.CancelTransform;
        }

        private void Finish(TransformationFinishedEventArgs args)
        {
            if (TransformationFinished != null)
                TransformationFinished(this, args);
        }

        private void Notify(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// The sizes of a disc (single and double layer), by the disc size setting.
        /// </summary>
        public static readonly ulong[] DiscSizes = { 4700000000, 8500000000 };

        /// <summary>
        /// What a second of video takes per pixel and frame, and of sound.
        /// </summary>
        public const double VideoBytesPerPixel = 0.0125;
        public const double AudioBytesPerSecond = 24000;
        public const double WaveBytesPerSecond = 176400;

        private const uint ExportSteps = 10;

        private OperatorId _presetsOf;
        private List<IOperatorPreset> _presets;

        public event EventHandler<NotificationEventArgs> Notification;
        public event EventHandler<QueryFilenameEventArgs> QueryFilename;
        public event EventHandler<QueryFolderEventArgs> QueryFolder;
        public event EventHandler<QueryPathnameEventArgs> QueryPathname;
        public event EventHandler<QueryPreviewEventArgs> QueryPreview;
        public event EventHandler<QueryLoginEventArgs> QueryLogin;
        public event EventHandler<QuerySettingsEventArgs> QuerySettings;
        public event EventHandler<QueryBitmapBufferEventArgs> QueryBitmapBuffer;
        public event EventHandler<XMLEventArgs> XMLCustomEvent;

        public PreProcessingType CurrentExportMode { get; set; }

        private bool IsExport
        {
            get { return _targetEngine == ExporterDefines.EngineGuid; }
        }

        private ExportCollectionDocument ExportSource
        {
            get { return PublicInterface.Get<IDocumentManager>().GetDocument(_documentId) as ExportCollectionDocument; }
        }

        private IList<IOperatorTypeDescription> ExportTransformers
        {
            get { return new List<IOperatorTypeDescription>(ExportFormats.For(TargetType)); }
        }

        /// <summary>
        /// The editors of the selected target's formats.
        /// </summary>
        public IList<IOperatorEditorDescription> EditorDescriptions
        {
            get { return IsExport ? new List<IOperatorEditorDescription>(ExportFormats.For(TargetType)) : new List<IOperatorEditorDescription>(); }
        }

        /// <summary>
        /// The current format's presets: the service's own list, kept while the format stays the
        /// current one; none without a format.
        /// </summary>
        public IList<IOperatorPreset> CurrentTransformerPresets
        {
            get
            {
                ExportFormat format = IsExport ? ExportFormats.Find(_currentTransformer) : null;
                if (format == null)
                {
                    return new List<IOperatorPreset>();
                }
                if (_presets == null || !_presetsOf.Equals(_currentTransformer))
                {
                    _presetsOf = _currentTransformer;
                    _presets = new List<IOperatorPreset>(((IOperatorEditorDescription)format).Presets);
                }
                return _presets;
            }
        }

        /// <summary>
        /// The export document's settings while they are the current format's; else the format's
        /// defaults.
        /// </summary>
        private IOperatorProperty ExportParameterSet
        {
            get
            {
                ExportCollectionDocument source = ExportSource;
                ExportState state = source == null ? null : source.TakeState();
                if (state != null && state.Parameters != null && state.Transformer.Equals(_currentTransformer))
                {
                    return state.Parameters;
                }
                ExportFormat format = ExportFormats.Find(_currentTransformer);
                return format == null ? null : format.DefaultParameters.Copy();
            }
        }

        /// <summary>
        /// The space the export needs: its sound and pictures for the exported range, its file's
        /// own data, and for a disc, the disc it fills.
        /// </summary>
        public IDiskSpaceEstimation EstimateDiskSpace(DiscSpaceEstimationType estimationType)
        {
            ExportCollectionDocument source = IsExport ? ExportSource : null;
            ExportFormat format = ExportFormats.Find(_currentTransformer);
            if (source == null || format == null)
            {
                return null;
            }
            ExportState state = source.TakeState();
            double seconds = Math.Max(0, (state.MarkOut - state.MarkIn).Seconds);
            double bytesPerSecond = BytesPerSecond(format, state.Parameters);
            ulong essence = (ulong)(seconds * bytesPerSecond);
            ulong container = essence / 100 + 65536;
            switch (estimationType)
            {
                case DiscSpaceEstimationType.discSpaceType_EssenceData:
                    return new DiskSpaceEstimation(essence, 0, 0);
                case DiscSpaceEstimationType.discSpaceType_ContainerData:
                    return new DiskSpaceEstimation(container, 0, 0);
                case DiscSpaceEstimationType.TargetMedia:
                    ulong media = DiscSizes[Math.Min(DiscSizes.Length - 1, Math.Max(0, (int)Number(state.Parameters, ExportParameterIds.DiscSize)))];
                    return new DiskSpaceEstimation(essence + container, media, bytesPerSecond <= 0 ? 0 : (uint)(media / bytesPerSecond), (uint)seconds);
                default:
                    return new DiskSpaceEstimation(essence + container, 0, 0);
            }
        }

        private static double BytesPerSecond(ExportFormat format, ExportParameterSet parameters)
        {
            if (format.SupportedSourceCategories == SourceCategories.Audio)
            {
                return WaveBytesPerSecond;
            }
            return Number(parameters, ExportParameterIds.Width) * Number(parameters, ExportParameterIds.Height) * Number(parameters, ExportParameterIds.Framerate) * VideoBytesPerPixel + AudioBytesPerSecond;
        }

        private static double Number(ExportParameterSet parameters, int id)
        {
            ExportParameter parameter = parameters == null ? null : parameters.Find(id);
            double value;
            return parameter != null && double.TryParse(parameter.Text, NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        private static string Text(ExportParameterSet parameters, int id)
        {
            ExportParameter parameter = parameters == null ? null : parameters.Find(id);
            return parameter == null ? string.Empty : parameter.Text;
        }

        /// <summary>
        /// An export can be done when the document has the current format's settings.
        /// </summary>
        private bool ExportCanDo(out PluginMediaInfo pluginInfo)
        {
            ExportCollectionDocument source = ExportSource;
            bool can = source != null && ExportFormats.Find(_currentTransformer) != null && source.TakeState().Transformer.Equals(_currentTransformer);
            pluginInfo = new PluginMediaInfo(can ? 1 : 0, new List<string>(), null, null);
            return can;
        }

        /// <summary>
        /// Starts the export; TransformationFinished tells the outcome, a failure too.
        /// </summary>
        private bool ExportDo()
        {
            PluginMediaInfo info;
            bool canRun = ExportCanDo(out info);
            OperatorId transformer = _currentTransformer;
            ExportFormat format = ExportFormats.Find(transformer);
            ExportState state = canRun ? ExportSource.TakeState() : null;
            string name = canRun ? ExportSource.Name : null;
            Guid target = TargetType;
            ThreadPool.QueueUserWorkItem(unused =>
            {
                bool done = canRun && Export(format, state, target, name);
                Finish(new TransformationFinishedEventArgs(done, transformer));
            });
            return canRun;
        }

        private bool Export(ExportFormat format, ExportState state, Guid target, string name)
        {
            if (TransformationStarted != null)
                TransformationStarted(this, EventArgs.Empty);
            if (target == ExporterDefines.WebTargetGuid)
            {
                return SignIn(format, state);
            }
            if (target == ExporterDefines.DvdTargetGuid && Number(state.Parameters, ExportParameterIds.BurnDisc) != 0)
            {
                Error("No disc writer is connected.");
                return false;
            }
            QueryPathnameEventArgs query = new QueryPathnameEventArgs(format.Extension, name, true);
            if (QueryPathname != null)
                QueryPathname(this, query);
            if (string.IsNullOrEmpty(query.PathName))
            {
                return false;
            }
            for (uint step = 0; step < ExportSteps; ++step)
            {
                if (!ReportExport(step * 1000 / ExportSteps, name))
                {
                    return false;
                }
            }
            try
            {
                File.WriteAllLines(query.PathName, Describe(format, state, name));
            }
            catch (IOException e)
            {
                Error(e.Message);
                return false;
            }
            catch (UnauthorizedAccessException e)
            {
                Error(e.Message);
                return false;
            }
            return ReportExport(1000, name);
        }

        /// <summary>
        /// The upload signs in with the stored account first; the upload service refuses.
        /// </summary>
        private bool SignIn(ExportFormat format, ExportState state)
        {
            IUploadLogin login = PublicInterface.Get<IUploadLogin>();
            UploadLoginResult result = login == null ? UploadLoginResult.Login_SERVER_FAILED : login.DoLogin(format.name, Text(state.Parameters, ExportParameterIds.Title), string.Empty);
            if (result != UploadLoginResult.Login_OK)
            {
                Error("Not signed in to the upload service: " + result);
                return false;
            }
            return true;
        }

        /// <summary>
        /// What the export holds: its source, format, preset, range and settings.
        /// </summary>
        private static IEnumerable<string> Describe(ExportFormat format, ExportState state, string name)
        {
            yield return "Source: " + name;
            yield return "Format: " + format.name;
            yield return "Preset: " + state.PresetId.ToString(CultureInfo.InvariantCulture);
            yield return string.Format(CultureInfo.InvariantCulture, "Range: {0} - {1} s", state.MarkIn.Seconds, state.MarkOut.Seconds);
            foreach (IParameter parameter in state.Parameters.Parameters)
            {
                yield return string.Format(CultureInfo.InvariantCulture, "{0}: {1}", parameter.ID, ((ExportParameter)parameter).Text);
            }
        }

        /// <summary>
        /// False when a handler cancelled.
        /// </summary>
        private bool ReportExport(uint permille, string name)
        {
            UpdateEventArgs args = new UpdateEventArgs(UpdateEventArgs.UpdateEventArgsStage.Exporting, name, permille, uint.MaxValue, uint.MaxValue, uint.MaxValue, string.Empty);
            if (Update != null)
                Update(this, args);
            return !args.CancelTransform;
        }

        private void Error(string text)
        {
            if (DisplayError != null)
                DisplayError(this, new DisplayErrorEventArgs(DisplayErrorType.Unknown, text));
        }

        /// <summary>
        /// An estimate of the space an export needs.
        /// </summary>
        private class DiskSpaceEstimation : IDiskSpaceEstimation
        {
            public DiskSpaceEstimation(ulong needed, ulong mediaSize, uint mediaPlayTime, uint usedPlayTime = 0)
            {
                SpaceNeeded = needed;
                MediaSize = mediaSize;
                MediaSizePlayTime = mediaPlayTime;
                UsedPlayTime = usedPlayTime;
            }

            public ulong SpaceNeeded { get; private set; }
            public ulong MediaSize { get; private set; }
            public uint MediaSizePlayTime { get; private set; }
            public uint UsedPlayTime { get; private set; }
            public ulong SpaceUsedTemporal { get { return SpaceNeeded; } }
            public ulong SpaceUsedFinal { get { return SpaceNeeded; } }

            /// <summary>
            /// Full quality while the export fits the disc; less as it overfills it.
            /// </summary>
            public uint Quality { get { return MediaSize == 0 || SpaceNeeded <= MediaSize ? 100 : (uint)(100 * MediaSize / SpaceNeeded); } }

            public bool IsEnoughSpace { get { return MediaSize == 0 || SpaceNeeded <= MediaSize; } }
        }

        public SmartTransformationType TransformationType { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public object Get(Type type) { throw new NotSupportedException(); }
        public string XMLCustomSet(string arguments) { throw new NotSupportedException(); }
        public string AdjustParameters(string arguments) { throw new NotSupportedException(); }
        public IOperatorPropertyDescription GetCurrentTransformerParameterSetDescription() { throw new NotSupportedException(); }
    }
}
