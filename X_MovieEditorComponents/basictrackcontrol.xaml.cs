/*
 * A track row in the movie timeline that exposes track flags worked out from the sequence model,
 * lets the user resize the row by dragging a thumb, and guards its context menu and paste command.
 * The flags IsMainTrack, IsSubTrack, IsNextTrackSubTrack and IsTrackProtected are recomputed on
 * every read from TrackStructure and Sequence, so the control only has to raise change
 * notifications. It does that when the track structure or sequence model changes, or when Refresh
 * finds the track or sequence among the changes. During a thumb drag the track's property bag goes
 * to the sequence model as a simulated metadata edit on each delta, and as a real edit once on
 * completion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Collections;
using System.Windows.Controls.Primitives;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for BasicTrackControl.xaml
    /// </summary>
    public partial class BasicTrackControl : BasicSelectionControl,IBasicControlInfo
    {
        /// <summary>
        /// Built once in the constructor, so PasteCommand always hands out the same instance; both
        /// its execute and can-execute go through the sequence model's selectionPaste edit action.
        /// </summary>
        private ModelCommand _pasteCommand;

        public BasicTrackControl()
        {
            _pasteCommand = new ModelCommand(new ModelCommandExecute(ExecutePaste), new ModelCommandCanExecute (CanExecutePaste));
            IsWantRefreshHandler = true;
            InitializeComponent();
        }
        
        #region Track Control Properties
        /// <summary>
        /// Determines how the track embeded visual should be displayed when resized
        /// </summary>
        public Visibility ResizerVisibitity
        {
            get { return (Visibility) GetValue(ResizerVisibitityProperty); }
            set { SetValue(ResizerVisibitityProperty, value); }
        }
        /// <summary>
        /// Defaults to Visible.
        /// </summary>
        public static readonly DependencyProperty ResizerVisibitityProperty =
            DependencyProperty.Register("ResizerVisibitity", typeof (Visibility), typeof (BasicTrackControl),
                                        new UIPropertyMetadata(Visibility.Visible));

        public bool IsListenToSimulation
        {
            get
            {
                return (bool) GetValue(IsListenToSimulationProperty);
            }
            set
            {
                SetValue(IsListenToSimulationProperty, value);
            }
        }

        public static readonly DependencyProperty IsListenToSimulationProperty =
            DependencyProperty.Register("IsListenToSimulation", typeof(bool), typeof(BasicTrackControl), new UIPropertyMetadata(true));

        public GenericPanelRenderLogic RenderLogic
        {
            get
            {
                return (GenericPanelRenderLogic)GetValue(RenderLogicProperty);
            }
            set
            {
                SetValue(RenderLogicProperty, value);
            }
        }

        /// <summary>
        /// Defaults to RenderBlockingAndFullControl.
        /// </summary>
        public static readonly DependencyProperty RenderLogicProperty =
            DependencyProperty.Register("RenderLogic", typeof(GenericPanelRenderLogic), typeof(BasicTrackControl), new UIPropertyMetadata(GenericPanelRenderLogic.RenderBlockingAndFullControl));

        public bool IsTrackProtected
        {
            get
            {
                // False while either TrackStructure or Sequence is unset, so the context-menu
                // check can run before the control is bound.
                return TrackStructure != null && Sequence != null && Sequence.IsTrackProtected(TrackStructure.TrackIndex);
            }
        }

        public bool ContextMenuDisable
        {
            get
            {
                return (bool)GetValue(ContextMenuDisableProperty);
            }
            set
            {
                SetValue(ContextMenuDisableProperty, value);
            }
        }

        public static readonly DependencyProperty ContextMenuDisableProperty =
            DependencyProperty.Register("ContextMenuDisable", typeof(bool), typeof(BasicTrackControl), new UIPropertyMetadata(false));

        public bool CreateChildrenInBackground
        {
            get
            {
                return (bool) GetValue(CreateChildrenInBackgroundProperty);
            }
            set
            {
                SetValue(CreateChildrenInBackgroundProperty, value);
            }
        }

        public static readonly DependencyProperty CreateChildrenInBackgroundProperty =
            DependencyProperty.Register("CreateChildrenInBackground", typeof(bool), typeof(BasicTrackControl), new UIPropertyMetadata(false));
        #endregion
        #region Track Control Property accessors
        public bool IsMainTrack
        {
            get
            {
                return TrackStructure != null && Sequence != null && TrackStructure.TrackIndex == Sequence.GetMainTrackIndex();
            }
        }
        public bool IsNextTrackSubTrack
        {
            get
            {
                // The bounds check runs before GetTrackSubLevel so the last track never queries a
                // track past the end: with 3 tracks and TrackIndex 2, 3 < 3 fails and the result
                // is false. A sub level of 0 counts as not a sub track.
                return Sequence != null && TrackStructure != null && TrackStructure.TrackIndex + 1 < Sequence.GetTrackCount() && Sequence.GetTrackSubLevel (TrackStructure.TrackIndex+1)!=0;
            }
        }
        public bool IsSubTrack
        {
            get
            {
                return Sequence != null && TrackStructure != null && Sequence.GetTrackSubLevel(TrackStructure.TrackIndex) != 0;
            }
        }

        /// <summary>
        /// All four flags depend on TrackIndex, so a new track structure notifies each of them.
        /// </summary>
        protected override void OnTrackStructureChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnTrackStructureChanged(e);
            RefreshProperties();
        }
        /// <summary>
        /// Only IsMainTrack compares against a sequence-wide value, the main track index.
        /// </summary>
        private void RefreshSequenceProperties()
        {
            OnPropertyChanged("IsMainTrack");
        }
        private void RefreshProperties()
        {
            OnPropertyChanged("IsTrackProtected");
            OnPropertyChanged("IsNextTrackSubTrack");
            OnPropertyChanged("IsSubTrack");
            OnPropertyChanged("IsMainTrack");
        }

        protected override void OnSequenceModelChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnSequenceModelChanged(e);
            // Notifications go out only when a model is assigned; clearing the model raises none,
            // although the flags then read false.
            if (e.NewValue != null)
            {
                RefreshProperties();
                RefreshSequenceProperties();
            }
        }

        public override void Refresh(IList<Braveren.TaltaNia.ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            // Nothing is refreshed while unbound or while the track structure is inactive.
            if (Sequence == null || TrackStructure == null)
            {
                return;
            }
            if (!TrackStructure.IsActive)
                return;
            // A change to this track re-notifies all four flags, and a sequence change re-notifies
            // IsMainTrack; both can happen in one call.
            if (RefreshDetection.IsTrackInChangedInfos(Sequence, changeInfos, TrackStructure.TrackIndex, false))
            {
                RefreshProperties();
            }

            if (RefreshDetection.IsSequenceInChangedInfos(Sequence, changeInfos))
            {
                RefreshSequenceProperties();
            }
        }
        #endregion

        #region Track Control Event Handlers

        private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            // The mouse Y relative to the enclosing timeline and the current ActualHeight are
            // recorded, so DragDelta can compute the height from the drag start instead of adding
            // up steps.
            BasicTimelineControl timelineControl = VisualTree.FindAssignableParent<BasicTimelineControl>(e.OriginalSource as DependencyObject);
            if (null != timelineControl)
            {
                dragStartY = Mouse.GetPosition(timelineControl).Y;
            }
            dragStartHeight = ActualHeight;
            e.Handled = true;
        }

        private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // Commits the resize as a real edit carrying the property bag's XML tree;
            // TrackStructure must be set here.
            SequenceModel.DoEditAction(EditActions.trackMetadataStore, EditActionType.doIt, new EditActionParameterTrackMetadataStore(TrackStructure.TrackIndex, TrackStructure.PropertyBag.XMLValueTree));
            e.Handled = true;
        }

        private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            BasicTimelineControl timelineControl = VisualTree.FindAssignableParent<BasicTimelineControl>(e.OriginalSource as DependencyObject);
            if (null != timelineControl)
            {
                Point currentPosition = Mouse.GetPosition(timelineControl);
                // Example: start height 40 and start Y 100; the mouse at 130 gives 40 + 30 = 70,
                // and the mouse at 20 gives 40 - 80 = -40, clamped to 1.0.
                double change = currentPosition.Y - dragStartY;
                Height = Math.Max(dragStartHeight + change, 1.0);
            }
            else
            {
                // Without a timeline parent, the thumb's own VerticalChange is added to the
                // current Height, again clamped to at least 1.0.
                Height = Math.Max(Height + e.VerticalChange, 1.0);
            }
            // Sent as simulateIt on every delta, so the model sees live updates while only
            // DragCompleted stores a doIt edit.
            SequenceModel.DoEditAction(EditActions.trackMetadataStore, EditActionType.simulateIt, new EditActionParameterTrackMetadataStore(TrackStructure.TrackIndex, TrackStructure.PropertyBag.XMLValueTree));
        }
        #endregion

        /// <summary>
        /// Drag-start values, written in Thumb_DragStarted and read in Thumb_DragDelta.
        /// </summary>
        double dragStartY;
        double dragStartHeight;
		
        protected override  void OnContextMenuOpening(ContextMenuEventArgs e)
        {
            // Suppresses the menu when it is disabled, when the track is protected, or when the
            // sequence model, cast to ITimelineModel, is in static trim mode.
            if (ContextMenuDisable == true || IsTrackProtected || ( (ITimelineModel)SequenceModel ).IsStaticTrimMode == true)
            {
                // The lock message shows only for a protected track whose menu is not disabled
                // outright; static trim mode alone suppresses the menu silently.
                if (ContextMenuDisable == false && IsTrackProtected == true)
                {
                    SequenceModel.ShowTrackLockErrorMessage();
                }
                e.Handled = true;
                return;
            }
            base.OnContextMenuOpening(e);
        }
        public ICommand PasteCommand
        {
            get
            {
                return _pasteCommand;
            }
        }
        private void ExecutePaste(object parameter)
        {
            SequenceModel.DoEditAction(EditActions.selectionPaste);
        }
        private bool CanExecutePaste(object parameter)
        {
            return SequenceModel.CanDoEditAction(EditActions.selectionPaste).CanDo;
        }
    }
}
