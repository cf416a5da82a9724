/*
 * Hosts one of three sub-editors (picture correction, pan-and-zoom or AV clip) for whatever object
 * the editor is handed, and keeps a bottom bar model and an edit mode in step with it. Objects
 * arrive through the objData setter or OnEditingObjectChanged and all pass through SetObjData.
 * SetObjData classifies the input, saves a dirty previous asset, replaces the sub-editor when its
 * type no longer fits, sets Mode and then feeds the asset, document or clip to the sub-editor. The
 * Mode setter pushes mode flags into the sub-editor and, for pictures, can call SetObjData again
 * to swap the sub-editor. After each SetObjData the stream routing lists are rebuilt, and changing
 * a stream index runs a routing command on the command sequence.
 */
namespace MediaEditor
{
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.ComponentModel;
	using System.Linq;
	using Braveren.AppFramework;
	using Braveren.AppFramework.WPF;
	using Braveren.NGStudio.Api;
	using Braveren.NGStudio.ElromexTools;
	using Braveren.TaltaNia;
	using Braveren.TaltaNia.AssetDb;


	/// <summary>
	/// Serves IFeatureService by passing the base feature lookup through an explicit interface
	/// member.
	/// </summary>
	public class MediaEditorModel : Braveren.NGStudio.ElromexTools.EditorModel, IMediaEditorModel, IFeatureService
	{
	/// <summary>
	/// Correction is the default, and it is the fallback when a transition or effects mode is
	/// switched off or TransitionsIn is not licensed.
	/// </summary>
	internal enum EditMode { Correction, PanAndZoom, Effects, TransitionsIn, TransitionsOut };

	/// <summary>
	/// Set by Initialize; SetObjData initializes a newly created sub-editor only once this is true.
	/// </summary>
	bool		_bInitialized;
	/// <summary>
	/// Asset type ids are looked up by name once in the constructor and compared with
	/// DbFileRecord.AssetType to classify DB assets.
	/// </summary>
	uint		_pictureAssetType;
	uint		_videoAssetType;
	uint		_audioAssetType;

	/// <summary>
	/// These start out true, and SetObjData overwrites all three each time it opens an object.
	/// </summary>
	bool		_CanEffectEditorMode = true;
	bool		_CanPanAndZoomEditorMode = true;
	bool		_CanCorrectionEditorMode = true;
	string		_savingMessageText = string.Empty;
	bool		_IsVariationSaved = false;

	IEditorBottomBarModel			_editorBottomBarModel;
	IMediaEditorSubEditorModel		_SubEditorModel;
	/// <summary>
	/// Set by SetObjData and read by the Mode setter to decide whether a mode change needs a
	/// different sub-editor.
	/// </summary>
	internal bool					bIsPicture;

	EditMode						_EditorMode = EditMode.Correction;

	/// <summary>
	/// Each routing list holds only routings whose bits all lie in the source's allowed mask, and
	/// the matching index below points into it.
	/// </summary>
	ObservableCollection<Routings> _videoMultistreamComboBoxItem = new ObservableCollection<Routings>();
	ObservableCollection<Routings> _audioMultistreamComboBoxItem = new ObservableCollection<Routings>();
	int _CurrentVideoStreamIndex = 0;
	int _CurrentAudioStreamIndex = 0;
	ModelCommand						_SaveVariationCommand;


	/// <summary>
	/// When no IPixieHandler is registered, this and the next three flags count as enabled.
	/// </summary>
	public virtual bool FeatureMatrixDeEsserPresets
	{
		get
		{
			IPixieHandler pixieHandler = PublicInterface.Get <IPixieHandler> ();
			return (pixieHandler == null) ||
				pixieHandler.IsFeatureEnabled (PixieFeatureenum.PixieFeatureeEnumDeessPresets);
		}
	}

	public virtual bool FeatureMatrixDenoiserPresets
	{
		get
		{
			IPixieHandler pixieHandler = PublicInterface.Get <IPixieHandler> ();
			return (pixieHandler == null) ||
				pixieHandler.IsFeatureEnabled (PixieFeatureenum.PixieFeatureEnumDenoiserPresets);
		}
	}

	public virtual bool FeatureMatrixExpandPresets
	{
		get
		{
			IPixieHandler pixieHandler = PublicInterface.Get <IPixieHandler> ();
			return (pixieHandler == null) ||
				pixieHandler.IsFeatureEnabled (PixieFeatureenum.PixieFeatureEnumExpandPresets);
		}
	}

	public virtual bool FeatureMatrixSoloMode
	{
		get
		{
			IPixieHandler pixieHandler = PublicInterface.Get <IPixieHandler> ();
			return (pixieHandler == null) ||
				pixieHandler.IsFeatureEnabled (PixieFeatureenum.PixieFeatureEnumEffectSoloMode);
		}
	}

	/// <summary>
	/// Unlike the preset flags above, this one is off when no IPixieHandler is registered.
	/// </summary>
	public virtual bool FeatureMatrixWaveformFrequency
	{
		get
		{
			IPixieHandler pixieHandler = PublicInterface.Get <IPixieHandler> ();
			return (pixieHandler != null) &&
				pixieHandler.IsFeatureEnabled (PixieFeatureenum.PixieFeatureEnumWaveformFrequency);
		}
	}


	public MediaEditorModel ()
	{
		using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "MediaEditorModel()"))
		{
		// Ids for the names Picture, Video and Audio, used later to classify
		// DbFileRecord.AssetType.
		_pictureAssetType = AssetDbHelper.GetTypeId ("Picture");
		_videoAssetType = AssetDbHelper.GetTypeId ("Video");
		_audioAssetType = AssetDbHelper.GetTypeId ("Audio");

		_SaveVariationCommand	= new ModelCommand (SaveVariationCommandExecute, SaveVariationCommandCanExecute);

		// The bottom bar is created through the interface factory and nested, so it shares this
		// model's lifecycle.
		_editorBottomBarModel = ClassTypeImplementingInterface.CreateInstance <IEditorBottomBarModel>();
		this.AddNestedModel (_editorBottomBarModel);
		_editorBottomBarModel.Elements = (EditorBottomBarElements.ZoomPanel |
										  EditorBottomBarElements.Navigator |
										  EditorBottomBarElements.Caption |
										  EditorBottomBarElements.FullScreen |
										  EditorBottomBarElements.RotateBoth |
										  EditorBottomBarElements.RevealAndSearchButtons |
										  EditorBottomBarElements.SoloButton);
		// The solo button is removed again when the black-and-white film prebuilt-effects feature
		// is not enabled.
		if (!IsFeatureEnabled [PixieFeatureenum.PixieFeatureEnumPreBuiltEffectsBlackAndWhiteFilm.ToString ()])
		{
			_editorBottomBarModel.Elements &= ~EditorBottomBarElements.SoloButton;
		}
		}
	}


	public override bool IsActive
	{
	  get { return base.IsActive; }
	  set { base.IsActive = value; }
	}


	public string Description
	{
		get { return "Media Editor model"; }
	}


	public override void Initialize (MVCInfo info)
	{
		{
		// The bottom bar is initialized with this model after the base, and only then is the flag
		// set that lets SetObjData initialize new sub-editors.
		base.Initialize (info);
		_editorBottomBarModel.Initialize (this);
		_bInitialized = true;
		}
	}


	public override bool Shutdown ()
	{
		MemDebug.ShouldCollect (this, typeof (MediaEditorModel).Name, "Model");

		if (_editorBottomBarModel != null)
		{
		// The caption handler is detached so bottom bar edits no longer reach a sub-editor that is
		// being released.
		_editorBottomBarModel.CaptionChanged -= _editorBottomBarModel_CaptionChanged;
		_editorBottomBarModel.LibraryModel = null;
		_editorBottomBarModel.PanZoomModel = _SubEditorModel != null ? _SubEditorModel.M_PanZoomModel : null;
		_editorBottomBarModel.FullScreenCommand = _SubEditorModel != null ? _SubEditorModel.FullscreenCommand : null;
		_editorBottomBarModel.RotateLeftCommand = null;
		_editorBottomBarModel.RotateRightCommand = null;
		}

		_videoMultistreamComboBoxItem.Clear ();
		_audioMultistreamComboBoxItem.Clear ();

		// Clearing the sub-editor through the property removes its PropertyChanged subscription
		// and unregisters its TAU names.
		SubEditorModel = null;

		base.Shutdown ();
		return true;
	}


	public IEditorBottomBarModel EditorBottomBarModel
	{
		get { return _editorBottomBarModel; }
	}


	/// <summary>
	/// When zooming is allowed, Navigator and ZoomPanel are both added; when it is not, only
	/// Navigator is removed and ZoomPanel stays.
	/// </summary>
	void UpdateZoomVisibility ()
	{
		if (SubEditorModel != null && _editorBottomBarModel != null)
		{
		if (SubEditorModel.AllowZooming)
		{
			_editorBottomBarModel.Elements = _editorBottomBarModel.Elements | EditorBottomBarElements.Navigator | EditorBottomBarElements.ZoomPanel;
		}
		else
		{
			_editorBottomBarModel.Elements = _editorBottomBarModel.Elements & ~EditorBottomBarElements.Navigator;
		}
		}
	}


	public IMediaEditorSubEditorModel SubEditorModel
	{
		get
		{
		return _SubEditorModel;
		}

		set
		{
		// Only a real change rewires anything, so assigning the same sub-editor twice does
		// nothing.
		if (value != _SubEditorModel)
		{
			if (_SubEditorModel != null)
			{
				// The old sub-editor is unhooked first so its Dirty, Caption or zoom changes no
				// longer reach this model.
				_SubEditorModel.PropertyChanged -= _SubEditorModel_PropertyChanged;
			}

			_SubEditorModel = value;

			if (_SubEditorModel != null)
			{
				_SubEditorModel.PropertyChanged += _SubEditorModel_PropertyChanged;
			}

			OnPropertyChanged ("SubEditorModel");

			if (_SubEditorModel != null && _editorBottomBarModel != null)
			{
				_editorBottomBarModel.PanZoomModel = _SubEditorModel.M_PanZoomModel;
				_editorBottomBarModel.FullScreenCommand = _SubEditorModel.FullscreenCommand;
			}

			UpdateZoomVisibility ();

			{
			// Rotate buttons are shown only when both rotate commands exist; if either is missing,
			// both are hidden and cleared.
			if (_SubEditorModel == null ||
				_SubEditorModel.RotateLeftCommand == null ||
				_SubEditorModel.RotateRightCommand == null)
			{
				_editorBottomBarModel.Elements &= ~EditorBottomBarElements.RotateBoth;
				_editorBottomBarModel.RotateLeftCommand = null;
				_editorBottomBarModel.RotateRightCommand = null;
			}
			else
			{
				_editorBottomBarModel.Elements |= EditorBottomBarElements.RotateBoth;
				_editorBottomBarModel.RotateLeftCommand = _SubEditorModel.RotateLeftCommand;
				_editorBottomBarModel.RotateRightCommand = _SubEditorModel.RotateRightCommand;
			}
			}

			if (_SubEditorModel == null)
			{
			TAUManager.UnregisterObject ("ClipEditorModel");
			TAUManager.UnregisterObject ("ImageEditorModel");
			}
			else
			{
			// The same sub-editor is registered under both names, whatever its concrete type.
			TAUManager.RegisterObject ("ClipEditorModel", _SubEditorModel);
			TAUManager.RegisterObject ("ImageEditorModel", _SubEditorModel);
			}
		}
		}
	}


	void _SubEditorModel_PropertyChanged (object sender, PropertyChangedEventArgs e)
	{
		// Sub-editor IsDirty is republished as this model's Dirty; a Caption change renames this
		// model and the bottom bar.
		if (e.PropertyName == "IsDirty")
		{
		OnPropertyChanged ("Dirty");
		}
		else if (e.PropertyName == "Caption")
		{
		Name = SubEditorModel.Caption;
		_editorBottomBarModel.Caption = Name;
		}
		else if (e.PropertyName == "AllowZooming")
		{
		UpdateZoomVisibility ();
		}
	}


	/// <summary>
	/// Accepts null, a non-empty IList&lt;IDbObject&gt;, an IList&lt;object&gt; holding a non-empty
	/// IList&lt;IDbObject&gt; and then an MTime start position, an IBaseClip or an
	/// ObjectsInDocument. A non-null start mode forces full processing even when the object is
	/// unchanged.
	/// </summary>
	internal void SetObjData (object value, EditMode? enStartMode = null)
	{
		using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "MediaEditor.SetObjData"))
		{
		// A fresh command sequence is made when none exists or the current one has undo or redo
		// history, so each opened object starts with an empty history.
		if (CommandSequence == null ||
			CommandSequence.UndoCount != 0 ||
			CommandSequence.RedoCount != 0)
		{
			using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "create sub sequence"))
			{
			CreateCommandSequence ("Media editor command sequence", ParentCommandSequence);
			}
		}

		// When the object is the same and no mode is given, classification is skipped and only the
		// routing lists are rebuilt at the end.
		if (objData != value || enStartMode != null)
		{
		base.objData = value;
		object pDocObj = null;
		bIsPicture = (false);
		bool bIsVideo = false;
		bool bIsAudio = false;
		bool bIsMedia = false;
		bool bUseAV = true;
		bool bZoomMode = false;
		bool bTransitionIn = false;
		bool bTransitionOut = false;

		DbFileRecord dbFileRecord = null;
		DbSubRecord pDbSubRecord = null;
		MTime initialViewPos = MTime.Unassigned;

		if (objData != null)
		{
			if (objData is IList<IDbObject> && (objData as IList<IDbObject>).Count > 0 ||
				(objData is IList<object> && (objData as IList<object>).Count > 1 &&
				 (objData as IList<object>) [0] is IList<IDbObject> && ((objData as IList<object>) [0] as IList<IDbObject>).Count > 0 &&
				 (objData as IList<object>) [1] is MTime))
			{
			using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "initializing for DB objects"))
			{
			IList<IDbObject> dbObjList = null;

			if (objData is IList<IDbObject>)
			{
				dbObjList = objData as IList<IDbObject>;
			}
			else
			{
				dbObjList = (objData as IList<object>) [0] as IList<IDbObject>;
				initialViewPos = (MTime) (objData as IList<object>) [1];
			}
			// Only the first DB object in the list is opened.
			pDocObj = (dbObjList) [0];

			IDbObject pDbObj = pDocObj as IDbObject;
			pDbSubRecord = pDbObj.Record as DbSubRecord;
			dbFileRecord = pDbObj.Record as DbFileRecord;
			// A sub-record has no file record of its own, so its super record is used to find the
			// file and its asset type.
			if (dbFileRecord == null && pDbSubRecord != null)
			{
				dbFileRecord = pDbSubRecord.SuperRecord as DbFileRecord;
			}

			// Without a file record the method returns before touching the sub-editor or the
			// routing lists.
			if (dbFileRecord == null)
			{
				return;
			}
			bIsPicture = (dbFileRecord.AssetType == _pictureAssetType);
			bIsVideo = (dbFileRecord.AssetType == _videoAssetType);
			bIsAudio = (dbFileRecord.AssetType == _audioAssetType);
			bIsMedia = (bIsPicture || bIsVideo || bIsAudio);
			Name = pDbObj.Record.DisplayName;
			// Reveal and search buttons are shown for DB assets and removed again for clips
			// further down.
			_editorBottomBarModel.Elements |= (EditorBottomBarElements.RevealAndSearchButtons);
			}
			}

			// Check back part here again, since we have to decide whether there is a IClip or CommandableSubTimeline inside
			// of the document or for an IClip / CommandableSubTimeline inside of the document.
			if (objData is IBaseClip || objData is ObjectsInDocument)
			{
			using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "initializing for IBaseClip or ObjectsInDocument"))
			{
			pDocObj = objData;
			IBaseClip pClip = null;
			if (objData is ObjectsInDocument)
			{
				// A null ObjectID means the document's root object is opened.
				IObjectSnapshot objectSnapshot = (objData as ObjectsInDocument).Document.GetObject ((objData as ObjectsInDocument).ObjectID == null ?
												 (objData as ObjectsInDocument).Document.RootObjectId
												 : (objData as ObjectsInDocument).ObjectID);
				pClip = objectSnapshot.As<IBaseClip> ();
			}
			else
			{
				pClip = (objData as IBaseClip);
			}

			IMediaObject mediaObj = null;
			bIsMedia = pClip.Is <IMediaExtern> ();

			ICategories catClip = pClip.As <ICategories>();
			if (catClip != null)
			{
				// If we use the duration, we get 1000h which shows an infinity sign and '1000:00:00:00'.
				pDocObj = objData;
				MTime duration = pClip.ClipDuration;

				bIsPicture = ((duration.IsInfinity) &&
							  bIsMedia);
				// Either the Video or the Audio bit marks a clip as video, while audio needs
				// exactly Audio; for Video|Audio, bIsVideo is true and bIsAudio is false.
				bIsVideo = ((catClip.Categories & SourceCategories.Video) != SourceCategories.None ||
							(catClip.Categories & SourceCategories.Audio) != SourceCategories.None);
				bIsAudio = (catClip.Categories == SourceCategories.Audio);

				IMediaExtern mediaExtern = pClip.As <IMediaExtern>();

				if (mediaExtern != null && catClip != null)
				{
				SourceCategories categories = catClip.Categories;
				// When a video bit is present only Video is requested, so for Video|Audio the name
				// comes from the video media object.
				if ((categories & SourceCategories.Video) > 0)
				{
					categories = SourceCategories.Video;
				}
				mediaObj = mediaExtern.GetMediaObject (categories);
				}
			}

			string strName = "";
			// The file name of the media target path is preferred; a clip without a media object
			// keeps its own name.
			if (mediaObj != null)
			{
				strName = System.IO.Path.GetFileName (mediaObj.TargetPath);
			}
			else
			{
				strName = pClip.Name;
			}

			Name = strName;
			_editorBottomBarModel.Elements &= ~(EditorBottomBarElements.RevealAndSearchButtons);
			}
			}
		}
		else
		{
			Name = "Empty";
		}

		// Reopening the asset already shown, matched by record id, returns early and keeps the
		// sub-editor's state.
		if (pDocObj is IDbObject && SubEditorModel != null && SubEditorModel.CurrentAsset != null && (pDocObj as IDbObject).Record.Id == SubEditorModel.CurrentAsset.Record.Id)
		{
			return;
		}

		// A dirty previous asset is saved, and a new command sequence is started, before the
		// editor switches away from it.
		if (SubEditorModel != null && SubEditorModel.CurrentAsset != null && Dirty)
		{
			using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "saving old state"))
			{
			Save ();
			CreateCommandSequence ("Media editor command sequence", ParentCommandSequence);
			}
		}

		if (pDocObj != null)
		{
			// In case of IObjectsInDocument object, we need to analyze the objects involved
			// for switching between different editors; in case of AV clips vs. pictures, we don't
			// really need to do that, but it does not hurt, althought they are unnecessary.

			IObjectsInDocument objsInDoc = null;
			IDocument pDoc = null;

			bUseAV = true;

			bool bEditable = false;
			bool bZoomable = false;
			ISequence pSeq = null;
			ITrack pTrack = null;
			IEffect pEffect = null;
			if (pDocObj is IObjectsInDocument)
			{
				using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "analyzing IObjectsInDocument"))
				{
				objsInDoc = pDocObj as IObjectsInDocument;
				IDocumentManager docMng = PublicInterface.Get <IDocumentManager>();
				pDoc = docMng.GetDocument (objsInDoc.Document.DocumentId);

				// Index 0 is skipped. When several objects of one kind appear, the last sequence,
				// track or effect found wins.
				for (int i = 1;
					 i < objsInDoc.AllObjects.Length;
					 i++)
				{
					if (null != objsInDoc.AllObjects [i])
					{
						IObjectSnapshot pObj = pDoc.GetObject (objsInDoc.AllObjects [i]);
						if (pObj != null)
						{
							ISequence pTSeq = pObj.As <ISequence>();
							if (pTSeq != null)
							{
								pSeq = pTSeq;
							}

							ITrack pTTrack = pObj.As <ITrack>();
							if (pTTrack != null)
							{
								pTrack = pTTrack;
							}

							IEffect pTEffect = pObj.As <IEffect>();
							if (pTEffect != null)
							{
								pEffect = pTEffect;
							}
						}
					}
				}

				// A clip inside both a sequence and a track is edited in effects mode rather than
				// AV correction, and effects editing becomes available.
				if (pSeq != null && pTrack != null)
				{
					bUseAV = false;
					bEditable = true;

					if (bIsPicture)
					{
					bZoomable = true;

					// Pan-and-zoom mode is chosen when the selection contains the formatter
					// attached to this clip's slot on the track; the loop stops at the first
					// match.
					ID parentID = pTrack.GetFormatter (pTrack.GetClipIndex (objsInDoc.ObjectID));

					for (int i = 1;
						 i < objsInDoc.AllObjects.Length && false == bZoomMode;
						 i++)
					{
						if (null != objsInDoc.AllObjects [i])
						{
						IObjectSnapshot pObj = pDoc.GetObject (objsInDoc.AllObjects [i]);
						if (pObj != null && pObj.ObjectId == parentID)
						{
							bZoomMode = true;
						}
						}
					}
					}
				}
				}
			}

			// An explicit start mode overrides the inferred flags; for example, PanAndZoom on a
			// video gives bZoomMode false and bUseAV false, so Mode ends up as Effects.
			if (enStartMode != null)
			{
				bUseAV = ((enStartMode == EditMode.Correction) && bIsMedia);
				bZoomMode =  ((enStartMode == EditMode.PanAndZoom) && bIsPicture);
				bTransitionIn = (enStartMode == EditMode.TransitionsIn) && bIsMedia;
				bTransitionOut = (enStartMode == EditMode.TransitionsOut) && bIsMedia;
			}

			// Pictures use the image editor in correction and the pan-and-zoom editor in zoom
			// mode; everything else uses the AV editor.
			bool bNeedsPicEditor = (bIsPicture && bUseAV);
			bool bNeedsZoomEditor = (bIsPicture && bZoomMode);

			if (SubEditorModel != null)
			{
				// An existing sub-editor is kept only when its type still fits the need; otherwise
				// it is shut down and dropped through the property.
				if ((SubEditorModel is ClipEditorImgModel && !bNeedsPicEditor) ||
					(SubEditorModel is PanAndZoomModel && !bNeedsZoomEditor) ||
					(SubEditorModel is ClipEditorAVModel && (bNeedsPicEditor || bNeedsZoomEditor)))
				{
					using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "shutting down former sub model"))
					{
					SubEditorModel.Shutdown ();
					SubEditorModel = null;
					}
				}
			}

			if (SubEditorModel == null)
			{
				using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "creating new sub model"))
				{
				if (bNeedsPicEditor)
				{
					SubEditorModel = new ClipEditorImgModel();
				}
				else if (bNeedsZoomEditor)
				{
					SubEditorModel = new PanAndZoomModel();
				}
				else
				{
					SubEditorModel = new ClipEditorAVModel();
				}
				}

				using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "nest new sub model"))
				{
				this.AddNestedModel (SubEditorModel);
				}

				using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "init new sub model"))
				{
				// A sub-editor created before this model's Initialize is not initialized here.
				if (_bInitialized)
				{
					SubEditorModel.Initialize (new MVCInfo());
				}
				}

			}

			// Effects mode is offered only for a clip inside a sequence and a track.
			CanEffectEditorMode = bEditable;

			// The first true flag wins: Correction, then PanAndZoom, TransitionsIn, TransitionsOut
			// and finally Effects. Setting Mode for a picture may call SetObjData again.
			Mode = bUseAV ? EditMode.Correction :
				   bZoomMode ? EditMode.PanAndZoom :
				   bTransitionIn ? EditMode.TransitionsIn :
				   bTransitionOut ? EditMode.TransitionsOut :
				   EditMode.Effects;

			CanPanAndZoomEditorMode = bZoomable;
			CanCorrectionEditorMode = bIsMedia;

			using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "sub model set asset ID"))
			{
			// Non-DB objects get Guid.Empty and a null sub-id path.
			SubEditorModel.SetAssetID(
				dbFileRecord == null ? Guid.Empty : dbFileRecord.Guid,
				pDbSubRecord == null ? null : pDbSubRecord.SubIdPath);
			}

			// Document objects overwrite this position below with the ObjectsInDocument view time,
			// or with Unassigned.
			SubEditorModel.SetInitialViewPos (initialViewPos);

			if (pDocObj is IDbObject)
			{
				SubEditorModel.SetAsset (pDocObj as IDbObject);
			}
			else
			{
				if (objsInDoc != null)
				{
				using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "sub model set document"))
				{
					if (pTrack != null)
					{
					SubEditorModel.SetParentTrack (pTrack);
					}

					if (pSeq != null)
					{
					SubEditorModel.SetParentSequence (pSeq);
					}

					if (objsInDoc is ObjectsInDocument)
					{
					SubEditorModel.SetInitialViewPos ((objsInDoc as ObjectsInDocument).ViewTime);
					}
					else
					{
					SubEditorModel.SetInitialViewPos (MTime.Unassigned);
					}

					SubEditorModel.SetDocument (pDoc, objsInDoc.ObjectID, false);
				}
				}
				else if (pDocObj is IBaseClip)
				{
					// Static corrections are applied before the clip is handed over.
					IBaseClip pSourceClip = pDocObj as IBaseClip;
					SubEditorModel.ApplyStaticCorrections (pSourceClip);
					SubEditorModel.SetClip (pSourceClip);
				}
			}

			// Finally switch to AV or Picture mode!
			if (SubEditorModel is ClipEditorAVModel)
			{
				bool bIsEffClip = false;
				if (pEffect != null)
				{
				// An effect counts as audio when its categories include the Audio bit.
				bIsEffClip = (((ICategories) pEffect).Categories & SourceCategories.Audio) == SourceCategories.Audio;
				}
				(SubEditorModel as ClipEditorAVModel).SwitchMode (!bIsAudio && !bIsEffClip);
			}

			using (new GBMess (DebugUser.Perf.Misc.OpenEditor, "sub model RebuildFxStack"))
			{
			SubEditorModel.RebuildFxStack ();
			}

			// find IEffect to select inside model, if applicable for this asset
			if (objsInDoc != null && pEffect != null)
			{
				// The effect is selected only when the rebuilt stack contains it; -1 means it was
				// not found.
				int effIdx = SubEditorModel.FxEffects.GetEffectIndex (pEffect.ObjectId);
				if (effIdx != -1)
				{
				SubEditorModel.SelectedEffectIdx = effIdx;
				SubEditorModel.RebuildEffectEditor ();
				}
			}

				if (_editorBottomBarModel != null)
				{
					// The handler is detached while the caption is set so the change is not
					// written straight back into the sub-editor.
					_editorBottomBarModel.CaptionChanged -= _editorBottomBarModel_CaptionChanged;
					_editorBottomBarModel.Caption = SubEditorModel.Caption;
					_editorBottomBarModel.CaptionChanged += _editorBottomBarModel_CaptionChanged;
				}
		}
		else
		{
			// A null object shuts down and releases the sub-editor.
			if (SubEditorModel != null)
			{
				SubEditorModel.Shutdown ();
				SubEditorModel = null;
			}
		}
		}
		}

		// Both routing lists are rebuilt after every call that gets this far.
		_videoMultistreamComboBoxItem.Clear ();
		_audioMultistreamComboBoxItem.Clear ();
		ExtractMultistreams ();
	}


	/// <summary>
	/// Reads the source's allowed routing masks. Every non-None Routings value whose bits all lie
	/// in the mask is listed, so with mask 6 (binary 110) value 2 is kept because 6|2 == 6, and
	/// value 1 is dropped because 6|1 == 7.
	/// </summary>
	void ExtractMultistreams ()
	{
		if (Source != null)
		{
		int videoRoutings = (int) Source.GetAllowedRoutings (Braveren.TaltaNia.SourceCategories.Video);
		int audioRoutings = (int) Source.GetAllowedRoutings (Braveren.TaltaNia.SourceCategories.Audio);
		foreach (Routings item in Enum.GetValues (typeof (Routings)))
		{
			if (item != Braveren.TaltaNia.Routings.None)
			{
				if ((videoRoutings | (int) item) == videoRoutings)
				{
					_videoMultistreamComboBoxItem.Add (item);
				}

				if ((audioRoutings | (int) item) == audioRoutings)
				{
					_audioMultistreamComboBoxItem.Add (item);
				}
			}
		}

		Routings routing = Source.GetRoutings (Braveren.TaltaNia.SourceCategories.Video);
		if (routing != Routings.None)
		{
			// Assigning through the property runs ChangeStream whenever the found index differs
			// from the stored one. IndexOf gives -1 when the routing is not listed.
			CurrentVideoStreamIndex = _videoMultistreamComboBoxItem.IndexOf (routing);
		}

		routing = Source.GetRoutings (Braveren.TaltaNia.SourceCategories.Audio);
		if (routing != Routings.None)
		{
			CurrentAudioStreamIndex = _audioMultistreamComboBoxItem.IndexOf (routing);
		}

		#region Hide, if thare are no properties to change

		// With one choice or none there is nothing to pick, so the list is emptied.
		if (_videoMultistreamComboBoxItem.Count <= 1)
		{
			_videoMultistreamComboBoxItem.Clear ();
			OnPropertyChanged ("videoMultistreamComboBoxItem");
		}

		if (_audioMultistreamComboBoxItem.Count <= 1)
		{
			_audioMultistreamComboBoxItem.Clear ();
			OnPropertyChanged ("audioMultistreamComboBoxItem");
		}

		#endregion Hide, if thare are no properties to change
		}
	}


	void _editorBottomBarModel_CaptionChanged (string obj)
	{
		if (SubEditorModel != null)
		{
		// Caption edits made in the bottom bar are copied into the sub-editor.
		SubEditorModel.Caption = _editorBottomBarModel.Caption;
		}
	}


	public override object objData
	{
		set
		{
		// Plain assignment carries no start mode, so an unchanged object only has its routing
		// lists rebuilt.
		SetObjData (value);
		}
	}


	public override IModel ContextNavigationModel
	{
		get
		{
		return base.ContextNavigationModel;
		}

		protected set
		{
		base.ContextNavigationModel = value;
		// The bottom bar gets null when the navigation model is not an IRichLibraryModel.
		_editorBottomBarModel.LibraryModel = base.ContextNavigationModel as IRichLibraryModel;
		}
	}


	/// <summary>
	/// Ignores empty selections and incoming objects whose list form is incomplete. The current
	/// mode is passed on so the editor stays in it after the switch.
	/// </summary>
	protected override void OnEditingObjectChanged (IContextNavigationModel sender, object _objData, string hint)
	{
		if (_objData == null)
		{
		return;
		}

		if (_objData is IList<IDbObject> && (_objData as IList<IDbObject>).Count == 0)
		{
		return;
		}

		if (_objData != null && _objData is IList<object>)
		{
		IList<object> listobj = _objData as IList<object>;

		if (listobj.Count > 1 && listobj [0] is IList<IDbObject>)
		{
			if ((listobj [0] as IList<IDbObject>).Count == 0 || !(listobj [1] is MTime))
			{
			return;
			}
		}
		}

		// The current mode is passed as the start mode, so SetObjData always runs its full
		// classification.
		SetObjData (_objData, Mode);
	}


	void OnBrowserSelectionChanged (object sender, NotifyBraverenCollectionChangedEventArgs e)
	{
	}


	/// <summary>
	/// A null argument leaves that routing unset on the command, and the source id is set only when
	/// a sub-editor source exists. Exceptions from executing the command are caught and discarded.
	/// </summary>
	void ChangeStream (Routings? routingVideo, Routings? routingAudio)
	{
		ICommandRegistry commandRegistry = PublicInterface.Get <ICommandRegistry>();

		ISourceSetRoutingCommand cmd = commandRegistry.CreateCommand <ISourceSetRoutingCommand>();
		if (routingVideo != null)
		{
		cmd.RoutingVideo = (int) routingVideo;
		}

		if (routingAudio != null)
		{
		cmd.RoutingAudio = (int) routingAudio;
		}

		if (Source != null)
		{
		cmd.SourceId = Source.ObjectId;
		}

		try
		{
		CommandSequence.Execute (cmd);
		}
		catch (Exception)
		{ }
	}


	public override bool Dirty
	{
	  get
	  {
	    return SubEditorModel != null && SubEditorModel.IsDirty;
	  }
	}


	public override bool Save ()
	{
	  // Saves only when the sub-editor is dirty. This expects a sub-editor to exist.
	  return SubEditorModel.IsDirty && SubEditorModel.SaveDocument ();
	}


	ISource Source
	{
		// The source belongs to the current sub-editor, so it is null whenever no sub-editor
		// exists.
		get { return SubEditorModel != null ? SubEditorModel.Source : null; }
	}

	#region IMediaEditorModel Members

	public bool CanEffectEditorMode
	{
		get { return _CanEffectEditorMode; }
		set
		{
			if (value != _CanEffectEditorMode)
			{
				_CanEffectEditorMode = value;
				OnPropertyChanged ("CanEffectEditorMode");
			}
		}
	}
	public bool CanPanAndZoomEditorMode
	{
		get { return _CanPanAndZoomEditorMode; }
		set
		{
			if (value != _CanPanAndZoomEditorMode)
			{
				_CanPanAndZoomEditorMode = value;
				OnPropertyChanged ("CanPanAndZoomEditorMode");
			}
		}
	}
	public bool CanCorrectionEditorMode
	{
		get { return _CanCorrectionEditorMode; }
		set
		{
			if (value != _CanCorrectionEditorMode)
			{
				_CanCorrectionEditorMode = value;
				OnPropertyChanged ("CanCorrectionEditorMode");
			}
		}
	}

	public bool IsCategoriesVisible
	{
		// Category lists apply to effects and both transition modes.
		get { return _EditorMode == EditMode.Effects || _EditorMode == EditMode.TransitionsIn || _EditorMode == EditMode.TransitionsOut; }
	}
	internal EditMode Mode
	{
		get { return _EditorMode; }

		set
		{
		IPixieHandler pixieHandler = PublicInterface.Get <IPixieHandler>();
		// A requested TransitionsIn is stored as Correction when that feature is disabled, but the
		// sub-editor flags below are computed from the requested value. A sub-editor and a pixie
		// handler must exist when this runs.
		_EditorMode = (value == EditMode.TransitionsIn && !pixieHandler.IsFeatureEnabled (PixieFeatureenum.PixieFeatureEnumTransitionIn)) ? EditMode.Correction : value;

		SubEditorModel.IsTransitionInMode = (value == EditMode.TransitionsIn);
		OnPropertyChanged ("IsTransitionsInMode");

		SubEditorModel.IsTransitionOutMode = (value == EditMode.TransitionsOut);
		OnPropertyChanged ("IsTransitionsOutMode");

		SubEditorModel.IsEffectEditorMode = (value == EditMode.Effects);
		OnPropertyChanged ("IsEffectEditorMode");

		OnPropertyChanged ("IsPanAndZoomEditorMode");
		OnPropertyChanged ("IsCorrectionEditorMode");
		OnPropertyChanged ("IsCategoriesVisible");
		OnPropertyChanged ("IsEffectSoloMode");

		// For pictures, a sub-editor that cannot serve the new mode causes SetObjData to rerun
		// with the same object; for example, the image editor switched to PanAndZoom is replaced
		// by a PanAndZoomModel.
		if (bIsPicture &&
			(((SubEditorModel is ClipEditorAVModel) && _EditorMode != EditMode.Effects && _EditorMode != EditMode.TransitionsIn && _EditorMode != EditMode.TransitionsOut) ||
			(SubEditorModel is PanAndZoomModel && _EditorMode != EditMode.PanAndZoom) ||
			(SubEditorModel is ClipEditorImgModel && _EditorMode != EditMode.Correction)))
		{
			SetObjData (objData, _EditorMode);
		}
		}
	}

	public bool IsTransitionsInMode
	{
		get
		{
		return _EditorMode == EditMode.TransitionsIn;
		}

		set
		{
		// Clearing the flag returns to Correction, whatever mode was active before.
		Mode = value ? EditMode.TransitionsIn : EditMode.Correction;
		}
	}

	public bool CanTransitionInMode
	{
		get
		{
		ClipEditorAVModel model = SubEditorModel as ClipEditorAVModel;
		// Transitions are blocked only when an AV sub-editor reports an overlap on that side;
		// other sub-editors always allow them.
		return model == null || !model.HasOverlapIn;
		}
	}

	public double CanTransitionInModeOpacity
	{
		get
		{
		if (CanTransitionInMode)
		{
			return 1.0;
		}
		else
		{
			// The reduced opacity marks an unavailable transition side.
			return 0.6;
		}
		}
	}

	public bool CanTransitionOutMode
	{
		get
		{
		ClipEditorAVModel model = SubEditorModel as ClipEditorAVModel;
		return model == null || !model.HasOverlapOut;
		}
	}

	public double CanTransitionOutModeOpacity
	{
		get
		{
		if (CanTransitionOutMode)
		{
			return 1.0;
		}
		else
		{
			return 0.6;
		}
		}
	}

	public bool IsTransitionsOutMode
	{
		get
		{
		return _EditorMode == EditMode.TransitionsOut;
		}

		set
		{
		Mode = value ? EditMode.TransitionsOut : EditMode.Correction;
		}
	}

	public bool IsTransitionInOrOutMode
	{
		get
		{
		return _EditorMode == EditMode.TransitionsIn || _EditorMode == EditMode.TransitionsOut;
		}
	}

	public bool IsEffectEditorMode
	{
		get
		{
		return (_EditorMode == EditMode.Effects);
		}
		set
		{
		// Clearing the flag returns to Correction.
		if (value == true)
		{
			Mode = EditMode.Effects;
		}
		else
		{
			Mode = EditMode.Correction;
		}
		}
	}

	public bool IsPanAndZoomEditorMode
	{
		get
		{
		return _EditorMode == EditMode.PanAndZoom;
		}
	}

	public bool IsCorrectionEditorMode
	{
		get
		{
		return _EditorMode == EditMode.Correction;
		}
	}

	public bool IsVariationSaved
	{
		get
		{
		return _IsVariationSaved;
		}

		set
		{
		_IsVariationSaved = value;
		OnPropertyChanged ("IsVariationSaved");
		}
	}

	public string SavingMessageText
	{
		get
		{
		return _savingMessageText;
		}

		set
		{
		_savingMessageText = value;
		OnPropertyChanged ("SavingMessageText");
		}
	}

	public ObservableCollection<Routings> VideoMultistreamComboBoxItem
	{
		get
		{
		return _videoMultistreamComboBoxItem;
		}
	}

	public int CurrentVideoStreamIndex
	{
		get
		{
		return _CurrentVideoStreamIndex;
		}

		set
		{
		if (_CurrentVideoStreamIndex != value)
		{
			// An out-of-range index yields the default Routings value, and the index is stored
			// after the command either way.
			Routings routing = _videoMultistreamComboBoxItem.ElementAtOrDefault (value);
			ChangeStream (routing, null);
			_CurrentVideoStreamIndex = value;
			OnPropertyChanged ("CurrentVideoStreamIndex");
		}
		}
	}

	public ObservableCollection<Routings> AudioMultistreamComboBoxItem
	{
		get
		{
		return _audioMultistreamComboBoxItem;
		}
	}

	public int CurrentAudioStreamIndex
	{
		get
		{
		return _CurrentAudioStreamIndex;
		}

		set
		{
		if (_CurrentAudioStreamIndex != value)
		{
			Routings routing = _audioMultistreamComboBoxItem.ElementAtOrDefault (value);
			ChangeStream (null, routing);
			_CurrentAudioStreamIndex = value;
			OnPropertyChanged ("CurrentAudioStreamIndex");

			ClipEditorAVModel avModel = SubEditorModel as ClipEditorAVModel;
			if (avModel != null)
			{
			// The waveform is refreshed after an audio routing change so it shows the newly chosen
			// stream.
			avModel.RefreshWaveform ();
			}
		}
		}
	}

	public ModelCommand SaveVariationCommand
	{
		get { return _SaveVariationCommand; }
	}
	#endregion


	void SaveVariationCommandExecute (object Parameter)
	{
		if ((SubEditorModel != null) && (IsEffectEditorMode == false) &&
			( IsFeatureEnabled [PixieFeatureenum.PixieFeatureEnumClipVariations.ToString ()] ) )
		{
		// The flag is reset first, so it turns true only after a successful variation save, along
		// with the translated message.
		IsVariationSaved = false;
		if (SubEditorModel.SaveDocumentVariation ())
		{
			SavingMessageText = StringTranslator.GetString (@"MediaEditor.SavedAsShortcutMessage.Text");
			IsVariationSaved = true;
		}
		}
	}

	bool SaveVariationCommandCanExecute (object Parameter)
	{
		// Unlike Execute, this also requires CanEffectEditorMode to be false, which rules out
		// clips opened inside a sequence and track.
		return ((SubEditorModel != null) && (IsEffectEditorMode == false) &&
				(CanEffectEditorMode == false) &&
				 ( IsFeatureEnabled [PixieFeatureenum.PixieFeatureEnumClipVariations.ToString ()] ) );
	}


	IPixieHelper IFeatureService.IsFeatureEnabled
	{
		get { return base.IsFeatureEnabled; }
	}
	}
}
