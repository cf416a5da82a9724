using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media.Imaging;
using Braveren.AppFramework;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// One step of the photo editing a user applies to an image (straighten, red eye, ...).
    /// </summary>
    public partial interface IImageOperator
    {
        OperatorId ID { get; }
        string OperatorName { get; }

        /// <summary>
        /// An operator the user switched off stays in the list but is not applied.
        /// </summary>
        bool IsUserDisabled { get; set; }

        /// <summary>
        /// The image with this operator applied.
        /// </summary>
        BitmapSource Process(BitmapSource image);
    }

    /// <summary>
    /// An operator that moves pixels: it maps points of its result back onto its source.
    /// </summary>
    public interface IImageGeometryOperator : IImageOperator
    {
        Size GetResultSize(Size sourceSize);
        Point ToSource(Point resultPoint, Size sourceSize);
    }

    /// <summary>
    /// An operator whose settings the effect inspector shows.
    /// </summary>
    public interface IImageOperatorParameters
    {
        ValuePropertyBag Parameters { get; }
    }

    /// <summary>
    /// What an operator's overlay (drawn over the image while the operator is edited) reads from
    /// the editor that shows it.
    /// </summary>
    public interface IImageOperatorOvelayControlHost
    {
        PanAndZoomCalculator PnZ { get; }
        Size OriginalImageSize { get; }
        Rect PreviewCropRect { get; }
        BitmapSource OriginalImage { get; }
        ImageOperations UserOperations { get; }
        BitmapSource UserImage { get; }
    }

    /// <summary>
    /// The overlay of one operator: SetModel first, then Init with the operator being edited;
    /// Close when editing ends.
    /// </summary>
    public interface IImageOperatorOvelayControl
    {
        void SetModel(IImageOperatorOvelayControlHost pm);
        bool Init(IImageOperator op, UIElement TheParent, UIElement TheImage);
        void Close();
    }

    /// <summary>
    /// The base of the image operators: their IDs, name, switch and change notification.
    /// </summary>
    public abstract partial class ImageOperator : IImageOperator, INotifyPropertyChanged
    {
        public static readonly OperatorId StraightenID = new OperatorId(new Guid("6c1d2f4e-8a3b-4d57-9e21-3f0b5a7c9d11"), new Guid("0f6e3a2d-5b1c-4e8f-a7d9-2c4b6e8f1a31"), Guid.Empty);
        public static readonly OperatorId RedEyeID = new OperatorId(new Guid("6c1d2f4e-8a3b-4d57-9e21-3f0b5a7c9d11"), new Guid("9b2e4c6a-1d3f-4a5b-8c7e-0d2f4a6b8c41"), Guid.Empty);

        private bool _isUserDisabled;

        public abstract OperatorId ID { get; }
        public abstract string OperatorName { get; }
        public abstract BitmapSource Process(BitmapSource image);

        public bool IsUserDisabled
        {
            get { return _isUserDisabled; }
            set
            {
                if (_isUserDisabled != value)
                {
                    _isUserDisabled = value;
                    OnPropertyChanged("IsUserDisabled");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// The operators applied to an image, in the order they are applied; an operator may appear
    /// more than once, the latest instance being the one in force.
    /// </summary>
    public partial class ImageOperations : Collection<IImageOperator>
    {
        /// <summary>
        /// The index of the last operator with the ID, -1 when there is none.
        /// </summary>
        public int GetLatestInstanceIndex(OperatorId id)
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                if (this[i].ID == id)
                    return i;
            }
            return -1;
        }

        public int GetLatestInstanceIndex<T>()
        {
            for (int i = Count - 1; i >= 0; i--)
            {
                if (this[i] is T)
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// A new list of the operators that leave the geometry as it is, in their order.
        /// </summary>
        public ImageOperations CreateExtractedNonGeoProcessing()
        {
            ImageOperations result = new ImageOperations();
            foreach (IImageOperator op in this)
            {
                if (!(op is IImageGeometryOperator))
                    result.Add(op);
            }
            return result;
        }
    }

    /// <summary>
    /// Where an ImageViewer's Source stands in the processing: the original image, to which the
    /// user operations are applied.
    /// </summary>
    public enum ImageViewerStartPoint
    {
        StartAtUserOperations
    }

    /// <summary>
    /// Applies a list of operators to an image off screen: set Source and UserOperations, call
    /// TransformPreview, take ResultImage, then Clean.
    /// </summary>
    public class ImageViewer
    {
        public ImageViewer()
        {
            WantFinalClipping = true;
        }

        public BitmapSource Source { get; set; }
        public ImageOperations UserOperations { get; set; }
        public ImageViewerStartPoint StartPoint { get; set; }

        /// <summary>
        /// False leaves the geometric operators out, so the result keeps the source's frame.
        /// </summary>
        public bool WantFinalClipping { get; set; }

        public BitmapSource ResultImage { get; private set; }

        public void TransformPreview()
        {
            BitmapSource image = Source;
            if (image != null && UserOperations != null)
            {
                foreach (IImageOperator op in UserOperations)
                {
                    if (op.IsUserDisabled || (!WantFinalClipping && op is IImageGeometryOperator))
                        continue;
                    image = op.Process(image);
                }
            }
            ResultImage = image;
        }

        public void Clean()
        {
            Source = null;
            UserOperations = null;
            ResultImage = null;
        }
    }
}
