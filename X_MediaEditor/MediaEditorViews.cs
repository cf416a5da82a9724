using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

namespace MediaEditor
{
    /// <summary>
    /// The view of the audio/video sub-editor (ClipEditorAVModel): the ClipEditorVControl.
    /// </summary>
    public class ClipEditorVView : MediaEditorSubEditorView
    {
        private ClipEditorVControl _UserControl;

        public ClipEditorVView()
        {
            _UserControl = new ClipEditorVControl();
            _UserControl._View = this;
        }

        public ClipEditorAVModel _FCModel
        {
            get { return Model as ClipEditorAVModel; }
        }

        /// <summary>
        /// The view of the effect library below the editor, when one is nested.
        /// </summary>
        public ILowerLibraryView V_LowerLibrary
        {
            get
            {
                foreach (IView view in NestedViews)
                {
                    if (view is ILowerLibraryView)
                        return (ILowerLibraryView)view;
                }
                return null;
            }
        }

        public override string ViewName { get { return "ClipEditorV"; } }

        public override FrameworkElement UIElement { get { return _UserControl; } }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            if (_UserControl != null)
                _UserControl.DataContext = Model;
        }

        public override void Shutdown()
        {
            if (_UserControl != null)
            {
                _UserControl.DataContext = null;
                _UserControl._View = null;
            }
            base.Shutdown();
        }
    }

    /// <summary>
    /// The audio/video sub-editor in audio mode has the same view; it is the better match there.
    /// </summary>
    public class ClipEditorAViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new ClipEditorVView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            ClipEditorAVModel m = model as ClipEditorAVModel;
            if (m == null)
                return MvRanking.MisMatch;
            return m.bVideoMode ? MvRanking.PartialMatch : MvRanking.GoodMatch;
        }
    }

    /// <summary>
    /// The keyframes of the audio/video sub-editor, asked for with the hint "ClipEditorTimeline".
    /// </summary>
    public class ClipEditorTimelineViewFactory : IViewFactory
    {
        private class TimelineView : View
        {
            private readonly Braveren.NGStudio.EditorComponents.ClipEditorComponents.KeyframesControl _control =
                new Braveren.NGStudio.EditorComponents.ClipEditorComponents.KeyframesControl();

            public override FrameworkElement UIElement { get { return _control; } }

            public override void Initialize(MVCInfo info)
            {
                base.Initialize(info);
                ClipEditorAVModel m = Model as ClipEditorAVModel;
                _control.ItemsSource = m == null ? null : m.Keyframes;
            }
        }

        public IView Create(IModel model, MvViewHint hint)
        {
            return new TimelineView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return model is ClipEditorAVModel && "ClipEditorTimeline".Equals(hint.config) ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }

    /// <summary>
    /// The view of the image corrections sub-editor (ClipEditorImgModel). Its heads-up shows the
    /// panel of the tool being edited (the crop's or the straighten's), and its model's FullScreen
    /// opens the photo in an ImageFullScreenWindow, whose closing clears it.
    /// </summary>
    public class ClipEditorImgView : MediaEditorSubEditorView
    {
        private ClipEditorImgControl _UserControl = new ClipEditorImgControl();
        private ImageFullScreenWindow _fullScreenWindow;

        public override string ViewName { get { return "ImageEditor"; } }

        public override FrameworkElement UIElement { get { return _UserControl; } }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            _UserControl.DataContext = Model;
        }

        public override void Shutdown()
        {
            _UserControl.DataContext = null;
            base.Shutdown();
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ClipEditorImgModel model = Model as ClipEditorImgModel;
            if (model == null)
                return;
            if (e.PropertyName == "CurrentEffectItem")
                ShowToolPanel(model);
            else if (e.PropertyName == "FullScreen" && model.FullScreen && _fullScreenWindow == null)
            {
                _fullScreenWindow = new ImageFullScreenWindow();
                _fullScreenWindow.Preview.Source = model.ImageModel.UserImage;
                _fullScreenWindow.Closed += OnFullScreenWindowClosed;
                _fullScreenWindow.Show();
            }
        }

        private void OnFullScreenWindowClosed(object sender, EventArgs e)
        {
            _fullScreenWindow.Closed -= OnFullScreenWindowClosed;
            _fullScreenWindow = null;
            ClipEditorImgModel model = Model as ClipEditorImgModel;
            if (model != null)
                model.FullScreen = false;
        }

        /// <summary>
        /// The crop's panel (its values and preview) for a crop being edited, the straighten's
        /// (its angle, grid or ruler) for a straighten; none for another tool or none.
        /// </summary>
        private void ShowToolPanel(ClipEditorImgModel model)
        {
            ImageOperations operations = model.ImageModel.CurrentUserOperations;
            IImageOperator tool = model.CurrentEffectItem != null && operations.Count > 0 ? operations[0] : null;
            ImagePresenter presenter = _UserControl.Presenter;
            FrameworkElement panel = null;
            UIElement overlay;
            if (tool is ImageCrop && presenter.overlays.TryGetValue(tool, out overlay))
            {
                ClipEditorImgCropHeadsUp crop = new ClipEditorImgCropHeadsUp();
                if (crop.SetImagePresenter(presenter, overlay as CropFrame, (ImageCrop)tool))
                    panel = crop;
            }
            else if (tool is ImageStraighten && presenter.overlays.ContainsKey(tool))
            {
                ClipEditorImgStraightenHeadsUp straighten = new ClipEditorImgStraightenHeadsUp();
                if (straighten.SetImagePresenter(presenter))
                    panel = straighten;
            }
            _UserControl.HeadsUp.ParameterUI = panel;
        }

        /// <summary>
        /// Fades the editor in after the delay (ms); in init-only mode it is just shown.
        /// </summary>
        public void InitEaseIn(int AnimationIndex, int Delay, bool bInitOnly, Rect? MediaRect)
        {
            _UserControl.BeginAnimation(System.Windows.UIElement.OpacityProperty, null);
            if (bInitOnly)
            {
                _UserControl.Opacity = 1.0;
                return;
            }
            DoubleAnimation fade = new DoubleAnimation(0.0, 1.0, TimeSpan.FromMilliseconds(400));
            fade.BeginTime = TimeSpan.FromMilliseconds(Math.Max(0, Delay));
            _UserControl.BeginAnimation(System.Windows.UIElement.OpacityProperty, fade);
        }
    }

    /// <summary>
    /// The caption entry of the heads-up display: Enter (or leaving the box) enters the caption.
    /// </summary>
    public class MediaEditorHeadsUpCaption : UserControl
    {
        private readonly TextBox _box = new TextBox { MinWidth = 200 };

        public MediaEditorHeadsUpCaption()
        {
            Content = _box;
            _box.KeyDown += (sender, e) => { if (e.Key == Key.Enter) OnCaptionEntered(); };
            _box.LostKeyboardFocus += (sender, e) => OnCaptionEntered();
        }

        public string Caption
        {
            get { return _box.Text; }
            set { _box.Text = value; }
        }

        public event EventHandler CaptionEntered;

        private void OnCaptionEntered()
        {
            if (CaptionEntered != null)
                CaptionEntered(this, EventArgs.Empty);
        }
    }

    /// <summary>
    /// The RGB panel over the editor: the levels of the colour channels of the sub-editor's
    /// preview frame (PreviewFrame of its data context), one curve each for red, green and blue,
    /// of how many pixels have each value from 0 to 255.
    /// </summary>
    public class MediaEditorRGBPanel : UserControl
    {
        public static readonly DependencyProperty FrameProperty = DependencyProperty.Register("Frame", typeof(BitmapSource), typeof(MediaEditorRGBPanel),
            new PropertyMetadata(null, (d, e) => ((MediaEditorRGBPanel)d).UpdateLevels()));

        private readonly Polyline[] _curves =
        {
            new Polyline { Stroke = Brushes.Red },
            new Polyline { Stroke = Brushes.Lime },
            new Polyline { Stroke = Brushes.Blue },
        };

        public MediaEditorRGBPanel()
        {
            Width = 256;
            Height = 100;
            HorizontalAlignment = HorizontalAlignment.Left;
            VerticalAlignment = VerticalAlignment.Top;
            Grid grid = new Grid { Background = new SolidColorBrush(Color.FromArgb(0x80, 0, 0, 0)) };
            foreach (Polyline curve in _curves)
                grid.Children.Add(curve);
            Content = grid;
            SetBinding(FrameProperty, new Binding("PreviewFrame"));
        }

        public BitmapSource Frame
        {
            get { return (BitmapSource)GetValue(FrameProperty); }
            set { SetValue(FrameProperty, value); }
        }

        /// <summary>
        /// Counts the channel values of the frame, made at most 256 pixels wide; a curve runs from
        /// value 0 to 255, one pixel each, and reaches the top of the panel at the most frequent
        /// value of any channel.
        /// </summary>
        private void UpdateLevels()
        {
            BitmapSource frame = Frame;
            if (frame == null || frame.PixelWidth == 0 || frame.PixelHeight == 0)
            {
                foreach (Polyline curve in _curves)
                    curve.Points = new PointCollection();
                return;
            }

            double scale = Math.Min(1.0, 256.0 / frame.PixelWidth);
            BitmapSource pixelsSource = new FormatConvertedBitmap(new TransformedBitmap(frame, new ScaleTransform(scale, scale)), PixelFormats.Bgra32, null, 0);
            int stride = pixelsSource.PixelWidth * 4;
            byte[] pixels = new byte[stride * pixelsSource.PixelHeight];
            pixelsSource.CopyPixels(pixels, stride, 0);

            int[,] levels = new int[3, 256];
            for (int i = 0; i < pixels.Length; i += 4)
            {
                levels[0, pixels[i + 2]]++;
                levels[1, pixels[i + 1]]++;
                levels[2, pixels[i]]++;
            }
            int max = 1;
            foreach (int count in levels)
                max = Math.Max(max, count);

            for (int channel = 0; channel < 3; channel++)
            {
                PointCollection points = new PointCollection();
                for (int value = 0; value < 256; value++)
                    points.Add(new Point(value, Height * (1.0 - (double)levels[channel, value] / max)));
                _curves[channel].Points = points;
            }
        }
    }

    /// <summary>
    /// The pan and zoom preview: the preview frame of the model in its data context.
    /// </summary>
    public class PanAndZoomPreviewControl : UserControl
    {
        public PanAndZoomPreviewControl()
        {
            Image image = new Image();
            image.SetBinding(Image.SourceProperty, new Binding("PreviewFrame"));
            Content = image;
        }
    }
}
