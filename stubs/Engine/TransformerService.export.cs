// Stand-in for the native media engine, which is outside this code: its transformer service, as
// the export uses it (the target engine being the export engine). The formats of the selected
// target are those of ExportFormats.export.cs; the document is an export collection document.
// Do writes the export on a worker thread: it asks for the file (a disc image for a disc that is
// not burnt), reports progress (and stops when a handler cancels), and writes into the file what
// is exported with which settings: the media encoders are not in this code. A disc is not burnt
// (the stand-in has no disc writers) and nothing is uploaded: the upload service refuses the
// sign-in.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Threading;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public partial class TransformerService
    {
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
    }
}
