/*
 * Binds one storyline entry, either a track clip or a gap, to bindable properties for its timeline
 * view: thumbnail, record-in, duration text, audio and video flags, effect and transition markers,
 * selection, focus and clip type. A real clip is read from Track by ClipIndex; a gap (ClipIndex of
 * uint.MaxValue) only gets start and duration from StorylineModel by StorylineClipIndex. Refresh
 * and the storyline's RefreshItems event decide how much to re-read. Setters raise PropertyChanged
 * only on a real change and also notify the properties derived from them. Mouse commands are
 * disabled for gaps and during drag-and-drop, and the context-menu models are rebound to this clip
 * whenever their menu is created.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

using Math = System.Math;
using SpeedMode = Braveren.TaltaNia.SpeedMode;
using TransitionType = Braveren.TaltaNia.Commands.Sequence.TransitionType;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    partial class BasicStorylineClipControl : IStorylineClipModel, ISequenceClipModel, ITimelineClipControl, IBasicControlInfo, IBasicClipRenderInfo
    {
		#region ctor(s) & finalizer

		public BasicStorylineClipControl()
		{
			// All commands are created before InitializeComponent, so their properties are already
			// non-null while the XAML is being loaded.
			_refreshToolTipCommand = new ModelCommand(ExecuteRefreshToolTip);

			_selectClipCommand = new ModelCommand(ExecuteSelectClip, CanExecuteSelectClip);
			_selectClipXorCommand = new ModelCommand(ExecuteSelectClipXor, CanExecuteSelectClipXor);

			_openEditorCommand = new ModelCommand(ExecuteOpenEditor, CanExecuteOpenEditor);

			InitContextMenus();
			InitializeComponent();
		}

		private void InitContextMenus()
		{
			_createClipContextMenuCommand = new ModelCommand(ExecuteCreateClipContextMenu);
			_createFilterContextMenuCommand = new ModelCommand(ExecuteCreateFilterContextMenu);
			_createLeftTransitionContextMenuCommand = new ModelCommand(ExecuteCreateLeftTransitionContextMenu);
			_createRightTransitionContextMenuCommand = new ModelCommand(ExecuteCreateRightTransitionContextMenu);

			// One model per menu lives for the whole control: the left transition model is built
			// for fade-in and the right one for fade-out. Each view is looked up once from its
			// model.
			_clipContextMenuModel = new ClipContextMenuModel(this);
			_filtersContextMenuModel = new ClipFiltersContextMenuModel(this);
			_leftTransitionContextMenuModel = new ClipTransitionMenuModel(this, TransitionType.FadeIn);
			_rightTransitionContextMenuModel = new ClipTransitionMenuModel(this, TransitionType.FadeOut);

			_clipContextMenuView = ModelViewManager.GetView(_clipContextMenuModel) as BaseContextMenuView;
			_filterContextMenuView = ModelViewManager.GetView(_filtersContextMenuModel) as BaseContextMenuView;
			_leftTransitionMenuView = ModelViewManager.GetView(_leftTransitionContextMenuModel) as BaseContextMenuView;
			_rightTransitionMenuView = ModelViewManager.GetView(_rightTransitionContextMenuModel) as BaseContextMenuView;
		}

		#endregion

		#region ContextMenuView

		public BaseContextMenuView ClipContextMenuView { get { return _clipContextMenuView; } }
		public BaseContextMenuView ClipFilterContextMenuView { get { return _filterContextMenuView; } }
		public BaseContextMenuView LeftTransitionContextMenuView { get { return _leftTransitionMenuView; } }
		public BaseContextMenuView RightTransitionContextMenuView { get { return _rightTransitionMenuView; } }

		#endregion

		#region CreateClipContextMenuCommand

		public ICommand CreateClipContextMenuCommand { get { return _createClipContextMenuCommand; } }

		/// <summary>
		/// For a gap, the ContextMenuEventArgs are marked handled so no menu opens. Otherwise the
		/// shared clip menu model is pointed at this clip.
		/// </summary>
		private void ExecuteCreateClipContextMenu(object parameter)
		{
			if (IsGap)
			{
				EventCommandParameter<object, ContextMenuEventArgs> eventCommandParameterEx = EventCommandParameter<object, ContextMenuEventArgs>.Cast(parameter);
				if (eventCommandParameterEx != null)
				{
					eventCommandParameterEx.EventArgs.Handled = true;
				}
				return;
			}
			_clipContextMenuModel.ClipModel = this;
		}

		#endregion

		#region CreateFilterContextMenuCommand

		public ICommand CreateFilterContextMenuCommand { get { return _createFilterContextMenuCommand; } }

		/// <summary>
		/// Rebinds the shared filters menu model to this clip each time its menu is created. The
		/// two transition handlers below do the same for their own models.
		/// </summary>
		private void ExecuteCreateFilterContextMenu(object parameter)
		{
			_filtersContextMenuModel.ClipModel = this;
		}

		#endregion

		#region CreateLeftTransitionContextMenuCommand

		public ICommand CreateLeftTransitionContextMenuCommand { get { return _createLeftTransitionContextMenuCommand; } }

		private void ExecuteCreateLeftTransitionContextMenu(object parameter)
		{
			_leftTransitionContextMenuModel.ClipModel = this;
		}

		#endregion

		#region CreateRightTransitionContextMenuCommand

		public ICommand CreateRightTransitionContextMenuCommand { get { return _createRightTransitionContextMenuCommand; } }

		private void ExecuteCreateRightTransitionContextMenu(object parameter)
		{
			_rightTransitionContextMenuModel.ClipModel = this;
		}

		#endregion

		#region StorylineModel

		public IStorylineModelInternal StorylineModel
		{
			get
			{
				return _storylineModel;
			}
			set
			{
				// Subscriptions are moved from the old model to the new one before listeners hear
				// of the change. Assigning the same instance again does nothing.
				if (_storylineModel != value)
				{
					IStorylineModelInternal oldValue = _storylineModel;
					_storylineModel = value;
					OnStorylineModelChanged(oldValue, _storylineModel);
					OnPropertyChanged("StorylineModel");
				}
			}
		}

		/// <summary>
		/// Detaches the media-refresh handler from the current storyline model when the control
		/// unloads.
		/// </summary>
		protected override void OnSingleUnloaded()
		{
			if (StorylineModel != null)
			{
				StorylineModel.RefreshItems -= OnRefreshMedia;
			}
			base.OnSingleUnloaded();
		}

		/// <summary>
		/// Moves the RefreshItems and PropertyChanged handlers from the previous model to the new
		/// one; either argument may be null.
		/// </summary>
		protected virtual void OnStorylineModelChanged(IStorylineModelInternal oldValue, IStorylineModelInternal newValue)
		{
			if (oldValue != null)
			{
				oldValue.RefreshItems -= OnRefreshMedia;
				oldValue.PropertyChanged -= OnStorylineModelPropertyChanged;
			}
			if (newValue != null)
			{
				newValue.RefreshItems += OnRefreshMedia;
				newValue.PropertyChanged += OnStorylineModelPropertyChanged;
			}
		}

		/// <summary>
		/// Only FocusedIndex matters here: focus is recomputed by comparing it with this entry's
		/// storyline index. Other property names are ignored.
		/// </summary>
		private void OnStorylineModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "FocusedIndex":
					IsFocusedClip = StorylineModel.FocusedIndex == StorylineClipIndex;
					break;
			}
		}

		/// <summary>
		/// changedIds is not consulted, so every clip refreshes on each RefreshItems event. An
		/// unused, trackless or inactive clip clears ObjectId, so the next IsIDChanged reports a
		/// change once the clip has an id. A gap re-reads only its start and duration. A real clip
		/// reloads its thumbnail and all of its properties.
		/// </summary>
		private void OnRefreshMedia(System.Collections.Generic.IList<uint> changedIds)
		{
			if (!IsUsed || Track == null || TrackStructure == null || !TrackStructure.IsActive)
			{
				ObjectId = null;
				return;
			}
			if(IsGap)
			{
				RefreshGapProperties();
				return;
			}
			RefreshThumbnail(true);
			RefreshClipProperties();
		}
		#endregion

		#region ToolTipInfo

		public string ToolTipInfo
		{
			get
			{
				// Without a track there is no clip to describe, so the tooltip is empty.
				if (Track == null)
				{
					return "";
				}
				// Audio-only clips show the full media path and other clips show the short file
				// name. When that text is empty, the clip's own name is used instead.
				string mediaFilename = IsAudioOnly ? SequenceHelper.GetClipMediaFullFilename(BaseClip) : SequenceHelper.GetClipMediaFilename(BaseClip);
				if (string.IsNullOrEmpty(mediaFilename) && BaseClip != null)
				{
					mediaFilename = BaseClip.Name;
				}
				return mediaFilename;
			}
		}

		public ICommand RefreshToolTipCommand { get { return _refreshToolTipCommand; } }

		/// <summary>
		/// Only raises PropertyChanged; the text itself is computed in the getter on each read.
		/// </summary>
		private void ExecuteRefreshToolTip(object parameter)
		{
			OnPropertyChanged("ToolTipInfo");
		}

		#endregion

		#region ThumbnailPosition

		public MTime ThumbnailPosition
		{
			get
			{
				return _thumbnailPosition;
			}
			private set
			{
				if (_thumbnailPosition != value)
				{
					_thumbnailPosition = value;
					OnPropertyChanged("ThumbnailPosition");
				}
			}
		}

		/// <summary>
		/// Computes the sequence time of the frame to show: the clip's record-in plus the suggested
		/// thumbnail in point, when one is assigned. For example, duration 5.0, frame length 0.04
		/// and a suggested in point of 6.0 give an offset of 4.96.
		/// </summary>
		private void RefreshThumbnailPosition()
		{
			ISuggestions suggestions = Track.GetSuggestions(ClipIndex);
			MTime recPos = Track.GetRecIn(ClipIndex);
			if (suggestions != null)
			{
				MTime inPos = suggestions.GetThumbnailInPosition();
				if (inPos.IsAssigned)
				{
					// The suggested in point may be beyond the clip end if there is a
					// transition so clamp it to preserve frame accuracy
					recPos += (MTime)Math.Min((double) inPos, Track.GetDuration(ClipIndex) - SequenceModel.VideoFormat.FrameLength);
				}
			}
			ThumbnailPosition = recPos;
		}

		#endregion

		#region ThumbnailSource

		public IImageSource ThumbnailSource
		{
			get
			{
				return _thumbnailSource;
			}
			private set
			{
				if (_thumbnailSource != value)
				{
					_thumbnailSource = value;
					OnPropertyChanged("ThumbnailSource");
				}
			}
		}

		/// <summary>
		/// The source is the sequence itself, viewed as an image source; ThumbnailPosition picks
		/// the frame within it.
		/// </summary>
		private void RefreshThumbnailSource()
		{
			ThumbnailSource = Sequence.As<IImageSource>();
		}

        #endregion

        #region ThumbnailReloadTrigger

        /// <summary>
        /// The number has no meaning of its own; any change tells the view to reload the thumbnail
        /// image.
        /// </summary>
        public int ThumbnailReloadTrigger
		{
			get
			{
				return _thumbnailReloadTrigger;
			}
			set
			{
				if (_thumbnailReloadTrigger != value)
				{
					_thumbnailReloadTrigger = value;
					OnPropertyChanged("ThumbnailReloadTrigger");
				}
			}
		}

		#endregion

		#region IsThumbnailValid

		public bool IsThumbnailValid
		{
			get
			{
				return _isThumbnailValid;
			}
			set
			{
				if (_isThumbnailValid != value)
				{
					_isThumbnailValid = value;
					OnPropertyChanged("IsThumbnailValid");
				}
			}
		}

		/// <summary>
		/// Marks the current thumbnail stale. Refresh calls this only on forced refreshes, just
		/// before reloading.
		/// </summary>
		private void InvalidateThumbnail()
		{
			IsThumbnailValid = false;
		}

		#endregion

		/// <summary>
		/// Position and source are always re-read. The reload trigger is bumped only when
		/// forceRefresh is true, so an unforced call does not reload an unchanged image.
		/// </summary>
		private void RefreshThumbnail(bool forceRefresh)
		{
			RefreshThumbnailPosition();
			RefreshThumbnailSource();
			if (forceRefresh)
			{
				// Incrementing guarantees a new value, so PropertyChanged fires even though the
				// number itself is never read here.
				++ThumbnailReloadTrigger;
			}
		}
 
		#region RecIn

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

		private void RefreshRecIn()
		{
			RecIn = Track.GetRecIn(ClipIndex);
		}

		#endregion

		#region Duration

		/// <summary>
		/// Length in seconds, as returned by Track or StorylineModel. Setting it also notifies
		/// DurationText, which is derived from it.
		/// </summary>
		public double Duration
		{
			get
			{
				return _duration;
			}
			private set
			{
				if (_duration != value)
				{
					_duration = value;
					OnPropertyChanged("Duration");
					OnPropertyChanged("DurationText");
				}
			}
		}

		/// <summary>
		/// Splits Duration into hours, minutes, whole seconds and a frame count rounded to nearest,
		/// and drops leading zero fields. For example, 3725.5 at 25 fps gives h=1, m=2, s=5, and
		/// the 0.5 remainder gives trunc(12.5 + 0.5) = 13 frames, so "01:02:05.13". A duration of
		/// 0.5 alone gives "0.13", and zero gives an empty string.
		/// </summary>
		public string DurationText
		{
			get
			{
				double duration = Duration;
				var h = (int)Math.Truncate(duration / 3600);
				duration -= h * 3600;
				var m = (int)Math.Truncate(duration / 60);
				duration -= m * 60;
				var s = (int)Math.Truncate(duration);
				duration -= s;
				var totalFrames = (int)Math.Truncate(SequenceModel.FrameRate * duration + 0.5); // +0.5 for proper rounding

				if (h > 0)
				{
					return string.Format("{0:00}:{1:00}:{2:00}.{3:00}", h, m, s, totalFrames);
				}
				if (m > 0)
				{
					return string.Format("{0:00}:{1:00}.{2:00}", m, s, totalFrames);
				}
				if (s > 0)
				{
					return string.Format("{0:0}.{1:00}", s, totalFrames);
				}
				if (totalFrames > 0)
				{
					return string.Format("0.{0:00}", totalFrames);
				}
				return "";
			}
		}

		private void RefreshDuration()
		{
			Duration = Track.GetDuration(ClipIndex);
		}

		#endregion

		#region IsVideoVisible, IsAudioVisible

		public bool IsAudioVisible
		{
			get
			{
				return _isAudioVisible;
			}
			private set
			{
				if (_isAudioVisible != value)
				{
					_isAudioVisible = value;
					OnPropertyChanged("IsAudioVisible");
					OnPropertyChanged("IsAudioOnlyVisible");
				}
			}
		}

		/// <summary>
		/// Both flags start true and are cleared only when the clip reports valid categories
		/// lacking the audio or the video bit. A clip without category information therefore shows
		/// both.
		/// </summary>
		private void RefreshIsAudioVideoVisible()
		{
			bool isAudioVisible = true;
			bool isVideoVisible = true;

			ICategories clipCategories = BaseClip.As<ICategories>();
			if (clipCategories != null && clipCategories.Valid)
			{
				SourceCategories categories = clipCategories.Categories;
				if ((categories & SourceCategories.Audio) == 0)
				{
					isAudioVisible = false;
				}
				if ((categories & SourceCategories.Video) == 0)
				{
					isVideoVisible = false;
				}
			}
			IsAudioVisible = isAudioVisible;
			IsVideoVisible = isVideoVisible;
		}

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

		/// <summary>
		/// Derived from the two visibility flags; an audio-only clip also changes which file name
		/// ToolTipInfo shows.
		/// </summary>
		public bool IsAudioOnly
		{
			get
			{
				return IsAudioVisible && !IsVideoVisible;
			}
		}

		#endregion

		#region IsEffectsLineVisible, IsCorrectionsAssigned, IsEffectAssigned, IsSpeedAssigned

		/// <summary>
		/// Shown when the clip has corrections or an effect; both of those setters notify this
		/// property.
		/// </summary>
		public bool IsEffectsLineVisible
		{
			get
			{
				return IsCorrectionsAssigned || IsEffectAssigned;
			}
		}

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

		private void RefreshIsCorrectionsAssigned()
		{
			IsCorrectionsAssigned = SequenceHelper.IsClipCorrectionsAssigned(BaseClip);
		}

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

		private void RefreshIsEffectAssigned()
		{
			IsEffectAssigned = SequenceHelper.IsClipEffectAssigned(Track, ClipIndex);
		}

		/// <summary>
		/// Read live from Track for this clip; any speed mode other than None counts as assigned.
		/// </summary>
		public bool IsSpeedAssigned
		{
			get
			{
				return Track.GetSpeedMode(ClipIndex) != SpeedMode.None;
			}
		}

		#endregion

		#region LeftTransitionSource, RightTransitionSource, IsLeftTransitionAssigned, IsRightTransitionAssigned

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
					_leftTransitionSource = value;
					OnPropertyChanged("LeftTransitionSource");
					OnPropertyChanged("IsLeftTransitionAssigned");
				}
			}
		}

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
					_rightTransitionSource = value;
					OnPropertyChanged("RightTransitionSource");
					OnPropertyChanged("IsRightTransitionAssigned");
				}
			}
		}

		public bool IsLeftTransitionAssigned
		{
			get
			{
				return LeftTransitionSource != null;
			}
		}

		public bool IsRightTransitionAssigned
		{
			get
			{
				return RightTransitionSource != null;
			}
		}

		/// <summary>
		/// The left marker shows the clip's fade-in and the right marker its fade-out. A null
		/// transition makes the matching IsLeftTransitionAssigned or IsRightTransitionAssigned
		/// false.
		/// </summary>
		private void RefreshTransitions()
		{
			LeftTransitionSource = Track.GetFadeIn(ClipIndex);
			RightTransitionSource = Track.GetFadeOut(ClipIndex);
		}

		#endregion

		#region IsSelected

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
				}
			}
		}

		/// <summary>
		/// Re-reads the track's selection flag for this clip. Refresh calls it on its own when a
		/// clip's id is unchanged.
		/// </summary>
		public void RefreshIsSelected()
		{
			IsSelected = Track.IsSelected(ClipIndex);
		}

		#endregion

		#region BaseClip

		public IBaseClip BaseClip { get { return _baseClip; } }

		#endregion

		#region TrackIndex, StorylineClipIndex

		/// <summary>
		/// Taken from TrackStructure, which must be set before this is read.
		/// </summary>
		public uint TrackIndex
		{
			get
			{
				return TrackStructure.TrackIndex;
			}
		}

		/// <summary>
		/// Gap state and focus are recomputed on every assignment, even an unchanged one, so
		/// StorylineModel must already be set. The gap test itself uses ClipIndex, not this value.
		/// </summary>
		public uint StorylineClipIndex
		{
			get
			{
				return _storylineClipIndex;
			}
			set
			{
				if (_storylineClipIndex != value)
				{
					_storylineClipIndex = value;
					OnPropertyChanged("StorylineClipIndex");
				}
				RefreshIsGapClip();
				IsFocusedClip = StorylineModel.FocusedIndex == StorylineClipIndex;
			}
		}
		#endregion

		#region IsGapClip,IsFocusedClip
		/// <summary>
		/// The getter always compares the storyline's FocusedIndex with StorylineClipIndex. The
		/// field behind the private setter only decides whether PropertyChanged is raised.
		/// </summary>
		public bool IsFocusedClip
		{
			get
			{
				return StorylineModel.FocusedIndex == StorylineClipIndex;
			}
			private set
			{
				if (_isFocusedClip != value)
				{
					_isFocusedClip = value;
					OnPropertyChanged("IsFocusedClip");
				}
			}
		}

		/// <summary>
		/// A ClipIndex of uint.MaxValue marks this entry as a gap, which has no track clip behind
		/// it.
		/// </summary>
		private void RefreshIsGapClip()
		{
			IsGap = ClipIndex == uint.MaxValue;
		}

		public bool IsGap
		{
			get
			{
				return _isGap;
			}
			protected set
			{
				if (_isGap != value)
				{
					_isGap = value;
					OnPropertyChanged("IsGap");
				}
			}
		}

		#endregion

		#region ClipType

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

		#endregion

		#region BaseClipType

		/// <summary>
		/// Reads the cached clip's object type, so it is only valid once BaseClip is set.
		/// </summary>
		public ObjectType BaseClipType
		{
			get
			{
				return BaseClip.ObjectType;
			}
		}

		#endregion

		public void RefreshClipType()
		{
			ClipType = SequenceHelper.GetClipType(Track, ClipIndex);
		}

		/// <summary>
		/// Gap state is set first because it decides whether a clip is fetched. Every non-gap entry
		/// on an existing track reloads the cached _baseClip. ClipIndex is only reported when the
		/// index really changed.
		/// </summary>
		protected override void OnClipIndexChanged(uint oldClipIndex, uint newClipIndex)
		{
			RefreshIsGapClip();
			if (Track != null && !IsGap)
			{
				_baseClip = Track.GetClip(newClipIndex);
				if (oldClipIndex != newClipIndex)
				{
					OnPropertyChanged("ClipIndex");
				}
			}
		}

		private ID ClipObjectID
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
		/// Compares the clip's current id with the cached ObjectId; when they differ, it stores the
		/// new id and returns true. A second call with no clip change returns false, so Refresh
		/// calls it only once per pass.
		/// </summary>
		private 
			
			bool IsIDChanged()
		{
			ID ClipID = ClipObjectID;
			if (ClipID != ObjectId)
			{
				ObjectId = ClipID;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Re-reads every track-backed value for a non-gap clip; this needs Track and a valid
		/// ClipIndex.
		/// </summary>
		private void RefreshClipProperties()
		{
			RefreshIsAudioVideoVisible();
			RefreshIsEffectAssigned();
			RefreshIsCorrectionsAssigned();
			RefreshTransitions();
			RefreshIsSelected();
			RefreshRecIn();
			RefreshDuration();
			RefreshClipType();
		}
		
		/// <summary>
		/// A gap has no track clip, so only its start and length come from the storyline, looked up
		/// by StorylineClipIndex.
		/// </summary>
		private void RefreshGapProperties()
		{
			RecIn = StorylineModel.GetStart(StorylineClipIndex);
			Duration = StorylineModel.GetDuration(StorylineClipIndex);
		}
		
		#region Refresh
		/// <summary>
		/// Decides how much to re-read after a change notification. An inactive track is skipped,
		/// and a gap only refreshes its start and duration. Pan, zoom, vertical-axis and waveform
		/// changes set resetThumbnail. The id check runs once up front because it also updates
		/// ObjectId.
		/// </summary>
		public override void Refresh(IList<ObjectChangedInfo> changeInfos, ViewChangeStates viewChangeState, bool bForceRefresh)
		{
			if (!TrackStructure.IsActive)
			{
				return;
			}
			if(IsGap)
			{
				RefreshGapProperties();
				return;
			}
			bool resetThumbnail = false;

			switch (viewChangeState)
			{
				case ViewChangeStates.ePanningChanged:
				case ViewChangeStates.eScalingChanged:
				case ViewChangeStates.eVerticalAxisMaximumChanged:
				case ViewChangeStates.eVerticalAxisMinimumChanged:
				case ViewChangeStates.eWaveformResolutionChanged:
					resetThumbnail = true;
					break;
			}
			bool isIDChanged = IsIDChanged();

			switch (viewChangeState)
			{
				case ViewChangeStates.eTrackResolutionChanged:
				case ViewChangeStates.eFormatChanged:
					// Resolution or format changed, repaint everything.
					RefreshThumbnail(true);
					RefreshClipProperties();
					break;
				default:
					// Not a view change: an unchanged id refreshes only selection and the
					// thumbnail, which is reloaded only when forced. A new id re-reads everything
					// and, when forced, invalidates the old thumbnail first.
					if (!resetThumbnail)
					{
						if (!isIDChanged)
						{
							// Selection only change -> refresh IsSelected flag only.
							RefreshIsSelected();
							RefreshThumbnail(bForceRefresh);
							break;
						}
						if (bForceRefresh)
						{
							InvalidateThumbnail();
						}
						RefreshThumbnail(bForceRefresh);
						RefreshClipProperties();
						break;
					}
					// View change: the clip is re-read if it appears in changeInfos. It is read
					// again, with a guaranteed thumbnail reload, if its id changed or its track is
					// among the changes. Both blocks can run in one pass.
					if (RefreshDetection.IsClipModified(changeInfos, ClipObjectID))
					{
						RefreshThumbnail(bForceRefresh);
						RefreshClipProperties();
					}
					if (isIDChanged || RefreshDetection.IsTrackInChangedInfos(Sequence, changeInfos, TrackStructure.TrackIndex, false))
					{
						if (bForceRefresh)
						{
							InvalidateThumbnail();
						}
						RefreshThumbnail(true);
						RefreshClipProperties();
					}
					break;
			}
		}
		#endregion

		#region CanExecute see abstraction in base class

		#region SelectClipCommand

		/// <summary>
		/// Sets the storyline selection to this single entry by passing its storyline index in all
		/// three index slots, along with the base class's KeyboardSelectionType.
		/// </summary>
		private void ExecuteSelectClipCore()
		{
			this.StorylineModel.DoEditAction(
				EditActions.StorylineSelectionSet,
				EditActionType.doIt,
				new EditActionStorylineSelectionSetParameter(StorylineClipIndex, StorylineClipIndex, StorylineClipIndex, KeyboardSelectionType));
		}

		public ICommand SelectClipCommand { get { return _selectClipCommand; } }

		/// <summary>
		/// Acts only on a mouse-button event parameter. Any button selects the clip, but only a
		/// left click is marked handled, so other buttons keep routing to later handlers.
		/// </summary>
		private void ExecuteSelectClip(object parameter)
		{
			EventCommandParameter<object, MouseButtonEventArgs> eventCommandParameterEx = EventCommandParameter<object, MouseButtonEventArgs>.Cast(parameter);
			if (eventCommandParameterEx != null)
			{
				ExecuteSelectClipCore();
				if (eventCommandParameterEx.EventArgs.ChangedButton == MouseButton.Left)
				{
					eventCommandParameterEx.EventArgs.Handled = true;
				}
			}
		}

		/// <summary>
		/// All three mouse commands share this rule: they are disabled for gaps, which have no
		/// clip, and while the storyline is in drag-and-drop mode.
		/// </summary>
		private bool CanExecuteSelectClip(object parameter)
		{
			return !IsGap && !StorylineModel.IsDragDropMode;
		}

		#endregion

		#region SelectClipXorCommand

		public ICommand SelectClipXorCommand { get { return _selectClipXorCommand; } }

		/// <summary>
		/// Selects this entry only when it is not already selected; an already selected entry is
		/// left as it is.
		/// </summary>
		private void ExecuteSelectClipXor(object parameter)
		{
			if (!IsSelected)
			{
				ExecuteSelectClipCore();
			}
		}

		private bool CanExecuteSelectClipXor(object parameter)
		{
			return !IsGap && !StorylineModel.IsDragDropMode;
		}

		#endregion

		#region OpenEditorCommand

		public ICommand OpenEditorCommand { get { return _openEditorCommand; } }

		/// <summary>
		/// Opens the editor for this track and clip only on a double click (ClickCount of 2), then
		/// stops the event from routing further.
		/// </summary>
		private void ExecuteOpenEditor(object parameter)
		{
			EventCommandParameter<object, MouseButtonEventArgs> eventCommandParameterEx = EventCommandParameter<object, MouseButtonEventArgs>.Cast(parameter);
			if (eventCommandParameterEx != null)
			{
				if (eventCommandParameterEx.EventArgs.ClickCount == 2)
				{
					SequenceModel.OpenEditor(TrackIndex, ClipIndex, null, null);
					eventCommandParameterEx.EventArgs.Handled = true;
				}
			}
		}

		private bool CanExecuteOpenEditor(object parameter)
		{
			return !IsGap && !StorylineModel.IsDragDropMode;
		}
		#endregion
		#endregion

		#region Fields
		// IStorylineModel
		private IStorylineModelInternal _storylineModel;
		// Thumbnail
		private MTime _thumbnailPosition;
		private IImageSource _thumbnailSource;
		/// <summary>
		/// Bumped by RefreshThumbnail to force the view to reload the image.
		/// </summary>
		private int _thumbnailReloadTrigger;
		private bool _isThumbnailValid;
		// Basic clip control properties.
		private readonly ModelCommand _refreshToolTipCommand;
		private readonly ModelCommand _selectClipCommand;
		private readonly ModelCommand _selectClipXorCommand;
		private readonly ModelCommand _openEditorCommand;
		private double _recIn;
		private double _duration;
		private bool _isAudioVisible;
		private bool _isVideoVisible;
		private bool _isCorrectionsAssigned;
		private bool _isEffectAssigned;
		private ITransition _leftTransitionSource;
		private ITransition _rightTransitionSource;
		private bool _isSelected;
		/// <summary>
		/// The clip at ClipIndex, reloaded in OnClipIndexChanged for non-gap entries.
		/// </summary>
		private IBaseClip _baseClip;
		private uint _storylineClipIndex;
		/// <summary>
		/// Used only for change detection in the IsFocusedClip setter.
		/// </summary>
		private bool _isFocusedClip;
		private bool _isGap;
		private string _clipType;

		#region ContextMenu
		private ModelCommand _createClipContextMenuCommand;
		private ModelCommand _createFilterContextMenuCommand;
		private ModelCommand _createLeftTransitionContextMenuCommand;
		private ModelCommand _createRightTransitionContextMenuCommand;

		/// <summary>
		/// Created once in InitContextMenus and shared by every menu opening; the ExecuteCreate
		/// handlers set their ClipModel.
		/// </summary>
		private IBaseClipContextMenuModel _clipContextMenuModel;
		private IBaseClipContextMenuModel _filtersContextMenuModel;
		private IBaseClipContextMenuModel _leftTransitionContextMenuModel;
		private IBaseClipContextMenuModel _rightTransitionContextMenuModel;

		private BaseContextMenuView _clipContextMenuView;
		private BaseContextMenuView _filterContextMenuView;
		private BaseContextMenuView _leftTransitionMenuView;
		private BaseContextMenuView _rightTransitionMenuView;
		#endregion
		#endregion
	}
}
