using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public partial class ImageOperations
    {
        /// <summary>
        /// Raised after an operator was added, removed or replaced.
        /// </summary>
        public event EventHandler Changed;

        private void OnChanged()
        {
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        protected override void InsertItem(int index, IImageOperator item) { base.InsertItem(index, item); OnChanged(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); OnChanged(); }
        protected override void SetItem(int index, IImageOperator item) { base.SetItem(index, item); OnChanged(); }
        protected override void ClearItems() { base.ClearItems(); OnChanged(); }
    }

    /// <summary>
    /// The model of the photo editor's image: the original image, the operators applied to it
    /// (UserOperations) and the one being edited (CurrentUserOperations), the before/after split
    /// and the quarter turns.
    /// </summary>
    public class ImagePresenterModel : Model, IImageOperatorOvelayControlHost
    {
        private readonly ImageOperations _userOperations = new ImageOperations();
        private readonly ImageOperations _currentUserOperations = new ImageOperations();
        private readonly List<OperatorId> _processingOrder = new List<OperatorId> { ImageOperator.Image2dID, ImageOperator.ImageCorrectionID, ImageOperator.RedEyeID };
        private readonly StateModelCommand _splitCommand;
        private readonly StateModelCommand _rotateLeftCommand;
        private readonly StateModelCommand _rotateRightCommand;
        private BitmapSource _originalImage;
        private string _originalFileName;
        private bool _splitActive;

        public ImagePresenterModel()
        {
            _splitCommand = new StateModelCommand(p => SplitActive = !SplitActive, p => OriginalImage != null, false);
            _rotateLeftCommand = new StateModelCommand(p => Rotate(false), p => OriginalImage != null, false);
            _rotateRightCommand = new StateModelCommand(p => Rotate(true), p => OriginalImage != null, false);
            _userOperations.Changed += (sender, e) => OnPropertyChanged("UserImage");
            _currentUserOperations.Changed += (sender, e) => { OnPropertyChanged("CurrentUserOperations"); OnPropertyChanged("UserImage"); };
        }

        public PanAndZoomCalculator PnZ { get; set; }

        public BitmapSource OriginalImage
        {
            get { return _originalImage; }
            set
            {
                _originalImage = value;
                if (PnZ != null && value != null)
                    PnZ.OriginalContentSize = OriginalImageSize;
                _splitCommand.OnCanExecuteChanged();
                _rotateLeftCommand.OnCanExecuteChanged();
                _rotateRightCommand.OnCanExecuteChanged();
                OnPropertyChanged("OriginalImage");
                OnPropertyChanged("UserImage");
            }
        }

        /// <summary>
        /// Setting a file name loads the image of the file; an unreadable file leaves no image.
        /// </summary>
        public string OriginalFileName
        {
            get { return _originalFileName; }
            set
            {
                _originalFileName = value;
                BitmapSource image = null;
                try
                {
                    BitmapImage bitmap = new BitmapImage();
                    bitmap.BeginInit();
                    bitmap.CacheOption = BitmapCacheOption.OnLoad;
                    bitmap.UriSource = new Uri(value, UriKind.RelativeOrAbsolute);
                    bitmap.EndInit();
                    bitmap.Freeze();
                    image = bitmap;
                }
                catch (Exception e)
                {
                    Console.WriteLine("ImagePresenterModel: cannot load " + value + ": " + e.Message);
                }
                OriginalImage = image;
                OnPropertyChanged("OriginalFileName");
            }
        }

        public Size OriginalImageSize
        {
            get { return _originalImage == null ? Size.Empty : new Size(_originalImage.PixelWidth, _originalImage.PixelHeight); }
        }

        public ImageOperations UserOperations { get { return _userOperations; } }
        public ImageOperations CurrentUserOperations { get { return _currentUserOperations; } }

        /// <summary>
        /// The order in which the engine applies the corrections of the photo editor.
        /// </summary>
        public IList<OperatorId> ProcessingOrder { get { return _processingOrder; } }

        public Rect PreviewCropRect { get { return Rect.Empty; } }

        /// <summary>
        /// The original image with the applied operators and the one being edited.
        /// </summary>
        public BitmapSource UserImage
        {
            get { return GetUserImage(new List<OperatorId>()); }
        }

        /// <summary>
        /// The user image without the operators of the IDs (applied or being edited).
        /// </summary>
        public BitmapSource GetUserImage(ICollection<OperatorId> leftOut)
        {
            ImageOperations all = new ImageOperations();
            foreach (ImageOperations list in new[] { _userOperations, _currentUserOperations })
            {
                foreach (IImageOperator op in list)
                {
                    if (!leftOut.Contains(op.ID))
                        all.Add(op);
                }
            }
            ImageViewer viewer = new ImageViewer { Source = _originalImage, UserOperations = all };
            viewer.TransformPreview();
            return viewer.ResultImage;
        }

        public bool SplitActive
        {
            get { return _splitActive; }
            set
            {
                if (_splitActive == value)
                    return;
                _splitActive = value;
                _splitCommand.State = value;
                OnPropertyChanged("SplitActive");
            }
        }

        public System.Windows.Input.ICommand SplitCommand { get { return _splitCommand; } }
        public System.Windows.Input.ICommand RotateLeftCommand { get { return _rotateLeftCommand; } }
        public System.Windows.Input.ICommand RotateRightCommand { get { return _rotateRightCommand; } }

        /// <summary>
        /// Puts the operator into the applied ones, in place of the latest one of its ID.
        /// </summary>
        public void AddOperatorToUserOperations(IImageOperator op)
        {
            if (op == null)
                return;
            int index = _userOperations.GetLatestInstanceIndex(op.ID);
            if (index == -1)
                _userOperations.Add(op);
            else
                _userOperations[index] = op;
        }

        public void AddOperatorToUserOperations(ImageOperations ops)
        {
            foreach (IImageOperator op in ops)
                AddOperatorToUserOperations(op);
        }

        /// <summary>
        /// Ends the editing of the operator: it replaces the applied one of its ID. changed tells
        /// whether that changed the processing (the settings differ, or a new operator does
        /// something).
        /// </summary>
        public void ApplyCurrentUserOperation(IImageOperator op, ref bool changed)
        {
            _currentUserOperations.Remove(op);
            int index = _userOperations.GetLatestInstanceIndex(op.ID);
            IImageOperator old = index == -1 ? null : _userOperations[index];
            changed = old == null ? DoesSomething(op) : SettingsOf(op) != SettingsOf(old);
            if (changed || old == null)
                AddOperatorToUserOperations(op);
        }

        /// <summary>
        /// Whether a new operator changes the image at all.
        /// </summary>
        private static bool DoesSomething(IImageOperator op)
        {
            if (op is ImageCrop) return ((ImageCrop)op).IsActive;
            if (op is ImageRotate) return ((ImageRotate)op).IsActive;
            if (op is ImageStraighten) return ((ImageStraighten)op).IsActive;
            if (op is ImageRedEye) return !((ImageRedEye)op).Rect.IsEmpty;
            if (op is RTFxImageOperator) return ((RTFxImageOperator)op).IsActive;
            return true;
        }

        /// <summary>
        /// The settings of an operator as text, for comparison.
        /// </summary>
        private static string SettingsOf(IImageOperator op)
        {
            string text = op.IsUserDisabled.ToString();
            IImageOperatorParameters parameters = op as IImageOperatorParameters;
            if (parameters != null)
                foreach (Braveren.AppFramework.ValuePropertyBase property in parameters.Parameters)
                    text += "|" + property.ValueToText();
            if (op is ImageCrop)
                text += "|" + ((ImageCrop)op).CropRect;
            if (op is ImageRedEye)
                text += "|" + ((ImageRedEye)op).Rect;
            if (op is RTFxImageOperator && ((RTFxImageOperator)op).EffectProperty != null)
                text += "|" + ((RTFxImageOperator)op).EffectProperty.GetHashCode();
            return text;
        }

        /// <summary>
        /// A quarter turn of the image, kept in the applied rotate operator.
        /// </summary>
        private void Rotate(bool right)
        {
            ImageRotate rotate = null;
            int index = _userOperations.GetLatestInstanceIndex<ImageRotate>();
            if (index != -1)
                rotate = (ImageRotate)_userOperations[index];
            else
                _userOperations.Insert(0, rotate = new ImageRotate());
            if (right)
                rotate.RotateRight();
            else
                rotate.RotateLeft();
            OnPropertyChanged("UserImage");
            OnPropertyChanged("Rotate");
        }
    }

    /// <summary>
    /// Shows the image of its model, with the overlays of the operators being edited: the crop
    /// frame over the image the crop cuts, the straighten frame over the whole presenter. The
    /// image leaves out the operators that have an overlay, so it shows what they work on.
    /// </summary>
    public class ImagePresenter : ContentControl
    {
        public static readonly DependencyProperty MyModelProperty = DependencyProperty.Register("MyModel", typeof(ImagePresenterModel), typeof(ImagePresenter),
            new PropertyMetadata(null, (d, e) => ((ImagePresenter)d).OnMyModelChanged((ImagePresenterModel)e.OldValue)));

        public readonly Dictionary<IImageOperator, UIElement> overlays = new Dictionary<IImageOperator, UIElement>();

        private readonly Grid _grid = new Grid();
        private readonly Rectangle _image = new Rectangle();
        private Size _shownSize = Size.Empty;

        public ImagePresenter()
        {
            _grid.Children.Add(_image);
            Content = _grid;
            SizeChanged += (sender, e) => SizeOverlays();
        }

        public ImagePresenterModel MyModel
        {
            get { return (ImagePresenterModel)GetValue(MyModelProperty); }
            set { SetValue(MyModelProperty, value); }
        }

        private void OnMyModelChanged(ImagePresenterModel old)
        {
            if (old != null)
                old.PropertyChanged -= OnModelPropertyChanged;
            if (MyModel != null)
                MyModel.PropertyChanged += OnModelPropertyChanged;
            Refresh();
        }

        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "UserImage" || e.PropertyName == "CurrentUserOperations")
                Refresh();
        }

        private static UIElement CreateOverlay(IImageOperator op)
        {
            if (op is ImageCrop)
                return new CropFrame();
            if (op is ImageStraighten)
                return new StraightenFrame();
            return null;
        }

        /// <summary>
        /// Closes the overlays, shows the image again and opens an overlay for each operator
        /// being edited that has one.
        /// </summary>
        private void Refresh()
        {
            foreach (KeyValuePair<IImageOperator, UIElement> pair in overlays)
            {
                ((IImageOperatorOvelayControl)pair.Value).Close();
                _grid.Children.Remove(pair.Value);
            }
            overlays.Clear();
            if (MyModel == null)
            {
                _image.Fill = null;
                return;
            }

            List<OperatorId> overlaid = new List<OperatorId>();
            foreach (IImageOperator op in MyModel.CurrentUserOperations)
            {
                UIElement overlay = CreateOverlay(op);
                if (overlay != null)
                {
                    overlays[op] = overlay;
                    overlaid.Add(op.ID);
                }
            }

            BitmapSource shown = MyModel.GetUserImage(overlaid);
            _shownSize = shown == null ? Size.Empty : new Size(shown.PixelWidth, shown.PixelHeight);
            _image.Fill = shown == null ? null : new ImageBrush(shown) { Stretch = Stretch.Uniform };

            foreach (KeyValuePair<IImageOperator, UIElement> pair in overlays)
            {
                IImageOperatorOvelayControl control = (IImageOperatorOvelayControl)pair.Value;
                control.SetModel(MyModel);
                _grid.Children.Add(pair.Value);
                control.Init(pair.Key, this, _image);
            }
            SizeOverlays();
        }

        /// <summary>
        /// The crop frame covers the image as the presenter shows it (fitted, centered); the
        /// straighten frame covers the presenter, and reads its place from Canvas.Left and Top.
        /// </summary>
        private void SizeOverlays()
        {
            foreach (UIElement overlay in overlays.Values)
            {
                FrameworkElement element = (FrameworkElement)overlay;
                Size size = new Size(ActualWidth, ActualHeight);
                if (overlay is CropFrame && _shownSize.Width > 0 && _shownSize.Height > 0)
                {
                    double scale = Math.Min(ActualWidth / _shownSize.Width, ActualHeight / _shownSize.Height);
                    size = new Size(_shownSize.Width * scale, _shownSize.Height * scale);
                }
                element.Width = size.Width;
                element.Height = size.Height;
                Canvas.SetLeft(element, 0);
                Canvas.SetTop(element, 0);
            }
        }
    }

    /// <summary>
    /// The overlay of the crop: the kept rectangle drawn over the image it cuts, hidden while the
    /// result is previewed. Dragging over the image draws a new rectangle.
    /// </summary>
    public class CropFrame : UserControl, IImageOperatorOvelayControl
    {
        private readonly Canvas _canvas = new Canvas();
        private readonly Rectangle _frame = new Rectangle { Stroke = Brushes.White, StrokeThickness = 1 };
        private IImageOperatorOvelayControlHost _model;
        private ImageCrop _crop;
        private bool _showPreview;
        private Point _dragStart;

        public CropFrame()
        {
            _canvas.Children.Add(_frame);
            Content = _canvas;
            Background = Brushes.Transparent;
            Cursor = System.Windows.Input.Cursors.Cross;
            SizeChanged += (sender, e) => UpdateFrame();
        }

        public bool ShowPreview
        {
            get { return _showPreview; }
            set
            {
                _showPreview = value;
                _frame.Visibility = value ? Visibility.Hidden : Visibility.Visible;
            }
        }

        public void SetModel(IImageOperatorOvelayControlHost pm)
        {
            _model = pm;
        }

        public bool Init(IImageOperator op, UIElement TheParent, UIElement TheImage)
        {
            _crop = op as ImageCrop;
            if (_crop == null)
                return false;
            // The crop works in pixels of the image the geometry before it gives.
            ImageOperations before = new ImageOperations();
            foreach (IImageOperator other in _model.UserOperations)
            {
                if (!(other is ImageCrop))
                    before.Add(other);
            }
            _crop.SetCropRect(_crop.CropRect, new GeometricProcessingHelper(before, _model.OriginalImageSize, true).FinalClipping.Size);
            _crop.PropertyChanged += OnCropChanged;
            UpdateFrame();
            return true;
        }

        public void Close()
        {
            if (_crop != null)
                _crop.PropertyChanged -= OnCropChanged;
            _crop = null;
        }

        private void OnCropChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            UpdateFrame();
        }

        /// <summary>
        /// A point of this control in pixels of the image the crop cuts.
        /// </summary>
        private Point ToImage(Point point)
        {
            return new Point(point.X * _crop.ImageSize.Width / ActualWidth, point.Y * _crop.ImageSize.Height / ActualHeight);
        }

        protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            _dragStart = ToImage(e.GetPosition(this));
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseMove(System.Windows.Input.MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (!IsMouseCaptured)
                return;
            Rect rect = new Rect(_dragStart, ToImage(e.GetPosition(this)));
            if (rect.Width > 0 && rect.Height > 0)
                _crop.SetCropRect(rect, _crop.ImageSize);
        }

        protected override void OnMouseLeftButtonUp(System.Windows.Input.MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            ReleaseMouseCapture();
        }

        /// <summary>
        /// The crop rectangle scaled from the image's pixels to this control's size.
        /// </summary>
        private void UpdateFrame()
        {
            if (_crop == null || _crop.ImageSize.IsEmpty || ActualWidth == 0)
                return;
            Rect rect = _crop.CropRect.IsEmpty ? new Rect(_crop.ImageSize) : _crop.CropRect;
            double sx = ActualWidth / _crop.ImageSize.Width, sy = ActualHeight / _crop.ImageSize.Height;
            Canvas.SetLeft(_frame, rect.X * sx);
            Canvas.SetTop(_frame, rect.Y * sy);
            _frame.Width = rect.Width * sx;
            _frame.Height = rect.Height * sy;
        }
    }
}
