/*
 * Runs a title editor's background panel in two directions. User actions become title commands run
 * through CommandSequence: dropped assets, fit mode, luma keyer, color and gradient picks, and the
 * opacity and audio-fade sliders. The titler's current state flows back into bindable properties.
 * Title notifications and document changes call the Update methods, which read Adapter.Titler. For
 * pictures, video and audio they also find the clip behind the titler's source reference through
 * the operator inputs of the title's source object. _backgroundId and _backgroundAudioId equal to
 * -1 mean nothing is present, and that gates both refreshes and slider handlers. _updateCmd is
 * cleared while the model writes slider values, so those writes do not come back as commands.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;
using System.Xml;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands.Sequence;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    #region Background Attributes Model class

    /// <summary>
    /// Adapter, Document, CommandSequence, _cmdReg, IsMenuMode and CreateTitleCommand are used but
    /// not declared in this non-partial class, so they come from BaseTitleEditorModel. The model
    /// keeps no copy of the background itself; each Update method reads the titler again and
    /// overwrites the mirrored properties.
    /// </summary>
    public class BackgroundAttributesModel : BaseTitleEditorModel, IBackgroundAttributesModel
    {
        /// <summary>
        /// Bound by the view. It is enabled only while HasBackground is true, and
        /// UpdateBackgroundFill and ResetBackground raise its CanExecuteChanged whenever the fill
        /// is set.
        /// </summary>
        public ICommand DeleteBackgroundCommand
        {
            get { return _DeleteBackgroundCommand; }
        }

        private void DeleteBackgroundCommandExec(object Parameter)
        {
            // Every title command in this class is built through CreateTitleCommand. A null result
            // makes the action a silent no-op rather than an error.
            IDeleteBackgroundTitleCommand deleteBackgroundCommand = CreateTitleCommand<IDeleteBackgroundTitleCommand>();
            if (deleteBackgroundCommand == null) return;
            CommandSequence.Execute(deleteBackgroundCommand);
        }

        private bool DeleteBackgroundCommandCanExec(object Parameter)
        {
            return HasBackground;
        }

        private ModelCommand _DeleteBackgroundCommand;


        /// <summary>
        /// The constructor gives this command no CanExecute delegate, so its enabled state is not
        /// tied to HasBackgroundAudio by this model.
        /// </summary>
        public ICommand DeleteBackgroundAudioCommand
        {
            get { return _DeleteBackgroundAudioCommand; }
        }

        private void DeleteBackgroundAudioCommandExec(object Parameter)
        {
            // The parameter is ignored, because removal needs nothing beyond the title the command
            // is created for.
            IRemoveBackgroundAudioTitleCommand deleteBackgroundAudioCommand = CreateTitleCommand<IRemoveBackgroundAudioTitleCommand>();
            if (deleteBackgroundAudioCommand == null) return;
            CommandSequence.Execute(deleteBackgroundAudioCommand);
        }

        private ModelCommand _DeleteBackgroundAudioCommand;


        /// <summary>
        /// Execute and CanExecute share one helper, so the check made before a drop and the drop
        /// itself apply the same type rules and the same CanDo test.
        /// </summary>
        public ICommand SetBackgroundAudioCommand
        {
            get { return _SetBackgroundAudioCommand; }
        }

        private void SetBackgroundAudioCommandExec(object Parameter)
        {
            SetBackgroundAudioCommandDoOrCanDo(Parameter, false);
        }

        private bool SetBackgroundAudioCommandCanExec(object Parameter)
        {
            return SetBackgroundAudioCommandDoOrCanDo(Parameter, true);
        }

        /// <summary>
        /// Shared by Execute and CanExecute: canDo only asks the built command whether it can run;
        /// otherwise it runs. Non-record parameters and effect, title, montage and menu assets are
        /// refused.
        /// </summary>
        bool SetBackgroundAudioCommandDoOrCanDo(object Parameter, bool canDo)
        {
            // A null parameter, or any object that is not an IDbObject, skips everything and
            // returns false. Both Execute and CanExecute therefore treat it as not allowed.
            if (Parameter is IDbObject)
            {
                IDbObject DbObject = Parameter as IDbObject;
                DbRecord Record = DbObject.Record;
                if (Record == null) return false;

                // The registry is fetched and asked for each type ID on every call. Nothing is
                // cached, so a check runs up to six registry lookups before a command is built.
                IAssetTypeRegistry assetTypeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
                if (assetTypeRegistry == null) return false;

                if (Record.AssetType == assetTypeRegistry.GetTypeIdByName("Filter")
                || Record.AssetType == assetTypeRegistry.GetTypeIdByName("Transition")
                || Record.AssetType == assetTypeRegistry.GetTypeIdByName("Title")
                || Record.AssetType == assetTypeRegistry.GetTypeIdByName("TitleProject")
                || Record.AssetType == assetTypeRegistry.GetTypeIdByName("Montage")
                || Record.AssetType == assetTypeRegistry.GetTypeIdByName("DVDMenu")
                    )
                    return false;

                // In canDo mode the command is fully configured, queried with CanDo, and then
                // dropped without running. A new command is built for the real execution.
                ISetBackgroundAudioTitleCommand titleCommand = CreateTitleCommand<ISetBackgroundAudioTitleCommand>();
                if (titleCommand == null) return false;

                // -1 for start and end is passed for both times, the same as after the nested
                // audio editor closes.
                titleCommand.StartTime = -1 ;
                titleCommand.EndTime = -1 ;
                // Only the record GUID is given here. The media path below also passes
                // MTime.Unassigned for both times.
                RecordInsertInfo ii = new RecordInsertInfo(Record.Guid);
                titleCommand.AddInsertInfo(ii);

                if (canDo)
                    return titleCommand.CanDo();

                CommandSequence.Execute(titleCommand);
                return true;
            }
            return false;
        }

        private ModelCommand _SetBackgroundAudioCommand;


        public ICommand EnableBackgroundAudioFadeCommand
        {
            get { return _EnableBackgroundAudioFadeCommand; }
        }

        private void EnableBackgroundAudioFadeCommandExec(object Parameter)
        {
            // Parameters that are not a boolean are ignored without any effect.
            if (Parameter is bool)
            {
                bool isEnabled = (bool)Parameter;
                // Only turning the fade off sends a command, setting the duration to 0; turning it
                // on just shows the slider.
                if (isEnabled) return;

                ISetBackgroundAudioFadeDurationTitleCommand titleCommand = CreateTitleCommand<ISetBackgroundAudioFadeDurationTitleCommand>();
                if (titleCommand == null) return;

                // Simulate is false, so the zero duration goes through as a real command rather
                // than a preview. If the titler then reports 0, UpdateBackgroundAudioFade sets
                // IsAudioFade to false.
                titleCommand.Simulate = false;
                titleCommand.Duration = 0;
                CommandSequence.Execute(titleCommand);
            }
        }

        private ModelCommand _EnableBackgroundAudioFadeCommand;


        public ICommand SetBackgroundMediaCommand
        {
            get { return _SetBackgroundMediaCommand; }
        }

        private void SetBackgroundMediaCommandExec(object Parameter)
        {
            // The result of the helper is dropped; Execute only cares that the command ran.
            SetBackgroundMediaCommandDoOrCanDo(Parameter, false);
        }

        private bool SetBackgroundMediaCommandCanExec(object Parameter)
        {
            return SetBackgroundMediaCommandDoOrCanDo(Parameter, true);
        }

        
        /// <summary>
        /// Same pattern as the audio case, but audio assets are also refused, since only pictures
        /// and video can be a background image.
        /// </summary>
        bool SetBackgroundMediaCommandDoOrCanDo(object Parameter, bool canDo)
        {
            if (Parameter is IDbObject)
            {
                IDbObject DbObject = Parameter as IDbObject;
                DbRecord Record = DbObject.Record;
                if (Record == null) return false;

                IAssetTypeRegistry assetTypeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
                if (assetTypeRegistry == null) return false;

                if (Record.AssetType == assetTypeRegistry.GetTypeIdByName("Filter")
                    || Record.AssetType == assetTypeRegistry.GetTypeIdByName("Transition")
                    || Record.AssetType == assetTypeRegistry.GetTypeIdByName("Title")
                    || Record.AssetType == assetTypeRegistry.GetTypeIdByName("TitleProject")
                    || Record.AssetType == assetTypeRegistry.GetTypeIdByName("Audio")
                    || Record.AssetType == assetTypeRegistry.GetTypeIdByName("Montage")
                    || Record.AssetType == assetTypeRegistry.GetTypeIdByName("DVDMenu")
                    )
                    return false;

                // Exactly one of these is set by the branch below, and the matching AddInsertInfo
                // call further down depends on that.
                RecordInsertInfo ii = null;
                SceneInsertInfo ssii = null;

                // Sub-records, such as scenes inside a clip, are inserted by super-record ID and
                // sub-ID path; other records are inserted by GUID.
                if (Record is DbSubRecord && (Record.StatusFlags & DbRecordStatusFlags.Scene) == DbRecordStatusFlags.Scene)
                {
                    // A record counts as a scene only when it is a DbSubRecord and also carries
                    // the Scene status flag. A sub-record without the flag takes the GUID path.
                    DbSubRecord subRecord = (DbSubRecord)Record;
                    UInt32[] subId = new UInt32[subRecord.SubIdPath.Length];
                    // Copies the sub-ID path element by element into the UInt32 array that
                    // SceneInsertInfo takes.
                    for (UInt32 i = 0; i < subRecord.SubIdPath.Length; i++)
                        subId[i] = (uint)subRecord.SubIdPath[i];
                    // Both times are left unassigned, so the command decides the range rather than
                    // this model.
                    ssii = new SceneInsertInfo((System.Guid)subRecord.SuperRecordId, subId, Braveren.TaltaNia.MTime.Unassigned, Braveren.TaltaNia.MTime.Unassigned);
                }
                else
                {
                    ii = new RecordInsertInfo(Record.Guid, Braveren.TaltaNia.MTime.Unassigned, Braveren.TaltaNia.MTime.Unassigned);
                }

                // The insert info is built before the command, so a failed type check or record
                // lookup returns before any command is created.
                ISetBackgroundWithMediaTitleCommand titleCommand = CreateTitleCommand<ISetBackgroundWithMediaTitleCommand>();
                if (titleCommand == null) return false;
                titleCommand.MediaPath = "Obsolete Not Used";
                titleCommand.PixelHeight = 0;
                titleCommand.PixelWidth = 0;
                // The new background starts at opacity 1, the top and default of the opacity
                // slider's range.
                titleCommand.Opacity = 1;
                if (ii != null)
                {
                    titleCommand.AddInsertInfo(ii);
                }
                else if (ssii != null)
                {
                    titleCommand.AddInsertInfo(ssii);
                }

                if (canDo)
                   return titleCommand.CanDo();

                CommandSequence.Execute(titleCommand);
                return true;
            }
            return false;
        }

        private ModelCommand _SetBackgroundMediaCommand;


        public ICommand SetBackgroundFitModeCommand
        {
            get { return _SetBackgroundFitModeCommand; }
        }

        private void SetBackgroundFitModeCommandExec(object Parameter)
        {
            // Parameters that are not a BackgroundFitModeTypes value are ignored.
            // BackgroundFitMode itself is updated later from the titler through
            // UpdateBackgroundFit, not here.
            if (Parameter is BackgroundFitModeTypes)
            {
                BackgroundFitModeTypes FitMode = (BackgroundFitModeTypes)Parameter;
                ISetBackgroundFitModeTitleCommand titleCommand = CreateTitleCommand<ISetBackgroundFitModeTitleCommand>();
                if (titleCommand == null) return;
                titleCommand.BackgroundFitModeType = FitMode;
                CommandSequence.Execute(titleCommand);
            }
        }

        private ModelCommand _SetBackgroundFitModeCommand;


        public ICommand BackgroundLumaKeyerCommand
        {
            get { return _BackgroundLumaKeyerCommand; }
        }

        private void BackgroundLumaKeyerCommandExec(object Parameter)
        {
            // Only a boolean parameter is acted on. True and false both send the command, with
            // UseLumaKeyer carrying the choice, and the "addlumakeyer" or "deletelumakeyer"
            // notification refreshes HasBackgroundLumaKeyer afterwards.
            if (Parameter is bool)
            {
                bool UseLumaKeyer = (bool)Parameter;
                ISetBackgroundLumaKeyerTitleCommand titleCommand = CreateTitleCommand<ISetBackgroundLumaKeyerTitleCommand>();
                 if (titleCommand == null) return;
                 titleCommand.UseLumaKeyer = UseLumaKeyer;
                 CommandSequence.Execute(titleCommand);
            }
        }

        private ModelCommand _BackgroundLumaKeyerCommand;

        
        /// <summary>
        /// Shifts the background input's mark-in on the title's source. A simulated shift runs
        /// asynchronously as a preview; otherwise it runs synchronously.
        /// </summary>
        public void SetBackgroundVideoMarkInCommand(MTime TimeShift, bool Simulate)
        {
            // Without an Adapter there is no source object to target, so the shift is not
            // attempted.
            if (Adapter == null) return;

            // This command comes from the command registry rather than CreateTitleCommand and acts
            // on the title's source object. InputId is the input index that CheckInputs last found
            // for the background picture or video.
            IMontageShiftInputCommand shiftCmd = _cmdReg.CreateCommand<IMontageShiftInputCommand>();
            shiftCmd.TimeShift = TimeShift;
            shiftCmd.InputId = (Int32)InputId;
            shiftCmd.TargetObjectId = Adapter.SourceID;
            shiftCmd.Simulate = Simulate;
            if (Simulate)
                CommandSequence.ExecuteAsync(shiftCmd, null, null);
            else
                CommandSequence.Execute(shiftCmd);
        }


        #region Properties
        /// <summary>
        /// Starts at zero time. CheckInputs overwrites it with the first value of the matching
        /// input's range.
        /// </summary>
        private MTime _markIn = new MTime(0 );

        /// <summary>
        /// InitializeModel sets this to true and ResetModel sets it to false, so it tracks whether
        /// a title is loaded.
        /// </summary>
        public bool IsViewEnabled
        {
            get { return _isViewEnabled; }
            set
            {
                _isViewEnabled = value;
                OnPropertyChanged("IsViewEnabled");
            }
        }

        /// <summary>
        /// Derived from BackgroundFill, so it has no field of its own. The BackgroundFill setter
        /// raises its change notice.
        /// </summary>
        public bool HasBackground
        {
            get { if (BackgroundFill == BackgroundType.None) return false; else return true; }
        }

        /// <summary>
        /// Only UpdateBackgroundAudio and ResetBackgroundAudio change this value.
        /// ProcessDocChangeAudioInputs and UpdateDocument use it to decide whether audio inputs
        /// need re-resolving.
        /// </summary>
        public bool HasBackgroundAudio
        {
            get { return _hasBackgroundAudio; }
            private set
            {
                _hasBackgroundAudio = value;
                OnPropertyChanged("HasBackgroundAudio");
            }
        }

        /// <summary>
        /// The model sets this to true whenever the titler reports a non-zero stored fade fraction.
        /// The view may also write it, since the setter is public.
        /// </summary>
        public bool IsAudioFade
        {
            get { return _isAudioFade; }
            set
            {
                _isAudioFade = value;
                OnPropertyChanged("IsAudioFade");
            }
        }

        /// <summary>
        /// Set from the audio object's Name when CheckAudioInputs finds a different clip, and
        /// cleared to an empty string on reset.
        /// </summary>
        public string AudioDisplayName
        {
            get { return _audioDisplayName; }
            set
            {
                _audioDisplayName = value;
                OnPropertyChanged("AudioDisplayName");
            }
        }

        /// <summary>
        /// Private, but it still raises change notices. It is the slider's max range and the scale
        /// in both fade conversions, and it is 0 until audio has been resolved.
        /// </summary>
        double MaxAudioFadeDuration
        {
            get { return _maxAudioFadeDuration; }
            set
            {
                _maxAudioFadeDuration = value;
                OnPropertyChanged("MaxAudioFadeDuration");
            }
        }

        /// <summary>
        /// Raises HasBackground too, because that property is computed from this one.
        /// </summary>
        public BackgroundType BackgroundFill
        {
            get { return _backgroundFill; }
            private set
            {
                _backgroundFill = value;
                OnPropertyChanged("BackgroundFill");
                OnPropertyChanged("HasBackground");
            }
        }

        public ISolidColorBrushParameterValue Color
        {
            get { return _color; }
            private set
            {
                _color = value;
                OnPropertyChanged("Color");
            }
        }

        public ILinearGradientBrushParameterValue Gradient
        {
            get { return _gradient; }
            set
            {
                _gradient = value;
                OnPropertyChanged("Gradient");
            }
        }

        /// <summary>
        /// The equality guard matters: CheckInputs detects a new clip by comparing against this
        /// value. UpdateBackgroundFill sets it to null first to force a change.
        /// </summary>
        public ID ClipID
        {
            get { return _clipID; }
            private set
            {
                if (_clipID == value) return;
                _clipID = value;
                OnPropertyChanged("ClipID");
            }
        }

        /// <summary>
        /// Index of the matching operator input, not a graph ID. It raises no change notice because
        /// only SetBackgroundVideoMarkInCommand reads it.
        /// </summary>
        uint InputId
        {
            get { return _inputId; }
            set { _inputId = value; }
        }

        public MTime MarkIn
        {
            get { return _markIn; }
            set
            {
                // An unchanged MarkIn raises no notice, so repeated refreshes on the same input do
                // not disturb bindings.
                if (_markIn == value) return;
                _markIn = value;
                OnPropertyChanged("MarkIn");
            }
        }

        /// <summary>
        /// Audio counterpart of InputId, set by CheckAudioInputs to the loop index of the matching
        /// input.
        /// </summary>
        uint AudioInputId
        {
            get { return _audioInputId; }
            set { _audioInputId = value; }
        }

        /// <summary>
        /// ResetBackgroundAudio sets this to ID.InvalidId rather than null. OpenAudioEditor checks
        /// for both.
        /// </summary>
        public ID AudioClipID
        {
            get { return _audioClipID; }
            private set
            {
                if (_audioClipID == value) return;
                _audioClipID = value;
                OnPropertyChanged("AudioClipID");
            }
        }

        /// <summary>
        /// Also raises AudioDurationString, which is formatted from this value. It is also one of
        /// the two lengths that cap the fade in UpdateBackgroundAudioFade.
        /// </summary>
        public double AudioDuration
        {
            get { return _audioDuration; }
            set
            {
                _audioDuration = value;
                OnPropertyChanged("AudioDuration");
                OnPropertyChanged("AudioDurationString");
            }
        }

        public  string AudioDurationString
        {
            get {
                // Zero or negative duration shows as an empty string rather than "0.00 s".
                if (AudioDuration <= 0.0F) return "";
                // "F" uses the culture's default number of decimals, usually two, so 3.5 shows as
                // "3.50 s".
                return string.Format("{0:F} s", AudioDuration);
            }
        }

        public ValuePropertyDouble AudioFadeProperty
        {
            get { return _audioFadeProperty; }
            set
            {
                _audioFadeProperty = value;
                OnPropertyChanged("AudioFadeProperty");
            }
        }

        public ValuePropertyDouble OpacityProperty
        {
            get { return _opacityProperty; }
            set
            {
                _opacityProperty = value;
                OnPropertyChanged("OpacityProperty");
            }
        }

        /// <summary>
        /// Stays 1 until InitializeModel divides the scene width by its height.
        /// </summary>
        private double _sceneAspectRatio = 1;
        public double SceneAspectRatio
        {
            get { return _sceneAspectRatio; }
            internal set
            {
                _sceneAspectRatio = value;
                OnPropertyChanged("SceneAspectRatio");
            }
        }

        /// <summary>
        /// Read from the titler in InitializeModel and zeroed in ResetModel. It is the other length
        /// that caps the audio fade.
        /// </summary>
        public double SceneDuration
        {
            get { return _sceneDuration; }
            internal set
            {
                _sceneDuration = value;
                OnPropertyChanged("SceneDuration");
            }
        }

        public BackgroundFitModeTypes BackgroundFitMode
        {
            get { return _backgroundFitMode;  }
            private set
            {
                // A notice is raised only on a real change, so refreshes that return the same mode
                // stay quiet.
                if(_backgroundFitMode!= value)
                {
                    _backgroundFitMode = value;
                    OnPropertyChanged("BackgroundFitMode");   
                }
            }
        }

        public bool HasBackgroundLumaKeyer
        {
            get { return _hasBackgroundLumaKeyer; }
            private set
            {
                // Same change-only guard as BackgroundFitMode.
                if (_hasBackgroundLumaKeyer != value)
                {
                    _hasBackgroundLumaKeyer = value;
                    OnPropertyChanged("HasBackgroundLumaKeyer");
                }
            }
        }


        #endregion Properties

        #region Implementation

        /// <summary>
        /// Commands are created before the slider properties. Handlers bound with a null CanExecute
        /// delegate have no enable rule in this model.
        /// </summary>
        public BackgroundAttributesModel()
        {
             // Each ModelCommand wraps a private Exec method, and some also wrap a CanExec method.
             // The public ICommand properties above expose these fields.
             _DeleteBackgroundCommand = new ModelCommand(
                new ModelCommandExecute(DeleteBackgroundCommandExec),
                new ModelCommandCanExecute(DeleteBackgroundCommandCanExec));

             _DeleteBackgroundAudioCommand = new ModelCommand(
                new ModelCommandExecute(DeleteBackgroundAudioCommandExec),
                null);

             _SetBackgroundMediaCommand = new ModelCommand(
                new ModelCommandExecute(SetBackgroundMediaCommandExec),
                new ModelCommandCanExecute(SetBackgroundMediaCommandCanExec));

             _SetBackgroundAudioCommand = new ModelCommand(
                new ModelCommandExecute(SetBackgroundAudioCommandExec),
                new ModelCommandCanExecute(SetBackgroundAudioCommandCanExec));

             _EnableBackgroundAudioFadeCommand = new ModelCommand(
                new ModelCommandExecute(EnableBackgroundAudioFadeCommandExec),
                null);

             _SetBackgroundFitModeCommand = new ModelCommand(
                new ModelCommandExecute(SetBackgroundFitModeCommandExec),
                null);

             _BackgroundLumaKeyerCommand = new ModelCommand(
                new ModelCommandExecute(BackgroundLumaKeyerCommandExec),
                null);

             // The label is looked up from a translation key built from three parts. The same text
             // is passed twice to the property.
             string Opacity = StringTranslator.GetString("Braveren.NGStudio.EditorsComponents." + "TitleEditorComponents" + ".Opacity");
             // Opacity runs from 0 to 1 with a default of 1 and a step of 0.01.
             OpacityProperty = new ValuePropertyDouble("Opacity", Opacity, Opacity,
                                                            0, 1.0, 1.0, 0.01, true, true, false, "",
                                                            OnOpacityPropertyChangeEvent);

             string AudioFade = StringTranslator.GetString("Braveren.NGStudio.EditorsComponents." + "TitleEditorComponents" + ".AudioFade");
             // The max range comes from MaxAudioFadeDuration, still 0 at construction;
             // UpdateBackgroundAudioFade widens it once audio is known.
             AudioFadeProperty = new ValuePropertyDouble("AudioFade", AudioFade, AudioFade,
                                                            0, MaxAudioFadeDuration, 0.0, 0.01, true, true, false, "",
                                                            OnAudioFadePropertyChangeEvent);

             // The asset type IDs are resolved once, when the model is constructed.
             _pictureAssetType = AssetDbHelper.GetTypeId("Picture");
             _videoAssetType = AssetDbHelper.GetTypeId("Video");
             _audioAssetType = AssetDbHelper.GetTypeId("Audio");
             _soundStageAssetType = AssetDbHelper.GetTypeId("SoundStage");

        }

        /// <summary>
        /// -1 means no background. It is set from GetBackgroundID only after a fill has been read
        /// successfully, and the opacity handler sends nothing while it is -1.
        /// </summary>
        private int _backgroundId = -1;
        /// <summary>
        /// -1 means no background audio. It is set from GetBackgroundAudioID, and it gates the fade
        /// refresh and the fade slider handler.
        /// </summary>
        private int _backgroundAudioId = -1;

        public override string Description
        {
            get { return "Background Attributes Model"; }
        }

        public override bool Shutdown()
        {
            // The base shutdown runs first. The method reports success regardless.
            base.Shutdown();
            // Lets the memory debugger check that this model is collected after shutdown.
            MemDebug.ShouldCollect(this, "TitleEditorModel", typeof(BackgroundAttributesModel).Name + " Model");
            return true;
        }

        public override void OnTitleChangedUIThread(TitleChangedEventArgs changedArgs)
        {
            base.OnTitleChangedUIThread(changedArgs);

            // kNone reloads the whole model; other change types update only the affected part.
            foreach (TitleChangedInfo titleChangedInfo in changedArgs.ChangedObjectIds)
            {
                switch (titleChangedInfo.type)
                {
                    case TitlerNotificationTypes.BackgroundChange:
                        UpdateBackground(titleChangedInfo.Parameter);
                        break;
                    case TitlerNotificationTypes.BackgroundAudioChanged:
                        UpdateBackgroundAudio(titleChangedInfo.Parameter);
                        break;
                    case TitlerNotificationTypes.SceneChange:
                        // A scene change re-reads scene size and duration and then every
                        // background setting through InitializeModel.
                        InitializeModel();
                        break;
                }
            }
        }

        protected override void ForceDocumentUpdate()
        {
            // A forced update takes the same path as an ordinary document change, skipping only
            // the change-type filter.
            UpdateDocument();
        }

        public override void OnDocumentChangedUIThread(Braveren.TaltaNia.IDocument document, DocumentChangedEventArgs changedArgs)
        {
            // The base receives the model's Document property, not the document parameter.
            base.OnDocumentChangedUIThread(Document, changedArgs);
            // Undo, redo and applied operators return early, so inputs are not re-read for them
            // here; title notifications drive those updates.
            if (changedArgs.ChangeType == DocumentChangeType.UndoRedo
             || changedArgs.ChangeType == DocumentChangeType.Modified )
            {
                return;
            }

            // Every other change type re-resolves the media and audio inputs.
            UpdateDocument();
        }

        void UpdateDocument()
        {
            // Both are needed: the Adapter supplies the source ID and the titler, and the Document
            // supplies the objects and the refresh.
            if (Adapter == null || Document == null) return;

            // Neither a background nor background audio is known, so there are no inputs to
            // re-resolve.
            if (_backgroundId == -1 && _backgroundAudioId == -1) return;

            // Only picture, video and audio backgrounds are tied to document inputs; colors and
            // gradients need no refresh.
            if (BackgroundFill == BackgroundType.Image
                || BackgroundFill == BackgroundType.Video
                || HasBackgroundAudio)
            {
                // Refresh is called once, and both processors scan the same change list for
                // entries about the title's source object.
                IList<ObjectChangedInfo> changeInfo = Document.Refresh();
                ProcessDocChangeMediaInputs(changeInfo);
                ProcessDocChangeAudioInputs(changeInfo);
            }
        }

        private void ProcessDocChangeMediaInputs(IList<ObjectChangedInfo> changes)
       {

            // Only picture and video fills have a source input. A null image value from the titler
            // ends the check without changes.
            if (BackgroundFill == BackgroundType.Image || BackgroundFill == BackgroundType.Video)
            {
                IImageParameterValue imageValue = Adapter.Titler.GetBackgroundImage();
                if (imageValue == null) return;
                foreach (ObjectChangedInfo titleObjChangd in changes)
                {
                    // Changes to other objects are skipped. Only a change to the title's own
                    // source can move its inputs.
                    bool isTitleObject = titleObjChangd.ObjectId == Adapter.SourceID;
                    if (isTitleObject )
                    {
                        // CheckInputs returns true only when the clip ID actually changed, so the
                        // loop stops at the first real change.
                        if (CheckInputs(imageValue.SourceRefID)) break;  
                     }
                 }
             }
        }


        private void ProcessDocChangeAudioInputs(IList<ObjectChangedInfo> changes)
        {

            if (HasBackgroundAudio)
            {
                // The reference ID is read once and compared against each operator input name
                // inside CheckAudioInputs.
                int RefID = Adapter.Titler.GetBackgroundAudioSourceRefID();
                foreach (ObjectChangedInfo titleObjChangd in changes)
                {
                    bool isTitleObject = titleObjChangd.ObjectId == Adapter.SourceID;
                    if (isTitleObject)
                    {
                        // Audio fields and the fade range are refreshed only when the resolved
                        // audio clip is a different one.
                        if (CheckAudioInputs(RefID))
                        {
                            // The fade refresh comes after the audio refresh because it needs the
                            // new AudioDuration to recompute the maximum.
                            UpdateBackgroundAudio();
                            UpdateBackgroundAudioFade();
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Intentionally empty: a newly set document is loaded through InitializeModel, not here.
        /// </summary>
        public override void OnDocumentSet()
        {
        }

        /// <summary>
        /// Disables the view and clears background and audio state before another title is loaded.
        /// </summary>
        public override void ResetModel()
        {
            // The view is disabled first, so bindings see an inactive panel while the fields are
            // cleared.
            IsViewEnabled = false;
            SceneDuration = 0;
            ResetBackground();
            ResetBackgroundAudio(); 
        }

        public override void InitializeModel()
        {
            // With no Adapter there is no titler to read, and the model keeps its reset state.
            if (Adapter == null) return;
            IsViewEnabled = true;
            // SceneDuration must be set before UpdateBackgroundAll, because
            // UpdateBackgroundAudioFade compares it with AudioDuration to cap the fade.
            SceneDuration = Adapter.Titler.GetSceneDuration();
            UpdateBackgroundAll();
            // Aspect ratio is width over height, e.g. 1920 / 1080 gives about 1.78.
            SceneAspectRatio = (double)Adapter.Titler.GetSceneWidth() / (double)Adapter.Titler.GetSceneHeight();
        }

        public void OpenAudioEditor()
        {
            // The editor opens only for a known, valid audio clip while background audio is
            // present. Otherwise the call does nothing.
            if (Document == null || AudioClipID == null || AudioClipID.IsInvalid() || HasBackgroundAudio == false ) return;

            IObjectSnapshot Clip = Document.GetObject(AudioClipID);
            if (Clip.Is<IBaseClip>())
            {
                IBaseClip bc = Clip.As<IBaseClip>();
                // The clip's in point and duration are saved so OnNestedAudioEditorClosed can tell
                // whether trimming changed anything.
                _beforeEditClipIn = bc.ClipIn;
                _beforeEditClipDur = bc.ClipDuration;
            }
            
            // The nested editor gets only the audio clip's ID within the current document.
            // OnNestedAudioEditorClosed is called back with the edited object.
            ID[] oIds = new ID[] { AudioClipID };
            ObjectsInDocument objectInDocument = new ObjectsInDocument(Document, oIds);
            OpenNestedEditorParameter OpenClipParam = new OpenNestedEditorParameter() { ObjectToEdit = objectInDocument , NestedEditorClosedCallback = OnNestedAudioEditorClosed };

            // The editor is opened through a named remote command, so this model does not
            // reference the nested editor directly.
            RemoteModelCommand commandRemote = new RemoteModelCommand()
            {
                RemoteCommandName = "TitleEditor.OpenNestedEditor"
            };

            commandRemote.Execute(OpenClipParam);
        }

        private void OnNestedAudioEditorClosed(object sender, ObjectsInDocument objEdited)
        {
            // A close without an edited object or ID is ignored.
            if (objEdited == null || objEdited.ObjectID == null) return;
            // The clip is read again from the current Document so its values after trimming can be
            // compared with the values saved on open.
            IObjectSnapshot Clip = Document.GetObject(objEdited.ObjectID );
            if (Clip.Is<IBaseClip>())
            {
                IBaseClip bc = Clip.As<IBaseClip>();
                MTime ClipIn = bc.ClipIn;
                MTime ClipDur = bc.ClipDuration;
                // The audio is set again only when in point or duration changed, so closing
                // without edits adds no undo step.
                if (_beforeEditClipIn != ClipIn || _beforeEditClipDur != ClipDur)
                {
                    ISetBackgroundAudioTitleCommand titleCommand = CreateTitleCommand<ISetBackgroundAudioTitleCommand>();
                    if (titleCommand == null) return;
                    titleCommand.StartTime = -1;
                    titleCommand.EndTime = -1;
                    // Inserts by object ID with the trimmed in point and duration, unlike the
                    // record GUID used for a dropped asset.
                    var ii = new IDInsertInfo(objEdited.ObjectID, ClipIn, ClipDur);
                    titleCommand.AddInsertInfo(ii);
                    CommandSequence.Execute(titleCommand);
                }
            }
        }

        /// <summary>
        /// Three cases: a solid fill passes the current Color, a gradient fill passes the current
        /// Gradient, and any other fill opens the color picker with no starting color. Every case
        /// wires both callbacks, so a color or a gradient result can be applied from any of them.
        /// Alpha editing is hidden in menu mode.
        /// </summary>
        public void OpenColorPicker(string caption)
        {

            RemoteModelCommand commandRemote = new RemoteModelCommand()
            {
                RemoteCommandName = "TitleEditor.ShowColorPicker"
            };

           
            if (BackgroundFill == BackgroundType.SolidColor)
            {
                IShowColorCommandParameter parameter = ClassTypeImplementingInterface.CreateInstance<IShowColorCommandParameter>();
                parameter.Color = Color;
                parameter.ColorChangedCallBack = OnColorChanged;
                parameter.GradientChangedCallBack = OnGradientChanged;
                parameter.Caption = caption;
                parameter.ShowAlpha = !IsMenuMode;
                commandRemote.Execute(parameter);
            }
            else
                if (BackgroundFill == BackgroundType.LinearGradient )
                {
                    IShowGradientCommandParameter parameter = ClassTypeImplementingInterface.CreateInstance<IShowGradientCommandParameter>(); 
                   parameter.Gradient = Gradient;
                   parameter.ColorChangedCallBack = OnColorChanged;
                   parameter.GradientChangedCallBack = OnGradientChanged;
                   parameter.Caption = caption;
                   parameter.ShowAlpha = !IsMenuMode;
                   commandRemote.Execute(parameter);
                }
                else
                {
                    IShowColorCommandParameter parameter = ClassTypeImplementingInterface.CreateInstance<IShowColorCommandParameter>(); 
                   parameter.Color = null;
                   parameter.ColorChangedCallBack = OnColorChanged;
                   parameter.GradientChangedCallBack = OnGradientChanged;
                   parameter.Caption = caption;
                   parameter.ShowAlpha = !IsMenuMode;
                   commandRemote.Execute(parameter);
                }
        }

        /// <summary>
        /// The incoming color object itself is modified before it is put on the command, so the
        /// caller's instance also ends up with alpha 255.
        /// </summary>
        void OnColorChanged(ISolidColorBrushParameterValue Color)
        {
            if (IsMenuMode)
            {
                // Menu mode hides alpha in the picker, so alpha is also pinned to 255 before the
                // command is built.
                Color.ColorA = 255;
            }
            ISetBackgroundWithColorTitleCommand titleCommand = CreateTitleCommand<ISetBackgroundWithColorTitleCommand>();
            if (titleCommand == null) return;
            titleCommand.Color = Color;
            CommandSequence.Execute(titleCommand);
        }

        /// <summary>
        /// Unlike OnColorChanged, no alpha is pinned for gradients in menu mode. The gradient goes
        /// to the command as received.
        /// </summary>
        void OnGradientChanged(ILinearGradientBrushParameterValue Gradient)
        {
            ISetBackgroundWithGradientTitleCommand titleCommand = CreateTitleCommand<ISetBackgroundWithGradientTitleCommand>();
            if (titleCommand == null) return;
            titleCommand.Gradient = Gradient;
            CommandSequence.Execute(titleCommand);
        }

        void UpdateBackground(String setting)
        {
            // The setting string comes from the notification's parameter. Unknown values fall
            // through to the default case and change nothing.
            switch (setting)
            {
                case "color":
                case "media":
                case "gradient":
                    // A new color, image or gradient can also change the stored opacity, so
                    // opacity is read again after the fill.
                    UpdateBackgroundFill();
                    UpdateBackgroundOpacity();
                    break;
                case "remove":
                    // Removal clears the fill locally without asking the titler.
                    ResetBackground();
                    break;
                case "opacity":
                    UpdateBackgroundOpacity();
                    // For solid colors the opacity is also held in the color, so the fill is
                    // re-read as well.
                    if (BackgroundFill == BackgroundType.SolidColor) UpdateBackgroundFill();
                    break;
                case "fit":
                    UpdateBackgroundFit();
                    break;
                case "addlumakeyer":
                case "deletelumakeyer":
                    UpdateBackgroundLumaKeyer();
                    break;
                default:
                    break;
            }
        }

        void UpdateBackgroundAudio(String setting)
        {
            switch (setting)
            {
                // Replacing the audio changes its length, so the fade's maximum and value are
                // recomputed after the clip is resolved.
                case "replace":
                    UpdateBackgroundAudio();
                    UpdateBackgroundAudioFade();
                    break;
                case "remove":
                    ResetBackgroundAudio();
                    break;
                case "fade":
                    UpdateBackgroundAudioFade();
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Order matters. Fill comes before opacity so _backgroundId is valid, and audio comes
        /// before fade so _backgroundAudioId and AudioDuration are set before
        /// UpdateBackgroundAudioFade checks and uses them.
        /// </summary>
        void UpdateBackgroundAll()
        {
            UpdateBackgroundFill();
            UpdateBackgroundOpacity();
            UpdateBackgroundFit();
            UpdateBackgroundLumaKeyer();
            UpdateBackgroundAudio();
            UpdateBackgroundAudioFade();
        }

        void UpdateBackgroundAudioFade()
        {
            // Without background audio the fade has no meaning, and its slider keeps the values
            // from ResetBackgroundAudio.
            if (_backgroundAudioId == -1) return;
            // Writing AudioFadeProperty.Value below raises its change event; clearing _updateCmd
            // keeps that refresh from running a new title command.
            _updateCmd = false;
            // Fade is capped at half the shorter of scene and audio, so fade-in and fade-out
            // together never exceed it; e.g. scene 10 s, audio 6 s gives a max of 3 s.
            MaxAudioFadeDuration = SceneDuration < AudioDuration ? SceneDuration / 2 : AudioDuration / 2;
            if( AudioFadeProperty != null )
                AudioFadeProperty.MaxRange = MaxAudioFadeDuration;
            double AudioFadePercent = Adapter.Titler.GetBackgroundAudioFadeDuration();
            // The titler stores the fade as a fraction of twice the max; a stored 0.25 with max 3
            // s shows as 0.25 * 3 * 2 = 1.5 s.
            AudioFadeProperty.Value = AudioFadePercent * MaxAudioFadeDuration * 2;

            // Any non-zero stored fraction counts as fade enabled; exactly 0 counts as disabled.
            IsAudioFade = AudioFadePercent == 0 ? false : true;
            // Restored only after both the range and the value have been written, so neither write
            // sends a command.
            _updateCmd = true;
        }

        void UpdateBackgroundAudio()
        {
            // -1 from the titler means no background audio; that path clears all audio fields.
            _backgroundAudioId = Adapter.Titler.GetBackgroundAudioID();
            // HasBackgroundAudio follows the titler's ID, and the -1 case clears every audio field
            // through ResetBackgroundAudio.
            HasBackgroundAudio = _backgroundAudioId == -1 ? false : true;
            if (_backgroundAudioId == -1)
            {
                ResetBackgroundAudio();
            }

            else
            {
                // A reference ID of -1 skips input resolution. Clip ID, name and duration then
                // keep their previous values.
                int RefID = Adapter.Titler.GetBackgroundAudioSourceRefID();
                if(RefID != -1)
                  CheckAudioInputs(RefID);
            }

        }

        void UpdateBackgroundLumaKeyer()
        {
            if (Adapter != null)
            {
                // Each of these single-value refreshes needs the Adapter and otherwise does
                // nothing.
                HasBackgroundLumaKeyer = Adapter.Titler.HasBackgroundLumaKeyer();
            }
        }

        void UpdateBackgroundFit()
        {
            if( Adapter != null )
            {
                BackgroundFitMode = Adapter.Titler.GetBackgroundFitModeType();
            }
        }

        void UpdateBackgroundOpacity()
        {
            if (Adapter != null)
            {
                // Same guard as the audio fade: pushing the titler's value into the slider must
                // not run an opacity command back.
                _updateCmd = false;
                // The titler's value goes straight into the slider without scaling, on the same 0
                // to 1 range as the property's bounds.
                OpacityProperty.Value = Adapter.Titler.GetBackgroundOpacityValue();
                _updateCmd = true;
            }
        }

        /// <summary>
        /// Reads the fill type from the titler, then the matching detail. Any missing detail falls
        /// back to ResetBackground, so BackgroundFill never stays set without its data.
        /// </summary>
        void UpdateBackgroundFill()
        {
            if (Adapter == null) return;

            BackgroundType result = Adapter.Titler.GetBackgroundType();
            BackgroundFill = result;
            // CanExecute of the delete command depends on HasBackground, so it must be re-queried
            // after the fill changes.
            _DeleteBackgroundCommand.OnCanExecuteChanged();

            switch (result)
            {
                case BackgroundType.SolidColor:
                    // A null color from the titler is treated as no background, even though the
                    // type said SolidColor.
                    ISolidColorBrushParameterValue param = Adapter.Titler.GetBackgroundColor();
                    if (param != null)
                    {
                        // In menu mode the color is forced fully opaque, matching OnColorChanged
                        // and the color picker opened without alpha.
                        if (IsMenuMode)
                        {
                            param.ColorA = 255;
                        }
                      // _backgroundId is set only after the color has been read. From that point
                      // the opacity slider's handler can send commands.
                      int backgroundId = Adapter.Titler.GetBackgroundID();
                      _backgroundId = backgroundId;
                      Color = param;
                    }
                    else
                    {
                        ResetBackground();
                    }
                    break;

                case BackgroundType.LinearGradient:
                    ILinearGradientBrushParameterValue param0 = Adapter.Titler.GetBackgroundGradient();
                    if (param0 != null)
                    {
                        int backgroundId = Adapter.Titler.GetBackgroundID();
                        _backgroundId = backgroundId;
                        Gradient = param0;
                    }
                    else
                    {
                        ResetBackground();
                    }
                    break;

                case BackgroundType.Image:
                case BackgroundType.Video:
                    IImageParameterValue param1 = Adapter.Titler.GetBackgroundImage();
                    if (param1 != null)
                    {
                        // ClipID is cleared first so CheckInputs sees a change and sets it again,
                        // even for the same clip.
                        ClipID = null;
                        // The result is ignored here. What matters is that ClipID, MarkIn and
                        // InputId are filled from the source reference.
                        CheckInputs(param1.SourceRefID);
                        int backgroundId = Adapter.Titler.GetBackgroundID();
                        _backgroundId = backgroundId;
                    }
                    else
                    {
                        ResetBackground();
                    }
                    break;

                // None clears local state, which also refreshes the delete command's enabled
                // state.
                case BackgroundType.None:
                    ResetBackground();
                    break;

                default:
                    break;
            }

        }

        /// <summary>
        /// Finds the operator input whose name equals SourceRefID in decimal text, then reads its
        /// clip ID, mark-in and input index. Returns true only when ClipID changed; false when any
        /// lookup fails, nothing matches, or the clip is unchanged.
        /// </summary>
        bool CheckInputs(int SourceRefID)
        {
            if (Document != null && Adapter != null)
            {
                // Each lookup below can fail, and each failure returns false with no field
                // changed.
                IObjectSnapshot Source = Document.GetObject(Adapter.SourceID);
                if (Source == null) return false;
                
                IInputList inputList = Source.As<IInputList>();
                if (inputList == null) return false;

                IAccessProperty accessProperty = Source.As<IAccessProperty>();
                if (accessProperty == null) return false;

                // The video category of the source's property XML lists the picture or video
                // inputs. CheckAudioInputs reads the audio category instead.
                XmlDocument propertyXML = accessProperty.GetFullPropertyXML(SourceCategories.Video);
                if (propertyXML == null) return false;

                IOperatorManager operatorManager = PublicInterface.Get<IOperatorManager>();
                if (operatorManager == null) return false;

                IOperatorInputs operatorInputsInfo = operatorManager.GetOperatorInputs(propertyXML);
                if (operatorInputsInfo == null) return false;

                for (uint i = 0; i < operatorInputsInfo.InputCount; i++)
                {
                    // Matching is by text, so a SourceRefID of 3 matches an input named "3". A
                    // match whose graph input is invalid is skipped, and the search goes on to
                    // later inputs.
                    if (operatorInputsInfo.Name(i) == SourceRefID.ToString())
                    {
                        int ClipGraphId = operatorInputsInfo.Id(i);
                        // The operator's Id(i) picks the graph input, while the range below and
                        // InputId use the loop index i.
                        ID objID = inputList.GetInput((uint)ClipGraphId);
                        if (!objID.IsInvalid())
                        {
                            MTime time, time2;
                            inputList.GetInputRange(i, out time, out time2);
                            // MarkIn and InputId are updated on every valid match, even when the
                            // clip is the same. Only ClipID decides the return value.
                            MarkIn = time;
                            InputId = (uint)i;
                            if (objID != ClipID)
                            {
                                ClipID = objID;
                                return true;
                            }
                            // Same clip: the search stops and the method returns false, so callers
                            // do no further refresh.
                            break;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Audio counterpart of CheckInputs. It reads the audio category, records the input index
        /// and length, and sets the display name only when the clip changes.
        /// </summary>
        bool CheckAudioInputs(int SourceRefID)
        {
            if (Document != null && Adapter != null)
            {
                IObjectSnapshot Source = Document.GetObject(Adapter.SourceID);
                if (Source == null) return false;

                IInputList inputList = Source.As<IInputList>();
                if (inputList == null) return false;

                IAccessProperty accessProperty = Source.As<IAccessProperty>();
                if (accessProperty == null) return false;

                // Audio inputs live under the audio category of the property XML, but they are
                // matched the same way as the video inputs.
                XmlDocument propertyXML = accessProperty.GetFullPropertyXML(SourceCategories.Audio);
                if (propertyXML == null) return false;

                IOperatorManager operatorManager = PublicInterface.Get<IOperatorManager>();
                if (operatorManager == null) return false;

                IOperatorInputs operatorInputsInfo = operatorManager.GetOperatorInputs(propertyXML);
                if (operatorInputsInfo == null) return false;

                for (uint i = 0; i < operatorInputsInfo.InputCount; i++)
                {
                    if (operatorInputsInfo.Name(i) == SourceRefID.ToString())
                    {
                        int ClipGraphId = operatorInputsInfo.Id(i);
                        ID objID = inputList.GetInput((uint)ClipGraphId);
                        if (!objID.IsInvalid())
                        {
                            MTime time, time2;
                            inputList.GetInputRange(i, out time, out time2);
                            AudioInputId = (uint)i;
                            // AudioDuration is set from the second value of the input range, in
                            // seconds, even if the clip is unchanged.
                            AudioDuration = time2.Seconds;

                            if (objID != AudioClipID)
                            {
                                AudioClipID = objID;
                                // The display name is read only for a new clip. If the object
                                // cannot be fetched, the previous name stays.
                                IObjectSnapshot audio = Document.GetObject(objID);
                                if (audio != null)
                                {
                                    AudioDisplayName = audio.Name;
                                }
                                return true;
                            }
                            // Same clip: AudioInputId and AudioDuration were refreshed, but the
                            // result is false and callers skip the fade update.
                            break;
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Only the id, the fill and the opacity slider are reset. Color, Gradient, ClipID and
        /// MarkIn keep their last values.
        /// </summary>
        void ResetBackground()
        {
            _backgroundId = -1;
             BackgroundFill = BackgroundType.None;
             // Resetting the slider happens while _backgroundId is -1, so the change event sends
             // no command.
             OpacityProperty.ResetValueToDefault();
            // HasBackground is now false, so the delete command is told to re-query and becomes
            // disabled.
            _DeleteBackgroundCommand.OnCanExecuteChanged();
        }

        void ResetBackgroundAudio()
        {
            _backgroundAudioId = -1;
            HasBackgroundAudio = false;
            // InvalidId rather than null, so the next CheckAudioInputs sees any valid clip as a
            // change.
            AudioClipID =  Braveren.TaltaNia.ID.InvalidId;
            IsAudioFade = false;
            // _backgroundAudioId is already -1 here, so resetting the fade slider sends no
            // command.
            AudioFadeProperty.ResetValueToDefault();
            AudioDisplayName = "";
            // A zero maximum makes OnAudioFadePropertyChangeEvent store 0 rather than divide, if a
            // command were ever sent before audio is resolved.
            MaxAudioFadeDuration = 0;
            AudioDuration = 0;
        }

        /// <summary>
        /// Called for every property notice of the opacity slider. Only "Changing" and "Value" lead
        /// to a command.
        /// </summary>
        void OnOpacityPropertyChangeEvent(ValuePropertyBase sender, String propertyName)
        {
            if (propertyName != "Changing" && propertyName != "Value") return;
            ValuePropertyDouble VP = sender as ValuePropertyDouble;
            // Nothing is sent while no background exists or while the model itself is refreshing
            // the slider.
            if (_backgroundId == -1 || !_updateCmd) return;
            ISetBackgroundOpacityTitleCommand titleCommand = CreateTitleCommand<ISetBackgroundOpacityTitleCommand>();
            if (titleCommand == null) return;
            // Hides any open color picker before the opacity command is sent.
            HideColorPicker();
            // While the slider is still being dragged the command runs as a simulation and
            // asynchronously; the final value runs synchronously as a real step.
            if (sender.Changing)
                titleCommand.Simulate = true;
            else
                titleCommand.Simulate = false;
            titleCommand.Opacity = VP.Value;
            if (sender.Changing)
                CommandSequence.ExecuteAsync(titleCommand, null, null);
            else
                CommandSequence.Execute(titleCommand);
        }

        void OnAudioFadePropertyChangeEvent(ValuePropertyBase sender, String propertyName)
        {
            // Same filter as the opacity handler: only "Changing" and "Value" notices are
            // considered.
            if (propertyName != "Changing" && propertyName != "Value") return;
            ValuePropertyDouble VP = sender as ValuePropertyDouble;
            if (_backgroundAudioId == -1 || !_updateCmd) return;
            // Only the released value is applied; fade changes during a drag send no command.
            if (sender.Changing) return;
            ISetBackgroundAudioFadeDurationTitleCommand titleCommand = CreateTitleCommand<ISetBackgroundAudioFadeDurationTitleCommand>();
            if (titleCommand == null) return;
            // Inverse of the conversion in UpdateBackgroundAudioFade: 1.5 s with max 3 s stores
            // 1.5 / 3 / 2 = 0.25. A zero max stores 0 instead of dividing by zero.
            titleCommand.Duration = MaxAudioFadeDuration == 0 ? 0 : VP.Value / MaxAudioFadeDuration / 2;
            CommandSequence.Execute(titleCommand);
        }

        /// <summary>
        /// The picker is closed through a named remote command with no parameter, the same way
        /// OpenColorPicker opens it.
        /// </summary>
        void HideColorPicker()
        {

            RemoteModelCommand commandRemote = new RemoteModelCommand()
            {
                RemoteCommandName = "TitleEditor.HideColorPicker"
            };
            commandRemote.Execute(null);
        }

        #endregion Implementation

        #region Fields

        private BackgroundType _backgroundFill;
        private ISolidColorBrushParameterValue _color;
        private ILinearGradientBrushParameterValue _gradient;
        private ID _clipID;
        private uint _inputId;

        private ID _audioClipID;
        private double _audioDuration;

        /// <summary>
        /// True except inside UpdateBackgroundAudioFade and UpdateBackgroundOpacity, which clear it
        /// around their slider writes. While it is false, both slider handlers send nothing.
        /// </summary>
        private bool _updateCmd = true;

        private double _maxAudioFadeDuration;
        private bool _hasBackgroundAudio;
        private bool _isAudioFade;
        private string _audioDisplayName;

        /// <summary>
        /// Assigned in the constructor. ResetBackgroundAudio and UpdateBackgroundAudioFade use it,
        /// and its handler converts seconds back to a stored fraction.
        /// </summary>
        private  ValuePropertyDouble _audioFadeProperty =null;


        private uint _audioInputId;

        /// <summary>
        /// Assigned in the constructor. Its change handler sends opacity commands, simulated while
        /// the slider is being dragged.
        /// </summary>
        private ValuePropertyDouble _opacityProperty = null;

        private double _sceneDuration;

        private BackgroundFitModeTypes _backgroundFitMode;

        private bool _hasBackgroundLumaKeyer;

        private bool _isViewEnabled;
        private uint _pictureAssetType;
        private uint _videoAssetType;
        private uint _audioAssetType;
        private uint _soundStageAssetType;

        /// <summary>
        /// Filled by OpenAudioEditor and compared in OnNestedAudioEditorClosed. They hold the
        /// clip's in point and duration from before the most recent nested edit.
        /// </summary>
        private MTime _beforeEditClipIn;
        private MTime _beforeEditClipDur;

        #endregion

    }

    #endregion Background Attributes Model class
}
