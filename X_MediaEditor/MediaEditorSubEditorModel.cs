/*
 * Models one media sub-editor that binds to a single clip in a document, mirrors its corrections,
 * property overrides, source effects and effects into four observable stacks, and routes effect
 * and transition editing through one shared effect editor and one shared transition editor.
 * SetAsset or SetDocument opens or takes a document, hooks its Changed event, applies default
 * corrections and records the starting version. Change events are re-posted to the UI dispatcher
 * and passed on to the subclass, and CloseDocument later unhooks and either closes the document or
 * undoes all changes through the command sequence. The Selected*Idx properties drive
 * RebuildEffectEditor, which chooses the stack and the effect to load. Hovering an item in the
 * effect library starts a 250 ms timer that simulates adding the item, and tapping the item
 * commits it.
 */
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.MediaBrowser;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace MediaEditor
{
  /// <summary>
  /// Nested models (effect library, pan-zoom, effect editor, transition editor) are created and
  /// registered in the constructor. Subclasses supply the clip binding, preview frame, category and
  /// the add-effect behaviour. The CommandSequence property must be set before any edit runs,
  /// because DoCommandExecute, both caption setters and CloseDocument's undo path call it directly.
  /// </summary>
  public abstract class MediaEditorSubEditorModel : Model, IMediaEditorSubEditorModel
  {
    //////////////////////////////////////////////////////////////////////////
    // attributes needed to initialize this editor

    bool _UndoChangesOnExit = false;
    /// <summary>
    /// uint.MaxValue means no clip is bound. SetDocument replaces it with DocumentVersion only
    /// after ApplyStaticCorrections has run, so the default corrections do not make IsDirty true.
    /// </summary>
    protected uint _initialDocumentVersion = uint.MaxValue; // to compare to current version to determine if we've changed since opening

    /// <summary>
    /// Only SaveDocument reads this value. A non-empty value lets a dirty document be saved as a
    /// variation of CurrentAsset's record.
    /// </summary>
    protected Guid _DBMainGuid = Guid.Empty;
    protected int[] _DBSubPath;

    protected MTime _InitialViewPos = MTime.Unassigned; // used to set the list's view position before initial selection

    /// <summary>
    /// Toggle state only. FullScreenCommandExecute flips State, and listeners react to that state.
    /// </summary>
    StateModelCommand _FullscreenCommand;
    ModelCommand _ZoomIncreaseCommand;
    ModelCommand _ZoomDecreaseCommand;

    /// <summary>
    /// Replace this only through the CommandSequence property, which moves the OnCommandExecuted
    /// subscription and hands the same sequence to m_effects.
    /// </summary>
    protected ICommandSequence _CommandSequence = null;
    /// <summary>
    /// Set by OnCommandExecuted from the last successful command. A failed command leaves the
    /// previous type in place.
    /// </summary>
    protected Type LastCommandType;
    public abstract event System.Action<object> ViewModeChanged;

    /// <summary>
    /// Fetched in Initialize and released in Shutdown. It is used only to hear record changes that
    /// should refresh Caption.
    /// </summary>
    private IAssetDbQuery _assetDbQuery;

    /// <summary>
    /// Set by SetAsset only after the document opened. CloseDocument clears it whenever a bound
    /// document is released.
    /// </summary>
    protected IDbObject _dbObject;

    /// <summary>
    /// The bound document. Both change handlers compare the sender against it, so events from an
    /// earlier or a different document are dropped.
    /// </summary>
    protected IDocument _document;


    /// <summary>
    /// RebuildEffectEditor uses its ObjectId to find the clip's index on _ParentTrack when loading
    /// fade-in or fade-out transitions. A null value makes the transition editor load null.
    /// </summary>
    protected IBaseClip _iClip;

    /// <summary>
    /// Captured from the constructing thread. OnDocumentChanged re-posts document events through
    /// it, so build the model on the UI thread.
    /// </summary>
    protected System.Windows.Threading.Dispatcher _uiDispatcher;
    /// <summary>
    /// When true, CloseDocument closes the document through the document manager and does not undo.
    /// SetAsset passes true because it opened the document itself.
    /// </summary>
    bool _bCloseDocumentOnExit = false;

    /// <summary>
    /// Copied into m_effects by SetParentTrack and SetParentSequence, so both objects work against
    /// the same track and sequence.
    /// </summary>
    protected ITrack _ParentTrack = null;
    protected ISequence _ParentSequence = null;

    /// <summary>
    /// Backing field for Source. Assign through the Source setter so that m_effects._Source and
    /// ThumbSource stay in step with it.
    /// </summary>
    protected ISource __iSource = null;

    /// <summary>
    /// Created by the interface factory and cast with as. The constructor subscribes to its events
    /// right after the cast, so it relies on the factory returning an EffectModel (or a
    /// TransitionModel for the next field).
    /// </summary>
    protected EffectModel M_EffectEditor;
    protected TransitionModel M_TransitionEditor;

    /// <summary>
    /// Lazily filled by the IsFeatureEnabled getter.
    /// </summary>
    private IPixieHelper _isFeatureEnabled;

    /// <summary>
    /// Does the add, move, activate and lookup work on the document's effect collections. The
    /// track, sequence, source and command sequence set on this model are copied into it by the
    /// matching setters.
    /// </summary>
    protected EffectsOperationsHandler m_effects = new EffectsOperationsHandler();

    /// <summary>
    /// StoreCurrentEffectExpandedState fills this pair, keyed by the operator id of the effect
    /// property. RetoreCurrentEffectExpandedState applies it once and then drops it.
    /// </summary>
    protected IList<bool> _PendingEffectExpandedStates = null;
    protected OperatorId _PendingEffectExpandedStatesOperatorID = new OperatorId();

    /// <summary>
    /// Public field that also backs the Categories property. Writing the field directly skips the
    /// "Categories" notification.
    /// </summary>
    public FxCategoriesCollection _Categories;

    StateModelCommand _SelectCategoryCommand;

    public IRichLibraryModel M_CompactLibrary = null;

    SelectionModel<uint> M_CompactLibrary_SelectionModel; // need to save this selection model so we can tell when it changes

    public IMediaLibraryModel M_EffectLib = null;
    SelectionModel<uint> M_EffectLib_SelectionModel; // need to save this selection model so we can tell when it changes

    /// <summary>
    /// Created by the factory in the constructor and exposed through M_PanZoomModel. The zoom
    /// commands change its PnZCal.ZoomFactor.
    /// </summary>
    IPanZoomModel _panZoomModel;
    /// <summary>
    /// Created on the first hover over a filter, transition or composition, with a 250 ms interval.
    /// OnHoverTimerUp stops it on its first tick, so each start gives at most one tick.
    /// </summary>
    DispatcherTimer _hoverTimer;

    /// <summary>
    /// The library whose hovered record the next timer tick acts on. OnHoverTimerUp clears it on
    /// every tick.
    /// </summary>
    IMediaLibraryModel _hoverLibrary;

    string _CurretEffectName;
    string _CurretEffectDescription;
    /// <summary>
    /// The last parameter passed to SelectCategoryCommandExecute. ResetEffectDescription looks it
    /// up to show the category's title and description.
    /// </summary>
    string _CurrentCategory = "";
    /// <summary>
    /// ResetEffectDescription reads each entry of FxCategoriesList and FxTransitionsList as an
    /// ArrayList whose item 0 is a category name and whose optional item 1 is a description.
    /// FxCategoriesMyEffectCompositions is read as one list, using item 0 as the name and item 3 as
    /// the description.
    /// </summary>
    public ArrayList FxTransitionsList;
    public ArrayList FxTransitionsAddon;
    public ArrayList FxCategoriesList;
    public ArrayList FxCategoriesAddon;
    public ArrayList FxCategoriesMyEffectCompositions;

    /// <summary>
    /// The state command for toggling the fx library
    /// </summary>
    StateModelCommand _ShowCompactLibraryCommand;

    /// <summary>
    /// Backing field for ShowingQuickEffects. That setter raises notifications only when the value
    /// really changes.
    /// </summary>
    bool _ShowingQuickEffects = false;
    StateModelCommand _QuickEffectsCommand;

    /// <summary>
    /// True while a hover preview has added an effect without committing it. OnHoverTimerUp and
    /// OnEffectLibMouseLeave cancel the simulation on the command sequence and reset the flag.
    /// </summary>
    protected bool _SimulatingAddEffect = false;

    /// <summary>
    /// Set to true by AddEffectImpl and AddEffectListImpl just before they call into the subclass.
    /// AddTransitionImpl does not set it, and nothing in this class resets it.
    /// </summary>
    protected bool _UserInvokedAddEffect = false;

    /// <summary>
    /// Runs on the UI thread through _OnDocumentChangedUIThread, and only for the document that is
    /// still bound. It runs before the CurrentDocument and IsDirty notifications are raised.
    /// </summary>
    protected abstract void OnDocumentChangedUIThread(IDocument Document, DocumentChangedEventArgs changedArgs);

    /// <summary>
    /// Called last in SetDocument with the bound clip, or with null when there is no document, no
    /// object, or the object is not an IBaseClip.
    /// </summary>
    public abstract void SetClip(IBaseClip clip);

    public abstract BitmapSource PreviewFrame
    {
      get;
    }

    /// <summary>
    /// Video or Audio. RebuildFxStackImpl, the m_effects lookups and UpdateCompactLibrary use it to
    /// keep only the effects that belong to this editor.
    /// </summary>
    public abstract SourceCategories EffectCategories
    {
      get;
    }

    /// <summary>
    /// bCommit false is a hover preview (see _SimulatingAddEffect), and true is a tap. presetid is
    /// the first SubIdPath element of a sub record, or 0.
    /// </summary>
    protected abstract void AddEffect(OperatorId effectId, int presetid, bool bCommit);

    /// <summary>
    /// Default ctor
    /// </summary>
    public MediaEditorSubEditorModel()
    {
      using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "MediaEditorSubEditorModel()"))
      {
        // Every later document event is marshalled to this dispatcher, so the thread that creates
        // the model decides where OnDocumentChangedUIThread runs.
        UiDispatcher = System.Windows.Threading.Dispatcher.CurrentDispatcher;

        // Stack items raise EditEffect with their index, and these handlers turn it into the
        // matching Selected*Idx. No such handler is attached for the property overrides stack.
        FxCorrections.EditEffect += new Action<int>(FxCorrections_EditEffect);
        FxSourceEffects.EditEffect += new Action<int>(FxSourceEffects_EditEffect);
        FxEffects.EditEffect += new Action<int>(FxEffects_EditEffect);

        _SelectCategoryCommand = new StateModelCommand(SelectCategoryCommandExecute, null, false);

        _FullscreenCommand = new StateModelCommand(FullScreenCommandExecute, null, false);

        // The effect library is set to list transitions and filters as 64-pixel effect thumbnails,
        // with playback and stored settings turned off. SetFXLibraryFilter later narrows the media
        // type mask to filters or transitions only.
        M_EffectLib = ClassTypeImplementingInterface.CreateInstance<IMediaLibraryModel>();
        if (M_EffectLib != null)
        {
          M_EffectLib.UseStoredSettings = false;
          M_EffectLib.GroupKey = BrowserSortKey.None;
          M_EffectLib.ItemDisplay = ItemDisplayStyle.EffectThumbnail;
          M_EffectLib.ItemDisplaySize = 64;
          M_EffectLib.IsItemPlayEnabled = false;

          M_EffectLib.CurrentViewFilter.MediaTypeMask = new AssetTypeSet(AssetDbHelper.GetTypeId("Transition"), AssetDbHelper.GetTypeId("Filter"));
          M_EffectLib.CurrentViewFilter.RequiredStatusFlags = DbRecordStatusFlags.Offline;
          AddNestedModel(M_EffectLib);
          // These three subscriptions are removed again in Shutdown. The tap handler commits an
          // add, and the property handler drives the hover preview.
          M_EffectLib.BrowserItemTapped += new EventHandler<BrowserItemTappedEventArgs>(EffectsLibrary_BrowserItemTapped);
          M_EffectLib.PropertyChanged += EffectsLibrary_PropertyChanged;
          M_EffectLib.BrowserItemExecute += new EventHandler<BrowserItemExecuteEventArgs>(EffectsLibrary_BrowserItemExecute);

          // The reference is kept so that Shutdown can unsubscribe from this exact object even if
          // the library's SelectionModel changes later.
          M_EffectLib_SelectionModel = M_EffectLib.SelectionModel;
          if (M_EffectLib_SelectionModel != null)
          {
            M_EffectLib_SelectionModel.PropertyChanged += new PropertyChangedEventHandler(EffectLibrary_SelectionModel_PropertyChanged);
          }

        }

        _panZoomModel = ClassTypeImplementingInterface.CreateInstance<IPanZoomModel>();
        AddNestedModel(_panZoomModel);

        _QuickEffectsCommand = new StateModelCommand(QuickEffectsCommandExecute, null, false);

        _ShowCompactLibraryCommand = new StateModelCommand(ShowCompactLibraryCommandExecute, null, false);
        _ZoomIncreaseCommand = new ModelCommand(ZoomIncreaseCommandExecute, null);
        _ZoomDecreaseCommand = new ModelCommand(ZoomDecreaseCommandExecute, null);

        M_EffectEditor = ClassTypeImplementingInterface.CreateInstance<IEffectModel>() as EffectModel;

        AddNestedModel((Model)M_EffectEditor);

        // Both editors share these handlers. A property change activates the edited effect in
        // m_effects, and applying a preset may swap in a property-preset command.
        M_EffectEditor.ChangingProperties += new System.EventHandler(M_EffectEditor_ChangingProperties);
        M_EffectEditor.EffectPresetApplying += new EventHandler<EffectPresetApplyingEventArgs>(M_EffectEditor_EffectPresetApplying);

        M_TransitionEditor = ClassTypeImplementingInterface.CreateInstance<ITransitionModel>() as TransitionModel;

        AddNestedModel((Model)M_TransitionEditor);

        M_TransitionEditor.ChangingProperties += new System.EventHandler(M_EffectEditor_ChangingProperties);
        M_TransitionEditor.EffectPresetApplying += new EventHandler<EffectPresetApplyingEventArgs>(M_EffectEditor_EffectPresetApplying);
      }
    }

    /// <summary>
    /// When a property-overrides entry is selected, replaces the command in the event args with a
    /// property-preset command for Source. Otherwise e.Command is left as the sender set it.
    /// Without a command registry the handler returns and changes nothing, and a null Source leaves
    /// SourceId unset.
    /// </summary>
    private void M_EffectEditor_EffectPresetApplying(object sender, EffectPresetApplyingEventArgs e)
    {
      if (SelectedPropertyOverridesIdx != -1) //a property overrides is selected
      {
        var cmdReg = PublicInterface.Get<ICommandRegistry>();
        if (cmdReg == null)
        {
          return;
        }

        var cmdPreset = cmdReg.CreateCommand<IAdjustmentsEffectPropertyPresetCommand>();

        if (Source != null)
        {
          cmdPreset.SourceId = Source.ObjectId;
        }

        e.Command = cmdPreset;
      }
    }

    /// <summary>
    /// DESCRIPTION: predicate for whether "Apply" button should be enabled
    /// </summary>
    public virtual bool IsDirty
    {
      get
      {
        // Compares against the version recorded after binding, so only edits made after
        // SetDocument count. It is false whenever no document is bound.
        return (null != _document) && _document.IsChangedFromVersion(_initialDocumentVersion);
      }
    }

    /// <summary>
    /// DESCRIPTION: commits user effect modifications
    /// </summary>
    /// <returns>true if there are no modifications and or modifications are committed</returns>
    public virtual bool SaveDocument()
    {
      // When there are changes, a non-empty _DBMainGuid, a document manager and a CurrentAsset,
      // the method returns SaveVariation's result at once and leaves _UndoChangesOnExit as it is.
      // In every other dirty case it only clears _UndoChangesOnExit, so CloseDocument will not
      // undo, and returns true. A clean document returns true with no action.
      if (this.IsDirty)
      {
        if (_DBMainGuid != Guid.Empty)
        {
          Guid VersionGuid = Guid.Empty;
          IDocumentManager docMgr = PublicInterface.Get<IDocumentManager>();
          if (docMgr != null && CurrentAsset != null)
          {
            return docMgr.SaveVariation(_document.DocumentId, CurrentAsset.Record.Guid, out VersionGuid);
          }
        }
        _UndoChangesOnExit = false;
      }
      return true;
    }

    /// <summary>
    /// DESCRIPTION: commits user effect modifications
    /// </summary>
    /// <returns>true if there are no modifications and or modifications are committed</returns>
    public virtual bool SaveDocumentVariation()
    {
      // Tries the asset record first: with a CurrentAsset, the method saves a new variation of
      // that record. Otherwise, with a Source, it saves a variation of that embedded object. With
      // neither, or with no document manager, it returns false. The new version Guid is discarded.
      IDocumentManager docMgr = PublicInterface.Get<IDocumentManager>();
      if (docMgr == null)
      {
        return false;
      }

      Guid VersionGuid = Guid.Empty;
      if (null != CurrentAsset)
      {
        bool ret = docMgr.SaveNewVariation(_document.DocumentId, CurrentAsset.Record.Guid, out VersionGuid);

        return ret;
      }

      if (Source != null)
      {
        bool ret = docMgr.SaveNewVariationOfEmbeddedObject(_document.DocumentId, Source.ObjectId, out VersionGuid);
        return ret;
      }

      return false;
    }

    /// <summary>
    /// DESCRIPTION: sets up event handlers
    /// </summary>
    /// <param name="info">Model container</param>
    public override void Initialize(MVCInfo info)
    {
      // The base runs first. The subscription then lets Caption follow renames of CurrentAsset's
      // record made elsewhere.
      base.Initialize(info);

      _assetDbQuery = PublicInterface.Get<IAssetDbQuery>();
      if (_assetDbQuery != null)
      {
        _assetDbQuery.AssetDbChanged += new EventHandler<AssetDbChangedEventArgs>(OnAssetDbChanged);
      }
    }

    /// <summary>
    /// Disposes of event handlers
    /// </summary>
    /// <returns>true if no problem detected</returns>
    public override bool Shutdown()
    {
      // Undoes the subscriptions made in the constructor and Initialize, then releases the
      // document. It reports true whatever the base returned.
      base.Shutdown();

      if (_assetDbQuery != null)
      {
        // Removing a newly created delegate works because delegates compare equal by target and
        // method.
        _assetDbQuery.AssetDbChanged -= new EventHandler<AssetDbChangedEventArgs>(OnAssetDbChanged);
      }
      _assetDbQuery = null;

      if (M_EffectLib_SelectionModel != null)
      {
        M_EffectLib_SelectionModel.PropertyChanged -= new PropertyChangedEventHandler(EffectLibrary_SelectionModel_PropertyChanged);
        M_EffectLib_SelectionModel = null;
      }

      M_EffectLib.BrowserItemTapped -= new EventHandler<BrowserItemTappedEventArgs>(EffectsLibrary_BrowserItemTapped);
      M_EffectLib.PropertyChanged -= EffectsLibrary_PropertyChanged;
      M_EffectLib.BrowserItemExecute -= new EventHandler<BrowserItemExecuteEventArgs>(EffectsLibrary_BrowserItemExecute);

      // The compact-library handlers are removed here even though this class never adds them.
      // Removing a handler that was never added has no effect.
      if (M_CompactLibrary_SelectionModel != null)
      {
        M_CompactLibrary_SelectionModel.PropertyChanged -= new PropertyChangedEventHandler(EffectLibrary_SelectionModel_PropertyChanged);
        M_CompactLibrary_SelectionModel = null;
      }
      if (M_CompactLibrary != null)
      {
        M_CompactLibrary.LibraryModel.BrowserItemTapped -= new EventHandler<BrowserItemTappedEventArgs>(EffectsLibrary_BrowserItemTapped);
        M_CompactLibrary.LibraryModel.PropertyChanged -= EffectsLibrary_PropertyChanged;
        M_CompactLibrary.LibraryModel.BrowserItemExecute -= new EventHandler<BrowserItemExecuteEventArgs>(EffectsLibrary_BrowserItemExecute);
      }

      // Runs last, so an unsaved borrowed document is undone, or an owned one closed, only after
      // all listeners are detached.
      CloseDocument();
      return true;
    }

    /// <summary>
    /// Provides access to correction effects associated with the source.
    /// </summary>
    public virtual IEffectCollection Corrections { get { return m_effects.Corrections; } }
    /// <summary>
    /// Provides access to property overrides effects associated with the source.
    /// </summary>
    public virtual IEffectCollection PropertyOverrides { get { return m_effects.PropertyOverrides; } }
    /// <summary>
    /// Provides access to source effects associated with the source.
    /// </summary>
    public IEffectCollection SourceEffects { get { return m_effects.SourceEffects; } }
    /// <summary>
    /// Provides access to effects associated with the source.
    /// </summary>
    public IEffectCollection Effects { get { return m_effects.Effects; } }
    /// <summary>
    /// Indicates wether panzoom editor is available for this editor
    /// </summary>
    public virtual bool EnablePanZoom
    {
      get { return true; }
    }

    public StateModelCommand FullscreenCommand
    {
      get
      {
        return _FullscreenCommand;
      }
    }

    /// <summary>
    /// The base only flips State. Subclasses that override this can react to the toggle.
    /// </summary>
    protected virtual void FullScreenCommandExecute(object Parameter)
    {
      FullscreenCommand.State = !FullscreenCommand.State;
    }

    /// <summary>
    /// The step for each zoom click, and also the snapping radius used in SetZoomFactor.
    /// </summary>
    private readonly double ZoomClickIncrement = 0.25;

    public System.Windows.Input.ICommand ZoomIncreaseCommand
    {
      get { return _ZoomIncreaseCommand; }
    }

    private void ZoomIncreaseCommandExecute(object Parameter)
    {
      if (null != M_PanZoomModel && null != M_PanZoomModel.PnZCal)
      {

        // Example: from 1.5 the new value is 1.75. From 0.8 it is 1.05, which SetZoomFactor then
        // snaps to 1.0.
        double newzoom = M_PanZoomModel.PnZCal.ZoomFactor + ZoomClickIncrement;
        this.SetZoomFactor(newzoom);
      }
    }

    public System.Windows.Input.ICommand ZoomDecreaseCommand
    {
      get { return _ZoomDecreaseCommand; }
    }

    private void ZoomDecreaseCommandExecute(object Parameter)
    {
      if ((null != this.M_PanZoomModel) && (null != this.M_PanZoomModel.PnZCal))
      {
        // Example: from 1.2 the new value is 0.95, which SetZoomFactor snaps to 1.0 because |0.95
        // - 1.0| = 0.05 < 0.25.
        double newzoom = this.M_PanZoomModel.PnZCal.ZoomFactor - ZoomClickIncrement;
        this.SetZoomFactor(newzoom);
      }
    }

    /// <summary>
    /// Sets the zoom factor, but snaps to 1.0 when it gets close.
    /// </summary>
    /// <param name="newzoom">New zoom factor.</param>
    private void SetZoomFactor(double newzoom)
    {
      // The snap test is strict. 1.2 becomes 1.0 (difference 0.2), but 1.25 and 0.75 are kept
      // because their difference of 0.25 is not below the step. Nothing happens without a pan-zoom
      // model and its PnZCal.
      if ((null != this.M_PanZoomModel) && (null != this.M_PanZoomModel.PnZCal))
      {
        // Snap it to x1 if it's close.
        if (Math.Abs(newzoom - 1.0) < ZoomClickIncrement)
        {
          newzoom = 1.0;
        }
        this.M_PanZoomModel.PnZCal.ZoomFactor = newzoom;
      }
    }
    /// <summary>
    /// Command for rotating ccw, default implementation returns null
    /// </summary>
    public virtual StateModelCommand RotateLeftCommand
    {
      get
      {
        return null;
      }
    }
    /// <summary>
    /// Command for rotating cw, default implementation returns null
    /// </summary>
    public virtual StateModelCommand RotateRightCommand
    {
      get
      {
        return null;
      }
    }
    /// <summary>
    /// Sets Command Sequence object, to be used for execution of modifications
    /// </summary>
    public ICommandSequence CommandSequence
    {
      set
      {
        // Detaches from the old sequence before attaching to the new one, so each assignment
        // leaves one OnCommandExecuted subscription. Null is accepted and only detaches. The same
        // sequence goes to m_effects, and IsDirty is re-raised because commands now run through a
        // different sequence.
        if (null != _CommandSequence)
        {
          _CommandSequence.CommandExecuted -= OnCommandExecuted;
        }
        _CommandSequence = value;
        if (CommandSequence != null)
        {
          CommandSequence.CommandExecuted += OnCommandExecuted;
        }
        m_effects._CommandSequence = value;
        OnPropertyChanged("IsDirty");
      }
      get
      {
        return _CommandSequence;
      }
    }

    private void OnAssetDbChanged(object sender, AssetDbChangedEventArgs e)
    {
      // Only RecordChanged events whose id list contains the current asset's record id cause a
      // Caption notification. Other actions, empty lists, or a missing asset or record are
      // ignored.
      if (CurrentAsset == null || CurrentAsset.Record == null || e.RecordIds.Count == 0
                || e.Action != AssetDbChangedAction.RecordChanged)
      {
        return;
      }

      if (!e.RecordIds.Contains(CurrentAsset.Record.Id))
      {
        return;
      }

      OnPropertyChanged("Caption");
    }

    /// <summary>
    /// Gets the asset db object
    /// </summary>
    public IDbObject CurrentAsset
    {
      get
      {
        return _dbObject;
      }
    }

    /// <summary>
    /// Sets an iDbObject as current asset. The corresponding document is loaded too
    /// </summary>
    /// <param name="dbObject">asset db object</param>
    public virtual void SetAsset(IDbObject dbObject)
    {
      // Null is ignored. The asset is first shown in an AssetInspectorModel if FindModel returns
      // one, and then the record's Guid is opened as a document. If OpenDocument returns
      // uint.MaxValue, the current binding and _dbObject stay as they were.
      if (dbObject == null)
      {
        return;
      }
      AssetInspectorModel ainsp = (AssetInspectorModel)base.FindModel(typeof(AssetInspectorModel), false);
      if (ainsp != null)
      {
        List<object> l = new List<object>();
        l.Add(dbObject);
        ainsp.Assets = l;
      }
      IDocumentManager docmgr = PublicInterface.Get<IDocumentManager>();
      if (docmgr != null)
      {
        Guid versionId = dbObject.Record.Guid;
        uint docId = docmgr.OpenDocument(versionId, false);
        if (docId != uint.MaxValue)
        {
          IDocument doc = docmgr.GetDocument(docId);
          if (doc != null)
          {
            // The true flag marks the document as owned, so CloseDocument will close it and will
            // not undo it.
            SetDocument(doc, null, true);
          }
          // Assigned after SetDocument because SetDocument's own CloseDocument call clears
          // _dbObject when a document was bound. Setting it earlier would be wiped.
          _dbObject = dbObject;
        }
      }
      OnPropertyChanged("Caption");
    }

    /// <summary>
    /// Establishes document in the following way:
    /// Identifies the asset via GUID and optional sub-path which should to be loaded from database rather than Inspector panel
    /// </summary>
    /// <param name="DBMainGuid">GUID (top-level GUID of the document asset?)</param>
    /// <param name="DBSubPath">sub-path (alert: ignored!)</param>
    public void SetAssetID(Guid DBMainGuid, int[] DBSubPath)
    {
      // Only stores the values. SaveDocument reads _DBMainGuid.
      _DBMainGuid = DBMainGuid;
      _DBSubPath = DBSubPath;
    }

    /// <summary>
    /// Dispatcher for UI actions, etc.
    /// </summary>
    public System.Windows.Threading.Dispatcher UiDispatcher
    {
      set
      {
        _uiDispatcher = value;
      }
    }

    /// <summary>
    /// Event handler for the event of document change. Calls method to reflect the change in the user interface
    /// </summary>
    /// <param name="sender">event sender</param>
    /// <param name="e">argument for the event</param>
    void OnDocumentChanged(object sender, DocumentChangedEventArgs e)
    {
      // May be raised on any thread. The event is re-posted at Send, the highest dispatcher
      // priority, and is dropped when it comes from another document or no dispatcher is set.
      IDocument doc = sender as IDocument;

      if ((_document != null && _document == doc) && (_uiDispatcher != null))
      {
        _uiDispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new OnDocumentChangedDelegate(_OnDocumentChangedUIThread), doc, e);
      }
    }
    protected delegate void OnDocumentChangedDelegate(IDocument Document, DocumentChangedEventArgs changedArgs);

    /// <summary>
    /// Checks the binding again, because the document may have been closed or replaced between
    /// posting and running. Any change sets _UndoChangesOnExit, so a borrowed document is undone on
    /// close unless SaveDocument clears the flag. IsDirty is raised only when objects actually
    /// changed.
    /// </summary>
    void _OnDocumentChangedUIThread(IDocument Document, DocumentChangedEventArgs changedArgs)
    {
      if (_document != null && _document == Document)
      {
        OnDocumentChangedUIThread(Document, changedArgs);
        OnPropertyChanged("CurrentDocument");
        _UndoChangesOnExit = true;

        if (changedArgs.ChangedObjectIds.Count > 0)
        {
          OnPropertyChanged("IsDirty");
        }
      }
    }

    //////////////////////////////////////////////////////////////////
    // document related functions

    /// <summary>
    /// ShutdownEvent handler for dissociation from the document, and closing it under certain circumstances
    /// </summary>
    protected virtual void CloseDocument()
    {
      // Unhooks Changed and clears _document before closing or undoing. Events that are already
      // queued then fail the _document check, and UndoAll raises no handler here. Owned documents
      // are closed without undo, and borrowed ones get UndoAll only if a change was seen. With no
      // document bound, the method does nothing, not even clearing _dbObject.
      if (_document != null)
      {
        _document.Changed -= new EventHandler<DocumentChangedEventArgs>(OnDocumentChanged);
        IDocument tmp = _document;
        _document = null;
        _initialDocumentVersion = uint.MaxValue;

        if (_bCloseDocumentOnExit)
        {
          IDocumentManager docmgr = PublicInterface.Get<IDocumentManager>();
          if (docmgr != null)
          {
            docmgr.CloseDocument(tmp.DocumentId);
          }
        }
        else if (_UndoChangesOnExit)
        {
          // Calls the command sequence directly, so it must still be set when a changed borrowed
          // document is released.
          this.CommandSequence.UndoAll();
        }
        _UndoChangesOnExit = false;
        _dbObject = null;
      }
    }

    /// <summary>
    /// Associates with the document, and depending upon this establishes corresponding asset
    /// </summary>
    /// <param name="doc">configured document</param>
    /// <param name="objectID">object identified by GUID</param>
    /// <param name="closeDocumentOnExit">flag whether the document should be closed</param>
    public virtual void SetDocument(IDocument doc, ID objectID, bool bCloseDocumentOnExit)
    {
      // Releases the previous binding first, which may undo or close it. A null objectID selects
      // the document root. Only when that object is an IBaseClip is the document refreshed, hooked
      // and corrected and its version recorded. Otherwise _document is still kept but has no
      // Changed subscription, and SetClip receives null.
      CloseDocument();
      _bCloseDocumentOnExit = bCloseDocumentOnExit;
      _document = doc;
      _initialDocumentVersion = uint.MaxValue;

      IBaseClip iclip = null;
      if (null != _document)
      {
        IObjectSnapshot obj = _document.GetObject((objectID == null) ? _document.RootObjectId : objectID);
        if (null != obj)
        {
          iclip = obj.As<IBaseClip>();
          if (null != iclip)
          {
            _document.Refresh();
            _document.Changed += OnDocumentChanged;
            // Runs before the version is recorded, so the default corrections count as the
            // starting state, not as user changes.
            this.ApplyStaticCorrections(iclip);
            _initialDocumentVersion = _document.DocumentVersion;
          }
        }
      }
      this.SetClip(iclip);
    }

    /// <summary>
    /// Event handler for the command sequence's event
    /// </summary>
    /// <param name="sender">Sender of this event</param>
    /// <param name="e">the event argument</param>
    protected void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
    {
      // Only successful commands update LastCommandType. A failed command leaves the last recorded
      // type in place.
      ICommandInfo cmdInfo = e.CustomCommandInfo;
      if (!e.ExecutionSuccess)
      {
        return;
      }

      LastCommandType = cmdInfo.CommandType;
    }

    /// <summary>
    /// Handles execution of associated commands. Always execution calls executer in an async manner
    /// </summary>
    /// <param name="cmd">command to be executed (ICommand)</param>
    /// <returns>false in a case that attempt to execute the command has failed, otherwise true</returns>
    protected bool DoCommandExecute(Braveren.AppFramework.ICommand cmd)
    {
      // Passes false, so this overload runs the command synchronously and returns Execute's
      // result.
      return DoCommandExecute(cmd, false);
    }
    /// <summary>
    /// Handles execution of associated commands. Enables async or sync mode of the execution
    /// </summary>
    /// <param name="cmd">command to be executed (ICommand)</param>
    /// <param name="bAsync">async / sync parameter (true/false)</param>
    /// <returns>false in a case that attempt to execute the command has failed, otherwise true</returns>
    protected bool DoCommandExecute(Braveren.AppFramework.ICommand cmd, bool bAsync)
    {
      if (bAsync)
      {
        // No completion callback is given, so the outcome of an asynchronous run never reaches
        // this caller.
        CommandSequence.ExecuteAsync(cmd, null, null);
        return true;                                      // optimistic scenario...
      }

      return CommandSequence.Execute(cmd);
    }

    //////////////////////////////////////////////////////////////////
    // operator/plug-in selection

    /// <summary>
    /// Apply static corrections available on the default Effect client project duing the initialization of its custom editor 
    /// </summary>
    /// <param name="clip">clip (iClip) on which the corrections should be applied</param>
    public void ApplyStaticCorrections(IBaseClip clip)
    {
      // Only clips that expose ISource get corrections. The default-corrections command runs
      // synchronously through the command sequence, which makes it part of the undo history, and
      // its result is ignored. A missing registry or command skips the step.
      ISource source = clip.As<ISource>();
      if (null != source)
      {
        var cmdReg = PublicInterface.Get<Braveren.AppFramework.ICommandRegistry>();
        if (null == cmdReg)
        {
          return;
        }
        var addCorrCmd = cmdReg.CreateCommand<IAddDefaultCorrectionsCommand>();
        if (null != addCorrCmd)
        {
          addCorrCmd.SourceId = source.ObjectId;
          DoCommandExecute(addCorrCmd);
        }
      }
    }

    /// <summary>
    /// Sets inital clip's position
    /// </summary>
    /// <param name="pos">inital clip position in time (MTime)</param>
    public virtual void SetInitialViewPos(MTime pos)
    {
      // Only stores the position. This class does not read it again.
      _InitialViewPos = pos;
    }

    /// <summary>
    /// VSetParentTrack
    /// </summary>
    /// <param name="track">VideoTrack parameter</param>
    public virtual void SetParentTrack(ITrack track)
    {
      // Keeps m_effects on the same track, so effect lookups and stack items refer to the clip's
      // current track.
      _ParentTrack = track;
      m_effects._ParentTrack = track;
    }
    public ITrack GetParentTrack()
    {
      return _ParentTrack;
    }

    public virtual void SetParentSequence(ISequence Sequence)
    {
      _ParentSequence = Sequence;
      m_effects._ParentSequence = Sequence;
    }

    public ISequence GetParentSequence()
    {
      return _ParentSequence;
    }


    /// <summary>
    /// By clicking on Asset's name this allows to edit it, then it fires an event related to mods through DB Objects
    /// </summary>
    /// <param name="DBMSG">keyValue is obtained from the message (string)</param>
    public string DBCaption
    {
      // Writes DisplayName and then commits the record through the command sequence so the rename
      // can be undone. Unlike the Caption setter, it does not skip a value equal to the current
      // one, and it raises DBCaption instead of Caption.
      set
      {
        if (null != CurrentAsset && null != CurrentAsset.Record)
        {
          // Setting the Record.DisplayName is not enough, well we could have set the Record.Name as well, but we also have to commit the change
          // to AMA -> this is done by sending a commit command.
          CurrentAsset.Record.DisplayName = value;

          ICommandRegistry cmdRegistry = PublicInterface.Get<ICommandRegistry>();
          IAssetDbCommitRecordCmd commitRecordCmd = cmdRegistry.CreateCommand<IAssetDbCommitRecordCmd>();
          commitRecordCmd.Record = CurrentAsset.Record;

          // We need to put this into the command sequence since we want to have Undo here too
          this.CommandSequence.Execute(commitRecordCmd);

          // Clip name changed so update property
          OnPropertyChanged("DBCaption");
        }
      }

      get
      {
        // Empty when there is no asset or the asset has no record.
        if (null != CurrentAsset && null != CurrentAsset.Record)
        {
          return CurrentAsset.Record.DisplayName;
        }
        else
        {
          return string.Empty;
        }
      }
    }


    public string Caption
    {
      get
      {
        // Empty when no asset is set. Otherwise it returns the record's display name.
        if (CurrentAsset == null)
        {
          return string.Empty;
        }

        return CurrentAsset.Record.DisplayName;
      }
      set
      {
        if (CurrentAsset == null)
        {
          return;
        }

        // An unchanged name returns early, so no commit command, and no undo step, is created.
        if (CurrentAsset.Record.DisplayName == value)
        {
          return;
        }

        // Setting the Record.DisplayName is not enough, well we could have set the Record.Name as well, but we also have to commit the change
        // to AMA -> this is done by sending a commit command.

        CurrentAsset.Record.DisplayName = value;

        ICommandRegistry cmdRegistry = PublicInterface.Get<ICommandRegistry>();
        IAssetDbCommitRecordCmd commitRecordCmd = cmdRegistry.CreateCommand<IAssetDbCommitRecordCmd>();
        commitRecordCmd.Record = CurrentAsset.Record;

        // We need to put this into the command sequence since we want to have Undo here too
        CommandSequence.Execute(commitRecordCmd);

        // Clip name changed so update property
        OnPropertyChanged("Caption");
      }
    }

    /// <summary>
    /// EditEffect and EditTransition copy this value into the editors' Duration. The base value is
    /// zero length.
    /// </summary>
    public virtual MTime Duration
    {
      get
      {
        // Inherited editors should just override this and return the correct value from their properly.
        return new MTime(0.0);
      }
    }

    /// <summary>
    /// Attribute which provides access to the editor source
    /// </summary>
    public ISource Source
    {
      get
      {
        return __iSource;
      }
      protected set
      {
        // Besides storing the value, the setter sets m_effects._Source and recomputes ThumbSource.
        // ThumbSource becomes null, and then the video media object's IImageSource when the source
        // is IMediaExtern and has a video object. Audio-only sources end up with a null
        // ThumbSource.
        __iSource = value;
        m_effects._Source = value;

        ThumbSource = null;
        if (null != __iSource)
        {
          IMediaExtern ext = Source.As<IMediaExtern>();
          if (null != ext)
          {
            IMediaObject mo = ext.GetMediaObject(SourceCategories.Video);
            if (null != mo)
            {
              ThumbSource = mo.As<IImageSource>();
            }
          }
        }
      }
    }

    protected IImageSource ThumbSource
    {
      get;
      set;
    }

    /// <summary>
    /// Attribute which provides access from the custom editor to the shared Effect editor
    /// </summary>
    public IEffectModel EffectEditor
    {
      get { return M_EffectEditor; }
    }

    /// <summary>
    /// Attribute which provides access from the custom editor to the shared Transition editor
    /// </summary>
    public ITransitionModel TransitionEditor
    {
      get { return M_TransitionEditor; }
    }

    public bool IsEditingTransition
    {
      get
      {
        // Requires a loaded transition, transition mode in the parent editor, and an effect editor
        // whose effect is not one of the corrections.
        return null != TransitionEditor &&
            null != TransitionEditor.TheTransition
            && IsTransitionInOrOutMode
            && m_effects.GetIndex_Correction(EffectCategories, EffectEditor.TheEffect) < 0
            ;
      }
    }
    /// <summary>
    /// Checker if a selected effect is a real effect
    /// </summary>
    public bool IsEditingEffect
    {
      get
      {
        // True for any loaded effect that is not a correction, so property overrides, source
        // effects and effects all count.
        return null != EffectEditor &&
            null != EffectEditor.TheEffect &&
            m_effects.GetIndex_Correction(EffectCategories, EffectEditor.TheEffect) < 0
            ;
      }
    }

    /// <summary>
    /// Checker if a selected effect is a correction or property overrides
    /// </summary>
    public bool IsEditingCorrection
    {
      get
      {
        // The loaded effect must be a correction or a property override and must have at least one
        // entry in the editor's TheBag.
        return null != EffectEditor &&
            null != EffectEditor.TheEffect &&
            (m_effects.GetIndex_Correction(EffectCategories, EffectEditor.TheEffect) >= 0 || m_effects.GetIndex_PropertyOverrides(EffectCategories, EffectEditor.TheEffect) >= 0) &&
            EffectEditor.TheBag.Count > 0
            ;
      }
    }

    public IPixieHelper IsFeatureEnabled
    {
      get
      {
        // The service is fetched on first use and cached. If the lookup returns null, it is
        // retried on the next read because ?? then assigns null again.
        return _isFeatureEnabled ?? (_isFeatureEnabled = PublicInterface.Get<IPixieHelper>());
      }
    }

    public virtual bool IsTransitionInMode
    {
      // The mode itself lives in the parent MediaEditorModel, and without that parent the getter
      // returns false. The setter does not store value: assigning acts only as a refresh trigger
      // for the new mode.
      protected get
      {
        if (null == ParentModel || !(ParentModel is MediaEditorModel))
        {
          return false;
        }

        return (ParentModel as MediaEditorModel).IsTransitionsInMode;
      }
      set
      {
        // Order matters. The stacks and editor are rebuilt first, then categories, then the
        // description for the new mode, then the library filter is cleared, and finally the
        // subclass filter is applied.
        this.RefreshEffects();
        this.RebuildFxCategories();
        this.ResetEffectDescription();
        this.SetFXLibraryFilter(null);
        this.SetEffectLibFilter();

        OnPropertyChanged("IsTransitionsInMode");
        OnPropertyChanged("IsTransitionInOrOutMode");
      }
    }

    public virtual bool IsTransitionOutMode
    {
      protected get
      {
        if (null == ParentModel || !(ParentModel is MediaEditorModel))
        {
          return false;
        }

        return (ParentModel as MediaEditorModel).IsTransitionsOutMode;
      }
      set
      {
        this.RefreshEffects();
        this.RebuildFxCategories();
        this.ResetEffectDescription();
        this.SetFXLibraryFilter(null);
        this.SetEffectLibFilter();

        OnPropertyChanged("IsTransitionOutMode");
        OnPropertyChanged("IsTransitionInOrOutMode");
      }
    }

    public virtual bool IsTransitionInOrOutMode
    {
      get
      {
        if (null == ParentModel || !(ParentModel is MediaEditorModel))
        {
          return false;
        }

        return (ParentModel as MediaEditorModel).IsTransitionInOrOutMode;
      }
    }

    public virtual bool HasFadeIn
    {
      get
      {
        return false;
      }
    }

    public virtual bool HasFadeOut
    {
      get
      {
        return false;
      }
    }

    public virtual bool ShowTransitionProperty
    {
      get
      {
        // For example, with the parent in transition-in mode and a subclass whose HasFadeIn is
        // true, the property is shown. In effect editor mode it is false.
        return (IsTransitionInMode && HasFadeIn) || (IsTransitionOutMode && HasFadeOut);
      }
    }

    public virtual bool IsEffectEditorMode
    {
      protected get
      {
        if (null == ParentModel || !(ParentModel is MediaEditorModel))
        {
          return false;
        }

        return (ParentModel as MediaEditorModel).IsEffectEditorMode;
      }
      set
      {
        this.RefreshEffects();
        this.RebuildFxCategories();
        this.ResetEffectDescription();
        this.SetFXLibraryFilter(null);
        this.SetEffectLibFilter();

        OnPropertyChanged("IsEffectEditorMode");
      }
    }

    /// <summary>
    /// Whenever either editor is about to change properties, the effect loaded in the effect editor
    /// is activated through Activate_AnyEffect. Nothing happens while no effect is loaded.
    /// </summary>
    private void M_EffectEditor_ChangingProperties(object sender, System.EventArgs e)
    {
      if (null != M_EffectEditor.TheEffect)
      {
        m_effects.Activate_AnyEffect(EffectCategories, M_EffectEditor.TheEffect, true, true);
      }
    }

    protected void StoreCurrentEffectExpandedState()
    {
      // Clears any pending state first, so that a later restore with nothing saved does nothing.
      // States are captured only while both an effect and its property are loaded.
      _PendingEffectExpandedStatesOperatorID = new OperatorId();
      _PendingEffectExpandedStates = null;

      if (EffectEditor.TheEffect != null && EffectEditor.TheEffectProperty != null)
      {
        _PendingEffectExpandedStatesOperatorID = EffectEditor.TheEffectProperty.ID;
        _PendingEffectExpandedStates = EffectEditor.GetExpandedStates();
      }
    }

    protected void RetoreCurrentEffectExpandedState()
    {
      // The states are applied only when the same operator id is loaded again. Once any effect is
      // loaded, they are dropped either way, so they apply at most once.
      if (_PendingEffectExpandedStates != null && EffectEditor.TheEffect != null && EffectEditor.TheEffectProperty != null)
      {
        if (EffectEditor.TheEffectProperty.ID == _PendingEffectExpandedStatesOperatorID)
        {
          EffectEditor.SetExpandedStates(_PendingEffectExpandedStates);
        }

        _PendingEffectExpandedStates = null;
      }
    }

    /// <summary>
    /// Effect editing
    /// </summary>
    /// <param name="effect">effect to be edited</param>
    public virtual void EditEffect(IEffect effect)
    {
      // First aligns the selection indices with the collection the effect came from. Corrections
      // are tested first, then property overrides, source effects and effects, and the first match
      // wins. A match in effects changes only SelectedEffectIdx, and a null effect changes no
      // index.
      if (null != EffectEditor)
      {
        if (effect != null)
        {
          if (m_effects.GetIndex_Correction(EffectCategories, effect) >= 0)
          {
            _SelectedSourceEffectIdx = -1;
            _SelectedPropertyOverridesIdx = -1;
            // The stored value comes from GetCategoryIndex_*, which may differ from the GetIndex_*
            // position tested above. The backing fields are written directly, so no setter reruns
            // RebuildEffectEditor.
            _SelectedCorrectionIdx = m_effects.GetCategoryIndex_Correction(EffectCategories, effect);
          }
          else if (m_effects.GetIndex_PropertyOverrides(EffectCategories, effect) >= 0)
          {
            _SelectedSourceEffectIdx = -1;
            _SelectedCorrectionIdx = -1;
            _SelectedPropertyOverridesIdx = m_effects.GetCategoryIndex_PropertyOverrides(EffectCategories, effect);
          }
          else if (m_effects.GetIndex_SourceEffect(EffectCategories, effect) >= 0)
          {
            _SelectedCorrectionIdx = -1;
            _SelectedPropertyOverridesIdx = -1;
            _SelectedSourceEffectIdx = m_effects.GetCategoryIndex_SourceEffect(EffectCategories, effect);
          }
          else if (m_effects.GetIndex_Effect(EffectCategories, effect) >= 0)
          {
            _SelectedEffectIdx = m_effects.GetCategoryIndex_Effect(EffectCategories, effect);
          }
        }
        // Frame length and stereoscopic type come first from the source's video info at time zero.
        // Sequence info then overrides the frame length, and overrides the stereoscopic type only
        // in effect editor mode. Example: a clip with frame length 1/25 s in a sequence of 1/30 s
        // gives the editor 1/30 s.
        ConditionEnvironment env = new ConditionEnvironment();

        MTime? FrameLength = null;

        IResolution resSrc = null;
        if (null != Source)
        {
          resSrc = Source.As<IResolution>();
        }

        VideoSourceInfo vsi;
        if (null != resSrc && resSrc.GetVideoSourceInfo(MTime.Zero, out vsi))
        {
          FrameLength = vsi.VideoFormat.FrameLength;
          if (vsi.VideoFormat.StereoscopicType.HasValue)
          {
            env.Stereoscopic = vsi.VideoFormat.StereoscopicType.Value;
          }
        }

        if (null != _ParentSequence)
        {
          resSrc = _ParentSequence.As<IResolution>();
          VideoSourceInfo vsiSeq;
          if (null != resSrc && resSrc.GetVideoSourceInfo(MTime.Zero, out vsiSeq))
          {
            FrameLength = vsiSeq.VideoFormat.FrameLength;
            if (IsEffectEditorMode && vsiSeq.VideoFormat.StereoscopicType.HasValue)
            {
              env.Stereoscopic = vsiSeq.VideoFormat.StereoscopicType.Value;
            }
          }
        }

        // Keyframes per parameter are allowed only in effect editor mode. In correction work the
        // editor gets no keyframes.
        EffectEditor.AllowKeyframes = IsEffectEditorMode ? EffectModelKeyframeMode.PerParameter : EffectModelKeyframeMode.None;
        EffectEditor.ExtendedParameters = true;
        EffectEditor.Duration = this.Duration;
        // When neither the source nor the sequence reports video info, the editor keeps whatever
        // FrameLength it already had.
        if (null != FrameLength && FrameLength.HasValue)
        {
          EffectEditor.FrameLength = FrameLength.Value;
        }

        EffectEditor.Environment = env;
        EffectEditor.TheEffect = effect;

        // Links the loaded effect to its stack item, and then re-applies any expanded states saved
        // for this same operator.
        RefreshEffectEditor();
        RetoreCurrentEffectExpandedState();

        OnPropertyChanged("IsEditingEffect");
        OnPropertyChanged("IsEditingCorrection");
        OnPropertyChanged("IsEditedCorrectionActive");

        OnPropertyChanged("SelectedCorrectionIdx");
        OnPropertyChanged("SelectedSourceEffectIdx");
        OnPropertyChanged("SelectedEffectIdx");

        // Opening a correction closes the quick-effects panel.
        if (IsEditingCorrection)
          ShowingQuickEffects = false;
      }
    }

    /// <summary>
    /// Transition editing
    /// </summary>
    /// <param name="transition">transition to be edited</param>
    public virtual void EditTransition(ITransition transition)
    {
      // Works like EditEffect's context setup, but keyframes and the sequence's stereoscopic type
      // depend on transition mode. The selection indices are never changed here.
      if (null != TransitionEditor)
      {
        ConditionEnvironment env = new ConditionEnvironment();

        MTime? FrameLength = null;

        IResolution resSrc = null;
        if (null != Source)
        {
          resSrc = Source.As<IResolution>();
        }

        VideoSourceInfo vsi;
        if (null != resSrc && resSrc.GetVideoSourceInfo(MTime.Zero, out vsi))
        {
          FrameLength = vsi.VideoFormat.FrameLength;
          if (vsi.VideoFormat.StereoscopicType.HasValue)
          {
            env.Stereoscopic = vsi.VideoFormat.StereoscopicType.Value;
          }
        }

        if (null != _ParentSequence)
        {
          resSrc = _ParentSequence.As<IResolution>();
          VideoSourceInfo vsiSeq;
          if (null != resSrc && resSrc.GetVideoSourceInfo(MTime.Zero, out vsiSeq))
          {
            FrameLength = vsiSeq.VideoFormat.FrameLength;
            if (IsTransitionInOrOutMode && vsiSeq.VideoFormat.StereoscopicType.HasValue)
            {
              env.Stereoscopic = vsiSeq.VideoFormat.StereoscopicType.Value;
            }
          }
        }

        TransitionEditor.AllowKeyframes = IsTransitionInOrOutMode ? EffectModelKeyframeMode.PerParameter : EffectModelKeyframeMode.None;
        TransitionEditor.ExtendedParameters = true;
        TransitionEditor.Duration = this.Duration;
        if (null != FrameLength && FrameLength.HasValue)
        {
          TransitionEditor.FrameLength = FrameLength.Value;
        }

        TransitionEditor.Environment = env;
        TransitionEditor.TheTransition = transition;

        RefreshEffectEditor();
        RetoreCurrentEffectExpandedState();

        OnPropertyChanged("IsEditingEffect");
        OnPropertyChanged("IsEditingCorrection");

        OnPropertyChanged("SelectedEffectIdx");

        if (IsEditingCorrection)
        { ShowingQuickEffects = false; }
      }
    }

    public bool IsEditedCorrectionActive
    {
      get
      {
        // Corrections are checked first, then property overrides, where -1 means not present. Any
        // other effect reads as false.
        bool pr = (m_effects.GetIndex_Correction(EffectCategories, EffectEditor.TheEffect) != -1);
        if (pr)
        { return m_effects.IsActive_Correction(EffectCategories, EffectEditor.TheEffect); }
        else
        {
          pr = (m_effects.GetIndex_PropertyOverrides(EffectCategories, EffectEditor.TheEffect) != -1);
          if (pr)
          { return m_effects.IsActive_PropertyOverrides(EffectCategories, EffectEditor.TheEffect); }
        }
        return false;
      }
      set
      {
        // Acts only when the value differs from the current state. An effect that is not a
        // correction is passed to the property-overrides activation.
        bool proc = value;
        if (proc != IsEditedCorrectionActive)
        {
          bool pr = (m_effects.GetIndex_Correction(EffectCategories, EffectEditor.TheEffect) != -1);
          if (pr)
          { m_effects.Activate_Correction(EffectCategories, EffectEditor.TheEffect, proc); }
          else
          {
            m_effects.Activate_PropertyOverrides(EffectCategories, EffectEditor.TheEffect, proc);
          }
          OnPropertyChanged("IsEditedCorrectionActive");
        }
      }
    }

    public virtual void RefreshEffectEditor()
    {
      // In effect or transition mode only FxEffects is relinked. Otherwise the three
      // correction-side stacks are relinked and the active flag is re-raised.
      if (IsEffectEditorMode || IsTransitionInOrOutMode)
      {
        RefreshFxStack(FxEffects);
      }
      else
      {
        RefreshFxStack(FxCorrections);
        RefreshFxStack(FxPropertyOverrides);
        RefreshFxStack(FxSourceEffects);
        OnPropertyChanged("IsEditedCorrectionActive");
      }
    }

    /// <summary>
    /// Overridable hook for building the corrections stack. The base maps Corrections with
    /// EffectUsage.Correction.
    /// </summary>
    public virtual void RebuildCorrectionStack(FxStackEffectsCollection FxCorrections)
    {
      RebuildFxStackImpl(Corrections, EffectUsage.Correction, FxCorrections);
    }

    /// <summary>
    /// Brings the observable stack in line with the document collection in place, by removing,
    /// inserting, updating and moving items, so existing items keep their identity for bindings. A
    /// null collection leaves the stack unchanged.
    /// </summary>
    protected void RebuildFxStackImpl(IEffectCollection EffectsCollection, EffectUsage usage, FxStackEffectsCollection FxStackCollection)
    {
      if (EffectsCollection == null)
      {
        return;
      }

      IEffectManager effMgr = PublicInterface.Get<IEffectManager>();

      List<Tuple<IEffect, SourceCategories, IOperatorProperty, bool>> expectedCollection = new List<Tuple<IEffect, SourceCategories, IOperatorProperty, bool>>();

      for (int i = 0; i < EffectsCollection.Count; i++)
      {
        // Any video bit makes an entry Video, otherwise it is Audio. An effect flagged as both
        // video and audio therefore counts as Video only.
        SourceCategories cat = ((EffectsCollection[i].Categories & Braveren.TaltaNia.SourceCategories.Video) != 0) ? SourceCategories.Video : SourceCategories.Audio;

        if (EffectCategories == cat)
        {
          IOperatorProperty prop = ((IAccessProperty)EffectsCollection[i]).GetProperty(cat);
          if (prop != null)
          {
            // Inserting at 0 reverses the order: a collection [A, B, C] gives the expected list
            // [C, B, A], so stack index 0 holds the last effect in the collection. Entries without
            // a property for the category are skipped.
            expectedCollection.Insert(0, Tuple.Create(EffectsCollection[i], cat, prop, EffectsCollection.IsActive(i)));
          }
        }
      }

      // Items whose ObjectID is no longer expected are collected first with ToList, so the
      // removals do not change the collection while it is being enumerated.
      List<FxStackEffectItem> toDelete = FxStackCollection.Where(
          stack => expectedCollection.Where(
              effect => effect.Item1.ObjectId == stack.ObjectID).FirstOrDefault() == null)
          .ToList();

      // remove all deleted items
      foreach (FxStackEffectItem item in toDelete)
      {
        FxStackCollection.Remove(item);
      }

      // Update / add and move items (depending on the usage)
      for (int i = 0; i < expectedCollection.Count; i++)
      {
        IEffect expectedEffect = expectedCollection[i].Item1;
        SourceCategories cat = expectedCollection[i].Item2;
        IOperatorProperty prop = expectedCollection[i].Item3;
        bool active = expectedCollection[i].Item4;

        // Only the item for the effect currently loaded in the editor gets the editor reference.
        // All other items get null.
        IEffectModel effectModel = null;
        if (EffectEditor.TheEffect != null && EffectEditor.TheEffect.ObjectId == expectedEffect.ObjectId)
        {
          effectModel = EffectEditor;
        }
        bool hasUI = effMgr.GetEditorDescription(prop.ID) != null;
        // Items in the corrections stack can be neither deleted nor switched off. Items in every
        // other stack can be.
        bool allowDelete = FxStackCollection != FxCorrections;
        bool allowOnOff = FxStackCollection != FxCorrections;

        FxStackEffectItem oldItem = FxStackCollection.Where(stack => stack.ObjectID == expectedEffect.ObjectId).FirstOrDefault();

        // Item doesn't exist yet in the correct collection so we need to add it
        if (oldItem == null)
        {
          // Positions 0 to i-1 already match the expected order, so inserting at i keeps the stack
          // aligned up to i.
          FxStackCollection.Insert(i, new FxStackEffectItem(FxStackCollection, this.Source, _ParentSequence, _ParentTrack, this.Source.As<IBaseClip>(), expectedEffect.ObjectId, CommandSequence, prop.ID, usage, cat, expectedEffect.Name, active, hasUI, allowDelete, allowOnOff, effectModel));
        }

        // Change DisplayName
        // Change UI status
        else
        {
          oldItem.Update(FxStackCollection, this.Source, _ParentSequence, _ParentTrack, this.Source.As<IBaseClip>(), expectedEffect.ObjectId, CommandSequence, prop.ID, usage, cat, expectedEffect.Name, active, hasUI, allowDelete, allowOnOff, effectModel);

          // Update the item index
          int oldItemIdx = FxStackCollection.IndexOf(oldItem);
          // Example: a stack [X, Y] with expected [Y, Z, X]. At i=0, Y moves from 1 to 0, giving
          // [Y, X]. At i=1, Z is inserted, giving [Y, Z, X]. At i=2, X is already in place.
          if (oldItemIdx != i)
          {
            FxStackCollection.Move(oldItemIdx, i);
          }
        }
      }
    }

    public virtual void RefreshFxStack(FxStackEffectsCollection FxStackCollection)
    {
      // Two passes: the first clears the editor on every item that does not match, and the second
      // sets it on the matching item. A null TheEffect clears every item.
      for (int i = 0; i < FxStackCollection.Count; i++)
      {
        if (EffectEditor.TheEffect == null || EffectEditor.TheEffect.ObjectId != FxStackCollection[i].ObjectID)
        {
          FxStackCollection[i].EffectEditor = null;
        }
      }

      for (int i = 0; i < FxStackCollection.Count; i++)
      {
        if (EffectEditor.TheEffect != null && EffectEditor.TheEffect.ObjectId == FxStackCollection[i].ObjectID)
        {
          FxStackCollection[i].EffectEditor = EffectEditor;
        }
      }
    }

    /// <summary>
    /// DESCRIPTION: provides access to categories
    /// </summary>
    ///
    public FxCategoriesCollection Categories
    {
      get { return _Categories; }
      set
      {
        _Categories = value;
        OnPropertyChanged("Categories");
      }
    }


    /// <summary>
    /// DESCRIPTION: select a specific sub-category of the selected category
    /// </summary>
    public System.Windows.Input.ICommand SelectCategoryCommand
    {
      get { return _SelectCategoryCommand; }
    }

    /// <summary>
    /// Handler for the SelectCategory command
    /// </summary>
    /// <param name="Parameter">Filter type</param>
    public virtual void SelectCategoryCommandExecute(object Parameter)
    {
      // Toggles the sub-category named by the parameter (a string, or null for other types),
      // filters the library to the resulting selection, and remembers the parameter for
      // ResetEffectDescription. It does nothing while no categories are set.
      if (Categories == null)
      {
        return;
      }

      Categories.ToggleSubCategory(Parameter as string);
      this.SetFXLibraryFilter(Categories.SelectedSubCategory);
      _CurrentCategory = Parameter as string;
      this.ResetEffectDescription();
    }

    /// <summary>
    /// Access to zooming
    /// </summary>
    public virtual bool AllowZooming
    {
      get
      {
        // When no handler is registered, the feature counts as enabled.
        IPixieHandler ph = PublicInterface.Get<IPixieHandler>();
        return (ph == null || ph.IsFeatureEnabled(PixieFeatureenum.PIXIE_EFFECTS_ANIMATION_ZOOMING));
      }
    }

    public virtual bool FeatureMatrixSaveComposition
    {
      get
      {
      // Same rule as AllowZooming: with no handler registered, saving compositions is allowed.
      IPixieHandler ph = PublicInterface.Get<IPixieHandler>();
        return (ph == null || ph.IsFeatureEnabled(PixieFeatureenum.PIXIE_EFFECTS_LIB_SAVE_COMP));
      }
    }
    ///<summary>
    /// Media File Name.
    /// </summary>
    public string MediaFilename
    {
      // Video is preferred over audio. The result is the upper-cased file name of the media
      // object's target path, so a path ending in clip.mov gives CLIP.MOV. It is empty when there
      // is no source, no categories, no IMediaExtern or no media object.
      get
      {
        string name = "";

        if (Source != null)
        {
          var c = Source.As<ICategories>();

          IMediaObject mo = null;
          if (c != null)
          {
            var e = Source.As<IMediaExtern>();
            if (e != null)
            {
              if ((c.Categories & Braveren.TaltaNia.SourceCategories.Video) > 0)
              {
                mo = e.GetMediaObject(SourceCategories.Video);
              }
              else if ((c.Categories & Braveren.TaltaNia.SourceCategories.Audio) > 0)
              {
                mo = e.GetMediaObject(SourceCategories.Audio);
              }

              if (mo != null)
              {
                name = Path.GetFileName(mo.TargetPath).ToUpper();
              }
            }
          }
        }

        return name;
      }
    }



    /// <summary>
    /// Checks if true correction or property overrides (=false) effect
    /// </summary>
    /// <param name="effid">id of selected effect</param>
    /// <param name="category">video or audio category</param>
    /// <returns></returns>
    protected bool IsCorrectionOn(OperatorId effid, SourceCategories category)
    {
      return m_effects.IsActive_CorrectionByID(category, effid);
    }

    /// <summary>
    /// True only when the override exists and its ObjectId matches the effect loaded in the editor.
    /// </summary>
    protected bool IsPropertyOverridesInEdit(OperatorId effid, SourceCategories category)
    {
      bool proc = false;

      int pos = m_effects.GetIndex_PropertyOverrides(category, effid);
      if (pos >= 0)
      {
        proc = EffectEditor.TheEffect != null && EffectEditor.TheEffect.ObjectId == m_effects.PropertyOverrides[pos].ObjectId;
      }
      return proc;
    }

    /// <summary>
    /// True only when the correction exists and its ObjectId matches the effect loaded in the
    /// editor.
    /// </summary>
    protected bool IsCorrectionInEdit(OperatorId effid, SourceCategories category)
    {
      bool proc = false;
      int pos = m_effects.GetIndex_Correction(category, effid);
      if (pos >= 0)
      {
        proc = EffectEditor.TheEffect != null && EffectEditor.TheEffect.ObjectId == m_effects.Corrections[pos].ObjectId;
      }
      return proc;
    }

    /// <summary>
    /// Sets (On/Off) correction based on id
    /// </summary>
    /// <param name="effid">id of selected effect</param>
    /// <param name="category">video or audio category</param>
    /// <param name="bOn">flag for exit status</param>
    /// <param name="bRemoveByOff">gets rid of this effect when the flag is set false</param>
    protected void SetCorrection(OperatorId effid, SourceCategories category, bool bOn, bool bRemoveByOff)
    {
      // On activates an existing correction or adds a new one. Off removes it or deactivates it,
      // as bRemoveByOff says, and always clears the editor, even when the correction was never
      // present.
      int pos = m_effects.GetIndex_Correction(category, effid);
      if (bOn)
      {
        if (pos >= 0)
        { m_effects.Activate_Correction(pos, true); }
        else
        {
          m_effects.Add_Correction(effid, 0, 1);
        }
      }
      else
      {
        if (pos >= 0)
        {
          if (bRemoveByOff)
          {
            m_effects.Remove_Correction(pos);
          }
          else
          {
            m_effects.Activate_Correction(pos, false);
          }
        }
        EditEffect(null);
      }
    }

    /// <summary>
    /// Assigns State only when it differs, so no change notification is raised for an equal value.
    /// </summary>
    protected void UpdatePropertyOverridesCommandState(StateModelCommand cmd, OperatorId EffId, SourceCategories category)
    {
      bool state = IsPropertyOverridesInEdit(EffId, category);
      if (cmd.State != state)
      {
        cmd.State = state;
      }
    }

    protected void UpdateCorrectionCommandState(StateModelCommand cmd, OperatorId EffId, SourceCategories category)
    {
      bool state = IsCorrectionInEdit(EffId, category);
      if (cmd.State != state)
      {
        cmd.State = state;
      }
    }

    /// <summary>
    /// A missing override is added but not opened here. An existing one toggles between being
    /// loaded in the editor and being closed.
    /// </summary>
    protected void TogglePropertyOverrides(OperatorId EffId, SourceCategories category)
    {
      int pos = m_effects.GetIndex_PropertyOverrides(category, EffId);
      if (pos < 0)
      {
        m_effects.Add_PropertyOverrides(EffId, 0, 1);
      }
      else
      {
        if (IsPropertyOverridesInEdit(EffId, category))
        {
          EditEffect(null);
        }
        else
        {
          EditEffect(PropertyOverrides[pos]);
        }
      }
    }

    /// <summary>
    /// Same toggle as TogglePropertyOverrides, applied to the corrections collection.
    /// </summary>
    protected void ToggleCorrection(OperatorId EffId, SourceCategories category)
    {
      int pos = m_effects.GetIndex_Correction(category, EffId);
      if (pos < 0)
      {
        m_effects.Add_Correction(EffId, 0, 1);
      }
      else
      {
        if (IsCorrectionInEdit(EffId, category))
        {
          EditEffect(null);
        }
        else
        {
          EditEffect(Corrections[pos]);
        }
      }
    }


    //////////////////////////////////////////////////////////////////////////
    // Fx Stack Data

    FxStackEffectsCollection _fx_corrections = new FxStackEffectsCollection();
    /// <summary>
    /// Each stack is kept in place by RebuildFxStackImpl and is never replaced, so bindings to
    /// these collections stay valid.
    /// </summary>
    FxStackEffectsCollection _fx_propertyOverrides = new FxStackEffectsCollection();
    FxStackEffectsCollection _fx_source_effects = new FxStackEffectsCollection();
    /// <summary>
    /// Public field that also backs FxEffects. Both refer to the same collection instance.
    /// </summary>
    public FxStackEffectsCollection _fx_effects = new FxStackEffectsCollection();


    /// <summary>
    /// Provides access to FxStackEffectsCollection objects for correction effects associated with the source.
    /// </summary>
    public FxStackEffectsCollection FxCorrections
    {
      get { return _fx_corrections; }
    }

    public FxStackEffectsCollection FxPropertyOverrides
    {
      get { return _fx_propertyOverrides; }
    }
    /// <summary>
    /// Provides access to source effects associated with the source.
    /// </summary>
    public FxStackEffectsCollection FxSourceEffects
    {
      get { return _fx_source_effects; }
    }

    /// <summary>
    /// Provides access to effects.
    /// </summary>
    public FxStackEffectsCollection FxEffects
    {
      get { return _fx_effects; }
    }

    /// <summary>
    /// Selection changes are disabled while the stacks are rebuilt. Item removals and moves
    /// therefore cannot reset the correction or override index or trigger RebuildEffectEditor,
    /// which then runs once at the end.
    /// </summary>
    public void RebuildFxStack()
    {
      EnableFxSelectionChange = false;
      RebuildCorrectionStack(FxCorrections);
      RebuildFxStackImpl(PropertyOverrides, EffectUsage.PropertyOverride, FxPropertyOverrides);
      // Source effects and clip effects are both built with EffectUsage.Effect. They differ only
      // in the source collection and the target stack.
      RebuildFxStackImpl(SourceEffects, EffectUsage.Effect, FxSourceEffects);
      RebuildFxStackImpl(Effects, EffectUsage.Effect, FxEffects);
      EnableFxSelectionChange = true;
      RebuildEffectEditor();
      OnPropertyChanged("EffectsActive");
    }
    /// <summary>
    /// Type of effects selected for editing
    /// </summary>
    public bool EffectsActive
    {
      get { return m_effects.EffectsActive; }
      set { m_effects.EffectsActive = value; }
    }
    /// <summary>
    /// Type of source effects selected for editing
    /// </summary>
    public bool SourceEffectsActive
    {
      get { return m_effects.SourceEffectsActive; }
      set { m_effects.SourceEffectsActive = value; }
    }
    /// <summary>
    /// Type correction effects selected for editing
    /// </summary>
    public bool CorrectionsActive
    {
      get { return m_effects.CorrectionsActive; }
      set { m_effects.CorrectionsActive = value; }
    }

    public void MoveFxStackEffect(FxStackEffectsCollection fx_col, int iOldIdx, int iNewIdx)
    {
      OperatorId iOldOpId, iNewOpId;
      int iOldPos, iNewPos;
      EffectUsage oldUsage, newUsage;
      SourceCategories oldCat, newCat;

      // Both indices must lie in the stack's range and resolve through GetEffectIDIdx. Otherwise
      // nothing moves. Any stack other than FxEffects or FxSourceEffects, including
      // FxPropertyOverrides, goes to Move_Correction.
      if (fx_col != null && iOldIdx >= 0 && iOldIdx < fx_col.Count && iNewIdx >= 0 && iNewIdx < fx_col.Count && fx_col.GetEffectIDIdx(iOldIdx, out iOldOpId, out iOldPos, out oldUsage, out oldCat)
          && fx_col.GetEffectIDIdx(iNewIdx, out iNewOpId, out iNewPos, out newUsage, out newCat))
      {
        if (fx_col == FxEffects)
        {
          m_effects.Move_Effect(iOldOpId, iOldPos, oldCat, iNewOpId, iNewPos, newCat);
        }
        else if (fx_col == FxSourceEffects)
        {
          m_effects.Move_SourceEffect(iOldOpId, iOldPos, oldCat, iNewOpId, iNewPos, newCat);
        }
        else
        {
          m_effects.Move_Correction(iOldOpId, iOldPos, oldCat, iNewOpId, iNewPos, newCat);
        }
      }
    }

    bool _EnableFxSelectionChange = true;
    public bool EnableFxSelectionChange
    {
      get { return _EnableFxSelectionChange; }
      set
      {
        // Notifies only on a real change, so repeated disabling during nested rebuilds raises one
        // notification.
        if (_EnableFxSelectionChange != value)
        {
          _EnableFxSelectionChange = value;
          OnPropertyChanged("EnableFxSelectionChange");
        }
      }
    }

    int _SelectedCorrectionIdx = -1;
    public int SelectedCorrectionIdx
    {
      get { return _SelectedCorrectionIdx; }
      set
      {
        // Ignored completely while selection changes are disabled. Otherwise it clears the
        // source-effect and override indices but leaves SelectedEffectIdx alone.
        if (EnableFxSelectionChange)
        {
          _SelectedSourceEffectIdx = -1;
          _SelectedPropertyOverridesIdx = -1;
          _SelectedCorrectionIdx = value;
          RebuildEffectEditor();
          OnPropertyChanged("SelectedSourceEffectIdx");
          OnPropertyChanged("SelectedPropertyOverridesIdx");
          OnPropertyChanged("SelectedCorrectionIdx");
        }
      }
    }

    int _SelectedSourceEffectIdx = -1;
    public int SelectedSourceEffectIdx
    {
      get { return _SelectedSourceEffectIdx; }
      set
      {
        // Unlike the correction and override setters, this one stores the value even while
        // selection changes are disabled. Only the editor rebuild is skipped.
        _SelectedCorrectionIdx = -1;
        _SelectedPropertyOverridesIdx = -1;
        _SelectedSourceEffectIdx = value;
        if (EnableFxSelectionChange)
        {
          RebuildEffectEditor();
        }
        OnPropertyChanged("SelectedCorrectionIdx");
        OnPropertyChanged("SelectedSourceEffectIdx");
      }
    }

    int _SelectedPropertyOverridesIdx = -1;
    public int SelectedPropertyOverridesIdx
    {
      get { return _SelectedPropertyOverridesIdx; }
      set
      {
        // Same rule as SelectedCorrectionIdx: ignored completely while selection changes are
        // disabled.
        if (EnableFxSelectionChange)
        {
          _SelectedCorrectionIdx = -1;
          _SelectedSourceEffectIdx = -1;
          _SelectedPropertyOverridesIdx = value;
          RebuildEffectEditor();
          OnPropertyChanged("SelectedCorrectionIdx");
          OnPropertyChanged("SelectedSourceEffectIdx");
          OnPropertyChanged("SelectedPropertyOverridesIdx");
        }
      }
    }

    int _SelectedEffectIdx = -1;
    public int SelectedEffectIdx
    {
      get { return _SelectedEffectIdx; }
      set
      {
        // Independent of the three correction-side indices, and always stored. Only the rebuild
        // depends on EnableFxSelectionChange.
        _SelectedEffectIdx = value;
        if (EnableFxSelectionChange)
        {
          RebuildEffectEditor();
        }
        OnPropertyChanged("SelectedEffectIdx");
      }
    }

    public void RebuildEffectEditor()
    {
      if (EffectEditor != null)
      {

        // All three choices follow one priority: effect editor mode selects effects; otherwise
        // corrections if one is selected, then overrides, else source effects. Example: correction
        // index -1 and override index 2 select FxPropertyOverrides, index 2 and PropertyOverrides.
        FxStackEffectsCollection fx_collection = IsEffectEditorMode ? FxEffects : SelectedCorrectionIdx >= 0 ? FxCorrections : SelectedPropertyOverridesIdx >= 0 ? this.FxPropertyOverrides : FxSourceEffects;
        int selectedIdx = IsEffectEditorMode ? SelectedEffectIdx : SelectedCorrectionIdx >= 0 ? SelectedCorrectionIdx : this.SelectedPropertyOverridesIdx >= 0 ? this.SelectedPropertyOverridesIdx : SelectedSourceEffectIdx;
        IEffectCollection fx_e_collection = IsEffectEditorMode ? Effects : SelectedCorrectionIdx >= 0 ? Corrections : this.SelectedPropertyOverridesIdx >= 0 ? this.PropertyOverrides : SourceEffects;

        // In effect editor mode the index is clamped but not written back. For example -1 with
        // three effects gives 0, and 5 with three gives 2.
        if ((IsEffectEditorMode) && fx_e_collection != null)
        {
          if (selectedIdx < 0 && fx_e_collection.Count > 0)
          {
            selectedIdx = 0;
          }
          else if (selectedIdx > 0 && selectedIdx >= fx_e_collection.Count)
          {
            selectedIdx = fx_e_collection.Count - 1;
          }
        }

        OperatorId id;
        int pos;
        EffectUsage usage;
        SourceCategories cat;

        // The stack item is mapped to an operator id, position, usage and category, and
        // FindOperatorPos then finds it in the collection, by source for the correction-side
        // stacks and by track and clip for effects. If the lookup fails, the editor keeps its
        // current effect.
        if (fx_e_collection != null && selectedIdx >= 0 && fx_collection.Count > selectedIdx)
        {
          if (fx_collection.GetEffectIDIdx(selectedIdx, out id, out pos, out usage, out cat))
          {
            int featPos = -1;

            if ((fx_e_collection == Corrections) || (fx_e_collection == SourceEffects) || (fx_e_collection == this.PropertyOverrides))
            {
              featPos = EffectCollectionHandler.FindOperatorPos(Source, id, pos, usage, cat);
            }
            else
            {
              featPos = EffectCollectionHandler.FindOperatorPos(GetParentTrack(), Source.As<IBaseClip>(), id, pos, cat);
            }

            if (featPos >= 0 &&
              (EffectEditor.TheEffect == null || EffectEditor.TheEffect.ObjectId != fx_e_collection[featPos].ObjectId))
            {
              // Loads the effect only when it differs from the one already loaded, which avoids
              // reloading the editor and losing its state.
              EditEffect(fx_e_collection[featPos]);
            }
          }
        }
        else
        {
          EditEffect(null);
        }

        // In transition mode the clip's fade-in (or fade-out below) is looked up on the parent
        // track by the clip's index.
        if (IsTransitionInMode)
        {
          if (_iClip != null)
          {
            ITransition transition = _ParentTrack.GetFadeIn(_ParentTrack.GetClipIndex(_iClip.ObjectId));
            EditTransition(transition);
          }
          else
          {
            EditTransition(null);
          }
        }

        if (IsTransitionOutMode)
        {
          if (_iClip != null)
          {
            ITransition transition = _ParentTrack.GetFadeOut(_ParentTrack.GetClipIndex(_iClip.ObjectId));
            EditTransition(transition);
          }
          else
          {
            EditTransition(null);
          }
        }

        // Runs last, so the stack items are linked to whatever EditEffect or EditTransition has
        // just loaded.
        RefreshEffectEditor();
      }
    }

    /// <summary>
    /// Rebuilds the stacks (which already rebuilds the editor), rebuilds the editor again, and
    /// re-raises both panel visibility properties.
    /// </summary>
    protected void RefreshEffects()
    {
      RebuildFxStack();
      RebuildEffectEditor();
      OnPropertyChanged("ShowingFxStack");
      OnPropertyChanged("ShowingEffectsPanel");
    }

    private void FxEffects_EditEffect(int obj)
    {
      SelectedEffectIdx = obj;
    }

    private void FxSourceEffects_EditEffect(int obj)
    {
      SelectedSourceEffectIdx = obj;
    }

    private void FxCorrections_EditEffect(int obj)
    {
      SelectedCorrectionIdx = obj;
    }

    public IPanZoomModel M_PanZoomModel
    {
      get { return _panZoomModel; }
    }

    /// <summary>
    /// Stops itself first, so each hover gives at most one tick. If the library still has a hovered
    /// filter, transition or composition, that item is added as a simulation. Otherwise, including
    /// when the hover ended with uint.MaxValue, a running simulation is cancelled.
    /// </summary>
    private void OnHoverTimerUp(object sender, EventArgs e)
    {
      _hoverTimer.Stop();

      bool bReset = true;

      if (_hoverLibrary != null && _hoverLibrary.HoverRecord != uint.MaxValue)
      {
        IDbObject dbo = _hoverLibrary.GetDbObject(_hoverLibrary.HoverRecord);
        if (dbo.Record.AssetType == AssetDbHelper.GetTypeId("Filter"))
        {
          AddEffectImpl(dbo, false);
          bReset = false;
        }
        else if (dbo.Record.AssetType == AssetDbHelper.GetTypeId("Transition"))
        {
          AddTransitionImpl(dbo, false);
          bReset = false;
        }
        else if (dbo.Record.AssetType == AssetDbHelper.GetTypeId(EffectCompositionModel.AssetTypeString))
        {
          AddEffectListImpl(dbo, false);
          bReset = false;
        }
      }

      _hoverLibrary = null;

      if (bReset && _SimulatingAddEffect)
      {
        CommandSequence.CancelSimulation();
        _SimulatingAddEffect = false;
      }
    }
    /// <summary>
    /// Stops any pending hover tick and cancels a running simulation, so nothing previewed stays
    /// applied after the pointer leaves.
    /// </summary>
    public void OnEffectLibMouseLeave()
    {
      if (_hoverTimer != null)
        _hoverTimer.Stop();
      ResetEffectDescription();

      if (_SimulatingAddEffect)
      {
        CommandSequence.CancelSimulation();
        _SimulatingAddEffect = false;
      }
    }
    public string CurretEffectName
    {
      get { return _CurretEffectName; }
      set
      {
        _CurretEffectName = value;
        OnPropertyChanged("CurretEffectName");
      }
    }
    public string CurretEffectDescription
    {
      get { return _CurretEffectDescription; }
      set
      {
        _CurretEffectDescription = value;
        OnPropertyChanged("CurretEffectDescription");
      }
    }

    /// <summary>
    /// Clears both texts. Then, in effect editor or transition mode, it searches the mode's list
    /// for an entry whose item 0 equals _CurrentCategory. Only if none matches does it compare the
    /// compositions list's item 0. Other modes, or an empty category, leave both texts empty.
    /// </summary>
    private void ResetEffectDescription()
    {
      CurretEffectName = "";
      CurretEffectDescription = "";
      ArrayList fxCatList;

      if (IsEffectEditorMode)
      {
        fxCatList = FxCategoriesList;
      }
      else if (IsTransitionOutMode || IsTransitionInMode)
      {
        fxCatList = FxTransitionsList;
      }
      else
      {
        return;
      }

      if (!String.IsNullOrEmpty(_CurrentCategory))
      {
        if (fxCatList != null)
        {
          foreach (ArrayList o in fxCatList)
          {
            if (o[0] as string == _CurrentCategory)
            {
              this.CurretEffectName = o[0] as string;
              if (o.Count > 1)
              {
                CurretEffectDescription = o[1] as string;
              }
              return;
            }
          }
        }
        if (FxCategoriesMyEffectCompositions != null)
        {
          if (FxCategoriesMyEffectCompositions[0] as string == _CurrentCategory)
          {
            CurretEffectName = FxCategoriesMyEffectCompositions[0] as string;
            if (FxCategoriesMyEffectCompositions.Count > 3)
            {
              CurretEffectDescription = FxCategoriesMyEffectCompositions[3] as string;
            }
          }
        }
      }
    }

    void EffectsLibrary_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Only HoverRecord changes matter. uint.MaxValue changes nothing here, so a running timer
      // still ticks and OnHoverTimerUp then cancels the simulation.
      if (e.PropertyName == "HoverRecord")
      {
        IMediaLibraryModel lib = sender as IMediaLibraryModel;

        uint record = lib.HoverRecord;
        if (record != uint.MaxValue)
        {
          IDbObject dbo = lib.GetDbObject(record);
          if (dbo.Record.AssetType == AssetDbHelper.GetTypeId("Filter") ||
               dbo.Record.AssetType == AssetDbHelper.GetTypeId("Transition"))
          {
            // Sub records (presets) take their fx data from the super record.
            DbFxRecord dbFx = dbo.Record as DbFxRecord;
            if (dbFx == null)
            {
              DbSubRecord dbSub = dbo.Record as DbSubRecord;
              if (dbSub != null)
              {
                dbFx = dbSub.SuperRecord as DbFxRecord;
              }
            }

            bool bGotFx = false;

            if (dbFx != null)
            {
              OperatorId id = new OperatorId(dbFx.EngineGuid, dbFx.EffectGuid, dbFx.UIGuid);
              IEffectManager effMgr = PublicInterface.Get<IEffectManager>();
              if (effMgr != null)
              {
                IOperatorTypeDescription opType = effMgr.GetOperatorTypeDescription(id);
                if (opType != null)
                {
                  this.CurretEffectName = opType.name;
                  this.CurretEffectDescription = opType.description;
                  bGotFx = true;
                }
              }
            }

            // Without an operator description, the current category's text is shown instead.
            if (!bGotFx)
            {
              ResetEffectDescription();
            }

            _hoverLibrary = lib;

            // Restarting the timer on every hover change debounces: only a record that stays
            // hovered for 250 ms reaches OnHoverTimerUp.
            if (_hoverTimer == null)
            {
              _hoverTimer = new DispatcherTimer(DispatcherPriority.Send, System.Windows.Application.Current.Dispatcher);
              _hoverTimer.Interval = TimeSpan.FromMilliseconds(250);
              _hoverTimer.Tick += new EventHandler(OnHoverTimerUp);
            }
            _hoverTimer.Stop();
            _hoverTimer.Start();


          }
          else if (dbo.Record.AssetType == AssetDbHelper.GetTypeId(EffectCompositionModel.AssetTypeString))
          {
            CurretEffectName = dbo.Record.DisplayName;
            // The text is the comment, a carriage return, a resource label and the short
            // modification date, followed by the effect list. Example: ["Blur", "Glow", "Sepia"]
            // becomes "Blur, Glow, Sepia".
            string Desc = dbo.Record.Comment + "\r";
            Desc += System.Windows.Application.Current.Resources["MediaEditor.EffectComposition.Created"];
            Desc += dbo.Record.ModificationTime.ToShortDateString();
            System.Collections.Generic.List<string> EffectList = EffectCompositionModel.EffectNamesFromDBItem(dbo.Record.Guid);
            if (EffectList != null && EffectList.Count > 0)
            {
              Desc += "\r";
              Desc += System.Windows.Application.Current.Resources["MediaEditor.EffectComposition.Effects"];
              for (int i = 0; i < EffectList.Count - 1; i++)
              {
                Desc += EffectList[i] + ", ";
              }
              Desc += EffectList[EffectList.Count - 1];
            }

            CurretEffectDescription = Desc;
            _hoverLibrary = lib;

            if (_hoverTimer == null)
            {
              _hoverTimer = new DispatcherTimer(DispatcherPriority.Send, System.Windows.Application.Current.Dispatcher);
              _hoverTimer.Interval = TimeSpan.FromMilliseconds(250);
              _hoverTimer.Tick += new EventHandler(OnHoverTimerUp);
            }
            _hoverTimer.Stop();
            _hoverTimer.Start();
          }
          else
          {
            ResetEffectDescription();
          }
        }
      }
    }

    void EffectLibrary_SelectionModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
    {
    }

    /// <summary>
    /// Stops a pending hover tick, so executing an item does not also start a preview.
    /// </summary>
    void EffectsLibrary_BrowserItemExecute(object sender, BrowserItemExecuteEventArgs e)
    {
      if (_hoverTimer != null)
      {
        _hoverTimer.Stop();
      }
    }

    void EffectsLibrary_BrowserItemTapped(object sender, BrowserItemTappedEventArgs e)
    {
      if (_hoverTimer != null)
      {
        _hoverTimer.Stop();
      }
      {
        // Commits only while ShowEffectLibrary is true. Taps on other asset types, or with no
        // tapped object, do nothing.
        if (ShowEffectLibrary)
        {
          var dbo = e.TappedDbObject;
          if (dbo != null)
          {
            if (dbo.Record.AssetType == AssetDbHelper.GetTypeId("Filter"))
            {
              AddEffectImpl(dbo, true);
              return;
            }

            if (dbo.Record.AssetType == AssetDbHelper.GetTypeId("Transition"))
            {
              AddTransitionImpl(dbo, true);
              return;
            }

            if (dbo.Record.AssetType == AssetDbHelper.GetTypeId(EffectCompositionModel.AssetTypeString))
            {
              AddEffectListImpl(dbo, true);
              return;
            }
          }
        }
      }
    }

    /// <summary>
    /// Overridable hook. The base does nothing, and subclasses rebuild their category lists here.
    /// </summary>
    public virtual void RebuildFxCategories()
    {
    }

    public bool ShowEffectLibrary
    {
      get
      {
        // Requires visible records. In effect editor or transition mode it also needs a non-null
        // search pattern, which SetFXLibraryFilter(null) removes. In other modes it follows
        // ShowingQuickEffects.
        bool ret = M_EffectLib.AssetRecordView.Count > 0
                    && (IsEffectEditorMode || IsTransitionOutMode || IsTransitionInMode ?
                        M_EffectLib.CurrentViewFilter.SearchPattern != null
                        : ShowingQuickEffects);

        return ret;
      }
    }

    /// <summary>
    /// Null clears the search pattern, which hides the library in editor and transition modes. For
    /// filter or transition categories the method walks down the selected sub-categories and
    /// filters by the deepest path. Composition categories switch the library to compositions.
    /// </summary>
    private void SetFXLibraryFilter(EffectCategory effectCategory)
    {
      if (effectCategory == null)
      {
        M_EffectLib.CurrentViewFilter.SearchPattern = null;
      }
      else
      {
        if (effectCategory.AssetType == AssetDbHelper.GetTypeId("Filter") ||
                    effectCategory.AssetType == AssetDbHelper.GetTypeId("Transition"))
        {
          string catPath = effectCategory.Path;
          EffectCategory cat = effectCategory;
          while (cat != null && cat.SelectedSubCategory != null && cat.IsSubCategorySelected)
          {
            cat = cat.SelectedSubCategory;
            catPath = cat.Path;
          }

          // Example: a category path "Blur" with selected sub-category "Blur/Soft" gives
          // "effectgroup:exact:Blur/Soft" OR "effectgroup:starts:Blur/Soft/". The trailing slash
          // means the starts clause reaches only deeper groups.
          string filt = "\"effectgroup:exact:" + catPath + "\" OR \"effectgroup:starts:" + catPath + "/\"";
          // Setting the same pattern again acts as a toggle and clears the filter. An empty path
          // clears it too.
          if (filt == M_EffectLib.CurrentViewFilter.SearchPattern || String.IsNullOrEmpty(catPath))
          {
            SetFXLibraryFilter(null);
            return;
          }

          M_EffectLib.CurrentViewFilter.SearchPattern = filt;
          M_EffectLib.ItemDisplayOptions = ItemDisplayOptions.Caption;
          M_EffectLib.SortKey = BrowserSortKey.FileName;
          if (IsEffectEditorMode)
            M_EffectLib.CurrentViewFilter.MediaTypeMask = new AssetTypeSet(AssetDbHelper.GetTypeId("Filter"));
          else if (IsTransitionInOrOutMode)
            M_EffectLib.CurrentViewFilter.MediaTypeMask = new AssetTypeSet(AssetDbHelper.GetTypeId("Transition"));
          M_EffectLib.CurrentViewFilter.RequiredStatusFlags = DbRecordStatusFlags.Offline;
        }
        else if (effectCategory.AssetType == AssetDbHelper.GetTypeId(EffectCompositionModel.AssetTypeString))
        {
          // An empty string, not null, keeps ShowEffectLibrary true in editor modes while
          // compositions are listed.
          M_EffectLib.CurrentViewFilter.SearchPattern = "";
          M_EffectLib.ItemDisplayOptions = ItemDisplayOptions.None;
          M_EffectLib.SortKey = BrowserSortKey.None;
          M_EffectLib.CurrentViewFilter.MediaTypeMask = new AssetTypeSet(AssetDbHelper.GetTypeId(EffectCompositionModel.AssetTypeString));
          M_EffectLib.CurrentViewFilter.RequiredStatusFlags = DbRecordStatusFlags.None;
        }

        M_EffectLib.IsUpdateViewEnabled = true;
        // The view is updated right away, so the visibility notification below reflects the new
        // records.
        M_EffectLib.UpdateDbViewImmediate();
      }

      OnPropertyChanged("ShowEffectLibrary");
    }

    /// <summary>
    /// Overridable hook run after each mode change. The base does nothing.
    /// </summary>
    protected virtual void SetEffectLibFilter()
    {
      return;
    }

    public bool ShowingFxStack
    {
      get
      {
        // Reads the document collections, while ShowingEffectsPanel below reads the observable
        // stacks. The two can differ between a document change and the next rebuild.
        if (IsEffectEditorMode)
        {
          return Effects != null && Effects.Count > 0;
        }
        else
        {
          return SourceEffects != null && SourceEffects.Count > 0 && (ShowingQuickEffects || _QuickEffectsCommand.State);
        }
      }
    }

    public bool ShowingEffectsPanel
    {
      get
      {
        if (IsEffectEditorMode)
        {
          return FxEffects != null && FxEffects.Count > 0;
        }
        else
        {
          return FxSourceEffects != null && FxSourceEffects.Count > 0;
        }
      }
    }

    protected void UpdateCompactLibrary()
    {
      // Applies only while the compact library is shown. It lists filters flagged first-class for
      // the current mode and for this editor's video or audio category.
      if (_ShowCompactLibraryCommand.State == true && M_CompactLibrary != null)
      {
        M_CompactLibrary.LibraryModel.CurrentViewFilter.MediaTypeMask = new AssetTypeSet(AssetDbHelper.GetTypeId("Filter"));
        M_CompactLibrary.LibraryModel.CurrentViewFilter.EffectFlags = ((IsEffectEditorMode ? DbEffectTypeFlags.IsEffectFirstClass : DbEffectTypeFlags.IsCorrectionFirstClass) | (EffectCategories == SourceCategories.Video ? DbEffectTypeFlags.Video : DbEffectTypeFlags.Audio));
      }
    }

    public System.Windows.Input.ICommand ShowCompactLibraryCommand
    {
      get { return _ShowCompactLibraryCommand; }
    }

    public void ShowCompactLibraryCommandExecute(object Parameter)
    {
      // Toggles visibility and then updates the filter, so the filter matches the mode as soon as
      // the library opens.
      _ShowCompactLibraryCommand.State = !_ShowCompactLibraryCommand.State;
      this.UpdateCompactLibrary();
    }

    public bool ShowingQuickEffects
    {
      get { return _ShowingQuickEffects; }
      set
      {
        // Changing this also re-raises ShowEffectLibrary and ShowingFxStack, which both depend on
        // it.
        if (value != _ShowingQuickEffects)
        {
          _ShowingQuickEffects = value;
          OnPropertyChanged("ShowingQuickEffects");
          OnPropertyChanged("ShowEffectLibrary");
          OnPropertyChanged("ShowingFxStack");
        }
      }
    }

    /// <summary>
    /// Clears both the command state and the flag, because ShowingFxStack checks either of them.
    /// </summary>
    protected void ResetQuickEffects()
    {
      _QuickEffectsCommand.State = false;
      ShowingQuickEffects = false;
      OnPropertyChanged("ShowingFxStack");
    }

    public System.Windows.Input.ICommand QuickEffectsCommand
    {
      get { return _QuickEffectsCommand; }
    }

    /// <summary>
    /// Leaves any correction selection first, which is ignored while selection changes are
    /// disabled, and then shows the quick-effects panel.
    /// </summary>
    public void QuickEffectsCommandExecute(object Parameter)
    {
      if (SelectedCorrectionIdx >= 0)
      {
        SelectedCorrectionIdx = -1;
      }

      ShowingQuickEffects = true;
      _QuickEffectsCommand.State = true;
      OnPropertyChanged("ShowingFxStack");
    }

    /// <summary>
    /// A sub record (a preset) takes its fx data from its super record and its preset id from the
    /// first SubIdPath element, while a plain fx record uses preset 0. Records of neither kind add
    /// nothing. On commit, effect editor mode rebuilds the categories and clears the filter, and
    /// other modes close quick effects.
    /// </summary>
    private void AddEffectImpl(IDbObject dbo, bool bCommit)
    {
      int presetid = 0;
      DbFxRecord dbfxr = dbo.Record as DbFxRecord;
      if (dbfxr == null)
      {
        DbSubRecord dbsubr = dbo.Record as DbSubRecord;
        if (dbsubr != null)
        {
          dbfxr = dbsubr.SuperRecord as DbFxRecord;
          if (dbsubr.SubIdPath.Length > 0)
          {
            presetid = dbsubr.SubIdPath[0];
          }
        }
      }


      if (dbfxr != null)
      {
        var guid = new OperatorId(dbfxr.EngineGuid, dbfxr.EffectGuid, dbfxr.UIGuid);

        _SimulatingAddEffect = !bCommit;

        if (bCommit)
        {
          if (IsEffectEditorMode)
          {
            this.RebuildFxCategories();
            this.SetFXLibraryFilter(null);
          }
          else
          {
            ShowingQuickEffects = false;
          }
        }

        _UserInvokedAddEffect = true;
        AddEffect(guid, presetid, bCommit);
      }
    }

    /// <summary>
    /// Same record handling as AddEffectImpl. An empty record Guid or a null object is rejected
    /// first, and the commit-time cleanup depends on transition mode.
    /// </summary>
    private void AddTransitionImpl(IDbObject dbo, bool bCommit)
    {
      if (dbo == null || dbo.Record.Guid == Guid.Empty)
      {
        return;
      }

      int presetid = 0;
      DbFxRecord dbfxr = dbo.Record as DbFxRecord;
      if (dbfxr == null)
      {
        DbSubRecord dbsubr = dbo.Record as DbSubRecord;
        if (dbsubr != null)
        {
          dbfxr = dbsubr.SuperRecord as DbFxRecord;
          if (dbsubr.SubIdPath.Length > 0)
          {
            presetid = dbsubr.SubIdPath[0];
          }
        }
      }


      if (dbfxr != null)
      {
        var guid = new OperatorId(dbfxr.EngineGuid, dbfxr.EffectGuid, dbfxr.UIGuid);

        _SimulatingAddEffect = !bCommit;
        if (bCommit)
        {
          if (IsTransitionInOrOutMode)
          {
            this.RebuildFxCategories();
            this.SetFXLibraryFilter(null);
          }
          else
          {
            ShowingQuickEffects = false;
          }
        }

        AddTransition(guid, presetid, bCommit);
      }
    }

    /// <summary>
    /// Passes the composition's record Guid to AddEffectList. A null object or an empty Guid adds
    /// nothing.
    /// </summary>
    private void AddEffectListImpl(IDbObject dbo, bool bCommit)
    {
      if (dbo != null && dbo.Record.Guid != Guid.Empty)
      {
        _SimulatingAddEffect = !bCommit;

        if (bCommit)
        {
          if (IsEffectEditorMode)
          {
            this.RebuildFxCategories();
            this.SetFXLibraryFilter(null);
          }
          else
          {
            ShowingQuickEffects = false;
          }
        }

        _UserInvokedAddEffect = true;
        AddEffectList(dbo.Record.Guid, bCommit);
      }
    }

    /// <summary>
    /// Overridable hook. The base ignores transitions, and subclasses that edit transitions add
    /// them here.
    /// </summary>
    protected virtual void AddTransition(OperatorId effectId, int presetid, bool bCommit)
    {
      return;
    }

    /// <summary>
    /// Overridable hook. The base ignores compositions, and subclasses add the listed effects here.
    /// </summary>
    protected virtual void AddEffectList(Guid dbEffectListGuid, bool bCommit)
    {
      return;
    }

    /// <summary>
    /// Gets a value indicating if it's valid to show the administrative information of the clips
    /// currently being edited.
    /// </summary>
    public bool CanShowInfo
    {
      get
      {
        // True only under a MediaEditorModel whose context navigation model is a media library
        // model or a context navigation model.
        MediaEditorModel mededitor = ParentModel as MediaEditorModel;
        return mededitor != null
            && (mededitor.ContextNavigationModel is IMediaLibraryModel || mededitor.ContextNavigationModel is IContextNavigationModel);
      }
    }

    /// <summary>
    /// The base hides the switch. Subclasses override this to show it.
    /// </summary>
    public virtual bool ShowVAswitch
    {
      get { return false; }
    }
  }
}
