/*
 * Presents one clip of a track in the WPF timeline. It reads durations, trim state, transitions,
 * freeze sections, markers, waveform data, thumbnails and audio key frames from the ITrack at
 * ClipIndex, and exposes them as notifying properties for its XAML. Work arrives through Refresh,
 * which sorts the view change into zoom or size, volatile or complex cases and, with IsIDChanged,
 * picks which Refresh_ groups run. Work also arrives through the sequence model's RefreshItems
 * event while the control is attached. Times become pixels against Width and the clip's overall
 * duration, so pixel values go stale when Width or the overlaps change without a refresh. Fade and
 * volume key frame edits go out as edit actions on SequenceModel, while mouse, drag and edit-state
 * handlers drive the transition hot zones and a timer-closed tooltip.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Controls;
using System.Windows.Data;


using System.Windows.Input;

using Braveren.AppFramework.WPF;

using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands.Sequence;

using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Interaction logic for BasicClipControl.xaml
	/// </summary>
    public partial class BasicClipControl : BasicControl, ISequenceClipModel, ITimelineClipControl, IBasicControlInfo, IBasicClipRenderInfo, IBasicClipInternalAreaInfo
	{
		#region local members

        /// <summary>
        /// Last source assigned through ThumbnailSource; Get_ThumbnailSource falls back to it while
        /// the control has no TrackStructure or Sequence.
        /// </summary>
        IImageSource _externImageSource;
        /// <summary>
        /// Volume key frame list currently bound; the VolumeKeyFrameList setter moves the edit
        /// event and fader-type callback subscriptions whenever it is replaced.
        /// </summary>
        ViewKeyFrameList _volumeKeyFrameList;


        /// <summary>
        /// Static brushes shared by every instance and resolved once in the static constructor;
        /// nothing in this class reloads them afterwards.
        /// </summary>
        static Brush _blockSelectedBrush;
        static Brush _blockNonSelectedBrush;

        /// <summary>
        /// Per-type backgrounds picked by GetClipTypeBackgroundBrush, both for the bound
        /// ClipTypeBackgroundBrush and for RenderSimple.
        /// </summary>
        static Brush _clipTypeAudioBrush;
        static Brush _clipTypeVideoBrush;

        // visuals
        static Brush _clipGradientActiveBrush;
        /// <summary>
        /// Gradient and stroke pairs switched by IsTrimHighlighted in ClipGradientBackGroundBrush
        /// and ClipStrokeBrush.
        /// </summary>
        static Brush _clipGradientInactiveBrush;
        static Brush _clipStrokeActiveBrush;
        static Brush _clipStrokeInactiveBrush;

        /// <summary>
        /// Backgrounds for the remaining object types; a brush that resolved to null makes
        /// DrawRectangle draw no fill for that type.
        /// </summary>
        static Brush _clipMontageBrush;
        static Brush _clipSequenceBrush;
        static Brush _clipMotienTitleBrush;
        static Brush _clipScorefitterBrush;
        static Brush _clipStillBrush;
        static Brush _clipMenuBrush;

        #endregion

        #region TimelineVews RelatedMembers

        /// <summary>
        /// Nearest BasicTimelineControl ancestor, looked up again on every mouse enter; its state
        /// machine feeds OnEditStateChanged while the mouse is over the clip.
        /// </summary>
        BasicTimelineControl _timelineControl;

        #region Tooltip
        /// <summary>
        /// Tooltip show time read from ToolTipService in the constructor; it becomes the timer
        /// interval and is handed back to ToolTipService on mouse leave.
        /// </summary>
        TimeSpan _toolTipDuration;
        /// <summary>
        /// Closes the tooltip when it ticks; it stays disabled until OnMouseMove starts it.
        /// </summary>
        System.Windows.Threading.DispatcherTimer _toolTipTimer;
        #endregion

        #region ContextMenu
        /// <summary>
        /// One context menu model per clip area: the whole clip, its filters, and its left (fade
        /// in) and right (fade out) transitions.
        /// </summary>
        IBaseClipContextMenuModel _clipContextMenuModel;
        IBaseClipContextMenuModel _filtersContextMenuModel;
        IBaseClipContextMenuModel _leftTransitionContextMenuModel;
        IBaseClipContextMenuModel _rightTransitionContextMenuModel;

        /// <summary>
        /// Views built once per model by ModelViewManager in InitContextMenus and exposed read-only
        /// for the XAML.
        /// </summary>
        BaseContextMenuView _clipContextMenuView;
        BaseContextMenuView _filterContextMenuView;
        BaseContextMenuView _leftTransitionMenuView;
        BaseContextMenuView _rightTransitionMenuView;

        /// <summary>
        /// Commands that point each menu model back at this control when run.
        /// </summary>
        ModelCommand _createClipContextMenuCommand;
        ModelCommand _createFilterContextMenuCommand;
        ModelCommand _createLeftTransitionContextMenuCommand;
        ModelCommand _createRightTransitionContextMenuCommand;

        #endregion
        #endregion

        /// <summary>
        /// Defaults to true; a one-way binding set up in the constructor keeps it in step with the
        /// track's property bag, and each change reruns audio visibility and wave data.
        /// </summary>
        public static readonly DependencyProperty ShowWaveFormProperty = DependencyProperty.Register("ShowWaveForm", typeof(bool), typeof(BasicClipControl), new UIPropertyMetadata(true, OnShowWaveFormChanged));

        #region Constructor
        /// <summary>
        /// FindResource throws when a key is not found, while the Resources indexer returns null,
        /// so the two block brushes must exist in the application resources and the others may
        /// resolve to null.
        /// </summary>
        static BasicClipControl()
        {
            _blockSelectedBrush = Application.Current.FindResource("Skin02_TimelineSelectedClipsBlock_Style") as Brush;
            _blockNonSelectedBrush = Application.Current.FindResource("Skin02_TimelineNonSelectedClipsBlock_Style") as Brush;

            _clipGradientActiveBrush = Application.Current.Resources["Skin02_TLClipBGGradientActive_Brush"] as Brush;
            _clipGradientInactiveBrush = Application.Current.Resources["Skin02_TLClipBGGradientInactive_Brush"] as Brush;
            _clipStrokeActiveBrush = Application.Current.Resources["Skin02_TLClipStrokeActive_Brush"] as Brush;
            _clipStrokeInactiveBrush = Application.Current.Resources["Skin02_TLClipStrokeInactive_Brush"] as Brush;

            _clipTypeAudioBrush = Application.Current.Resources["Skin02_TLAudioClipBG_Brush"] as Brush;
            _clipTypeVideoBrush = Application.Current.Resources["Skin02_TLVideoClipBG_Brush"] as Brush;
            _clipMontageBrush = Application.Current.Resources["Skin02_TLMontageClipBG_Brush"] as Brush;
            _clipSequenceBrush = Application.Current.Resources["Skin02_TLSequenceClipBG_Brush"] as Brush;
            _clipMotienTitleBrush = Application.Current.Resources["Skin02_TLMotionTitleClipBG_Brush"] as Brush;
            _clipScorefitterBrush = Application.Current.Resources["Skin02_TLScorefitterClipBG_Brush"] as Brush;
            _clipStillBrush = Application.Current.Resources["Skin02_TLImageClipBG_Brush"] as Brush;
            _clipMenuBrush = Application.Current.Resources["Skin02_TLMenuBG_Brush"] as Brush;
        }

        /// <summary>
        /// Context menus and transition commands are built before InitializeComponent; their
        /// command properties raise no change notification, so they must hold their values before
        /// the XAML bindings first read them.
        /// </summary>
        public BasicClipControl()
        {
            InitContextMenus();
            _editLeftTransitionCommand = new ModelCommand(ExecuteEditLeftTransition, null);
            _editRightTransitionCommand = new ModelCommand(ExecuteEditRightTransition, null);
            _mouseEnterTransitionCommand = new ModelCommand(ExecuteMouseEnterTransition, null);
            _mouseLeaveTransitionCommand = new ModelCommand(ExecuteMouseLeaveTransition, null);
            _mouseEnterLeftTransitionPropsCommand = new ModelCommand(ExecuteMouseEnterLeftTransitionProps, null);
            _mouseEnterRightTransitionPropsCommand = new ModelCommand(ExecuteMouseEnterRightTransitionProps, null);
            _mouseLeaveTransitionPropsCommand = new ModelCommand(ExecuteMouseLeaveTransitionProps, null);

            // Scoped with a using block, so it is disposed even when InitializeComponent or the
            // binding setup throws.
            using (GBMess gbm = new GBMess(DebugUser.Perf.Misc.OpenEditor, "BasicClipControl ctor"))
			{
				InitializeComponent();

                // ShowWaveForm follows TrackStructure.PropertyBag one way through this converter.
                // Calling the ShowWaveForm setter later would replace the binding with a local
                // value, and the bag would no longer drive the flag.
                var converter = new ValuePropertyBagToBoolConverter();
                converter.ViewGuid = "TimelineViewGuid";
                BindingOperations.SetBinding(this, ShowWaveFormProperty,
                    new Binding("TrackStructure.PropertyBag")
                    {
                        Source = this,
                        Mode = BindingMode.OneWay,
                        Converter = converter,
                        ConverterParameter = "ShowWaveForm;true"
                    });

			}

			// ShowDuration is in milliseconds and a TimeSpan tick is 100 ns, hence the factor of
			// 10000; for example 5000 ms gives 50,000,000 ticks, which is five seconds.
			_toolTipDuration = new TimeSpan(10000*ToolTipService.GetShowDuration(this));
			_toolTipTimer = new System.Windows.Threading.DispatcherTimer();
			_toolTipTimer.Interval = _toolTipDuration;
            _toolTipTimer.IsEnabled = false;
			// The tick handler closes the tooltip and stops the timer, so each start gives a
			// single timeout.
			_toolTipTimer.Tick += new EventHandler(this.OnToolTipTimerTick);
        }
        #endregion

        #region ContextMenu

        /// <summary>
        /// Builds the four menu commands, their models and the matching views. The transition
        /// models are told whether they serve the fade in or the fade out side.
        /// </summary>
        void InitContextMenus()
        {
            _createClipContextMenuCommand = new ModelCommand(ExecuteCreateClipContextMenu, null);
            _createFilterContextMenuCommand = new ModelCommand(ExecuteCreateFilterContextMenu, null);
            _createLeftTransitionContextMenuCommand = new ModelCommand(ExecuteCreateLeftTransitionContextMenu, null);
            _createRightTransitionContextMenuCommand = new ModelCommand(ExecuteCreateRightTransitionContextMenu, null);

            // The left transition model gets FadeIn and the right gets FadeOut, the same pairing
            // that EditTransitionCore and DoSetTransitionDuration use.
            _clipContextMenuModel = new ClipContextMenuModel(this);
            _filtersContextMenuModel = new ClipFiltersContextMenuModel(this);
            _leftTransitionContextMenuModel = new ClipTransitionMenuModel(this, TransitionType.FadeIn);
            _rightTransitionContextMenuModel = new ClipTransitionMenuModel(this, TransitionType.FadeOut);

            // Each view is cast to BaseContextMenuView; a view of another type leaves the field
            // null.
            _clipContextMenuView = ModelViewManager.GetView(_clipContextMenuModel as IModel) as BaseContextMenuView;
            _filterContextMenuView = ModelViewManager.GetView(_filtersContextMenuModel as IModel) as BaseContextMenuView;
            _leftTransitionMenuView = ModelViewManager.GetView(_leftTransitionContextMenuModel as IModel) as BaseContextMenuView;
            _rightTransitionMenuView = ModelViewManager.GetView(_rightTransitionContextMenuModel as IModel) as BaseContextMenuView;
        }

        /// <summary>
        /// Menu view for the clip body; this view and the three below are fixed for the life of the
        /// control.
        /// </summary>
        public BaseContextMenuView ClipContextMenuView
        {
            get
            {
                return _clipContextMenuView;
            }
        }

        public BaseContextMenuView ClipFilterContextMenuView
        {
            get
            {
                return _filterContextMenuView;
            }
        }

        public BaseContextMenuView LeftTransitionContextMenuView
        {
            get
            {
                return _leftTransitionMenuView;
            }
        }

        public BaseContextMenuView RightTransitionContextMenuView
        {
            get
            {
                return _rightTransitionMenuView;
            }
        }

        public ICommand CreateClipContextMenuCommand
        {
            get
            {
                return this._createClipContextMenuCommand;
            }
        }

        /// <summary>
        /// Sets ClipModel to this control on every run, so the menu model acts on this clip when
        /// the menu is built.
        /// </summary>
        void ExecuteCreateClipContextMenu(object parameter)
        {
            _clipContextMenuModel.ClipModel = this;
        }

        public ICommand CreateFilterContextMenuCommand
        {
            get
            {
                return this._createFilterContextMenuCommand;
            }
        }
        /// <summary>
        /// Same retargeting for the filters menu model.
        /// </summary>
        void ExecuteCreateFilterContextMenu(object parameter)
        {
            _filtersContextMenuModel.ClipModel = this;
        }

        public ICommand CreateLeftTransitionContextMenuCommand
        {
            get
            {
                return this._createLeftTransitionContextMenuCommand;
            }
        }
        /// <summary>
        /// Retargets the fade in (left) transition menu model.
        /// </summary>
        void ExecuteCreateLeftTransitionContextMenu(object parameter)
        {
            _leftTransitionContextMenuModel.ClipModel = this;
        }

        public ICommand CreateRightTransitionContextMenuCommand
        {
            get
            {
                return this._createRightTransitionContextMenuCommand;
            }
        }
        /// <summary>
        /// Retargets the fade out (right) transition menu model.
        /// </summary>
        void ExecuteCreateRightTransitionContextMenu(object parameter)
        {
            _rightTransitionContextMenuModel.ClipModel = this;
        }

        #endregion


        #region ITimelineClipControl Members

        /// <summary>
        /// Plain storage; most Get_ and Refresh_ methods return a default or do nothing while it is
        /// null.
        /// </summary>
        public override ITrack Track
        {
            get;
            set;
        }

        /// <summary>
        /// Read straight from TrackStructure, which must be set before this property is read.
        /// </summary>
        public uint TrackIndex
        {
            get
            {
                return TrackStructure.TrackIndex;
            }
        }

        #endregion
        /// <summary>
        /// Drops the RefreshItems subscription so the sequence model no longer calls back into an
        /// unloaded control; SequenceModel may be null here.
        /// </summary>
        protected override void OnSingleUnloaded()
        {
            if (SequenceModel != null)
            {
                SequenceModel.RefreshItems -= OnRefreshMedia;
            }
            base.OnSingleUnloaded();
        }


        /// <summary>
        /// Moves the RefreshItems handler from the old sequence model to the new one, so the
        /// control listens to at most one model at a time.
        /// </summary>
        protected override void OnSequenceModelChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnSequenceModelChanged(e);
            var oldSeqModel = e.OldValue as SequenceModel;
            if (oldSeqModel != null)
            {
                // old object   
                oldSeqModel.RefreshItems -= OnRefreshMedia;
            }

            var newSeqModel = e.NewValue as SequenceModel;
            if (newSeqModel != null)
            {
                // notify only when ID is sent - do not refresh all clips
                newSeqModel.RefreshItems += OnRefreshMedia;
            }
        }

        /// <summary>
        /// While the control is unused, has no track or sits on an inactive track, it clears
        /// ObjectId. The next IsIDChanged then sees a change whenever the clip has an ID, and
        /// Refresh takes a full path. The changedIds list itself is not consulted.
        /// </summary>
        void OnRefreshMedia(IList<uint> changedIds)
        {
            if (IsUsed == false || Track == null || TrackStructure == null || TrackStructure.IsActive == false)
            {
                ObjectId = null;
                return;
            }

            // Properties come before sources and sources before wave data, because Get_WaveData
            // reads IsAudioVisible, which the first two refresh; thumbnails are reloaded
            // unconditionally.
            Refresh_ClipProperties();
            Refresh_Sources();
            Refresh_WaveData();
            Refresh_Thumbnails(true);
        }

        /// <summary>
        /// Flag for showing/hiding of the wavefrom
        /// </summary>
        public bool ShowWaveForm
        {
            get
            {
                return (bool)GetValue(ShowWaveFormProperty);
            }
            set
            {
                SetValue(ShowWaveFormProperty, value);
            }
        }

        /// <summary>
        /// Static callback required by the dependency property metadata; it only forwards to the
        /// instance method.
        /// </summary>
        static void OnShowWaveFormChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as BasicClipControl).OnShowWaveFormChanged();
        }

        /// <summary>
        /// Skipped while the control is unused or its track is inactive. Audio visibility is
        /// recomputed first because it combines ShowWaveForm, and Get_WaveData returns null while
        /// IsAudioVisible is false.
        /// </summary>
        void OnShowWaveFormChanged()
        {
            if (IsUsed == true && Sequence != null && TrackStructure != null && TrackStructure.IsActive == true)
            {
                Refresh_IsAudioVisible();
                Refresh_WaveData();
            }
        }

        #region local methods

        /// <summary>
        /// Picks the transition whose inner edge is nearer the mouse and asks
        /// TransitionAreaHeightWidthConverter for that area's height from ActualHeight and that
        /// width. Example: left and right widths of 20 on a 200 px control put the edges at 20 and
        /// 180; a mouse at x = 50 is 30 from the left and 130 from the right, so the left width is
        /// used.
        /// </summary>
        double GetNearestTransitionHeight(MouseEventArgs e)
        {
            //position of transition areas
            double leftAreaX = LeftTransitionWidth;
            double rightAreaX = this.ActualWidth - RightTransitionWidth;
            double mouseX = e.GetPosition(this).X;
            TransitionAreaHeightWidthConverter converter = new TransitionAreaHeightWidthConverter();
            double height = (double)converter.Convert(new object[] { ActualHeight, ((mouseX - leftAreaX) < (rightAreaX - mouseX)) ? LeftTransitionWidth : RightTransitionWidth, }, null, null, null);
            return height;
        }

        /// <summary>
        /// True in the upper half of the control, for example y below 15 on a 30 px high clip; a
        /// null event gives false.
        /// </summary>
        public bool IsMouseInFadeTrimPointSelectionArea(MouseEventArgs e)
        {
            if (e != null)
            {
                double mouseY = e.GetPosition(this).Y;
                return mouseY < ActualHeight / 2;
            }

            return false;
        }

        /// <summary>
        /// Only elements whose name starts with "fade" count, and only at or above the height of
        /// the nearest transition area. A null event gives false.
        /// </summary>
        public bool IsMouseInAdjustFadeRegion(MouseEventArgs e)
        {
            if (e != null)
            {

                string sender = (e.OriginalSource as FrameworkElement).Name;
                if (sender.StartsWith("fade"))
                {
                    double mouseY = e.GetPosition(this).Y;
                    //check if mouse is in the right or left transition area
                    double heightNearestTransitionArea = GetNearestTransitionHeight(e);
                    if (mouseY <= heightNearestTransitionArea)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Same height test as IsMouseInAdjustFadeRegion, but for any element, and a mouse exactly
        /// on the boundary height does not count.
        /// </summary>
        public bool IsMouseOverTransitionArea(MouseEventArgs e)
        {
            if (e != null)
            {
                double mouseY = e.GetPosition(this).Y;
                //check if mouse is in the right or left transition area
                double heightNearestTransitionArea = GetNearestTransitionHeight(e);
                if (mouseY < heightNearestTransitionArea)
                {
                    return true;
                }
            }
            return false;
        }

        #endregion

        #region Data binding members

        #region FadeInSelected

        /// <summary>
        /// Reads the in-side trim type and tests the Fade bit, so any combination that includes
        /// Fade counts as selected; without a track the result is false.
        /// </summary>
        bool Get_FadeInSelected()
        {
            if (Track != null)
            {
                var trimType = Track.GetTrimType(ClipIndex, TrimPosition.In);
                return (((int)trimType) & ((int)TrimType.Fade)) > 0;
            }

            return false;
        }

        /// <summary>
        /// Goes through the property so that only a changed value raises a notification.
        /// </summary>
        void Refresh_FadeInSelected()
        {
            FadeInSelected = Get_FadeInSelected();
        }

        bool _fadeInSelected = false;
        public bool FadeInSelected
        {
            get
            {
                return _fadeInSelected;
            }
            set
            {
                if (_fadeInSelected != value)
                {
                    _fadeInSelected = value;
                    OnPropertyChanged("FadeInSelected");
                }
            }
        }

        #endregion

        #region FadeOutSelected
        /// <summary>
        /// Mirror of Get_FadeInSelected for the out side of the clip.
        /// </summary>
        bool Get_FadeOutSelected()
        {
            if (Track != null)
            {
                var trimType = Track.GetTrimType(ClipIndex, TrimPosition.Out);
                return (((int)trimType) & ((int)TrimType.Fade)) > 0;
            }

            return false;
        }

        void Refresh_FadeOutSelected()
        {
            FadeOutSelected = Get_FadeOutSelected();
        }

        bool _fadeOutSelected = false;
        public bool FadeOutSelected
        {
            get
            {
                return _fadeOutSelected;
            }
            set
            {
                if (_fadeOutSelected != value)
                {
                    _fadeOutSelected = value;
                    OnPropertyChanged("FadeOutSelected");
                }
            }
        }

        #endregion

        #region IsSelected
        bool Get_IsSelected()
        {
            if (Track != null)
            {
                return Track.IsSelected(ClipIndex);
            }

            return false;
        }

        void Refresh_IsSelected()
        {
            IsSelected = Get_IsSelected();
        }

        /// <summary>
        /// Setter also raises ClipStrokeBrush because that getter reads IsSelected.
        /// </summary>
        bool _isSelected = false;
        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    OnPropertyChanged("IsSelected");
                    OnPropertyChanged("ClipStrokeBrush");
                }
            }
        }
        #endregion

        #region IsTrimHighlighted
        /// <summary>
        /// Ripple-trim state of this clip from the track; GetViewDetailOverride applies the same
        /// test to choose full control detail.
        /// </summary>
        bool Get_IsTrimHighlighted()
        {
            if (Track != null)
            {
                return Track.IsRippleTrim(ClipIndex);
            }

            return false;
        }

        void Refresh_IsTrimHighlighted()
        {
            IsTrimHighlighted = Get_IsTrimHighlighted();
        }

        /// <summary>
        /// Raises both brush properties since both getters depend on this flag.
        /// </summary>
        bool _isTrimHighlighted = false;
        public bool IsTrimHighlighted
        {
            get
            {
                return _isTrimHighlighted;
            }
            set
            {
                if (_isTrimHighlighted != value)
                {
                    _isTrimHighlighted = value;
                    OnPropertyChanged("IsTrimHighlighted");
                    OnPropertyChanged("ClipGradientBackGroundBrush");
                    OnPropertyChanged("ClipStrokeBrush");
                }
            }
        }
        #endregion

        #region RecIn

        /// <summary>
        /// Timeline position of the clip start, or 0 without a track.
        /// </summary>
        double Get_RecIn()
        {
            if (Track != null)
            {
                return Track.GetRecIn(ClipIndex);
            }
            return 0;
        }

        void Refresh_RecIn()
        {
            RecIn = Get_RecIn();
        }

        double _recIn = 0;
        public double RecIn
        {
            get
            {
                return _recIn;
            }
            set
            {
                if (_recIn != value)
                {
                    _recIn = value;
                    OnPropertyChanged("RecIn");
                }
            }
        }
        #endregion

        #region ClipDuration

        /// <summary>
        /// Track duration of the clip without the overlaps.
        /// </summary>
        double Get_ClipDuration()
        {
            if (Track != null)
            {
                return Track.GetDuration(ClipIndex);
            }
            return 0;
        }

        /// <summary>
        /// Adds both overlaps to the duration: 8 s with 1 s of overlap on each side gives 10 s.
        /// GetXFromTime and the wave data use this same total.
        /// </summary>
        double Get_ClipOverallDuration()
        {
            if (Track != null)
            {
                return Track.GetDuration(ClipIndex) + Track.GetOverlapIn(ClipIndex) + Track.GetOverlapOut(ClipIndex);
            }
            return 0;
        }

        /// <summary>
        /// Span between the physical in and out points. When either is infinite or NaN it falls
        /// back to the cached overall duration, which is why Refresh_ClipDuration updates that
        /// cache before calling here.
        /// </summary>
        double Get_ClipPhysDuration()
        {
            if (Track == null)
            {
                return 0;
            }
            double inTime = Track.GetPhysIn(ClipIndex);
            double outTime = Track.GetPhysOut(ClipIndex);

            // Example: phys in 3 and out 11 give 8 s; an infinite out returns the cached overall
            // value instead, such as 10 s.
            if (double.IsInfinity(inTime) || double.IsInfinity(outTime) || double.IsNaN(inTime) || double.IsNaN(outTime))
            {
                return _clipOverallDuration;
            }

            return (outTime - inTime);
        }

        /// <summary>
        /// Each value notifies only when it changes. The physical duration is recomputed only when
        /// the overall duration changes, so a move of the physical points that leaves the overall
        /// duration equal is not picked up here.
        /// </summary>
        void Refresh_ClipDuration()
        {
            var value = Get_ClipDuration();
            if (value != _clipDuration)
            {
                _clipDuration = value;
                OnPropertyChanged("ClipDuration");
            }

            value = Get_ClipOverallDuration();
            if (value != _clipOverallDuration)
            {
                _clipOverallDuration = value;
                OnPropertyChanged("ClipOverallDuration");

                // clip phys depends on clip overall
                Refresh_ClipPhysDuration();
            }
        }

        void Refresh_ClipPhysDuration()
        {
            var value = Get_ClipPhysDuration();
            if (value != _clipPhysDuration)
            {
                _clipPhysDuration = value;
                OnPropertyChanged("ClipPhysDuration");
            }
        }

        /// <summary>
        /// Read-only from outside; written only by Refresh_ClipDuration, which raises the
        /// notification itself.
        /// </summary>
        double _clipDuration = 0;
        public double ClipDuration
        {
            get
            {
                return _clipDuration;
            }
        }


        double _clipOverallDuration = 0;
        public double ClipOverallDuration
        {
            get
            {
                return _clipOverallDuration;
            }
        }

        double _clipPhysDuration = 0;
        public double ClipPhysDuration
        {
            get
            {
                return _clipPhysDuration;
            }
        }

        #endregion

        #region MarkIn/Out

        /// <summary>
        /// Both points go through their setters, so only changed values notify.
        /// </summary>
        void Refresh_MarkInOut()
        {
            MarkIn = Get_MarkIn();
            MarkOut = Get_MarkOut();
        }

        /// <summary>
        /// Mark in from the track, or 0 without a track.
        /// </summary>
        MTime Get_MarkIn()
        {
            if (Track != null)
            {
                return Track.GetMarkIn(ClipIndex);
            }
            return 0.0;
        }

        /// <summary>
        /// Example: at 25 fps the frame length is 0.04, so a track mark out of 10.0 gives 9.96; a
        /// frame rate of 0 or less subtracts nothing.
        /// </summary>
        MTime Get_MarkOut()
        {
            if (Track != null)
            {
                // Mark out in timeline is not inclusive (it is an 'out' point after all), but our timeline have to be inclusive 
                // so one frame duration is subtracted from the mark out value

                double frameLength = 0.0;
                if (this.SequenceModel.FrameRate > 0.0)
                {
                    frameLength = 1.0 / this.SequenceModel.FrameRate;
                }

                return Track.GetMarkOut(ClipIndex) - frameLength;
            }
            return 0.0;
        }

        MTime _markIn = 0.0;
        public MTime MarkIn
        {
            get
            {
                return _markIn;
            }
            set
            {
                if (_markIn != value)
                {
                    _markIn = value;
                    OnPropertyChanged("MarkIn");
                }
            }
        }

        MTime _markOut = 0.0;
        public MTime MarkOut
        {
            get
            {
                return _markOut;
            }
            set
            {
                if (_markOut != value)
                {
                    _markOut = value;
                    OnPropertyChanged("MarkOut");
                }
            }
        }

        #endregion

        #region ThumbnailMark In/Out

        /// <summary>
        /// Thumbnail range in timeline time. It starts at the record in point and ends one frame
        /// before the clip end, then any assigned suggestion replaces an end, clamped to duration
        /// minus one frame.
        /// </summary>
        void Refresh_ThumbnailMarkInOut()
        {
            if (Track == null)
            {
                return;
            }

            using (var gbm = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Refresh_ThumbnailMarkInOut"))
            {
                // generic suggestions from track produce thumbnails outside clip range
                var suggestions = Track.GetSuggestions(ClipIndex);

                // Example: rec in 5 s, duration 10 s and a 0.04 s frame give 5 to 14.96. A
                // suggested out of 12 clamps to 9.96, so the end stays 14.96, and a suggested in
                // of 2 moves the start to 7.
                MTime markIn = Track.GetRecIn(ClipIndex);
                MTime markOut = Track.GetRecIn(ClipIndex) + Track.GetDuration(ClipIndex) - SequenceModel.VideoFormat.FrameLength;
                if (suggestions != null)
                {
                    MTime suggestedMarkOut = suggestions.GetThumbnailOutPosition();
                    if (suggestedMarkOut.IsAssigned)
                    {
                        markOut = Track.GetRecIn(ClipIndex) + (double)Math.Min(suggestedMarkOut, Track.GetDuration(ClipIndex) - SequenceModel.VideoFormat.FrameLength);
                    }

                    MTime suggestedMarkIn = suggestions.GetThumbnailInPosition();
                    if (suggestedMarkIn.IsAssigned)
                    {
                        markIn += (double)Math.Min(suggestedMarkIn, Track.GetDuration(ClipIndex) - SequenceModel.VideoFormat.FrameLength);
                    }
                }

                ThumbnailMarkIn = markIn;
                ThumbnailMarkOut = markOut;
            }
        }
        public MTime ThumbnailMarkOut
        {
            get
            {
                return _thumbnailMarkOut;
            }
            set
            {
                if (_thumbnailMarkOut != value)
                {
                    _thumbnailMarkOut = value;
                    OnPropertyChanged("ThumbnailMarkOut");
                }
            }
        }

        MTime _thumbnailMarkOut = 0.0;

        MTime _thumbnailMarkin = 0.0;
        public MTime ThumbnailMarkIn
        {
            get
            {
                return _thumbnailMarkin;
            }
            set
            {
                if (_thumbnailMarkin != value)
                {
                    _thumbnailMarkin = value;
                    OnPropertyChanged("ThumbnailMarkIn");
                }
            }
        }

        #endregion

        #region IsAudioVisible

        /// <summary>
        /// Starts visible and turns off only when the clip reports valid categories without the
        /// Audio flag. The result is then combined with ShowWaveForm, so hiding the waveform also
        /// hides the audio-only state and the key frame lists.
        /// </summary>
        void Refresh_IsAudioVisible()
        {
            bool isVisible = true;

            if (BaseClip != null && Sequence != null && TrackStructure != null && TrackStructure.IsActive == true)
            {
                // When the clip offers no ICategories, or they are not valid, audio counts as
                // present.
                var cats = BaseClip.As<ICategories>();
                if (cats != null && cats.Valid == true)
                {
                    SourceCategories categories = cats.Categories;

                    if ((categories & SourceCategories.Audio) == 0)
                    {
                        isVisible = false;
                    }
                }
            }

            // Anything that reads IsAudioVisible, such as Get_WaveData and the key frame
            // refreshes, sees the new value only if it runs after this.
            IsAudioVisible = isVisible && ShowWaveForm;
        }

        bool _isAudioVisible = false;
        public bool IsAudioVisible
        {
            get
            {
                return _isAudioVisible;
            }

            set
            {
                if (_isAudioVisible != value)
                {
                    // Raises IsAudioOnlyVisible too, since that getter is derived from this flag.
                    _isAudioVisible = value;
                    OnPropertyChanged("IsAudioVisible");
                    OnPropertyChanged("IsAudioOnlyVisible");
                }
            }
        }

        /// <summary>
        /// True for clips whose audio is shown but that have no video; UpdateToolTipInfo uses it to
        /// prefer the media file name as the tooltip text.
        /// </summary>
        public bool IsAudioOnlyVisible
        {
            get
            {
                return IsAudioVisible && !IsVideoVisible;
            }
        }


        /// <summary>
        /// Empty while any of TrackStructure, Sequence or Track is missing; otherwise
        /// SequenceHelper supplies the caption for BaseClip.
        /// </summary>
        void Refresh_DisplayName()
        {
            if (TrackStructure == null || Sequence == null || Track == null)
            {
                DisplayName = string.Empty;
                return;
            }

            DisplayName = SequenceHelper.GetClipDbCaption(BaseClip);
        }

        string _displayName = string.Empty;
        public string DisplayName
        {
            get
            {
                return _displayName;
            }
            set
            {
                if (_displayName != value)
                {
                    _displayName = value;
                    OnPropertyChanged("DisplayName");
                }
            }
        }

        #endregion

        #region IsVideoVisible

        /// <summary>
        /// Unlike audio visibility this ignores the Valid flag and ShowWaveForm: it is false only
        /// when the categories lack Video. It gates every thumbnail refresh.
        /// </summary>
        void Refresh_IsVideoVisible()
        {
            bool isVisible = true;

            if (BaseClip != null)
            {
                var cats = BaseClip.As<ICategories>();
                if (cats != null)
                {
                    SourceCategories categories = cats.Categories;

                    if ((categories & SourceCategories.Video) == 0)
                    {
                        isVisible = false;
                    }
                }
            }

            IsVideoVisible = isVisible;
        }

        bool _isVideoVisible = false;
        public bool IsVideoVisible
        {
            get
            {
                return _isVideoVisible;
            }
            set
            {
                if (_isVideoVisible != value)
                {
                    _isVideoVisible = value;
                    OnPropertyChanged("IsVideoVisible");
                    OnPropertyChanged("IsAudioOnlyVisible");
                }
            }
        }

        #endregion


        /// <summary>
        /// Derived; both the corrections and the effect setters raise it when they change.
        /// </summary>
        public bool IsEffectsLineVisible
        {
            get
            {
                return IsCorrectionsAssigned || IsEffectAssigned;
            }
        }

        #region IsCorrectionsAssigned

        /// <summary>
        /// SequenceHelper decides from BaseClip alone; the effect check below also needs the track
        /// and index.
        /// </summary>
        void Refresh_IsCorrectionsAssigned()
        {
            IsCorrectionsAssigned = SequenceHelper.IsClipCorrectionsAssigned(BaseClip);
        }

        bool _isCorrectionsAssigned = false;
        public bool IsCorrectionsAssigned
        {
            get
            {
                return _isCorrectionsAssigned;
            }
            set
            {
                if (_isCorrectionsAssigned != value)
                {
                    _isCorrectionsAssigned = value;
                    OnPropertyChanged("IsCorrectionsAssigned");
                    OnPropertyChanged("IsEffectsLineVisible");
                }
            }
        }
        #endregion

        #region IsEffectAssigned

        void Refresh_IsEffectAssigned()
        {
			IsEffectAssigned = SequenceHelper.IsClipEffectAssigned(Track, ClipIndex);
        }

        bool _isEffectAssigned = false;
        public bool IsEffectAssigned
        {
            get
            {
                return _isEffectAssigned;
            }
            set
            {
                if (_isEffectAssigned != value)
                {
                    _isEffectAssigned = value;
                    OnPropertyChanged("IsEffectAssigned");
                    OnPropertyChanged("IsEffectsLineVisible");
                }
            }
        }
        #endregion

        #region IsSpeedAssigned

        /// <summary>
        /// Any speed mode other than None counts as assigned.
        /// </summary>
        void Refresh_IsSpeedAssigned()
        {
            IsSpeedAssigned = (Track.GetSpeedMode(ClipIndex) != SpeedMode.None);
        }

        bool _isSpeedAssigned = false;
        public bool IsSpeedAssigned
        {
            get
            {
                return _isSpeedAssigned;
            }
            set
            {
                if (_isSpeedAssigned != value)
                {
                    _isSpeedAssigned = value;
                    OnPropertyChanged("IsSpeedAssigned");
                }
            }
        }
        #endregion

        #region WaveData
        /// <summary>
        /// The using block disposes its helper even when Get_WaveData throws.
        /// </summary>
        void Refresh_WaveData()
        {
            using (var gbm = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Refresh_WaveData"))
            {
                WaveData = Get_WaveData();
            }
        }


        /// <summary>
        /// Returns null when the track is inactive, context is missing or audio is hidden.
        /// Otherwise it wraps the clip's source with a zero offset and the overall duration, which
        /// stays the default MTime when ClipIndex is not below the track's clip count.
        /// </summary>
        IWaveData Get_WaveData()
        {
            if (TrackStructure == null || Sequence == null || BaseClip == null || TrackStructure.IsActive == false)
            {
                return null;
            }

            if (IsAudioVisible == false)
            {
                return null;
            }

            IWavform wfm = BaseClip.As<ISource>();
            MTime clipOffset = 0;
            MTime inOut = default(MTime);
            if (Track != null && ClipIndex < Track.GetClipCount())
            {
                // Example: a duration of 8 s with overlaps of 1 s on each side gives a 10 s span.
                inOut = Track.GetDuration(ClipIndex) + Track.GetOverlapIn(ClipIndex) + Track.GetOverlapOut(ClipIndex);
            }

            return new Wavform2Wavedata(wfm, clipOffset, inOut);
        }

        IWaveData _waveData = null;
        /// <summary>
        /// Setter notifies on every assignment, even the same object, so each Refresh_WaveData call
        /// makes the waveform bindings update.
        /// </summary>
        public IWaveData WaveData
        {
            get
            {
                return _waveData;
            }
            set
            {
                _waveData = value;
                OnPropertyChanged("WaveData");
            }
        }
        #endregion

        #region ThumbnailSource

        /// <summary>
        /// With no TrackStructure or Sequence it returns the last source assigned; otherwise it
        /// returns the sequence itself viewed as IImageSource.
        /// </summary>
        IImageSource Get_ThumbnailSource()
        {
            if (TrackStructure == null || Sequence == null)
            {
                return _externImageSource;
            }

            return Sequence.As<IImageSource>();
        }

		/// <summary>
		/// Counters bumped by Refresh_Thumbnails when a reload is forced; their value carries no
		/// meaning beyond changing and raising a notification.
		/// </summary>
		private int _leftThumbnailReloadTrigger = 0;
		private int _rightThumbnailReloadTrigger = 0;
        public int LeftThumbnailReloadTrigger
        {
            get
            {
                return _leftThumbnailReloadTrigger;
            }
            set
            {
                if (_leftThumbnailReloadTrigger != value)
                {
                    _leftThumbnailReloadTrigger = value;
                    OnPropertyChanged("LeftThumbnailReloadTrigger");
                }
            }
        }
        public int RightThumbnailReloadTrigger
        {
            get
            {
                return _rightThumbnailReloadTrigger;
            }
            set
            {
                if (_rightThumbnailReloadTrigger != value)
                {
                    _rightThumbnailReloadTrigger = value;
                    OnPropertyChanged("RightThumbnailReloadTrigger");
                }
            }
        }

		/// <summary>
		/// Validity flags that InvalidateThumbnails clears together; no method in this class sets
		/// them to true.
		/// </summary>
		private bool _isLeftThumbnailValid = false;
		public bool IsLeftThumbnailValid
		{
			get
			{
				return _isLeftThumbnailValid;
			}
			set
			{
				if(_isLeftThumbnailValid != value)
				{
					_isLeftThumbnailValid = value;
					OnPropertyChanged("IsLeftThumbnailValid");
				}
			}
		}
		private bool _isRightThumbnailValid = false;
		public bool IsRightThumbnailValid
		{
			get
			{
				return _isRightThumbnailValid;
			}
			set
			{
				if(_isRightThumbnailValid != value)
				{
					_isRightThumbnailValid = value;
					OnPropertyChanged("IsRightThumbnailValid");
				}
			}
		}
		void InvalidateThumbnails()
		{
			IsLeftThumbnailValid = false;
			IsRightThumbnailValid = false;
		}


        /// <summary>
        /// Does nothing for clips without video. The mark range and source are refreshed before the
        /// triggers, so bindings reacting to the triggers already see the new values.
        /// </summary>
        void Refresh_Thumbnails(bool forceRefresh)
        {
            if (this.IsVideoVisible == true)
            {
                Refresh_ThumbnailMarkInOut();
                Refresh_ThumbnailSource();
                
                if (forceRefresh)
                {
                    // The increments notify even when the range and source are unchanged, which is
                    // the point of a forced refresh.
                    LeftThumbnailReloadTrigger++;
                    RightThumbnailReloadTrigger++;
                }
            }
        }
 
        void Refresh_ThumbnailSource()
        {
            // Clips without video keep their last source.
            if (this.IsVideoVisible == true)
            {
                ThumbnailSource = Get_ThumbnailSource();
            }
        }

        IImageSource _thumbnailSource = null;
        public IImageSource ThumbnailSource
        {
            get
            {
                return _thumbnailSource;
            }
            set
            {
                // The setter also records the value as the fallback that Get_ThumbnailSource
                // returns when there is no sequence.
                if (_thumbnailSource != value)
                {
                    _externImageSource = value;
                    _thumbnailSource = value;
                    OnPropertyChanged("ThumbnailSource");
                }
            }
        }

        #endregion

        #region Transitions

        void Refresh_TransitionSources()
        {
            Refresh_LeftTransitionSource();
            Refresh_RightTransitionSource();
        }

        /// <summary>
        /// Fade in transition object from the track, or null without a track.
        /// </summary>
        void Refresh_LeftTransitionSource()
        {
            using (var gbm = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Refresh_LeftTransitionSource"))
            {
                LeftTransitionSource = Track != null ? Track.GetFadeIn(ClipIndex) : null;
            }
        }


        ITransition _leftTransitionSource = null;
        public ITransition LeftTransitionSource
        {
            get
            {
                return _leftTransitionSource;
            }
            set
            {
                if (_leftTransitionSource != value)
                {
                    // Raises IsLeftTransitionAssigned too, since that getter is derived from this
                    // field.
                    _leftTransitionSource = value;
                    OnPropertyChanged("LeftTransitionSource");
                    OnPropertyChanged("IsLeftTransitionAssigned");
                }
            }
        }

        public bool IsLeftTransitionAssigned
        {
            get
            {
                return _leftTransitionSource != null;
            }
        }

        void Refresh_RightTransitionSource()
        {
            using (var gbm = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Refresh_RightTransitionSource"))
            {
                // Fade out transition object from the track, or null without a track.
                RightTransitionSource = Track != null ? Track.GetFadeOut(ClipIndex) : null;
            }
        }

        ITransition _rightTransitionSource = null;
        public ITransition RightTransitionSource
        {
            get
            {
                return _rightTransitionSource;
            }
            set
            {
                if (_rightTransitionSource != value)
                {
                    // Raises IsRightTransitionAssigned too, since that getter is derived from this
                    // field.
                    _rightTransitionSource = value;
                    OnPropertyChanged("RightTransitionSource");
                    OnPropertyChanged("IsRightTransitionAssigned");
                }
            }
        }

        public bool IsRightTransitionAssigned
        {
            get
            {
                return _rightTransitionSource != null;
            }
        }

        /// <summary>
        /// Set by the mouse enter and leave transition commands; it raises no change notification.
        /// </summary>
        public bool IsOverTransition
        {
            get;
            set;
        }

        ModelCommand _mouseEnterTransitionCommand;

        public ICommand MouseEnterTransitionCommand
        {
            get
            {
                return _mouseEnterTransitionCommand;
            }
        }

        void ExecuteMouseEnterTransition(object parameter)
        {
            IsOverTransition = true;
        }

        ModelCommand _mouseLeaveTransitionCommand;

        public ICommand MouseLeaveTransitionCommand
        {
            get
            {
                return _mouseLeaveTransitionCommand;
            }
        }

        
        void ExecuteMouseLeaveTransition(object parameter)
        {
            IsOverTransition = false;
        }

        /// <summary>
        /// Tooltip text saved when the mouse enters a transition's properties area and restored
        /// when it leaves.
        /// </summary>
        string temporaryToolTipHolder;

        ModelCommand _mouseEnterLeftTransitionPropsCommand;

        public ICommand MouseEnterLeftTransitionPropsCommand
        {
            get
            {
                return _mouseEnterLeftTransitionPropsCommand;
            }
        }

        /// <summary>
        /// Saves the current text, then shows the transition name, or "Fade" when no transition
        /// object is assigned.
        /// </summary>
        void ExecuteMouseEnterLeftTransitionProps(object parameter)
        {
            temporaryToolTipHolder = ToolTipInfo;
            ToolTipInfo = LeftTransitionSource != null ? LeftTransitionSource.Name : "Fade";    
        }

        ModelCommand _mouseEnterRightTransitionPropsCommand;

        public ICommand MouseEnterRightTransitionPropsCommand
        {
            get
            {
                return _mouseEnterRightTransitionPropsCommand;
            }
        }

        void ExecuteMouseEnterRightTransitionProps(object parameter)
        {
            temporaryToolTipHolder = ToolTipInfo;
            ToolTipInfo = RightTransitionSource != null ? RightTransitionSource.Name : "Fade";   
        }

        ModelCommand _mouseLeaveTransitionPropsCommand;

        public ICommand MouseLeaveTransitionPropsCommand
        {
            get
            {
                return _mouseLeaveTransitionPropsCommand;
            }
        }


        /// <summary>
        /// Restores whatever text was saved on entering, even if the edit state changed it in
        /// between.
        /// </summary>
        void ExecuteMouseLeaveTransitionProps(object parameter)
        {
            ToolTipInfo = temporaryToolTipHolder;
        }

        /// <summary>
        /// Maps a time within the clip to pixels against the overall duration including overlaps.
        /// Example: an overall 10 s and Width 200 put 2.5 s at 50 px.
        /// </summary>
        double GetXFromTime(double time)
        {
            double clipOverallDuration = (double)Track.GetDuration(ClipIndex) + Track.GetOverlapIn(ClipIndex) + Track.GetOverlapOut(ClipIndex);
            double x = (time) / clipOverallDuration * Width;
            return x;
        }

        /// <summary>
        /// The fade out length runs from the fade out point to the clip end and is scaled by Width
        /// over the duration plus the in-overlap, clamped at 0. Example: rec in 10, duration 8 and
        /// fade out at 16.5 give 1.5 s; with a 1 s in-overlap and Width 180 that is 1.5 * 180 / 9 =
        /// 30 px.
        /// </summary>
        double Get_RightTransitionWidth(out double duration)
        {
            if (TrackStructure == null || Track == null)
            {
                duration = 0;
                return 0;
            }
            double recFadeOut = Track.GetRecFadeOut(ClipIndex);
            double recIn = Track.GetRecIn(ClipIndex);
            double overlapIn = Track.GetOverlapIn(ClipIndex);
            double physDuration = Track.GetDuration(ClipIndex);

            duration = recIn + physDuration - recFadeOut;
            double x = duration * Width / (physDuration + overlapIn);
            return Math.Max(x, 0);
        }

        /// <summary>
        /// The width goes through its setter. The duration is compared as MTime and, on change,
        /// stored in the field with a notification, because the public setter issues an edit
        /// instead of storing.
        /// </summary>
        void Refresh_RightTransitionsProps()
        {
            using (var gbm = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Refresh_RightTransitionProps"))
            {
                double duration;
                RightTransitionWidth = Get_RightTransitionWidth(out duration);

                if ((MTime)duration != _rightTransitionDuration)
                {
                    _rightTransitionDuration = (MTime)duration;
                    OnPropertyChanged("RightTransitionDuration");
                }
            }
        }

        double _rightTransitionWidth = 0;
        public double RightTransitionWidth
        {
            get
            {
                return _rightTransitionWidth;
            }
            set
            {
                if (_rightTransitionWidth != value)
                {
                    _rightTransitionWidth = value;
                    OnPropertyChanged("RightTransitionWidth");
                }
            }
        }

        double _rightLackofMeatWidth = 0;
        public double RightLackofMeatWidth
        {
            get
            {
                return _rightLackofMeatWidth;
            }
            set
            {
                if (_rightLackofMeatWidth != value)
                {
                    _rightLackofMeatWidth = value;
                    OnPropertyChanged("RightLackofMeatWidth");
                }
            }
        }

        MTime _rightTransitionDuration = 0;
        /// <summary>
        /// Reading returns the last refreshed value. Writing never stores: it issues a fade edit
        /// when the value is assigned and different, and the stored value follows only when a later
        /// refresh reaches Refresh_RightTransitionsProps.
        /// </summary>
        public MTime RightTransitionDuration
        {
            get
            {
                return _rightTransitionDuration;
            }
            set
            {
                if (_rightTransitionDuration != value && value.IsAssigned == true)
                {
                    DoSetTransitionDuration(TransitionType.FadeOut, value);
                }
            }
        }

        /// <summary>
        /// The fade in length runs from the clip's record in point to its fade in point. Example:
        /// rec in 10, fade in at 11, duration 8, out-overlap 2 and Width 200 give 1 * 200 / 10 = 20
        /// px; negative lengths give 0.
        /// </summary>
        double Get_LeftTransitionWidth(out double duration)
        {
            if (TrackStructure == null || Track == null)
            {
                duration = 0;
                return 0;
            }
            double recFadeIn = Track.GetRecFadeIn(ClipIndex);
            double recIn = Track.GetRecIn(ClipIndex);
            double overlapOut = Track.GetOverlapOut(ClipIndex);
            double physDuration = Track.GetDuration(ClipIndex);
            duration = recFadeIn - recIn;
            double x = duration * Width / (physDuration + overlapOut);
            return Math.Max(x, 0);
        }

        /// <summary>
        /// Sorts freeze sections by the clip edge they touch, after clamping each to the clip's
        /// overall range in clip time. Sections clear of the clip are skipped, one starting at 0
        /// counts as left, one ending at the overall end counts as right, and later sections
        /// overwrite earlier ones on the same side.
        /// </summary>
        void GetFreezeSections(out MTime leftFreezeSectionDuration, out MTime rightFreezeSectionDuration)
        {
            leftFreezeSectionDuration = MTime.Zero;
            rightFreezeSectionDuration = MTime.Zero;
            var freezeSections = Track.GetFreezeSections(ClipIndex);
            if (freezeSections != null)
            {
                foreach (var freezeSection in freezeSections)
                {
                    // Overall duration including overlaps, used as the upper clamp in clip time.
                    var clipOverallDuration = Track.GetDuration(ClipIndex) + Track.GetOverlapIn(ClipIndex) + Track.GetOverlapOut(ClipIndex);
                    var freezeStartOnClip = Math.Max(SequenceHelper.TimelineTimeToClipTime(freezeSection.Start, Track, ClipIndex), 0);
                    var freezeEndOnClip = Math.Min(SequenceHelper.TimelineTimeToClipTime(freezeSection.End, Track, ClipIndex), clipOverallDuration);
                    if (freezeStartOnClip >= clipOverallDuration || freezeEndOnClip <= MTime.Zero)
                    {
                        // freeze is out of clip region
                        continue;
                    }

                    // Example: an overall 10 s and a freeze mapped to -1..3 clamp to 0..3, giving
                    // a left section of 3 s. A section covering the whole clip also lands here, on
                    // the left.
                    if (freezeStartOnClip == MTime.Zero && freezeEndOnClip <= clipOverallDuration)
                    {
                        // freeze included or intersected with left transition region
                        leftFreezeSectionDuration = freezeEndOnClip - freezeStartOnClip;
                    }
                    else if (freezeStartOnClip >= MTime.Zero && freezeEndOnClip == clipOverallDuration)
                    {
                        // freeze included or intersected with right transition region
                        rightFreezeSectionDuration = freezeEndOnClip - freezeStartOnClip;
                    }
                }
            }
        }

        /// <summary>
        /// Turns both freeze lengths into pixel widths through GetXFromTime, each capped at Width.
        /// </summary>
        void Refresh_LackOfMeatProperties()
        {
            if (TrackStructure != null && Track != null)
            {
                MTime leftFreezeSectionDuration, rightFreezeSectionDuration;
                GetFreezeSections(out leftFreezeSectionDuration, out rightFreezeSectionDuration);

                LeftLackofMeatWidth = Math.Min(GetXFromTime(leftFreezeSectionDuration), Width);
                RightLackofMeatWidth = Math.Min(GetXFromTime(rightFreezeSectionDuration), Width);
            }
        }

        /// <summary>
        /// Same pattern as the right side: the width goes through its setter and the duration is
        /// stored directly with a notification.
        /// </summary>
        void Refresh_LeftTransitionProps()
        {
            using (var gbm = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Refresh_LeftTransitionProps"))
            {
                double duration;
                LeftTransitionWidth = Get_LeftTransitionWidth(out duration);
                if (_leftTransitionDuration != duration)
                {
                    _leftTransitionDuration = (MTime)duration;
					OnPropertyChanged("LeftTransitionDuration");
                }
            }
        }

        double _leftTransitionWidth = 0;
        public double LeftTransitionWidth
        {
            get
            {
                return _leftTransitionWidth;
            }
            set
            {
                if (_leftTransitionWidth != value)
                {
                    _leftTransitionWidth = value;
                    OnPropertyChanged("LeftTransitionWidth");
                }
            }
        }

        double _leftLackofMeatWidth = 0;
        public double LeftLackofMeatWidth
        {
            get
            {
                return _leftLackofMeatWidth;
            }
            set
            {
                if (_leftLackofMeatWidth != value)
                {
                    _leftLackofMeatWidth = value;
                    OnPropertyChanged("LeftLackofMeatWidth");
                }
            }
        }


        /// <summary>
        /// Insets the inner grid by the overlaps in pixels. Example: 1 s overlaps on each side of
        /// an 8 s clip with Width 200 give a 10 s total and margins of 20 px left and right.
        /// </summary>
        void Refresh_InnerGridMargin()
        {
            if (Track != null)
            {
                double overlapIn = Track.GetOverlapIn(ClipIndex);
                double overlapOut = Track.GetOverlapOut(ClipIndex);
                double physDuration = Track.GetDuration(ClipIndex) + overlapOut + overlapIn;
                InnerGridMargin = new System.Windows.Thickness(overlapIn * Width / physDuration, 0, overlapOut * Width / physDuration, 0);
            }
        }

        Thickness _innerGridMargin = new Thickness(0);
        public Thickness InnerGridMargin
        {
            get
            {
                return _innerGridMargin;
            }
            set
            {
                if (value != _innerGridMargin)
                {
                    _innerGridMargin = value;
                    OnPropertyChanged("InnerGridMargin");
                }
            }
        }

        /// <summary>
        /// Turns a requested fade length into a shift of the current fade point and sends it as a
        /// clipAdjustFade edit. Example: a fade in at 11 with rec in 10 is 1 s long, so asking for
        /// 2 s shifts by +1. A fade out at 16.5 on a clip ending at 18 is 1.5 s, so asking for 2 s
        /// shifts by -0.5, moving the point earlier.
        /// </summary>
        void DoSetTransitionDuration(TransitionType transitionType, MTime duration)
        {
            MTime recFade = transitionType == TransitionType.FadeIn ? Track.GetRecFadeIn(ClipIndex) : Track.GetRecFadeOut(ClipIndex);
            MTime oldDuration = transitionType == TransitionType.FadeIn ? recFade - Track.GetRecIn(ClipIndex) : Track.GetRecIn(ClipIndex) + Track.GetDuration(ClipIndex) - recFade;
            MTime shift = transitionType == TransitionType.FadeIn ? duration - oldDuration : oldDuration - duration;

            SequenceModel.DoEditAction(EditActions.clipAdjustFade
                                            , EditActionType.doIt
                    , new EditActionParameterClipAdjust((double)shift, (double)recFade, TrackIndex, false));
        }

        MTime _leftTransitionDuration = 0;
        /// <summary>
        /// Same write-through behaviour as RightTransitionDuration, for the fade in side; the
        /// stored value is refreshed by Refresh_LeftTransitionProps.
        /// </summary>
        public MTime LeftTransitionDuration
        {
            get
            {
                return _leftTransitionDuration;
            }
            set
            {
                if (_leftTransitionDuration != value && value.IsAssigned == true)
                {
                    DoSetTransitionDuration(TransitionType.FadeIn, value);
                }
            }
        }

        #endregion

        #region TrimPoints, backgrounds of transitions
		/// <summary>
		/// Converts seconds to a time string for the tooltip duration, with the sequence frame rate
		/// passed as the parameter.
		/// </summary>
		private ValueConverterSecondsToTime s_t_conv = new ValueConverterSecondsToTime();
        #endregion

        #region WaveForm visual settings
        /// <summary>
        /// Works on the waveform element named wave, and only while audio is visible; the using
        /// block disposes its helper on the early return too.
        /// </summary>
        void Refresh_WaveFormControl()
        {
            using (var gbm = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Refresh_WaveFormControl"))
            {
                if (!IsAudioVisible)
                {
                    return;
                }

                wave.DisableLayout = false;
                // recalculates once
                wave.DisableLayout = true;
            }
        }

        /// <summary>
        /// Fits the waveform to the part of the clip inside the parent's visible time window. It
        /// sets the start time within the media, the visible span, the pixel width and the margins.
        /// When the clip in point is minus infinity, the media start is taken as 0.
        /// </summary>
        void Refresh_WaveFormProperties()
        {
            using (var gbm = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Refresh_WaveFormProperties"))
            {
                if (Track == null)
                {
                    return;
                }

                if (!IsAudioVisible)
                {
                    return;
                }

                double recIn = Track.GetRecIn(ClipIndex);
                double markIn = Track.GetMarkIn(ClipIndex);
                double physDuration = Track.GetDuration(ClipIndex);

				double recOut = Track.GetRecIn(ClipIndex) + physDuration;

                MTime clipIn = Track.GetClipIn(ClipIndex);
                if (clipIn.IsMInfinity)
                {
                    markIn = 0;
                }

                // Both overlaps in pixels are taken off the control width to give the raw width
                // available to the waveform.
                double overlapInX = GetXFromTime(Track.GetOverlapIn(ClipIndex));
				double overlapOutX = GetXFromTime(Track.GetOverlapOut(ClipIndex));

                double visibleLeftBorder = 0;
                double controlRawWidth = this.Width - overlapInX - overlapOutX;

                // Example: rec in 10, mark in 2, duration 8 and a view from 12 to 16. The clip
                // starts 2 s before the view, so the waveform starts at media time 4 and is
                // indented by the pixels for 2 s.
                if (this.ParentVisibleStartTime > recIn)
                {
                    double diff = (this.ParentVisibleStartTime - recIn);
                    WaveFormVisibleStartTime = markIn + diff;

                    visibleLeftBorder = GetXFromTime(diff);
                    
                }
                else
                {
                    WaveFormVisibleStartTime = markIn;
                }

                double visibleRightBorderX = ParentVisibleStartTime + ParentVisibleTimespan;
                double visibleRightBorder = 0;
                // Continuing the example, the clip ends at 18, 2 s past the view, so the span is 8
                // - 2 - 4 + 2 = 4 s, exactly the visible 12 to 16.
                if (recOut > visibleRightBorderX)
                {
                    double diff = recOut - visibleRightBorderX;
                    visibleRightBorder = GetXFromTime(diff);
					
                    // The pixel width is what remains after the overlaps and both clipped borders,
                    // never below 0.
                    WaveFormControlWidth = Math.Max(0, controlRawWidth
                                                        - visibleLeftBorder - visibleRightBorder);
                    WaveFormVisibleTimespan = physDuration - diff - WaveFormVisibleStartTime + markIn;
                    
                }
                else
                {
					
                    // With the clip ending inside the view the right border stays 0 and the span
                    // runs to the clip end.
                    WaveFormControlWidth = Math.Max(0, controlRawWidth 
                                                        - visibleLeftBorder - visibleRightBorder);
					
                    WaveFormVisibleTimespan = physDuration - WaveFormVisibleStartTime + markIn;

                }
                if (WaveFormControlMargin.Left != visibleLeftBorder || WaveFormControlMargin.Right != visibleRightBorder)
                {
                    WaveFormControlMargin = new Thickness(visibleLeftBorder, 0, visibleRightBorder, 0);
                }
            }
        }

        Thickness _waveFormMargin = new Thickness(0);
        public Thickness WaveFormControlMargin
        {
            get
            {
                return _waveFormMargin;
            }
            set
            {
                if (_waveFormMargin != value)
                {
                    _waveFormMargin = value;
                    OnPropertyChanged("WaveFormControlMargin");
                }
            }
        }

        double _waveControlWidth = 0;
        public double WaveFormControlWidth
        {
            get
            {
                return _waveControlWidth;
            }
            set
            {
                if (_waveControlWidth != value)
                {
                    _waveControlWidth = value;
                    OnPropertyChanged("WaveFormControlWidth");
                }
            }
        }

        double _waveFormVisibleStartTime = 0;
        public double WaveFormVisibleStartTime
        {
            get
            {
                return _waveFormVisibleStartTime;
            }
            set
            {
                if (_waveFormVisibleStartTime != value)
                {
                    _waveFormVisibleStartTime = value;
                    OnPropertyChanged("WaveFormVisibleStartTime");
                }
            }
        }

        double _waveFormVisibleTimespan = 0;
        public double WaveFormVisibleTimespan
        {
            get
            {
                return _waveFormVisibleTimespan;
            }
            set
            {
                if (_waveFormVisibleTimespan != value)
                {
                    _waveFormVisibleTimespan = value;
                    OnPropertyChanged("WaveFormVisibleTimespan");
                }
            }
        }

        #endregion
  
        #endregion

#region IBasicClipInternalAreaInfo
        IBaseClip _baseClip = null;
        /// <summary>
        /// Set only in OnClipIndexChanged, from Track.GetClip for the new index.
        /// </summary>
        public IBaseClip BaseClip
        {
            get
            {
                return _baseClip;
            }
        }

        /// <summary>
        /// Dereferences BaseClip, so a clip must be cached before this is read.
        /// </summary>
        public ObjectType BaseClipType
        {
            get
            {
                return this.BaseClip.ObjectType;
            }
        }

        string _clipType;
        public string ClipType
        {
            get
            {
                return _clipType;
            }
            set
            {
                if (_clipType != value)
                {
                    _clipType = value;
                    OnPropertyChanged("ClipType");
                }
            }
        }

        /// <summary>
        /// Maps the object type to a fixed label. Video and AV clips share "Video", and any other
        /// type, DVD included, gives null; BaseClip must be set.
        /// </summary>
        public void RefreshClipType()
        {
            ObjectType objectType = this.BaseClip.ObjectType;
            switch (objectType)
            {
                case ObjectType.Audio_Clip:
                    this.ClipType = "Audio";
                    break;
                case ObjectType.Montage:
                    this.ClipType = "Montage";
                    break;
                case ObjectType.Sequence:
                    this.ClipType = "Sequence";
                    break;
                case ObjectType.Soundstage:
                    this.ClipType = "Soundstage";
                    break;
                case ObjectType.Still:
                    this.ClipType = "Still";
                    break;
                case ObjectType.Title:
                    this.ClipType = "Title";
                    break;
                case ObjectType.Video_Clip:
                case ObjectType.AV_Clip:
                    this.ClipType = "Video";
                    break;
                default:
                    this.ClipType = null;
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Recaches the clip whenever a track is present, even for the same index. ClipIndex is
        /// announced only when the index really differs, and nothing happens without a track.
        /// </summary>
        protected override void OnClipIndexChanged(uint oldClipIndex, uint newClipIndex)
        {
            if (Track != null)
            {
                _baseClip = Track.GetClip(newClipIndex);
                if (oldClipIndex != newClipIndex)
                {
                    OnPropertyChanged("ClipIndex");
                }
            }
        }

		/// <summary>
		/// Null when no clip is cached.
		/// </summary>
		ID ClipObjectID
		{
			get
			{
				if (BaseClip != null)
				{
					return BaseClip.ObjectId;
				}
				return null;
			}
		}

		/// <summary>
		/// Has a side effect: it stores the new ID in ObjectId, so a second call in the same
		/// refresh returns false. Refresh calls it once before choosing a path.
		/// </summary>
		bool IsIDChanged()
		{
			ID newID = ClipObjectID;
			if (newID != ObjectId)
			{
				ObjectId = newID;
				return true;
			}

			return false;
		}

        bool _isOverlapingRight = false;

        public bool IsOverlapingRight
        {
            get
            {
                return _isOverlapingRight;
            }
            set
            {
                if (_isOverlapingRight != value)
                {
                    _isOverlapingRight = value;
                    OnPropertyChanged("IsOverlapingRight");
                }
            }
        }

        bool _isOverlapingLeft = false;

        public bool IsOverlapingLeft
        {
            get
            {
                return _isOverlapingLeft;
            }
            set
            {
                if (value != _isOverlapingLeft)
                {
                    _isOverlapingLeft = value;
                    OnPropertyChanged("IsOverlapingLeft");
                }
            }
        }

        /// <summary>
        /// A positive overlap on either side sets the matching flag; without a track both keep
        /// their last values.
        /// </summary>
        void Refresh_IsOverlapping()
        {
            if (Track == null)
            {
                return;
            }

            IsOverlapingLeft = Track.GetOverlapIn(ClipIndex) > 0.0;
            IsOverlapingRight = Track.GetOverlapOut(ClipIndex) > 0.0;
        }


        #region RefreshMethods

        /// <summary>
        /// Pixel geometry that depends on Width: transition widths, freeze widths and the inner
        /// grid margin.
        /// </summary>
        void Refresh_TrimPositions()
        {
            using (var gbm = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Refresh_TrimPositions"))
            {
                Refresh_LeftTransitionProps();
                Refresh_RightTransitionsProps();
                Refresh_LackOfMeatProperties();
                Refresh_InnerGridMargin();
            }
        }

        // Don't call it on timeline zoom
        void Refresh_Sources()
        {
            // Source-level data: visibility, name, marker positions, type label, background brush
            // and transition objects.
            using (var gbm = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Refresh_Sources"))
            {
                Refresh_IsAudioVisible();
                Refresh_IsVideoVisible();
                Refresh_DisplayName();
                Refresh_MarkersPositions();
                RefreshClipType();

                Refresh_ClipTypeBackground();
                Refresh_TransitionSources();
            }
        }
        
        /// <summary>
        /// Per-clip state read from the track. The volume and pan key frame refreshes read
        /// IsAudioVisible before it is recomputed at the end of this list.
        /// </summary>
        void Refresh_ClipProperties()
        {
            ResDebug.wPrintf(RD.User, RD.Controls, "BasicClipControl::Refresh_ClipProperties\n");
            using (var gbm = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Refresh_ClipProperties"))
            {
                Refresh_IsSelected();
                Refresh_ClipDuration();
                Refresh_RecIn();
                Refresh_MarkInOut();
                Refresh_FadeInSelected();
                Refresh_FadeOutSelected();
                Refresh_IsEffectAssigned();
                Refresh_IsCorrectionsAssigned();
                Refresh_IsSpeedAssigned();
                Refresh_IsTrimHighlighted();
                Refresh_IsOverlapping();

                Refresh_VolumeKeyFrames();
                Refresh_PanKeyFrames();
                Refresh_IsAudioVisible();
                Refresh_IsVideoVisible();

            }
        }

        #region Refresh implementation

        /// <summary>
        /// Picks a refresh path from the change kind and whether the clip ID moved. TrackStructure
        /// must be set, and for an inactive track the method returns before IsIDChanged, so
        /// ObjectId is left as it was.
        /// </summary>
        public override void Refresh(IList<Braveren.TaltaNia.ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
        {
            ResDebug.wPrintf(RD.User, RD.Controls, "BasicClipControl::Refresh viewChangeState=" + viewChangeState.ToString() + "\n");
            if (TrackStructure.IsActive == false)
            {
                return;
            }

            using (GBMess gbm = new GBMess(DebugUser.Perf.Misc.OpenEditor, "BasicClipControl.Refresh"))
            {
                bool zoomOrSize = false;
                bool volatileProps = false;
                // Size, property and waveform scale or scroll changes count as zoom or size;
                // selection, trim and waveform retrieval changes count as volatile.
                switch (viewChangeState)
                {
                    case ViewChangeStates.changeViewSize:
                    case ViewChangeStates.changeProperty:
                    case ViewChangeStates.WFDataScaled:
                    case ViewChangeStates.WFDataScrolled:
                        zoomOrSize = true;
                        break;

                    case ViewChangeStates.ClipsSelectionChanged:
                    case ViewChangeStates.TrimAreaChanged:
                    case ViewChangeStates.TrimPositionsChanged:
                    case ViewChangeStates.TrimTypeChanged:
                    case ViewChangeStates.WFDataRetrieved:
                        volatileProps = true;
                        break;
                }


                // Called exactly once here because it updates ObjectId as it checks.
                bool clipIdChanged = IsIDChanged();


                // change of refresh behavior (for optimization reasons)
                if (viewChangeState == ViewChangeStates.ComplexChanged || viewChangeState == ViewChangeStates.WFDataRetrieved)
                {
                    // Complex changes and retrieved waveform data rerun every group.
                    // WFDataRetrieved is also in the volatile set but is caught here first.
                    Refresh_TrimPositions();
                    Refresh_TransitionSources();
                    Refresh_Sources();

                    Refresh_ClipProperties();
                    Refresh_Thumbnails(true);
                    Refresh_WaveData();
                    Refresh_WaveFormProperties();
                    Refresh_WaveFormControl();
                }
                else if (volatileProps == false)
                {
                    // Neither volatile nor zoom or size, and the same clip: a light path for the
                    // current view, with the waveform control relaid only for changeVisible.
                    if (clipIdChanged == false && zoomOrSize == false)
                    {
                        Refresh_WaveFormProperties();

                        if (viewChangeState == ViewChangeStates.changeVisible)
                        {
                            Refresh_WaveFormControl();
                        }

                        Refresh_TrimPositions();
                        Refresh_Thumbnails(bForceRefresh);
						
                        Refresh_MarkersPositions();
                    }
                    else if (clipIdChanged == true)
                    {
                        // The whole file changed, refresh everything possible
                        Refresh_Sources();
                        Refresh_ClipProperties();
                        
                        // With a forced refresh, the thumbnails are marked invalid before they are
                        // reloaded.
                        if (bForceRefresh)
                        {
							InvalidateThumbnails();
						}                        
                        
                        Refresh_Thumbnails(bForceRefresh);
                        Refresh_WaveData();
                        Refresh_WaveFormProperties();
                        Refresh_WaveFormControl();

                        Refresh_TrimPositions();						
                    }
                    else if (viewChangeState == ViewChangeStates.WFDataScrolled)
                    {
                        // Only the scroll occured, refresh only needed
                        Refresh_IsAudioVisible();
                        // A scroll with the same clip recalculates audio visibility, the waveform
                        // window and pixel geometry, along with trim highlight, selection and
                        // markers.
                        Refresh_WaveFormProperties();
                        Refresh_WaveFormControl();

                        Refresh_TrimPositions();
                        Refresh_IsTrimHighlighted();
                        Refresh_IsSelected();
                        Refresh_MarkersPositions();
                    }
                    else if (viewChangeState == ViewChangeStates.changeViewSize)
                    {
                        // A size change with the same clip runs the same set. changeProperty and
                        // WFDataScaled with the same clip match none of these branches and refresh
                        // nothing.
                        Refresh_IsAudioVisible();
                        Refresh_WaveFormProperties();
                        Refresh_WaveFormControl();

                        Refresh_TrimPositions();
                        Refresh_IsTrimHighlighted();
                        Refresh_IsSelected();
                        Refresh_MarkersPositions();
                    }
                }
                else
                {
                    // check the file change
                    if (RefreshDetection.IsClipModified(changeInfos, this.ClipObjectID))
                    {
                        // Clip content changed in the model: properties, sources, wave data and
                        // thumbnails are refreshed.
                        Refresh_ClipProperties();
                        Refresh_Sources();
                        Refresh_WaveData();
                        Refresh_Thumbnails(bForceRefresh);
                    }
                    
                    // A new clip or a change on this track refreshes the rest. A new clip needs
                    // all sources; otherwise only the transitions are read again.
                    if (clipIdChanged || RefreshDetection.IsTrackInChangedInfos(Sequence, changeInfos, TrackStructure.TrackIndex, false))
                    {
                        if (clipIdChanged)
                        {
                            Refresh_Sources();
                        }
                        else
                        {
                            Refresh_TransitionSources();
                        }
                        if (bForceRefresh)
                        {
                            InvalidateThumbnails();
                        }
                        Refresh_Thumbnails(true);
                        Refresh_WaveData();
                        Refresh_WaveFormProperties();
                        Refresh_WaveFormControl();
                        Refresh_ClipProperties();

                        Refresh_TrimPositions();
						Refresh_MarkersPositions();
						
                    }

                }
            }

        }
        #endregion


#region ViewProperties

        /// <summary>
        /// Reads the type through Track.GetClip for the current index rather than the cached
        /// BaseClip; without a track the video brush is used.
        /// </summary>
        void Refresh_ClipTypeBackground()
        {
            ClipTypeBackgroundBrush = (Track != null) ? GetClipTypeBackgroundBrush(Track.GetClip(ClipIndex).ObjectType) : _clipTypeVideoBrush;
        }


        /// <summary>
        /// DVD objects get the menu brush; NGObject and every unlisted type get the video brush.
        /// </summary>
        Brush GetClipTypeBackgroundBrush(ObjectType objectType)
        {
            switch (objectType)
            {
                case ObjectType.Audio_Clip:
                    return _clipTypeAudioBrush;
                case ObjectType.Sequence:
                    return _clipSequenceBrush;
                case ObjectType.Montage:
                    return _clipMontageBrush;
                case ObjectType.Soundstage:
                    return _clipScorefitterBrush;
                case ObjectType.Title:
                    return _clipMotienTitleBrush;
                case ObjectType.Still:
                    return _clipStillBrush;
                case ObjectType.DVD:
                    return _clipMenuBrush;
                case ObjectType.NGObject:
                default:
                    return _clipTypeVideoBrush;
            }
        }

        Brush _clipTypeBackgroundBrush;
        public Brush ClipTypeBackgroundBrush
        {
            get
            {
                return _clipTypeBackgroundBrush;
            }
            private set
            {
                if(_clipTypeBackgroundBrush != value)
                {
                    _clipTypeBackgroundBrush = value;
                    OnPropertyChanged("ClipTypeBackgroundBrush");
                }
            }
        }

        /// <summary>
        /// Active gradient while the clip is ripple trimmed, inactive otherwise.
        /// </summary>
        public Brush ClipGradientBackGroundBrush
        {
            get
            {
                if (IsTrimHighlighted == true)
                {
                    return _clipGradientActiveBrush;
                }
                else
                {
                    return _clipGradientInactiveBrush;
                }
            }
        }

        /// <summary>
        /// Selection takes priority over trim highlighting; otherwise the stroke follows the trim
        /// highlight.
        /// </summary>
        public Brush ClipStrokeBrush
        {
            get
            {
                if (IsSelected == true)
                {
                    return ClipSelectionBrush;
                }
                else
                {
                    if (IsTrimHighlighted == true)
                    {
                        return _clipStrokeActiveBrush;
                    }
                    else
                    {
                        return _clipStrokeInactiveBrush;
                    }
                }

            }
        }


        /// <summary>
        /// Full control detail only for clips in ripple trim; the width argument is not used.
        /// </summary>
        public override ViewDetail GetViewDetailOverride(double w, uint clipIndex, ITrack track)
        {
            if (track.IsRippleTrim(clipIndex) == false)
            {
                return ViewDetail.none;
            }
            else
            {
                return ViewDetail.fullcontrol;
            }
        }
        
        // others
        public override void RenderSimple(DrawingContext dc, Rect rect, ITrack track, uint clipIndex, bool isSelected)
        {
            // Lightweight drawing without the control: a type background, the inactive gradient
            // and a 1 px stroke. Heights of 2 px or less draw nothing.
            if (rect.Height <= 2)
            {
                return;
            }

            // An unselected clip is drawn 1 px taller at top and bottom, so a 20 px rect at y 10
            // becomes 22 px at y 9; a selected clip keeps its bounds.
            double y = isSelected ? rect.Y : rect.Y - 1;
            double h = isSelected ? rect.Height : rect.Height + 2;

			Rect r = new Rect(rect.X, y, Math.Max(1, rect.Width), h);
            // The guideline set snaps the rectangle's edges to device pixels so the 1 px stroke
            // stays sharp; Pop removes it after drawing.
            dc.PushGuidelineSet(new GuidelineSet(new double[] { r.X, r.X + r.Width }, new double[] { r.Y, r.Y + r.Height }));
            dc.DrawRectangle(GetClipTypeBackgroundBrush(track.GetClip(clipIndex).ObjectType), null, r);
            dc.DrawRectangle(_clipGradientInactiveBrush, new Pen(isSelected ? ClipSelectionBrush : _clipStrokeInactiveBrush, 1), r);
            dc.Pop();

        }
        
        // others
        public override void RenderBlock(DrawingContext dc, Rect rect, ObjectType blockType, bool isSelected)
        {
            // Draws a whole block as one rectangle in the selected or non-selected block brush, at
            // least 1 px wide, and skips heights of 2 px or less.
            if (rect.Height <= 2)
            {
                return;
            }

			Rect r = new Rect(rect.X, rect.Y, Math.Max(1, rect.Width), rect.Height);
            dc.PushGuidelineSet(new GuidelineSet(new double[] { r.X, r.X + r.Width }, new double[] { r.Y, r.Y + r.Height }));
            dc.DrawRectangle(isSelected ? _blockSelectedBrush : _blockNonSelectedBrush, null, r);
            dc.Pop();
        }


        // Zoom
        public override void RenderFull(DrawingContext dc, Rect rect, uint clipIndex)
        {
        }

        #endregion

        #endregion

        #region FadeInOutHandling
        
        // visuals - bring apart
// audio
        public ViewKeyFrameList VolumeKeyFrameList
        {
            get
            {
                return _volumeKeyFrameList;
            }
            set
            {
                // Handlers move from the old list to the new one, so only the current list can
                // send edits or ask for fader key types.
                if (_volumeKeyFrameList != value)
                {
                    if (_volumeKeyFrameList != null)
                    {
                        _volumeKeyFrameList.KeyFrameActionEvent -= OnVolumeKeyFrameListAction;
                        _volumeKeyFrameList.AskForFaderKeyTypeCallback -= OnAskForFaderKeyCallback;
                    }

                    _volumeKeyFrameList = value;

                    if (_volumeKeyFrameList != null)
                    {
                        _volumeKeyFrameList.KeyFrameActionEvent += OnVolumeKeyFrameListAction;
                        _volumeKeyFrameList.AskForFaderKeyTypeCallback += OnAskForFaderKeyCallback;
                    }

                    OnPropertyChanged("VolumeKeyFrameList");
                }
            }
        }
        
        /// <summary>
        /// Forwards a key frame edit from the view to the sequence model, tagged with this track
        /// and clip.
        /// </summary>
        void OnVolumeKeyFrameListAction(ViewKeyFrameListAction action, MTime position, MTime shift, double value, EditActionType actionType)
        {
            SequenceModel.DoEditAction(EditActions.volumeKeyFrame
                , actionType
                , new EditActionParameterVolumeKeyFrame(action, position, shift, value, TrackStructure.TrackIndex, ClipIndex, 0.0)
                );
        }

        /// <summary>
        /// Rebuilds the list from the track's fader keys, with the reset value taken from the level
        /// at the clip's record in point, or 1.0 without keys. The list is cleared while audio is
        /// hidden.
        /// </summary>
        void Refresh_VolumeKeyFrames()
        {
            if (Track == null || IsAudioVisible == false)
            {
                VolumeKeyFrameList = null;
                return;
            }

            IFaderKeyFrameList faderKeys = Track.GetFaderKeys(ClipIndex);
            ViewKeyFrameList keylist = new ViewKeyFrameList();
            keylist.ResetValue = 1.0;

            if (faderKeys != null)
            {
                keylist.ResetValue = faderKeys.GetValue(Track.GetRecIn(ClipIndex));

                foreach (IKeyFrame k in faderKeys)
                {
                    MTime position = k.Position;
                    double value = faderKeys.GetValue(position);
                    string property = k.Property;

                    ViewKeyFrame kf = new ViewKeyFrame(position, value, property);
                    keylist.Add(kf);
                }
            }

            // Replaced only when not equal to the current list, which avoids a rebind and a
            // re-subscription on every refresh.
            if(!keylist.Equals(VolumeKeyFrameList))
            {
                VolumeKeyFrameList = keylist;
            }
        }

        /// <summary>
        /// Maps the track's fader key type at the position to a view action and defaults to Level.
        /// The position is passed by reference, so any change GetType makes to it returns to the
        /// caller.
        /// </summary>
        ViewKeyFrameListAction OnAskForFaderKeyCallback(ref MTime position, MTime snap)
        {
            if (Track == null)
            {
                return ViewKeyFrameListAction.Level;
            }
            IFaderKeyFrameList faderKeys = Track.GetFaderKeys(ClipIndex);
            if (faderKeys != null)
            {
                switch (faderKeys.GetType(ref position, snap))
                {
                    case FaderKeyType.Ramp:
                        return ViewKeyFrameListAction.Ramp;
                    case FaderKeyType.Level:
                        return ViewKeyFrameListAction.Level;
                    default:
                        break;
                }
            }

            return ViewKeyFrameListAction.Level;
        }

// panning part
        ViewKeyFrameList _panKeyFrameList = null;

        /// <summary>
        /// Same pattern as the volume list with a reset value of 0.5. Only the first of the four
        /// panner values is kept, and it is inverted: 0.2 shows as 0.8.
        /// </summary>
        void Refresh_PanKeyFrames()
        {
            if (Track == null || IsAudioVisible == false)
            {
                PanKeyFrameList = null;
                return;
            }

            IPannerKeyFrameList pannerKeys = Track.GetPannerKeys(ClipIndex);
            ViewKeyFrameList keylist = new ViewKeyFrameList();
            keylist.ResetValue = 0.5;

            if (pannerKeys != null)
            {
                foreach (IKeyFrame k in pannerKeys)
                {
                    MTime position = k.Position;
                    double v1 = 0, v2 = 0, v3 = 0, v4 = 0;
                    pannerKeys.GetValues(position, ref v1, ref v2, ref v3, ref v4);
                    ViewKeyFrame kf = new ViewKeyFrame(position, 1-v1, "");
                    keylist.Add(kf);
                }
            }

            if (!keylist.Equals(PanKeyFrameList))
            {
                PanKeyFrameList = keylist;
            }
        }

        /// <summary>
        /// Unlike the volume list, no event handlers are attached when it is replaced.
        /// </summary>
        public ViewKeyFrameList PanKeyFrameList
        {
            get
            {
                return _panKeyFrameList;
            }
            set
            {
                if (_panKeyFrameList != value)
                {
                    _panKeyFrameList = value;

                    OnPropertyChanged("PanKeyFrameList");
                }
            }
        }



        #endregion

        #region TransitionMouseEventHandling

        public bool IsLeftTransitionEditMode
        {
            get
            {
                return _isLeftTransitionEditMode;
            }
            set
            {
                if (_isLeftTransitionEditMode != value)
                {
                    _isLeftTransitionEditMode = value;
                    OnPropertyChanged("IsLeftTransitionEditMode");
                }
            }
        }
        bool _isLeftTransitionEditMode = false;

        public bool IsRightTransitionEditMode
        {
            get
            {
                return _isRightTransitionEditMode;
            }
            set
            {
                if (_isRightTransitionEditMode != value)
                {
                    _isRightTransitionEditMode = value;
                    OnPropertyChanged("IsRightTransitionEditMode");
                }
            }
        }
        bool _isRightTransitionEditMode = false;

        /// <summary>
        /// Set by Refresh_MouseIsOverTransition and cleared after a transition edit.
        /// </summary>
        public bool IsOverLeftTransitionArea
        {
            get
            {
                return _isOverLeftTransitionArea;
            }
            set
            {
                if (_isOverLeftTransitionArea != value)
                {
                    _isOverLeftTransitionArea = value;
                    OnPropertyChanged("IsOverLeftTransitionArea");
                }
            }
        }
        bool _isOverLeftTransitionArea = false;

        public bool IsOverRightTransitionArea
        {
            get
            {
                return _isOverRightTransitionArea;
            }
            set
            {
                if (_isOverRightTransitionArea != value)
                {
                    _isOverRightTransitionArea = value;
                    OnPropertyChanged("IsOverRightTransitionArea");
                }
            }
        }
        bool _isOverRightTransitionArea = false;

        /// <summary>
        /// Hot zones for the transitions cover the full height except a 5 px strip at the bottom,
        /// and reach 10 px beyond each transition width. Example: ActualWidth 200 and
        /// RightTransitionWidth 20 make x 170 to 200 the right zone.
        /// </summary>
        void Refresh_MouseIsOverTransition(double mouseX, double mouseY)
        {
            bool inTransitionHeightArea = (mouseY >= 0 && mouseY <= (ActualHeight - 5));
            IsOverLeftTransitionArea = inTransitionHeightArea && mouseX >= 0 && mouseX <= (LeftTransitionWidth + 10); 
            IsOverRightTransitionArea = inTransitionHeightArea && mouseX >= (ActualWidth - RightTransitionWidth - 10) && mouseX <= ActualWidth; 
        }

        /// <summary>
        /// Updates the hot zones while something is dragged over the clip.
        /// </summary>
        protected override void OnDragOver(DragEventArgs e)
        {
            Refresh_MouseIsOverTransition(e.GetPosition(this).X, e.GetPosition(this).Y);
            base.OnDragOver(e);
        }

        /// <summary>
        /// Reads the pointer position through MouseUtil and recomputes the zones, which clears them
        /// once the pointer is outside the control's bounds.
        /// </summary>
        protected override void OnDragLeave(DragEventArgs e)
        {
            Point pos = MouseUtil.GetPosition(this);
            Refresh_MouseIsOverTransition(pos.X, pos.Y);
            base.OnDragLeave(e);
        }

        /// <summary>
        /// The clip info text is built first; OnEditStateChanged may then replace it for the
        /// current edit state, and the subscription keeps it current while the mouse stays.
        /// </summary>
        protected override void OnMouseEnter(MouseEventArgs e)
        {
            _wasMouseEnter = true;
            UpdateToolTipInfo();


            _timelineControl = VisualTree.FindAssignableParent<BasicTimelineControl>(this);

            OnEditStateChanged();
            if (_timelineControl != null)
            {
                _timelineControl.StateMachine.EditStateChangeEvent += OnEditStateChanged;
            }

            base.OnMouseEnter(e);

            // A pending timeout is ended first. ShowDuration is then set to 0 while the mouse is
            // inside, and closing is left to the timer that OnMouseMove starts.
            if (IntToolTip != null)
            {
                if (_toolTipTimer.IsEnabled == true)
                {
                    OnToolTipTimerTick(_toolTipTimer, new EventArgs());
                }

                ToolTipService.SetShowDuration(this, 0);
            }
        }

        /// <summary>
        /// Clearing _wasMouseEnter before calling OnMouseMove makes that call only refresh the hot
        /// zones without reopening the tooltip; the edit-state subscription is then dropped.
        /// </summary>
        protected override void OnMouseLeave(MouseEventArgs e)
        {
            _wasMouseEnter = false;
            OnMouseMove(e);
            if (_timelineControl != null)
            {
                _timelineControl.StateMachine.EditStateChangeEvent -= OnEditStateChanged;
            }
            base.OnMouseLeave(e);

            if (IntToolTip != null)
            {
                if (_toolTipTimer.IsEnabled == true)
                {
                    OnToolTipTimerTick(_toolTipTimer, new EventArgs());
                }
                ToolTipService.SetShowDuration(this, _toolTipDuration.Milliseconds);
            }
        }

        /// <summary>
        /// True between mouse enter and leave; OnMouseMove opens the tooltip only while it is set.
        /// </summary>
        bool _wasMouseEnter;
		System.Windows.Controls.ToolTip _intToolTip;

		/// <summary>
		/// Caches the first ToolTip object found in the ToolTip property; once cached, later
		/// assignments are not seen.
		/// </summary>
		private ToolTip IntToolTip
		{
			get
			{
                ToolTip toolTip = ToolTip as System.Windows.Controls.ToolTip;
                if ((_intToolTip == null) && (toolTip != null))
                {
                    _intToolTip = toolTip;
                }

                return _intToolTip;
			}
		}

		/// <summary>
		/// On each move while the tooltip is closed after an enter, it ends any pending timeout,
		/// opens the tooltip when IsToolTipEnabled is true and restarts the timer, which closes it
		/// after the show duration.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			Refresh_MouseIsOverTransition(e.GetPosition(this).X, e.GetPosition(this).Y);
			
			base.OnMouseMove(e);

			if (IntToolTip != null)
			{
				if((IntToolTip.IsOpen == false) && (_wasMouseEnter))
				{
					if (_toolTipTimer.IsEnabled == true)
					{
						OnToolTipTimerTick(_toolTipTimer, new EventArgs());
					}

					IntToolTip.IsOpen = IsToolTipEnabled;
					_toolTipTimer.Start();
				}
			}
		}


		/// <summary>
		/// Also called directly to end a pending timeout early; the timer is stopped only if
		/// running, so calling it when idle just closes the tooltip.
		/// </summary>
		private void OnToolTipTimerTick(object sender, EventArgs e)
		{
			if (IntToolTip != null)
			{
				IntToolTip.IsOpen = false;
			}

			if(_toolTipTimer.IsEnabled == true)
			{
				_toolTipTimer.Stop();
			}
		}

		public bool IsToolTipEnabled
		{
			get { return (bool) GetValue(IsToolTipEnabledProperty); }
			set { SetValue(IsToolTipEnabledProperty, value); }
		}

		/// <summary>
		/// Defaults to true; a change is applied only to a tooltip that is open at that moment.
		/// </summary>
		public static readonly DependencyProperty IsToolTipEnabledProperty =
			DependencyProperty.Register("IsToolTipEnabled", typeof (bool), typeof (BasicClipControl),
										new UIPropertyMetadata(true, (d, e) => ((BasicClipControl) d).IsToolTipEnabledChanged(e)));

		private void IsToolTipEnabledChanged(DependencyPropertyChangedEventArgs e)
		{
			if (IntToolTip != null && IntToolTip.IsOpen)
			{
				IntToolTip.IsOpen = (bool) e.NewValue;
			}
		}

		/// <summary>
		/// Identifies the clip by its sequence, track and clip object IDs and hands them with the
		/// side to SequenceModel.OnTransitionEdit. SequenceModel must be a TimelineModel to supply
		/// its Document.
		/// </summary>
		private void EditTransitionCore(TransitionType transitionType)
		{			
			ID[] idList = new ID[3];
			idList[0] = Sequence.ObjectId;
			idList[1] = Track.ObjectId;
			idList[2] = ObjectId;
	
			ObjectsInDocument objListHolder = new ObjectsInDocument((SequenceModel as TimelineModel).Document, idList);

			SequenceModel.OnTransitionEdit(objListHolder, transitionType);
		}

        ModelCommand _editLeftTransitionCommand;

        public ICommand EditLeftTransitionCommand
        {
            get
            {
                return _editLeftTransitionCommand;
            }
        }

        /// <summary>
        /// Edits the fade in side and clears the left hot zone.
        /// </summary>
        void ExecuteEditLeftTransition(object parameter)
        {
            EditTransitionCore(TransitionType.FadeIn);
            IsOverLeftTransitionArea = false;
        }

        ModelCommand _editRightTransitionCommand;

        public ICommand EditRightTransitionCommand
        {
            get
            {
                return _editRightTransitionCommand;
            }
        }

        /// <summary>
        /// Edits the fade out side and clears the right hot zone.
        /// </summary>
        void ExecuteEditRightTransition(object parameter)
        {
            EditTransitionCore(TransitionType.FadeOut);
            IsOverRightTransitionArea = false;
        }

        #endregion

        #region Clip Markers

        /// <summary>
        /// Skipped when the marker feature is off. Positions are taken relative to the clip's mark
        /// in and converted with GetXFromTime. Example: a marker at 7 s with mark in 2 s on a clip
        /// 10 s long overall and 200 px wide sits at 100 px.
        /// </summary>
        void Refresh_MarkersPositions()
        {
            if (SequenceModel.IsFeatureEnabled[PixieFeatureenum.PIXIE_FEATURE_MARKER.ToString()] == false)
            {
                // markers are disabled, no clip markers here
                return;
            }

            using (var gbm = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Refresh_MarkersPositions"))
            {
                if (BaseClip == null || Track == null)
                {
                    return;  
                }

                bool wasChanged = false;
                List<ClipMarkerItem> newMarkerList = null;

                uint newCount = BaseClip.GetNumberOfMarkers();
                if (newCount > 0)
                {
                    newMarkerList = new List<ClipMarkerItem>();
                }

                var oldMarkerList = MarkersPositions;

                // The count is checked first. The item comparison below runs only while no change
                // is known, and then the old list has the same count, so indexing it stays in
                // range.
                if ((oldMarkerList == null && newCount > 0)
                    || (oldMarkerList != null && oldMarkerList.Count != newCount))
                {
                    wasChanged = true;
                }

                MTime clipMarkIn = Track.GetMarkIn(ClipIndex);

                for (uint i = 0; i < newCount; ++i)
                {
                    MTime newPosition = BaseClip.GetMarkerPosition(i) - clipMarkIn;
                    newMarkerList.Add(new ClipMarkerItem() { X = GetXFromTime(newPosition) });

                    if (wasChanged == false)
                    {
                        if(newMarkerList[(int)i].Equals(oldMarkerList[(int)i]) == false)
                        {
                            wasChanged = true;
                        }
                    }
                }

                // With no markers and no previous list nothing changes; when the count drops to 0
                // the list becomes null.
                if (wasChanged == true)
                {
                    MarkersPositions = newMarkerList;
                }
            }
        }

        IList<ClipMarkerItem> _markersPositions;
        /// <summary>
        /// Setter raises a notification on every assignment.
        /// </summary>
        public IList<ClipMarkerItem> MarkersPositions
        {
            get
            {
                return _markersPositions;
            }
            set
            {
                _markersPositions = value;
                OnPropertyChanged("MarkersPositions");

            }
        }
        #endregion

        #region ToolTip
        /// <summary>
        /// Private setter that ignores repeats; the class switches it between clip info, transition
        /// names and edit-state hints.
        /// </summary>
        public String ToolTipInfo
        {
            get
            {
                return _toolTipInfo;
            }
            private set
            {
                if (_toolTipInfo == value)
                {
                    return;
                }
                _toolTipInfo = value;
                OnPropertyChanged("ToolTipInfo");
            }
        }

        String _toolTipInfo;

        /// <summary>
        /// Builds the clip info text: the media file name for audio-only clips, else the clip name,
        /// followed by the duration as a time string at the sequence frame rate. It fills only an
        /// empty ToolTipInfo, so other texts are not overwritten.
        /// </summary>
        void UpdateToolTipInfo()
        {
            if (Track == null || BaseClip == null)
            {
                return;
            }
            if (ClipIndex >= Track.GetClipCount())
            {
                return; // IMPORTANT (any change)
            }

            String toolTipInfo = "";
            if (IsAudioOnlyVisible == true)
            {
                toolTipInfo = SequenceHelper.GetClipMediaFullFilename(BaseClip);
            }

            if (String.IsNullOrEmpty(toolTipInfo))
            {
                toolTipInfo = BaseClip.Name;
            }


            // Infinite or unassigned durations add no time string.
            MTime clipDuration = (MTime)Get_ClipDuration();
            if (clipDuration.IsAssigned && !clipDuration.IsInfinity)
            {
                double seconds = clipDuration.Seconds;
                object param = this.SequenceModel.FrameRate;

                String clipDurationString = s_t_conv.Convert(seconds, typeof(string), param, null) as String;
                toolTipInfo = toolTipInfo + "  " + clipDurationString;                    
            }

            // The default edit state clears ToolTipInfo before calling here so the clip info can
            // be rebuilt.
            if (ToolTipInfo == null)
            {
                ToolTipInfo = toolTipInfo;
            }
        }

        /// <summary>
        /// Chooses the tooltip text for the timeline's edit state: trim hints while adjusting a
        /// cut, a transition hint while adjusting a fade, and the clip info otherwise.
        /// </summary>
        void OnEditStateChanged()
        {
            if (_timelineControl == null)
            {
                return;
            }        

            switch(_timelineControl.StateMachine.EditState)
            {
                case  BasicTimelineControl.EditStates.clipAdjustAreaLeft:
                case  BasicTimelineControl.EditStates.clipAdjustAreaRight:
                case  BasicTimelineControl.EditStates.clipAdjustBothArea:
                // In trim mode the text depends on whether this track holds the trim selection
                // and, if so, whether the Fade bit is set on the side being adjusted.
                if ((SequenceModel as TimelineModel).IsTrimMode == true)
                {
                    uint cI, tI;
                    TrimType ttype;
                    TrimType thType;

                    if (Track.Trim_GetSelection(out cI, out thType, out tI, out ttype))
                    {
                        bool trimStart = _timelineControl.StateMachine.EditState == BasicTimelineControl.EditStates.clipAdjustAreaLeft
                            && Get_FadeInSelected() == true;

                        bool trimEnd = _timelineControl.StateMachine.EditState == BasicTimelineControl.EditStates.clipAdjustAreaRight
                            && Get_FadeOutSelected() == true;

                        if (trimStart == true || trimEnd == true)
                        {
                            ToolTipInfo = LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TrimModeOverPoint");
                        }
                        else
                        {
                            ToolTipInfo = LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TrimModeCurrentTrack");
                        }
                    }
                    else
                    {
                        ToolTipInfo = LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TrimModeOtherTrack");
                    }
                }
                else
                {
                    // Outside trim mode the text depends on the dynamic trim setting of the
                    // project settings panel model; without that model the text is left as it was.
                    IProjectSettingsInspectorControlPanelModel model = (IProjectSettingsInspectorControlPanelModel)PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
                    if (model != null)
                    {
                        if (model.IsDynamicTrimMode == false)
                        {
                            ToolTipInfo = LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.AdjustCut");
                        }
                        else
                        {
                            ToolTipInfo = LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.StartTrimMode");
                        }
                    }
                }
                break;
                case  BasicTimelineControl.EditStates.clipAdjustFadeAreaLeft:
                case  BasicTimelineControl.EditStates.clipAdjustFadeAreaRight:
                case  BasicTimelineControl.EditStates.clipAdjustFadeWaitForMoveLeft:
                case  BasicTimelineControl.EditStates.clipAdjustFadeWaitForMoveRight:
                case  BasicTimelineControl.EditStates.clipAdjustFadeing:

                    ToolTipInfo = LocalizationTools.LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.MovieEditorComponents.CreateTransition");
                break;

                default:
                    ToolTipInfo = null;
                    // clean it to let it start from scratch
                    UpdateToolTipInfo();
                    break;
            }
        }

        #endregion

	}
}
