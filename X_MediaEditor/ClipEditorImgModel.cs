/*
 * Drives the image side of a media editor: it loads a clip's still image into an
 * ImagePresenterModel and keeps that presenter's operator lists in step with the correction
 * effects stored on the clip's source. Tool commands (crop, straighten, red-eye, enhance,
 * adjustments) open one operator at a time in CurrentUserOperations. Apply moves the open operator
 * into UserOperations and writes it back to the correction collection; Cancel drops it.
 * Document-change callbacks run the other direction, turning added, modified or deleted effects
 * into presenter operators through ActiveEffects. Split-view state is saved before an interactive
 * tool opens and restored when it closes, and nearly every entry point first calls
 * CheckCloseCurrentUserOperations so at most one operator is ever open.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Input;
using Model = Braveren.AppFramework.WPF.Model;
using System.ComponentModel;
using System.Windows.Threading;

using SourceCategories = Braveren.TaltaNia.SourceCategories;
using IID = Braveren.TaltaNia.ID;
using IBaseClip = Braveren.TaltaNia.IBaseClip;
using ISource = Braveren.TaltaNia.ISource;
using IImageSource = Braveren.TaltaNia.IImageSource;
using ImageCorrectionParameters = Braveren.TaltaNia.ImageParameters;
using IMediaExtern = Braveren.TaltaNia.IMediaExtern;
using IMediaObject = Braveren.TaltaNia.IMediaObject;
using IPlayee = Braveren.TaltaNia.IPlayee;
using OperatorId = Braveren.TaltaNia.OperatorId;
using IOperatorProperty = Braveren.TaltaNia.IOperatorProperty;

using IRuntime = Braveren.TaltaNia.IRuntime;
using IImageOperator = Braveren.NGStudio.EditorComponents.ClipEditorComponents.IImageOperator;

using IDocument = Braveren.TaltaNia.IDocument;
using ObjectChangedInfo = Braveren.TaltaNia.ObjectChangedInfo;
using ObjectChangeType = Braveren.TaltaNia.ObjectChangeType;
using DocumentChangeType = Braveren.TaltaNia.DocumentChangeType;
using IObjectSnapshot = Braveren.TaltaNia.IObjectSnapshot;
using IEffect = Braveren.TaltaNia.IEffect;
using IEffectCollection = Braveren.TaltaNia.IEffectCollection;
using IClip = Braveren.TaltaNia.IClip;
using IAccessProperty = Braveren.TaltaNia.IAccessProperty;
using MTime = Braveren.TaltaNia.MTime;




using ImageAlgoEffectPropertyCreatedArgs = Braveren.NGStudio.Api.PropertyCreatedArgs;
using ImageAlgoValueSetterGetterEventArgs = Braveren.NGStudio.Api.PropertyQueriedArgs;
using ImageAlgoValueSetterEventArgs = Braveren.NGStudio.Api.PropertySettedArgs;
using ImageAlgoValueSetterGetterEventHandler = Braveren.NGStudio.Api.PropertyQueriedHander;
using ImageAlgoValueSetterEventHandler = Braveren.NGStudio.Api.PropertySettedHandler;
using ImageAlgoEffectPropertyCreatedEventHandler = Braveren.NGStudio.Api.PropertyCreatedHandler;

using ClassImplementingInterface = Braveren.AppFramework.ClassTypeImplementingInterface;
using MemDebug = Braveren.AppFramework.MemDebug;


using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.Api;

using System.Reflection;
using Braveren.NGStudio.ElromexTools;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.MediaBrowser;
using ResDebug = Braveren.AppFramework.ResDebug;
using RD = Braveren.NGStudio.EditorComponents.ClipEditorComponents.RD;
using Braveren.TaltaNia;
using ICommand = System.Windows.Input.ICommand;

namespace MediaEditor
{
    /// <summary>
    /// Acts as the sub-editor model for image clips and as the playback-switcher model that chooses
    /// between before/after split modes and stereo display modes. It owns an image presenter and a
    /// nested player model whose Player supplies the display mode.
    /// </summary>
    public class ClipEditorImgModel : MediaEditorSubEditorModel, IPublicInterface, IPlaybackSwitcherModel
    {
        #region Private Fields
        private const string BaseCeModelPropName = "BaseCEModel";
        private const string PlayerPropName = "Player";
        private const string PlaybackDisplayModePropertyName = "PlaybackDisplayMode";
        /// <summary>
        /// Holds the operator id of the tool that was open when SaveDocument ran, so that
        /// RestoreLastSelectedTool can reopen it once the image and corrections have been rebuilt.
        /// OperatorId.Empty means nothing is pending.
        /// </summary>
        private OperatorId _saveCurrentOpID = OperatorId.Empty;
        /// <summary>
        /// Keyed by effect object id, with the operator id as value. EffectAdded fills it, and the
        /// Deleted branch of OnDocumentChangedUIThread reads it to find which presenter operators
        /// to remove once the effect object itself is gone.
        /// </summary>
        private Dictionary<IID, OperatorId> ActiveEffects = new Dictionary<IID, OperatorId>();       // this dictionary holds the objectID (instanceid) of an effect based on its operatorid
        /// <summary>
        /// Operator property ids are compared against this value to send the adjustments effect to
        /// RefreshClip and EffectEditor.UpdateValues, rather than to a presenter operator.
        /// </summary>
        private OperatorId m_AdjustmentsID = new OperatorId(new Guid("92983A6D-9BFE-4753-96A4-1C7A633EC8EB"), new Guid("7893BF2A-3B70-8AA4-A13D-75FED93B1530"), new Guid("43A2920E-95C6-4DFB-B170-096C96664D9E"));

        /// <summary>
        /// The parameter object of the tool that is currently open, or null when no tool is open;
        /// views bind to it through CurrentEffectItem.
        /// </summary>
        private object _CurrentEffectItem;
        /// <summary>
        /// Operator manager created once in the constructor and used by
        /// AddUserOperations(OperatorId) to build an operator from an id.
        /// </summary>
        private IImageOperatorManager _iom;
        /// <summary>
        /// Presenter that holds the original image plus the committed (UserOperations) and open
        /// (CurrentUserOperations) operator lists. Many members return early or treat the state as
        /// empty when it is null.
        /// </summary>
        private ImagePresenterModel _ipm;
        #endregion

        public string Description
        {
            get { return "Media Image Editor Model"; }
        }

        /// <summary>
        /// Any open tool is closed first, and so committed through Apply, while the presenter and
        /// command sequence still exist. After base shutdown the model drops its references and
        /// detaches from the presenter's PropertyChanged so the presenter no longer calls back into
        /// this instance.
        /// </summary>
        public override bool Shutdown()
        {
            // Registers this instance with the memory debug helper as an object that should be
            // collectable after shutdown.
            MemDebug.ShouldCollect(this, typeof(MediaEditorModel).Name, "SubModel_ImgEditor");
            // Must run before CommandSequence is nulled, because applying an open operator writes
            // the correction through _CommandSequence.
            CheckCloseCurrentUserOperations();
            base.Shutdown();
            CommandSequence = null;
            // Clearing the map means later delete notifications no longer match any entry, so none
            // of them are acted on.
            ActiveEffects.Clear();
            if (BaseCEModel != null)
            {
                BaseCEModel = null;
            }
            if (_ipm != null)
            {
                // Unsubscribes the handler attached in the constructor.
                _ipm.PropertyChanged -= OnMyImagepresenterModelPropertyChanged;
            }
            _ipm = null;
            return true;
        }

        #region Constructors
        /// <summary>
        /// Builds the nested models and commands. The presenter has to exist before the commands
        /// are created, since DefaultCanExecute and the before/after command both read it.
        /// </summary>
        public ClipEditorImgModel()
        {
            using (GBMess gb_1 = new GBMess(DebugUser.Perf.Misc.OpenEditor, "ClipEditorImgModel()"))
            {
                ResDebug.wPrintf(RD.User, RD.ImgModelMessage, "ClipEditorImgModel::ClipEditorImgModel\n");
                // Captures the dispatcher of the creating thread, which is expected to be the UI
                // thread.
                _uiDispatcher = Dispatcher.CurrentDispatcher;

                // The player model is created through the interface-to-class factory rather than
                // directly, then nested so the base model includes it with its other nested
                // models.
                BaseCEModel = ClassImplementingInterface.CreateInstance<IBasePlayerModel>();
                AddNestedModel((BaseCEModel as Model) as IModel);
                AddNestedModel(new AssetInspectorModel());
                _ipm = new ImagePresenterModel();
                // The presenter shares the pan-and-zoom calculator of the editor's pan/zoom model,
                // so crop and straighten can force ZoomMode.Fit on it.
                _ipm.PnZ = (M_PanZoomModel.PnZCal as PanAndZoomCalculator);
                _ipm.PropertyChanged += OnMyImagepresenterModelPropertyChanged;
                // The before/after switcher starts out driving the presenter's own split command,
                // and BeforeAfterSelectedIndex can later replace it with one of the two-window
                // commands.
                _beforeAfterActiveCommand = _ipm.SplitCommand as StateModelCommand;

                _iom = ClassImplementingInterface.CreateInstance<IImageOperatorManager>();

                AddNestedModel(_ipm);

                // Apply, Cancel, Reset and all the tool commands share DefaultCanExecute, so they
                // are enabled only once an original image is loaded.
                _ApplyCommand = new ModelCommand(ApplyCommandExecute, DefaultCanExecute);
                _CancelCommand = new ModelCommand(CancelCommandExecute, DefaultCanExecute);
                _ResetCommand = new ModelCommand(ResetCommandExecute, DefaultCanExecute);
                _EnhanceCommand = new StateModelCommand(EnhanceCommandExecute, DefaultCanExecute);
                _CropCommand = new StateModelCommand(CropCommandExecute, DefaultCanExecute);
                _AdjustmentsCommand = new StateModelCommand(AdjustmentsCommandExecute, DefaultCanExecute);
                _StraightenCommand = new StateModelCommand(StraightenCommandExecute, DefaultCanExecute);
                _RedEyeCommand = new StateModelCommand(RedEyeCommandExecute, DefaultCanExecute);

                // No-split is the only command created with a third constructor argument.
                _NoSplitCommand = new StateModelCommand(NoSplitCommandExecute, DefaultCanExecute, true);
                _SplitHorizontal2WindowsCommand = new StateModelCommand(SplitHorizontal2WindowsCommandExecute, SplitCommandCanExecute);
                _SplitVertical2WindowsCommand = new StateModelCommand(SplitVertical2WindowsCommandExecute, SplitCommandCanExecute);

                // Playback switcher commands
                _setPlaybackDisplayModeCommand = new ModelCommand(x => this.ExecuteSetPlaybackModeCommand(x));

                // The white-balance handlers are attached only if an effect editor already exists
                // when the constructor runs.
                if (null != EffectEditor)
                {
                    EffectEditor.DefaultPropertyCreated += OnEffectEditorDefaultPropCreated;
                    EffectEditor.PropertyQueried += OnEffectEditorPropertyQueried;
                    EffectEditor.PropertySetted += OnEffectEditorPropertySetted;
                }

                // Reads the runtime's default viewing mode once here. DefaultPlaybackMode keeps
                // its default value when the runtime is not registered.
                IRuntime appRuntime = PublicInterface.Get(typeof(IRuntime)) as IRuntime;
                if (appRuntime != null)
                {
                    _defaultPlaybackMode = appRuntime.DefaultViewingMode;
                }
            }
        }

        /// <summary>
        /// Set by GetHasPreviewState whenever a clip is set or refreshed. It is true only for
        /// stereoscopic video with the stereoscopic feature enabled.
        /// </summary>
        public bool HasPreview { get { return _hasPreview; } }

        ~ClipEditorImgModel()
        {
            ResDebug.wPrintf(RD.User, RD.ImgModelMessage, "ClipEditorImgModel::~ClipEditorImgModel\n");
        }
        #endregion

        /// <summary>
        /// Raises change notice only when the reference actually changes, so setting null twice
        /// fires once.
        /// </summary>
        public object CurrentEffectItem
        {
            get { return _CurrentEffectItem; }
            private set
            {
                if (value != _CurrentEffectItem)
                {
                    _CurrentEffectItem = value;
                    OnPropertyChanged("CurrentEffectItem");
                }
            }
        }

        public ImagePresenterModel ImageModel
        {
            get { return _ipm; }
        }

        #region Public Events
        public override event Action<object> ViewModeChanged;

        /// <summary>
        /// Raises ViewModeChanged with this model as the argument when there are subscribers.
        /// </summary>
        protected void OnViewModeChanged()
        {
            if (null != ViewModeChanged)
                ViewModeChanged(this);
        }
        #endregion

        #region Readable Properties
        /// <summary>
        /// Gives the presenter's unprocessed original image, or null when the presenter has been
        /// released by Shutdown.
        /// </summary>
        public override BitmapSource PreviewFrame
        {
            get
            {
                return (_ipm == null) ? null : _ipm.OriginalImage;
            }
        }
        #endregion

        /// <summary>
        /// Fetches the clip's image again and, if the fetch completes synchronously, replaces the
        /// presenter's original image and rebuilds ActiveEffects from the source's corrections.
        /// Unlike SetNewImage it does not close tools or reset split modes, so EffectModified and
        /// EffectListModified can call it while the adjustments effect changes.
        /// </summary>
        public void RefreshClip(IBaseClip clip)
        {
            // A null clip leaves the image, effects and HasPreview as they are.
            if (clip == null) return;

            using (GBMess gb_1 = new GBMess(DebugUser.Perf.Misc.OpenEditor, "ClipEditorImgModel.RefreshClip()"))
            {
                ImageCorrectionParameters iPar = new ImageCorrectionParameters();
                CImageCacheTarget iccTarget1 = new CImageCacheTarget();
                ICacheRequest request = null;
                // The image interface comes from the clip argument, while corrections are read
                // below from Source, which SetClip set earlier.
                IImageSource iSource = clip.As<IImageSource>();
                using (GBMess gb_3 = new GBMess(DebugUser.Perf.Misc.OpenEditor, "ClipEditorImgModel.RefreshClip(): grab image"))
                {
                    iPar.NoTopFilter = true;
                    // NoTopFilter is set on the parameters before the thumbnail request, the same
                    // way SetClip requests its image.
                    request = iSource.GetImage(iccTarget1, iPar, ThumbnailRequestOptions.GetThumbnail | ThumbnailRequestOptions.Buffer1, null);
                }
                if (null != request)
                {
                    // A request that is not yet Complete leaves the image untouched, but
                    // HasPreview is still recomputed below.
                    if (request.State == CacheRequestState.Complete)
                    {
                        if (_ipm != null) _ipm.OriginalImage = (BitmapSource)iccTarget1.ResultImage;

                        // Cleared before the corrections are re-added, because EffectAdded uses
                        // Dictionary.Add, which throws on a key that is already present.
                        ActiveEffects.Clear();
                        // Reads corrections from Source rather than from the clip argument.
                        ICorrections corrInterface = Source.As<ICorrections>();
                        if (corrInterface != null)
                        {
                            IEffectCollection iEffColl = corrInterface.Corrections;
                            if (iEffColl != null)
                            {
                                // Caches whether the correction list as a whole is active.
                                // EffectListModified combines this value with each entry's own
                                // flag.
                                bCorrectionListActive = iEffColl.IsActive();
                                foreach (IEffect iEffect in iEffColl)
                                {
                                    EffectAdded(iEffect);
                                }
                            }
                        }
                    }
                    // Recomputed whenever a request object was returned, whether or not it has
                    // completed.
                    _hasPreview = GetHasPreviewState();
                    OnPropertyChanged("HasPreview");
                }
            }
        }

        /// <summary>
        /// True only when the player's playee reports a stereoscopic format other than None at time
        /// zero and the stereoscopic feature flag is enabled. A missing player or playee gives
        /// false.
        /// </summary>
        private bool GetHasPreviewState()
        {
            bool hasPreview = false;
            if (BaseCEModel != null && BaseCEModel.Player != null && BaseCEModel.Player.Playee != null)
            {
                VideoSourceInfo videoSIBase = new VideoSourceInfo();
                // Only the first frame is sampled, so the result reflects the format at time zero.
                BaseCEModel.Player.Playee.GetVideoSourceInfo(new MTime(0), out videoSIBase);
                // The null test comes before the comparison with None, so a missing stereoscopic
                // type counts as no preview.
                if (videoSIBase.VideoFormat.StereoscopicType != null && videoSIBase.VideoFormat.StereoscopicType != StereoscopicType.None)
                {
                    // The feature lookup is keyed by the enum member's name string.
                    if (IsFeatureEnabled[PixieFeatureenum.kElromexSolutionID3DStereoscopic.ToString()])
                    {
                        hasPreview = true;
                    }
                }
           }
            return hasPreview;
        }

        /// <summary>
        /// Switches the editor to a new clip. The source and player are updated first; then the
        /// image comes either from a completed thumbnail request (SetNewImage) or, as a fallback,
        /// from the video media object's target path (SetNewFile). An exception in the first stage
        /// is written to the console and execution continues to the file fallback.
        /// </summary>
        public override void SetClip(IBaseClip clip)
        {
            // Saves the expanded state of the current effect before Source changes.
            StoreCurrentEffectExpandedState();

            ImageCorrectionParameters iPar = new ImageCorrectionParameters();
            CImageCacheTarget iccTarget1 = new CImageCacheTarget();
            ICacheRequest request = null;

            using (GBMess gb_1 = new GBMess(DebugUser.Perf.Misc.OpenEditor, "ClipEditorImgModel.SetClip()"))
            {

                // Source is replaced, and its change announced, before the player is touched, so
                // listeners see the new source first.
                Source = clip == null ? null : clip.As<ISource>();
                OnPropertyChanged("Source");

                try
                {
                    IImageSource iSource = clip.As<IImageSource>();
                    // Copies the current display mode onto the player model before it loads the
                    // clip.
                    BaseCEModel.PlaybackDisplayMode = this.PlaybackDisplayMode;
                    BaseCEModel.SetClip(clip);
                    OnPropertyChanged(PlayerPropName);
                    _hasPreview = GetHasPreviewState();
                    OnPropertyChanged("HasPreview");

                    // If the clip has no image interface, the player is still set up but the image
                    // comes from the media-file fallback below.
                    if (iSource != null)
                    {
                        iPar.NoTopFilter = true;
    
                        using (GBMess gb_3 = new GBMess(DebugUser.Perf.Misc.OpenEditor, "ClipEditorImgModel.SetClip(): grab image"))
                        {
                            request = iSource.GetImage(iccTarget1, iPar, ThumbnailRequestOptions.GetThumbnail | ThumbnailRequestOptions.Buffer1, null);
                        }
                        if (null != request)
                        {
                            if (request.State == CacheRequestState.Complete)
                            {
                                // On a completed request the method returns here, so the file
                                // fallback runs only when no image was obtained this way.
                                SetNewImage(iccTarget1.ResultImage);
                                return;
                            }
                        }
                    }
                }
                catch (System.Exception e)
                {
                    // The error is written to the console and control falls through to the
                    // file-based path.
                    System.Console.WriteLine("Exception in ClipEditorIMGModel.SetClip: " + e.Message);
                }

                // Both early returns below leave the presenter with whatever image it had before.
                IMediaExtern mediaExtern = clip == null ? null : clip.As<IMediaExtern>();
                if (mediaExtern == null) return; //not supposed to happen.

                //ideally, the request should be per-frame. it's kept simple though for now
                IMediaObject mediaObject = mediaExtern.GetMediaObject(SourceCategories.Video);
                if (mediaObject == null) return; //not supposed to happen.


                try
                {
                    // Failures while loading by path are also reported only to the console.
                    SetNewFile(mediaObject.TargetPath);
                }
                catch (System.Exception e)
                {
                    System.Console.WriteLine("Exception in ClipEditorIMGModel.SetClip: " + e.Message);
                }
            }
        }

        /// <summary>
        /// Loads the image by file name. It closes any open tool and clears split views, then
        /// clears OriginalImage and hands the presenter the path, and rebuilds ActiveEffects only
        /// if an image is present after that.
        /// </summary>
        private void SetNewFile(string NewFileName)
        {
            // Applies any open operator while it still refers to the old image.
            CheckCloseCurrentUserOperations();
            this.NoSplitCommandExecute(null);

            if (_ipm != null)
            {
                // The image is cleared before the new name is set, so a non-null OriginalImage
                // afterwards means the presenter produced it from the new file.
                _ipm.OriginalImage = null;
                _ipm.OriginalFileName = NewFileName;
            }

            // If OriginalImage is still null here, ActiveEffects keeps the previous clip's entries
            // and no tool is restored.
            if (_ipm != null)
            {
                if (_ipm.OriginalImage != null)
                {
                    // Cleared before re-adding because EffectAdded uses Dictionary.Add.
                    ActiveEffects.Clear();
                    ICorrections corrInterface = Source.As<ICorrections>();
                    if (corrInterface != null)
                    {
                        IEffectCollection iEffColl = corrInterface.Corrections;
                        if (iEffColl != null)
                        {
                            foreach (IEffect iEffect in iEffColl)
                            {
                                EffectAdded(iEffect);
                            }
                        }
                    }
                    // Reopens the tool that was open before the last save, if its operator now
                    // exists again.
                    RestoreLastSelectedTool();
                }
            }
        }

        /// <summary>
        /// Installs an image that has already been decoded. It closes the open tool, resets split
        /// view, rebuilds ActiveEffects from the source's corrections, and then tries to reopen the
        /// tool saved by SaveDocument.
        /// </summary>
        private void SetNewImage(BitmapSource NewImage)
        {
            // Closing comes before the image swap so the open operator is applied against the
            // image it was made for.
            CheckCloseCurrentUserOperations();
            this.NoSplitCommandExecute(null);

            // Tool commands and split support are refreshed through
            // OnMyImagepresenterModelPropertyChanged when the presenter raises OriginalImage.
            if (_ipm != null) _ipm.OriginalImage = NewImage;

            // The rebuild is needed because the effect object ids belong to the new source.
            ActiveEffects.Clear();
            ICorrections corrInterface = Source.As<ICorrections>();
            if (corrInterface != null)
            {
                IEffectCollection iEffColl = corrInterface.Corrections;
                if (iEffColl != null)
                {
                    // Unlike SetNewFile, this path also refreshes the cached list-active flag.
                    bCorrectionListActive = iEffColl.IsActive();
                    foreach (IEffect iEffect in iEffColl)
                    {
                        EffectAdded(iEffect);
                    }
                }
            }
            // Runs after the operators are re-added, since it checks UserOperations for an
            // instance of the saved tool.
            RestoreLastSelectedTool();
        }

        /// <summary>
        /// Reopens the tool whose id SaveDocument stored. Enhance is opened through the Enhancing
        /// setter and the other tools through their command handlers, which open a tool only when
        /// its command state is off.
        /// </summary>
        private void RestoreLastSelectedTool()
        {
            // Nothing was open at save time.
            if (_saveCurrentOpID.IsEmpty) return;

            // When the operator is not in UserOperations yet, the id is kept, so a later call from
            // SetNewImage or RebuildCorrectionStack can try again.
            if ((_ipm == null) || (_ipm.UserOperations.GetLatestInstanceIndex(_saveCurrentOpID) == -1)) return;

            // An id matching none of the four tools is cleared below without opening anything.
            if (_saveCurrentOpID == ImageCorrection.ImageCorrectionID)
            {
                this.Enhancing = true;
            }
            else if (_saveCurrentOpID == ImageCrop.CropID)
            {
                this.CropCommandExecute(this);
            }
            else if (_saveCurrentOpID == ImageStraighten.StraightenID)
            {
                this.StraightenCommandExecute(this);
            }
            else if (_saveCurrentOpID == ImageRedEye.RedEyeID)
            {
                this.RedEyeCommandExecute(this);
            }

            // Cleared after one restore attempt, so the tool is reopened only once per save.
            _saveCurrentOpID = OperatorId.Empty;
        }

        /// <summary>
        /// Rebuilds the visible correction stack from the source's correction collection, creating
        /// one stack item for each correction with a Video property and a matching presenter
        /// operator. Entries for the combined geometry operator and red-eye get no stack item. The
        /// ImageCorrection item is also kept in _enhanceFXStackItem so the Enhancing setter can
        /// mark it as being edited.
        /// </summary>
        public override void RebuildCorrectionStack(FxStackEffectsCollection FxCorrections)
        {
            // The target collection is cleared even when there are no corrections, so it ends up
            // empty in that case.
            FxCorrections.Clear();

            IEffectCollection iEffColl = this.Corrections;
            if (iEffColl == null) return;

            for (int i = 0; i < iEffColl.Count; i++)
            {
                SourceCategories cat = SourceCategories.Video;
                // EffectCategories returns Video in this class, so this check passes here.
                if (this.EffectCategories != cat) continue;

                IOperatorProperty iOP = iEffColl[i].GetProperty(cat);
                if (iOP == null) continue;
                // Geometry and red-eye corrections are skipped, so they never appear as stack
                // items.
                if ((iOP.ID == ImageOperator.Image2dID) || (iOP.ID == ImageOperator.RedEyeID)) continue;

                // The enhance entry goes through the same constructor as the other entries; the
                // only difference is that the item is remembered.
                if (iOP.ID == ImageOperator.ImageCorrectionID)
                {
                    IImageOperator iIOp = FindImageOperatorInLists(iOP);
                    if (iIOp != null)
                    {
                        // The item copies the entry's active flag from iEffColl.IsActive(i) and
                        // gets the operator name from the matching presenter operator.
                        _enhanceFXStackItem = new FxStackEffectItem(FxCorrections, this.Source, null, null, null,
                            iEffColl[i].ObjectId, this.CommandSequence, iOP.ID, EffectUsage.Correction, cat,
                            iIOp.OperatorName, iEffColl.IsActive(i), true,
                            false, false, null);

                        FxCorrections.Add(_enhanceFXStackItem);
                    }
                }
                else
                {
                    IImageOperator iIOp = FindImageOperatorInLists(iOP);
                    // A correction with no matching presenter operator gets no stack item.
                    if (iIOp != null)
                        FxCorrections.Add(new FxStackEffectItem(FxCorrections, this.Source, null, null, null,
                            iEffColl[i].ObjectId, this.CommandSequence, iOP.ID, EffectUsage.Correction, cat,
                            iIOp.OperatorName, iEffColl.IsActive(i), true,
                            false, false, null));
                }
            }

            // prepare for change notifications
            foreach (FxStackEffectItem fxse in FxCorrections)
            {
                // Subscribes each item, so that opening or closing its effect editor also opens or
                // closes the matching tool through StackItemPropertyChanged.
                fxse.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(this.StackItemPropertyChanged);
            }

            // The stack rebuild is another place where the tool saved before a save can be
            // reopened.
            this.RestoreLastSelectedTool();

        }

        /// <summary>
        /// Keeps the stack items and the tool commands in step. When an item's EffectEditor becomes
        /// null while that item is being edited, the open tool is closed and applied. When an
        /// editor appears, the tool for its effect id is opened.
        /// </summary>
        private void StackItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            FxStackEffectItem senderItem = sender as FxStackEffectItem;
            if (senderItem == null) return;

            // Only changes to the EffectEditor property are acted on; other properties are
            // ignored.
            if (e.PropertyName == "EffectEditor")
            {
                // Only the item flagged as editing closes tools, so closing some other item's
                // editor does not touch the open tool.
                if (senderItem.EffectEditor == null)
                {
                    if (senderItem.IsEditingEffect) CheckCloseCurrentUserOperations();
                }
                else
                {
                    // Crop and red-eye go through their command handlers, which open the tool when
                    // its command state is off and close it when it is on.
                    if (senderItem.EffectEditor.TheEffectProperty.ID == ImageOperator.Image2dID) this.CropCommandExecute(null);
                    if (senderItem.EffectEditor.TheEffectProperty.ID == ImageOperator.RedEyeID) this.RedEyeCommandExecute(null);
                    // Enhance is toggled only when it is not already on, so a second editor
                    // appearing does not switch it off.
                    if (senderItem.EffectEditor.TheEffectProperty.ID == ImageOperator.ImageCorrectionID) if (!this.Enhancing) this.EnhanceCommandExecute(null);
                }
            }
        }

        /// <summary>
        /// Appends an effect at the end of the source's effect list, using the effect count as the
        /// insert position (0 when there is no list). The two branches differ only in the last
        /// flag, which is false when bCommit is true and true otherwise.
        /// </summary>
        protected override void AddEffect(OperatorId effectId, int presetid, bool bCommit)
        {
            if (bCommit)
            {
                EffectCollectionHandler.AddEffect(Source, effectId, presetid, (SourceEffects == null) ? 0 : SourceEffects.Count, Braveren.TaltaNia.EffectUsage.Effect, CommandSequence, false);
            }
            else
            {
                EffectCollectionHandler.AddEffect(Source, effectId, presetid, (SourceEffects == null) ? 0 : SourceEffects.Count, Braveren.TaltaNia.EffectUsage.Effect, CommandSequence, true);
            }
        }

        /// <summary>
        /// After the base filter is set, both the effect library and the compact library are
        /// narrowed to the same three effect-type flags.
        /// </summary>
        protected override void SetEffectLibFilter()
        {
            base.SetEffectLibFilter();

            if (M_EffectLib != null)
            {
                // Only the full library raises ShowEffectLibrary after its filter changes.
                M_EffectLib.CurrentViewFilter.EffectFlags = Braveren.TaltaNia.AssetDb.DbEffectTypeFlags.SingleCamPrimaryColorCorrection |
                                                            Braveren.TaltaNia.AssetDb.DbEffectTypeFlags.SingleCamSecondaryColorCorrection |
                                                            Braveren.TaltaNia.AssetDb.DbEffectTypeFlags.FocusForBlindPeople;
                OnPropertyChanged("ShowEffectLibrary");
            }

            if (M_CompactLibrary != null)
            {
                M_CompactLibrary.LibraryModel.CurrentViewFilter.EffectFlags = Braveren.TaltaNia.AssetDb.DbEffectTypeFlags.SingleCamPrimaryColorCorrection |
                                                                                Braveren.TaltaNia.AssetDb.DbEffectTypeFlags.SingleCamSecondaryColorCorrection |
                                                                                Braveren.TaltaNia.AssetDb.DbEffectTypeFlags.FocusForBlindPeople;
            }
        }
        #region Dirty, saving and undos

        /// <summary>
        /// Reacts to presenter property changes: it refreshes command availability, keeps split
        /// modes mutually exclusive, and writes rotate or reset-all changes from the presenter back
        /// into the correction collection.
        /// </summary>
        void OnMyImagepresenterModelPropertyChanged(object sender,PropertyChangedEventArgs a)
        {
            if (sender != _ipm)
                return;

            switch (a.PropertyName)
            {
                // Every tool command's CanExecute depends on OriginalImage, so each one is asked
                // to re-query, and the properties derived from the image are announced.
                case "OriginalImage":
                    _StraightenCommand.OnCanExecuteChanged();
                    _RedEyeCommand.OnCanExecuteChanged();
                    _CropCommand.OnCanExecuteChanged();
                    _EnhanceCommand.OnCanExecuteChanged();
                    _AdjustmentsCommand.OnCanExecuteChanged();
                    OnPropertyChanged("AllowZooming");
                    OnPropertyChanged("CanSplit");
                    break;
                // Turning on the presenter's own split turns off both two-window modes and clears
                // the no-split state, so only one split mode shows as selected.
                case "SplitActive":
                    if (_ipm.SplitActive)
                    {
                        SplitHorizontal2WindowsActive = false;
                        SplitVertical2WindowsActive = false;
                        _NoSplitCommand.State = false;
                    }
                    break;
                // Opening or closing an operator changes whether splitting or zooming is allowed,
                // since both are blocked while a geometry, overlay, crop or straighten operator is
                // open.
                case "CurrentUserOperations":
                    _SplitVertical2WindowsCommand.OnCanExecuteChanged();
                    _SplitHorizontal2WindowsCommand.OnCanExecuteChanged();
                    OnPropertyChanged("AllowZooming");
                    OnPropertyChanged("CanSplit");
                    break;
                // Rotation merges all committed geometric operators into one combined effect and
                // stores its property as a Video correction, the same way Apply does for geometry
                // operators.
                case "Rotate":
                    GeometricProcessingHelper geoProcessingHelper = new
                        GeometricProcessingHelper(_ipm.UserOperations,
                        _ipm.PnZ.OriginalContentSize, true);

                    // When the helper returns null, there is no combined effect and nothing is
                    // written.
                    RTFxGeometricImageOperator geoEffect = geoProcessingHelper.GetCombinedGeoEffect();

                    if (geoEffect == null)
                    {
                        break;
                    }

                    // Assigned but not read later in this case.
                    OperatorId effectId = geoEffect.RTFxID;

                    EffectCollectionHandler.SetEffectProperty(
                        this.Source, geoEffect.EffectProperty,
                        Braveren.TaltaNia.EffectUsage.Correction,
                        Braveren.TaltaNia.SourceCategories.Video,
                        _CommandSequence);

                    break;
                // Resets every correction on the source in one step through the command sequence.
                case "ResetAll":
                    EffectCollectionHandler.ResetAllEffects(this.Source,
                        Braveren.TaltaNia.EffectUsage.Correction,
                        _CommandSequence);
                    break;
            }
        }

        /// <summary>
        /// Turns document changes into presenter changes: added effects become operators, modified
        /// effects or effect lists update them, and deleted tracked effects remove them. Nothing
        /// happens until both a source and an image are loaded. When a stereo preview is showing,
        /// the player is refreshed at the end.
        /// </summary>
        protected override void OnDocumentChangedUIThread(IDocument Document, DocumentChangedEventArgs changedArgs)
        {
            // Refresh is called first, and its list is only checked for null. The loop uses the
            // changed ids carried by the event arguments.
            IList<ObjectChangedInfo> iChanges = Document.Refresh();
            if ((iChanges == null) ||
                (this.Source == null) ||
                (_ipm == null) ||
                (_ipm.OriginalImage == null)) return;

            // One changed object can be both an effect and an effect collection, and each
            // interface gets its own handling.
            foreach (ObjectChangedInfo oci in changedArgs.ChangedObjectIds)
            {
                IObjectSnapshot osnap = Document.GetObject(oci.ObjectId);
                IEffect iE = null;
                IEffectCollection iEC = null;
                if (osnap != null)
                {
                    iE = osnap.As<IEffect>();
                    iEC = osnap.As<IEffectCollection>();
                }

                // Deleted objects are looked up in ActiveEffects by id instead of through the
                // snapshot.
                switch (oci.ChangeType)
                {
                    case ObjectChangeType.Added:
                        if (iE != null)
                            EffectAdded(iE);
                        break;
                    case ObjectChangeType.Modified:
                        if (iE != null)
                        {
                            EffectModified(iE);
                            // The preset name is recalculated only for document-level Modified
                            // changes and only when an effect editor exists.
                            if (changedArgs.ChangeType == DocumentChangeType.Modified && EffectEditor != null)
                            {
                                EffectEditor.RefreshPresetNameFromParameters(EffectEditor.TheEffectProperty, null);
                            }
                        }
                        if (iEC != null)
                            EffectListModified(iEC);
                        break;
                    case ObjectChangeType.Deleted:
                        // EffectDeleted indexes ActiveEffects directly, so this guard keeps ids
                        // that were never tracked away from it.
                        if (ActiveEffects.ContainsKey(oci.ObjectId))
                            EffectDeleted(oci.ObjectId);
                        break;
                }
            }

            // The player is redrawn only when the stereo preview is active.
            if (HasPreview)
            {
                if (BaseCEModel != null && BaseCEModel.Player != null)
                {
                    BaseCEModel.Player.Refresh(true);
                }
            }
        }
        #region Image correction stuff

        /// <summary>
        /// Looks up the operator for a property id, searching open operators before committed ones.
        /// With no break, the last match in a list wins, and UserOperations is searched only when
        /// CurrentUserOperations has no match, so an open copy always hides the committed one.
        /// </summary>
        private IImageOperator FindImageOperatorInLists(IOperatorProperty iEP)
        {
            IImageOperator iP = null;

            // Reads _ipm without a null check, so callers must have a presenter.
            foreach (IImageOperator item in _ipm.CurrentUserOperations)
            {
                if (item.ID == iEP.ID)
                {
                    iP = item;
                }
            }

            // Falls back to the committed list only when no open operator matched.
            if (iP == null)
            {
                foreach (IImageOperator item in _ipm.UserOperations)
                {
                    if (item.ID == iEP.ID)
                    {
                        iP = item;
                    }
                }
            }
            return iP;
        }

        /// <summary>
        /// Gives the latest instance of type T, preferring the open list and then the committed
        /// list, or null when neither list has one. EffectModified, EffectListModified and
        /// SaveDocument use it to find the crop, rotate and straighten parts of the combined
        /// geometry effect.
        /// </summary>
        private IImageOperator FindImageOperatorInLists<T>()
        {
            // GetLatestInstanceIndex returns -1 when no instance is present.
            int lastindex = _ipm.CurrentUserOperations.GetLatestInstanceIndex<T>();
            if (lastindex != -1) return _ipm.CurrentUserOperations[lastindex];

            lastindex = _ipm.UserOperations.GetLatestInstanceIndex<T>();
            if (lastindex != -1) return _ipm.UserOperations[lastindex];

            return null;
        }

        /// <summary>
        /// Creates a presenter operator for a correction property unless one with that id already
        /// exists in either list.
        /// </summary>
        private void AddImageOperatorToLists(IOperatorProperty iEP)
        {
            // Returning early on an existing operator means the same correction id never gets a
            // second operator through this path.
            IImageOperator iP = FindImageOperatorInLists(iEP); if (iP != null) return;

            // This creates a fresh operator manager each time instead of using _iom.
            IImageOperatorManager iom = ClassImplementingInterface.CreateInstance<IImageOperatorManager>();
            if (iom == null) return;

            iP = iom.GetImageOperator(iEP.ID); if (iP == null) return;

            // Geometry consumers get the original image size and committed operators before they
            // are added. RTFx operators are bound to the document's property object.
            if (iP is IImageGeometryConsumer) (iP as IImageGeometryConsumer).UpdateGeometry(_ipm.OriginalImageSize, _ipm.UserOperations);
            if (iP is RTFxImageOperator) (iP as RTFxImageOperator).EffectProperty = iEP;

            // The operator goes into the committed list, not into the open one.
            _ipm.AddOperatorToUserOperations(iP);
        }

        /// <summary>
        /// Adds an operator that has already been built straight to the committed list; null is
        /// ignored.
        /// </summary>
        private void AddImageOperatorToLists(IImageOperator iP)
        {
            if (iP == null) return;
            _ipm.AddOperatorToUserOperations(iP);
        }

        /// <summary>
        /// Turns one document effect into presenter operators and records it in ActiveEffects. The
        /// combined geometry effect is split into separate rotate, straighten and crop operators
        /// added as one set. Any other effect gets a single operator through
        /// AddImageOperatorToLists.
        /// </summary>
        private void EffectAdded(IEffect iE)
        {
            IOperatorProperty prop = iE.GetProperty(SourceCategories.Video);
            if (prop == null) return;

            // Returns before anything is recorded while an effect add is being simulated.
            if (_SimulatingAddEffect) return;

            try
            {
                // Image2d is one document effect that stands for all geometric edits.
                if (prop.ID == ImageOperator.Image2dID)
                {
                    ImageCrop iC = new ImageCrop();
                    ImageRotate iR = new ImageRotate();
                    ImageStraighten iS = new ImageStraighten();
                    // Splitting needs the pixel size of the original image, so this branch
                    // requires ImageModel.OriginalImage to be set.
                    GeometricProcessingHelper.SplitCombinedGeometry(new Size(ImageModel.OriginalImage.PixelWidth, ImageModel.OriginalImage.PixelHeight), prop, iC, iR, iS);
                    ImageOperations iPSet = new ImageOperations();
                    iPSet.Add(iR);
                    iPSet.Add(iS);
                    iPSet.Add(iC);

                    // Rotate, straighten and crop are added together as one operation set, in that
                    // order.
                    ImageModel.AddOperatorToUserOperations(iPSet);

                    // Dictionary.Add throws ArgumentException when this object id is already
                    // tracked, and the catch below absorbs it.
                    ActiveEffects.Add(iE.ObjectId, ImageOperator.Image2dID);
                }
                else
                {
                    // When a matching operator already exists, AddImageOperatorToLists does
                    // nothing, but the id is still recorded.
                    AddImageOperatorToLists(prop);
                    ActiveEffects.Add(iE.ObjectId, prop.ID);
                    
                }
            }
            catch (ArgumentException)
            {
                // crop is one instance only, and there should not be multiple add performed
            }
            // Runs after both successful and duplicate adds.
            RefreshEffects();

            // Keeps the enhance stack item marked as being edited while the enhance tool stays
            // open across effect additions.
            if (this.Enhancing && _enhanceFXStackItem != null)
            {
                // the current item is the effect we're editing
                _enhanceFXStackItem.IsEditingEffect = true;
            }

        }

        /// <summary>
        /// Applies a change to a document effect to the presenter operators that already exist for
        /// it. Geometry goes back through the split into crop, rotate and straighten, adjustments
        /// reload the image, and any other RTFx operator is rebound to the new property.
        /// </summary>
        private void EffectModified(IEffect iE)
        {
            IOperatorProperty prop = iE.GetProperty(SourceCategories.Video);
            if (prop == null) return;

            // The existing crop, rotate and straighten operators are found first and then
            // overwritten from the combined property.
            if (prop.ID == ImageOperator.Image2dID)
            {
                ImageCrop iC = FindImageOperatorInLists<ImageCrop>() as ImageCrop;
                ImageRotate iR = FindImageOperatorInLists<ImageRotate>() as ImageRotate;
                ImageStraighten iS = FindImageOperatorInLists<ImageStraighten>() as ImageStraighten;

                // If any of the three lookups found nothing, a null is passed to the split helper.
                GeometricProcessingHelper.SplitCombinedGeometry(new Size(ImageModel.OriginalImage.PixelWidth, ImageModel.OriginalImage.PixelHeight), prop, iC, iR, iS);
                ImageOperations iPSet = new ImageOperations();
                iPSet.Add(iR);
                iPSet.Add(iS);
                iPSet.Add(iC);

                ImageModel.AddOperatorToUserOperations(iPSet);
                RefreshEffects();
            }
            else if (prop.ID == m_AdjustmentsID && this.EffectEditor != null)
            {
                // Adjustments change how the thumbnail is rendered, so the image is fetched again
                // and the editor's values are reloaded.
                this.RefreshClip(this.BaseCEModel.Clip);
                this.EffectEditor.UpdateValues();
            }
            else
            {
                // Operators that are not RTFx-based give null here and are left unchanged.
                RTFxImageOperator iP = FindImageOperatorInLists(prop) as RTFxImageOperator;
                if (iP != null) iP.EffectProperty = prop;

                // The editor's values are reloaded only for the enhance operator.
                if (iP is ImageCorrection && this.EffectEditor != null) this.EffectEditor.UpdateValues();
            }
        }

        /// <summary>
        /// Copies active and inactive flags from the correction list onto the presenter operators.
        /// An operator counts as enabled only when the whole list is active and its own entry is
        /// active. For example, with the list active and entry 2 inactive, the operator for entry 2
        /// gets IsUserDisabled = true.
        /// </summary>
        private void EffectListModified(IEffectCollection iEC)
        {
            // Stored for RefreshClip and SetNewImage to read later as well.
            bCorrectionListActive = iEC.IsActive();
            int i = 0;
            bool bUserActive;

            foreach (IEffect iEffect in iEC)
            {
                // The index i has to advance once per entry, including entries with no Video
                // property, so that IsActive(i) keeps matching the current effect.
                bUserActive = bCorrectionListActive && iEC.IsActive(i);
                IOperatorProperty iEP = iEffect.GetProperty(SourceCategories.Video);
                if (iEP != null)
                {
                    // The combined geometry entry's flag is applied to the crop and straighten
                    // operators.
                    if (iEP.ID == ImageOperator.Image2dID)
                    {
                        ImageCrop iC = FindImageOperatorInLists<ImageCrop>() as ImageCrop;
                        ImageRotate iR = FindImageOperatorInLists<ImageRotate>() as ImageRotate;
                        ImageStraighten iS = FindImageOperatorInLists<ImageStraighten>() as ImageStraighten;
                        // Each operator is updated only when it was found.
                        if (iC != null) iC.IsUserDisabled = !bUserActive;
                        if (iS != null) iS.IsUserDisabled = !bUserActive;
                    }
                    else if (iEP.ID == m_AdjustmentsID)
                    {
                        this.RefreshClip(this.BaseCEModel.Clip);
                        if (this.EffectEditor != null) this.EffectEditor.UpdateValues();
                    }
                    else
                    {
                        // Operators that are not RTFx-based are left unchanged.
                        RTFxImageOperator iP = FindImageOperatorInLists(iEP) as RTFxImageOperator;
                        if (iP != null) iP.IsUserDisabled = !bUserActive;
                    }
                }
                // The index is incremented at the bottom of every iteration.
                i++;
            }

            RefreshEffects();
        }

        /// <summary>
        /// Removes every operator with the given id from one list. Each pass finds the first match,
        /// removes it outside the foreach and scans again, so a list with k matches takes k+1
        /// passes and ends with none.
        /// </summary>
        private void DeleteImageOperatorFromList(OperatorId id, ImageOperations list)
        {
            IImageOperator iP = null;
            // The loop stops when a full pass finds no match.
            do
            {
                iP = null;
                foreach (IImageOperator item in list)
                {
                    if (item.ID == id)
                    {
                        iP = item;
                        break;
                    }
                }
                // Removal happens after the foreach has been left.
                if (iP != null) list.Remove(iP);
            }
            while (iP != null);
        }

        /// <summary>
        /// Removes an operator id from both presenter lists. Any open tool is cancelled first,
        /// discarding its edits, so the open list is not changed underneath a tool that is being
        /// edited.
        /// </summary>
        private void DeleteImageOperatorFromLists(OperatorId id)
        {
            // Cancel removes only the first open operator, and DeleteImageOperatorFromList then
            // clears any remaining matches.
            if (_ipm.CurrentUserOperations.Count > 0)
            {
                CancelCommandExecute(this);
            }

            DeleteImageOperatorFromList(id, _ipm.CurrentUserOperations);
            DeleteImageOperatorFromList(id, _ipm.UserOperations);
        }

        /// <summary>
        /// Removes the presenter operators that belonged to a deleted document effect and stops
        /// tracking it. Callers must check that the id is in ActiveEffects, because the indexer
        /// throws for unknown keys.
        /// </summary>
        private void EffectDeleted(IID id)
        {
            OperatorId opId = ActiveEffects[id];
            // A deleted geometry effect removes all three operators that EffectAdded made from it.
            if (opId == ImageOperator.Image2dID)
            {
                DeleteImageOperatorFromLists(ImageOperator.CropID);
                DeleteImageOperatorFromLists(ImageOperator.StraightenID);
                DeleteImageOperatorFromLists(ImageOperator.RotateID);
            }
            else
            {
                DeleteImageOperatorFromLists(opId);
            }
            // Tracking is removed after the operators, so the id can be added again later.
            ActiveEffects.Remove(id);
        }

        #endregion

        /// <summary>
        /// The editor counts as dirty when the document changed since it was opened or a tool still
        /// has uncommitted edits. Without a document it is never dirty.
        /// </summary>
        public override bool IsDirty
        {
            get
            {
                // The open-operator count counts as dirty only when a document exists.
                return (_document != null) &&
                       (_document.IsChangedFromVersion(_initialDocumentVersion) ||
                        ((_ipm != null) && (_ipm.CurrentUserOperations.Count > 0)));
            }
        }

        /// <summary>
        /// Commits the open tool, turns off correction entries whose presenter operators are
        /// inactive, and then saves. The id of the open tool is remembered first so the reload
        /// after saving can reopen it.
        /// </summary>
        public override bool SaveDocument()
        {
            // Only the first open operator's id is kept, matching the single tool that Apply
            // commits.
            if (_ipm != null && _ipm.CurrentUserOperations.Count > 0)
                _saveCurrentOpID = _ipm.CurrentUserOperations[0].ID;
            else
                _saveCurrentOpID = OperatorId.Empty;

            // Applying now means the loop below sees the committed operators.
            CheckCloseCurrentUserOperations();

            // The collection is read without a null check.
            IEffectCollection iEC = EffectCollectionHandler.GetCollection(this.Source, Braveren.TaltaNia.EffectUsage.Correction);

            // i follows the position in the collection and is incremented on every path, because
            // SetEffectActive addresses entries by index.
            int i = 0;

            // If the whole list is inactive, no entries are changed.
            if (iEC.IsActive() == true)
            foreach (IEffect item in iEC)
            {
                // Entries that are already inactive are skipped but still counted.
                if (iEC.IsActive(i) == false)
                {
                    i++;
                    continue;
                }

                IOperatorProperty opProp = item.GetProperty(SourceCategories.Video);
                // An entry with no video property is skipped, as in the other loops over
                // corrections.
                if (opProp == null)
                {
                    i++;
                    continue;
                }
                // The geometry entry is switched off only when crop, rotate and straighten are all
                // missing or inactive. For example, if the entry is at index 2 and all three are
                // inactive, SetEffectActive(Source, 2, false, ...) is called.
                if (opProp.ID == ImageOperator.Image2dID)
                {
                    ImageCrop cropEffect = FindImageOperatorInLists<ImageCrop>() as ImageCrop;
                    ImageRotate rotateEffect = FindImageOperatorInLists<ImageRotate>() as ImageRotate;
                    ImageStraighten straightenEffect = FindImageOperatorInLists<ImageStraighten>() as ImageStraighten;

                    // If any one of the three is active, the combined entry stays on.
                    if (((cropEffect == null) || (cropEffect.IsActive == false)) &&
                        ((rotateEffect == null) || (rotateEffect.IsActive == false)) &&
                        ((straightenEffect == null) || (straightenEffect.IsActive == false)))
                    {
                        // The change goes through the command sequence, like the other correction
                        // edits.
                        EffectCollectionHandler.SetEffectActive(this.Source, i, false, Braveren.TaltaNia.EffectUsage.Correction, CommandSequence);
                    }
                }
                else
                {
                    // A missing operator counts the same as an inactive one and turns the entry
                    // off.
                    RTFxImageOperator iIP = FindImageOperatorInLists(opProp) as RTFxImageOperator;

                    if ((iIP == null) || (iIP.IsActive == false))
                    {
                        EffectCollectionHandler.SetEffectActive(this.Source, i, false, Braveren.TaltaNia.EffectUsage.Correction, CommandSequence);
                    }
                }
                i++;
            }

            // The base save runs after the correction flags have been brought up to date.
            return base.SaveDocument();
        }

        /// <summary>
        /// Any open tool is applied before the variation is saved, the same as in SaveDocument.
        /// </summary>
        public override bool SaveDocumentVariation()
        {
            CheckCloseCurrentUserOperations();
            return base.SaveDocumentVariation();
        }

        #endregion

        #region Panel commands

        /// <summary>
        /// Tool commands are available only with a presenter and a loaded original image.
        /// </summary>
        private bool DefaultCanExecute(object Parameter)
        {
            return (_ipm != null) && (_ipm.OriginalImage != null);
        }


        // SplitMode
        bool _LastSplitActive, _LastSplitHActive, _LastSplitVActive, _SplitModesSaved = false;

        /// <summary>
        /// Records the current split layout once. Later calls do nothing until RestoreSplitModes
        /// runs, so opening a second interactive tool does not overwrite the layout saved before
        /// the first.
        /// </summary>
        private void SaveSplitModes()
        {
            // The guard keeps the first snapshot until it has been restored.
            if (_SplitModesSaved) return;

            _LastSplitActive = _ipm.SplitActive;
            _LastSplitHActive = _SplitHorizontal2Windows;
            _LastSplitVActive = _SplitVertical2Windows;
            _SplitModesSaved = true;
        }
        /// <summary>
        /// Puts back the saved split layout, changing only the values that differ, and then allows
        /// a new snapshot. It does nothing when no snapshot is pending.
        /// </summary>
        private void RestoreSplitModes()
        {
            // Apply, Cancel and each tool's close path call this, and only the first call after a
            // save restores anything.
            if (!_SplitModesSaved) return;

            if (_LastSplitActive != _ipm.SplitActive) _ipm.SplitActive = _LastSplitActive;
            if (_LastSplitHActive != _SplitHorizontal2Windows) this.SplitHorizontal2WindowsActive = _LastSplitHActive;
            if (_LastSplitVActive != _SplitVertical2Windows) this.SplitVertical2WindowsActive = _LastSplitVActive;

            // Clearing the flag makes the next SaveSplitModes take a fresh snapshot.
            _SplitModesSaved = false;
        }

        StateModelCommand _NoSplitCommand;
        public ICommand NoSplitCommand { get { return _NoSplitCommand; } }

        /// <summary>
        /// Turns off every split form. The two-window setters do nothing when already off, so this
        /// is cheap to call repeatedly.
        /// </summary>
        private void NoSplitCommandExecute(object Parameter)
        {
            _ipm.SplitActive = false;
            this.SplitHorizontal2WindowsActive = false;
            this.SplitVertical2WindowsActive = false;
            // The no-split command is marked selected after the two-window setters run, because
            // those setters also write its state.
            _NoSplitCommand.State = true;

        }

        StateModelCommand _SplitHorizontal2WindowsCommand;
        public ICommand SplitHorizontal2WindowsCommand
        {
            get { return _SplitHorizontal2WindowsCommand; }
        }
        /// <summary>
        /// Flips the command state and then the property. The setter compares against its own
        /// field, so the property ends up equal to the flipped state.
        /// </summary>
        private void SplitHorizontal2WindowsCommandExecute(object Parameter)
        {
            // The toggle relies on the command's current state, so the command and the property
            // have to stay in step.
            _SplitHorizontal2WindowsCommand.State = !_SplitHorizontal2WindowsCommand.State;
            this.SplitHorizontal2WindowsActive = _SplitHorizontal2WindowsCommand.State;
        }
        bool _SplitHorizontal2Windows = false;
        /// <summary>
        /// Turning this mode on first clears every split form, which keeps horizontal, vertical and
        /// presenter split mutually exclusive. Turning it off marks no-split as selected.
        /// </summary>
        public bool SplitHorizontal2WindowsActive
        {
            get { return _SplitHorizontal2Windows; }
            set
            {
                // Setting the current value does nothing, so there is no recursion when
                // NoSplitCommandExecute writes false.
                if (_SplitHorizontal2Windows != value)
                {
                    // Only turning the mode on clears the other modes.
                    if (value)
                    {
                        NoSplitCommandExecute(null);
                    }
                    // The field is written after NoSplitCommandExecute, because that call sets
                    // this same property to false while the field is still false.
                    _SplitHorizontal2Windows = value;
                    _SplitHorizontal2WindowsCommand.State = _SplitHorizontal2Windows;
                    // No-split is selected exactly when this mode is off.
                    _NoSplitCommand.State = !_SplitHorizontal2Windows;
                    OnPropertyChanged("SplitHorizontal2WindowsActive");
                    OnPropertyChanged("Split2WindowsActive");
                }
            }
        }

        /// <summary>
        /// Same toggle-and-set pattern as the horizontal command.
        /// </summary>
        StateModelCommand _SplitVertical2WindowsCommand;
        public ICommand SplitVertical2WindowsCommand
        {
            get { return _SplitVertical2WindowsCommand; }
        }
        private void SplitVertical2WindowsCommandExecute(object Parameter)
        {
            _SplitVertical2WindowsCommand.State = !_SplitVertical2WindowsCommand.State;
            this.SplitVertical2WindowsActive = _SplitVertical2WindowsCommand.State;
        }
        bool _SplitVertical2Windows = false;
        public bool SplitVertical2WindowsActive
        {
            get { return _SplitVertical2Windows; }
            set
            {
                if (_SplitVertical2Windows != value)
                {
                    if (value)
                    {
                        NoSplitCommandExecute(null);
                    }
                    _SplitVertical2Windows = value;
                    _SplitVertical2WindowsCommand.State = _SplitVertical2Windows;
                    _NoSplitCommand.State = !_SplitVertical2Windows;
                    OnPropertyChanged("SplitVertical2WindowsActive");
                    OnPropertyChanged("Split2WindowsActive");
                }
            }
        }

        /// <summary>
        /// Gives views the split availability without going through the command.
        /// </summary>
        public bool CanSplit { get { return SplitCommandCanExecute(null); } }

        /// <summary>
        /// Splitting needs an image, and it is blocked while a geometry or overlay operator is open
        /// or adjustments are on. Those are the same states in which SetCurrentUserOperations and
        /// AdjustmentsCommandExecute force no-split.
        /// </summary>
        private bool SplitCommandCanExecute(object Parameter)
        {
            if (!DefaultCanExecute(Parameter)) return false;

            // Any open geometry or overlay instance makes this false.
            return ((-1 == _ipm.CurrentUserOperations.GetLatestInstanceIndex<IImageGeometryOperator>()) &&
                    (-1 == _ipm.CurrentUserOperations.GetLatestInstanceIndex<IImageOperatorOverlay>()) &&
                    (!Adjustments));
        }

        /// <summary>
        /// True when either two-window mode is on; the presenter's own split is not included.
        /// </summary>
        public bool Split2WindowsActive
        {
            get { return (_SplitHorizontal2Windows | _SplitVertical2Windows); }
        }


        ModelCommand _ApplyCommand;
        public ICommand ApplyCommand
        {
            get { return _ApplyCommand; }
        }
        /// <summary>
        /// Commits the first open operator into the presenter and resets the tool states. When the
        /// presenter reports that its processing list changed, the result is written back to the
        /// correction collection. Geometry operators are combined into one effect, and other RTFx
        /// operators store their own property. ImageCorrection is not written here.
        /// </summary>
        void ApplyCommandExecute(object Parameter)
        {
            // Nothing is open, so there is nothing to commit; tool states and split modes stay as
            // they are.
            if ((null == _ipm) || _ipm.CurrentUserOperations.Count == 0) return;

            // Kept in a local variable so the type checks below still work after the presenter has
            // moved the operator out of the open list.
            IImageOperator ipCurrentUserOp = _ipm.CurrentUserOperations[0];

            bool bProcessingListChanged = false;

            // The crop aspect is remembered before the operator leaves the open list.
            SaveLastImageCropAspect(_ipm.CurrentUserOperations[0]);

            // bProcessingListChanged comes back true only when the presenter says the commit
            // changed its processing list.
            _ipm.ApplyCurrentUserOperation(ipCurrentUserOp, ref bProcessingListChanged);
            // Enhancing is cleared and the crop, straighten and red-eye command states are reset,
            // so all tool buttons show as off.
            Enhancing = false;
            _StraightenCommand.State = false;
            _RedEyeCommand.State = false;
            _CropCommand.State = false;

            // No tool parameters are shown after the commit.
            this.CurrentEffectItem = null;

            // Restores the layout saved when the tool opened.
            RestoreSplitModes();

            // When the presenter's list did not change, nothing is written to the document.
            if (!bProcessingListChanged) return;

            // All committed geometric operators are merged, so the correction holds their combined
            // result rather than only this operator.
            if (ipCurrentUserOp is IImageGeometryOperator)
            {
                GeometricProcessingHelper geoProcessingHelper = new
                    GeometricProcessingHelper(_ipm.UserOperations,
                    _ipm.PnZ.OriginalContentSize, true);

                RTFxGeometricImageOperator geoEffect = geoProcessingHelper.GetCombinedGeoEffect();

                if (geoEffect == null)
                {
                    return;
                }

                EffectCollectionHandler.SetEffectProperty(
                    this.Source, geoEffect.EffectProperty, 
                    Braveren.TaltaNia.EffectUsage.Correction, 
                    Braveren.TaltaNia.SourceCategories.Video, 
                    _CommandSequence);
            }
            else if ((ipCurrentUserOp is RTFxImageOperator) && !(ipCurrentUserOp is ImageCorrection))
            {
                // Each RTFx operator carries its own property object, which is stored as a Video
                // correction.
                RTFxImageOperator rtfxEffect =
                    ipCurrentUserOp as RTFxImageOperator;

                EffectCollectionHandler.SetEffectProperty(
                    this.Source, rtfxEffect.EffectProperty, 
                    Braveren.TaltaNia.EffectUsage.Correction,
                    Braveren.TaltaNia.SourceCategories.Video, 
                    _CommandSequence);
            }
        }

        ModelCommand _CancelCommand;
        public ICommand CancelCommand
        {
            get { return _CancelCommand; }
        }
        /// <summary>
        /// Drops the first open operator without committing it, and clears adjustments, tool
        /// states, the parameter panel and the saved split layout.
        /// </summary>
        void CancelCommandExecute(object Parameter)
        {
            if ((null == _ipm) || _ipm.CurrentUserOperations.Count == 0) return;

            // The crop aspect is remembered even on cancel.
            SaveLastImageCropAspect(_ipm.CurrentUserOperations[0]);

            // Only the first open operator is removed.
            _ipm.CurrentUserOperations.Remove(_ipm.CurrentUserOperations[0]);
            Enhancing = false;
            // Unlike Apply, Cancel also turns off adjustments.
            this.Adjustments = false;
            _StraightenCommand.State = false;
            _RedEyeCommand.State = false;
            _CropCommand.State = false;
            this.CurrentEffectItem = null;
            RestoreSplitModes();
        }

        ModelCommand _ResetCommand;
        public ICommand ResetCommand
        {
            get { return _ResetCommand; }
        }
        /// <summary>
        /// Resets the open operator's own parameters; it leaves the document unchanged until Apply
        /// runs.
        /// </summary>
        void ResetCommandExecute(object Parameter)
        {
            if ((null == _ipm) || _ipm.CurrentUserOperations.Count == 0) return;
            _ipm.CurrentUserOperations[0].Reset();
        }
        
        StateModelCommand _CropCommand;
        public ICommand CropCommand
        {
            get { return _CropCommand; }
        }
        /// <summary>
        /// Toggles the crop tool. The previous state is read first because closing an open tool
        /// through Apply sets the crop state to false. If crop was off, it opens in fit-to-view
        /// mode; if it was on, the apply has already closed it and the split layout is restored.
        /// </summary>
        void CropCommandExecute(object Parameter)
        {
            if ((null == _ipm)) return;

            // Must be read before CheckCloseCurrentUserOperations resets the command state.
            bool bLastState = _CropCommand.State;

            // Commits any open tool, crop included, before the toggle decision is made.
            CheckCloseCurrentUserOperations();

            if (!bLastState)
            {
                // Fit mode is set before the crop operator opens, so the whole image is visible
                // while cropping.
                _ipm.PnZ.ZoomMode = ZoomModes.Fit;
                SetCurrentUserOperations<ImageCrop>();
                this.CurrentEffectItem = ((_ipm.CurrentUserOperations[0]) as ImageCrop).Parameters;
            }
            else
            {
                // Apply normally restores the split layout already, so this call matters only when
                // nothing was open.
                RestoreSplitModes();
            }
        }

        StateModelCommand _AdjustmentsCommand;
        public ICommand AdjustmentsCommand
        {
            get { return _AdjustmentsCommand; }
        }

        bool _adjustments = false;
        protected StateModelCommand _EnhanceCommand;

        /// <summary>
        /// Flips adjustments mode and the property overrides for the adjustments effect. Turning it
        /// on saves the split layout and forces no-split; turning it off clears the override
        /// selection and restores the layout. CanSplit is announced because it depends on
        /// Adjustments.
        /// </summary>
        private void AdjustmentsCommandExecute(object param)
        {
            // The Adjustments setter closes other tools when the mode turns on.
            this.Adjustments = !this.Adjustments;   // flip state
            // Run on both transitions with the same id.
            this.TogglePropertyOverrides(this.m_AdjustmentsID, SourceCategories.Video);

            OnPropertyChanged("CanSplit");

            // If the density effect is in compact form, the control will be empty; select the item in the collection to get it from the stack into the eff.editor
            if (!this.Adjustments)
            {
                // The selection is reset only when one exists.
                if (this.SelectedPropertyOverridesIdx >= 0) this.SelectedPropertyOverridesIdx = -1;   // just re-instate the selection if it is loaded already.
                RestoreSplitModes();
            }
            else { SaveSplitModes(); NoSplitCommandExecute(this); }
        }

        /// <summary>
        /// Saves the crop operator's aspect setting under the media editor settings, so the next
        /// crop opens with it. Other operator types are ignored.
        /// </summary>
        private void SaveLastImageCropAspect(IImageOperator o)
        {
            if (o is ImageCrop)
            {
                ISettings iSettings = PublicInterface.Get<ISettings>();

                if (iSettings != null)
                {
                    // SetCurrentUserOperations reads the same key, with a default of 0.
                    iSettings.WriteSettingInt("MediaEditor", "LastUsedImageCropAspect", (o as ImageCrop).CropAspectEnum);
                }
            }
        }

        public ICommand EnhanceCommand
        {
            get { return _EnhanceCommand; }
        }

        /// <summary>
        /// Toggles enhance mode and then restores the saved split layout.
        /// </summary>
        public void EnhanceCommandExecute(object Parameter)
        {
            Enhancing = !Enhancing;
            RestoreSplitModes();
        }

        /// <summary>
        /// Turning adjustments on closes any open tool first; turning it off only clears the flag.
        /// The command state always ends up matching the flag.
        /// </summary>
        public bool Adjustments
        {
            get { return _adjustments; }
            set
            {
                if (null == _ipm) return;
                if (value == _adjustments) return;
                // The tool is closed before the flag is set. CheckCloseCurrentUserOperations reads
                // Adjustments, so it sees false at this point.
                if (!_adjustments)
                {
                    CheckCloseCurrentUserOperations();
                    _adjustments = true;
                }
                else
                {
                    _adjustments = false;
                }

                OnPropertyChanged("Adjustments");
                this._AdjustmentsCommand.State = _adjustments;
            }
        }

        bool _Enhancing = false;
        private bool bCorrectionListActive;
        private bool _hasPreview;
        private FxStackEffectItem _enhanceFXStackItem;

        /// <summary>
        /// Opens or closes the enhance tool. Turning it on closes the current tool and opens an
        /// ImageCorrection operator. Turning it off clears the flag first and then applies; the
        /// Apply inside sets Enhancing to false again, which the equality check ignores. The
        /// enhance stack item's editing flag follows the mode.
        /// </summary>
        public bool Enhancing
        {
            get { return _Enhancing; }
            set
            {
                if (null == _ipm) return;
                if (value == _Enhancing) return;
                // When turning on, the open tool is closed before the ImageCorrection operator is
                // opened, so at most one tool is open.
                if (!_Enhancing)
                {
                    CheckCloseCurrentUserOperations();
                    SetCurrentUserOperations<ImageCorrection>();
                    _Enhancing = true;
                }
                else
                {
                    // The flag is cleared before the apply, because Apply sets Enhancing and would
                    // otherwise re-enter this branch.
                    _Enhancing = false;
                    CheckCloseCurrentUserOperations();
                }
                OnPropertyChanged("Enhancing");

                // Keeps the enhance button state equal to the flag.
                this._EnhanceCommand.State = _Enhancing;

                // notify the stack item
                if (_enhanceFXStackItem != null)
                {
                    // the current item is the effect we're editing
                    _enhanceFXStackItem.IsEditingEffect = _Enhancing;
                }

            }
        }


        /// <summary>
        /// The correction stack in this editor works only with Video operator properties.
        /// </summary>
        public override SourceCategories EffectCategories { get { return SourceCategories.Video; } }

        StateModelCommand _StraightenCommand;
        public ICommand StraightenCommand
        {
            get { return _StraightenCommand; }
        }
        /// <summary>
        /// Toggles the straighten tool in the same way as CropCommandExecute, forcing fit zoom when
        /// it opens.
        /// </summary>
        void StraightenCommandExecute(object Parameter)
        {
            if ((null == _ipm)) return;

            bool bLastState = _StraightenCommand.State;

            CheckCloseCurrentUserOperations();

            if (!bLastState)
            {
                _ipm.PnZ.ZoomMode = ZoomModes.Fit;
                SetCurrentUserOperations<ImageStraighten>();
                this.CurrentEffectItem = ((_ipm.CurrentUserOperations[0]) as ImageStraighten).Parameters;
            }
            else
            {
                RestoreSplitModes();
            }
        }

        StateModelCommand _RedEyeCommand;
        public ICommand RedEyeCommand
        {
            get { return _RedEyeCommand; }
        }
        /// <summary>
        /// Toggles the red-eye tool in the same way as CropCommandExecute, but leaves the zoom mode
        /// unchanged.
        /// </summary>
        void RedEyeCommandExecute(object Parameter)
        {
            if ((null == _ipm)) return;

            bool bLastState = _RedEyeCommand.State;

            CheckCloseCurrentUserOperations();

            if (!bLastState)
            {
                SetCurrentUserOperations<ImageRedEye>();
                this.CurrentEffectItem = ((_ipm.CurrentUserOperations[0]) as ImageRedEye).Parameters;
            }
            else
            {
                RestoreSplitModes();
            }
        }

        #region FullScreen
        /// <summary>
        /// Backed by the fullscreen command's state, so the command and the property always agree;
        /// change notice fires only on a real change.
        /// </summary>
        public bool FullScreen
        {
            get
            {
                return FullscreenCommand.State;
            }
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
        /// Executing the command only turns full screen on.
        /// </summary>
        protected override void FullScreenCommandExecute(object Parameter)
        {
            FullScreen = true;
        }
        #endregion

        /// <summary>
        /// Both rotate commands come from the presenter and read _ipm without a null check.
        /// </summary>
        public override StateModelCommand RotateLeftCommand
        {
            get
            {
                return _ipm.RotateLeftCommand as StateModelCommand;

            }
        }
        public override StateModelCommand RotateRightCommand
        {
            get
            {
                return _ipm.RotateRightCommand as StateModelCommand;
            }
        }

        /// <summary>
        /// Gives the position at which a new correction goes so the list follows the presenter's
        /// ProcessingOrder. It counts how many ids earlier in that order already exist as Video
        /// corrections. With the order [A, B, C], only A and C present, and id C, the result is 1.
        /// An id that is not in the order gives the count of all present ids.
        /// </summary>
        private int GetEffectInsertPos(OperatorId id)
        {
            if (_ipm == null || _ipm.ProcessingOrder == null) return 0;

            // indx counts only the ids that already have a correction.
            int indx = 0;
            for (int i = 0; i < _ipm.ProcessingOrder.Count; i++)
            {
                if (id == _ipm.ProcessingOrder[i])
                {
                    return indx;
                }

                // FindCorrectionPos returns -1 when the source has no correction with that id.
                if (Braveren.NGStudio.EditorComponents.ClipEditorComponents.EffectCollectionHandler.FindCorrectionPos(this.Source, _ipm.ProcessingOrder[i], Braveren.TaltaNia.SourceCategories.Video) != -1)
                    indx++;
            }

            return indx;
        }

        /// <summary>
        /// Closes whatever is open: adjustments are switched off and the first open operator is
        /// committed through Apply, not discarded. Called before any new tool opens and before
        /// saves.
        /// </summary>
        void CheckCloseCurrentUserOperations()
        {
            if (this.Adjustments)
            {
                AdjustmentsCommandExecute(null);
            }
            // Apply returns immediately when nothing is open.
            ApplyCommandExecute(this);
        }

        /// <summary>
        /// Opens a tool by cloning the latest committed operator of type T into the open list.
        /// Interactive geometry and overlay tools save the split layout and force no-split. Crop
        /// picks up the last-used aspect. A correction entry for the operator is created in the
        /// document if none exists yet.
        /// </summary>
        void SetCurrentUserOperations<T>() where T : IImageOperator, new()
        {
            // The clone is used without a null check, so UserOperations has to provide an instance
            // of T.
            IImageOperator iP = null;

            // Make a deep copy by cloning the last suitable member from the image operators collection
            iP = _ipm.UserOperations.CloneLatestInstance<T>() as IImageOperator;

            // An opened tool always starts enabled, even when its committed copy was disabled.
            iP.IsUserDisabled = false;

            // These interfaces indicate visual "interaction", at least a split command is always needed, which can be a bit dangerous? e.g., users may have left 'split' on because they wanted a split screen for a while, 
            // but this location changes it in a very "hard to predict" way, but that's kind of the point of my comment there => i think people will tend to have forgotten they left split on somewhere for a while.
            if ((iP is IImageGeometryOperator) || (iP is IImageOperatorOverlay))
            {
                // Saved before forcing no-split, so RestoreSplitModes can bring the layout back
                // when the tool closes.
                SaveSplitModes();
                NoSplitCommandExecute(this);
            }

            // The clone becomes the single open operator; callers close any previous one first.
            _ipm.CurrentUserOperations.Add(iP);

            if (iP is ImageCrop)
            {
                ISettings iSettings = PublicInterface.Get<ISettings>();
                if (iSettings != null)
                {
                    // The stored aspect is applied only to a crop that is not active.
                    if ((iP as ImageCrop).IsActive == false)    // don't change the crop asp type of a crop filter inside a Group
                    {                                           // or of a selected active ClipFX crop
                        (iP as ImageCrop).CropAspectEnum = iSettings.ReadSettingInt("MediaEditor", "LastUsedImageCropAspect", 0);
                    }
                }

                // Opening a tool marks its command as on, which the command handlers read on the
                // next toggle.
                _CropCommand.State = true;
            }
            if (iP is ImageStraighten)
            {
                _StraightenCommand.State = true;
            }
            if (iP is ImageRedEye)
            {
                _RedEyeCommand.State = true;
            }

            // Every geometry tool shares the one combined Image2d correction, which is created at
            // position 0 if missing.
            if (iP is IImageGeometryOperator)
            {
                // A result of -1 means the source has no Image2d correction yet.
                int crpinx = EffectCollectionHandler.FindCorrectionPos(this.Source, ImageOperator.Image2dID, Braveren.TaltaNia.SourceCategories.Video);

                if (crpinx == -1)
                {
                    EffectCollectionHandler.AddEffect(this.Source, ImageOperator.Image2dID, 0, 0, Braveren.TaltaNia.EffectUsage.Correction, this._CommandSequence, false);
                }
            }
            // RTFx tools get their own correction, inserted at the position GetEffectInsertPos
            // gives.
            if (iP is RTFxImageOperator)
            {
                OperatorId rtfxOpId = (iP as RTFxImageOperator).RTFxID;

                // The lookup uses RTFxID, while the insert position is computed from the
                // operator's ID.
                int effinx = EffectCollectionHandler.FindCorrectionPos(this.Source, rtfxOpId, Braveren.TaltaNia.SourceCategories.Video);

                if (effinx == -1)
                {
                    // Added with the final flag false through the command sequence.
                    EffectCollectionHandler.AddEffect(this.Source, rtfxOpId, 0, GetEffectInsertPos(iP.ID), Braveren.TaltaNia.EffectUsage.Correction, this._CommandSequence, false);
                }
            }
        }

        /// <summary>
        /// Adds an operator from outside after closing any open tool. Operators that carry
        /// parameters are opened for editing; others are committed straight away.
        /// </summary>
        public void AddUserOperations(IImageOperator o)
        {
            CheckCloseCurrentUserOperations();

            // A parameterized operator becomes the open tool, so Apply or Cancel ends it.
            if (o is IImageOperatorParameters)
            {
                _ipm.CurrentUserOperations.Add(o);
            }
            else
            {
                _ipm.AddOperatorToUserOperations(o);
            }
        }

        /// <summary>
        /// Builds an operator for the id with the shared manager; unknown ids and a missing manager
        /// are ignored.
        /// </summary>
        public void AddUserOperations(OperatorId id)
        {
            if (_iom == null) { return; }

            IImageOperator iP = _iom.GetImageOperator(id);
            if (iP != null) AddUserOperations(iP);
        }

        /// <summary>
        /// Zooming requires the base permission. Without a presenter it is allowed; otherwise it is
        /// blocked while a crop or straighten operator is open.
        /// </summary>
        public override bool AllowZooming
        {
            get
            {
                if (!base.AllowZooming) return false;

                if (_ipm == null) return true;

                // The two tools that force fit zoom when they open are the ones that block
                // zooming.
                return (   (-1 == _ipm.CurrentUserOperations.GetLatestInstanceIndex<ImageCrop>()) 
                        && (-1 == _ipm.CurrentUserOperations.GetLatestInstanceIndex<ImageStraighten>())   );
            }
        }

        /// <summary>
        /// Replaces the default control for a white balance control description with exactly three
        /// parameter ids by a single white balance property. Its initial value is taken from the
        /// third out value of each parameter's numeric info. Other controls are left for default
        /// handling.
        /// </summary>
        private void OnEffectEditorDefaultPropCreated(object sender, ImageAlgoEffectPropertyCreatedArgs e)
        {
            string ctrlType = e.ControlDescription.GetAttribute(OperatorXMLTags.UIDesc_Editor_Control_Type);
            string ctrlDesc = e.ControlDescription.GetAttribute(OperatorXMLTags.UIDesc_Editor_Control_Description);

            // The count check keeps the fixed indexes 0 to 2 below in range.
            if ((ctrlType == "WhiteBalanceControl") && (e.ControlDescription.ParameterIDs.Count == 3))
            {
                double val0, val1, val2, dummy1, dummy2, dummy3;

                // Only the third out argument of each call is used; the others are discarded.
                e.OperatorProperties.GetNumericParameterInfo(e.ControlDescription.ParameterIDs[0], out dummy1, out dummy2, out val0, out dummy3);
                e.OperatorProperties.GetNumericParameterInfo(e.ControlDescription.ParameterIDs[1], out dummy1, out dummy2, out val1, out dummy3);
                e.OperatorProperties.GetNumericParameterInfo(e.ControlDescription.ParameterIDs[2], out dummy1, out dummy2, out val2, out dummy3);

                // Parameter ids 0, 1 and 2 are passed in that order.
                WhiteBalanceValue whiteBalanceValue = new WhiteBalanceValue(val0, val1, val2);
                e.ValueProperty  = new WhiteBalanceValueProperty(e.ControlID, e.ControlDescription.name, ctrlDesc, whiteBalanceValue);
                e.ValueProperty.NameVisible = false;
                e.Handled = true;
            }
        }

        /// <summary>
        /// Gives the white balance property's value as three doubles in the order CB, CR, Rotation,
        /// the same parameter order read elsewhere in this class.
        /// </summary>
        private void OnEffectEditorPropertyQueried(object sender, ImageAlgoValueSetterGetterEventArgs e)
        {
            if (e.ValueProperty is WhiteBalanceValueProperty)
            {
                WhiteBalanceValueProperty wbProperty = e.ValueProperty as WhiteBalanceValueProperty;

                // A new list is assigned each time, replacing whatever the arguments held.
                e.ValuesList = new List<ParameterValue>();
                e.ValuesList.Add(new TypedParameterValue<double>(ParameterType.Double, wbProperty.Value.CB));
                e.ValuesList.Add(new TypedParameterValue<double>(ParameterType.Double, wbProperty.Value.CR));
                e.ValuesList.Add(new TypedParameterValue<double>(ParameterType.Double, wbProperty.Value.Rotation));

                e.Handled = true;
            }
        }

        /// <summary>
        /// Copies the operator's interpolated parameter values at the event position into the white
        /// balance property: ids 0 and 1 become the CB/CR pair and id 2 becomes rotation.
        /// </summary>
        private void OnEffectEditorPropertySetted(object sender, ImageAlgoValueSetterEventArgs e)
        {
            if (e.ValueProperty is WhiteBalanceValueProperty)
            {
                WhiteBalanceValueProperty wbProperty = e.ValueProperty as WhiteBalanceValueProperty;

                // Each value is read as a typed double interpolated at e.Position.
                double val0 = (double)(e.OperatorProperties.GetParameter(e.ControlDescription.ParameterIDs[0]).InterpolatedValue(e.Position) as TypedParameterValue<double>).Value;
                double val1 = (double)(e.OperatorProperties.GetParameter(e.ControlDescription.ParameterIDs[1]).InterpolatedValue(e.Position) as TypedParameterValue<double>).Value;
                // CB and CR are set together as one pair object instead of one at a time.
                wbProperty.Value.CBCR = new WhiteBalanceValue_CBCR(val0, val1);
                wbProperty.Value.Rotation = (double)(e.OperatorProperties.GetParameter(e.ControlDescription.ParameterIDs[2]).InterpolatedValue(e.Position) as TypedParameterValue<double>).Value;

                e.Handled = true;
            }
        }

        #endregion

        #region IPlaybackSwitcherModel Members

        /// <summary>
        /// The command the before/after switcher acts on. It starts as the presenter's split
        /// command and is replaced when BeforeAfterSelectedIndex is set.
        /// </summary>
        StateModelCommand _beforeAfterActiveCommand;
        int _selectedIndex;
        /// <summary>
        /// Reports the active command's state. The setter does not read its value; it executes the
        /// active command and announces the change, so the getter then reflects the command's own
        /// state.
        /// </summary>
        public bool IsCheckedState
        {
            get
            {
                return _beforeAfterActiveCommand != null && _beforeAfterActiveCommand.State;
            }
            // Does nothing when no command is active.
            set
            {
                if (_beforeAfterActiveCommand != null)
                {
                    _beforeAfterActiveCommand.Execute(null);
                    OnPropertyChanged("IsCheckedState");
                }
            }
        }

        /// <summary>
        /// Picks the before/after mode: 0 is the presenter's split, 1 is the horizontal two-window
        /// split and 2 is the vertical two-window split. The previous command's state is cleared,
        /// the chosen command runs if it can, and it is marked on.
        /// </summary>
        public int BeforeAfterSelectedIndex
        {
            get
            {
                return _selectedIndex;
            }
            set
            {
                _selectedIndex = value;
                // Clears the outgoing command's state before the switch.
                if (_beforeAfterActiveCommand != null) _beforeAfterActiveCommand.State = false;
                // A negative index, or one above 2, keeps the current command, which is then set
                // back on below.
                if (_selectedIndex >= 0)
                {
                    if (_selectedIndex == 2)
                    {
                        if ((null != SplitVertical2WindowsCommand) && (SplitVertical2WindowsCommand.CanExecute(null)))
                            SplitVertical2WindowsCommand.Execute(null);
                        _beforeAfterActiveCommand = SplitVertical2WindowsCommand as StateModelCommand;
                    }
                    else if (_selectedIndex == 1)
                    {
                        if ((null != SplitHorizontal2WindowsCommand) && (SplitHorizontal2WindowsCommand.CanExecute(null)))
                            SplitHorizontal2WindowsCommand.Execute(null);
                        _beforeAfterActiveCommand = SplitHorizontal2WindowsCommand as StateModelCommand;
                    }
                    else if (_selectedIndex == 0)
                    {
                        if ((null != ImageModel.SplitCommand) && (ImageModel.SplitCommand.CanExecute(null)))
                            ImageModel.SplitCommand.Execute(null);
                        _beforeAfterActiveCommand = ImageModel.SplitCommand as StateModelCommand;
                    }
                }
                // Forces the chosen command's state to true after it has run.
                if (_beforeAfterActiveCommand != null) _beforeAfterActiveCommand.State = true;
                OnPropertyChanged("IsCheckedState");
            }
        }

        /// <summary>
        /// Exposes this model as itself for bindings.
        /// </summary>
        public ClipEditorImgModel ImgModel { get { return this; } }

        private IBasePlayerModel _baseCEModel;

        /// <summary>
        /// Announces both the player model and the Player property, since Player reads through it.
        /// </summary>
        public IBasePlayerModel BaseCEModel
        {
            get
            {
                return _baseCEModel;
            }

            set
            {
                if (_baseCEModel == value) return;

                _baseCEModel = value;

                OnPropertyChanged(BaseCeModelPropName);
                OnPropertyChanged(PlayerPropName);
            }
        }

        /// <summary>
        /// Reads through the player model, giving null when there is none. The setter does nothing
        /// without a player model or when the player is the same, and otherwise announces the
        /// display mode as well, since it depends on the player.
        /// </summary>
        public IPlayer Player
        {
            get
            {
                return (null == _baseCEModel) ? null : _baseCEModel.Player;
            }

            set
            {
                if ((null == _baseCEModel) || (_baseCEModel.Player == value)) return;

                _baseCEModel.Player = value;

                OnPropertyChanged(BaseCeModelPropName);
                OnPropertyChanged(PlayerPropName);
                OnPropertyChanged(PlaybackDisplayModePropertyName);
            }
        }

        /// <summary>
        /// Gets and Sets the current display mode property from its corresponding IPlayer
        /// </summary>
        public PlaybackDisplayMode PlaybackDisplayMode
        {
            // Without a player the getter gives PS_Stereo_LeftEye and the setter does nothing.
            get
            {
                return (null == Player) ? PlaybackDisplayMode.PS_Stereo_LeftEye : Player.Playback_DisplayMode;
            }

            set
            {
                if (null != Player)
                {
                    Player.Playback_DisplayMode = value;
                    OnPropertyChanged(PlaybackDisplayModePropertyName);
                }
            }
        }

        /// <summary>
        /// Get the default playback mode from the runtime
        /// </summary>
        private PlaybackDisplayMode _defaultPlaybackMode;
        /// <summary>
        /// Fixed when the model is constructed; it does not follow later changes to the runtime.
        /// </summary>
        public PlaybackDisplayMode DefaultPlaybackMode
        {
            get
            {
                return _defaultPlaybackMode;
            }
        }


        /// <summary>
        /// Sets the different playback display modes of the IPlayer
        /// </summary>
        private ModelCommand _setPlaybackDisplayModeCommand;
        /// <summary>
        /// The command's parameter is passed to ExecuteSetPlaybackModeCommand.
        /// </summary>
        public virtual ICommand SetPlaybackDisplayModeCommand { get { return _setPlaybackDisplayModeCommand; } }

        /// <summary>
        /// A plain auto-property that no other member of this class reads.
        /// </summary>
        public IEnumerable<PlaybackDisplayMode> AllowedDisplayModes { get; set; }

        /// <summary>
        /// A null parameter is ignored; any other value is cast to PlaybackDisplayMode and applied
        /// to the player.
        /// </summary>
        private void ExecuteSetPlaybackModeCommand(object param)
        {
            if (param != null)
                this.PlaybackDisplayMode = (PlaybackDisplayMode)param;
        }
        
        /// <summary>
        /// This computed property checks that the platform we are on has any hardware capability to display 3D Video.
        /// </summary>
        public bool Is3DVisionHardwarePresent
        {
            get
            {
                // The runtime is looked up on every read, so the value follows the runtime's
                // current stereo hardware state.
                IRuntime _re = PublicInterface.Get<IRuntime>();
                return (_re != null) && (_re.StereoHardware == RTStereoHardware.StereoAvailable);
            }
        }
        #endregion
    }
}
