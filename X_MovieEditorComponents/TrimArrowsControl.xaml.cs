/*
 * Draws the trim handles of one track. These are in and out arrows at the edges of the track's
 * trim selection, separate arrows for gaps, and fade markers, together with the brushes those
 * handles use. Update reads the visible span and the selection from Track and works out which
 * markers show and at what time. It turns each time into an x position through GetXFromTime and
 * writes the bound visibility and position properties. It then re-announces six brush properties
 * whose getters pick a brush from trim mode, trim focus and edit mode. Span, start, visibility,
 * model, track structure, size, IsTrimMode and sequence refresh changes all lead back to Update.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TrimArrowsControl : BasicScrollControl, IBasicControlInfo
    {
        #region private members
        /// <summary>
        /// These brushes are fetched once in the constructor from application resources, and
        /// GetLeftBrush and GetRightBrush return them as they are. The as-cast leaves a field null
        /// when its key is missing or holds something that is not a Brush.
        /// </summary>
        private System.Windows.Media.Brush _trimHandleTrimBrushRight;
        private System.Windows.Media.Brush _trimHandleTrimFocusBrushRight;
        private System.Windows.Media.Brush _trimHandleAdjustBrushRight;
        private System.Windows.Media.Brush _trimHandleTrimBrushLeft;
        private System.Windows.Media.Brush _trimHandleTrimFocusBrushLeft;
        private System.Windows.Media.Brush _trimHandleAdjustBrushLeft;
        #endregion

        #region Constructors

        public TrimArrowsControl()
        {
            IsWantRefreshHandler = true;

            // InitializeComponent
            InitializeComponent();

            // Get StyleBrushes
            _trimHandleTrimBrushRight = Application.Current.Resources["Skin02_TLTrimhandleRight_Brush"] as System.Windows.Media.Brush;
            // Only references are stored, so replacing one of these resource keys later does not
            // reach a control that has already been built.
            _trimHandleTrimFocusBrushRight = Application.Current.Resources["Skin02_TLTrimhandleFocusRight_Brush"] as System.Windows.Media.Brush;

            _trimHandleTrimBrushLeft = Application.Current.Resources["Skin02_TLTrimhandleLeft_Brush"] as System.Windows.Media.Brush;
            _trimHandleTrimFocusBrushLeft = Application.Current.Resources["Skin02_TLTrimhandleFocusLeft_Brush"] as System.Windows.Media.Brush;

            _trimHandleAdjustBrushRight = Application.Current.Resources["Skin02_TLAdjusthandleRight_Brush"] as System.Windows.Media.Brush;
            _trimHandleAdjustBrushLeft = Application.Current.Resources["Skin02_TLAdjusthandleLeft_Brush"] as System.Windows.Media.Brush;
        }

        #endregion

        #region UIMV framework

        protected override void OnTimeSpanChanged()
        {
            Update();
        }

        protected override void OnStartTimeChanged()
        {
            Update();
        }
        
        protected override void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only a change to visible runs Update; becoming hidden does nothing. The other
            // triggers below still run Update while the control is hidden, because Update itself
            // does not check visibility.
            if (IsVisible)
            {
                Update();
            }
        }

        protected override void OnSequenceModelChanged(DependencyPropertyChangedEventArgs e)
        {
            // The base handler runs first, and then Update reads the new SequenceModel, on which
            // the brush getters depend.
            base.OnSequenceModelChanged(e);
            Update();
        }

        protected override void OnTrackStructureChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnTrackStructureChanged(e);
            Update();
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            // Marker positions come from GetXFromTime, so they are recomputed whenever the
            // rendered size changes.
            Update();
        }
        #endregion

        #region SeuqunceModel framework

        protected override void OnSequenceModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnSequenceModelPropertyChanged(sender, e);

            // Of the model's property changes, only IsTrimMode re-runs Update, because it switches
            // the brush getters between the focus-based branch and the edit-mode branch.
            if (e.PropertyName == "IsTrimMode")
            {
                Update();
            }
        }
        
        /// <summary>
        /// This method has be excuted if the sequence is changed.
        /// </summary>
        /// <param name="changeInfos">The infos about changes of sequences.</param>
        public override void Refresh(IList<Braveren.TaltaNia.ObjectChangedInfo> changeInfos,
            ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            // Nothing happens without a sequence, a track structure and a model, or while the
            // track structure is inactive. Otherwise Update runs only when this control's Sequence
            // is named in the change list, so edits to other sequences do not redraw the handles.
            if (Sequence == null || TrackStructure == null || SequenceModel == null)
                return;

            if (!TrackStructure.IsActive)
            {
                return;
            }

            if (RefreshDetection.IsSequenceInChangedInfos(Sequence, changeInfos))
            {
                Update();
            }
        }
        #endregion

        #region Brushes

        /// <summary>
        /// Picks the brush for a left handle of the given trim type, returning the adjust brush
        /// when there is no model. In trim mode the sequence's current trim focus decides. The
        /// focus brush is returned only when the focus is on this track, at the Out position, with
        /// a trim type that shares a flag bit with typ; otherwise the plain trim brush is returned.
        /// Outside trim mode typ plays no part, and the edit mode picks the brush.
        /// </summary>
        private System.Windows.Media.Brush GetLeftBrush(Braveren.TaltaNia.TrimType typ)
        {
            if (SequenceModel == null)
                return _trimHandleAdjustBrushLeft;

            // SequenceModel must be an ITimelineModel here. For any other model the as-cast gives
            // null and reading IsTrimMode throws.
            if ((SequenceModel as ITimelineModel).IsTrimMode)
            {
                uint trackIndex = 0, iFrameOffset = 0;
                Braveren.TaltaNia.TrimType trimType = Braveren.TaltaNia.TrimType.Rec;
                Braveren.TaltaNia.TrimPosition trimPosition = Braveren.TaltaNia.TrimPosition.In;
                Sequence.GetTrimFocus(out trackIndex, out iFrameOffset, out trimType, out trimPosition);
                // For TrimhandleFadeBrushLeft typ is Fade. A focus on this track at Out whose trim
                // type has no bit in common with Fade therefore leaves the fade handle on the
                // plain trim brush.
                if ((trackIndex == TrackStructure.TrackIndex) && (trimPosition == Braveren.TaltaNia.TrimPosition.Out) && (((int)trimType & (int)typ) > 0))
                    return _trimHandleTrimFocusBrushLeft;
                else
                    return _trimHandleTrimBrushLeft;
            }
            else
            {
                // Both adjusting modes share the adjust brush; clipTrimming and every other mode
                // fall through to the plain trim brush.
                switch ((SequenceModel as ITimelineModel).TimelineEditModes)
                {
                    case TimelineEditModes.clipAdjusting:
                    case TimelineEditModes.fadeAdjusting:
                        return _trimHandleAdjustBrushLeft;
                    case TimelineEditModes.clipTrimming:
                    default:
                        return _trimHandleTrimBrushLeft;
                }
            }
        }

        /// <summary>
        /// Mirror of GetLeftBrush using the right-side brushes; here the focus brush needs the In
        /// trim position instead of Out.
        /// </summary>
        private System.Windows.Media.Brush GetRightBrush(Braveren.TaltaNia.TrimType typ)
        {
            if (SequenceModel == null)
                return _trimHandleAdjustBrushRight;

            if ((SequenceModel as ITimelineModel).IsTrimMode)
            {
                uint trackIndex = 0, iFrameOffset = 0;
                Braveren.TaltaNia.TrimType trimType = Braveren.TaltaNia.TrimType.Rec;
                Braveren.TaltaNia.TrimPosition trimPosition = Braveren.TaltaNia.TrimPosition.In;
                Sequence.GetTrimFocus(out trackIndex, out iFrameOffset, out trimType, out trimPosition);
                if ((trackIndex == TrackStructure.TrackIndex) && (trimPosition == Braveren.TaltaNia.TrimPosition.In) && (((int)trimType & (int)typ) > 0))
                    return _trimHandleTrimFocusBrushRight;
                else
                    return _trimHandleTrimBrushRight;
            }
            else
            {
                switch ((SequenceModel as ITimelineModel).TimelineEditModes)
                {
                    case TimelineEditModes.clipAdjusting:
                    case TimelineEditModes.fadeAdjusting:
                        return _trimHandleAdjustBrushRight;
                    case TimelineEditModes.clipTrimming:
                    default:
                        return _trimHandleTrimBrushRight;
                }
            }
        }

        #endregion

        #region Property Fields
        /// <summary>
        /// Gets the brush for the trim handle brush left.
        /// </summary>
        /// <value>The trimhandle brush left.</value>
        public System.Windows.Media.Brush TrimhandleBrushLeft
        {
            // Computed on every read with no backing field; the three left properties differ only
            // in the TrimType passed. Update raises change notification for all six brush
            // properties so that bindings read them again.
            get { return GetLeftBrush(Braveren.TaltaNia.TrimType.Rec); }
        }

        /// <summary>
        /// Gets the brush for the trimhandle fade brush left.
        /// </summary>
        /// <value>The trimhandle fade brush left.</value>
        public System.Windows.Media.Brush TrimhandleFadeBrushLeft
        {
            get { return GetLeftBrush(Braveren.TaltaNia.TrimType.Fade); }
        }

        /// <summary>
        /// Gets the brush for the trimhandle gap brush lwft.
        /// </summary>
        /// <value>The trimhandle gap brush left.</value>
        public System.Windows.Media.Brush TrimhandleGapBrushLeft
        {
            get { return GetLeftBrush(Braveren.TaltaNia.TrimType.Gap); }
        }

        /// <summary>
        /// Gets the brush for the trimhandle brush right.
        /// </summary>
        /// <value>The trimhandle brush right.</value>
        public System.Windows.Media.Brush TrimhandleBrushRight
        {
            get { return GetRightBrush(Braveren.TaltaNia.TrimType.Rec); }
        }

        /// <summary>
        /// Gets the brush for the trimhandle fade brush right.
        /// </summary>
        /// <value>The trimhandle fade brush right.</value>
        public System.Windows.Media.Brush TrimhandleFadeBrushRight
        {
            get { return GetRightBrush(Braveren.TaltaNia.TrimType.Fade); }
        }

        /// <summary>
        /// Gets the brush for the trimhandle gap brush right.
        /// </summary>
        /// <value>The trimhandle gap brush right.</value>
        public System.Windows.Media.Brush TrimhandleGapBrushRight
        {
            get { return GetRightBrush(Braveren.TaltaNia.TrimType.Gap); }
        }
        #endregion

        #region helper methods
        /// <summary>
        /// Recomputes all trim markers for the visible part of the track. It returns without
        /// touching anything when there is no Track or the visible span is empty or inverted, so
        /// the markers keep their last state. Every flag starts false, so any marker the selection
        /// below does not switch on ends up collapsed.
        /// </summary>
        private void Update()
        {
            if (Track == null || VisibleStartTime >= VisibleEndTime)
                return;

            bool bShowArrowRight = false;
            double dArrowRightTime = 0;
            bool bShowArrowLeft = false;
            double dArrowLeftTime = 0;

            bool bShowArrowRightGap = false;
            bool bShowArrowLeftGap = false;

            bool bShowFadeLeft = false;
            double dFadeLeftTime = 0;
            bool bShowFadeRight = false;
            double dFadeRightTime = 0;
            
            // Determine visible range start/end frame offsets

            uint visibleStartOffset, visibleEndOffset;
            // Translates the visible start and end times into the track's frame offsets so they
            // can be compared with the selection offsets.
            Track.GetRange((Braveren.TaltaNia.MTime)(double)VisibleStartTime, (Braveren.TaltaNia.MTime)(double)VisibleEndTime, out visibleStartOffset, out visibleEndOffset);

            // Determine the visual selection and the visual extensions
            uint selectionInOffset, selectionOutOffset;     // Offset 
            Braveren.TaltaNia.TrimType selectionInTrimType, selectionOutTrimType;
            // When the track reports no trim selection, this block is skipped and every marker is
            // collapsed below.
            if (Track.Trim_GetSelection(out selectionInOffset, out selectionInTrimType, out selectionOutOffset, out selectionOutTrimType))
            {
                // Determine the visual selection
                if ((visibleStartOffset <= selectionInOffset) && (selectionInOffset < visibleEndOffset))
                {
                    // The Fade bit is tested on its own, so a fade marker can show alongside an
                    // arrow. Gap is tested before Rec, so when both bits are set only the gap
                    // arrow appears.
                    if (((int)(selectionInTrimType & Braveren.TaltaNia.TrimType.Fade)) > 0)
                    {
                        bShowFadeLeft = true;
                        dFadeLeftTime = Track.GetRecFadeIn(selectionInOffset);
                    }
                    if (((int)(selectionInTrimType & Braveren.TaltaNia.TrimType.Gap)) > 0)
                    {
                        bShowArrowLeftGap = true;
                        // A left gap arrow sits at the end of the clip at the in offset, which is
                        // record-in plus duration. A plain left arrow sits at its record-in, so
                        // record-in 100 and duration 50 give 150 and 100.
                        dArrowLeftTime = Track.GetRecIn(selectionInOffset) + Track.GetDuration(selectionInOffset);
                    }
                    else if (((int)(selectionInTrimType & Braveren.TaltaNia.TrimType.Rec)) > 0)
                    {
                        bShowArrowLeft = true;
                        dArrowLeftTime = Track.GetRecIn(selectionInOffset);
                    }
                }

                // Determine the visual extension
                if ((visibleStartOffset <= selectionOutOffset) && (selectionOutOffset < visibleEndOffset))
                {
                    // The out edge uses the same half-open visibility test as the in edge, and the
                    // same order: Fade first, then Gap before Rec.
                    if (((int)(selectionOutTrimType & Braveren.TaltaNia.TrimType.Fade)) > 0)
                    {
                        bShowFadeRight = true;
                        dFadeRightTime = Track.GetRecFadeOut(selectionOutOffset);
                    }
                    if (((int)(selectionOutTrimType & Braveren.TaltaNia.TrimType.Gap)) > 0)
                    {
                        bShowArrowRightGap = true;
                        // The right side is mirrored. A gap arrow sits at the record-in of the
                        // clip at the out offset, and a plain right arrow sits at record-in plus
                        // duration, so record-in 100 and duration 50 give 100 and 150.
                        dArrowRightTime = Track.GetRecIn(selectionOutOffset);
                    }
                    else if (((int)(selectionOutTrimType & Braveren.TaltaNia.TrimType.Rec)) > 0)
                    {
                        bShowArrowRight = true;
                        dArrowRightTime = Track.GetRecIn(selectionOutOffset) + Track.GetDuration(selectionOutOffset);
                    }
                }                
            }

            // Update the visual feedback
            if (bShowArrowRight)
            {
                // The plain and gap right arrows share ArrowRightX. Because the Gap branch
                // excludes the Rec branch, at most one of them sets it in a pass, and a collapsed
                // marker keeps its last X.
                ArrowRightVisible = System.Windows.Visibility.Visible;
                ArrowRightX = GetXFromTime((double)dArrowRightTime);
            }
            else
            {
                ArrowRightVisible = System.Windows.Visibility.Collapsed;
            }

            if (bShowArrowRightGap)
            {
                ArrowRightGapVisible = System.Windows.Visibility.Visible;
                ArrowRightX = GetXFromTime((double)dArrowRightTime);
            }
            else
            {
                ArrowRightGapVisible = System.Windows.Visibility.Collapsed;
            }

            if (bShowArrowLeft)
            {
                ArrowLeftVisible = System.Windows.Visibility.Visible;
                // The left side shares in the same way: ArrowLeftX serves both the plain arrow and
                // the gap arrow.
                ArrowLeftX = GetXFromTime((double)dArrowLeftTime);
            }
            else
            {
                ArrowLeftVisible = System.Windows.Visibility.Collapsed;
            }

            if (bShowArrowLeftGap)
            {
                ArrowLeftGapVisible = System.Windows.Visibility.Visible;
                ArrowLeftX = GetXFromTime((double)dArrowLeftTime);
            }
            else
            {
                ArrowLeftGapVisible = System.Windows.Visibility.Collapsed;
            }

            if (bShowFadeLeft)
            {
                LeftFadeVisible = System.Windows.Visibility.Visible;
                // Fade markers have their own X properties, taken from the track's record fade-in
                // and fade-out times of the selected clips.
                LeftFadeX = GetXFromTime((double)dFadeLeftTime);
            }
            else
            {
                LeftFadeVisible = System.Windows.Visibility.Collapsed;
            }

            if (bShowFadeRight)
            {
                RightFadeVisible = System.Windows.Visibility.Visible;
                RightFadeX = GetXFromTime((double)dFadeRightTime);
            }
            else
            {
                RightFadeVisible = System.Windows.Visibility.Collapsed;
            }

            // Update the brushes.
            OnPropertyChanged("TrimhandleBrushRight");
            OnPropertyChanged("TrimhandleFadeBrushRight");
            OnPropertyChanged("TrimhandleGapBrushRight");
            OnPropertyChanged("TrimhandleBrushLeft");
            OnPropertyChanged("TrimhandleFadeBrushLeft");
            OnPropertyChanged("TrimhandleGapBrushLeft");
       }
        #endregion

        #region View Binding Properties
        /// <summary>
        /// Backing fields for the bound marker properties. Each setter raises change notification
        /// only when the value really differs, so repeated Updates with unchanged positions send no
        /// notifications. A NaN value compares unequal to itself and is announced every time.
        /// </summary>
        private double _arrowLeftX;

        /// <summary>
        /// Gets or sets the arrow left X.
        /// </summary>
        /// <value>The arrow left X.</value>
        public double ArrowLeftX
        {
            get { return _arrowLeftX; }
            set
            {
                if (_arrowLeftX != value)
                {
                    _arrowLeftX = value;
                    OnPropertyChanged("ArrowLeftX");
                }
            }
        }

        private double _arrowRightX;
        /// <summary>
        /// Gets or sets the arrow right X.
        /// </summary>
        /// <value>The arrow right X.</value>
        public double ArrowRightX
        {
            get { return _arrowRightX; }
            set
            {
                if (_arrowRightX != value)
                {
                    _arrowRightX = value;
                    OnPropertyChanged("ArrowRightX");
                }
            }
        }

        /// <summary>
        /// The visibility fields start as Hidden. Until the first Update sets Visible or Collapsed,
        /// each marker keeps its layout space but draws nothing.
        /// </summary>
        private Visibility _arrowLeftGapVisible = Visibility.Hidden;
        /// <summary>
        /// Gets or sets the arrow left gap visibility.
        /// </summary>
        /// <value>The arrow left gap visibility.</value>
        public Visibility ArrowLeftGapVisible
        {
            get { return _arrowLeftGapVisible; }
            set
            {
                if (_arrowLeftGapVisible != value)
                {
                    _arrowLeftGapVisible = value;
                    OnPropertyChanged("ArrowLeftGapVisible");
                }
            }
        }

        private Visibility _arrowLeftVisible = Visibility.Hidden;
        /// <summary>
        /// Gets or sets the arrow left visibility.
        /// </summary>
        /// <value>The arrow left visibility.</value>
        public Visibility ArrowLeftVisible
        {
            get { return _arrowLeftVisible; }
            set
            {
                if (_arrowLeftVisible != value)
                {
                    _arrowLeftVisible = value;
                    OnPropertyChanged("ArrowLeftVisible");
                }
            }
        }

        private Visibility _arrowRightVisible = Visibility.Hidden;
        /// <summary>
        /// Gets or sets the arrow right visibility.
        /// </summary>
        /// <value>The arrow right visibility.</value>
        public Visibility ArrowRightVisible
        {
            get { return _arrowRightVisible; }
            set
            {
                if (_arrowRightVisible != value)
                {
                    _arrowRightVisible = value;
                    OnPropertyChanged("ArrowRightVisible");
                }
            }
        }

        private Visibility _arrowRightGapVisible = Visibility.Hidden;
        /// <summary>
        /// Gets or sets the arrow right gap visibility.
        /// </summary>
        /// <value>The arrow right gap visibility.</value>
        public Visibility ArrowRightGapVisible
        {
            get { return _arrowRightGapVisible; }
            set
            {
                if (_arrowRightGapVisible != value)
                {
                    _arrowRightGapVisible = value;
                    OnPropertyChanged("ArrowRightGapVisible");
                }
            }
        }

        private Visibility _leftFadeVisible = Visibility.Hidden;
        /// <summary>
        /// Gets or sets the left fade visibility.
        /// </summary>
        /// <value>The left fade visibility.</value>
        public Visibility LeftFadeVisible
        {
            get { return _leftFadeVisible; }
            set
            {
                if (_leftFadeVisible != value)
                {
                    _leftFadeVisible = value;
                    OnPropertyChanged("LeftFadeVisible");
                }
            }
        }

        private double _leftFadeX;
        /// <summary>
        /// Gets or sets the left fade X.
        /// </summary>
        /// <value>The left fade X.</value>
        public double LeftFadeX
        {
            get { return _leftFadeX; }
            set
            {
                if (_leftFadeX != value)
                {
                    _leftFadeX = value;
                    OnPropertyChanged("LeftFadeX");
                }
            }
        }

        private double _rightFadeX;

        private Visibility _rightFadeVisible = Visibility.Hidden;
        /// <summary>
        /// Gets or sets the right fade visibility.
        /// </summary>
        /// <value>The right fade visibility.</value>
        public Visibility RightFadeVisible
        {
            get { return _rightFadeVisible; }
            set
            {
                if (_rightFadeVisible != value)
                {
                    _rightFadeVisible = value;
                    OnPropertyChanged("RightFadeVisible");
                }
            }
        }

        /// <summary>
        /// Gets or sets the right fade X.
        /// </summary>
        /// <value>The right fade X.</value>
        public double RightFadeX
        {
            get { return _rightFadeX; }
            set
            {
                if (_rightFadeX != value)
                {
                    _rightFadeX = value;
                    OnPropertyChanged("RightFadeX");
                }
            }
        }
        #endregion
    }
}
