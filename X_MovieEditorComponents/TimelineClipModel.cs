/*
 * Model of one clip on a timeline track, built from a sequence model plus a track index and a clip
 * index. The public constructor sets the sequence model, then the track index, whose setter looks
 * up the track, then the clip index, whose setter looks up the clip on that track. After that,
 * UpdateClipProperties reads the clip's selection, effect, corrections, speed and fade transitions
 * from the track. Every setter is private and raises its change notification only when the value
 * actually differs. UInt32.MaxValue in either index means there is no track or clip, and Shutdown
 * returns both indexes to that value.
 */
using System;

using Braveren.AppFramework.WPF;

using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  internal class TimelineClipModel : Model, ISequenceClipModel
  {
    #region Fields

    private SequenceModel  _sequenceModel;

    private ITrack        _track;
    private IBaseClip     _baseClip;

    private uint                _trackIndex;
    private uint                _clipIndex;

    private ITransition         _leftTransitionSource;
    private ITransition         _rightTransitionSource;

    #region Clip state
  
    private bool          _isSelected;
    private bool          _isEffectAssigned;
    private bool          _isCorrectionsAssigned;
    private bool          _isSpeedAssigned;
    #endregion

    #endregion Fields
  
    #region Constructors

    /// <summary>
    /// Starting both indexes at the MaxValue sentinel makes the first real assignment count as a
    /// change. If _trackIndex kept its default of 0 and the caller passed 0, the setter would skip
    /// the lookup and Track would stay null.
    /// </summary>
    protected TimelineClipModel()
    {
      _trackIndex = UInt32.MaxValue;
      _clipIndex = UInt32.MaxValue;
    }
    /// <summary>
    /// TrackIndex must be set before ClipIndex, because the clip lookup reads _track.
    /// UpdateClipProperties dereferences Track, so trackIndex must name a real track and must not
    /// be MaxValue.
    /// </summary>
    public TimelineClipModel(SequenceModel sequenceModel, uint trackIndex, uint clipIndex)
      : this()
    {
      SequenceModel = sequenceModel;
      TrackIndex = trackIndex;
      ClipIndex = clipIndex;

      UpdateClipProperties();
    }

    /// <summary>
    /// Fields are cleared directly rather than through the setters, so no change notifications are
    /// raised. The sequence model and the state flags are left as they were.
    /// </summary>
    public override Boolean Shutdown()
    {
      // dispose objects etc
      _trackIndex = UInt32.MaxValue;
      _clipIndex = UInt32.MaxValue;
      _track = null;
      _baseClip = null;
      _leftTransitionSource = null;
      _rightTransitionSource = null;

      return base.Shutdown();
    }

    #endregion Constructors

    #region Properties
    #region Sequence Model
    public SequenceModel SequenceModel
    {
      get
      {
        return _sequenceModel;
      }
      private set
      {
        if (_sequenceModel != value)
        {
          _sequenceModel = value;
          OnPropertyChanged("SequenceModel");
          // Sequence is read through SequenceModel, so it is notified whenever the sequence model
          // changes.
          OnPropertyChanged("Sequence");
        }
      }
    }
    #endregion Sequence Model

    #region Sequence

    public ISequence Sequence
    {
      get
      {
        // Needs SequenceModel to be set; it dereferences the model with no null check.
        return this.SequenceModel.Sequence;
      }
    }
    #endregion Sequence

    #region Track 
    public ITrack Track
    {
      get
      {
        return _track;
      }
      private set
      {
        if (_track != value)
        {
          _track = value;
          OnPropertyChanged("Track");
        }
      }
    }

    #endregion Track

    #region IBaseClip
    public IBaseClip BaseClip
    {
      get
      {
        return _baseClip;
      }
      private set
      {
        if (_baseClip != value)
        {
          _baseClip = value;
          OnPropertyChanged("BaseClip");
        }
      }
    }
    #endregion
    #region Indexes

    #region Track index
    public uint TrackIndex
    {
      get
      {
        return _trackIndex;
      }
      private set
      {
        if (_trackIndex != value)
        {
          _trackIndex = value;
          // MaxValue gives a null track; any other index is resolved through the current Sequence.
          Track = (_trackIndex != UInt32.MaxValue) ? Sequence.GetTrack(_trackIndex) : null;

          OnPropertyChanged("TrackIndex");
        }
      }
    }
    #endregion Track index
    #region Clip index
    public uint ClipIndex
    {
      get
      {
        return _clipIndex;
      }
      private set
      {
        if (_clipIndex != value)
        {
          _clipIndex = value;
          // BaseClip is null when the index is MaxValue or no track has been resolved yet.
          BaseClip = (_clipIndex != UInt32.MaxValue && _track != null) ? Track.GetClip(_clipIndex) : null;

          OnPropertyChanged("ClipIndex");
        }
      }
    }
    #endregion Clip index

    #endregion Indexes
    #region Clip state
    /// <summary>
    /// Is the clip currently selected.
    /// </summary>
    public bool IsSelected
    {
      get
      {
        return _isSelected;
      }
      private set
      {
        if (_isSelected != value)
        {
          _isSelected = value;
          OnPropertyChanged("IsSelected");
        }
      }
    }
    public bool IsCorrectionsAssigned
    {
      get
      {
        return _isCorrectionsAssigned;
      }
      private set
      {
        if (_isCorrectionsAssigned != value)
        {
          _isCorrectionsAssigned = value;
          OnPropertyChanged("IsCorrectionsAssigned");
        }
      }
    }

    public bool IsEffectAssigned
    {
      get
      {
        return _isEffectAssigned;
      }
      private set
      {
        if (_isEffectAssigned != value)
        {
          _isEffectAssigned = value;
          OnPropertyChanged("IsEffectAssigned");
        }
      }
    }
    public bool IsSpeedAssigned
    {
      get
      {
        return _isSpeedAssigned;
      }
      private set
      {
        if (_isSpeedAssigned != value)
        {
          _isSpeedAssigned = value;
          OnPropertyChanged("IsSpeedAssigned");
        }
      }
    }
    #region Left transition
    public ITransition LeftTransitionSource
    {
      get
      {
        return _leftTransitionSource;
      }
      private set
      {
        if (_leftTransitionSource != value)
        {
          _leftTransitionSource = value;
          OnPropertyChanged("LeftTransitionSource");
          // IsLeftTransitionAssigned is derived from this field, so it is notified here too.
          OnPropertyChanged("IsLeftTransitionAssigned");
        }
      }
    }

    /// <summary>
    /// True exactly when a fade in transition object is present.
    /// </summary>
    public bool IsLeftTransitionAssigned
    {
      get
      {
        return LeftTransitionSource != null;
      }
    }
    #endregion Left transition
    #region Right transition
    public ITransition RightTransitionSource
    {
      get
      {
        return _rightTransitionSource;
      }
      private set
      {
        if (_rightTransitionSource != value)
        {
          _rightTransitionSource = value;
          OnPropertyChanged("RightTransitionSource");
          // IsRightTransitionAssigned is derived from this field, so it is notified here too.
          OnPropertyChanged("IsRightTransitionAssigned");
        }
      }
    }
    public bool IsRightTransitionAssigned
    {
      get
      {
        return RightTransitionSource != null;
      }
    }
    #endregion Right transition
    #endregion Clip state
    #endregion

    /// <summary>
    /// Private and called only from the public constructor, so these flags reflect the track as it
    /// was at construction.
    /// </summary>
    private void UpdateClipProperties()
    {
      IsSelected = Track.IsSelected(ClipIndex);
      IsEffectAssigned = SequenceHelper.IsClipEffectAssigned(Track, ClipIndex);
      IsCorrectionsAssigned = SequenceHelper.IsClipCorrectionsAssigned(BaseClip);
      // Any speed mode other than None counts as speed assigned.
      IsSpeedAssigned = (Track.GetSpeedMode(ClipIndex) != Braveren.TaltaNia.SpeedMode.None);

      // The left transition is the clip's fade in, and the right transition is its fade out.
      LeftTransitionSource = Track.GetFadeIn(ClipIndex);
      RightTransitionSource = Track.GetFadeOut(ClipIndex);
    }

  }
}
