/*
 * Shows the look applied to the selected title objects as an observable list of Detail entries,
 * each holding a property bag of fill, fill-spread and numeric parameters, and turns edits on
 * those properties into title commands run through CommandSequence. Title notifications either
 * rebuild the whole list through UpdateCurrentLook or patch single entries for added, reordered,
 * renamed, hidden or refilled details. Each edit first calls BeforeChange, which may duplicate a
 * look shared with unselected objects and remap every detail ID, so handlers must use the ID it
 * returns. Property change handlers find their detail by parsing the ID text stored on each
 * property.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.Commands;
using Braveren.TaltaNia.Commands.Sequence;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// CurrentLookID (-1 for none) and Details are the state every command handler reads; Adapter,
    /// Document, CommandSequence, CreateTitleCommand and IsMenuMode are not declared in this class
    /// and come from the base.
    /// </summary>
    public class LookAttributesModel : BaseTitleEditorModel, ILookAttributesModel
    {
        /// <summary>
        /// One row of the look's detail list, bound to the view through INotifyPropertyChanged;
        /// each setter raises its change event only when the value differs, except PropertyBag,
        /// which always raises.
        /// </summary>
        public class Detail : INotifyPropertyChanged
        {
            /// <summary>
            /// Owning model; the Delete and ToggleVisibility commands forward their parameter to
            /// it, and nothing happens when it is null.
            /// </summary>
            private LookAttributesModel _myModel;

            private ModelCommand            _DeleteDetailCommand;
            private ICommand                _ToggleDetailVisibilityCommand;

            private string                  _name;
            public DetailTypes              _detailType;
            private string		            _displayName;
            private bool                    _isExpanded = true;
            private bool                    _isVisible = true;
            /// <summary>
            /// Stays -1 until the model assigns the titler's detail ID; BeforeChange may later
            /// replace it with the ID of a duplicated look's detail.
            /// </summary>
            private int                     _id = -1;
            private bool                    _canDelete = true;
            /// <summary>
            /// Replaced as a whole by the model when the detail's parameters are reloaded, rather
            /// than edited entry by entry.
            /// </summary>
            private ValuePropertyBag        _bag = new ValuePropertyBag();

            /// <summary>
            /// Both commands get null as their second delegate; whether deletion is allowed is
            /// exposed through CanDelete instead.
            /// </summary>
            public Detail(LookAttributesModel model)
            {
                _myModel = model;

                _ToggleDetailVisibilityCommand = new ModelCommand(ToggleDetailVisibilityCommandExec, null);

                _DeleteDetailCommand = new ModelCommand(DeleteDetailCommandCommandExec, null);
            }

            public ICommand DeleteDetailCommand
            {
                get { return _DeleteDetailCommand; }
            }

            void DeleteDetailCommandCommandExec(object Parameter)
            {
                if (_myModel != null)
                {
                    // The parameter is passed on unchanged; the model acts only when it is a boxed
                    // int detail ID.
                    _myModel.DeleteDetailCommandCommandExec(Parameter);
                }
            }

            public ICommand ToggleDetailVisibilityCommand
            {
                get { return _ToggleDetailVisibilityCommand; }
            }
            void ToggleDetailVisibilityCommandExec(object Parameter)
            {
                if (_myModel != null)
                {
                    _myModel.ToggleDetailVisibilityCommandExec(Parameter);
                }
            }

            public string Name
            {
                get { return _name; }
                set
                {
                    if (_name != value)
                    {
                        _name = value;
                        OnPropertyChanged("Name");
                    }
                }
            }

            public DetailTypes DetailType
            {
                get { return _detailType; }
                internal set
                {
                    if (_detailType != value)
                    {
                        _detailType = value;
                        OnPropertyChanged("DetailType");
                    }
                }
            }

            public string DisplayName
            {
                get { return _displayName; }
                set
                {
                    if (_displayName != value)
                    {
                        _displayName = value;
                        OnPropertyChanged("DisplayName");
                    }
                }
            }

            /// <summary>
            /// Raises the DisplayName notification without changing the value, so bindings re-read
            /// the current string.
            /// </summary>
            public void RefreshDisplayName()
            {
                OnPropertyChanged("DisplayName");
            }

            public bool IsExpanded
            {
                get { return _isExpanded; }
                set
                {
                    if (_isExpanded != value)
                    {
                        _isExpanded = value;
                        OnPropertyChanged("IsExpanded");
                    }
                }
            }

            public bool IsVisible
            {
                get { return _isVisible; }
                set
                {
                    if (_isVisible != value)
                    {
                        _isVisible = value;
                        OnPropertyChanged("IsVisible");
                    }
                }
            }

            public int ID
            {
                get { return _id; }
                set
                {
                    if (_id != value)
                    {
                        _id = value;
                        OnPropertyChanged("ID");
                    }
                }
            }

            public bool CanDelete
            {
                get { return _canDelete; }
                set
                {
                    if (_canDelete != value)
                    {
                        _canDelete = value;
                        OnPropertyChanged("CanDelete");
                    }
                }
            }

            /// <summary>
            /// Set by the model after building a fresh bag; raising unconditionally makes the view
            /// rebind even when the same bag instance is assigned again.
            /// </summary>
            public ValuePropertyBag PropertyBag
            {
                get { return _bag; }
                internal set
                {
                    _bag = value;
                    OnPropertyChanged("PropertyBag");
                }
            }

            /// <summary>
            /// False when there is no bag; otherwise the bag's own flag decides.
            /// </summary>
            public bool HasActiveChildren
            {
                get
                {
                    return (PropertyBag != null) && (PropertyBag.HasActiveChildren);
                }
            }

            private void OnPropertyChanged(String PropertyName)
            {
                if (PropertyChanged != null)
                {
                    PropertyChanged(this, new PropertyChangedEventArgs(PropertyName));
                }
            }

            public event PropertyChangedEventHandler PropertyChanged;
        }

        /// <summary>
        /// Order matters: the CurrentLookID setter calls OnCanExecuteChanged on SaveLookCommand,
        /// and SetNoLook's Details assignment can do the same on AddDetailCommand, so both commands
        /// must exist before CurrentLookID is first assigned.
        /// </summary>
        public LookAttributesModel()
        {
            // When this is null, AddDetailCommandCanExec allows every add.
            _pixieHandler = PublicInterface.Get<IPixieHandler>();

            AddDetailCommand     = new ModelCommand(AddDetailCommandCommandExec, AddDetailCommandCanExec);

            SaveLookCommand      = new ModelCommand(SaveLookCommandExec,      SaveLookCommandCanExec);

            CurrentLookID        = -1;

            SetNoLook();

            // The translated labels are cached once; GetSelectedSpreadValue finds the spread
            // property by comparing its Name with _fillSpreadString.
            _fillString = StringTranslator.GetString("Titler.Fill");
            _fillSpreadString = StringTranslator.GetString("Titler.FillSpread");
        }

        /// <summary>
        /// Empty state: no look ID, a translated placeholder name, no details and a disabled view;
        /// UpdateCurrentLook and ResetModel fall back to it.
        /// </summary>
        private void SetNoLook()
        {
            CurrentLookID = -1;
            LookName = StringTranslator.GetString("Braveren.NGStudio.EditorsComponents.TitleEditorComponents.NoCurrentLook");
            Details = null;
            IsViewEnabled = false;
        }

        #region Command Handling

        public ICommand AddDetailCommand { get; private set; }

        /// <summary>
        /// The parameter must be a boxed DetailTypes, or the cast throws. BeforeChange(-1) only
        /// makes the look private or applies it to the selection, as no existing detail ID needs
        /// remapping. Details is not changed here; UpdateDetailAdded inserts the entry when a
        /// DetailAdded notification arrives.
        /// </summary>
        void AddDetailCommandCommandExec(object parameter)
        {
            DetailTypes detailType = (DetailTypes)parameter;
            BeforeChange(-1);
            IAddDetailTitleCommand titleCommand = CreateTitleCommand<IAddDetailTitleCommand>();
            if (titleCommand == null)
            {                
                return;
            }
            titleCommand.DetailType = detailType;
            CommandSequence.Execute(titleCommand);
            // Re-queries can-execute so the per-type limit in AddDetailCommandCanExec is checked
            // again against the current list.
            UpdateAddButtonsCanExecute();
        }

        /// <summary>
        /// Without the unlimited-details feature only one detail per DetailTypes value is allowed:
        /// with a Face in Details, adding Face is disabled while Edge and Shadow stay enabled. With
        /// no feature handler or no list, adding is always allowed.
        /// </summary>
        bool AddDetailCommandCanExec(object parameter)
        {
            bool canExec = true;
            if (_pixieHandler != null)
            {
                if (!_pixieHandler.IsFeatureEnabled(PixieFeatureenum.FEATURE_TITLER_UNIMITED_DETAILS))
                {
                    DetailTypes detailType = (DetailTypes)parameter;
                    if (Details != null)
                    {
                        if (Details.FirstOrDefault(p => p.DetailType == detailType) != null)
                        {
                            canExec = false;
                        }
                    }
                }
            }
            return canExec;
        }

        /// <summary>
        /// Only a boxed int is handled. The color picker is hidden first, BeforeChange maps the ID
        /// onto a possibly duplicated look, and the entry is removed from Details before the
        /// command runs, so the list shows the removal at once and CollectionChanged recalculates
        /// CanDelete.
        /// </summary>
        void DeleteDetailCommandCommandExec(object Parameter)
        {
            if ((Parameter is int))
            {
                int detailId = (int)Parameter;
                HideColorPicker();
                detailId = BeforeChange(detailId);
                UpdateDeleteDetail(detailId);
                IDeleteDetailTitleCommand titleCommand = CreateTitleCommand<IDeleteDetailTitleCommand>();
                if (titleCommand == null)
                {
                    return;
                }
                titleCommand.DetailId = detailId;
                CommandSequence.Execute(titleCommand);
            }
        }

        /// <summary>
        /// The command carries the detail's IsVisible value as it stands and doesn't invert it; the
        /// detail is looked up with the remapped ID, so the entry of a duplicated look is found.
        /// </summary>
        void ToggleDetailVisibilityCommandExec(object parameter)
        {
            if (parameter.GetType() == typeof(int))
            {
                int detailId = (int)parameter;
                detailId = BeforeChange(detailId);
                Detail detail = FindDetail(detailId);
                if (detail != null)
                {
                    ISetObjectVisibilityTitleCommand titleCommand = CreateTitleCommand<ISetObjectVisibilityTitleCommand>();
                    if (titleCommand == null)
                    {
                        return;
                    }
                    titleCommand.ObjectId = detailId;
                    titleCommand.IsVisible = detail.IsVisible;
                    CommandSequence.Execute(titleCommand);
                }
            }
        }

        public ICommand SaveLookCommand { get; private set; }

        /// <summary>
        /// Does nothing without a current look. The dialog starts in the looks folder under the
        /// operator manager's content path when that service exists, and the chosen name gets its
        /// extension forced to .ixLook.
        /// </summary>
        void SaveLookCommandExec(object Parameter)
        {
            if (CurrentLookID == -1)
            {
                return;
            }

            System.Windows.Forms.SaveFileDialog saveDialog = new System.Windows.Forms.SaveFileDialog();

            const string ixLookExt = ".ixLook";

            saveDialog.Filter = "Titler Look Files (*" + ixLookExt + ")|";
            saveDialog.DefaultExt = ixLookExt;
            // Left off because ChangeExtension below sets the extension whenever the dialog
            // returns OK.
            saveDialog.AddExtension = false;
            saveDialog.OverwritePrompt = true;
            saveDialog.Title = StringTranslator.GetString("Titler.SaveLook");
            saveDialog.FileName = LookName;

            IOperatorManager operManager = PublicInterface.Get<IOperatorManager>();
            if (operManager != null)
            {
                saveDialog.InitialDirectory = System.IO.Path.GetFullPath(System.IO.Path.Combine(operManager.ContentPath, @"MotionTitles/-Looks/My Looks"));;
            }
            System.Windows.Forms.DialogResult Ret = saveDialog.ShowDialog();
            if (Ret == System.Windows.Forms.DialogResult.OK)
            {
                ISaveLookTitleCommand titleCommand = CreateTitleCommand<ISaveLookTitleCommand>();
                if (titleCommand == null)
                {
                    return;
                }
                // No BeforeChange here: saving writes the current look as it is, without
                // duplicating it.
                titleCommand.LookId = CurrentLookID;
                // be defensive: the user may have typed something stupid 
                // as the filename, such as "foo.lok" instead of "foo"
                string fileName = System.IO.Path.ChangeExtension(saveDialog.FileName, ixLookExt);
                titleCommand.FileName = fileName;
                CommandSequence.Execute(titleCommand);
            }
        }

        /// <summary>
        /// Re-evaluated each time CurrentLookID is set, since its setter raises CanExecuteChanged.
        /// </summary>
        bool SaveLookCommandCanExec(object Parameter)
        {
            return (CurrentLookID != -1);
        }

        #endregion

        #region Public Properties

        private string _lookName = "";
        private int _currentLookID = -1;

        /// <summary>
        /// True only after UpdateCurrentLook has built a detail list; SetNoLook turns it off.
        /// </summary>
        public bool IsViewEnabled
        {
            get
            {
                return _isViewEnabled;
            }
            private set
            {
                _isViewEnabled = value;
                OnPropertyChanged("IsViewEnabled");
            }
        }

        /// <summary>
        /// Raises the change event even when the same name is assigned again.
        /// </summary>
        public string LookName
        {
            get
            {
                return _lookName;
            }
            set
            {
                _lookName = value;
                OnPropertyChanged("LookName");
            }
        }

        /// <summary>
        /// Replacing the collection re-checks the add command, since the one-per-type limit depends
        /// on the list's contents. The CollectionChanged handler is attached by UpdateCurrentLook,
        /// not here.
        /// </summary>
        public ObservableCollection<Detail> Details
        {
            get
            {
                return _details;
            }
            internal set
            {
                _details = value;
                OnPropertyChanged("Details");
                UpdateAddButtonsCanExecute();
            }
        }

        #endregion

        #region Private Property Helpers

        /// <summary>
        /// Doubles are shown scaled by this factor and divided by it before being sent: a value of
        /// 0.25 with step 0.01 appears as 25 with step 1, and a slider at 40 is sent as 0.4.
        /// </summary>
        const double _multiFactor = 100;
        private bool _isViewEnabled = false;
        private ObservableCollection<Detail> _details = null;
        /// <summary>
        /// Set by UpdateCurrentLook before any property bag is built; CreateFillSpreadProperty
        /// offers the spread list only while it is true.
        /// </summary>
        private bool _lookAppliedToOnlyTextLayer;
        private IPixieHandler _pixieHandler = null;

        private string _fillString;
        private string _fillSpreadString;
        
        /// <summary>
        /// With the unlimited-details feature the can-execute result is always true, so there is
        /// nothing to re-query.
        /// </summary>
        void UpdateAddButtonsCanExecute()
        {
            if (_pixieHandler != null)
            {
                if (_pixieHandler.IsFeatureEnabled(PixieFeatureenum.FEATURE_TITLER_UNIMITED_DETAILS))
                {
                    return;
                }
            }
            ((ModelCommand)AddDetailCommand).OnCanExecuteChanged();
        }

        /// <summary>
        /// -1 means no look. Every assignment, even of an unchanged value, tells the save command
        /// to re-query, which keeps SaveLookCommandCanExec in step.
        /// </summary>
        private int CurrentLookID
        {
            get
            {
                return _currentLookID;
            }
            set
            {
                _currentLookID = value;
                ((ModelCommand)SaveLookCommand).OnCanExecuteChanged();
            }
        }

        #endregion

        #region IModel Implementation

        public override string Description
        {
            get { return "Look Attributes Model"; }
        }

        /// <summary>
        /// Calls the base shutdown, then passes this instance and a label to
        /// MemDebug.ShouldCollect; returns true regardless of the base result.
        /// </summary>
        public override bool Shutdown()
        {
            base.Shutdown();
            MemDebug.ShouldCollect(this, "TitleEditorModel", typeof(LookAttributesModel).Name + " Model");
            return true;
        }

        #endregion //IModel Implementation

        #region Public Methods

        /// <summary>
        /// Ignores null or empty names. BeforeChange runs before CurrentLookID is read, so when the
        /// look gets duplicated the rename targets the new copy used by the selection.
        /// </summary>
        public void RenameLookCommand(string NewName)
        {
            if ((NewName == null) || (NewName == ""))
            {
                return;
            }
            BeforeChange(-1);
            ISetParameterTitleCommand titleCommand = CreateTitleCommand<ISetParameterTitleCommand>();
            if (titleCommand == null)
            {
                return;
            }
            titleCommand.ObjectId = CurrentLookID;
            titleCommand.ParameterName = "Name";
            titleCommand.ParameterValue = NewName;
            CommandSequence.Execute(titleCommand);
        }

        /// <summary>
        /// Negative IDs are rejected; the ID returned by BeforeChange, not the caller's, is the one
        /// renamed.
        /// </summary>
        public void RenameDetailCommand(string NewName, int DetailID)
        {
            if ((NewName == null) || (NewName == "") || (DetailID < 0))
            {
                return;
            }
            DetailID = BeforeChange(DetailID);
            ISetParameterTitleCommand titleCommand = CreateTitleCommand<ISetParameterTitleCommand>();
            if (titleCommand == null)
            {
                return;
            }
            titleCommand.ObjectId = DetailID;
            titleCommand.ParameterName = "Name";
            titleCommand.ParameterValue = NewName;
            CommandSequence.Execute(titleCommand);
        }

        /// <summary>
        /// Indices are positions in Details. BeforeChange runs first and rewrites every Detail.ID
        /// in place, so the insert-after IDs read below are already the remapped ones. Example with
        /// IDs [10, 20, 30]: dropping index 2 before index 1 gives InsertAfterId 10; before index 0
        /// gives -1 (front); after index 1 gives 20. The list itself moves later, in
        /// UpdateDetailOrder.
        /// </summary>
        public void MoveDetailsCommand(int sourceTargetIndex, int dropTargetIndex, bool droppedAfterTargetIndex)
        {
            int detailIdToMove = BeforeChange(Details[sourceTargetIndex].ID);
            int InsertAfterId;
            if (droppedAfterTargetIndex)
            {
                InsertAfterId = Details[dropTargetIndex].ID;// Store ID before it's potentially destroyed
            }
            else if (dropTargetIndex == 0)
            {
                InsertAfterId = -1;
            }
            else
            {
                InsertAfterId = Details[dropTargetIndex - 1].ID;// Store ID before it's potentially destroyed
            }

            IReorderDetailTitleCommand titleCommand = CreateTitleCommand<IReorderDetailTitleCommand>();
            if (titleCommand == null)
            {
                return;
            }
            titleCommand.LookId = CurrentLookID;
            titleCommand.DetailId = detailIdToMove;
            titleCommand.InsertAfterDetailId = InsertAfterId;
            CommandSequence.Execute(titleCommand);
        }

        /// <summary>
        /// While a value is still changing the command is simulated and queued with ExecuteAsync;
        /// the final value runs synchronously.
        /// </summary>
        private void SetFillVideoMarkInCommand(int detailId, double markIn, bool simulate)
        {
            ISetFillVideoMarkInTitleCommand titleCommand = CreateTitleCommand<ISetFillVideoMarkInTitleCommand>();
            if (titleCommand == null)
            {
                return;
            }
            titleCommand.DetailId = detailId;
            titleCommand.MarkIn = markIn;
            titleCommand.Simulate = simulate;

            if (simulate)
            {
	            CommandSequence.ExecuteAsync(titleCommand, null, null);
            }
            else
            {
	            CommandSequence.Execute(titleCommand);
            }
        }


        /// <summary>
        /// Goes straight to the titler, bypassing CommandSequence and BeforeChange, so a shared
        /// look is not duplicated for it.
        /// </summary>
        public void ExpandDetail(int DetailId, bool IsExpanded)
        {
            if (Adapter == null)
            {
                return;
            }

            Adapter.Titler.ExpandDetail(DetailId, IsExpanded);
        }

        #endregion //Public Methods

        #region Event Handling

        /// <summary>
        /// Collects all notifications first and rebuilds the list at most once at the end. Scene
        /// changes, deletions, and added objects or removed connections whose parameter isn't
        /// "input" force a rebuild; detail additions, reorders, visibility and some parameter
        /// changes patch entries directly.
        /// </summary>
        public override void OnTitleChangedUIThread(TitleChangedEventArgs changedArgs)
        {
            base.OnTitleChangedUIThread(changedArgs);

            bool DetailsChanged = false;

            foreach (TitleChangedInfo changedInfo in changedArgs.ChangedObjectIds)
            {
                switch (changedInfo.type)
                {
                    case TitlerNotificationTypes.SceneChange:
                        DetailsChanged = true;
                        break;

                    case TitlerNotificationTypes.ObjectDeleted:
                        // Forgetting the look ID makes UpdateCurrentLook rebuild even when the
                        // titler reports the same look as before, since it skips rebuilding only
                        // when the IDs match.
                        CurrentLookID = -1;
                        DetailsChanged = true;
                        break;

                    case TitlerNotificationTypes.ConnectionRemoved:
                    case TitlerNotificationTypes.ObjectAdded:
                        if (changedInfo.Parameter != "input")
                        {
                            DetailsChanged = true;
                        }
                        break;

                    // Here ObjectId1 is the look, ObjectId2 the new detail and ObjectId3 the
                    // detail to insert after.
                    case TitlerNotificationTypes.DetailAdded:
                        UpdateDetailAdded(changedInfo.ObjectId1, changedInfo.ObjectId2, changedInfo.ObjectId3);
                        break;

                    // The order differs from DetailAdded: ObjectId1 is the detail, ObjectId2 the
                    // look, ObjectId3 the insert-after detail.
                    case TitlerNotificationTypes.DetailOrderChanged:
                        UpdateDetailOrder(changedInfo.ObjectId1, changedInfo.ObjectId2, changedInfo.ObjectId3);
                        break;

                    case TitlerNotificationTypes.ObjectsVisibleChange:
                        UpdateDetailVisibility(changedInfo.ObjectId1);
                        break;

                    // Only Name and Fill are handled; other parameter names change nothing here.
                    case TitlerNotificationTypes.ParameterChange:
                        if (changedInfo.Parameter == "Name")
                        {
                            UpdateObjectName(changedInfo.ObjectId1);
                        }
                        else if (changedInfo.Parameter == "Fill")
                        {
                            UpdateDetail(changedInfo.ObjectId1);
                        }
                        break;

                    default:
                        break;
                }
            }

            if (DetailsChanged)
            {
                UpdateCurrentLook();
            }
        }

        public override void OnDocumentSet()
        {
            // nothing to do, wait for document change notification
        }

        protected override void ForceDocumentUpdate()
        {
            // this operation is lengthy
            // if it's part of a sequence, commands that require fresh values from working file will serialize correctly
            UpdateDocument();
        }
        
        /// <summary>
        /// Every document change other than attaching the clip asset list, closing, or destroying a
        /// clip asset leads to UpdateDocument.
        /// </summary>
        public override void OnDocumentChangedUIThread(IDocument document, DocumentChangedEventArgs changedArgs)
        {
            base.OnDocumentChangedUIThread(Document, changedArgs);
            
            // exclude change types we don't care about
            if (changedArgs.ChangeType == DocumentChangeType.ClipAssetListAttached
                || changedArgs.ChangeType == DocumentChangeType.Close
                || changedArgs.ChangeType == DocumentChangeType.ClipAssetDestroyed)
            {
                return;
            }

            UpdateDocument();
        }
        
        /// <summary>
        /// Needs an adapter, a detail list and a document. Only refresh entries for the adapter's
        /// source object matter; for them each fill clip property is re-checked with CheckInputs,
        /// and one whose input clip changed is removed and reinserted at the same index so the view
        /// rebinds to the updated FillClip.
        /// </summary>
        private void UpdateDocument()
        {
            if (Adapter == null)
            {
                return;
            }

            if ((Details == null) || (Document == null))
            {
                return;
            }

            bool updatedValues = false;

            // for each detail (layer in monikerspeak)
            // check if a modified target clip refers to it
            IList<ObjectChangedInfo> propertiesChanged = Document.Refresh();
            foreach (var changeInfo in propertiesChanged)
            {
                if (changeInfo.ObjectId == Adapter.SourceID)                
                {
                    foreach (Detail singleViewDetail in Details)
                    {
                        // get fill clip parameter
                        int propertyIndex = 0;
                        foreach (ValuePropertyBase valueProperty in singleViewDetail.PropertyBag)
                        {
                            if (valueProperty is ValuePropertyFillClip)
                            {
                                ValuePropertyFillClip clipProp = valueProperty as ValuePropertyFillClip;
                                FillClip fillClip = clipProp.Value;
                                // Holds the result of the most recently checked clip; it decides
                                // whether the loop over refresh entries stops after this pass.
                                updatedValues = CheckInputs(fillClip);
                                if (updatedValues)
                                {
                                    // remove nd insert to replace bound object
                                    singleViewDetail.PropertyBag.RemoveAtProperty(propertyIndex);
                                    singleViewDetail.PropertyBag.InsertProperty(propertyIndex, clipProp);
                                    break;// don't modify underlying collection (detail list) by repeatedly accessing it's element - this would invalidate the loop
                                }
                            }
                            propertyIndex++;
                        }
                    }
                    if (updatedValues)
                    {
                        // we invalidated the detail collection => restart loop
                        break;
                    }
                }
            }
        }

        public override void ResetModel()
        {
            HideColorPicker();
            SetNoLook();
        }

        public override void InitializeModel()
        {
            UpdateCurrentLook();
        }

        #endregion //Event Handling

        #region Private Methods
        /// <summary>
        /// Makes the selection own the look before an edit. If unselected objects also use it, the
        /// look is duplicated, applied to the selection, and details are matched by position: with
        /// old details 10, 11 and new 40, 41, BeforeChange(11) returns 41 and the entries become 40
        /// and 41 with hints "40" and "41". If other selected objects use other looks, the current
        /// look is applied to them and IDs stay. -1 and failed duplication return the ID unchanged.
        /// </summary>
        private int BeforeChange(int DetailID)
        {
            if (Adapter == null)
            {
                return DetailID;
            }

            int retID = DetailID;

            if (Adapter.Titler.IsLookUsedByNonSelectedObjects())
            {
                ResDebug.wPrintf(RD.User, RD.Info, "LookAttributesModel::BeforeChange: duplicating look\n");
                int newLookId = Adapter.Titler.DuplicateLook(CurrentLookID);
                if (newLookId != -1)
                { 
	                Adapter.Titler.ApplyLookToSelected(newLookId, true);

	                // Associate old IDs with new IDs
	                Dictionary<int, int> idMapping = new Dictionary<int, int>();
	                // Pairing relies on the duplicate listing its details in the same order as the
	                // original.
	                long count = Adapter.Titler.GetLookDetailCount(CurrentLookID);
	                for (int i = 0; i < count; i++)
	                {
	                    int oldId = Adapter.Titler.GetLookDetail(CurrentLookID, i);
	                    int newId = Adapter.Titler.GetLookDetail(newLookId, i);
	                    idMapping.Add(oldId, newId);
	                }
	                // Map the looking up ID
	                if (DetailID != -1)
	                {
	                    retID = idMapping[DetailID];
	                }
	                // Update the mapping and hints in the detail list
	                foreach (Detail detail in Details)
	                {
	                    // Each listed Detail is looked up in the mapping. Hints are rewritten
	                    // because the fill and spread handlers parse Hint back into the detail ID.
	                    int newId = idMapping[detail.ID];
	                    // Make sure the FillClip source holder gets the right ID, too.
	                    foreach (ValuePropertyBase prop in detail.PropertyBag)
	                    {
	                        prop.Hint = newId.ToString();
	                    }
	                    detail.ID = newId;
	                }
	                // From here on CurrentLookID names the copy, so callers reading it after
	                // BeforeChange target the new look.
	                CurrentLookID = newLookId;
                }
            }
            else if (Adapter.Titler.DoesSelectionIncludeOtherLooks())
            {
                ResDebug.wPrintf(RD.User, RD.Info, "LookAttributesModel::BeforeChange: apply look to selected\n");
                Adapter.Titler.ApplyLookToSelected(CurrentLookID, false);
            }
            return retID;
        }

        /// <summary>
        /// A change to the current look's name updates LookName; a detail rename sets Name and
        /// DisplayName to the titler's raw name, without TranslateDetailname.
        /// </summary>
        private void UpdateObjectName(int ObjectID)
        {
            // Update Current Look(object rename)
            if (ObjectID == CurrentLookID)
            {
                LookName = GetObjectName(ObjectID);
            }
            else if ((Adapter != null) && (Adapter.Titler.GetObjectType(ObjectID) == TitlerObjectTypes.Detail))
            //Update Look Detail (Detail rename)      		
            {
                Detail detail = FindDetail(ObjectID);
                if (detail != null)
                {
                    detail.Name = GetObjectName(ObjectID);
                    detail.DisplayName = detail.Name;
                }
            }
        }

        /// <summary>
        /// An unknown ID means the list doesn't hold this detail, so the whole look is reloaded
        /// instead. Otherwise the entry's fields are refreshed and its property bag rebuilt,
        /// replacing the previous bag.
        /// </summary>
        private void UpdateDetail(int detailId)
        {
            Detail detail = FindDetail(detailId);
            if (detail == null)
            {
                // we haven't set up look detail list yet => most probably nothing to update
                UpdateCurrentLook();
                return;
            }

            if (Adapter == null)
            {
                return;
            }
            ILookDetail newDetail = Adapter.Titler.GetLookDetail(detailId);
            if ((newDetail == null) || (newDetail.ID != detail.ID)) // safety - discard detail with invalid data
            {
                return;
            }

            bool ignoreFill = IgnoreFillDetail();
            detail.ID = newDetail.ID;
            detail.IsVisible = newDetail.IsVisible;
            detail.IsExpanded = newDetail.IsExpanded;
            detail.Name = newDetail.Name;
            detail.DisplayName = TranslateDetailname(newDetail.Name);
            detail.PropertyBag = CreatePropertyBag(newDetail.ParameterValues, detail.ID, ignoreFill);
        }
        

        private string GetObjectName(int ObjectID)
        {
            if (Adapter == null)
            {
                return string.Empty;
            }

            return Adapter.Titler.GetObjectName(ObjectID);
        }

        /// <summary>
        /// Removing raises CollectionChanged, which recalculates CanDelete and the add command
        /// state. No-op when the ID isn't listed.
        /// </summary>
        private void UpdateDeleteDetail(int DetailID)
        {
            Detail detail = FindDetail(DetailID);
            if (detail != null)
            {
                Details.Remove(detail);
            }
        }

        /// <summary>
        /// Linear search returning the first entry with the ID, or null when there is no list or no
        /// match.
        /// </summary>
        private Detail FindDetail(int DetailID)
        {
            if (Details == null)
            {
                return null;
            }

            foreach (Detail detail in Details)
            {
                if (detail.ID == DetailID)
                {
                    return detail;
                }
            }

            return null;
        }
        


        /// <summary>
        /// Only detail objects are handled; the flag is read back from the titler rather than
        /// toggled locally.
        /// </summary>
        private void UpdateDetailVisibility(int ID)
        {
            if ((Adapter != null) && (Adapter.Titler.GetObjectType(ID) == TitlerObjectTypes.Detail))
            {
                Detail detail = FindDetail(ID);
                if (detail != null)
                {
                    detail.IsVisible = Adapter.Titler.IsObjectVisible(ID);
                }
            }
        }

        /// <summary>
        /// Ignored for other looks, a -1 detail, a missing adapter, or a detail already listed,
        /// which keeps an entry from being inserted twice. CanDelete isn't set here; the
        /// CollectionChanged handler sets it after insertion.
        /// </summary>
        private void UpdateDetailAdded(int LookID, int NewDetailID, int InsertAfterID)
        {
            if (LookID != CurrentLookID)
            {
                return;
            }

            if (NewDetailID == -1)
            {
                return;
            }

            if (Adapter == null)
            {
                return;
            }
            foreach (Detail detail in Details)
            {
                if (detail.ID == NewDetailID)
                {
                    return;
                }
            }
            ILookDetail newDetail = Adapter.Titler.GetLookDetail(NewDetailID);
            if (newDetail == null)
            {
                return;
            }

            bool ignoreFill = IgnoreFillDetail();

            Detail model = new Detail(this);
            model.ID = newDetail.ID;
            model.IsVisible = newDetail.IsVisible;
            model.IsExpanded = newDetail.IsExpanded;
            model.Name = newDetail.Name;
            model.DisplayName = TranslateDetailname(newDetail.Name);
            model.PropertyBag = CreatePropertyBag(newDetail.ParameterValues, model.ID, ignoreFill);

            // The name checks run in order Face, Edge, Shadow without else, so the last match
            // wins: a name containing both Edge and Shadow becomes Shadow; with no match
            // DetailType keeps its default.
            if (newDetail.Name.IndexOf("Face", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                model.DetailType = DetailTypes.Face;
            }
            if (newDetail.Name.IndexOf("Edge", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                model.DetailType = DetailTypes.Edge;
            }
            if (newDetail.Name.IndexOf("Shadow", StringComparison.InvariantCultureIgnoreCase) >= 0)
            {
                model.DetailType = DetailTypes.Shadow;
            }

            // Positioning example with [A, B, C]: InsertAfterID -1 puts the new entry first; after
            // B (index 1) it is inserted at 2; after C (index 2) the index 3 reaches Count and it
            // is appended. An unlisted insert-after ID gives IndexOf -1, so it goes to index 0 of
            // a non-empty list.
            if (InsertAfterID == -1)
            {
                Details.Insert(0, model);
                return;
            }

            Detail InsertAfterDetail = FindDetail(InsertAfterID);
            int index = Details.IndexOf(InsertAfterDetail);
            if (index + 1 >= Details.Count)
            {
                Details.Add(model);
                return;
            }
            Details.Insert(index + 1, model);
        }

        /// <summary>
        /// Ignored for other looks or unlisted details. Example with [A, B, C, D]: A after C gives
        /// NewIndex 3 and Move(0, 2), giving [B, C, A, D], since C shifts down once A is taken out;
        /// D after A gives Move(3, 1), giving [A, D, B, C]; B after D gives NewIndex 4, so B is
        /// appended and its old slot removed, giving [A, C, D, B]. -1 moves the entry to the front.
        /// </summary>
        private void UpdateDetailOrder(int DetailID, int LookID, int InsertAfterID)
        {
            if (LookID != CurrentLookID)
            {
                return;
            }

            Detail detail = FindDetail(DetailID);
            if (detail == null)
            {
                return;
            }

            int OldIndex = Details.IndexOf(detail);

            if (InsertAfterID != -1)
            {
                Detail InsertAfterDetail = FindDetail(InsertAfterID);
                int NewIndex = Details.IndexOf(InsertAfterDetail) + 1;
                if (NewIndex >= Details.Count)
                {
                    // The same instance is briefly listed twice; RemoveAt(OldIndex) removes the
                    // earlier copy because the appended one sits at the end.
                    Details.Add(Details[OldIndex]);
                    Details.RemoveAt(OldIndex);
                    return;
                }
                Details.Move(OldIndex, OldIndex < NewIndex ? NewIndex - 1 : NewIndex);
            }
            else
            {
                Details.Move(OldIndex, 0);
            }

        }

        /// <summary>
        /// True if any selected object is a group; UpdateCurrentLook won't create a default look
        /// for such a selection.
        /// </summary>
        private bool DoesSelectionContainGroup()
        {
            if (Adapter == null)
            {
                return false;
            }

            uint count = Adapter.Titler.GetSelectedObjectCount();
            for (uint i = 0; i < count; i++)
            {
                int ObjectID = Adapter.Titler.GetSelectedObject(i);
                if (Adapter.Titler.GetObjectType(ObjectID) == TitlerObjectTypes.Group)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Asks the titler which look the selection shares. When none is found, a default look is
        /// created and applied if the selection accepts looks and has no group; otherwise the empty
        /// state is shown. An unchanged look keeps the existing list outside menu mode. Otherwise
        /// every detail is built into a local collection that replaces Details in one assignment.
        /// </summary>
        void UpdateCurrentLook()
        {
            if (Adapter == null)
            {
                return;
            }

            int CurrID = Adapter.Titler.CalculateCurrentLook();

            // The color picker may be editing a detail of the old look, so it is hidden when the
            // look changes or disappears.
            if ((CurrID == -1) || (CurrentLookID != CurrID))
            {
                HideColorPicker();
            }

            if (CurrID == -1)
            {
                // look may be -1 if we haven't prepared mixed look properly
                // or if look has been deleted
                if (Adapter.Titler.DoesSelectionAcceptLooks() && !DoesSelectionContainGroup())
                {
                    ResDebug.wPrintf(RD.User, RD.Info, "LookAttributesModel::UpdateCurrentLook: creating default look - start\n");
                    // The new default look is applied to the selection at once, and the rest of
                    // the method continues with its ID as if it had been found.
                    CurrID = Adapter.Titler.CreateDefaultLook();
                    Adapter.Titler.ApplyLookToSelected(CurrID, false);
                    ResDebug.wPrintf(RD.User, RD.Info, "LookAttributesModel::UpdateCurrentLook: creating default look - done\n");
                }
                else
                {
                    SetNoLook();
                    return;
                }
            }
            
            if (CurrentLookID == CurrID && !IsMenuMode)
            {
                // do not update the look detail list if it the look didn't change,
                // but always update in menu mode! (disc direct menu has only one look,
                // but this won't be discovered by the above logic)
                return;
            }
            
            CurrentLookID = CurrID;

            // Must be set before CreatePropertyBag runs below, because CreateFillSpreadProperty
            // reads it.
            _lookAppliedToOnlyTextLayer = Adapter.Titler.DoesSelectionIncludeNonTextLayerObject() == false;

            // Evaluated once for the whole look and shared by every detail's bag.
            bool ignoreFill = IgnoreFillDetail();

            LookName = GetObjectName(CurrentLookID);

            // all of the below can fail, use local copy first
            // a more thorough solution to get rid of an expensive copy of a list of things we already have in the view is welcomed
            ObservableCollection<Detail> newLookDetailValueProperties = new ObservableCollection<Detail>();
            // Details come in the titler's order, which becomes the list order.
            IList<ILookDetail> parameterList = Adapter.Titler.GetLookDetails(CurrentLookID);
            foreach (Braveren.TaltaNia.ILookDetail parameter in parameterList)
            {
                Detail model = new Detail(this);
                model.ID = parameter.ID;
                model.IsVisible = parameter.IsVisible;
                model.Name = parameter.Name;
                model.DisplayName = TranslateDetailname(parameter.Name);
                if (model.Name.IndexOf("Face", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    model.DetailType = DetailTypes.Face;
                }
                if (model.Name.IndexOf("Edge", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    model.DetailType = DetailTypes.Edge;
                }
                if (model.Name.IndexOf("Shadow", StringComparison.InvariantCultureIgnoreCase) >= 0)
                {
                    model.DetailType = DetailTypes.Shadow;
                }
                model.IsExpanded = parameter.IsExpanded;
                model.CanDelete = true;
                model.PropertyBag = CreatePropertyBag(parameter.ParameterValues, model.ID, ignoreFill);
                newLookDetailValueProperties.Add(model);
            }
            Details = newLookDetailValueProperties;
            
            // A lone detail can't be deleted; later changes in count are handled by
            // Details_CollectionChanged.
            if (Details.Count == 1)
            {
                Details[0].CanDelete = false;
            }

            // Removing before adding keeps the handler subscribed once even if this collection
            // already had it.
            Details.CollectionChanged -= Details_CollectionChanged;
            Details.CollectionChanged += Details_CollectionChanged;

            IsViewEnabled = true;
        }

        /// <summary>
        /// Keeps the last remaining detail undeletable: dropping from two details to one clears its
        /// CanDelete, adding a second sets CanDelete on all. Move and Replace skip that step but
        /// still refresh the add command; an empty list returns before refreshing.
        /// </summary>
        void Details_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                case NotifyCollectionChangedAction.Remove:
                case NotifyCollectionChangedAction.Reset:
                    if (Details.Count == 0)
                    {
                        return;
                    }
                    if (Details.Count == 1)
                    {
                        Details[0].CanDelete = false;
                    }
                    else
                    {
                        foreach (Detail detail in Details)
                        {
                            detail.CanDelete = true;
                        }
                    }
                    break;
            }
            UpdateAddButtonsCanExecute();
        }

        /// <summary>
        /// True only in menu mode with a DVD media layer in the selection; fill properties are then
        /// left out of every bag.
        /// </summary>
        private bool IgnoreFillDetail()
        {
            return (IsMenuMode && Adapter.Titler.DoesSelectionIncludeDVDMediaLayer());
        }

        /// <summary>
        /// Turns the titler's parameter values into view properties: a solid color becomes a fill
        /// color property, an image or video a fill clip property plus the spread list, a gradient
        /// a fill color property plus the spread list, and a double a scaled numeric property.
        /// Other types are skipped, ignoreFill drops only the fill kinds, and a value whose
        /// interface cast yields null ends the loop, leaving later parameters out.
        /// </summary>
        private ValuePropertyBag CreatePropertyBag(IList<IParameterValue> DetailParametersValues, int DetailID, bool ignoreFill)
        {
            ValuePropertyBag lookDetailValueProperties = new ValuePropertyBag();

            // Computed once per bag and passed to each fill property.
            bool enableMediaDrop = EnableMediaDrop(DetailID);

            foreach (var parameterValue in DetailParametersValues)
            {
                if (parameterValue.Type == ParameterTypes.SolidColorBrush)
                {
                    if (ignoreFill)
                    {
                        continue;
                    }
                    ISolidColorBrushParameterValue value = parameterValue as ISolidColorBrushParameterValue;
                    if (value == null)
                    {
                        break;
                    }
                    FillColor colors = new FillColor();
                    colors.Color = value;
                    ValuePropertyBase newProperty = new ValuePropertyFillColor(DetailID.ToString(), _fillString, DetailID.ToString(), colors, true, true, false, enableMediaDrop, "InspectorItemFillColor", OnFillColorChangeEvent);
                    lookDetailValueProperties.Add(newProperty);
                }
                else if ((parameterValue.Type == ParameterTypes.Image) || (parameterValue.Type == ParameterTypes.Video))
                {
                    if (ignoreFill)
                    {
                        continue;
                    }
                    IImageParameterValue value = parameterValue as IImageParameterValue;
                    if (value == null)
                    {
                        break;
                    }
                    FillClip fillClip = new FillClip();
                    fillClip.Document = Document;
                    fillClip.SourceRefId = value.SourceRefID;
                    fillClip.ClipId = null;
                    // Fills in the clip's input index, clip ID and mark-in from the source
                    // object's inputs; its return value isn't needed here.
                    CheckInputs(fillClip);
                    ValuePropertyBase newProperty = new ValuePropertyFillClip(DetailID.ToString(), _fillString, DetailID.ToString(), fillClip, true, true, false, enableMediaDrop, "InspectorItemFillClip", OnFillClipChangeEvent);
                    lookDetailValueProperties.Add(newProperty);
                    
                    ValuePropertyItemList fillSpread = CreateFillSpreadProperty(DetailID, value.FillSpreadType);
                    if (fillSpread != null)
                    {
                        lookDetailValueProperties.Add(fillSpread);
                    }
                }
                else if (parameterValue.Type == ParameterTypes.LinearGradientBrush)
                {
                    if (ignoreFill)
                    {
                        continue;
                    }
                    ILinearGradientBrushParameterValue value = parameterValue as ILinearGradientBrushParameterValue;
                    if (value == null)
                    {
                        break;
                    }
                    FillColor colors = new FillColor();
                    colors.Gradient = value;
                    ValuePropertyBase newProperty = new ValuePropertyFillColor(DetailID.ToString(), _fillString, DetailID.ToString(), colors, true, true, false, enableMediaDrop, "InspectorItemFillColor", OnFillColorChangeEvent);
                    lookDetailValueProperties.Add(newProperty);

                    ValuePropertyItemList fillSpread = CreateFillSpreadProperty(DetailID, value.FillSpreadType);
                    if (fillSpread != null)
                    {
                        lookDetailValueProperties.Add(fillSpread);
                    }
                }
                else if (parameterValue.Type == ParameterTypes.Double)
                {
                    var detailValue = parameterValue as IDoubleParameterValue;
                    if (detailValue == null)
                    {
                        break;
                    }
                    string translatedName = TranslateDetailParameterName(detailValue.Name);
                    string toolTip = StringTranslator.GetString("Titler.DetailName.ToolTip") + " " + translatedName;
                    // The property's ID is the titler's parameter name, which OnDoubleChangeEvent
                    // sends back as ParameterName; the translated name is only for display.
                    ValuePropertyDetailDouble property = new ValuePropertyDetailDouble(detailValue.Name, translatedName,
                        toolTip, detailValue.Min * _multiFactor, detailValue.Max * _multiFactor,
                        detailValue.Value * _multiFactor, detailValue.Step * _multiFactor, true, true, false, null, OnDoubleChangeEvent);
                    // OnDoubleChangeEvent reads the detail ID from this field rather than from
                    // Hint.
                    property.DetailID = DetailID.ToString();
                    lookDetailValueProperties.Add(property);
                }
            }

            return lookDetailValueProperties;
        }

        /// <summary>
        /// Looks up the source object's operator inputs and takes the first input whose name equals
        /// the clip's SourceRefId text and has a valid clip. It copies that input's mark-in and
        /// returns true only when the clip differs from fillClip.ClipId, storing the input index
        /// and new clip; an unchanged clip returns false, as does any missing snapshot, interface,
        /// XML, service or match.
        /// </summary>
        private bool CheckInputs(FillClip fillClip)
        {
            if (Document != null && Adapter != null)
            {
                Braveren.TaltaNia.IObjectSnapshot snapshot = Document.GetObject(Adapter.SourceID);
                if (snapshot == null)
                {
                    return false;
                }
                IInputList inputList = snapshot.As<IInputList>();
                if (inputList == null)
                {
                    return false;
                }
                IAccessProperty propertyRequest = snapshot.As<IAccessProperty>();
                if (propertyRequest == null)
                {
                    return false;
                }
                System.Xml.XmlDocument xmlDocument = propertyRequest.GetFullPropertyXML(SourceCategories.Video);
                if (xmlDocument == null)
                {
                    return false;
                }
                IOperatorManager operatorManager = PublicInterface.Get<IOperatorManager>();
                if (operatorManager == null)
                {
                    return false;
                }
                IOperatorInputs operatorInputs = operatorManager.GetOperatorInputs(xmlDocument);
                if (operatorInputs == null)
                {
                    return false;
                }
                for (uint index = 0; index < operatorInputs.InputCount; ++index)
                {
                    if (operatorInputs.Name(index) != fillClip.SourceRefId.ToString())
                       continue;
                    int inputId = operatorInputs.Id(index);
                    ID inputClipId = inputList.GetInput((uint)inputId);
                    if (!inputClipId.IsInvalid())
                    {
                        MTime markIn, markOut;
                        inputList.GetInputRange(index, out markIn, out markOut);
                        fillClip.MarkIn = markIn;
                        if (inputClipId != fillClip.ClipId)
                        {
                            fillClip.InputId = index;
                            fillClip.ClipId = inputClipId;
                            return true;
                        }
                        return false;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Offered only when the look applies to text layers alone; otherwise null and the bag gets
        /// no spread list. Items are the converter strings of each FillSpreadTypes value in
        /// Enum.GetValues order, and SelectedItem is the index of the given value.
        /// </summary>
        private ValuePropertyItemList CreateFillSpreadProperty(int DetailID, FillSpreadTypes FillSpreadType)
        {
            if (!_lookAppliedToOnlyTextLayer)
                return null;

            ValuePropertyItemList listProperty
                = new ValuePropertyItemList(DetailID.ToString(), _fillSpreadString,
                                            DetailID.ToString(), true, true, false);

            // Stays -1 if the given value is not among the enum's values.
            int selectedIndex = -1;
            int fillIndex = 0;
            foreach (FillSpreadTypes fillSpreadValue in Enum.GetValues(typeof(FillSpreadTypes)))
            {
                listProperty.AddItem(System.ComponentModel.TypeDescriptor.GetConverter(fillSpreadValue).ConvertToString(fillSpreadValue));
                if (fillSpreadValue == FillSpreadType)
                {
                    selectedIndex = fillIndex;
                }
                fillIndex++;
            }

            // set the property's value
            listProperty.SelectedItem = selectedIndex;

            // subscribe to property changes
            listProperty.ChangeEvent += OnFillSpreadChangeEvent;

            return listProperty;
        }

        /// <summary>
        /// Reacts only to SelectedItem. The selected text is parsed back into FillSpreadTypes, then
        /// the detail's properties are scanned in order: the first fill color with a gradient gets
        /// the spread and a gradient command, a solid fill color is passed over, and a fill clip
        /// ends the scan without a command.
        /// </summary>
        void OnFillSpreadChangeEvent(ValuePropertyBase sender, string propertyName)
        {
	        if (propertyName != "SelectedItem")
            {
                return;
            }
            int detailId;
            // Spread lists carry their detail ID as Hint text, rewritten by BeforeChange when the
            // look is duplicated; a non-numeric hint is ignored.
            if (!int.TryParse(sender.Hint, out detailId))
            {
                return;
            }
            detailId = BeforeChange(detailId);

            if (sender is ValuePropertyItemList)
            {
                ValuePropertyItemList listProperty = sender as ValuePropertyItemList;
                object fillSpreadId = Enum.Parse(typeof(FillSpreadTypes), listProperty.ValueToText());
                if (fillSpreadId is FillSpreadTypes)
                {
                    FillSpreadTypes fillSpread = (FillSpreadTypes)fillSpreadId;
                    foreach (Detail detail in Details)
                    {
                        if (detail.ID == detailId)
                        {
                            foreach (ValuePropertyBase prop in detail.PropertyBag)
                            {
                                if (prop is ValuePropertyFillColor)
                                {
                                    ValuePropertyFillColor color = prop as ValuePropertyFillColor;
                                    if (!color.Value.HasGradient)
                                    {
                                        continue;
                                    }
                                    ILinearGradientBrushParameterValue gradient = color.Value.Gradient;
                                    gradient.FillSpreadType = fillSpread;
                                    // GradientColorCommand sets FillSpreadType again from the
                                    // spread list, which already holds this selection, so the
                                    // value agrees.
                                    GradientColorCommand(color.Value.Gradient, detailId);
                                    return;
                                }
                                if (prop is ValuePropertyFillClip)
                                {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Handles Value and DroppedObject changes. A dropped media object wins over the color and
        /// is sent as an image fill with the detail's current spread, then cleared; otherwise the
        /// solid color or, failing that, the gradient is sent with the selected spread.
        /// </summary>
        void OnFillColorChangeEvent(ValuePropertyBase sender, string propertyName)
        {            
	        if ((propertyName != "DroppedObject") && (propertyName != "Value"))
            {
                return;
            }
            int detailId;
            if (!int.TryParse(sender.Hint, out detailId))
            {
                return;
            }
            detailId = BeforeChange(detailId);
            ValuePropertyFillColor fillColorProperty = sender as ValuePropertyFillColor;
            if (fillColorProperty.DroppedObject != null)
            {                
                FillSpreadTypes spreadType = GetSelectedSpreadValue(detailId);

                UpdateFillMedia(fillColorProperty.DroppedObject, detailId, spreadType);

                fillColorProperty.DroppedObject = null;

                return;
            }
            if (fillColorProperty.Value.HasColor)
            {
                ISolidColorBrushParameterValue color = fillColorProperty.Value.Color;
                if (color != null)
                {
                    color.FillSpreadType = GetSelectedSpreadValue(detailId);

                    SolidColorCommand(color, detailId);
                }
            }
            else if (fillColorProperty.Value.HasGradient)
            {
                ILinearGradientBrushParameterValue gradient = fillColorProperty.Value.Gradient;
                if (gradient != null)
                {
                    gradient.FillSpreadType = GetSelectedSpreadValue(detailId);

                    GradientColorCommand(gradient, detailId);
                }
            }
        }

        /// <summary>
        /// Finds the detail's property whose Name equals the fill-spread label and parses its
        /// selected text. Returns FillSpreadTypes.None when the detail isn't listed or has no
        /// spread list, as with solid colors or looks not limited to text layers.
        /// </summary>
        private FillSpreadTypes GetSelectedSpreadValue(int DetailId)
        {
            foreach (Detail detail in Details)
            {
                if (detail != null)
                {
                    if (detail.ID == DetailId)
                    {
                        foreach (ValuePropertyBase prop in detail.PropertyBag)
                        {
                            if (prop != null)
                            {
                                if (prop.Name == _fillSpreadString)
                                {
                                    if (prop is ValuePropertyItemList)
                                    {
                                        ValuePropertyItemList listProperty = prop as ValuePropertyItemList;
                                        object fillSpreadId = Enum.Parse(typeof(FillSpreadTypes), listProperty.ValueToText());
                                        if ((fillSpreadId != null) && (fillSpreadId is FillSpreadTypes))
                                        {
                                            return (FillSpreadTypes)fillSpreadId;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // default
            return FillSpreadTypes.None;
        }

        /// <summary>
        /// Handles one kind of change per call, in priority order: dropped media, a new gradient, a
        /// new solid color, then the clip's mark-in as a time shift. The one-shot values are set
        /// back to null after their command is sent.
        /// </summary>
        void OnFillClipChangeEvent(ValuePropertyBase sender, string propertyName)
        {
	        if ((propertyName != "DroppedObject") && (propertyName != "NewGradientColor") && (propertyName != "NewSolidColor") && (propertyName != "Value") && (propertyName != "MarkIn"))
            {
                return;
            }
            int detailId;
            if (!int.TryParse(sender.Hint, out detailId))
            {
                return;
            }
            detailId = BeforeChange(detailId);
            ValuePropertyFillClip fillClipProperty = sender as ValuePropertyFillClip;
            if (fillClipProperty.DroppedObject != null)
            {
                FillSpreadTypes spreadType = GetSelectedSpreadValue(detailId);

                UpdateFillMedia(fillClipProperty.DroppedObject, detailId, spreadType);

                fillClipProperty.DroppedObject = null;

                return;
            }

            if (fillClipProperty.NewGradientColor != null)
            {
                ILinearGradientBrushParameterValue gradient = fillClipProperty.NewGradientColor;

                GradientColorCommand(gradient, detailId);

                fillClipProperty.NewGradientColor = null;

                return;
            }
            if (fillClipProperty.NewSolidColor != null)
            {
                ISolidColorBrushParameterValue color = fillClipProperty.NewSolidColor;

                SolidColorCommand(color, detailId);

                fillClipProperty.NewSolidColor = null;

                return;
            }

            FillClip fillClip = fillClipProperty.Value;
            if (fillClip != null)
            {
                if (Adapter != null)
                {
                    // The time shift is created from _cmdReg and addressed to the adapter's source
                    // object and the clip's input index, not to the detail.
                    IMontageShiftInputCommand timeShiftCommand = _cmdReg.CreateCommand<IMontageShiftInputCommand>();
                    timeShiftCommand.TimeShift = fillClip.MarkIn;
                    timeShiftCommand.InputId   = (int)fillClip.InputId;
                    timeShiftCommand.TargetObjectId = Adapter.SourceID;
                    // While the user is still dragging, the shift is simulated and queued
                    // asynchronously; the final value runs synchronously.
                    if (sender.Changing)
                    {
                        timeShiftCommand.Simulate = true;
                    }
                    else
                    {
                        timeShiftCommand.Simulate = false;
                    }
                    if (sender.Changing)
                    {
                        CommandSequence.ExecuteAsync(timeShiftCommand, null, null);
                    }
                    else
                    {
                        CommandSequence.Execute(timeShiftCommand);
                    }
                }
            }
        }

        /// <summary>
        /// The spread type is taken from the detail's spread list here, replacing whatever the
        /// caller put on the color.
        /// </summary>
        void SolidColorCommand(ISolidColorBrushParameterValue Color, int DetailID)
        {
            IUpdateFillColorDetailTitleCommand titleCommand = CreateTitleCommand<IUpdateFillColorDetailTitleCommand>();
            if (titleCommand == null)
            {
                return;
            }
            
            Color.FillSpreadType = GetSelectedSpreadValue(DetailID);

            titleCommand.DetailId = DetailID;
            titleCommand.Color = Color;
            CommandSequence.Execute(titleCommand);
        }

        /// <summary>
        /// Same as SolidColorCommand for a gradient: the spread list decides FillSpreadType.
        /// </summary>
        void GradientColorCommand(ILinearGradientBrushParameterValue Gradient, int DetailID)
        {
            IUpdateFillGradientDetailTitleCommand titleCommand = CreateTitleCommand<IUpdateFillGradientDetailTitleCommand>();
            if (titleCommand == null)
            {
                return;
            }

            Gradient.FillSpreadType = GetSelectedSpreadValue(DetailID);

            titleCommand.DetailId = DetailID;
            titleCommand.Gradient = Gradient;
            CommandSequence.Execute(titleCommand);
        }

        /// <summary>
        /// A scene sub-record is inserted by its super record ID and sub-ID path, cast element by
        /// element to uint; any other record by its Guid. Both use unassigned in and out times. A
        /// null object or record sends nothing.
        /// </summary>
        void UpdateFillMedia(IDbObject dbObject, int detailID, FillSpreadTypes spreadType)
        {
            if (dbObject != null)
            {
                DbRecord record = dbObject.Record;
                if (record == null)
                {
                    return;
                }
                RecordInsertInfo recordInfo = null;
                SceneInsertInfo sceneInfo = null;
                
                if (record is DbSubRecord && ((record.StatusFlags & DbRecordStatusFlags.Scene) == DbRecordStatusFlags.Scene))
                {
                    DbSubRecord subRecord = (DbSubRecord)record;
                    uint[] subIdPath = new uint[subRecord.SubIdPath.Length];
                    for (uint index = 0; index < subRecord.SubIdPath.Length; ++index)
                    {
                        subIdPath[index] = (uint)subRecord.SubIdPath[index];
                    }
                    sceneInfo = new SceneInsertInfo(subRecord.SuperRecordId, subIdPath, MTime.Unassigned, MTime.Unassigned);
                }
                else
                {
                    recordInfo = new RecordInsertInfo(record.Guid, MTime.Unassigned, MTime.Unassigned);
                }

                IUpdateFillImageDetailTitleCommand titleCommand = CreateTitleCommand<IUpdateFillImageDetailTitleCommand>();
                if (titleCommand == null)
                {
                    return;
                }

                titleCommand.DetailId = detailID;
                // The image value carries the spread type; the media itself is given by the insert
                // info added below.
                IImageParameterValue image = ClassTypeImplementingInterface.CreateInstance<IImageParameterValue>();
                image.ImageName = "Obsolete - Not Used";
                image.FillSpreadType = spreadType;
                titleCommand.Image = image;
                if (recordInfo != null)
                {
                    titleCommand.AddInsertInfo(recordInfo);
                }
                else if (sceneInfo != null)
                {
                    titleCommand.AddInsertInfo(sceneInfo);
                }
                CommandSequence.Execute(titleCommand);
            }
        }

        /// <summary>
        /// Handles Changing and Value notifications. The displayed value is divided by the scale
        /// factor, so 40 is sent as 0.4; while still changing the command is simulated and queued
        /// asynchronously, and the final value runs synchronously.
        /// </summary>
        void OnDoubleChangeEvent(ValuePropertyBase sender, string propertyName)
        {
	        if ((propertyName != "Changing") && (propertyName != "Value"))
            {
                return;
            }
            int detailId;
            if (!int.TryParse(((ValuePropertyDetailDouble)sender).DetailID, out detailId))
            {
                return;
            }
            detailId = BeforeChange(detailId);
            ValuePropertyDouble doubleProperty = sender as ValuePropertyDouble;
            IUpdateDoubleDetailTitleCommand titleCommand = CreateTitleCommand<IUpdateDoubleDetailTitleCommand>();
            if (titleCommand == null)
            {
                return;
            }
            titleCommand.ParameterName = doubleProperty.ID;
            titleCommand.ParameterValue = doubleProperty.Value / _multiFactor;
            if (sender.Changing)
            {
                titleCommand.Simulate = true;
            }
            else
            {
                titleCommand.Simulate = false;
            }
            titleCommand.DetailId = detailId;
            if (sender.Changing)
            {
                CommandSequence.ExecuteAsync(titleCommand, null, null);
            }
            else
            {
                CommandSequence.Execute(titleCommand);
            }
        }
        
        /// <summary>
        /// Without the DVD media layer feature, media drops are disabled when the selection
        /// includes a text object; otherwise they are enabled.
        /// </summary>
        private bool EnableMediaDrop(int detailID)
        {
            IPixieHandler pixieHandler = Braveren.AppFramework.PublicInterface.Get<IPixieHandler>();
            if (!pixieHandler.IsFeatureEnabled(PixieFeatureenum.FEATURE_TITLER_DVD_MEDIA_LAYER))
            {
                // only non-video media layers
                if (DoesSelectionIncludeTextLayerObject())
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The selection count is re-read on each pass; without an adapter the answer is false.
        /// </summary>
        private bool DoesSelectionIncludeTextLayerObject()
        {
            if (Adapter == null)
            {
                return false;
            }

            for (uint index = 0; index < Adapter.Titler.GetSelectedObjectCount(); ++index)
            {
                int ObjectID = Adapter.Titler.GetSelectedObject(index);
                if (Adapter.Titler.GetObjectType(ObjectID) == TitlerObjectTypes.Text)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Unlike the DetailType checks, matching here is case-sensitive and the first of Face,
        /// Edge, Shadow wins, replacing every occurrence: "Face 2" becomes the translated Face text
        /// followed by " 2", and a name with both Edge and Shadow shows Edge translated.
        /// </summary>
        private string TranslateDetailname(string detailName)
        {
            string ret;
            string faceKey = "TitleEditor.DetailName.Face";
            string faceString = StringTranslator.GetString(faceKey);
            string edgeKey = "TitleEditor.DetailName.Edge";
            string edgeString = StringTranslator.GetString(edgeKey);
            string shadowKey = "TitleEditor.DetailName.Shadow";
            string shadowString = StringTranslator.GetString(shadowKey);

            if (detailName.Contains("Face"))
            {
                ret = detailName.Replace("Face", faceString);
            }
            else if (detailName.Contains("Edge"))
            {
                ret = detailName.Replace("Edge", edgeString);
            }
            else if (detailName.Contains("Shadow"))
            {
                ret = detailName.Replace("Shadow", shadowString);
            }
            else
            {
                ret = detailName;
            }
            return ret;
        }
        /// <summary>
        /// The translation key is the parameter name behind "__AUTO__": "Width" looks up
        /// "__AUTO__Width".
        /// </summary>
        private string TranslateDetailParameterName(string paramName)
        {
            string autoKey = "__AUTO__" + paramName;
            string autoString = StringTranslator.GetString(autoKey);

            return autoString;
        }

        /// <summary>
        /// Sent by name as a remote command with no parameter; used before deleting a detail, on
        /// reset, and when the current look changes or disappears.
        /// </summary>
        void HideColorPicker()
        {
            RemoteModelCommand command = new RemoteModelCommand();
            command.RemoteCommandName = "TitleEditor.HideColorPicker";
            command.Execute(null);
        }
        #endregion
    }
}
