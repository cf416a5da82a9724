/*
 * Provides the model behind a WPF pan-and-zoom editor for one clip, where each edit is sent to the
 * document as a command and the model reloads from the document's change notification. SetClip
 * finds the clip's timeline span on its parent track, builds a still preview image and loads the
 * clip's custom formatter property, whose zoom, x and y parameters hold the motion. Edits come
 * from frame models, the property bag, the keyframe strip and commands. They become interpolation
 * actions submitted through the *GALROZA command methods. OnDocumentChangedUIThread then re-reads
 * the formatter and refreshes mode, frames, keyframes, path and smoothing. SetClip reads the
 * parent sequence, track and video format, so these must be set first for the range and formatter
 * to be built.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using System.Xml;

using Braveren.TaltaNia;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.MediaBrowser;
using Braveren.NGStudio.Api;

using ICommand = System.Windows.Input.ICommand;

namespace MediaEditor
{
    public class PanAndZoomModel : MediaEditorSubEditorModel, IPublicInterface
    {
        public string Description { get { return "Media Pan&Zoom Editor Model"; } }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
        }

        /// <summary>
        /// Clears the saved animated property, so it cannot be restored into a later clip. Then it
        /// calls MemDebug.ShouldCollect with this instance and shuts the base down. It returns true
        /// whatever the base does.
        /// </summary>
        public override bool Shutdown()
        {
            _LastSavedAnimatedFormatterProperty = null;

            MemDebug.ShouldCollect(this, typeof(MediaEditorModel).Name, "SubModel_PanZoom");

            base.Shutdown();

            return true;
        }

        /// <summary>
        /// Raised only through OnViewModeChanged, which passes this model as the argument and does
        /// nothing when there are no subscribers.
        /// </summary>
        public override event Action<Object> ViewModeChanged;
        
        protected void OnViewModeChanged()
        {
            if (ViewModeChanged != null)
            {
                ViewModeChanged(this);
            }
        }

        /// <summary>
        /// The still image the editor works on. CreatePreviewFrame rebuilds it on each SetClip, and
        /// it stays null when no image could be obtained. In that case SetClip stops before the
        /// formatter is initialized.
        /// </summary>
        private BitmapSource _PreviewFrame;

        public override BitmapSource PreviewFrame
        {
            get { return _PreviewFrame; }
        }

        /// <summary>
        /// The order matters: the range sets the player start and end that every time conversion
        /// uses, the preview supplies the pixel size for the formatter maths, and only then is the
        /// formatter loaded and the content size set.
        /// </summary>
        public override void SetClip(IBaseClip clip)
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "PanAndZoomModel.SetClip()"))
            {
                // A null clip clears Source, and each later step checks Source and returns early.
                base.Source = (clip == null) ? null : clip.As<ISource>();
                OnPropertyChanged("Source");

                // Must run before InitFormatter, because PZParameterFromIOperatorProperty and each
                // command's EffectDuration depend on the player start and end set here.
                UpdateRange();
                CreatePreviewFrame();
                // Without a preview there is no pixel size for InitFormatterMaths or for the
                // content size, so the formatter is left uninitialized.
                if (_PreviewFrame == null)
                    return;

                InitFormatter();

                // Each side is the larger of the preview size and Size0. For example, a preview of
                // 800x600 with Size0 of 1920x1080 gives 1920x1080. When the formatter support is
                // missing, Size0 is Size.Empty, whose sides are negative infinity, so the preview
                // size is used.
                M_PanZoomModel.OriginalContentSize = new Size(Math.Max(_PreviewFrame.PixelWidth, Size0.Width), 
                                                              Math.Max(_PreviewFrame.PixelHeight, Size0.Height));
            }
        }

        public override bool AllowZooming
        {
            get
            {
                return base.AllowZooming;
            }
        }

        /// <summary>
        /// Only video effects are offered here. AddEffect has an empty body, so effect requests
        /// routed to this model change nothing.
        /// </summary>
        public override SourceCategories EffectCategories { get { return SourceCategories.Video; } }
        protected override void AddEffect(OperatorId effectId, int presetid, bool bCommit) { }

        /// <summary>
        /// Document object id of the clip's formatter. OnDocumentChangedUIThread compares changed
        /// ids with it. It stays InvalidId until InitFormatter reads one from the track.
        /// </summary>
        ID _formatterID = ID.InvalidId;
        /// <summary>
        /// The zoom, x and y values at the current player position, recomputed by
        /// UpdateFormatterParameter. New anchors and mode-converted bag edits start from these
        /// values.
        /// </summary>
        PZParameter _FormatterParameter = new PZParameter();
        /// <summary>
        /// Offset of the visible timeline window from the clip's range start. It is set by the
        /// VisibleStartTime setter and read by the start and end handle visibility.
        /// </summary>
        MTime _VisibleStartTimeInClip = (MTime)0.0;
        /// <summary>
        /// The frame overlays are chosen by mode in UpdateFrames. Static mode uses the static
        /// model, start/end mode the start and end models, and keyframe mode the start, end and
        /// keyframes models together.
        /// </summary>
        PanAndZoomFrameModel _staticFrameModel = new PanAndZoomFrameModel();
        PanAndZoomFrameModel _startFrameModel = new PanAndZoomFrameModel();
        PanAndZoomFrameModel _endFrameModel = new PanAndZoomFrameModel();
        PanAndZoomFrameModel _keyframesFrameModel = new PanAndZoomFrameModel();
        /// <summary>
        /// Draws the motion path. UpdatePath feeds it the current formatter property, and nothing
        /// subscribes to its changes.
        /// </summary>
        PanAndZoomPathModel _keyframesPathModel = new PanAndZoomPathModel();
        
        public PanAndZoomModel()
        {
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "PanAndZoomModel()"))
            {
                ResDebug.wPrintf(RD.User, RD.ImgModelMessage, "PanAndZoomModel::PanAndZoomModel\n");
                // Records the dispatcher of the thread that constructs the model.
                _uiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

                AddNestedModel(new AssetInspectorModel());

                // The transport model is created through an interface lookup and nested in this
                // model. Its IsScrubbing changes set Dragging, so edits made while scrubbing are
                // sent as simulated commands.
                _TransportModel = ClassTypeImplementingInterface.CreateInstance<ITransportModel>();
                AddNestedModel(_TransportModel);
                _TransportModel.PropertyChanged += OnTransportPropertyChanged;

                // Sets the fit margin. It also hooks PnZCal changes so the frames are recomputed,
                // but only once PnZCal reports that it is initialized.
                M_PanZoomModel.FitMargin = new Thickness(260.0, 10.0, 260.0, 110.0);
                M_PanZoomModel.PnZCal.PropertyChanged += OnPnZChanged;

                // Placeholder format with a frame length of 1.0, zero pixel sizes, square pixels
                // and progressive scan. SetParentSequence replaces it with the sequence's real
                // format when that format can be read.
                _SequenceVideoFormat.FrameLength = (MTime)1.0;
                _SequenceVideoFormat.PixelX = 0;
                _SequenceVideoFormat.PixelY = 0;
                _SequenceVideoFormat.PixelAspect = 1.0;
                _SequenceVideoFormat.InterlacedType = InterlacedType.Progressive;

                // When the registry is missing, each *GALROZA method returns false and no edit
                // reaches the document.
                _cmdRegistry = PublicInterface.Get<ICommandRegistry>();

                // Position changes from the player drive the current parameter values, the bag's
                // position and the keyframe strip's playhead.
                _player = new PanAndZoomPlayer();
                _player.PropertyChanged += OnPlayerPropertyChanged;

                // The strip's property changes update whether Delete is available, and its
                // ChangeRequest carries drags of keyframes and anchors. It shares the seek command
                // only when the transport is the concrete TransportModel.
                _Keyframes = new KeyframedParametersList();
                _Keyframes.Properties.PropertyChanged += OnKeyframesPropertiesChanged;
                _Keyframes.ChangeRequest += OnKeyframeChangeRequest;
                if (_TransportModel is TransportModel) _Keyframes.SeekCommand = (_TransportModel as TransportModel).SeekCommand;

                // Each mode command has only an execute handler. UpdateMode sets their State, so
                // exactly one shows as active once a mode is known.
                _StaticModeCommand = new StateModelCommand(StaticModeCommandExecute);
                _KeyframesStartEndModeCommand = new StateModelCommand(KeyframesStartEndModeCommandExecute);
                _KeyframedModeCommand = new StateModelCommand(KeyframedModeCommandExecute);

                _PZAutoCommand = new ModelCommand(PZAutoCommandCommandExecute, PZAutoCommandCommandCanExecute);
                _PZAddKeyframeCommand = new ModelCommand(PZAddKeyframeCommandExecute, PZAddKeyframeCommandCanExecute);
                _PZDeleteKeyframeCommand = new ModelCommand(PZDeleteKeyframeCommandExecute, PZDeleteKeyframeCommandCanExecute);
                _PZCopyKeyframeCommand = new ModelCommand(PZCopyKeyframeCommandExecute);
                _PZPasteKeyframeCommand = new ModelCommand(PZPasteKeyframeCommandExecute, PZPasteKeyframeCommandCanExecute);
                _PZToggleKeyframeCommand = new ModelCommand(PZToggleKeyframeCommandExecute);

                // The strip reuses the editor's own command objects, so its buttons and the
                // editor's buttons share the same availability.
                _Keyframes.CreateKeyCommand = _PZAddKeyframeCommand;
                _Keyframes.DeleteKeyCommand = _PZDeleteKeyframeCommand;
                _Keyframes.CopyKeyCommand = _PZCopyKeyframeCommand;
                _Keyframes.PasteKeyCommand = _PZPasteKeyframeCommand;

                _PZPrevKeyframeCommand = new ModelCommand(PZPrevKeyframeCommandExecute, PZPrevKeyframeCommandCanExecute);
                _PZNextKeyframeCommand = new ModelCommand(PZNextKeyframeCommandExecute, PZNextKeyframeCommandCanExecute);
            }
        }
        
        /// <summary>
        /// Only logs; the finalizer releases nothing.
        /// </summary>
        ~PanAndZoomModel()
        {
            ResDebug.wPrintf(RD.User, RD.ImgModelMessage, "PanAndZoomModel::~PanAndZoomModel\n");
        }

        /// <summary>
        /// Refreshes the document snapshot first, and stops when the refresh yields nothing or
        /// there is no Source. Only a changed object whose id matches _formatterID reloads the
        /// formatter. For a Modified change, the preset selection is also recomputed, because the
        /// new values may or may not match a preset.
        /// </summary>
        protected override void OnDocumentChangedUIThread(IDocument Document, DocumentChangedEventArgs changedArgs)
        {
            IList<ObjectChangedInfo> result = Document.Refresh();

            if (result == null || Source == null) return;

            foreach (ObjectChangedInfo info in changedArgs.ChangedObjectIds)
            {
                IObjectSnapshot object0 = Document.GetObject(info.ObjectId);
                if (object0 == null) continue;

                if (object0.ObjectId == _formatterID)
                {
                    UpdateFormatter();
                    if (changedArgs.ChangeType == DocumentChangeType.Modified)
                        CurrentFormatterPresetFromParameters();
                }
            }
        }

        /// <summary>
        /// Builds the preview in up to two stages. First it asks the source's image cache for a
        /// low-quality image. If that gives nothing, it decodes the media's file with WPF, shrinks
        /// very large pictures and applies the clip's image corrections to the bitmap. PreviewFrame
        /// is announced only when an image results.
        /// </summary>
        void CreatePreviewFrame() 
        {
            // Reset first, so a failed build leaves no image from the previous clip.
            _PreviewFrame         = null;
            if (Source == null)   return;

            try 
            {
                IImageSource pImgSrc = Source.As<IImageSource>();
                if (pImgSrc != null) 
                {
                    ImageParameters param = new ImageParameters();
                    CImageCacheTarget imgTarget = new CImageCacheTarget();
                    // Only a request that is already Complete is used. A pending request is not
                    // waited for, and the WPF path below takes over.
                    ICacheRequest request = pImgSrc.GetImage(imgTarget, param, ThumbnailRequestOptions.LowQuality, null);
                    if (request.State == CacheRequestState.Complete)
                        _PreviewFrame = imgTarget.ResultImage;
                }
            } 
            catch (Exception exc) 
            {
                // Exceptions from the cache path are logged to the console and swallowed, so the
                // file-decode fallback still runs.
                Console.WriteLine("Exception in PanAndZoomModel.CreatePreviewFrame (via RT): " + exc.Message);
            }

            if (_PreviewFrame == null)
            {
                IMediaExtern pExtMedia = Source.As<IMediaExtern>();
                if (pExtMedia == null) return;

                // The fallback needs the source's external video media object, whose TargetPath is
                // loaded as a file. Without either object, the preview stays null.
                IMediaObject pRealTimeMedia = (IMediaObject)pExtMedia.GetMediaObject(SourceCategories.Video);
                if (pRealTimeMedia == null) return;

                try
                {
                    // The first decode at full size only serves to learn the dimensions. Freezing
                    // makes the bitmap read-only.
                    BitmapImage img = new BitmapImage();
                    img.BeginInit();
                    img.UriSource = new Uri(pRealTimeMedia.TargetPath);
                    img.EndInit();
                    img.Freeze();

                    // Pictures over 10,000,000 pixels are decoded again at reduced size. Both
                    // sides are halved together until the product fits. For example, 6000x4000
                    // gives 24,000,000, then 3000x2000 gives 6,000,000, so the picture is decoded
                    // at 3000x2000.
                    if (img.PixelWidth * img.PixelHeight > 10000000)
                    {
                        int PixW = img.PixelWidth;
                        int PixH = img.PixelHeight;

                        for (; PixW * PixH > 10000000; PixW /= 2, PixH /= 2) ;

                        // With an extreme aspect ratio, halving can drive one side to zero. The
                        // loop then ends because the product is 0, and this check keeps the
                        // full-size image instead.
                        if (PixW > 0 && PixH > 0)
                        {
                            img = new BitmapImage();
                            img.BeginInit();
                            img.UriSource = new Uri(pRealTimeMedia.TargetPath);
                            img.DecodePixelWidth = PixW;
                            img.DecodePixelHeight = PixH;
                            img.EndInit();
                            img.Freeze();
                        }
                    }

                    // Validate decoded picture
                    if (img.PixelWidth > 2 && img.PixelHeight > 2)
                    {
                        // A picture must be larger than 2 pixels on both sides. A smaller one
                        // leaves the preview null, and the method returns just below.
                        _PreviewFrame = img;
                    }
                }
                catch (Exception exc)
                {
                    Console.WriteLine("Exception in PanAndZoomModel.CreatePreviewFrame (via WPF): " + exc.Message);
                }

                if (_PreviewFrame == null) return;

                // Handle the case where the media was directly modified by an RT Fx.
                ICorrections corrections = Source.As<ICorrections>();
                // Each correction effect on the source becomes an image operation applied to the
                // preview, so the editor shows the picture as corrected.
                IImageOperatorManager iom = ClassTypeImplementingInterface.CreateInstance<IImageOperatorManager>();
                ImageOperations rtWpfFxOps = new ImageOperations();
                if (corrections != null && iom != null && _PreviewFrame != null)
                {
                    IEffectCollection effectCollection = corrections.Corrections;
                    if (effectCollection != null)
                    {
                        foreach (IEffect effect in effectCollection)
                        {
                            IOperatorProperty prop = effect.GetProperty(SourceCategories.Video);
                            if (prop != null)
                            {
                                // The combined 2D geometry effect is split into crop, rotate and
                                // straighten for the preview's pixel size. These are queued as
                                // rotate, then straighten, then crop, whatever order the split
                                // produced.
                                if (prop.ID == ImageOperator.Image2dID)
                                {
                                    // Split combined geometry into its components
                                    ImageCrop crop = new ImageCrop();
                                    ImageRotate rotate = new ImageRotate();
                                    ImageStraighten straighten = new ImageStraighten();
                                    GeometricProcessingHelper.SplitCombinedGeometry(
                                        new Size(_PreviewFrame.PixelWidth, _PreviewFrame.PixelHeight), 
                                        prop, crop, rotate, straighten);
                                    rtWpfFxOps.Add(rotate);
                                    rtWpfFxOps.Add(straighten);
                                    rtWpfFxOps.Add(crop);
                                }
                                else
                                {
                                    // Other effects are mapped to image operators by their
                                    // property id, and ids with no operator are skipped. RTFx
                                    // operators also get the effect's property, which carries that
                                    // effect's settings.
                                    IImageOperator imgOp = iom.GetImageOperator(prop.ID);
                                    if (imgOp != null)
                                    {
                                        if (imgOp is RTFxImageOperator)
                                        {
                                            (imgOp as RTFxImageOperator).EffectProperty = prop;
                                        }
                                        rtWpfFxOps.Add(imgOp);
                                    }
                                }
                            }
                        }
                    }

                    // The preview is run through an ImageViewer only when at least one operation
                    // was gathered. The viewer's result replaces the preview, and Clean is called
                    // after the result has been taken.
                    if (rtWpfFxOps.Count > 0)
                    {
                        ImageViewer viewer = new ImageViewer();
                        viewer.Source = _PreviewFrame;
                        viewer.UserOperations = rtWpfFxOps;
                        viewer.TransformPreview();
                        _PreviewFrame = viewer.ResultImage;
                        viewer.Clean();
                    }
                }
            }

            if (_PreviewFrame == null) return;

            OnPropertyChanged("PreviewFrame");
        }

        /// <summary>
        /// Any PnZCal property change recomputes the frames, but changes arriving before PnZCal is
        /// initialized are ignored.
        /// </summary>
        void OnPnZChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (M_PanZoomModel.PnZCal.IsInitialized)
                UpdateFrames();
        }

        /// <summary>
        /// Reloads the formatter property from the clip's current track position and refreshes
        /// everything derived from it, in the same order as InitFormatter. Unlike InitFormatter, it
        /// keeps the existing property bag and only pushes new values into it. It also leaves the
        /// preset selection to the caller.
        /// </summary>
        void UpdateFormatter()
        {
            if (Source == null || _ParentSequence == null || _ParentTrack == null) return;

            uint TrackSequenceIndax0;
            uint ClipTrackIndax0;
            // The track and clip index are looked up again from the clip's object id on each call.
            // A clip that is no longer found in the sequence stops the reload.
            if (false == _ParentSequence.GetTrackAndIndex(Source.ObjectId, out TrackSequenceIndax0, out ClipTrackIndax0)) return;

            _FormatterProperty = _ParentTrack.GetFormatterCustomProperty(ClipTrackIndax0);

            if (_FormatterProperty != null)
            {
                _opbag.UpdateValues(_FormatterProperty);

                UpdateFormatterParameter();
                // The mode is updated before frames, keyframes and smoothing, because each of
                // these branches on _mode.
                UpdateMode();
                UpdateFrames();
                UpdateKeyFrames();
                UpdatePath();
                UpdateSmoothInterpolation();
            }
        }

        /// <summary>
        /// Prepares the clip's formatter for editing. It makes sure the scaler mode includes
        /// Custom, reads the formatter id and property, and builds a property bag and presets. It
        /// then sets up the formatter maths and the frame models, refreshes all derived state and
        /// picks the matching preset. Any missing piece ends initialization silently.
        /// </summary>
        void InitFormatter()
        {
            if (Source == null || _ParentTrack == null || _TransportModel == null || CommandSequence == null) return;

            uint TrackSequenceIndax0;
            uint ClipTrackIndax0;
            if (false == _ParentSequence.GetTrackAndIndex(Source.ObjectId, out TrackSequenceIndax0, out ClipTrackIndax0)) return;

            _FormatterMode = _ParentTrack.GetFormatterScalerMode(ClipTrackIndax0);
            // If the clip's scaler mode lacks the Custom flag, a command adds it, and failing to
            // do so abandons initialization. The mode is read again afterwards, so the stored
            // value reflects the command's result.
            if ((_FormatterMode & FormatterScalerModes.Custom) != FormatterScalerModes.Custom)
                if (false == SetFormatterModeCustomGALROZA(TrackSequenceIndax0, ClipTrackIndax0))
                    return;

            _FormatterMode = _ParentTrack.GetFormatterScalerMode(ClipTrackIndax0);
            OnPropertyChanged("FormatterMode");

            _formatterID = _ParentTrack.GetFormatter(ClipTrackIndax0);
            if (_formatterID.IsInvalid()) return;

            _FormatterProperty = _ParentTrack.GetFormatterCustomProperty(ClipTrackIndax0);
            if (_FormatterProperty == null) return;

            // A new bag is created for each clip, and its edits are routed to
            // OnFormatterBagChanged.
            _opbag = new OperatorPropertyBag();
            if (false == _opbag.Init(_FormatterProperty, 0, false, false)) return;
            _opbag.BagChanged += OnFormatterBagChanged;
            OnPropertyChanged("FormatterBag");

            _FormatterPresets = _opbag.Presets;
            OnPropertyChanged("FormatterPresets");

            // Reads the preview's pixel size, which SetClip has already made sure is non-null
            // before calling here.
            InitFormatterMaths();

            // The frame models are initialized and subscribed each time a clip is set. Any
            // earlier handler is removed first, so each model keeps a single handler.
            _staticFrameModel.Init(this, Application.Current.Resources["Skin02_PZFrameColor1active_Brush"] as Brush);
            _staticFrameModel.PropertyChanged -= OnFrameModelPropertyChanged;
            _staticFrameModel.PropertyChanged += OnFrameModelPropertyChanged;

            _startFrameModel.Init(this, Application.Current.Resources["Skin02_PZFrameColor2active_Brush"] as Brush);
            _startFrameModel.PropertyChanged -= OnFrameModelPropertyChanged;
            _startFrameModel.PropertyChanged += OnFrameModelPropertyChanged;

            _endFrameModel.Init(this, Application.Current.Resources["Skin02_PZFrameColor3active_Brush"] as Brush);
            _endFrameModel.PropertyChanged -= OnFrameModelPropertyChanged;
            _endFrameModel.PropertyChanged += OnFrameModelPropertyChanged;

            _keyframesFrameModel.Init(this, Application.Current.Resources["Skin02_PZKeyCurveactive_Brush"] as Brush);
            _keyframesFrameModel.PropertyChanged -= OnFrameModelPropertyChanged;
            _keyframesFrameModel.PropertyChanged += OnFrameModelPropertyChanged;

            // The path model gets no PropertyChanged handler, so user edits reach the clip only
            // through the frame models, the bag and the strip.
            _keyframesPathModel.Init(this, Application.Current.Resources["Skin02_PZKeyCurveactive_Brush"] as Brush);

            // Cleared so a property saved for another clip cannot be restored here. UpdateMode
            // sets it again if this clip is already in keyframe mode.
            _LastSavedAnimatedFormatterProperty = null;
            
            UpdateFormatterParameter();
            UpdateMode();
            UpdateFrames();
            UpdateKeyFrames();
            UpdatePath();
            UpdateSmoothInterpolation();

            // Picks the preset whose values the loaded property matches.
            CurrentFormatterPresetFromParameters();
        }

        /// <summary>
        /// Scaler mode flags as read from the track. InitFormatter makes sure they include Custom.
        /// </summary>
        FormatterScalerModes _FormatterMode;

        public FormatterScalerModes FormatterMode
        {
            get { return _FormatterMode; }
        }

        /// <summary>
        /// The clip's formatter property, whose zoom, x and y parameters are indexed by PZParam
        /// values. It is null until InitFormatter or UpdateFormatter finds one, and most update
        /// methods return early while it is null.
        /// </summary>
        IOperatorProperty _FormatterProperty;

        /// <summary>
        /// Set by UpdateMode whenever the clip is found in Keyframes mode.
        /// KeyframedModeCommandExecute re-applies it when switching from Static, which brings back
        /// the earlier keyframe motion.
        /// </summary>
        IOperatorProperty _LastSavedAnimatedFormatterProperty;

        public IOperatorProperty CurrentFormatterProperty
        {
            get { return _FormatterProperty; }
        }

        /// <summary>
        /// Property bag bound to the formatter property. It is created by InitFormatter and
        /// refreshed by UpdateFormatter, and its current position follows the player's
        /// clip-relative position.
        /// </summary>
        OperatorPropertyBag _opbag;

        /// <summary>
        /// Null until InitFormatter has built the bag.
        /// </summary>
        public ValuePropertyBag FormatterBag
        {
            get
            {
                if (_opbag == null) return null;
                return _opbag.TheBag;
            }
        }

        /// <summary>
        /// Turns a bag edit into interpolation actions; other kinds of actions are ignored. The
        /// actions first get the time interpolation that matches the smoothing state. In Keyframes
        /// mode they are then rewritten into keys or anchors at the current position. Finally they
        /// are sent, with Dragging taken from the sender.
        /// </summary>
        void OnFormatterBagChanged(ValuePropertyBase sender, String propertyName)
        {
            Object actions;
            Object parameters;
            _opbag.GetActionsForModifiedProperty(sender, out actions, out parameters);

            if (actions is OperatorInterpolationAction[])
            {
                OperatorInterpolationAction[] oia = actions as OperatorInterpolationAction[];
                CheckOperatorInterpolationActionsForSmooth(oia);
                ChangeOperatorInterpolationActionsForKeyframsMode(ref oia);
                // Dragging is set before sending because ModifyFormatterInterpolationGALROZA uses
                // it for Simulate and for pausing playback.
                Dragging = sender.Changing;
                ModifyFormatterInterpolationGALROZA(oia);
            }
        }

        public PZParameter CurrentFormatterParameter
        {
            get { return _FormatterParameter; }
        }

        /// <summary>
        /// Recomputes zoom, x and y at the player position. It raises the change only when one of
        /// the three values differs, using exact double comparison.
        /// </summary>
        void UpdateFormatterParameter()
        {
            if (_player == null) return;
            PZParameter fp = _FormatterParameter;
            _FormatterParameter = PZParameterFromIOperatorProperty(_player.Position);
            if (fp.x != _FormatterParameter.x || fp.y != _FormatterParameter.y || fp.zoom != _FormatterParameter.zoom)
                OnPropertyChanged("FormatterParameter");
        }

        /// <summary>
        /// Takes an absolute timeline time and samples at the clip-relative time. For example, with
        /// the player start at 10s, a position of 12.5s samples the parameters at 2.5s. It returns
        /// a fresh PZParameter when the property or the player is missing.
        /// </summary>
        PZParameter PZParameterFromIOperatorProperty(MTime pos)
        {
            PZParameter pZParameter = new PZParameter();

            if (_FormatterProperty == null || _player == null) return pZParameter;

            pos -= _player.Start;

            // Each parameter is read by its PZParam index, and its interpolated value is cast to a
            // double-typed value.
            pZParameter.zoom = ((TypedParameterValue<double>)_FormatterProperty.Parameters[(int)PZParam.zoom].InterpolatedValue(pos)).Value;
            pZParameter.x = ((TypedParameterValue<double>)_FormatterProperty.Parameters[(int)PZParam.x].InterpolatedValue(pos)).Value;
            pZParameter.y = ((TypedParameterValue<double>)_FormatterProperty.Parameters[(int)PZParam.y].InterpolatedValue(pos)).Value;

            return pZParameter;
        }

        IList<IOperatorPreset> _FormatterPresets;

        public IList<IOperatorPreset> FormatterPresets { get { return _FormatterPresets; } }

        IOperatorPreset _CurrentFormatterPreset;

        /// <summary>
        /// Setting a different non-null preset applies it to the clip by name through a preset
        /// command, while null only clears the selection. The edit methods assign null before their
        /// own commands, so the selection does not show a preset after the values change.
        /// </summary>
        public IOperatorPreset CurrentFormatterPreset
        {
            get { return _CurrentFormatterPreset; }
            set
            {
                if (_CurrentFormatterPreset != value)
                {
                    _CurrentFormatterPreset = value;

                    if (_CurrentFormatterPreset != null)
                    {
                        SetFormatterPresetGALROZA();
                    }

                    OnPropertyChanged("CurrentFormatterPreset");
                }
            }
        }

        /// <summary>
        /// Writes the field directly instead of using the setter, so no preset command is sent. An
        /// IsPresetOrDefault result of 0 selects the first preset in the list. Any other value
        /// selects the preset with that id, with the last match winning, and leaves nothing
        /// selected when no id matches.
        /// </summary>
        void CurrentFormatterPresetFromParameters()
        {
            if (_FormatterProperty == null || _FormatterPresets == null) return;

            IEffectManager effectManager = PublicInterface.Get<IEffectManager>();
            if (effectManager == null) return;

            _CurrentFormatterPreset = null;

            int presetID = effectManager.IsPresetOrDefault(_FormatterProperty, null);
            if (presetID == 0)
            {
                _CurrentFormatterPreset = _FormatterPresets[0];
            }
            else
            {
                foreach (IOperatorPreset preset in _FormatterPresets)
                {
                    if (preset.PresetID == presetID)
                        _CurrentFormatterPreset = preset;
                }
            }

            OnPropertyChanged("CurrentFormatterPreset");
        }

        /// <summary>
        /// Adds the Custom flag to the clip's scaler mode and keeps its other flags: the new mode
        /// is the current mode OR Custom. The change is sent as a non-simulated command and needs
        /// CanDo, a context lock and a successful execution. The document is then refreshed, so the
        /// caller's next read of the mode sees the flag.
        /// </summary>
        Boolean SetFormatterModeCustomGALROZA(uint TrackSequenceIndax, uint ClipTrackIndax)
        {
            if (_cmdRegistry == null || CommandSequence == null || _document == null) return false;

            FormatterScalerModes mode = _ParentTrack.GetFormatterScalerMode(ClipTrackIndax);

            ISetFormatterModesCommand cmd = _cmdRegistry.CreateCommand<ISetFormatterModesCommand>();
            if (cmd == null) return false;

            cmd.SetEditMode(SequenceEditMode.None);
            cmd.SetSequence(_ParentSequence.ObjectId);
            cmd.TrackIndex = TrackSequenceIndax;
            cmd.ClipIndex = ClipTrackIndax;
            cmd.Simulate = false;
    
            FormatterScalerModes mode1 = mode | FormatterScalerModes.Custom;
            cmd.ScalerMode = mode1;

            if (!cmd.CanDo()) return false;
            if (false == CommandSequence.TryLockContext(cmd, 0)) return false;
            if (false == DoCommandExecute(cmd)) return false;
            _document.Refresh();
            return true;
        }

        /// <summary>
        /// The main path for keyframe and value edits. It clears the preset selection, pauses
        /// forward playback during a drag and sends the actions with Simulate equal to Dragging.
        /// Each drag step is therefore sent simulated, and the step after the drag ends is not.
        /// EffectDuration is the player's span; for example, a start of 9s and an end of 15.5s give
        /// 6.5s.
        /// </summary>
        Boolean ModifyFormatterInterpolationGALROZA(OperatorInterpolationAction[] actions)
        {
            if (_cmdRegistry == null || _ParentSequence == null || _ParentTrack == null || _player == null) return false;

            uint nTrackSequenceIndax;
            uint nClipTrackIndax;
            if (false == _ParentSequence.GetTrackAndIndex(Source.ObjectId, out nTrackSequenceIndax, out nClipTrackIndax)) return false;

            IFormatterInterpolationCommand cmd = _cmdRegistry.CreateCommand<IFormatterInterpolationCommand>();
            if (cmd == null) return false;

            CurrentFormatterPreset = null;

            if (_Dragging && _player != null && _player.State == PlayerStates.PlayFwd)
                _player.Pause();

            cmd.SetEditMode(SequenceEditMode.None);
            cmd.SetSequence(_ParentSequence.ObjectId);
            cmd.TrackIndex = nTrackSequenceIndax;
            cmd.ClipIndex = nClipTrackIndax;
            cmd.SetActions(actions);
            cmd.Simulate = Dragging;
            cmd.EffectDuration = _player.End - _player.Start;

            if (false == CommandSequence.TryLockContext(cmd, 0)) return false;
            // The drag flag is also passed to DoCommandExecute.
            return DoCommandExecute(cmd, this._Dragging);
        }

        /// <summary>
        /// Applies the selected preset to the clip by its name. Called only from the
        /// CurrentFormatterPreset setter with a non-null preset.
        /// </summary>
        Boolean SetFormatterPresetGALROZA()
        {
            if (_cmdRegistry == null || _ParentSequence == null || _ParentTrack == null || _player == null || _CurrentFormatterPreset == null) return false;

            uint nTrackSequenceIndax;
            uint nClipTrackIndax;
            if (false == _ParentSequence.GetTrackAndIndex(Source.ObjectId, out nTrackSequenceIndax, out nClipTrackIndax)) return false;

            IFormatterPropertyPresetCommand cmd = _cmdRegistry.CreateCommand<IFormatterPropertyPresetCommand>();
            if (cmd == null) return false;

            cmd.SetEditMode(SequenceEditMode.None);
            cmd.SetSequence(_ParentSequence.ObjectId);
            cmd.TrackIndex = nTrackSequenceIndax;
            cmd.ClipIndex = nClipTrackIndax;
            cmd.Simulate = false;
            cmd.EffectDuration = _player.End - _player.Start;

            cmd.SetPresetName(_CurrentFormatterPreset.PresetName);

            if (false == CommandSequence.TryLockContext(cmd, 0)) return false;
            return DoCommandExecute(cmd);
        }

        /// <summary>
        /// Sends a single parameter action for the given parameter ids, built the same way as the
        /// other formatter commands.
        /// </summary>
        Boolean ModifyFormatterParametersGALROZA(OperatorParameterAction action, int[] ParamIDs)
        {
            if (_cmdRegistry == null || _ParentSequence == null || _ParentTrack == null || _player == null) return false;

            uint nTrackSequenceIndax;
            uint nClipTrackIndax;
            if (false == _ParentSequence.GetTrackAndIndex(Source.ObjectId, out nTrackSequenceIndax, out nClipTrackIndax)) return false;

            IFormatterPropertyParameterCommand cmd = _cmdRegistry.CreateCommand<IFormatterPropertyParameterCommand>();
            if (cmd == null) return false;

            cmd.SetEditMode(SequenceEditMode.None);
            cmd.SetSequence(_ParentSequence.ObjectId);
            cmd.TrackIndex = nTrackSequenceIndax;
            cmd.ClipIndex = nClipTrackIndax;
            cmd.Simulate = false;
            cmd.EffectDuration = _player.End - _player.Start;

            cmd.SetAction(action);
            cmd.SetParameterIDs(ParamIDs);

            if (false == CommandSequence.TryLockContext(cmd, 0)) return false;
            return DoCommandExecute(cmd);
        }

        /// <summary>
        /// Requests a change of interpolation mode. _mode itself is not set here. It changes when
        /// the document change comes back and UpdateMode reads the new keyframes.
        /// </summary>
        Boolean ModifyFormatterInterpolationModeGALROZA(FormatterInterpolationMode mode)
        {
            if (_cmdRegistry == null || _ParentSequence == null || _ParentTrack == null || _player == null) return false;

            uint nTrackSequenceIndax;
            uint nClipTrackIndax;
            if (false == _ParentSequence.GetTrackAndIndex(Source.ObjectId, out nTrackSequenceIndax, out nClipTrackIndax)) return false;

            IFormatterPropertyInterpolationModeCommand cmd = _cmdRegistry.CreateCommand<IFormatterPropertyInterpolationModeCommand>();
            if (cmd == null) return false;

            cmd.SetEditMode(SequenceEditMode.None);
            cmd.SetSequence(_ParentSequence.ObjectId);
            cmd.TrackIndex = nTrackSequenceIndax;
            cmd.ClipIndex = nClipTrackIndax;
            cmd.Simulate = false;
            cmd.EffectDuration = _player.End - _player.Start;

            cmd.InterpolationMode = mode;

            if (false == CommandSequence.TryLockContext(cmd, 0)) return false;
            return DoCommandExecute(cmd);
        }

        /// <summary>
        /// Replaces the clip's whole formatter property. This is used to apply an automatically
        /// detected motion and to restore the saved keyframe motion.
        /// </summary>
        Boolean SetPropertyGALROZA(IOperatorProperty NewProp)
        {
            if (_cmdRegistry == null || _ParentSequence == null || _ParentTrack == null || _player == null || NewProp == null) return false;

            uint nTrackSequenceIndax;
            uint nClipTrackIndax;
            if (false == _ParentSequence.GetTrackAndIndex(Source.ObjectId, out nTrackSequenceIndax, out nClipTrackIndax)) return false;

            CurrentFormatterPreset = null;

            IFormatterPropertySetCommand cmd = _cmdRegistry.CreateCommand<IFormatterPropertySetCommand>();
            if (cmd == null) return false;

            cmd.SetEditMode(SequenceEditMode.None);
            cmd.SetSequence(_ParentSequence.ObjectId);
            cmd.TrackIndex = nTrackSequenceIndax;
            cmd.ClipIndex = nClipTrackIndax;
            cmd.Simulate = false;
            cmd.EffectDuration = _player.End - _player.Start;

            cmd.SetNewProp(NewProp);

            if (false == CommandSequence.TryLockContext(cmd, 0)) return false;
            return DoCommandExecute(cmd);
        }

        ICommandRegistry _cmdRegistry = null;

        StateModelCommand _StaticModeCommand;

        public ICommand StaticModeCommand { get { return _StaticModeCommand;  } }

        private void StaticModeCommandExecute(object Parameter)
        {
            SetMode(FormatterInterpolationMode.Static);
        }

        StateModelCommand _KeyframesStartEndModeCommand;

        public ICommand KeyframesStartEndModeCommand { get { return _KeyframesStartEndModeCommand; } }

        /// <summary>
        /// From Static, an available region detector turns this command into an automatic start/end
        /// motion instead of a plain mode change. Otherwise it requests the start/end mode.
        /// </summary>
        private void KeyframesStartEndModeCommandExecute(object Parameter)
        {
            if (_mode == FormatterInterpolationMode.Static)
                if (PZAutoCommandCommandCanExecute(Parameter))
                {
                    PZAutoCommandCommandExecute(Parameter);
                    return;
                }
            SetMode(FormatterInterpolationMode.KeyframesStartEnd);
        }

        StateModelCommand _KeyframedModeCommand;
        public ICommand KeyframedModeCommand { get { return _KeyframedModeCommand; } }

        /// <summary>
        /// From Static, the priority is to restore the last saved keyframe motion, then to create
        /// an automatic motion, and only then to request the plain Keyframes mode.
        /// </summary>
        private void KeyframedModeCommandExecute(object Parameter)
        {
            if (_mode == FormatterInterpolationMode.Static && _LastSavedAnimatedFormatterProperty != null)
            {
                SetPropertyGALROZA(_LastSavedAnimatedFormatterProperty);
                return;
            }
            if (_mode == FormatterInterpolationMode.Static)
                if (PZAutoCommandCommandCanExecute(Parameter))
                {
                    PZAutoCommandCommandExecute(Parameter);
                    return;
                }
            SetMode(FormatterInterpolationMode.Keyframes);
        }

        ModelCommand _PZAutoCommand;

        public ICommand PZAutoCommand { get { return _PZAutoCommand; } }

        /// <summary>
        /// Creates a start/end motion from detected regions of interest. The first region becomes
        /// the start frame and the second the end frame. Nothing is done without a detector or
        /// formatter support.
        /// </summary>
        private void PZAutoCommandCommandExecute(object Parameter)
        {
            IImageROIDetector detector = GetROIDetector();
            if (detector == null || iCFS == null) return;

            List<Rect> roi = new List<Rect>();
            detector.ROIType = ROIDetectionType.ABSimple;
            detector.TimeInterval = DisplayDuration;
            // Frame aspect is PixelX times pixel aspect divided by PixelY. For example, 1920 x 1.0
            // / 1080 gives about 1.778. The placeholder format has zero pixel sizes, so this needs
            // the sequence format from SetParentSequence.
            detector.FrameAspect = (double)_SequenceVideoFormat.PixelX.Value
                                 * _SequenceVideoFormat.PixelAspect.Value
                                 / (double)_SequenceVideoFormat.PixelY.Value;
            detector.SetContent(Source.ObjectId);
            // Analysis runs only when the detector has no stored metadata for this content.
            if (detector.IsMetadataAvailable == false)
                detector.Analyze();
            if (detector.IsMetadataAvailable == false || detector.ROIList == null || detector.ROIList.Count < 2)
            {
                // When detection gives fewer than two regions, the motion falls back to the whole
                // image zooming to its central half.
                roi.Add(new Rect(0.0, 0.0, 1.0, 1.0));
                roi.Add(new Rect(0.25, 0.25, 0.50, 0.50));
            }
            else
            {
                // Two regions are read here, which the check above guarantees.
                roi.Add(detector.ROIList[0]);
                roi.Add(detector.ROIList[1]);
            }
            // The detector is detached from the content once the regions have been copied out.
            detector.SetContent((ID)null);

            // Smoothing selects ease-in-out at keys, otherwise linear. A null result leaves the
            // clip unchanged.
            IOperatorProperty prop = iCFS.SetStartEndFrame(_FormatterProperty, roi[0], roi[1], 
                SmoothInterpolation ? TimeInterpolation.EaseInOutAtKey : TimeInterpolation.linear);

            if (prop != null)
            {
                SetPropertyGALROZA(prop);
            }
        }

        /// <summary>
        /// Only checks that a detector is available. The formatter support is checked when the
        /// command runs.
        /// </summary>
        private Boolean PZAutoCommandCommandCanExecute(object Parameter)
        {
            return GetROIDetector() != null;
        }

        /// <summary>
        /// Returns null when the analysis service is missing, when it has no region-of-interest
        /// analyzer, or when that analyzer is not an IImageROIDetector.
        /// </summary>
        IImageROIDetector GetROIDetector()
        {
            IContentAnalysisService analyzer = PublicInterface.Get<IContentAnalysisService>();
            if (analyzer == null) return null;

            IContentAnalyzer cropDetector = analyzer.GetAnalyzer(ContentAnalyzerIdentifier.ImageROIDetector);
            if (cropDetector == null) return null;

            return cropDetector as IImageROIDetector;
        }

        ModelCommand _PZToggleKeyframeCommand;

        public ICommand PZToggleKeyframeCommand { get { return _PZToggleKeyframeCommand; } }

        /// <summary>
        /// Deletes the selected keyframe if there is one, and otherwise adds one at the current
        /// position.
        /// </summary>
        private void PZToggleKeyframeCommandExecute(Object parameter)
        {
            if (Keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe == null)
                PZAddKeyframeCommandExecute(parameter);
            else
                PZDeleteKeyframeCommandExecute(parameter);
        }

        ModelCommand _PZAddKeyframeCommand;

        public ICommand PZAddKeyframeCommand { get { return _PZAddKeyframeCommand; } }

        /// <summary>
        /// Adds a zoom key and inserts or replaces x and y anchors at the clip-relative position,
        /// using the current parameter values. The formatter therefore keeps its present look at
        /// that time.
        /// </summary>
        private void PZAddKeyframeCommandExecute(object Parameter)
        {
            if (!PZAddKeyframeCommandCanExecute(Parameter)) return;

            OperatorInterpolationAction[] actions = CreateAnchorInterpolationActions(_player.Position - _player.Start, _FormatterParameter);

            ModifyFormatterInterpolationGALROZA(actions);
        }

        /// <summary>
        /// Adding is allowed only in Keyframes mode and away from the range ends. Edits at the ends
        /// are applied as full keyframes by the frame-model and paste paths.
        /// </summary>
        private Boolean PZAddKeyframeCommandCanExecute(object Parameter)
        {
            return _mode == FormatterInterpolationMode.Keyframes && PositionAtStartOrEnd == false;
        }

        ModelCommand _PZDeleteKeyframeCommand;

        public ICommand PZDeleteKeyframeCommand { get { return _PZDeleteKeyframeCommand; } }

        /// <summary>
        /// Removes the zoom key and the x and y anchors at the time of the selected keyframe in the
        /// strip.
        /// </summary>
        private void PZDeleteKeyframeCommandExecute(object Parameter)
        {
            if (!PZDeleteKeyframeCommandCanExecute(Parameter)) return;

            OperatorInterpolationAction[] actions = CreateDeleteAnchorInterpolationActions(_Keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe.Time);

            ModifyFormatterInterpolationGALROZA(actions);
        }

        private Boolean PZDeleteKeyframeCommandCanExecute(object Parameter)
        {
            return _mode == FormatterInterpolationMode.Keyframes
                && _Keyframes != null
                && _Keyframes.Properties.SelectedKeyframeList != null
                && _Keyframes.Properties.SelectedKeyframeList.Properties.SelectedKeyframe != null
                && PositionAtStartOrEnd == false;
        }

        ModelCommand _PZCopyKeyframeCommand;

        public ICommand CopyKeyframeCommand { get { return _PZCopyKeyframeCommand; } }

        /// <summary>
        /// Puts the whole formatter property on the clipboard as XML. The root gets the
        /// clip-relative position as a CopyTime attribute, and the operator id XML is appended as a
        /// child. On paste, this lets the clipboard text be matched to the same operator type and
        /// sampled at the copied time.
        /// </summary>
        private void PZCopyKeyframeCommandExecute(object Parameter)
        {
            IOperatorProperty prop = _FormatterProperty;
            XmlDocument doc = prop.XML;
            MTime time = PositionInClip;
            doc.DocumentElement.SetAttribute("CopyTime", time.ToString());

            XmlDocument doc2 = prop.ID.XML;
            XmlNode node = doc.ImportNode(doc2.DocumentElement, true);
            doc.DocumentElement.AppendChild(node);

            ClipboardWrapper.SetText(doc.DocumentElement.OuterXml);
        }

        ModelCommand _PZPasteKeyframeCommand;

        public ICommand PasteKeyframeCommand { get { return _PZPasteKeyframeCommand; } }

        /// <summary>
        /// Samples the copied property at its copy time, not at the current position, so the pasted
        /// values are those shown when it was copied. The duration is set to the current property's
        /// duration before sampling. At the range ends the values become full keyframes, and
        /// elsewhere anchors at the current position.
        /// </summary>
        private void PZPasteKeyframeCommandExecute(object Parameter)
        {
            IOperatorProperty prop;
            MTime copytime;
            if (GetPropFromClipboard(out prop, out copytime) == false) return;

            prop.Duration = _FormatterProperty.Duration;

            IList<IParameter> parameters = prop.Parameters;
            if (parameters == null || parameters.Count == 0) return;

            PZParameter PZ = new PZParameter(
                ((TypedParameterValue<double>)parameters[0].InterpolatedValue(copytime)).Value,
                ((TypedParameterValue<double>)parameters[1].InterpolatedValue(copytime)).Value,
                ((TypedParameterValue<double>)parameters[2].InterpolatedValue(copytime)).Value
            );

            OperatorInterpolationAction[] actions;
            if (PositionAtStartOrEnd)
            {
                actions = CreateKeyframeActions(
                    OperatorInterpolationActionType.AddKeyframe,
                    PZ,
                    SmoothInterpolation ? TimeInterpolation.EaseInOutAtKey : TimeInterpolation.linear);
            }
            else
            {
                actions = CreateAnchorInterpolationActions(_player.Position - _player.Start, PZ);
            }

            ModifyFormatterInterpolationGALROZA(actions);
        }

        /// <summary>
        /// Parses the clipboard on every query, so paste is available only while the clipboard
        /// holds a matching copy.
        /// </summary>
        private Boolean PZPasteKeyframeCommandCanExecute(object Parameter)
        {
            IOperatorProperty prop;
            MTime copytime;
            return GetPropFromClipboard(out prop, out copytime);
        }

        /// <summary>
        /// Reads a property copied by PZCopyKeyframeCommandExecute. The text must be XML whose root
        /// has a CopyTime attribute and whose first operator-id element matches the current
        /// formatter's id. CopyTime is parsed with Double.Parse, and the property is rebuilt
        /// through the operator manager. Both outputs keep their initial values on any rejection.
        /// </summary>
        Boolean GetPropFromClipboard(out IOperatorProperty prop, out MTime copytime)
        {
            prop = null;
            copytime = MTime.Unassigned;

            if (_FormatterProperty == null) return false;

            IOperatorManager opMan = PublicInterface.Get<IOperatorManager>();
            if (opMan == null) return false; 

            String str = ClipboardWrapper.GetText();
            if (String.IsNullOrEmpty(str)) return false;

            XmlDocument doc = new XmlDocument();
            // External resources referenced by the text are not resolved.
            doc.XmlResolver = null;
            try
            {
                doc.LoadXml(str);
            }
            catch (XmlException)
            {
            }
            // A load failure is caught above. Text with no root element, or whose root lacks
            // CopyTime, is rejected here.
            if (doc.DocumentElement == null) return false;
            if (!doc.DocumentElement.HasAttribute("CopyTime"))
                return false;

            XmlNodeList nodeList = doc.DocumentElement.GetElementsByTagName(OperatorIdXMLTags.ID_NodeName);
            if (nodeList == null || nodeList.Count == 0) return false;

            OperatorId opId = new OperatorId(nodeList[0] as XmlElement);
            if (opId != _FormatterProperty.ID) return false;

            copytime = new MTime(Double.Parse(doc.DocumentElement.GetAttribute("CopyTime")));

            prop = opMan.GetOperatorProperties(doc, false);

            if (prop == null) return false;
            return true;
        }

        ModelCommand _PZPrevKeyframeCommand;

        public ICommand PrevKeyframeCommand { get { return _PZPrevKeyframeCommand; } }

        /// <summary>
        /// Moves the strip to the previous keyframe. It is allowed only in Keyframes mode and after
        /// the range start.
        /// </summary>
        private void PZPrevKeyframeCommandExecute(object Parameter)
        {
            if (!PZPrevKeyframeCommandCanExecute(Parameter)) return;
            _Keyframes.PrevKeyframe();
        }

        private Boolean PZPrevKeyframeCommandCanExecute(object Parameter)
        {
            return _mode == FormatterInterpolationMode.Keyframes && _player.Position > _player.Start;
        }

        ModelCommand _PZNextKeyframeCommand;

        public ICommand NextKeyframeCommand { get { return _PZNextKeyframeCommand; } }

        /// <summary>
        /// Moves the strip to the next keyframe. It is allowed only in Keyframes mode and before
        /// the range end.
        /// </summary>
        private void PZNextKeyframeCommandExecute(object Parameter)
        {
            if (!PZNextKeyframeCommandCanExecute(Parameter)) return;
            _Keyframes.NextKeyframe();
        }

        private Boolean PZNextKeyframeCommandCanExecute(object Parameter)
        {
            return _mode == FormatterInterpolationMode.Keyframes && _player.Position < _player.End;
        }

        /// <summary>
        /// Mirrors the fullscreen command's State and raises FullScreen only when it changes.
        /// </summary>
        public bool FullScreen
        {
            get { return FullscreenCommand.State; }
            set
            {
                if (FullscreenCommand.State != value)
                {
                    FullscreenCommand.State = value;
                    OnPropertyChanged("FullScreen");
                }
            }
        }

        /// <summary>
        /// The command only enters fullscreen. Leaving it goes through the FullScreen setter.
        /// </summary>
        protected override void FullScreenCommandExecute(Object Parameter)
        {
            FullScreen = true;
        }

        ITransportModel _TransportModel = null;

        public ITransportModel TransportModel { get { return _TransportModel; } }

        PanAndZoomPlayer _player;

        /// <summary>
        /// Reacts only to Position. It pushes the clip-relative position to the bag and the
        /// keyframe strip and recomputes the current values. In Keyframes mode it also redraws the
        /// frames and refreshes the position-dependent commands. The other modes' frames are not
        /// refreshed here.
        /// </summary>
        void OnPlayerPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Position")
            {
                if (_opbag != null)
                    _opbag.CurrentPos = _player.Position - _player.Start;

                if (_Keyframes != null)
                    _Keyframes.PlayerPos = _player.Position - _player.Start;

                UpdateFormatterParameter();

                if (_mode == FormatterInterpolationMode.Keyframes)
                {
                    UpdateFrames();

                    _PZAddKeyframeCommand.OnCanExecuteChanged();
                    _PZPrevKeyframeCommand.OnCanExecuteChanged();
                    _PZNextKeyframeCommand.OnCanExecuteChanged();
                }

                OnPropertyChanged("Position");
                OnPropertyChanged("PositionInClip");
            }
        }

        /// <summary>
        /// Scrubbing counts as dragging, so edits made while scrubbing are sent simulated.
        /// </summary>
        void OnTransportPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsScrubbing")
                Dragging = _TransportModel.IsScrubbing;
        }

        /// <summary>
        /// Absolute timeline position. PositionInClip subtracts the player start; for example,
        /// start 10s and position 12.5s give 2.5s. Both return zero when there is no player.
        /// </summary>
        public MTime Position
        {
            get
            {
                if (_player != null) return _player.Position;

                return (MTime)0.0;
            }
        }

        public MTime PositionInClip
        {
            get
            {
                if (_player != null) return _player.Position - _player.Start;

                return (MTime)0.0;
            }
        }

        /// <summary>
        /// Visible only in Keyframes mode and only while the visible window begins exactly at the
        /// clip start.
        /// </summary>
        public Visibility ShowStartHandle
        {
            get
            {
                if (IsKeyframesMode == 0)
                    return Visibility.Hidden;
                if (VisibleStartTimeInClip != MTime.Zero)
                    return Visibility.Hidden;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Visible only in Keyframes mode and while the window's end equals the display duration.
        /// For example, with a range of 10s to 14s, a window starting 0s into the clip with a 4s
        /// span ends at 4 and shows the handle. A window starting 1s in ends at 5 and hides it.
        /// </summary>
        public Visibility ShowEndHandle
        {
            get
            {
                if (IsKeyframesMode == 0)
                    return Visibility.Hidden;
                if (VisibleStartTimeInClip + (MTime)VisibleTimespan != DisplayDuration)
                    return Visibility.Hidden;

                return Visibility.Visible;
            }
        }

        /// <summary>
        /// Length of the transport range, or zero when there is no transport.
        /// </summary>
        public MTime DisplayDuration
        {
            get {

                    MTime res = _TransportModel == null
                                ? MTime.Zero
                                : _TransportModel.Range_End - _TransportModel.Range_Start;
                    return res;
                }
        }

        Double _VisibleTimespan;

        /// <summary>
        /// A change also re-evaluates both handles, because ShowEndHandle depends on the span.
        /// </summary>
        public Double VisibleTimespan
        {
            get { return _VisibleTimespan; }
            set
            {
                if (_VisibleTimespan != value)
                {
                    _VisibleTimespan = value;
                    OnPropertyChanged("VisibleTimespan");
                    OnPropertyChanged("ShowStartHandle");
                    OnPropertyChanged("ShowEndHandle");
                }
            }
        }

        Double _VisibleStartTime;

        /// <summary>
        /// Takes an absolute time and converts it to the in-clip offset only when the range start
        /// is assigned. For example, 11s with a range start of 10s gives 1s.
        /// </summary>
        public Double VisibleStartTime
        {
            get { return _VisibleStartTime; }
            set
            {
                if (_VisibleStartTime != value)
                {
                    _VisibleStartTime = value;
                    OnPropertyChanged("VisibleStartTime");

                    if (_TransportModel.Range_Start.IsAssigned)
                    {
                        _VisibleStartTimeInClip = (MTime)_VisibleStartTime - _TransportModel.Range_Start;
                        OnPropertyChanged("VisibleStartTimeInClip");
                        OnPropertyChanged("ShowStartHandle");
                        OnPropertyChanged("ShowEndHandle");
                    }
                }
            }
        }

        public MTime VisibleStartTimeInClip
        {
            get { return _VisibleStartTimeInClip; }
        }

        /// <summary>
        /// Decides which end brush lights up during a drag. For example, with a span of 10s to 14s,
        /// 11s gives 1 &lt; 3, so true. The midpoint 12s gives 2 &lt; 2, so false, and ties count
        /// as closer to the end.
        /// </summary>
        public bool PositionCloserToStart
        {
            get
            {
                if (_player == null) return true;

                return (_player.Position - _player.Start) < (_player.End - _player.Position);
            }
        }

        /// <summary>
        /// Uses exact time equality, so only a position exactly on the start or end counts.
        /// </summary>
        public bool PositionAtStartOrEnd
        {
            get
            {
                if (_player == null) return false;

                return (_player.Position == _player.Start || _player.Position == _player.End);
            }
        }

        /// <summary>
        /// Sets the clip's span including transition overlaps: start is rec-in minus overlap-in,
        /// and end is start plus duration plus both overlaps. For example, rec-in 10s, overlap-in
        /// 1s, duration 5s and overlap-out 0.5s give 9s to 15.5s. Player, transport and keyframe
        /// strip all take this span, and the visible window covers it.
        /// </summary>
        void UpdateRange()
        {
            if (Source == null || _ParentTrack == null || _TransportModel == null)
            {
                return;
            }

            uint clipIndex = _ParentTrack.GetClipIndex(Source.ObjectId);
            MTime overlapin = _ParentTrack.GetOverlapIn(clipIndex);
            MTime overlapout = _ParentTrack.GetOverlapOut(clipIndex);
            MTime start = _ParentTrack.GetRecIn(clipIndex) - overlapin;
            MTime duration = _ParentTrack.GetDuration(clipIndex);
            MTime end = start + duration + overlapin + overlapout;

            _player.Start = start;
            _player.End = end;
            _player.Position = start;
            // The frame length is copied only when the format has one assigned.
            if (_SequenceVideoFormat.FrameLength.IsAssigned)
            {
                _player.FrameLength = _SequenceVideoFormat.FrameLength;
            }
            _TransportModel.SetPlayer(_player, true);
            _TransportModel.VideoFormat = _SequenceVideoFormat;
            _TransportModel.MarkIn = start;
            _TransportModel.MarkOut = end;
            _TransportModel.Range_Start = start;
            _TransportModel.Range_End = end;
            _TransportModel.Position = start;
            // The seek offset is the range start, so the strip's times are clip-relative.
            _Keyframes.SeekOffset = start;
            _Keyframes.FrameLength = _SequenceVideoFormat.FrameLength;

            // The span is set before the start, because the start's setter re-evaluates the
            // handles using the transport's range start set above.
            VisibleTimespan = (Double)(end - start);
            VisibleStartTime = (Double)start;
        }

        /// <summary>
        /// Reads the sequence's video format at time zero. If the sequence is not a source or has
        /// no video info, the placeholder format from the constructor stays.
        /// </summary>
        public override void SetParentSequence(ISequence Sequence)
        {
            base.SetParentSequence(Sequence);

            if (_ParentSequence == null) return;
            ISource pSeqSrc = _ParentSequence.As<ISource>();
            if (pSeqSrc == null) return;

            VideoSourceInfo videoInfo;
            if (!pSeqSrc.GetVideoSourceInfo(new MTime(0.0), out videoInfo)) return;

            _SequenceVideoFormat = videoInfo.VideoFormat;
        }

        VideoFormat _SequenceVideoFormat;

        public VideoFormat SequenceVideoFormat { get { return _SequenceVideoFormat; } }

        /// <summary>
        /// Starts as Static. Only UpdateMode changes it, from the property's keyframes, so a mode
        /// request takes effect when the document change comes back.
        /// </summary>
        FormatterInterpolationMode _mode = FormatterInterpolationMode.Static;

        /// <summary>
        /// Derives the mode from the property. If keyframes are disabled on parameter 0, the mode
        /// is Static. Otherwise the first keyframe of parameter 1 decides: linear gives
        /// KeyframesStartEnd, and none gives Keyframes, whose property is also saved for restoring.
        /// Any other interpolation, or no keyframes, returns before any notification or
        /// command-state change.
        /// </summary>
        void UpdateMode()
        {
            if (_FormatterProperty == null || _FormatterProperty.Parameters[0] == null) return;
            if (_FormatterProperty.Parameters[0].KeyframesEnabled == false)
            {
                _mode = FormatterInterpolationMode.Static;
            }
            else
            {
                IList<Keyframe> keys = _FormatterProperty.Parameters[1].Keyframes;
                if (keys == null || keys.Count == 0) return;

                Keyframe key = keys[0];
                if (key.Interpolation == InterpolationTypes.linear)
                {
                    _mode = FormatterInterpolationMode.KeyframesStartEnd;
                }
                else if (keys[0].Interpolation == InterpolationTypes.none)
                {
                    _mode = FormatterInterpolationMode.Keyframes;
                    _LastSavedAnimatedFormatterProperty = _FormatterProperty;
                }
                else
                {
                    return;
                }
            }

            OnPropertyChanged("IsStaticMode");
            OnPropertyChanged("IsKeyframesStartEndMode");
            OnPropertyChanged("IsKeyframesMode");
            OnPropertyChanged("ShowKeyFramesFrame");

            // Exactly one mode command shows as active.
            _StaticModeCommand.State = _mode == FormatterInterpolationMode.Static;
            _KeyframesStartEndModeCommand.State = _mode == FormatterInterpolationMode.KeyframesStartEnd;
            _KeyframedModeCommand.State = _mode == FormatterInterpolationMode.Keyframes;

            _PZAddKeyframeCommand.OnCanExecuteChanged();
            _PZPrevKeyframeCommand.OnCanExecuteChanged();
            _PZNextKeyframeCommand.OnCanExecuteChanged();
        }

        /// <summary>
        /// Does nothing if the mode is already current. Otherwise it sends the mode command. When
        /// going from Static to Keyframes, it also moves the transport to the range start.
        /// </summary>
        public void SetMode(FormatterInterpolationMode mode)
        {
            if (mode == _mode) return;
            FormatterInterpolationMode oldmode = _mode;

            ModifyFormatterInterpolationModeGALROZA(mode);

            if (oldmode == FormatterInterpolationMode.Static && mode == FormatterInterpolationMode.Keyframes)
            {
                _TransportModel.Position = _TransportModel.Range_Start;
            }
        }

        /// <summary>
        /// Returns 1 or 0 instead of a bool. ShowStartHandle and ShowEndHandle compare
        /// IsKeyframesMode with 0.
        /// </summary>
        public int IsStaticMode
        {
            get
            {
                if (_mode == FormatterInterpolationMode.Static)
                    return 1;

                return 0;
            }
        }

        public int IsKeyframesStartEndMode
        {
            get
            {
                if (_mode == FormatterInterpolationMode.KeyframesStartEnd)
                    return 1;

                return 0;
            }
        }

        public int IsKeyframesMode
        {
            get
            {
                if (_mode == FormatterInterpolationMode.Keyframes)
                    return 1;

                return 0;
            }
        }

        public PanAndZoomFrameModel StaticFrameModel
        {
            get { return _staticFrameModel; }
        }

        public PanAndZoomFrameModel StartFrameModel
        {
            get { return _startFrameModel; }
        }

        public PanAndZoomFrameModel EndFrameModel
        {
            get { return _endFrameModel; }
        }

        public PanAndZoomFrameModel KeyframesFrameModel
        {
            get { return _keyframesFrameModel; }
        }

        /// <summary>
        /// Sets each visible frame model from the property. Static samples at the position and
        /// recomputes its inner grab rectangle. Start/end samples at the range start and end, which
        /// are clip times 0 and the span length. Keyframes mode samples all three.
        /// </summary>
        void UpdateFrames()
        {
            if (_FormatterProperty == null || _player == null) return;

            switch (_mode)
            {
                case FormatterInterpolationMode.Static:
                    if (_staticFrameModel != null)
                    {
                        PZParameter pz = PZParameterFromIOperatorProperty(_player.Position);
                        _staticFrameModel.SetParameters(pz);

                        _staticFrameModel.InnerGrabRect = InnerGrabCalculator.SetMaxInnerRect(_staticFrameModel);

                        OnPropertyChanged("StaticFrameModel");
                    }
                    break;
                case FormatterInterpolationMode.KeyframesStartEnd:
                    if (_startFrameModel != null && _endFrameModel != null)
                    {
                        PZParameter pz = PZParameterFromIOperatorProperty(_player.Start);
                        _startFrameModel.SetParameters(pz);
                        OnPropertyChanged("StartFrameModel");

                        pz = PZParameterFromIOperatorProperty(_player.End);
                        _endFrameModel.SetParameters(pz);
                        OnPropertyChanged("EndFrameModel");
                    }
                    break;
                case FormatterInterpolationMode.Keyframes:
                    if (_keyframesFrameModel != null)
                    {
                        PZParameter pz = PZParameterFromIOperatorProperty(_player.Position);
                        _keyframesFrameModel.SetParameters(pz);

                        OnPropertyChanged("KeyFramesFrameModel");
                    }

                    if (_startFrameModel != null && _endFrameModel != null)
                    {
                        PZParameter pz = PZParameterFromIOperatorProperty(_player.Start);
                        _startFrameModel.SetParameters(pz);
                        OnPropertyChanged("StartFrameModel");

                        pz = PZParameterFromIOperatorProperty(_player.End);
                        _endFrameModel.SetParameters(pz);
                        OnPropertyChanged("EndFrameModel");
                    }

                    // The frame at the current position goes first to the grab-rectangle
                    // calculation: the start frame at clip time 0, the end frame at the full
                    // duration, and otherwise the keyframes frame.
                    if (PositionInClip == MTime.Zero)
                    {
                        InnerGrabCalculator.CalculateInnerGrabRects(_startFrameModel, _endFrameModel, _keyframesFrameModel);
                    }
                    else if (PositionInClip == DisplayDuration)
                    {
                        InnerGrabCalculator.CalculateInnerGrabRects(_endFrameModel, _startFrameModel, _keyframesFrameModel);
                    }
                    else
                    {
                        InnerGrabCalculator.CalculateInnerGrabRects(_keyframesFrameModel, _endFrameModel, _startFrameModel);
                    }

                    break;
            }
        }

        /// <summary>
        /// Hidden outside Keyframes mode and while the start or end frame is being dragged.
        /// </summary>
        public Visibility ShowKeyFramesFrame
        {
            get
            {
                if (_mode != FormatterInterpolationMode.Keyframes ||
                    _startFrameModel.Dragging || _endFrameModel.Dragging)
                    return Visibility.Hidden;
                else
                    return Visibility.Visible;
            }
        }

        /// <summary>
        /// Handles only Parameter changes. The mode and the sending frame choose the action. The
        /// static frame sets the constant values. The start and end frames set keys at their range
        /// ends. The keyframes frame sets a key at an end or anchors elsewhere. Each case copies
        /// the frame's drag state into Dragging before sending.
        /// </summary>
        void OnFrameModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName != "Parameter") return;

            PanAndZoomFrameModel fModel = sender as PanAndZoomFrameModel;
            if (fModel == null) return;

            if (_mode == FormatterInterpolationMode.Static && sender == _staticFrameModel)
            {
                OperatorInterpolationAction[] actions = 
                    CreateKeyframeActions(OperatorInterpolationActionType.SetConstantValue, 
                                          fModel.Parameters, 
                                          TimeInterpolation.linear);
                Dragging = fModel.Dragging;
                ModifyFormatterInterpolationGALROZA(actions);
            }
            else if (_mode == FormatterInterpolationMode.Keyframes && sender == _startFrameModel)
            {
                // Moves the transport to the start first, because CreateKeyframeActions places
                // keys at the player position.
                if (_TransportModel.Position != _player.Start)
                    _TransportModel.Position = _player.Start;

                OperatorInterpolationAction[] actions =
                    CreateKeyframeActions(OperatorInterpolationActionType.AddKeyframe,
                                          fModel.Parameters,
                                          SmoothInterpolation ? TimeInterpolation.EaseInOutAtKey : TimeInterpolation.linear);
                Dragging = fModel.Dragging;
                ModifyFormatterInterpolationGALROZA(actions);
            }
            else if (_mode == FormatterInterpolationMode.Keyframes && sender == _endFrameModel)
            {
                // Moves the transport to the end for the same reason. The end key uses linear time
                // interpolation whatever the smoothing setting.
                if (_TransportModel.Position != _player.End)
                    _TransportModel.Position = _player.End;

                OperatorInterpolationAction[] actions =
                    CreateKeyframeActions(OperatorInterpolationActionType.AddKeyframe,
                                          fModel.Parameters,
                                          TimeInterpolation.linear);
                Dragging = fModel.Dragging;
                ModifyFormatterInterpolationGALROZA(actions);
            }
            else if (_mode == FormatterInterpolationMode.Keyframes && sender == _keyframesFrameModel)
            {
                // At either end the values become full keyframes. Elsewhere they become anchors at
                // the current clip-relative time.
                TimeInterpolation ti = SmoothInterpolation ? TimeInterpolation.EaseInOutAtKey : TimeInterpolation.linear;
                OperatorInterpolationAction[] actions;
                if (PositionAtStartOrEnd)
                {
                    actions = CreateKeyframeActions(OperatorInterpolationActionType.AddKeyframe,
                                          fModel.Parameters,
                                          ti);
                }
                else
                {
                    actions = CreateAnchorInterpolationActions(_player.Position - _player.Start, fModel.Parameters);
                }

                Dragging = fModel.Dragging;
                ModifyFormatterInterpolationGALROZA(actions);
            }
        }

        /// <summary>
        /// Builds one action per parameter, indexed by PZParam, all at the clip-relative position.
        /// Zoom gets a linear key with no anchors. X and y get keys with interpolation none and the
        /// given time interpolation. At clip time zero, x and y carry over the anchors of the
        /// existing first keyframe, so replacing the start key keeps the anchors.
        /// </summary>
        OperatorInterpolationAction[] CreateKeyframeActions(OperatorInterpolationActionType type, PZParameter param, TimeInterpolation ti)
        {
            OperatorInterpolationAction[] actions = new OperatorInterpolationAction[3];
            ParameterPoint[] anchors = null;

            for (int i = 0; i < 3; i++)
                actions[i].type = OperatorInterpolationActionType.AddKeyframe;

            actions[(int)PZParam.zoom].ParameterID = (int)PZParam.zoom;
            actions[(int)PZParam.zoom].key = new Keyframe(
                new ParameterPoint(new TypedParameterValue<double>(ParameterType.Double, param.zoom), _player.Position - _player.Start),
                null,
                InterpolationTypes.linear, TimeInterpolation.linear);

            actions[(int)PZParam.x].ParameterID = (int)PZParam.x;
            if (_player.Position - _player.Start == MTime.Zero && _FormatterProperty.GetParameter((int)PZParam.x).Keyframes.Count > 0)
            {
                Keyframe key = _FormatterProperty.GetParameter((int)PZParam.x).Keyframes[0];
                anchors = key.AnchorPoints;
            }
            // Drops any carried anchor that falls strictly inside the frame starting at the key
            // time, so no anchor sits within that frame of the new key.
            AlignAnchors(_player.Position - _player.Start, ref anchors);
            actions[(int)PZParam.x].key = new Keyframe(
                new ParameterPoint(new TypedParameterValue<double>(ParameterType.Double, param.x), _player.Position - _player.Start),
                anchors,
                InterpolationTypes.none, ti);

            actions[(int)PZParam.y].ParameterID = (int)PZParam.y;
            if (_player.Position - _player.Start == MTime.Zero && _FormatterProperty.GetParameter((int)PZParam.y).Keyframes.Count > 0)
            {
                anchors = _FormatterProperty.GetParameter((int)PZParam.y).Keyframes[0].AnchorPoints;
            }
            AlignAnchors(_player.Position - _player.Start, ref anchors);
            actions[(int)PZParam.y].key = new Keyframe(
                new ParameterPoint(new TypedParameterValue<double>(ParameterType.Double, param.y), _player.Position - _player.Start),
                anchors,
                InterpolationTypes.none, ti);
            return actions;
        }

        /// <summary>
        /// Uses the active skin brush while dragging and the normal one otherwise. White is the
        /// fallback when the resource is missing.
        /// </summary>
        public Brush StaticBrush
        {
            get
            {
                Brush brush;

                if (!Dragging)
                    brush = Application.Current.Resources["Skin02_PZFrameColor1normal_Brush"] as Brush;
                else
                    brush = Application.Current.Resources["Skin02_PZFrameColor1active_Brush"] as Brush;

                if (brush != null)
                    return brush;

                return Brushes.White;
            }
        }

        /// <summary>
        /// Active only while dragging with the position closer to the start, which also needs a
        /// player. Green is the fallback.
        /// </summary>
        public Brush StartBrush
        {
            get
            {
                Brush brush;

                if (!Dragging || _player == null || !PositionCloserToStart)
                    brush = Application.Current.Resources["Skin02_PZFrameColor2normal_Brush"] as Brush;
                else
                    brush = Application.Current.Resources["Skin02_PZFrameColor2active_Brush"] as Brush;

                if (brush != null)
                    return brush;

                return Brushes.Green;
            }
        }

        /// <summary>
        /// Active only while dragging with the position at or past the midpoint. Red is the
        /// fallback.
        /// </summary>
        public Brush EndBrush
        {
            get
            {
                Brush brush;

                if (!Dragging || _player == null || PositionCloserToStart)
                    brush = Application.Current.Resources["Skin02_PZFrameColor3normal_Brush"] as Brush;
                else
                    brush = Application.Current.Resources["Skin02_PZFrameColor3active_Brush"] as Brush;

                if (brush != null)
                    return brush;

                return Brushes.Red;
            }
        }

        /// <summary>
        /// Active while dragging. White is the fallback, and UpdateKeyFrames reads this brush's
        /// colour for the strip.
        /// </summary>
        public Brush KeyframesBrush
        {
            get
            {
                Brush brush;

                if (!Dragging)
                    brush = Application.Current.Resources["Skin02_PZKeyCurvenormal_Brush"] as Brush;
                else
                    brush = Application.Current.Resources["Skin02_PZKeyCurveactive_Brush"] as Brush;

                if (brush != null)
                    return brush;

                return Brushes.White;
            }
        }

        /// <summary>
        /// Besides the brushes, it decides whether formatter interpolation commands are simulated
        /// and whether forward playback pauses.
        /// </summary>
        Boolean _Dragging = false;

        public Boolean Dragging
        {
            get { return _Dragging; }
            set
            {
                if (_Dragging != value)
                {
                    _Dragging = value;
                    OnPropertyChanged("StaticBrush");
                    OnPropertyChanged("StartBrush");
                    OnPropertyChanged("EndBrush");
                    OnPropertyChanged("KeyframesBrush");
                    OnPropertyChanged("ShowKeyFramesFrame");
                }
            }
        }

        public PanAndZoomPathModel KeyframesPathModel
        {
            get { return _keyframesPathModel; }
        }

        /// <summary>
        /// Passes the current property, which may be null, to the path model.
        /// </summary>
        void UpdatePath()
        {
            if (_keyframesPathModel != null)
                _keyframesPathModel.SetProperty(_FormatterProperty);
        }

        public KeyframedParametersList Keyframes
        {
            get { return _Keyframes; }
        }

        /// <summary>
        /// The same instance is kept for the model's lifetime. UpdateKeyFrames only loads new
        /// contents into it, so the handlers attached in the constructor stay attached.
        /// </summary>
        public KeyframedParametersList _Keyframes;

        /// <summary>
        /// Zoom keyframes captured at the first ChangeRequest of a strip drag and cleared when the
        /// drag commits. Each step's offset therefore applies to the original times, not to the
        /// previous step's result.
        /// </summary>
        List<Keyframe> _dragstartkeys;

        /// <summary>
        /// Anchor points captured at the first ChangeRequest of a strip drag and cleared on commit,
        /// for the same reason.
        /// </summary>
        ParameterPoint[] _dragstartanchors;

        /// <summary>
        /// Rebuilds the strip from the zoom parameter alone. Each keyframe gives one item, plus one
        /// item per anchor point on that keyframe.
        /// </summary>
        void UpdateKeyFrames()
        {
            if (_FormatterProperty == null) return;

            IParameter parameter = _FormatterProperty.Parameters[(int)PZParam.zoom];

            if (parameter == null) return;

            if (parameter.Keyframes != null && parameter.Keyframes.Count != 0)
            {
                if (parameter.Keyframes[0].Interpolation == InterpolationTypes.none)
                {
                    // Error
                    SetMode(FormatterInterpolationMode.Static);
                    return;
                }
            }

            KeyframedParametersList kList = new KeyframedParametersList();
            kList.FrameLength = _SequenceVideoFormat.FrameLength;
            KeyframeList kl = new KeyframeList();
            kl.Properties.ParameterColor = (KeyframesBrush as SolidColorBrush).Color;
            
            if (parameter == null) return;
            foreach (Keyframe key in parameter.Keyframes)
            {
                KeyframeListItem kli = new KeyframeListItem(key);
                kl.Add(kli);

                ParameterPoint[] pps = key.AnchorPoints;
                if (pps != null)
                {
                    foreach (ParameterPoint pp in pps)
                    {
                        kli = new KeyframeListItem(key, pp);
                        kl.Add(kli);
                    }
                }
            }
            kList.Add(kl);
            
            // Loads into the existing list, so commands and handlers set on it are kept.
            _Keyframes.LoadNewList(kList);

            OnPropertyChanged("Keyframes");
        }

        /// <summary>
        /// Handles both the strip's properties and the selected list's properties. When a new list
        /// is selected, this handler subscribes to it, so its SelectedKeyframe changes also update
        /// whether Delete is available.
        /// </summary>
        private void OnKeyframesPropertiesChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "SelectedKeyframeList")
            {
                _PZDeleteKeyframeCommand.OnCanExecuteChanged();
                if (_Keyframes.Properties.SelectedKeyframeList != null)
                    _Keyframes.Properties.SelectedKeyframeList.Properties.PropertyChanged += OnKeyframesPropertiesChanged;
            }

            if (e.PropertyName == "SelectedKeyframe")
            {
                _PZDeleteKeyframeCommand.OnCanExecuteChanged();
            }
        }

        /// <summary>
        /// Applies a strip drag by a.MoveOffset. For x and y, anchors whose start time matches a
        /// dragged item move by the offset, aligned to the frame length. For example, an anchor at
        /// 2.0s dragged by 0.3s gives 2.3s before alignment. For zoom, an interior key at a
        /// matching time moves the same way. Commit ends the drag.
        /// </summary>
        void OnKeyframeChangeRequest(object sender, KeyframedParametersListChangeRequestArgs a)
        {
            if (a.Items == null) return;

            OperatorInterpolationAction[] actions = new OperatorInterpolationAction[3];

            for (int i = (int)PZParam.x; i <= (int)PZParam.y; ++i)
            {
                Keyframe key0 = _FormatterProperty.Parameters[i].Keyframes[0];
                if (_dragstartanchors == null)
                    _dragstartanchors = key0.AnchorPoints;
                if (_dragstartanchors != null && _dragstartanchors.Length > 0)
                {
                    List<ParameterPoint> pps = new List<ParameterPoint>(_dragstartanchors);
                    // On the first item, anchors that don't match are reset to their current
                    // values. Later items leave them alone, so a match found for an earlier item
                    // is not overwritten.
                    for (int j = 0; j < a.Items.Count; ++j)
                    {
                        for (int p = 0; p < _dragstartanchors.Length; ++p)
                        {
                            if (a.Items[j].Time == _dragstartanchors[p].Time)
                            {
                                MTime newTime = _dragstartanchors[p].Time + a.MoveOffset;
                                newTime.Align((double)_player.FrameLength);
                                // The moved anchor keeps its current value and only takes the new
                                // time.
                                pps[p] = new ParameterPoint(key0.AnchorPoints[p].Value, newTime);
                            }
                            else if (j == 0)
                                pps[p] = key0.AnchorPoints[p];
                        }
                    }
                    actions[i].type = OperatorInterpolationActionType.MofifyKeyframe;
                    actions[i].key = key0;
                    actions[i].ModifiedKey = new Keyframe(key0.key, pps.ToArray(), key0.Interpolation, key0.TimeInterpolation);
                    actions[i].ParameterID = i;
                }
            }

            // Zoom matching skips the first and last keys, so the range-end keys never move. When
            // several items match, the last one wins. With no match, the zoom action is none.
            if (_dragstartanchors != null && _dragstartanchors.Length > 0)
            {
                Keyframe newKey = new Keyframe();
                MTime newTime = MTime.Unassigned;

                if (_dragstartkeys == null)
                    _dragstartkeys = new List<Keyframe>(_FormatterProperty.Parameters[(int)PZParam.zoom].Keyframes);

                for (int j = 0; j < a.Items.Count; ++j)
                {
                    for (int i = 1; i < _dragstartkeys.Count - 1; ++i)
                    {
                        if (a.Items[j].Time == _dragstartkeys[i].key.Time)
                        {
                            Keyframe key = _dragstartkeys[i];
                            ParameterPoint pp = key.key;
                            newTime = pp.Time + a.MoveOffset;
                            newTime.Align((double)_player.FrameLength);
                            newKey = _dragstartkeys[i];
                        }
                    }
                }
                if (newTime.IsUnassigned)
                {
                    actions[(int)PZParam.zoom].type = OperatorInterpolationActionType.none;
                }
                else
                {
                    actions[(int)PZParam.zoom].type = OperatorInterpolationActionType.MofifyKeyframe;
                    actions[(int)PZParam.zoom].key = newKey;
                    actions[(int)PZParam.zoom].ModifiedKey = new Keyframe(new ParameterPoint(newKey.key.Value, newTime), null, 
                                                                            newKey.Interpolation, newKey.TimeInterpolation);
                    actions[(int)PZParam.zoom].ParameterID = (int)PZParam.zoom;
                }
            }

            // Commit ends the drag and clears both snapshots, so the next drag takes fresh ones.
            // The request is marked handled only when the command succeeds.
            Dragging = !a.Commit;
            if (!Dragging)
            {
                _dragstartanchors = null;
                _dragstartkeys = null;
            }

            if (ModifyFormatterInterpolationGALROZA(actions))
            {
                a.Handled = true;
            }
        }

        /// <summary>
        /// In Keyframes mode, and not at the range end, it collects the zoom, x and y values from
        /// the actions into a copy of the current parameters. These become anchors at the first
        /// action's key time between the ends, or full keyframes at the start. For example, a
        /// zoom-only edit to 1.5 at 2s gives anchors of zoom 1.5 with the current x and y at 2s.
        /// Other modes, or the end position, leave the actions unchanged.
        /// </summary>
        private void ChangeOperatorInterpolationActionsForKeyframsMode(ref OperatorInterpolationAction[] InterpolationActions)
        {
            if (_mode != FormatterInterpolationMode.Keyframes || _player.Position == _player.End)
                return;
            bool anchor = _player.Position != _player.Start;
            PZParameter pa = _FormatterParameter;
            bool Set = false;
            for (int i = 0; i < InterpolationActions.Length; ++i)
            {
                switch(InterpolationActions[i].ParameterID)
                {
                    case (int)PZParam.zoom:
                        ParameterPoint pp0 = InterpolationActions[i].key.key;
                        pa.zoom = (pp0.Value as TypedParameterValue<Double>).Value;
                        Set = true;
                        break;
                    case (int)PZParam.x:
                        ParameterPoint pp1 = InterpolationActions[i].key.key;
                        pa.x = (pp1.Value as TypedParameterValue<Double>).Value;
                        Set = true;
                        break;
                    case (int)PZParam.y:
                        ParameterPoint pp2 = InterpolationActions[i].key.key;
                        pa.y = (pp2.Value as TypedParameterValue<Double>).Value;
                        Set = true;
                        break;
                }
            }
            if (Set == true)
            {
                if (anchor == true)
                {
                    InterpolationActions = CreateAnchorInterpolationActions(InterpolationActions[0].key.key.Time, pa);
                }
                else
                {
                    InterpolationActions = CreateKeyframeActions(OperatorInterpolationActionType.AddKeyframe,
                                                                 pa, 
                                                                 SmoothInterpolation ? TimeInterpolation.EaseInOutAtKey : TimeInterpolation.linear);
                }
            }
        }

        /// <summary>
        /// Removes the zoom key at the time. For x and y, it removes the first anchor at exactly
        /// that time from the first keyframe. AlignAnchors then also drops any anchor strictly
        /// inside that frame. Each position key is rebuilt with the reduced anchor list.
        /// </summary>
        private OperatorInterpolationAction[] CreateDeleteAnchorInterpolationActions(MTime time)
        {
            OperatorInterpolationAction[] actions = new OperatorInterpolationAction[3];

            actions[0].type = OperatorInterpolationActionType.RemoveKeyframe;
            actions[0].key = new Keyframe(new ParameterPoint(null, time), null, InterpolationTypes.linear, TimeInterpolation.linear);
            actions[0].ParameterID = (int)PZParam.zoom;

            for (int i = (int)PZParam.x; i <= (int)PZParam.y; ++i)
            {
                Keyframe key = _FormatterProperty.Parameters[i].Keyframes[0];
                ParameterPoint[] anchors = key.AnchorPoints;
                List<ParameterPoint> pps = new List<ParameterPoint>();

                if (anchors != null && anchors.Length > 0)
                {
                    pps = new List<ParameterPoint>(anchors);
                }

                for (int j = 0; j < pps.Count; ++j)
                {
                    if (pps[j].Time == time)
                    {
                        pps.RemoveAt(j);
                        break;
                    }
                }

                AlignAnchors(time, ref pps);
                
                actions[i].type = OperatorInterpolationActionType.MofifyKeyframe;
                actions[i].key = key;
                actions[i].ModifiedKey = new Keyframe(key.key,
	                                                   pps.ToArray(),
	                                                   key.Interpolation, key.TimeInterpolation);
                actions[i].ParameterID = i;
            }
            return actions;
        }

        /// <summary>
        /// Returns actions in zoom, x, y order for one time and one set of values.
        /// </summary>
        private OperatorInterpolationAction[] CreateAnchorInterpolationActions(MTime time, PZParameter PZ)
        {
            return new OperatorInterpolationAction[] 
                { CreateAnchorInterpolationAction((int)PZParam.zoom, time, PZ.zoom),
                  CreateAnchorInterpolationAction((int)PZParam.x, time, PZ.x),
                  CreateAnchorInterpolationAction((int)PZParam.y, time, PZ.y)
                };
        }

        /// <summary>
        /// Zoom gets a plain linear key at the time. X and y edit the first keyframe's anchor list
        /// in time order. An anchor at the same time is replaced; otherwise the new one goes before
        /// the first later anchor, or at the end if none is later. For example, with anchors at 1
        /// and 3, time 2 gives 1, 2, 3, time 3 replaces, and time 4 appends.
        /// </summary>
        OperatorInterpolationAction CreateAnchorInterpolationAction(int ParameterID, MTime time, double value)
        {
            ParameterPoint pp = new ParameterPoint(new TypedParameterValue<double>(ParameterType.Double, value), time);
            OperatorInterpolationAction ope = new OperatorInterpolationAction();

            if (ParameterID == (int)PZParam.zoom)
            {
                ope.type = OperatorInterpolationActionType.AddKeyframe;
                ope.key = new Keyframe(pp, null, InterpolationTypes.linear, TimeInterpolation.linear);
                ope.ParameterID = (int)PZParam.zoom;

                return ope;
            }

            Keyframe key = _FormatterProperty.Parameters[ParameterID].Keyframes[0];
            ParameterPoint[] anchors = key.AnchorPoints;
            List<ParameterPoint> pps = new List<ParameterPoint>();

            if (anchors != null && anchors.Length > 0)
            {
                pps = new List<ParameterPoint>(anchors);
            }

            int so = pps.Count;
            int mod = -1;
            foreach (ParameterPoint point in pps)
            {
                if (point.Time == time)
                {
                    mod = pps.IndexOf(point);
                    break;
                }
                else if (point.Time > time)
                {
                    so = pps.IndexOf(point);
                    break;
                }
            }
            if (mod != -1)
            {
                pps[mod] = pp;
            }
            else
            {
                pps.Insert(so, pp);
            }
            AlignAnchors(time, ref pps);
            
            ope.type = OperatorInterpolationActionType.MofifyKeyframe;
            ope.key = key;
            ope.ModifiedKey = new Keyframe(key.key,
                                                  pps.ToArray(),
	                                                  key.Interpolation, key.TimeInterpolation);
            ope.ParameterID = ParameterID;
            return ope;
        }

        /// <summary>
        /// Removes anchors lying strictly between the frame start that Trunc gives for the time and
        /// the next frame start. For example, with a frame length of 0.04 and a time of 2.0, an
        /// anchor at 2.02 is removed, while anchors at 2.0 and 2.04 stay. It returns true only when
        /// something was removed, and false for an unknown or infinite frame length or an empty
        /// list.
        /// </summary>
        private Boolean AlignAnchors(MTime time, ref List<ParameterPoint> anchors)
        {
            MTime ft = Keyframes.FrameLength;
            if (ft.IsUnassigned || ft.IsInfinity || anchors == null || anchors.Count == 0)
                return false;
            MTime ft0 = time.Trunc((double)ft);
            MTime ft1 = ft0 + ft;
            bool dell = false;
            for (int i = 0; i < anchors.Count; ++i)
            {
                MTime ancpost = anchors[i].Time;
                if (ancpost > ft0 && ancpost < ft1)
                {
                    anchors.RemoveAt(i);
                    --i;
                    dell = true;
                }
            }
            return dell;
        }

        /// <summary>
        /// The caller's array is replaced only when an anchor was removed; otherwise it is left as
        /// it was.
        /// </summary>
        private Boolean AlignAnchors(MTime time, ref ParameterPoint[] anchors)
        {
            if (anchors == null) return false;
            List<ParameterPoint> anchors0 = new List<ParameterPoint>(anchors);
            if (AlignAnchors(time, ref anchors0) == false) return false;
            anchors = anchors0.ToArray();
            return true;
        }

        public string PART_DownButtonToolTipText { get { return StringTranslator.GetString("MediaEditor.SubEditors.AV.ClipEditor.LeftKeyframeToolTip"); } }

        public string PART_UpButtonToolTipText { get { return StringTranslator.GetString("MediaEditor.SubEditors.AV.ClipEditor.RightKeyframeToolTip"); } }

        /// <summary>
        /// Smoothing is meaningful only for animated modes.
        /// </summary>
        public Boolean CanSmoothInterpolation { get { return (_mode != FormatterInterpolationMode.Static); } }

        Boolean _SmoothInterpolation = false;

        /// <summary>
        /// Reads false in Static mode. The setter chooses ease-in-out at keys for start/end mode,
        /// ease-in-out at anchors for keyframe mode, and linear when switching off. It applies that
        /// to the first x and y keyframes through a command. The field is not set here;
        /// UpdateSmoothInterpolation sets it when the document change returns.
        /// </summary>
        public Boolean SmoothInterpolation
        {
            get { return _mode == FormatterInterpolationMode.Static ? false : _SmoothInterpolation; }
            set
            {
                if (_mode == FormatterInterpolationMode.Static) return;
                TimeInterpolation newti = value ? (_mode == FormatterInterpolationMode.KeyframesStartEnd
                                                   ? TimeInterpolation.EaseInOutAtKey : TimeInterpolation.EaseInOutAtAnchors)
                                                : TimeInterpolation.linear;
                OperatorInterpolationAction[] actions = new OperatorInterpolationAction[2];
                actions[0].ParameterID = (int)PZParam.x;
                Keyframe k = _FormatterProperty.Parameters[(int)PZParam.x].Keyframes[0];
                actions[0].key = k;
                actions[0].ModifiedKey = new Keyframe(k.key, k.AnchorPoints, k.Interpolation, newti);
                actions[0].type = OperatorInterpolationActionType.MofifyKeyframe;
                actions[1].ParameterID = (int)PZParam.y;
                k = _FormatterProperty.Parameters[(int)PZParam.y].Keyframes[0];
                actions[1].key = k;
                actions[1].ModifiedKey = new Keyframe(k.key, k.AnchorPoints, k.Interpolation, newti);
                actions[1].type = OperatorInterpolationActionType.MofifyKeyframe;
                ModifyFormatterInterpolationGALROZA(actions);
            }
        }

        /// <summary>
        /// Any time interpolation other than linear on x's first keyframe counts as smooth.
        /// </summary>
        private void UpdateSmoothInterpolation()
        {
            if (_FormatterProperty == null || _FormatterProperty.Parameters[(int)PZParam.zoom] == null) return;
            IList<Keyframe> keys = _FormatterProperty.Parameters[(int)PZParam.x].Keyframes;
            if (keys == null || keys.Count == 0) return;
            _SmoothInterpolation = keys[0].TimeInterpolation == TimeInterpolation.linear ? false : true;
            OnPropertyChanged("SmoothInterpolation");
            OnPropertyChanged("CanSmoothInterpolation");
        }

        /// <summary>
        /// Gives each x and y action's key the time interpolation that matches the current
        /// smoothing state and mode. Zoom actions are left as they are.
        /// </summary>
        private void CheckOperatorInterpolationActionsForSmooth(OperatorInterpolationAction[] InterpolationActions)
        {
            TimeInterpolation newti = _SmoothInterpolation
                                    ? _mode == FormatterInterpolationMode.KeyframesStartEnd
                                       ? TimeInterpolation.EaseInOutAtKey : TimeInterpolation.EaseInOutAtAnchors
                                    : TimeInterpolation.linear;
            for (int i = 0; i < InterpolationActions.Length; ++i)
            {
                if (IsPZPositionParameter(InterpolationActions[i].ParameterID))
                {
                    Keyframe k = InterpolationActions[i].key;
                    Keyframe newk = new Keyframe(k.key, k.AnchorPoints, k.Interpolation, newti);
                    InterpolationActions[i].key = newk;
                }
            }
        }

        /// <summary>
        /// True for parameter ids in the range from zoom to y.
        /// </summary>
        private Boolean IsPZMainParameter(int ParameterID)
        {
            return ParameterID >= (int)PZParam.zoom && ParameterID <= (int)PZParam.y;
        }

        /// <summary>
        /// True for ids in the range from x to y.
        /// </summary>
        private Boolean IsPZPositionParameter(int ParameterID)
        {
            return ParameterID >= (int)PZParam.x && ParameterID <= (int)PZParam.y;
        }

        /// <summary>
        /// Size.Empty when there is no formatter support, which SetClip's Math.Max then passes
        /// over.
        /// </summary>
        public Size Size0
        {
            get
            {
                if (iCFS == null) return Size.Empty;
                return iCFS.Size0;
            }
        }

        /// <summary>
        /// Set by InitFormatterMaths. The conversion helpers return neutral values while it is
        /// null.
        /// </summary>
        ICustomFormatterSupport iCFS;

        /// <summary>
        /// Sets up the formatter maths with the sequence's pixel size and aspect, the preview's
        /// pixel size and the scaler mode. It needs the preview to be non-null.
        /// </summary>
        void InitFormatterMaths()
        {
            iCFS = PublicInterface.Get<ICustomFormatterSupport>();
            if (iCFS == null) return;
            iCFS.Init((double)_SequenceVideoFormat.PixelX.Value,
                (double)_SequenceVideoFormat.PixelY.Value,
                _SequenceVideoFormat.PixelAspect.Value,
                (double)_PreviewFrame.PixelWidth,
                (double)_PreviewFrame.PixelHeight,
                _FormatterMode);
        }

        /// <summary>
        /// Returns Size.Empty without formatter support.
        /// </summary>
        public Size ZoomToSize(double zoom)
        {
            if (iCFS == null) return Size.Empty;
            return iCFS.ZoomToSize(zoom);
        }

        /// <summary>
        /// Returns a zero vector without formatter support.
        /// </summary>
        public Vector XYToShift(double x, double y)
        {
            if (iCFS == null) return new Vector();
            return iCFS.XYToShift(x, y);
        }

        /// <summary>
        /// Returns 0 without formatter support.
        /// </summary>
        public double WidthToZoom(double Width)
        {
            if (iCFS == null) return 0.0;
            return iCFS.WidthToZoom(Width);
        }

        /// <summary>
        /// Both outputs are set to 0 first, so they are defined even without formatter support.
        /// </summary>
        public void ShiftToXY(Vector v, out double x, out double y)
        {
            x = 0.0;
            y = 0.0;
            if (iCFS == null) return;
            iCFS.ShiftToXY(v, out x, out y);
        }
    }
}
