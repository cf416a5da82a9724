/*
 * Backs an editor for a montage object: it holds the document, the montage's source object ID and
 * its parent track and sequence, and exposes the montage's settings, drop-zone inputs and
 * intro/emphasis/extro section points to the UI. The objData setter works out how the editor was
 * opened (a clip, an ObjectsInDocument, or a list of database objects) and, for the last two, ends
 * in SetDocument, which sets SourceID and then refreshes the preview range, the sections and the
 * solo mode in that order. Document change events are posted to the UI thread, where inputs,
 * settings and sections are re-read from the source object. User edits to settings, inputs,
 * positions, mutes, filters and sections become commands run through CommandSequence, some of them
 * simulated while a drag is in progress.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.ElromexTools;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands.Sequence;
using Braveren.NGStudio.EditorComponents.Util;
using System.IO;
using ICommand = System.Windows.Input.ICommand;

namespace MontageEditor
{
	/// <summary>
	/// Nested models (compact library, pan/zoom, preview player, bottom bar) are created in the
	/// constructor and registered with AddNestedModel; Shutdown detaches the event handlers this
	/// class attached to them.
	/// </summary>
	public class MontageEditorModel : EditorModel, IMontageEditorModel, IPublicInterface
	{
		/// <summary>
		/// Matches OnDocumentChangedUIThread so document change events can be posted to the UI
		/// dispatcher with BeginInvoke.
		/// </summary>
		protected delegate void OnDocumentChangedDelegate(IDocument Document, DocumentChangedEventArgs changedArgs);

        /// <summary>
        /// Records which objData form opened the editor; CloseDocument reads it to close the
        /// document through the document manager only for the DB form, then resets it to none.
        /// </summary>
        private MontageEditorModel.CreatedFrom _CreatedFrom;
		/// <summary>
		/// Captured from the constructing thread; OnDocumentChanged posts to it, so the model is
		/// expected to be built on the UI thread.
		/// </summary>
		private System.Windows.Threading.Dispatcher _uiDispatcher;
		private IRichLibraryModel           _compactLibraryModel;
		private IPanZoomModel               _panZoomModel;
		private IPreviewMediaPlayerModel    _previewModel;
		private IEditorBottomBarModel       _editorBBModel;
		private double _VisibleTimespan;
		private double _VisibleStartTime;
		/// <summary>
		/// ID of the edited montage object; the clip path of objData assigns it directly, while
		/// SetDocument goes through the SourceID setter, which also builds the settings and inputs.
		/// </summary>
		private ID _sourceID;
		private ITrack _parentTrack;
		private ISequence _parentSequence;
		private bool _ParentTrackDisabled;
		private IDocument _document;
		/// <summary>
		/// Builds the settings bag from the source's video operator; its BagChanged event drives
		/// SettingsChanged, which turns edits into interpolation commands.
		/// </summary>
		private OperatorPropertyBag _settingsBagCreator;
		private List<InputDesc> _inputList;
		private List<InputValueproperty> _inputPropList;
		private ModelCommand _SoloCommand;
		/// <summary>
		/// Unassigned means UpdatePreviewRange moves the play position to the clip's record-in; the
		/// ObjectsInDocument path overwrites it with the passed view time.
		/// </summary>
		private MTime InitialViewTime = MTime.Unassigned;
		private MTime _clipIn = MTime.MInfinity;
		private MTime _clipOut = MTime.PInfinity;
		/// <summary>
		/// Mark in and out are read from the parent track in UpdatePreviewRange; their difference
		/// is the length covered by the section points and is sent with every section command.
		/// </summary>
		private MTime _markin = new MTime(0.0);
		private MTime _markout = new MTime(0.0);
		private SoloContextMode _SoloMode = SoloContextMode.Solo;
		/// <summary>
		/// EndPos minus StartPos of the preview, kept current by OnPreviewModelChanged; while it is
		/// zero or below, section times are not read and section edits are ignored.
		/// </summary>
		private double _PreviewDuration;
		/// <summary>
		/// Section boundaries in formatter time: the first is always 0 and the last markout minus
		/// markin, with the operator's section times between. Example: markin 0, markout 10 and
		/// times {2, 8} give [0, 2, 8, 10], that is intro 0–2, emphasis 2–8, extro 8–10.
		/// </summary>
		private List<MTime> sectionpoints = new List<MTime>();
		/// <summary>
		/// Parallel to sectionpoints: first and last entries are false and the inner ones come from
		/// GetSectionAdjustable; for [0, 2, 8, 10] it is [false, a0, a1, false], where a0 drives
		/// IsIntroAdjustable and a1 IsExtroAdjustable.
		/// </summary>
		private List<bool> sectionadjust = new List<bool>();
		/// <summary>
		/// 0xFFFFFFFF marks that no baseline version has been taken yet; SetDocument stores the
		/// document version once loading is done and Dirty compares against it.
		/// </summary>
		private uint _initialDocumentVersion = 0xFFFFFFFF;
		private string _inputDefaultTooltip;
		/// <summary>
		/// True while an input shift drag is in progress, so the final non-simulated
		/// SetInputPosition call is not skipped when the position equals the input's current start.
		/// </summary>
		private bool _inSimulation = false;

        public string Description { get { return "Montage Editor Model"; } }

		public MontageEditorModel()
		{
			using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MontageEditorModel()"))
			{
				// Document change notifications are later marshalled to this dispatcher, so it
				// must belong to the thread that owns the UI bindings.
				_uiDispatcher = Dispatcher.CurrentDispatcher;

				_compactLibraryModel = ClassTypeImplementingInterface.CreateInstance<IRichLibraryModel>();
				if (null != _compactLibraryModel)
				{
					_compactLibraryModel.IsFullsized = false;
					// Executing a library item is routed to OnBrowserItemExecute, which opens the
					// item's editor as a nested editor; OpenEditorOnExecute is turned off below,
					// leaving the opening to that handler.
					_compactLibraryModel.LibraryModel.BrowserItemExecute += OnBrowserItemExecute;
					_compactLibraryModel.OpenEditorOnExecute = false;
				}
				this.AddNestedModel(_compactLibraryModel);

				_panZoomModel = ClassTypeImplementingInterface.CreateInstance<IPanZoomModel>();
				this.AddNestedModel(_panZoomModel);

				_previewModel = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();
				if (null != _previewModel)
				{
					// The preview plays in editing quality; OnPreviewModelChanged keeps pan/zoom
					// content size and the preview duration in step with it.
					_previewModel.M_Player.PlaybackQualityMode = PlaybackQuality.PQ_Editing;
					_previewModel.PropertyChanged += OnPreviewModelChanged;
				}
				this.AddNestedModel(_previewModel);

				_settingsBagCreator = new OperatorPropertyBag();
				_settingsBagCreator.BagChanged += SettingsChanged;

				// The bottom bar shares the pan/zoom model created above and starts it in
				// fit-to-view state.
				_editorBBModel = ClassTypeImplementingInterface.CreateInstance<IEditorBottomBarModel>();
				_editorBBModel.PanZoomModel = _panZoomModel;
				if (null != _editorBBModel.PanZoomModel)
					_editorBBModel.PanZoomModel.PanZoomState = PanZoomStates.ToFit;
				_editorBBModel.LibraryModel = _compactLibraryModel;
				_editorBBModel.Elements = EditorBottomBarElements.MontageEditor;
				// Cancel, OK and full-screen buttons on the bottom bar route to the handlers
				// below.
				_editorBBModel.CancelCommand     = new StateModelCommand(CancelCommandExecute, null, false);
				_editorBBModel.OkCommand         = new StateModelCommand(OkCommandExecute, null, false);
				_editorBBModel.FullScreenCommand = new StateModelCommand(FullScreenCommandExecute, null, false);
				this.AddNestedModel(_editorBBModel);

				// Enabled only when the command parameter is a SoloContextMode, which
				// SoloCommandExecute then assigns to SoloMode.
				_SoloCommand = new ModelCommand(SoloCommandExecute, SoloCommandCanExecute);

				_inputDefaultTooltip = Application.Current.Resources["MontageEditor.DropZoneToolTip"] as string;

	        	// Registered under a fixed name; Shutdown unregisters the same name.
	        	TAUManager.RegisterObject("MontageEditorModel", this);
			}
		}

		~MontageEditorModel()
		{
		}

		/// <summary>
		/// Closes the editor without saving.
		/// </summary>
		private void CancelCommandExecute(object parameter)
		{
			CancelAndClose();
		}

		/// <summary>
		/// Saves and closes the editor.
		/// </summary>
		private void OkCommandExecute(object parameter)
		{
			SaveAndClose(false);
		}

		private void FullScreenCommandExecute(object parameter)
		{
			// Forwards to the preview player's own full-screen command with the same parameter.
			_previewModel.M_Player.FullScreenCommand.Execute(parameter);
		}

        /// <summary>
        /// The base model is initialized first; the bottom bar is then initialized with this model
        /// as its owner.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
			using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MontageEditorModel::Initialize"))
			{
				base.Initialize(info);
				if (null != _editorBBModel)
				{
					_editorBBModel.Initialize(this);
				}
			}
		}

        public override bool Shutdown()
        {
			// Teardown order: unregister, detach library and preview handlers, shut down the base,
			// and only then close the document, which also detaches OnDocumentChanged; the method
			// always reports success.
			TAUManager.UnregisterObject("MontageEditorModel");

			if (_compactLibraryModel != null)
				_compactLibraryModel.LibraryModel.BrowserItemExecute -= OnBrowserItemExecute;
			
			MemDebug.ShouldCollect(this, typeof(MontageEditorModel).Name, "MontageEditorModel");

			if (_previewModel != null)
				_previewModel.PropertyChanged -= OnPreviewModelChanged;

			base.Shutdown();
			
			CloseDocument();
			
			return true;
		}

        // This is called by the base class EditorModelManager with data we passed to it at construction.
        public override object objData
        {
            set
            {
            	using (GBMess mess = new GBMess(DebugUser.Perf.Misc.OpenEditor, "MontageEditorModel::objData::set"))
            	{
	                // The base value is stored first, so the objData reads below see the new
	                // value.
	                base.objData = value;

	                // Stays none when objData is null or of an unrecognized type, so CloseDocument
	                // will not close any document through the document manager.
	                _CreatedFrom = CreatedFrom.none;

	                if (objData == null)
	                    return;

					// Parent links are cleared for every non-null value; in the DB path they stay
					// null, so UpdatePreviewRange returns early and the preview shows the whole
					// document.
					_parentTrack = null;
					_parentSequence = null;
					ParentTrackDisabled = false;

	                // We support being passed IBaseClips form the timeline UI (so we make an Origin to get source ID,
	                // but not proper media extens).
	                if ((objData is IBaseClip) && (null == (objData as IBaseClip).As<IMediaExtern>()))
	                {
	                	// Only the ID and name are taken here; no document is set, so the SourceID
	                	// setter's work (settings bag, input lists, prepare command) does not run
	                	// for this form.
	                	IBaseClip baseClip = objData as IBaseClip;
	                	_sourceID = baseClip.ObjectId;
                        SetEditorName(baseClip.Name);

	                    _CreatedFrom = CreatedFrom.Clip;
	                }
	                else if (objData is ObjectsInDocument)
	                {	//	The passed in objData can be specified in 2 different forms:
						//	1) ObjectsInDocument passed in from PanEditor
						//	2) ObjectsInDocument and viewtime

	                	ObjectsInDocument OIP = objData as ObjectsInDocument;	// Form 1 or 2
	                	// Copied for both forms; it is passed to the preview's SetClip and decides
	                	// in UpdatePreviewRange whether the play position is reset to the clip
	                	// start.
	                	InitialViewTime = OIP.ViewTime;		// Form 2

	                    IDocument document = OIP.Document;

						if (document != null)
		                {
		                	// Later items overwrite earlier ones, so the last track and the last
		                	// sequence in the array win; an object that is both sets both fields.
		                	for (int i=1; i<OIP.AllObjects.Length; i++)
		                	{		// The ObjectsInDocument contains the resume object as the first item, and
									// any additonal objects (which may be either tracks and/or sequences) after that.
									// The track is needed for markin/markout of the hosting sequence, and
									// the sequence is needed for access to outer Montage object paramters.
		                		ITrack track = document.GetObject(OIP.AllObjects[i]).As<ITrack>();
		                		if (track != null)
		                		{
		                			_parentTrack = track;
		                		}
		                		ISequence seq = document.GetObject(OIP.AllObjects[i]).As<ISequence>();
		                		if (seq != null)
		                		{
		                			_parentSequence = seq;
		                		}
		                	}

							// Falls back to the document's root object when none of the passed
							// objects is a sequence.
							if (_parentSequence == null)
							{	// If we didn't get a sequence through ObjectsInDocument then use root object
								ISequence seq = document.GetObject(document.RootObjectId).As<ISequence>();
								if (seq != null)
								{
									_parentSequence = seq;
								}
							}

							// Must follow the parent lookups, because SetDocument uses
							// _parentTrack for the preview range and _parentSequence for the
							// preview clip; it also sets _sourceID, which the track lookup below
							// needs.
							SetDocument(document, (ID) OIP.ObjectID);

		                	uint trackIndex;
		                	uint inputIndex;
		                	// Finds which track of the parent sequence holds the montage to check
		                	// that track's source categories.
		                	if (_parentSequence != null && _parentSequence.GetTrackAndIndex(_sourceID, out trackIndex, out inputIndex))
		                	{
		                		SourceCategories categories = _parentSequence.GetTrackSourceCategories(trackIndex);
		                		// Disabled unless the track carries exactly video plus audio or
		                		// exactly video; an audio-only track, for example, sets it to
		                		// true.
		                		ParentTrackDisabled = categories != (SourceCategories.Video | SourceCategories.Audio) && categories != SourceCategories.Video;
		                	}

	                    	// Assigned after SetDocument because SetDocument calls CloseDocument,
	                    	// which resets _CreatedFrom to none.
	                    	_CreatedFrom = CreatedFrom.ObjectsInDocument;
	                    }
	                }
	                else if (objData is IList<IDbObject>)	//	Montages created from EFF file we got from local CMDB system
					{
						// Database objects carry no view time, so the preview position is reset to
						// the clip start later.
						InitialViewTime = MTime.Unassigned;

						IList<IDbObject> objects = objData as IList<IDbObject>;

						// An empty list leaves _CreatedFrom at none and no document set.
						if (objects.Count == 0) return;

						IDbObject dbObject = objects[0];

	                    // Only the first object is used, and only when it is a Montage asset
	                    // stored as a DbFxRecord.
	                    uint assetType = AssetDbHelper.GetTypeId("Montage");

	                    if (dbObject.Record.AssetType == assetType &&
							dbObject.Record is DbFxRecord)
	                    {
	                        DbFxRecord fxRecord = dbObject.Record as DbFxRecord;

	                        IDocumentManager documentmanager = PublicInterface.Get<IDocumentManager>();

	                        if (null != documentmanager)
	                        {
								IEffectManager EffectMgr = PublicInterface.Get<IEffectManager>();

								// The record's Guid is opened as a document; a returned ID of
								// 0xFFFFFFFF is treated as a failed open and skipped.
								uint docId = documentmanager.OpenDocument(fxRecord.Guid, false);
								if (docId != 0xFFFFFFFF)
								{
									IDocument document = documentmanager.GetDocument(docId);
									
									if (document != null)
									{
										// For a database montage the root object of the opened
										// document is the edited source.
										SetDocument(document, document.RootObjectId);
									}
								}
							}
						}

						// Set after SetDocument so CloseDocument's reset does not undo it; with
						// DB, CloseDocument later closes the document through the document
						// manager. It is set even when opening failed.
						_CreatedFrom = CreatedFrom.DB;
					}
					else
	                {
	                    // Unrecognized values return with _CreatedFrom at none, but base.objData
	                    // keeps the value and the parent links were already cleared.
	                    return;
	                }

                }
            }
        }

		private void SetEditorName(string MontageName)
		{
			// An empty name becomes "New Montage"; any other value, including null, is appended
			// after the prefix.
			if (MontageName == string.Empty)
            	Name = "MontageEditor: " + "New Montage";
			else 
            	Name = "MontageEditor: " + MontageName;
		}

        private enum CreatedFrom
        {
            none,
            Clip,
            DB,
            ObjectsInDocument
        };

		public ICommand SoloCommand
		{
			get { return _SoloCommand; }
		}

		/// <summary>
		/// Lets the UI bind solo buttons that pass a SoloContextMode as their parameter.
		/// </summary>
		public bool SoloCommandCanExecute(object Parameter)
		{
			return (Parameter is SoloContextMode);
		}

		public void SoloCommandExecute(object Parameter)
		{
			if (Parameter is SoloContextMode)
			{
				SoloMode = (SoloContextMode)Parameter;
			}
		}

		// ::						Compact Library Model					   ::

		public IRichLibraryModel CompactLibraryModel
		{
			get
			{
				return _compactLibraryModel;
			}
		}

        void OnBrowserItemExecute(object sender, BrowserItemExecuteEventArgs e)
        {
			// Items executed in the scenes view are ignored.
			if (_compactLibraryModel.LibraryModel.IsScenesViewActive)
				return;

            // When the registry is unavailable no filtering happens and all executed objects are
            // passed on.
            IAssetTypeRegistry assetTypeRegistry = PublicInterface.Get<IAssetTypeRegistry>();
            // Remove database-objects that refer to an entire document, but keep the ones that refer to a single resource in the document.
            if (assetTypeRegistry != null)
                for (int i = e.ExecutedDbObjects.Count - 1; i >= 0; i--)
                    if (assetTypeRegistry.IsDocumentAsset(e.ExecutedDbObjects[i].Record.AssetType)) 
                        e.ExecutedDbObjects.RemoveAt(i);

            // The loop above runs backwards so RemoveAt does not shift items still to be checked;
            // if every item referred to a whole document nothing is opened.
            if (e.ExecutedDbObjects.Count == 0)
                return;

            IEditorModelManager editorModelManager = PublicInterface.Get<IEditorModelManager>();
            if (editorModelManager != null)
            {
                // Get editor model for dragged-in record.
                IEditorModel editorModel = editorModelManager.GetEditorModel(e.ExecutedDbObjects, null, null);
                if (editorModel == null)
                    return;

                // Set context navigation model.
                IModel contextNavigationModel = _compactLibraryModel.CreateContextNavigator();
                // The nested editor gets a context navigator from the compact library before it is
                // added.
                editorModel.SetContextNavigationModel(contextNavigationModel, true);

                // Must initialize before call to AddNestedEditorModel since SubmenuConnectorModel 
                // requires being initialized.
                if (!editorModel.IsInitialized)
                    editorModel.Initialize(new MVCInfo());

                // The editor model is added only after it is initialized, as the existing comment
                // above requires.
                AddNestedEditorModel(editorModel);
            }
        }

		// ::							Pan Zoom Model						   ::

		public IPanZoomModel PanZoomModel
		{
			get
			{
				return _panZoomModel;
			}
		}

		// ::						Preview Media Player Model				   ::

		public IPreviewMediaPlayerModel PreviewModel
		{
			get
			{
				return _previewModel;
			}
		}

		// ::							Editor Bottom Bar Model					   ::

		public IEditorBottomBarModel EditorBottomBarModel
		{
			get
			{
				return _editorBBModel;
			}
		}

		void OnPreviewModelChanged(object sender, PropertyChangedEventArgs e)
		{
			// Keeps pan/zoom scaled to the preview's native content size.
			if (e.PropertyName == "OriginalSize")
			{
				_panZoomModel.OriginalContentSize = _previewModel.OriginalSize;
			}
			if ((e.PropertyName == "StartPos") || (e.PropertyName == "EndPos"))
			{
				// Example: StartPos 10 s and EndPos 25 s give 15; section properties are then
				// re-announced, which happens only while this value is positive.
				_PreviewDuration = (double)(_previewModel.EndPos - _previewModel.StartPos);
				UpdateSectionProperties();
			}
		}

		// Factory Parameters
		public double VisibleTimespan
		{
			get { return _VisibleTimespan; }
			set
			{
				// The setter raises a notification only on an actual change; UpdatePreviewRange
				// sets it to the clip's record-in.
				if (_VisibleTimespan != value)
				{
					_VisibleTimespan = value;
					OnPropertyChanged("VisibleTimespan");
				}
			}
		}

		public double VisibleStartTime
		{
			get { return _VisibleStartTime; }
			set
			{
				if (_VisibleStartTime != value)
				{
					_VisibleStartTime = value;
					OnPropertyChanged("VisibleStartTime");
				}
			}
		}

		private void UpdatePreviewRange()
		{
			// Needs all four objects; without a parent track or sequence the preview keeps
			// whatever range SetDocument gave it.
			if ((null == _parentTrack) ||
			    (null == _parentSequence) ||
			    (null == _previewModel) ||
			    (null == _previewModel.M_Player))
				return;

			// The montage's position on the parent track selects the clip whose timing is read
			// below.
			uint clipindex = (uint)_parentTrack.GetClipIndex(_sourceID);

			// Use record in and duration instead of source in & out since this cures "collapse on drop" 
			// and will hold the view range when moving a clip.
			MTime duration = _parentTrack.GetDuration(clipindex);
			MTime recin = _parentTrack.GetRecIn(clipindex);
			// Example: record-in 5 s and duration 3 s give record-out 8 s, so the visible range,
			// player range and transport marks all become 5–8 s.
			MTime recout = recin + duration;

			// For editable clips, the source in and out are interesting...
			_markin = _parentTrack.GetMarkIn(clipindex);
			_markout = _parentTrack.GetMarkOut(clipindex);

			// Clip in and out are read from the clip object on the track, separately from the
			// track's mark values.
			IBaseClip baseclip = _parentTrack.GetClip(clipindex);
			_clipIn = baseclip.ClipIn;
			_clipOut = baseclip.ClipOut;

			VisibleStartTime = (double)recin;
			VisibleTimespan = (double)duration;

			_previewModel.M_Player.StartPos = recin;
			_previewModel.M_Player.EndPos = recout;

			// Player range, player start/end and transport marks are all set to the same record
			// range so the preview and its transport agree.
			_previewModel.M_Player.Player.Start = (MTime)recin;
			_previewModel.M_Player.Player.End = (MTime)recout;

			_previewModel.M_Transport.MarkIn = recin;
			_previewModel.M_Transport.MarkOut = recout;

			// A view time passed in through ObjectsInDocument keeps the current play position;
			// otherwise playback starts at record-in.
			if (InitialViewTime.IsUnassigned)
			{
				_previewModel.M_Player.Position = recin;
				_previewModel.M_Transport.Position = recin;
			}
		}

		private void UpdateSoloMode()
		{
			if ((null == _previewModel) ||
			    (null == _previewModel.M_Player) ||
			    (null == _previewModel.M_Player.Player))
				return;

			// Setting the preview to solo a clip is a little complicated. In the case of pure solo, the ID of the
			// Editor for the montage, or just use no editor. This setup is implicitly known because Formatter == InvalidId.
			// In the case of non-pure solo, things are more complicated. The "SetEdit" function will just "cut away",
			// where we expect mixing multiple effects on a single track, we need to create a recoredregionformatter that
			// contains one clip at a time, connected to a bufferformatter for "A" and "B", and then the bufferformatter
			// as "Editor" - along with the "Edit" (object edited).

			ID formatterID = ID.InvalidId;
			ID audiopannerID = ID.InvalidId;
			ID editID = ID.InvalidId;

			// In whole-source mode, or without a parent track, all three IDs stay invalid, and the
			// preview solos without a formatter, panner or edit.
			if (SoloMode != SoloContextMode.Solo && null != _parentTrack)
			{
				// The clip index on the parent track selects the formatter and audio panner used
				// for non-pure solo.
				uint trackuid = _parentTrack.GetClipIndex(_sourceID);
				formatterID = _parentTrack.GetFormatter(trackuid);
				audiopannerID = _parentTrack.GetAudioPannerId(trackuid);
				editID = _sourceID;
			}

			// SetSolo is applied before SetEdit; in pure solo SetEdit receives InvalidId, clearing
			// any edited object.
			_previewModel.M_Player.Player.SetSolo(formatterID, audiopannerID, SoloMode, true);
			_previewModel.M_Player.Player.SetEdit(editID);
		}

		public SoloContextMode SoloMode
		{
			get
			{
				return _SoloMode;
			}
			set
			{
				// The new mode is pushed to the player before listeners are notified.
				if (_SoloMode != value)
				{
					_SoloMode = value;
					UpdateSoloMode();
					
					OnPropertyChanged("SoloMode");
				}
			}
		}

		private ID SourceID
		{
			get { return _sourceID; }
			set
			{
				// Work runs only when the ID changes; CloseDocument does not reset _sourceID, so
				// reopening with the same ID keeps the settings bag, input lists and prepare
				// command from the earlier call.
				if (value != _sourceID)
				{
					_sourceID = value;
					
					// Without a document only the ID is stored.
					if (_document != null)
					{
						IObjectSnapshot source;

						source = _document.GetObject(_sourceID);
						if (source != null)
						{
							if (source.Is<IBaseClip>())
							{
								IBaseClip baseClip = source.As<IBaseClip>();
                        		SetEditorName(baseClip.Name);
							}

							// The settings bag is built from the source's video operator property
							// only.
							if (source.Is<IAccessProperty>() && (_settingsBagCreator != null))
							{
                        		IAccessProperty realDef = source.As<IAccessProperty>();
                        		IOperatorProperty op = realDef != null ? realDef.GetProperty(SourceCategories.Video) : null;

                        		IEffectManager effectmanager = PublicInterface.Get<IEffectManager>();
								if ((op != null) && (effectmanager != null))
								{
									// The effect manager's description for the operator is
									// preferred; the object's own video description is the
									// fallback.
									IOperatorEditorDescription desc = effectmanager.GetEditorDescription(op.ID);
                            		if (desc == null)
	                                	desc = realDef.GetEditorDescription(SourceCategories.Video);

                            		if (desc != null)
                            		{
										// Elements named "Input" are left out of the settings bag;
										// input controls are surfaced separately as drop zones in
										// InputPropList.
										List<string> hiddenelements = new List<string>();
										hiddenelements.Add("Input");
		                            	_settingsBagCreator.Init(op, desc, true, false, hiddenelements, OperatorPropertyBag.GroupUsageActions.Exclude);
		                                ExpandGroups();

		                                OnPropertyChanged("SettingsBag");

										// InitInputList must run before InitInputPropList, because
										// each drop-zone property takes its value from _inputList
										// by position.
										InitInputList(source);

										_inputPropList = new List<InputValueproperty>();
										InitInputPropList(desc.Elements);

										OnPropertyChanged("InputPropList");
									}
								}
							}
						}

						// The prepare command runs for every source change that has a document,
						// even when no settings could be built, and is executed without
						// simulation.
						ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();

						if (commandRegistry != null)
						{
							IMontagePrepareForEditingCommand command =
								commandRegistry.CreateCommand<IMontagePrepareForEditingCommand>();
							
							if (command != null)
							{
								command.TargetObjectId = _sourceID;
								command.Simulate = false;
								CommandSequence.Execute(command);
							}
						}
					}
				}
			}
		}

		public bool ParentTrackDisabled
		{
			get
			{
				return _ParentTrackDisabled;
			}
			set
			{
				if (_ParentTrackDisabled != value)
				{
					_ParentTrackDisabled = value;
					OnPropertyChanged("ParentTrackDisabled");
				}
			}
		}

		public IDocument Document
		{
			get { return _document; }
		}

		private void CloseDocument()
		{
			if (_document != null)
			{
				_document.Changed -= OnDocumentChanged;

                // Only documents this editor opened from the database are closed through the
                // document manager; documents handed in by other components are just released.
                if (_CreatedFrom == CreatedFrom.DB)
                {
					IDocumentManager documentManager = PublicInterface.Get<IDocumentManager>();
					if (documentManager != null)
					{
						documentManager.CloseDocument(_document.DocumentId);
					}
				}
            }

			// Document, baseline version and origin are cleared even when no document was open.
			_document = null;
			_initialDocumentVersion = 0xFFFFFFFF;

			this._CreatedFrom = CreatedFrom.none;
		}

		//	This method is public since MontageClipUIComponent is using it
		public void SetDocument(IDocument document, ID sourceID)
		{
			// Any previous document is released first; a null document then leaves the editor with
			// none.
			CloseDocument();
			_initialDocumentVersion = 0xFFFFFFFF;

			if (null == document) return;

			_document = document;
			// The document is refreshed before the change handler is attached and before the
			// source object is read.
			_document.Refresh();
			_document.Changed += OnDocumentChanged;

			// The SourceID setter reads _document, so it must be assigned after the field above.
			this.SourceID = sourceID;

			// An existing editor name (for example set by SourceID from the clip name) is kept;
			// otherwise the document name, or failing that its file name, is used.
			if (string.IsNullOrEmpty(Name))
			{
				if (!string.IsNullOrEmpty(document.Name)) SetEditorName(document.Name);
				else SetEditorName(Path.GetFileName(document.FileName));
			}

			// With a parent sequence the preview plays that sequence from the initial view time;
			// otherwise it shows the whole document.
			if (this._previewModel != null)
			{
				if (this._parentSequence != null)
					this._previewModel.SetClip(this._parentSequence, InitialViewTime);
				else
					this._previewModel.SetDocument(this._document);
			}

			// The baseline is taken after SourceID ran the prepare command, so changes that
			// command made are already part of it and do not make the editor dirty.
			_initialDocumentVersion = _document.DocumentVersion;

			// UpdatePreviewRange sets _markin and _markout, which UpdateSections needs; solo mode
			// is applied last, once the player has its clip.
			UpdatePreviewRange();
			UpdateSections();
			UpdateSoloMode();
		}

		private void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
		{
			IDocument Document = sender as IDocument;

			// Events from other documents, or after the document was closed, are dropped.
			if ((null != _document) &&
				(_document == Document) &&
				(null != _uiDispatcher))
			{
				// BeginInvoke with Send priority queues the work on the UI thread without blocking
				// the raising thread.
				_uiDispatcher.BeginInvoke(DispatcherPriority.Send, new OnDocumentChangedDelegate(OnDocumentChangedUIThread), Document, e);
			}
		}

		private void OnDocumentChangedUIThread(IDocument Document, DocumentChangedEventArgs changedArgs)
		{
			if ((null == _document) &&
				(_document != Document))
				return;
			// A failed refresh skips the update.
			if (null == Document.Refresh())
				return;

			// Only entries for the montage source trigger a refresh of inputs, settings and
			// sections, followed by a Dirty notification.
			foreach (ObjectChangedInfo objChange in changedArgs.ChangedObjectIds)
			{
				if (objChange.ObjectId == _sourceID)
				{
					UpdateInputProps();
					UpdateSettings();
					UpdateSections();

					OnPropertyChanged("Dirty");
				}
			}
		}

		public override bool Dirty
		{
			get
			{
				// False without a document; otherwise true once the document has changed since the
				// version stored by SetDocument.
				return ((_document != null) &&
						_document.IsChangedFromVersion(_initialDocumentVersion));
			}
		}
		
		public ValuePropertyBag SettingsBag
		{
			get
			{
				if (null == _settingsBagCreator)
					return null;
				return _settingsBagCreator.TheBag;
			}
		}

		private void SettingsChanged(ValuePropertyBase sender, string propertyName)
		{
			if ((null == _settingsBagCreator) ||
			    (null == CommandSequence))
				return;

			// Reacts to value or selection changes and to the end of an interactive change, when
			// Changing has just gone false.
			if ((propertyName == "Value") ||
				(propertyName == "SelectedItem") ||
				(propertyName == "Changing" && !sender.Changing))
			{
				object actions, parameters;
				_settingsBagCreator.GetActionsForModifiedProperty(sender, out actions, out parameters);

				// Only interpolation actions produce a command; other action types are ignored
				// here.
				if (actions is OperatorInterpolationAction[])
				{
					ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();

					IEffectInterpolationCommand c =
						commandRegistry.CreateCommand<IEffectInterpolationCommand>();

					c.EffectId = _sourceID;

					c.SetActions(actions as OperatorInterpolationAction[]);
					// While the user is still changing the value the command runs as an
					// asynchronous simulation; the final change executes it synchronously and for
					// real.
					c.Simulate = sender.Changing;
					// Interpolation commands seem not to be badly behaved if they turn into each other
					// (execute a second time to overwrite the first), and calling with simulation in the
					// midst of interaction pass through a premature zero duration that causes settings to
					// snap back. This call will "clear out" leftover simulations.
					c.EffectDuration = new MTime(0.0);

					if (sender.Changing)
					{
						CommandSequence.ExecuteAsync(c, null, null);
					}
					else
					{
						CommandSequence.Execute(c);
					}
				}
			}
		}

        private void UpdateSettings()
		{
			// Pushes current operator values into the existing bag without rebuilding its
			// structure.
			if (null == _settingsBagCreator)
				return;

			IObjectSnapshot source = _document.GetObject(_sourceID);

			if (source.Is<IAccessProperty>())
			{
                IAccessProperty realDefinition = source.As<IAccessProperty>();
                IOperatorProperty realOp = realDefinition.GetProperty(SourceCategories.Video);
               	if (realOp != null)
				{
		    		_settingsBagCreator.UpdateValues(realOp);
				}
			}
		}

        private void ExpandGroups()
        {
            if ((_settingsBagCreator == null) || (_settingsBagCreator.TheBag == null))
                return;

            // Only top-level entries that are themselves bags are expanded.
            foreach (ValuePropertyBase valueProperty in _settingsBagCreator.TheBag)
            {
                ValuePropertyBag bag = valueProperty as ValuePropertyBag;

                if (bag != null)
                    bag.IsExpanded = true;
            }
        }

		public bool IsSettingsPanelVisible
		{
			get
			{
				// Hidden when there is no bag or the bag is empty.
				return (SettingsBag != null) &&
				       (0 != SettingsBag.Count);
			}
		}

		public List<InputDesc> InputList
		{
			get { return _inputList; }
		}

		private void InitInputList(IObjectSnapshot objSnap)
		{
			// The list is always replaced; if the source lacks the input list or the video
			// operator inputs it stays empty and no InputList notification is raised.
			_inputList = new List<InputDesc>();

			if(null == objSnap)
				return;

			IInputList iL = objSnap.As<IInputList>();
			IAccessProperty iP = objSnap.As<IAccessProperty>();

			IOperatorInputs iEI = iP != null ? iP.GetInputs(SourceCategories.Video) : null;				// Operator Properties for inputs
			if (iL == null || iEI == null)
				return;

			for (uint i = 0; i < iL.InputCount; i++)
			{
				// The operator's input number, not the loop counter, addresses the input list,
				// while the loop counter is the InputDesc's position in _inputList.
				int id = iEI.Id(i);											// Operator properties are decoupled from inputs,
				ID input = iL.GetInput((uint)id);							// get ID of Montages client
				ObjectsInDocument oiD = new ObjectsInDocument(_document, new ID[] { input, _sourceID});		//create ObjectsInDocument for MontgageUI

				MTime start, duration;
				iL.GetInputRange((uint)id, out start, out duration);			// Get range of input to be used

				// An input counts as muted unless GetChannels succeeds and reports audio.
				bool mute = true;
				bool hasaudio = false;

				bool channelone = false;
                if (iEI.GetChannels(id, ref channelone, ref hasaudio))
				{
					mute = !hasaudio;
				}

				// Each input gets its own filter collection, already wired to
				// InputFilterListChanged.
				ObservableCollection<IOperatorProperty> opList= GetInputFilterList(iL, (uint)id);

				InputDesc id2 = new InputDesc((uint)id, oiD, (double)start, mute, opList);
				_inputList.Add(id2);
			}

			OnPropertyChanged("InputList");
		}

		public List<InputValueproperty> InputPropList
		{
			get { return _inputPropList; }
		}

		private void InitInputPropList(IList<IOperatorEditorElement> list)
		{
			// Recurses into groups so drop zones nested at any depth are collected.
			foreach (IOperatorEditorElement e in list)
			{
				if (e is IOperatorEditorGroupDescription)
				{
					InitInputPropList((e as IOperatorEditorGroupDescription).Elements);
				}
				else if (e is IOperatorEditorControlDescription)
				{
					IOperatorEditorControlDescription control = e as IOperatorEditorControlDescription;

					// Only controls of type Input become drop-zone properties; InputsChanged is
					// registered as their change callback.
					if (control.Type == ControlType.Input)						// only handle DropZones here
					{
						InputValueproperty ivp = new InputValueproperty("", control.name, "",	// For dynamic Media DropZone Controls
								null, true, true, false, "DropZone", InputsChanged);

						// Remap "InputControl.Media" from PresetTypes into AllowedMedia of inputValueProperty
						string inputControlMedia = control.GetAttribute(OperatorXMLTags.UIDesc_Editor_InputControl_Media);
						// Matching is case-insensitive substring search; for example "Video;Photo"
						// gives Video|Photo. Without the attribute AllowedMedia keeps the value
						// set by the constructor.
						if (string.IsNullOrEmpty(inputControlMedia) == false)
						{
							ivp.AllowedMedia = DropZoneControlMedia.None;
							if (inputControlMedia.ToLower().Contains("video"))
								ivp.AllowedMedia |= DropZoneControlMedia.Video;
							if (inputControlMedia.ToLower().Contains("audio"))
								ivp.AllowedMedia |= DropZoneControlMedia.Audio;
							if (inputControlMedia.ToLower().Contains("photo"))
								ivp.AllowedMedia |= DropZoneControlMedia.Photo;
						}

						// The first parameter ID is used as a position in _inputList; controls
						// without one, or pointing past the list, are not added.
						if (control.ParameterIDs.Count > 0)										// Video input "-1" tells which input this
						{																		// control shall visualize
							if (control.ParameterIDs[0] < _inputList.Count)
							{
								ivp.Value = _inputList[control.ParameterIDs[0]];

								_inputPropList.Add(ivp);
							}
						}
					}
				}
			}
		}

		private void UpdateInputProps()
		{
			// Nothing is done before the input lists are built or after the document is closed.
			if ((_document == null) || (_inputPropList == null))
				return;

			IObjectSnapshot source = _document.GetObject(_sourceID);
			if (source == null)
				return;

			IInputList iL = source.As<IInputList>();
			IOperatorInputs iEI = null;

			IAccessProperty realDef = source.As<IAccessProperty>();
			if (realDef != null)
       			iEI = realDef.GetInputs(SourceCategories.Video);

			if ((iL == null) || (iEI == null))
				return;

			foreach (InputValueproperty ip in _inputPropList)
			{
				InputValueproperty p = ip as InputValueproperty;

				// For Beta1+ skip InputDescs with Index outside range
				if ((p.Value != null) && (p.Value.InputIndex <= _inputList.Count))
				{
					// The current object behind the input is re-read from the source on every
					// change.
					ID id = iL.GetInput(p.Value.InputIndex);
					if (id.IsInvalid())
					{
						p.DBRecord = null;																	// If we already have a selection, nuke if DB sent us an invalid ID
					}
					else
					{
						// A new ObjectsInDocument and hint are built only when the document or the
						// object behind the input differs from what the property holds.
						if ((p.Value.ObjectInDocument == null) || (p.Value.ObjectInDocument.Document != _document) || (p.Value.ObjectInDocument.ObjectID != id))
						{
							ID[] reference2 = new ID[]{id, _sourceID};
							ObjectsInDocument reference3 = new ObjectsInDocument(_document, reference2);

							p.ObjectInDocument = reference3;
							PropertyHintFromInput(id, iEI, p);												// Refresh tooltip hint
						}

						if (string.IsNullOrEmpty(p.Hint))
						{																						// Observed for Sequences
							PropertyHintFromInput(id, iEI, p);
						}
					}

					// Update UI on source changes
					MTime start, duration;
					// The input's start in the document is written back only when assigned and
					// different; since SetInputPosition returns early when the position equals the
					// start, this echo does not issue a shift command.
					iL.GetInputRange(p.Value.InputIndex, out start, out duration);
					if (p.Value.Position != start && start.IsAssigned) p.Position = start;
					
                    bool channelone = false;
					bool hasaudio = false;

                    // Mute is refreshed only for drop zones that accept audio and only when the
                    // channel query succeeds.
                    if (iEI.GetChannels((int)p.Value.InputIndex, ref channelone, ref hasaudio) && ((ip.AllowedMedia & DropZoneControlMedia.Audio) == DropZoneControlMedia.Audio))
                    {
	                    p.Mute = !hasaudio;
                    }

					ObservableCollection<IOperatorProperty> opList= GetInputFilterList(iL, p.Value.InputIndex);
					
					// The old collection's handler is detached so later changes to the discarded
					// list do not send filter commands.
					if (p.Operators != null)
						p.Operators.CollectionChanged -= InputFilterListChanged;
					
					p.Operators = opList;
				}
			}
		}

		private void PropertyHintFromInput(ID id, IOperatorInputs iEI, InputValueproperty ivp)
		{
			// Without a valid ID or operator inputs the hint starts as the default tooltip.
			if (id.IsInvalid() || (iEI==null))
			{
				ivp.Hint = _inputDefaultTooltip;
			}

			string path = null;
			IMediaObject iMO = null;
			IMediaExtern iME = null;

			IObjectSnapshot snapShot = _document.GetObject(id);
			if(snapShot != null)
				iME = snapShot.As<IMediaExtern>();
			if(iME != null)
			{
				// The video media object is preferred; the audio one is used when there is no
				// video.
				iMO = iME.GetMediaObject(SourceCategories.Video);		// mediaobject for video exists behind iMO
				if (iMO == null)
					iMO = iME.GetMediaObject(SourceCategories.Audio);
			}
			if (iMO != null)
					path = iMO.TargetPath;

			// No media path, or the input's default path compared case-insensitively, shows the
			// default drop-zone tooltip instead of a path.
			if (string.IsNullOrEmpty(path) || path.Equals(iEI.DefaultPath(ivp.Value.InputIndex), StringComparison.InvariantCultureIgnoreCase))
			{
				ivp.Hint = _inputDefaultTooltip;
				return;
			}

			// A base clip's name is preferred over the raw path as the hint.
			IBaseClip iBC = snapShot.As<IBaseClip>();		// We were getting white space with "Name" call - so if we can
			if (iBC != null)
			{
				ivp.Hint = iBC.Name;						// get the iBaseClip we can get the client name
			}
			else
			{
				ivp.Hint = path;
			}
		}

		private ObservableCollection<IOperatorProperty> GetInputFilterList(IInputList iI, uint i)
		{
			ObservableCollection<IOperatorProperty> ObservableCollectionOfOP = new ObservableCollection<IOperatorProperty>();
			// Every return path hands back a collection with InputFilterListChanged attached, so
			// user edits to an empty list still reach SetInputFilters.
			ObservableCollectionOfOP.CollectionChanged +=InputFilterListChanged;


			if(_document==null)
				return ObservableCollectionOfOP;
            ID operEffectId = iI.GetFilterList(i);

			if(operEffectId == ID.InvalidId)
				return ObservableCollectionOfOP;

            IObjectSnapshot snapShotfilter = _document.GetObject(operEffectId);
			if(snapShotfilter==null)
				return ObservableCollectionOfOP;

			IEffectCollection collection = snapShotfilter.As<IEffectCollection>();
			if(collection==null)
				return ObservableCollectionOfOP;


			// The handler is detached while the list is filled from the document so loading does
			// not send filter commands, then attached again.
			ObservableCollectionOfOP.CollectionChanged -= InputFilterListChanged;

			foreach(IEffect effect in collection)
			{
				if (effect!=null)
				{
					// Each effect contributes its video property, or its audio property when it
					// has no video one.
					IOperatorProperty prop= effect.GetProperty(SourceCategories.Video);
					if (prop==null)
						prop= effect.GetProperty(SourceCategories.Audio);

					if (prop!=null)
						ObservableCollectionOfOP.Add(prop);

				}
			}

			ObservableCollectionOfOP.CollectionChanged +=InputFilterListChanged;

			return ObservableCollectionOfOP;

		}

		private void InputFilterListChanged(object sender, NotifyCollectionChangedEventArgs e)
		{

			InputValueproperty realInput = null;

			// The sender is matched by reference against each drop zone's Operators collection;
			// the first match is used.
			for (int i = 0; (_inputPropList != null && i < _inputPropList.Count && realInput == null); i++)
			{
				if ((_inputPropList[i] != null)
				    && (_inputPropList[i].Operators != null)
				    && (sender == _inputPropList[i].Operators))
				{
					realInput = _inputPropList[i];
				}
			}

			// Changes made while the drop zone is in an interactive change are not sent; the
			// InputDesc's operator list is sent otherwise.
			if (realInput != null && !realInput.Changing)
			{
				//send command to do the filter update
				SetInputFilters((int) realInput.Value.InputIndex,realInput.Value.Operators);
			}

		}

        // This method gets called when the user changes a 
        // property in one of the InputValueproperty instance 
        // in _inputPropList.
        private void InputsChanged(ValuePropertyBase sender, string propertyName)
        {
            // Calls before the input list exists, or for properties without an InputDesc, are
            // ignored.
            if (_inputList == null)
                return;

            if (sender is InputValueproperty)
            {
                InputValueproperty p = sender as InputValueproperty;

                if (p.Value == null)
                    return;
                // For Beta1+ skip InputDescs with Index outside range
                if (p.Value.InputIndex > _inputList.Count)
                    return;

                // A cleared drop zone clears the input; an object from another document (such as a
                // library drop) is inserted from its database record; an object already in this
                // document sends nothing.
                if (propertyName == "ObjectInDocument")
                {
                    if(p.Value.ObjectInDocument == null)
                        ClearInput((int)p.Value.InputIndex);
                    else if (p.Value.ObjectInDocument.Document != _document)
                        SetInput((int)p.Value.InputIndex, p.DBRecord);
                    //else we don't need to set the input to the same value.
                }

                // Position changes go out as they happen with the current Changing flag, and once
                // more when the interactive change ends.
                if (propertyName == "Position" ||
                    (propertyName == "Changing" && !p.Changing))
				{
                    SetInputPosition((int)p.Value.InputIndex, p.Position, p.Changing);
				}

				if (propertyName == "Mute")
				{
					SetInputMute((int)p.Value.InputIndex, p.Mute);
				}

			}
		}

		private void ClearInput(int index)
		{
			ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
			if (commandRegistry == null)
				return;

			IMontageClearInputCommand command = commandRegistry.CreateCommand<IMontageClearInputCommand>();
			if (command == null)
				return;

			command.InputId = index;
			command.TargetObjectId = _sourceID;
			// The command runs only if it reports it can run and the command context can be
			// locked; otherwise the call does nothing.
			if (command.CanDo() && CommandSequence.TryLockContext(command))
			{
				CommandSequence.Execute(command);
			}
		}

		private void SetInput(int index, DbRecord dbRecord)
		{
            if (dbRecord == null)
            {// This should never happen here.
                return;
            }

            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
			if (commandRegistry == null)
				return;

			IMontageSetInputCommand command = commandRegistry.CreateCommand<IMontageSetInputCommand>();
			if (command == null)
				return;

			command.InputId = index;

            RecordInsertInfo recordInsertInfo = null;
            SceneInsertInfo sceneInsertInfo = null;
            // A scene sub-record is inserted by its parent record ID plus its sub-ID path
            // converted to uint; any other record by its Guid. In and out are left unassigned in
            // both cases.
            if (dbRecord is DbSubRecord &&
                ((dbRecord.StatusFlags & DbRecordStatusFlags.Scene) == DbRecordStatusFlags.Scene))
            {// Insert a scene record.
                DbSubRecord sceneRecord = (DbSubRecord)dbRecord;
                
                uint[] subIdPath = new uint[sceneRecord.SubIdPath.Length];
                for (uint i = 0; i < sceneRecord.SubIdPath.Length; i++)
                    subIdPath[i] = (uint)sceneRecord.SubIdPath[i];
                
                sceneInsertInfo = new SceneInsertInfo(sceneRecord.SuperRecordId, subIdPath, MTime.Unassigned, MTime.Unassigned);
            }
            else
            {// Insert a regular Record
                recordInsertInfo = new RecordInsertInfo(dbRecord.Guid, MTime.Unassigned, MTime.Unassigned);
            }

			if (recordInsertInfo != null)
            {
				command.SetInsertInfo(recordInsertInfo);
            }
            else if (sceneInsertInfo != null)
            {
                command.SetInsertInfo(sceneInsertInfo);
            }

            command.TargetObjectId = _sourceID;

			// Same guard as ClearInput: CanDo and a successful context lock are both required.
			if (command.CanDo() && CommandSequence.TryLockContext(command))
			{
				CommandSequence.Execute(command);
			}
		}

		private void SetInputPosition(int index, MTime Position, bool changing)
		{
			if ((_document == null) || (_inputPropList == null))
				return;

			IObjectSnapshot source = _document.GetObject(_sourceID);
			if (source == null)
				return;

			IInputList iL = source.As<IInputList>();
			if (iL == null)
				return;

			MTime start, duration;
			iL.GetInputRange((uint)index, out start, out duration);

			// Example: an input starting at 2 s dragged to 5 s sends changing calls that set
			// _inSimulation, and the release at 5 s executes the shift; dragged back to 2 s, the
			// release still runs because _inSimulation is true.
			if (Position == start && !_inSimulation)
				return;

			// Records whether this call is part of an interactive drag for the check above on the
			// next call.
			_inSimulation = changing;

			ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
			if (commandRegistry == null)
				return;

			IMontageShiftInputCommand command = commandRegistry.CreateCommand<IMontageShiftInputCommand>();
			if (command == null)
				return;

			command.InputId = index;
			command.TimeShift = Position;
			command.TargetObjectId = _sourceID;
			command.Simulate = changing;

			// Only the final, non-changing call executes the shift; during a drag the command is
			// built but not executed.
			if (!changing)
				CommandSequence.Execute(command);
		}

		private void SetInputMute(int index, bool mute)
		{
			ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
			if (commandRegistry == null)
				return;

			IMontageMuteAudioInputCommand command = commandRegistry.CreateCommand<IMontageMuteAudioInputCommand>();
			if (command == null)
				return;

			command.InputId = index;
			command.Mute = mute;
			command.TargetObjectId = _sourceID;
			if (command.CanDo() && CommandSequence.TryLockContext(command))
			{
				CommandSequence.Execute(command);
			}
		}

		private void SetInputFilters(int index, IList<IOperatorProperty> filterProperties)
		{
			ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
			if (commandRegistry == null)
				return;

			IMontageSetFiltersInputCommand command = commandRegistry.CreateCommand<IMontageSetFiltersInputCommand>();
			if (command == null)
				return;

			command.InputId = index;
			command.FilterProperties = filterProperties;

			command.TargetObjectId = _sourceID;
			if (command.CanDo() && CommandSequence.TryLockContext(command))
			{
				CommandSequence.Execute(command);
			}
		}

		/// <summary>
		/// Example: preview StartPos 10 s turns UI time 12 s into formatter time 2 s;
		/// FormatterToUITime below is the inverse.
		/// </summary>
		private MTime UIToFormatterTime(MTime uitime)
		{
			return uitime - _previewModel.StartPos;
		}

		private MTime FormatterToUITime(MTime formattertime)
		{
			return formattertime + _previewModel.StartPos;
		}

		private void UpdateSections()
		{
			// If the source has no access property the section lists keep their old contents, but
			// the section properties are still re-announced.
			IObjectSnapshot source = _document.GetObject(_sourceID);
			if (source.Is<IAccessProperty>())
			{
                IAccessProperty realDefinition = source.As<IAccessProperty>();
                IOperatorInputs iEI = realDefinition.GetInputs(SourceCategories.Video);

				sectionpoints.Clear();
				sectionpoints.Add(new MTime(0.0));			// the MarkIn has no UI

				if ((iEI != null) &&
				    (_previewModel != null) &&
				    (_PreviewDuration > 0.0))
				{
					// Operator section times are requested for the mark range and inserted between
					// the fixed start point and end point.
					MTime[] times = iEI.SectionTimes(_markin, _markout);
					if ((times != null) &&
					    (times.Length > 0))
					{
						sectionpoints.InsertRange(1, times);
					}
				}

				// The end point is the mark length; example markin 4 s, markout 14 s gives 10 s.
				sectionpoints.Add(_markout - _markin);		// the MarkOut has no UI

				sectionadjust.Clear();
				sectionadjust.Add(false);						// start point is not adjustable

				if ((iEI != null) &&
				    (_previewModel != null) &&
				    (_PreviewDuration > 0.0))
				{
					if (sectionpoints.Count > 2)				// Nothing is adjustable if one section only
					{
						// Query SectionAdjustable in steps from 0 to n-2, add last section explicitly

						for (int i = 0; i < (sectionpoints.Count - 2); i++)
						{
							// One adjustable flag per inner boundary; with four points two flags
							// are queried, for indices 0 and 1.
							sectionadjust.Add(iEI.GetSectionAdjustable(i));
						}
					}
				}

				sectionadjust.Add(false);						// end point is not adjustable
			}

			// Update properties of UI

			UpdateSectionProperties();
		}

		private void UpdateSectionProperties()
		{
			if (_PreviewDuration <= 0.0)	// This doesn't mean "empty because there are not sections", it means
				return;						// _markin and _markout aren't set yet.

			OnPropertyChanged("HasIntro");
			OnPropertyChanged("IntroStartTime");
			OnPropertyChanged("IntroDuration");
			OnPropertyChanged("HasEmphasis");
			OnPropertyChanged("EmphasisStartTime");
			OnPropertyChanged("EmphasisDuration");
			OnPropertyChanged("HasExtro");
			OnPropertyChanged("ExtroStartTime");
			OnPropertyChanged("ExtroDuration");
			OnPropertyChanged("IsIntroAdjustable");
			OnPropertyChanged("IsEmphasisAdjustable");
			OnPropertyChanged("IsExtroAdjustable");
		}

        /// <summary>
        /// Moves the section bounded by points index and index+1, then clamps and spaces all
        /// points; it returns false only for an index out of range.
        /// </summary>
        private bool _UpdateSection(int index, MTime newstart, MTime newduration)
		{
			// Get important indices

			int i = index;					// index here--------[i[>e]
			int e = index + 1;				// end index------------[i[>e]

			// Check boundaries

			if ((i < 0) ||
			    (e >= sectionpoints.Count) ||
			    (i >= sectionpoints.Count))
				return false;

			// d is the total length all points must stay within; f becomes the minimum gap between
			// neighbouring points.
			MTime d = _markout - _markin;
			MTime f = MTime.Zero;

			if ((_previewModel != null) &&
				(_previewModel.M_Player != null))
			{		//	Avoid squishing preview range down to less than one frame
				if (_previewModel.M_Player.FrameLength.IsAssigned)
				{
					// Example: a 0.04 s frame gives f 0.12 s; with 4 points and d 0.3 s, 3 × 0.12
					// exceeds d, so f becomes d / 3 = 0.1 s, then frame-aligned.
					f = (MTime)_previewModel.M_Player.FrameLength * 3;			//	Add a little slack...
					if (f * (double)(sectionpoints.Count - 1) > d)
					{		// add 3 frame limtation for dense representation
						f = d / (double)(sectionpoints.Count - 1);					// except for first and last section...
						f.Align((double)_previewModel.M_Player.FrameLength);		// Align to frame boundaries
					}
				}
			}

			// Update the start overhang:
			// If newstart is Unassigned, ignore it, otherwise
			// make sure it is inside the markin-markout segment.
			// Then limit it to be not lower than left sibling.

			if (newstart == MTime.Unassigned)
				newstart = sectionpoints[i];
			else
			{
				// A given start is clamped to the preview range in UI time, converted to formatter
				// time, and not allowed before the previous point.
				if (newstart < _previewModel.StartPos)
					newstart = _previewModel.StartPos;
				else
				if (newstart > _previewModel.EndPos)
					newstart = _previewModel.EndPos;

				newstart = UIToFormatterTime(newstart);						// Transit UI time to Formatter time
			}
			if ((i>0) && (newstart < sectionpoints[i-1]))
				newstart = sectionpoints[i-1];

			// Update the duration:
			// If newduration is Unassigned, ignore it, otherwise
			// everything following m_UpdateIndex is simply moved
			// to the right. The movement is limited such that
			// the right sibling is not squished to less than f.

			if (newduration == MTime.Unassigned)						// Varied for Beta1 to match IOperatorInputs::SectionDurationAtIndex
				newduration = sectionpoints[e] - sectionpoints[i];
			// Without a new duration the current width is kept, so the section moves as a whole.
			// Example: [0, 2, 8, 10], index 1, UI start 13 s with StartPos 10 s gives formatter 3
			// s and [0, 3, 9, 10].
			sectionpoints[i] = newstart;								// Varied for Beta1 to match IOperatorInputs::SectionDurationAtIndex
			sectionpoints[e] = newstart + newduration;

			// Limit everything into the interval (0,d),
			// to avoid moving all sections outside the MarkIn/Out segment.

			for (int j = 0; j < sectionpoints.Count; j++)
			{
				// Every point is clamped into 0..d.
				if (sectionpoints[j] < 0)
					sectionpoints[j] = 0;
				if (sectionpoints[j] > d)
					sectionpoints[j] = d;
			}

			// Then cascade the section in both direction so that all sections have a positive minimum width

			for (int j = 0; j < (sectionpoints.Count - 2); j++)
				if (sectionpoints[j+1] < sectionpoints[j])
					sectionpoints[j+1] = sectionpoints[j];

			// Ensure the minimum length in frames ("the gaps don't get too thin")

			if (f > 0)
			{
				// Gaps smaller than f are widened by pushing later points right; if that pushes
				// the last point past d, it is pinned to d and earlier points are pushed left,
				// stopping before the first point.
				for (int j = 0; j < (sectionpoints.Count - 1); j++)
					if (sectionpoints[j+1] - sectionpoints[j] < f)
						sectionpoints[j+1] = sectionpoints[j] + f;
				if (sectionpoints[sectionpoints.Count - 1] > d)
				{
					sectionpoints[sectionpoints.Count - 1] = d;
					for (int j = (sectionpoints.Count - 2); j > 0; j--)
						if (sectionpoints[j+1] - sectionpoints[j] < f)
							sectionpoints[j] = sectionpoints[j+1] - f;
				}
			}

			return true;
		}

		// This method and the rest of this section is called from the code behind.
        public void UpdateSectionStart(int index, MTime newstart, bool bChanging)
		{
			// Ignored until the preview has a duration; on success the new points are sent,
			// simulated while bChanging is true.
			if (_PreviewDuration == 0.0)
				return;
            if (_UpdateSection(index, newstart, MTime.Unassigned))
			{
				InvokeSetSectionCommand(bChanging);
			}
		}

        /// <summary>
        /// Same as UpdateSectionStart, but changes the duration and keeps the start.
        /// </summary>
        public void UpdateSectionDuration(int index, MTime newduration, bool bChanging)
		{
			if (_PreviewDuration == 0.0)
				return;
            if (_UpdateSection(index, MTime.Unassigned, newduration))
			{
				InvokeSetSectionCommand(bChanging);
			}
		}

        /// <summary>
        /// Applies a new start and duration in one step before sending the command.
        /// </summary>
        public void UpdateSectionStartAndDuration(int index, MTime newstart, MTime newduration, bool bChanging)
		{
			if (_PreviewDuration == 0.0)
				return;
            if (_UpdateSection(index, newstart, newduration))
			{
				InvokeSetSectionCommand(bChanging);
			}
		}

		public bool HasSections
		{
			// There can be cases of broken configurations having just one section - those should not be represented as I.E.E.
			get { return HasIntro || HasEmphasis || HasExtro; }
		}

		public bool HasIntro
		{
			// Three or more points mean at least two sections, giving both intro and emphasis; a
			// fourth point adds the extro.
			get { return sectionpoints.Count > 2; }
		}

		public double IntroStartTime
		{
			// Start times are converted to UI time; for [0, 2, 8, 10] with StartPos 10 s intro
			// starts at 10 s and lasts 2 s.
			get { return HasIntro ? (double)FormatterToUITime(sectionpoints[0]) : 0.0; }
		}

		public double IntroDuration
		{
			get { return HasIntro ? (double)(sectionpoints[1] - sectionpoints[0]) : 0.0; }
		}

		public bool HasEmphasis
		{
			get { return sectionpoints.Count > 2; }
		}

		public double EmphasisStartTime
		{
			get { return HasEmphasis ? (double)FormatterToUITime(sectionpoints[1]) : 0.0; }
		}

		public double EmphasisDuration
		{
			get { return HasEmphasis ? (double)(sectionpoints[2] - sectionpoints[1]) : 0.0; }
		}

		public bool HasExtro
		{
			get { return sectionpoints.Count > 3; }
		}

		public double ExtroStartTime
		{
			get { return HasExtro ? (double)FormatterToUITime(sectionpoints[2]) : 0.0; }
		}

		public double ExtroDuration
		{
			get { return HasExtro ? (double)(sectionpoints[3] - sectionpoints[2]) : 0.0; }
		}

		public bool IsIntroAdjustable
		{
			// Uses the adjustable flag of the boundary between intro and emphasis.
			get { return HasIntro && HasEmphasis && (sectionadjust.Count > 1) && (sectionadjust[1]); }
		}

		public bool IsExtroAdjustable
		{
			get { return HasExtro && HasEmphasis && (sectionadjust.Count > 2) && (sectionadjust[2]); }
		}

		public bool IsEmphasisAdjustable
		{
			// Emphasis can be adjusted only when both of its boundaries can.
			get { return IsExtroAdjustable && IsIntroAdjustable; }
		}

		private void InvokeSetSectionCommand(bool bSimulate)
		{
			if (!HasSections || (_previewModel == null))
				return;

	        // Only inner points are sent; the fixed 0 and mark length are implied by MarkIn and
	        // MarkOut. Example: [0, 3, 9, 10] sends {3, 9}.
	        List<MTime> times = new List<MTime>();
			for (int i = 1; i < (sectionpoints.Count - 1); i++)
				times.Add(sectionpoints[i]);

            ICommandRegistry commandRegistry = PublicInterface.Get<ICommandRegistry>();
			if (commandRegistry == null)
                return;

            IMontageSetSectionsCommand command = commandRegistry.CreateCommand<IMontageSetSectionsCommand>();
			if (command == null)
                return;

			command.Times = times.ToArray();
			command.MarkIn = this._markin;
			command.MarkOut = this._markout;
			command.TargetObjectId = _sourceID;
			command.Simulate = bSimulate;

			// Unlike the input commands there is no CanDo check; only the context lock gates
			// execution.
			if (CommandSequence.TryLockContext(command))
			{
				CommandSequence.Execute(command);
			}
		}
        
		// :: Strings
		// Button toolTips

		public string IncreaseRepeatButtonToolTip
		{
			// Tooltips are looked up by key on every read through StringTranslator.
			get { return StringTranslator.GetString("MontageEditor.ToNextDropZones"); }
		}

		public string DecreaseRepeatButtonToolTip
		{
			get { return StringTranslator.GetString("MontageEditor.ToPreviousDropZones"); }
		}
	}
}
