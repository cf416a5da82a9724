// Stand-in for the native media engine, which is outside this code: its transformer service, as
// the smart generator (the unmanaged engine) uses it. The engine's theme plugins are not in this
// code; the stand-in has one theme of its own, "Plain": the media in their order, each picture
// shown for PictureSeconds, the music under them. Do makes the movie on a worker thread: it goes
// through the media (reporting progress, and stopping when a handler cancels), then makes a new
// document that lists the movie's clips with their lengths, and reports it as the new document.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public partial class TransformerService : ITransformerService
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
        /// The stand-in's theme has no settings.
        /// </summary>
        public IOperatorProperty CurrentTransformerParameterSet
        {
            get { return IsExport ? ExportParameterSet : null; }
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
            int seconds = (int)Math.Round(media.Sum(c => Length(c)));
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
            SmartCollectionDocument movie = DocumentManager.Add(id => new SmartCollectionDocument(id, 2, name));
            SmartState made = movie.TakeState();
            made.VideoSettings = state.VideoSettings;
            made.Lists[MediaList].AddRange(media.Select(c => Clip(movie, c, Length(c))));
            made.Lists[MusicList].AddRange(state.Lists[MusicList].Select(c => Clip(movie, c, c.Duration)));
            movie.SetState(made);
            Finish(new TransformationFinishedEventArgs(true, theme, movie.DocumentId));
        }

        private static ClipState Clip(SmartCollectionDocument movie, ClipState clip, double length)
        {
            ClipState made = movie.NewClip(clip);
            made.Duration = length;
            return made;
        }

        /// <summary>
        /// A picture's length in the movie; a clip's own length.
        /// </summary>
        private static double Length(ClipState clip)
        {
            return double.IsInfinity(clip.Duration) ? PictureSeconds : clip.Duration;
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

        public SmartTransformationType TransformationType { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public object Get(Type type) { throw new NotSupportedException(); }
        public string XMLCustomSet(string arguments) { throw new NotSupportedException(); }
        public string AdjustParameters(string arguments) { throw new NotSupportedException(); }
        public IOperatorPropertyDescription GetCurrentTransformerParameterSetDescription() { throw new NotSupportedException(); }
    }
}
