using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Braveren.TaltaNia;

// The default styles of this assembly's controls (the drop zone's) are in Themes/Generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]

namespace Braveren.NGStudio.EditorComponents.Util
{
    using ICommand = System.Windows.Input.ICommand;

    /// <summary>
    /// The kinds of media a drop zone accepts (Photo is another name of Still).
    /// </summary>
    [Flags]
    public enum DropZoneControlMedia
    {
        None = 0,
        Video = 0x1,
        Audio = 0x2,
        Still = 0x4,
        Photo = Still
    }

    /// <summary>
    /// One effect shown on a drop zone: its name, and the command that deletes it with Index as
    /// parameter.
    /// </summary>
    public class BraverenDropzoneBaseFilterInfo
    {
        public string Name { get; set; }
        public ICommand DeleteCommand { get; set; }
        public int Index { get; set; }
    }

    /// <summary>
    /// Base of the drop zone controls: the state their template binds to (mute, scrubbing, the
    /// effects and the commands) and the template parts they fill (PART_PreviewBorder,
    /// PART_ThumbnailBorder, PART_SliderBorder, PART_Slider, PART_MuteButton). Their style and
    /// template are this class's, in Themes/Generic.xaml.
    /// </summary>
    public class BraverenDropzoneBase : Control, INotifyPropertyChanged
    {
        static BraverenDropzoneBase()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BraverenDropzoneBase), new FrameworkPropertyMetadata(typeof(BraverenDropzoneBase)));
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected Border _previewBorder;
        protected Border _thumbnailBorder;
        protected Border _sliderBorder;
        protected RangeBase _slider;
        protected ButtonBase _muteButton;

        private ICommand _clearMediaCommand;
        private ICommand _deleteEffectsCommand;

        public static readonly DependencyProperty MuteProperty =
            DependencyProperty.Register("Mute", typeof(bool), typeof(BraverenDropzoneBase), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty IsScrubbingProperty =
            DependencyProperty.Register("IsScrubbing", typeof(bool), typeof(BraverenDropzoneBase), new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault));

        public static readonly DependencyProperty FilterInfoListProperty =
            DependencyProperty.Register("FilterInfoList", typeof(List<BraverenDropzoneBaseFilterInfo>), typeof(BraverenDropzoneBase));

        public bool Mute
        {
            get { return (bool)GetValue(MuteProperty); }
            set { SetValue(MuteProperty, value); }
        }

        /// <summary>
        /// True while a series of changes is made of which only the last one counts.
        /// </summary>
        public bool IsScrubbing
        {
            get { return (bool)GetValue(IsScrubbingProperty); }
            set { SetValue(IsScrubbingProperty, value); }
        }

        public List<BraverenDropzoneBaseFilterInfo> FilterInfoList
        {
            get { return (List<BraverenDropzoneBaseFilterInfo>)GetValue(FilterInfoListProperty); }
            set { SetValue(FilterInfoListProperty, value); }
        }

        public ICommand ClearMediaCommand
        {
            get { return _clearMediaCommand; }
            set { _clearMediaCommand = value; OnPropertyChanged("ClearMediaCommand"); }
        }

        public ICommand DeleteEffectsCommand
        {
            get { return _deleteEffectsCommand; }
            set { _deleteEffectsCommand = value; OnPropertyChanged("DeleteEffectsCommand"); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _previewBorder = GetTemplateChild("PART_PreviewBorder") as Border;
            _thumbnailBorder = GetTemplateChild("PART_ThumbnailBorder") as Border;
            _sliderBorder = GetTemplateChild("PART_SliderBorder") as Border;
            _slider = GetTemplateChild("PART_Slider") as RangeBase;
            _muteButton = GetTemplateChild("PART_MuteButton") as ButtonBase;
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The thumbnail of a drop zone: the frame of its source at Position.
    /// </summary>
    public class DropZoneThumbnail : BaseReloadableThumbnail
    {
        public static readonly DependencyProperty PositionProperty =
            DependencyProperty.Register("Position", typeof(MTime), typeof(DropZoneThumbnail), new UIPropertyMetadata(new MTime(0)));

        public MTime Position
        {
            get { return (MTime)GetValue(PositionProperty); }
            set { SetValue(PositionProperty, value); }
        }

        protected override void SetImageParametersOverride(ref ImageParameters imgParam, ref ThumbnailRequestOptions requestOptions)
        {
            imgParam.Position = Position;
            base.SetImageParametersOverride(ref imgParam, ref requestOptions);
        }
    }
}
