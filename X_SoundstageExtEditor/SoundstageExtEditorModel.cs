/*
 * Runs an external soundstage selection UI for one variation and writes the result back into the
 * document. Assigning objData loads the variation, its selection cookie and a duration, and picks
 * a soundstage provider. It also sets the pending operation: AddClip when opened from a database
 * list, ModifyClip when opened from objects already in a document. While the external UI is
 * active, provider events only record a requested operation and start a 100 ms dispatcher timer.
 * The tick deactivates the external UI and then runs the save command for the pending operation,
 * or shuts the model down. Cookie, duration and the pending and requested operations are the state
 * shared across these steps.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.NGStudio.Editors.SoundstageExtEditor
{
   public class SoundstageExtEditorModel : EditorModel, ISoundstageExtEditorModel
   {
      #region Constructor and related fields.

      /// <summary>
      /// Each failed service lookup logs and returns early, leaving _isConstructed false and the
      /// timer null, so Initialize only shuts down. Fields assigned before the failing lookup, such
      /// as CmdReg or DocumentManager, stay set.
      /// </summary>
      public SoundstageExtEditorModel()
      {
         _errorHandler = PublicInterface.Get<IErrorHandler>();
         if (_errorHandler == null)
         {
            Log.Trace(true, "Soundstage: Cannot get implementation of IErrorHandler");
            return;
         }

         CmdReg = PublicInterface.Get<ICommandRegistry>();
         if (CmdReg == null)
         {
            Log.Trace(true, "Soundstage: Cannot get implementation of ICommandRegistry");
            return;
         }
         
         DocumentManager  = PublicInterface.Get<IDocumentManager>();
         if (DocumentManager == null)
         {
            Log.Trace(true, "Soundstage: Cannot get implementation of IDocumentManager");
            return;
         }

         // The tick handler runs on the dispatcher of the thread that constructs the model, so
         // requests recorded by provider events are carried out on that thread.
         _timer = new DispatcherTimer();
         _timer.Tick += OnTimer;
         _timer.Interval = TimeSpan.FromMilliseconds(100.0);
         _extUiActive = false;
         _pendingOperation = PendingOperation.None;
         _requestedOperation = RequestedOperation.None;

         CancelCommand = new ModelCommand(ExecuteCancelCommand);

         // Lets a parent model that is assigned after the data load still replace the duration.
         PropertyChanged += SoundstageExtEditorModel_PropertyChanged;

         _isConstructed = true;
      }

      /// <summary>
      /// True only when every service lookup in the constructor succeeded; Initialize checks it.
      /// </summary>
      private readonly bool _isConstructed;

      private Braveren.TaltaNia.ISoundstageProvider _provider;
      private DispatcherTimer _timer;
      /// <summary>
      /// True between a successful provider activation and the next ExtUiDeactivate; both provider
      /// event handlers ignore events while it is false.
      /// </summary>
      private bool _extUiActive;
      /// <summary>
      /// Set by LoadData; decides what a Select request does when the timer fires.
      /// </summary>
      private PendingOperation _pendingOperation;
      /// <summary>
      /// Written by the provider event handlers and read-and-cleared by OnTimer, so only the latest
      /// request before a tick is acted on.
      /// </summary>
      private RequestedOperation _requestedOperation;
      private string _extUiTarget;
      /// <summary>
      /// Cookie handed to the provider on activation and written into the save commands; replaced
      /// by the cookie of each accepted select or save event.
      /// </summary>
      private string _extUiCookie;
      /// <summary>
      /// Duration handed to the provider and written into the commands. It starts at 30 seconds in
      /// Initialize and can be replaced by LoadData, a parent suggestion or event arguments.
      /// </summary>
      private MTime _extUiDuration;
      private readonly IErrorHandler _errorHandler;

      private ICommandRegistry CmdReg { get; set; }

      #endregion

      #region IEditorModel implementation (virtual methods in base)

      /// <summary>
      /// Reads Provider, which is set by the objData setter.
      /// </summary>
      public override string Name
      {
         get { return ProviderName; }
      }

      /// <summary>
      /// A model whose constructor returned early is shut down here instead of initialized, so
      /// base.Initialize never runs for it.
      /// </summary>
      public override void Initialize(MVCInfo info)
      {
         if (!_isConstructed)
         {
            Shutdown();
            Log.Trace(true, "Soundstage: ExtEditor is not constructed properly");
            return;
         }

         // 30-second starting value; loading objData or a parent model's suggestion can replace
         // it.
         _extUiDuration = new MTime(30.0);

         base.Initialize(info);
      }

      /// <summary>
      /// Stops and unhooks the timer so no queued request runs after shutdown, then releases the
      /// provider before the base shutdown. The null check covers a model whose constructor
      /// returned early, and ExtUiDeactivate touches the provider only while active.
      /// </summary>
      public override bool Shutdown()
      {
         if (_timer != null)
         {
            _timer.Stop();
            _timer.Tick -= OnTimer;
         }

         ExtUiDeactivate();

         return base.Shutdown();
      }

      public override object objData
      {
         // The comparison is reference equality on object, so only assigning the same instance
         // again is skipped.
         set
         {
            Log.Trace(false, "Soundstage ExtEditor: enter objData setter");
            // Do nothing if newValue is the same. 
            if (objData == value)
            {
               Log.Trace(false, "Soundstage ExtEditor: objData is old one - value has not been set");
            }
            else
            {
               Log.Trace(false, "Soundstage ExtEditor: objData is new - setting value");
               // The base value is stored before loading, so LoadData and the later save methods
               // read the new objData.
               base.objData = value;

               try
               {
                  Log.Trace(false, "Soundstage ExtEditor: objData setter - LoadData");
                  double suggestedDurationSec;
                  // LoadData also sets Document and _pendingOperation, and throws
                  // InvalidOperationException on any input it cannot use.
                  _currentVariation = LoadData(value, out suggestedDurationSec);
                  _extUiCookie = _currentVariation.SelectionCookie;
                  // Replaces the 30-second value from Initialize with the parent's suggested
                  // duration or the variation's own default.
                  _extUiDuration = suggestedDurationSec;
                  Log.Trace(false, "Soundstage ExtEditor: objData setter - InitializeProvider");
                  Provider = InitializeProvider(_currentVariation);
               }
               catch (Exception ex)
               {
                  // Any load or provider failure ends the editor: only the exception message is
                  // logged, then the model shuts down.
                  Log.Trace(true, "Soundstage ExtEditor: Cannot load data{0}{1}", Environment.NewLine, ex.Message);
                  Shutdown();
                  return;
               }
            }
            Log.Trace(false, "Soundstage ExtEditor: objData setter - exiting setter normally");
         }
      }

      #endregion

      #region Helper methods to operate with current variation change modes

      /// <summary>
      /// Writes the provider's current selection into a soundstage variation through
      /// ISetSoundstageVariationCommand and returns the result of executing it. Used when adding a
      /// clip and as the fallback when no sequence is found.
      /// </summary>
      public bool SetVariation(string name)
      {
         Log.Trace(false, "Soundstage ExtEditor: populating SetSoundstageVariationCommand with data:");
         var cmd = CmdReg.CreateCommand<ISetSoundstageVariationCommand>();
         // If the document's root object is itself a variation, the command targets the root;
         // otherwise it targets the id of the objData object, which is then cast to
         // IObjectsInDocument.
         var iSnap = Document.GetObject(Document.RootObjectId);
         ISoundstageVariation var = null;
         if (iSnap.Is<ISoundstageVariation>())
         {
            var = iSnap.As<ISoundstageVariation>();
         }

         if (var == null)
         {
            var idoa = (IObjectsInDocument) objData;
            cmd.VariationId = idoa.ObjectID;    // save existed variation id as target                
         }
         else
         {
            cmd.VariationId = Document.RootObjectId;   // doc itself is Variation, save all to root
         }
         Log.Trace(false, "Soundstage ExtEditor: Organization: " + Provider.Organization);
         cmd.Organization = Provider.Organization;                     
         Log.Trace(false, "Soundstage ExtEditor: SelectionCookie: " + _extUiCookie);
         cmd.SelectionCookie = _extUiCookie;
         Log.Trace(false, "Soundstage ExtEditor: Duration: " + _extUiDuration);
         cmd.DefaultDuration = _extUiDuration;

         // Name precedence is the argument, then the loaded variation's name, then the provider's
         // selection name. For example, SetVariation(null) on a variation with an empty name uses
         // Provider.SelectionName.
         string varName;
         if (!string.IsNullOrEmpty(name))
         {
            varName = name;
         }
         else if (!string.IsNullOrEmpty(_currentVariation.Name))
         {
            varName = _currentVariation.Name;
         }
         else 
         {
            varName = Provider.SelectionName;
         }
         Log.Trace(false, "Soundstage ExtEditor: VariationName: " + varName);
         cmd.VariationName = varName;
                  
         Log.Trace(false, "Soundstage ExtEditor: executing command");
         var result = CommandSequence.Execute(cmd);
         return result;
      }

      /// <summary>
      /// Same write as SetVariation but bound to a sequence through
      /// ISequenceSetSoundstageVariationCommand; returns the result of executing that command.
      /// </summary>
      public bool SetSequenceVariation(string name)
      {
         // get seq id from current edit context
         // Sequence is RootObject, simple command is "SequenceSetSoundstageVariationCommand"
         ID seqId = null;
         var iSnap = Document.GetObject(Document.RootObjectId);

         // A sequence root is used directly. A DVD project contributes the sequence of its first
         // bucket, and only when it has at least one bucket. Any other root has no sequence.
         if (iSnap.Is<ISequence>())
         {
            seqId = Document.RootObjectId;
         }
         else if (iSnap.Is<IDVDProject>())
         {
            var dvdInterface = iSnap.As<IDVDProject>();
            uint bcount = dvdInterface.BucketCount;
            if (bcount > 0)
            {               
               var bucket  = dvdInterface.GetBucket(0); //would be interested in first Sequence in DVD only              
               seqId = bucket.GetSequenceID();
            }
         }
         else 
         {
            seqId = null;            
         }

         // A DVD project with no buckets also lands here, as does a first bucket whose sequence id
         // is null.
         if (seqId == null)
         {
            // Clip/bin/DVD - save as variation not sequence specific command
            return SetVariation(name);
         }

         Log.Trace(false, "Soundstage ExtEditor: populating SequenceSetSoundstageVariationCommand with data:");
         // Unlike SetVariation, the target is always the objData object id, and the duration goes
         // to Duration rather than DefaultDuration.
         var cmd = CmdReg.CreateCommand<ISequenceSetSoundstageVariationCommand>();
         var idoa = (IObjectsInDocument) objData;
         cmd.VariationId = idoa.ObjectID;                // save existed variation id as target 
         cmd.SetSequence(seqId);
         cmd.SetEditMode(SequenceEditMode.Overwrite);    // no other option, but still required
         Log.Trace(false, "Soundstage ExtEditor: Organization: " + Provider.Organization);
         cmd.Organization = Provider.Organization;                     
         Log.Trace(false, "Soundstage ExtEditor: SelectionCookie: " + _extUiCookie);
         cmd.SelectionCookie = _extUiCookie;
         Log.Trace(false, "Soundstage ExtEditor: Duration: " + _extUiDuration);
         cmd.Duration = _extUiDuration;

         string varName;
         // Same name precedence as SetVariation.
         if (!string.IsNullOrEmpty(name))
         {
            varName = name;
         }
         else if (!string.IsNullOrEmpty(_currentVariation.Name))
         {
            varName = _currentVariation.Name;
         }
         else 
         {
            varName = Provider.SelectionName;
         }
         Log.Trace(false, "Soundstage ExtEditor: VariationName: " + varName);
         cmd.VariationName = varName;
                  
         Log.Trace(false, "Soundstage ExtEditor: executing command");
         var result = CommandSequence.Execute(cmd);
         return result;
      }

      #endregion

      #region Helper methods to operate with ExtUI provider

      /// <summary>
      /// Starts the provider's external UI with the stored cookie and duration; returns true if it
      /// was already active or starts now.
      /// </summary>
      public bool ExtUiActivate()
      {
         if (_extUiActive)
         {
            return true;
         }

         Provider.ExtUiRenderEnable = false;

         // pass cookie as input
         Provider.SelectionCookie = _extUiCookie;
         Provider.SelectionDuration = _extUiDuration;

         // subscribe to output events
         Provider.ExtUiSelectionComplete += OnExtUiSelect;
         // Handlers are attached before activation and detached again if activation fails, so a
         // failed start leaves no subscriptions behind. Until _extUiActive is set from the
         // activation result, both handlers ignore events.
         Provider.ExtUiSaveRequest += OnExtUiSaveRequest;

         // start provider
         _extUiActive = Provider.ExtUiActivate(true);

         if (!_extUiActive)
         {
            // failed - unsubscribe and exit with false
            Provider.ExtUiSelectionComplete -= OnExtUiSelect;
            Provider.ExtUiSaveRequest -= OnExtUiSaveRequest;
         }
         return _extUiActive;
      }

      /// <summary>
      /// Returns the provider's result only when the UI was active; otherwise returns false without
      /// touching the provider.
      /// </summary>
      public bool ExtUiDeactivate()
      {
         if (_extUiActive)
         {
            // The flag is cleared before the provider call, so the handlers ignore any event
            // raised during deactivation.
            _extUiActive = false;
            Provider.ExtUiSelectionComplete -= OnExtUiSelect;
            Provider.ExtUiSaveRequest -= OnExtUiSaveRequest;
            return Provider.ExtUiDeactivate();
         }
         return false;
      }

      /// <summary>
      /// Only records the request here; OnTimer acts on it when the timer fires.
      /// </summary>
      public void OnExtUiSelect(object sender, SoundstageSelectionEventArgs args)
      {
         // select may go because: cmd SetVariation/EditVariation/DeleteVariation or ctrl's X button 
         // for any pending operation (manage var, save clip) store data from args and execute operation
         // in timer callback to avoid problems with deactivation inside the event
         if (!_extUiActive)
         {
            return;
         }

         // An empty cookie counts as a cancel even when an operation is pending; _pendingOperation
         // is None only when no data has been loaded.
         if (_pendingOperation == PendingOperation.None || string.IsNullOrEmpty(args.SelectionCookie))
         {
            // no pending operation - just cancel the whole editing
            _requestedOperation = RequestedOperation.Cancel;                     
         }
         else
         {
            // Overwrites the stored target, cookie and duration so the save commands run in
            // OnTimer use the new selection.
            _extUiTarget = args.TargetId;
            _extUiCookie = args.SelectionCookie;
            _extUiDuration = args.SelectionDuration;

            _requestedOperation = RequestedOperation.Select;
         }
         // OnTimer stops the timer first, so each tick handles at most one request.
         _timer.Start();
      }

      /// <summary>
      /// A save request is accepted only if the display name, the cookie and an assigned duration
      /// are all present. Otherwise the earlier request, possibly None, stays in place, but the
      /// timer still starts.
      /// </summary>
      public void OnExtUiSaveRequest(object sender, SoundstageSaveEventArgs args)
      {
         if (!_extUiActive)
         {
            return;
         }

         // Save is requested when user hits 'Save as' in host app, cannot be anything else.
         // store data from args and execute save in timer callback to avoid problems with deactivation inside the event
         if (!string.IsNullOrEmpty(args.DisplayName) &&
             !string.IsNullOrEmpty(args.SelectionCookie) &&
             args.DefaultDuration.IsAssigned)
         {
            _extUiTarget = args.DisplayName;
            _extUiCookie = args.SelectionCookie;
            _extUiDuration = args.DefaultDuration;

            // OnTimer does not shut down for Save, so the editor stays open after this request is
            // handled.
            _requestedOperation = RequestedOperation.Save;
         }
         // Else... we keep request as is, we are still waiting for a valid one

         _timer.Start();
      }

      /// <summary>
      /// AddClip means the editor was opened from a database object list and the result is inserted
      /// into the host. ModifyClip means it was opened from an object already in a document and the
      /// result is written to its sequence.
      /// </summary>
      private enum PendingOperation
      {
         None,
         AddClip,
         ModifyClip
      }

      /// <summary>
      /// What the last provider event asked for; None means no event, or only a save request with
      /// incomplete arguments.
      /// </summary>
      private enum RequestedOperation
      {
         None,
         Select,
         Save,
         Cancel
      }

      // catch event from provider in UI thread
      private void OnTimer(object sender, EventArgs e)
      {
         // stop timer and get requested operation
         _timer.Stop();
         // Reading and clearing happen together, so a request recorded after this point waits for
         // the next tick.
         var operation = _requestedOperation;
         _requestedOperation = RequestedOperation.None;

         // Deactivation happens for every request, including Save and None, so after any tick the
         // external UI must be activated again to be used.
         ExtUiDeactivate();

         if (operation == RequestedOperation.Select)
         {
            // Adding takes two steps: SetVariation(null) first writes the selection into the
            // opened variation document, then that document's root object id is inserted into the
            // parent host. Without a parent implementing INestedObjectEditorHost, nothing is saved
            // or inserted.
            if (_pendingOperation == PendingOperation.AddClip)
            {
               // add clip to host editor
               Log.Trace(false, "SoundstageExtEditorModel: OnTimer: started execution of AddClip");
               if (ParentModel is INestedObjectEditorHost)
               {
                  var host = ParentModel as INestedObjectEditorHost;
                  if (host != null)
                  {
                     Log.Trace(false, "SoundstageExtEditorModel: OnTimer: AddClip: saving clip data");
                     SetVariation(null);
                     Log.Trace(false, "SoundstageExtEditorModel: OnTimer: AddClip: Target name is: " + host.HostName);
                     var ids = new List<Braveren.TaltaNia.ID> {Document.RootObjectId};
                     var res = host.InsertNewObject(ids);
                     Log.Trace(false, "SoundstageExtEditorModel: OnTimer: AddClip: Result of insert is " + res);
                  }
               }
            }
            else if (_pendingOperation == PendingOperation.ModifyClip)
            {
               // Passing the provider's selection name makes it win over the loaded variation's
               // name.
               SetSequenceVariation(Provider.SelectionName);
            }

            // Every Select ends the editor, whether or not anything was saved.
            Shutdown();
            return;
         }

         if (operation == RequestedOperation.Save)
         {
            // do not exit!
            return;
         }

         // Cancel comes from a select event with no pending operation or with an empty cookie.
         if (operation == RequestedOperation.Cancel)
         {
            Shutdown();
            return;
         }
      }

      #endregion

      #region Initialization

      /// <summary>
      /// Accepts one of two inputs and returns the variation, also setting Document, the duration
      /// to suggest and _pendingOperation. Any other input, an empty list, or an object that is not
      /// a variation throws InvalidOperationException.
      /// </summary>
      private ISoundstageVariation LoadData(object data, out double duration)
      {
         // Only the first list item is used; its record Guid is opened as a document whose root
         // object must be a variation.
         if (data is IList<IDbObject> && ((IList<IDbObject>) data).Count > 0)
         {
            var item = ((IList<IDbObject>) data)[0];
            if (item != null && item.Record != null)
            {
               var docId = DocumentManager.OpenDocument(item.Record.Guid, false);
               // uint.MaxValue is the failure value from OpenDocument.
               if (docId != uint.MaxValue)
               {
                  Document = DocumentManager.GetDocument(docId);
                  var iSnap = Document.GetObject(Document.RootObjectId);
                  var var = iSnap.As<ISoundstageVariation>();
                  if (var != null)
                  {
                     // A parent host's assigned suggested duration wins; otherwise the variation's
                     // DefaultDuration is used, not the 30-second fallback.
                     if (!GetParentSuggestedDuration(out duration))
                     {
                        duration = (double) var.DefaultDuration;
                     }
                     _pendingOperation = PendingOperation.AddClip;
                     return var;
                  }
                  throw new InvalidOperationException("Cannot init: iSnap.As<ISoundstageVariation>() is null");
               }
               throw new InvalidOperationException("Cannot init: Document cannot be opened. Guid: " + item.Record.Guid);
            }
            throw new InvalidOperationException("Cannot init. first IDbObject item in objData is null or its Record property is null");
         }

         if (data is IObjectsInDocument)
         {
            // Reads the objData property, which the setter has already set to the value being
            // loaded.
            var idoa = (IObjectsInDocument) objData;
            Document = idoa.Document;
            var iSnap = idoa.Document.GetObject(idoa.ObjectID);
            var var = iSnap.As<ISoundstageVariation>();
            if (var != null)
            {
               // Exactly three entries with a non-null third mean the editor was opened from a
               // timeline. The third id is the containing track, and the duration is that track's
               // duration for the clip at the variation's index.
               if ((idoa.AllObjects.Length == 3) && (idoa.AllObjects[2] != null))
               {
                  Log.Trace(false, "Opening SE from Timeline");
                  // via timeline
                  var clipSnap = idoa.Document.GetObject(idoa.AllObjects[2]);
                  var track = clipSnap.As<ITrack>();
                  if (track == null)
                  {
                     throw new InvalidOperationException("clip is not ISoundstageVariation");
                  }
                  // now just find index of track with such id
                  var clipPos = track.GetClipIndex(idoa.ObjectID);
                  duration = (double) track.GetDuration(clipPos);
               }
               else
               {
                  Log.Trace(false, "Opening SE from Smart");
                  // via openvariation
                  duration = (double) var.DefaultDuration;
               }
               _pendingOperation = PendingOperation.ModifyClip;
               return var;
            }
            throw new InvalidOperationException("clip is not ISoundstageVariation");
         }
         throw new InvalidOperationException("Cannot init. Expect objData as non-empty IList<IDbObject> or IObjectsInDocument");
      }

      /// <summary>
      /// Handles a parent model set or changed after loading; the duration changes only when the
      /// new parent suggests an assigned one.
      /// </summary>
      private void SoundstageExtEditorModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
      {
         double suggestedDurationSec;
         if ((e.PropertyName == "ParentModel") && GetParentSuggestedDuration(out suggestedDurationSec))
         {
            _extUiDuration = suggestedDurationSec;
         }
      }

      /// <summary>
      /// Returns true only when the parent implements INestedObjectEditorHost and its suggested
      /// duration is assigned; the out value is that duration in that case, otherwise 30.
      /// </summary>
      private bool GetParentSuggestedDuration(out double duration)
      {
         if (ParentModel is INestedObjectEditorHost)
         {
            var durationSnap = MTime.Unassigned;
            var host = ParentModel as INestedObjectEditorHost;
            durationSnap = host.GetSuggestedDuration();
            if (durationSnap.IsAssigned)
            {
               duration = durationSnap;
               return true;
            }
         }

         duration = 30; // default duration is always 30 seconds
         return false;
      }

      /// <summary>
      /// Looks up the soundstage service and the provider for the variation's ProviderID, and
      /// throws InvalidOperationException when either is missing; the objData setter catches this
      /// and shuts down.
      /// </summary>
      private static  ISoundstageProvider InitializeProvider(ISoundstageVariation variation)
      {
         var pss = PublicInterface.Get<ISoundstageService>();
         if (pss == null)
         {
            throw new InvalidOperationException("Cannot get implementation of ISoundstageService");
         }

         var provider = pss.GetProvider(variation.ProviderID);
         if (provider == null)
         {
            throw new InvalidOperationException("Cannot get provider from ISoundstageService. ProviderID: " + variation.ProviderID);
         }
         return provider;
      }

      #endregion

      #region Public properties (bound to XAML or defined by interface)

      public string Description
      {
         get { return "SoundstageExtEditor model"; }
      }

      public string ProviderName
      {
         get { return Provider.Name; }
      }

      /// <summary>
      /// Text shown in the view. When the provider is OK, the prompt format gets the operation word
      /// as {0} and the provider name as {1}; ModifyClip gives the Edit word, and AddClip and None
      /// give the Select word.
      /// </summary>
      public string UserViewPromptString
      {
         get
         {
            string prompt_str;
            if (Provider.State == Braveren.TaltaNia.SoundstageProviderState.OK)
            {
               string operation;
               if (_pendingOperation == PendingOperation.ModifyClip)
               {
                  operation = StringTranslator.GetString("SoundStage.ExtUi.Edit");
               }
               else
               {
                  operation = StringTranslator.GetString("SoundStage.ExtUi.Select");
               }
               prompt_str = StringTranslator.GetString("SoundStage.ExtUi.Prompt");

               return String.Format(prompt_str, operation, Provider.Name);
            }

            string error;
            // Every other state maps to a translated error format that gets only the provider name
            // as {0}; unlisted states fall back to the ActivationFailed text.
            switch (Provider.State)
            {
               case Braveren.TaltaNia.SoundstageProviderState.InitFailed:
                  error = "SoundStage.ExtUi.InitFailed";
                  break;

               case Braveren.TaltaNia.SoundstageProviderState.ExtUiAppNotValid:
                  error = "SoundStage.ExtUi.AppNotValid";
                  break;

               case Braveren.TaltaNia.SoundstageProviderState.ExtUiPluginNotValid:
                  error = "SoundStage.ExtUi.PluginNotValid";
                  break;

               case Braveren.TaltaNia.SoundstageProviderState.ExtUiAppCannotStart:
                  error = "SoundStage.ExtUi.AppCannotStart";
                  break;

               case Braveren.TaltaNia.SoundstageProviderState.ExtUiActivationBadData:
                  error = "SoundStage.ExtUi.ActivationBadData";
                  break;

               default:
                  error = "SoundStage.ExtUi.ActivationFailed";
                  break;
            }

            var firstPart = StringTranslator.GetString(error);
            
            return String.Format(firstPart, Provider.Name);
         }
      }

      public IDocument              Document { get; private set; }
      public IDocumentManager       DocumentManager { get; private set; }

      /// <summary>
      /// The model never reports unsaved changes; its writes go straight into the document through
      /// commands.
      /// </summary>
      public override bool Dirty { get { return false; } }

      private Braveren.TaltaNia.ISoundstageProvider Provider
      {
         get { return _provider; }
         set { _provider = value; }
      }
      
      /// <summary>
      /// Variation loaded by the objData setter; its Name is the middle step of the name precedence
      /// in both save methods.
      /// </summary>
      private Braveren.TaltaNia.ISoundstageVariation _currentVariation;

      #endregion

      #region Commands

      public ModelCommand CancelCommand { get; private set; }

      /// <summary>
      /// Cancelling drops any queued request, because Shutdown stops the timer and deactivates the
      /// external UI.
      /// </summary>
      private void ExecuteCancelCommand(object parameter)
      {
         Shutdown();
      }
      #endregion
   } //class
}
