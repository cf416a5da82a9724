using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Smart
{
  /// <summary>
  /// List entry for one clip. Every display property is derived from the clip in SetProperies, both
  /// on construction and on Refresh. Items sort by Index.
  /// </summary>
  public class MediaItem : Model, IComparable
  {
    private const string _soundstageTitleDelimiter = " - ";

    // Value converter to convert seconds into a time string
    private readonly ValueConverterSecondsToTime s_t_conv = new ValueConverterSecondsToTime();

    // Reference to the SmartModel
    private SmartModel _smartModel;
    private IBaseClip _clip;
    // Is set to true if the clip contains video
    private bool _isVideo;
    // Is set to true if the clip is a still image
    private bool _isPicture;
    // Is set to true if the clip contains audio
    private bool _isAudio;

    private uint _index;
    private string _metaDataXml = string.Empty;
    private string _fullFilePath;
    private string _title;
    private string _toolTip;
    private string _author;
    private double _duration;
    private string _durationStr;
    private IImageSource _imgSource;

    // delimiters for XML string
    private readonly char[] _delimiters = new char[] { '\r', '\n' };

    public MediaItem(SmartModel model, IBaseClip clip, uint index)
    {
      // Defaults go first so FilePath and FileNameExtension never see a null path when no media
      // object is found.
      FullFilePath = string.Empty;

      IsAudio = false;
      IsPicture = false;
      IsVideo = false;
      ToolTip = string.Empty;
      Title = string.Empty;
      Author = string.Empty;
      Duration = 0;
      DurationStr = string.Empty;
      ImgSource = null;
      MediaObject = null;
      SoundstageVariation = null;

      // SmartModel and Clip must be set before SetProperies, because FrameRate reads the model and
      // SetDuration reads the clip.
      SmartModel = model;
      Clip = clip;
      Index = index;

      SetProperies();

      ShowPreviewCommand = new ModelCommand(ExecuteShowPreviewCommand, CanShowPreviewCommand);
      OpenEditorCommand = new ModelCommand(ExecuteOpenEditorCommand, CanOpenEditorCommand);
    }

    public SmartModel SmartModel
    {
      get { return _smartModel; }
      private set
      {
        _smartModel = value;
        OnPropertyChanged("SmartModel");
      }
    }

    /// <summary>
    /// The main data for this media item.
    /// </summary>
    public IBaseClip Clip
    {
      get { return _clip; }
      private set
      {
        _clip = value;
        OnPropertyChanged("Clip");
        OnPropertyChanged("ClipId");
        OnPropertyChanged("Position");
        OnPropertyChanged("MarkIn");
        OnPropertyChanged("MarkOut");
      }
    }

    /// <summary>
    /// Throws when Clip is null.
    /// </summary>
    public ID ClipId { get { return Clip.ObjectId; } }

    /// <summary>
    /// True if media item is the video
    /// </summary>
    public bool IsVideo
    {
      get { return _isVideo; }
      private set
      {
        if (_isVideo != value)
        {
          _isVideo = value;
          OnPropertyChanged("IsVideo");
        }
      }
    }

    /// <summary>
    /// True if media item is still image
    /// </summary>
    public bool IsPicture
    {
      get { return _isPicture; }
      private set
      {
        if (_isPicture != value)
        {
          _isPicture = value;
          OnPropertyChanged("IsPicture");
        }
      }
    }

    /// <summary>
    /// True if media item is audio data
    /// </summary>
    public bool IsAudio
    {
      get { return _isAudio; }
      private set
      {
        if (_isAudio != value)
        {
          _isAudio = value;
          OnPropertyChanged("IsAudio");
        }
      }
    }

    /// <summary>
    /// Count index of the media item including the first 0
    /// </summary>
    public uint Index
    {
      get { return _index; }
      private set
      {
        if (_index != value)
        {
          _index = value;
          OnPropertyChanged("Index");
          OnPropertyChanged("Number");
        }
      }
    }

    /// <summary>
    /// Count index of the media item with the first item starts with 1
    /// </summary>
    public uint Number { get { return Index + 1; } }

    /// <summary>
    /// Path to the data in file system (example: C:\MyMedia\test.mxf) or
    /// name of the clip in the AssetDB for picture soundstagings (example: Image-9f8b68b2-a090-4456-beb3-c71f09afd8e0)
    /// </summary>
    public String FullFilePath
    {
      get { return _fullFilePath; }
      private set
      {
        _fullFilePath = value;
        OnPropertyChanged("FullFilePath");
        OnPropertyChanged("FilePath");
        OnPropertyChanged("FileNameExtension");
      }
    }

    /// <summary>
    /// File name only, e.g. C:\MyMedia\test.mxf gives test.mxf. For picture slides it is the asset
    /// name.
    /// </summary>
    public String FilePath { get { return System.IO.Path.GetFileName(FullFilePath); } }

    /// <summary>
    /// Uppercase of the file name extension name or empty string if there is no file name extension
    /// </summary>
    public String FileNameExtension
    {
      get
      {
        // Text after the last dot, upper-cased. test.mxf gives MXF, clip.final.mov gives MOV, and
        // a name without a dot gives an empty string.
        int strPos = FullFilePath.LastIndexOf('.');
        string nameExt = strPos >= 0 ? FullFilePath.Substring(strPos + 1).ToUpper() : "";
        return nameExt;
      }
    }

    public string Title
    {
      get { return _title; }
      private set
      {
        _title = value;
        OnPropertyChanged("Title");
      }
    }

    /// <summary>
    /// Tooltip text contains title and duration
    /// </summary>
    public string ToolTip
    {
      get { return _toolTip; }
      private set
      {
        _toolTip = value;
        OnPropertyChanged("ToolTip");
      }
    }

    public string Author
    {
      get { return _author; }
      private set
      {
        _author = value;
        OnPropertyChanged("Author");
      }
    }

    /// <summary>
    /// Duration of the media items in seconds
    /// </summary>
    public Double Duration
    {
      get { return _duration; }
      private set
      {
        _duration = value;
        OnPropertyChanged("Duration");
      }
    }

    /// <summary>
    /// Duration of the media items in time code string (the user's duration frame rate)
    /// </summary>
    public string DurationStr
    {
      get { return _durationStr; }
      private set
      {
        _durationStr = value;
        OnPropertyChanged("DurationStr");
      }
    }

    /// <summary>
    /// Image source interface of the media to get a preview thumbnail image
    /// </summary>
    public IImageSource ImgSource
    {
      get { return _imgSource; }
      private set
      {
        _imgSource = value;
        OnPropertyChanged("ImgSource");
        OnPropertyChanged("Position");
        OnPropertyChanged("MarkIn");
        OnPropertyChanged("MarkOut");
      }
    }

    /// <summary>
    /// Position of the thumbnail
    /// </summary>
    public MTime Position { get { return MarkIn; } }

    /// <summary>
    /// Position of the in frame
    /// </summary>
    public MTime MarkIn { get { return IsPicture ? MTime.Zero : Clip.ClipIn; } }

    /// <summary>
    /// Position of the out frame
    /// </summary>
    public MTime MarkOut { get { return IsPicture ? MTime.Zero : Clip.ClipOut; } }

    /// <summary>
    /// Current Soundstage variation for picture slides
    /// </summary>
    private ISoundstageVariation SoundstageVariation { get; set; }

    /// <summary>
    /// Media object if the media stored in the file system or on your computer
    /// </summary>
    private IMediaObject MediaObject { get; set; }

    public void Refresh( IEnumerable<ObjectChangedInfo> changedInfos, ViewChangeStates changeState )
    {
      SetProperies();
    }

    /// <summary>
    /// Order matters. Categories feed the media object and the duration. The media object feeds the
    /// path and the metadata. Title and duration feed the tooltip. The XML must be read before
    /// Author.
    /// </summary>
    private void SetProperies()
    {
      SetSoundstageVariation();
      SetCategories();
      SetMediaObject();
      SetFullFilePath();
      SetDuration();
      SetTitle();
      SetToolTip();

      _metaDataXml = GetMetaDataXml();
      Author = GetMetaData( "Author" );

      if (Clip != null) ImgSource = Clip.As<IImageSource>();
    }

    /// <summary>
    /// Gets the soundstage variation of this media item
    /// </summary>
    private void SetSoundstageVariation()
    {
      if (Clip != null)
        SoundstageVariation = Clip.As<ISoundstageVariation>();
    }

    /// <summary>
    /// Sets the media types according the content category
    /// </summary>
    private void SetCategories()
    {
      if (Clip == null) return;
      var cat = Clip.As<ICategories>();
      if (cat == null) return;

      // Audio only when the categories are exactly Audio; a clip with both audio and video counts
      // as video or picture.
      IsAudio = cat.Categories == SourceCategories.Audio;
      if ((cat.Categories & SourceCategories.Video) == 0) return;
      
      // An infinite clip duration marks a still picture.
      if (Clip.ClipDuration.IsInfinity)
      {
        IsPicture = true;
      }
      else
      {
        IsVideo = true;
      }
    }

    /// <summary>
    /// Get the media object (referenced by IMediaExtern) of this item
    /// </summary>
    private void SetMediaObject()
    {
      if (Clip == null) return;
      
      var mediaExtern = Clip.As<IMediaExtern>();
      if (mediaExtern == null) return;

      // Which stream is requested depends on IsAudio, so SetCategories must run first.
      MediaObject = mediaExtern.GetMediaObject(IsAudio ? SourceCategories.Audio : SourceCategories.Video);
      MediaObject.IsLocked(true);
    }

    private void SetFullFilePath()
    {
      if (MediaObject == null) return;
      FullFilePath = MediaObject.TargetPath;
    }

    /// <summary>
    /// Gets the duration string (TC) of this media item by the user's frame rate
    /// or format string of an inifnite sign in case of still images
    /// </summary>
    private void SetDuration()
    {
      // Stays zero for a non-picture with infinite duration, or when no project settings inspector
      // exists. A soundstage variation's default duration wins over the clip's.
      var clipDuration = MTime.Zero;

      if (SoundstageVariation == null)
      {
        if (!Clip.ClipDuration.IsInfinity)
        {
          clipDuration = Clip.ClipDuration;
        }
        else if (IsPicture)
        {
          // Infinite clip duration is applicable for stills.
          // It allows us to get the default clip duration defined in the project settings.
          var psi = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
          if (psi != null)
          {
            clipDuration = new MTime(psi.DefaultStillsDuration);
          }
        }
      }
      else
      {
        clipDuration = SoundstageVariation.DefaultDuration;
      }

      // Duration keeps the exact seconds; only DurationStr is rounded to frames.
      Duration = (double)clipDuration;

      double frameRate = FrameRate;
      // Without a positive frame rate the duration is shown unrounded.
      if (!double.IsNaN(frameRate) && frameRate > 0)
      {
        var alignedDuration = new MTime((double)clipDuration).Align(1 / FrameRate);
        // Rounds up to a whole frame: if alignment lands below the exact value, one frame is
        // added. At 25 fps, 1.01 s aligned to 1.00 s is shown as 1.04 s.
        clipDuration = alignedDuration < clipDuration ? alignedDuration + (MTime)(1 / FrameRate) : alignedDuration;
      }

      DurationStr = s_t_conv.Convert(clipDuration.Seconds, typeof(string), FrameRate, null) as string;
    }

    private void SetTitle()
    {
      // A soundstage variation's name takes precedence over the file name.
      Title = SoundstageVariation != null ? SoundstageVariation.Name : FilePath;
    }

    private void SetToolTip()
    {
      if (Clip == null)
        return;

      // Stills and infinite durations show only the title. Others append the duration after two
      // spaces.
      if (IsPicture || Double.IsInfinity(Duration))
        ToolTip = Title;
      else
        ToolTip = Title + "  " + DurationStr;
    }

    /// <summary>
    /// Gets the XML formated metadata string from this media item
    /// </summary>
    /// <returns>Unchangeable string containing the metadata maintained by Braveren</returns>
    private string GetMetaDataXml()
    {
      if (MediaObject != null)
      {
        var mediaMetaData = MediaObject.As<IMediaMetaData>();
        if (mediaMetaData != null)
          return mediaMetaData.GetInfo(MediaMetaDataCategory.Asset);
      }
      return string.Empty;
    }

    /// <summary>
    /// Gets the metadata value for the specified attribute
    /// </summary>
    /// <param name="attributeName">Attribute name (example: "Author")</param>
    /// <returns>Value if the attribute was found or empty string</returns>
    private string GetMetaData( string attributeName )
    {
      if (!string.IsNullOrEmpty( _metaDataXml ))
      {
        var doc = new System.Xml.XmlDocument();
        // No external resources are resolved while loading the metadata.
        doc.XmlResolver = null;
        try
        {
          // On a parse error the document stays empty, so the lookup below finds nothing and an
          // empty string is returned.
          doc.LoadXml( _metaDataXml );
        }
        catch (System.Xml.XmlException ex)
        {
          DebugLog.Trace( DebugUser.Af.Default.Error, string.Format( "Exception occurred while parsing MediaItem metadata:\n{0}", ex.Message ) );
        }

        // Meta element directly below the root, whatever the root is named; only the first match
        // is read.
        var meta = doc.SelectSingleNode( "/*/Meta" );

        if (meta != null && meta.Attributes != null && meta.Attributes[attributeName] != null)
          return meta.Attributes[attributeName].Value;
      }
      return string.Empty;
    }

    /// <summary>
    /// Gets the user frame rate or zero if it was not found or it is not applicable for this item
    /// </summary>
    private double FrameRate
    {
      get
      {
        // Frame length comes from the project's video settings. It falls back to the default video
        // format when unassigned, infinite or zero. Example: 0.04 s gives 25 fps.
        if (SmartModel == null) return 0;

        // video project-specific
        MTime frameLength = SmartModel.VideoSettings.FrameLength;
        if (!frameLength.IsAssigned || frameLength.IsInfinity || frameLength.Seconds == 0)
        {
          var psInspector = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
          if (psInspector == null) return 0;
          frameLength = psInspector.DefaultVideoFormat.FrameLength;
        }

        // user generic
        if (frameLength.Seconds > 0)
        {
          return 1 / frameLength.Seconds;
        }

        return 0;
      }
    }
    
    /// <summary>
    /// Orders by Index only. Throws ArgumentException for null or anything that is not a MediaItem.
    /// </summary>
    public int CompareTo(object obj)
    {
      var other = obj as MediaItem;
      if (other == null)
        throw new ArgumentException();

      if (Index < other.Index)
        return -1;

      if (Index > other.Index)
        return 1;

      return 0;
    }
      
    public ModelCommand ShowPreviewCommand { get; private set; }
    public ModelCommand OpenEditorCommand { get; private set; }

    protected virtual void ExecuteShowPreviewCommand(object parameter)
    {
      // Both selections are cleared so only this item is selected when the preview starts.
      SmartModel.SelectedAudioItems.Clear();
      SmartModel.SelectedVideoItems.Clear();
      if (IsAudio)
      {
        SmartModel.SelectionAudioModel.AddItem(Index);
      }
      else
      {
        SmartModel.SelectionVideoModel.AddItem(Index);
      }
      SmartModel.ExecBarToolAction(OutAction.PreviewClip, Clip);
    }

    protected virtual bool CanShowPreviewCommand(object parameter)
    {
      return true;
    }

    protected virtual void ExecuteOpenEditorCommand(object parameter)
    {
      // Only the media kind is passed; which clip is edited is left to the model.
      SmartModel.TryToEditMediaSource(IsAudio);
    }

    protected virtual bool CanOpenEditorCommand(object parameter)
    {
      return true;
    }
  }

  /// <summary>
  /// Items are equal only when both Index and ClipId match. The hash combines the same two fields,
  /// so equal items hash alike. A null y throws ArgumentException.
  /// </summary>
  public class MediaItemEqualityComparer : IEqualityComparer<MediaItem>
  {
    public bool Equals(MediaItem x, MediaItem y)
    {
      return x.CompareTo(y) == 0 && x.ClipId == y.ClipId;
    }

    public int GetHashCode(MediaItem obj)
    {
      return obj.Index.GetHashCode() ^ obj.ClipId.GetHashCode();
    }
  }
}
