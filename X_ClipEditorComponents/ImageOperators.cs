using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public partial interface IImageOperator
    {
        /// <summary>
        /// Back to the settings that leave the image as it is.
        /// </summary>
        void Reset();
    }

    /// <summary>
    /// An operator that draws an overlay over the image while it is edited (it keeps the single
    /// view, as the geometric operators do).
    /// </summary>
    public interface IImageOperatorOverlay : IImageOperator
    {
    }

    /// <summary>
    /// An operator that must know the image size and the geometry applied before it.
    /// </summary>
    public interface IImageGeometryConsumer
    {
        void UpdateGeometry(Size originalImageSize, ImageOperations userOperations);
    }

    /// <summary>
    /// Makes the image operator of an operator ID (published as a class type).
    /// </summary>
    public interface IImageOperatorManager
    {
        IImageOperator GetImageOperator(OperatorId id);
    }

    public abstract partial class ImageOperator
    {
        /// <summary>
        /// The engine's 2D geometry correction: rotate, straighten and crop in one effect.
        /// </summary>
        public static readonly OperatorId Image2dID = new OperatorId(new Guid("6c1d2f4e-8a3b-4d57-9e21-3f0b5a7c9d11"), new Guid("3d5f7a9c-2e4b-4c6d-8f1a-5b7d9e1f3a52"), Guid.Empty);
        /// <summary>
        /// The engine's image correction (enhance) effect.
        /// </summary>
        public static readonly OperatorId ImageCorrectionID = new OperatorId(new Guid("6c1d2f4e-8a3b-4d57-9e21-3f0b5a7c9d11"), new Guid("7a9c1e3f-5b2d-4f6a-9c8e-1d3f5a7b9c63"), Guid.Empty);
        public static readonly OperatorId CropID = new OperatorId(new Guid("6c1d2f4e-8a3b-4d57-9e21-3f0b5a7c9d11"), new Guid("1e3a5c7e-9b2d-4e8f-a1c3-5e7a9c1e3b74"), Guid.Empty);
        public static readonly OperatorId RotateID = new OperatorId(new Guid("6c1d2f4e-8a3b-4d57-9e21-3f0b5a7c9d11"), new Guid("5b7d9f1b-3c4e-4a6b-8d2f-7a9c1e3b5d85"), Guid.Empty);

        public virtual void Reset()
        {
        }
    }

    public partial class ImageOperations
    {
        /// <summary>
        /// A new operator of the type that carries the settings of the latest one in the list (a
        /// fresh one when there is none), to be edited without touching the one in the list.
        /// </summary>
        public IImageOperator CloneLatestInstance<T>() where T : IImageOperator, new()
        {
            T clone = new T();
            int index = GetLatestInstanceIndex<T>();
            if (index != -1)
                CopySettings(this[index], clone);
            return clone;
        }

        private static void CopySettings(IImageOperator from, IImageOperator to)
        {
            to.IsUserDisabled = from.IsUserDisabled;
            IImageOperatorParameters fromParameters = from as IImageOperatorParameters;
            IImageOperatorParameters toParameters = to as IImageOperatorParameters;
            if (fromParameters != null && toParameters != null)
            {
                for (int i = 0; i < fromParameters.Parameters.Count && i < toParameters.Parameters.Count; i++)
                    toParameters.Parameters[i].TextToValue(fromParameters.Parameters[i].ValueToText());
            }
            if (from is ImageCrop)
                ((ImageCrop)to).SetCropRect(((ImageCrop)from).CropRect, ((ImageCrop)from).ImageSize);
            if (from is ImageRedEye)
            {
                ((ImageRedEye)to).indims = ((ImageRedEye)from).indims;
                ((ImageRedEye)to).SetRect(((ImageRedEye)from).Rect);
            }
            if (from is RTFxImageOperator)
                ((RTFxImageOperator)to).EffectProperty = ((RTFxImageOperator)from).EffectProperty;
        }
    }

    /// <summary>
    /// Turns the image by quarter turns.
    /// </summary>
    public class ImageRotate : ImageOperator, IImageGeometryOperator, IImageOperatorParameters
    {
        private readonly ValuePropertyInt _angle = new ValuePropertyInt("Angle", "Angle", 0, 270, 0);
        private readonly ValuePropertyBag _parameters = new ValuePropertyBag("Rotate");

        public ImageRotate()
        {
            _parameters.Add(_angle);
            _angle.ChangeEvent += (sender, propertyName) => OnPropertyChanged("Angle");
        }

        public override OperatorId ID { get { return RotateID; } }
        public override string OperatorName { get { return "Rotate"; } }
        public ValuePropertyBag Parameters { get { return _parameters; } }

        /// <summary>
        /// 0, 90, 180 or 270 degrees clockwise.
        /// </summary>
        public int Angle
        {
            get { return _angle.Value; }
            set { _angle.Value = ((value % 360) + 360) % 360 / 90 * 90; }
        }

        public bool IsActive { get { return Angle != 0; } }

        public void RotateRight() { Angle += 90; }
        public void RotateLeft() { Angle -= 90; }

        public override void Reset() { Angle = 0; }

        public Size GetResultSize(Size sourceSize)
        {
            return Angle % 180 == 0 ? sourceSize : new Size(sourceSize.Height, sourceSize.Width);
        }

        public Point ToSource(Point resultPoint, Size sourceSize)
        {
            switch (Angle)
            {
                case 90: return new Point(resultPoint.Y, sourceSize.Height - resultPoint.X);
                case 180: return new Point(sourceSize.Width - resultPoint.X, sourceSize.Height - resultPoint.Y);
                case 270: return new Point(sourceSize.Width - resultPoint.Y, resultPoint.X);
                default: return resultPoint;
            }
        }

        public override BitmapSource Process(BitmapSource image)
        {
            if (!IsActive)
                return image;
            TransformedBitmap result = new TransformedBitmap(image, new RotateTransform(Angle));
            result.Freeze();
            return result;
        }
    }

    /// <summary>
    /// Cuts a rectangle (in pixels of the image it gets) out of the image. With an aspect other
    /// than Free, the rectangle keeps that width to height ratio.
    /// </summary>
    public class ImageCrop : ImageOperator, IImageGeometryOperator, IImageOperatorParameters
    {
        public const int AspectFree = 0;
        public const int AspectOriginal = 1;
        private static readonly string[] AspectNames = { "Free", "Original", "1:1", "4:3", "3:2", "16:9" };

        private readonly ValuePropertyItemList _aspect = new ValuePropertyItemList("Aspect", "Aspect", null, true, true);
        private readonly ValuePropertyBag _parameters = new ValuePropertyBag("Crop");
        private Rect _cropRect = Rect.Empty;
        private Size _imageSize = Size.Empty;

        public ImageCrop()
        {
            foreach (string name in AspectNames)
                _aspect.AddItem(name);
            _aspect.Value = AspectFree;
            _aspect.ChangeEvent += (sender, propertyName) => OnAspectChanged();
            _parameters.Add(_aspect);
        }

        public override OperatorId ID { get { return CropID; } }
        public override string OperatorName { get { return "Crop"; } }
        public ValuePropertyBag Parameters { get { return _parameters; } }

        /// <summary>
        /// The index of the aspect: 0 Free, 1 the image's own, then 1:1, 4:3, 3:2 and 16:9.
        /// </summary>
        public int CropAspectEnum
        {
            get { return _aspect.Value; }
            set { _aspect.Value = Math.Max(0, Math.Min(AspectNames.Length - 1, value)); }
        }

        /// <summary>
        /// The kept part in pixels of the image of ImageSize; empty when nothing is cut.
        /// </summary>
        public Rect CropRect { get { return _cropRect; } }
        public Size ImageSize { get { return _imageSize; } }

        public bool IsActive
        {
            get { return !_cropRect.IsEmpty && !_imageSize.IsEmpty && _cropRect != new Rect(_imageSize); }
        }

        public double GetAspectRatio(Size imageSize)
        {
            return GeometricProcessingHelper.GetAspectRatio(CropAspectEnum, imageSize);
        }

        /// <summary>
        /// Keeps the rectangle inside the image and, with an aspect, shrinks it about its center
        /// to the aspect's ratio.
        /// </summary>
        public void SetCropRect(Rect rect, Size imageSize)
        {
            _imageSize = imageSize;
            if (rect.IsEmpty || imageSize.IsEmpty)
            {
                _cropRect = Rect.Empty;
            }
            else
            {
                rect = GeometricProcessingHelper.FitToAspect(rect, imageSize, GetAspectRatio(imageSize));
                _cropRect = rect;
            }
            OnPropertyChanged("CropRect");
        }

        private void OnAspectChanged()
        {
            if (!_imageSize.IsEmpty)
                SetCropRect(_cropRect.IsEmpty ? new Rect(_imageSize) : _cropRect, _imageSize);
            OnPropertyChanged("CropAspectEnum");
        }

        public override void Reset()
        {
            SetCropRect(Rect.Empty, _imageSize);
        }

        public Size GetResultSize(Size sourceSize)
        {
            return _cropRect.IsEmpty ? sourceSize : _cropRect.Size;
        }

        public Point ToSource(Point resultPoint, Size sourceSize)
        {
            return _cropRect.IsEmpty ? resultPoint : new Point(resultPoint.X + _cropRect.X, resultPoint.Y + _cropRect.Y);
        }

        public override BitmapSource Process(BitmapSource image)
        {
            if (_cropRect.IsEmpty)
                return image;
            Rect pixels = new Rect(Math.Round(_cropRect.X), Math.Round(_cropRect.Y), Math.Round(_cropRect.Width), Math.Round(_cropRect.Height));
            pixels.Intersect(new Rect(0, 0, image.PixelWidth, image.PixelHeight));
            if (pixels.IsEmpty || pixels.Width < 1 || pixels.Height < 1)
                return image;
            CroppedBitmap result = new CroppedBitmap(image, new Int32Rect((int)pixels.X, (int)pixels.Y, (int)pixels.Width, (int)pixels.Height));
            result.Freeze();
            return result;
        }
    }

    /// <summary>
    /// An effect of the engine (an RT effect) in the list of photo operators: the engine renders
    /// it, so the image passes unchanged; EffectProperty holds its settings.
    /// </summary>
    public class RTFxImageOperator : ImageOperator
    {
        private readonly OperatorId _id;
        private readonly string _name;
        private IOperatorProperty _effectProperty;

        public RTFxImageOperator(OperatorId id, string name)
        {
            _id = id;
            _name = name;
        }

        public OperatorId RTFxID { get { return _id; } }
        public override OperatorId ID { get { return _id; } }
        public override string OperatorName { get { return _name; } }

        public IOperatorProperty EffectProperty
        {
            get { return _effectProperty; }
            set
            {
                _effectProperty = value;
                OnPropertyChanged("EffectProperty");
            }
        }

        public bool IsActive { get { return _effectProperty != null && _effectProperty.IsActive; } }

        public override BitmapSource Process(BitmapSource image)
        {
            return image;
        }
    }

    /// <summary>
    /// The engine's image correction (enhance).
    /// </summary>
    public class ImageCorrection : RTFxImageOperator
    {
        public ImageCorrection() : base(ImageCorrectionID, "Enhance")
        {
        }
    }

    /// <summary>
    /// The engine's 2D geometry effect, which holds rotate, straighten and crop in one property.
    /// </summary>
    public class RTFxGeometricImageOperator : RTFxImageOperator
    {
        public RTFxGeometricImageOperator() : base(Image2dID, "Geometry")
        {
        }
    }

    /// <summary>
    /// The photo operators of this code by ID; any other ID the engine knows is an RT effect.
    /// </summary>
    public class ImageOperatorManager : IImageOperatorManager
    {
        public IImageOperator GetImageOperator(OperatorId id)
        {
            if (id == ImageOperator.StraightenID) return new ImageStraighten();
            if (id == ImageOperator.RedEyeID) return new ImageRedEye();
            if (id == ImageOperator.CropID) return new ImageCrop();
            if (id == ImageOperator.RotateID) return new ImageRotate();
            if (id == ImageOperator.ImageCorrectionID) return new ImageCorrection();
            if (id == ImageOperator.Image2dID) return new RTFxGeometricImageOperator();

            IEffectManager effectManager = PublicInterface.Get<IEffectManager>();
            IOperatorTypeDescription description = effectManager == null ? null : effectManager.GetOperatorTypeDescription(id);
            return description == null ? null : new RTFxImageOperator(id, description.name);
        }
    }

    /// <summary>
    /// The settings of the engine's 2D geometry effect (Image2dID): the quarter turns (degrees),
    /// the straighten angle (degrees), the crop edges as parts (0..1) of the turned image, and
    /// the crop aspect.
    /// </summary>
    public struct CombinedGeometry
    {
        public const int RotationParameterID = 0;
        public const int StraightenParameterID = 1;
        public const int CropLeftParameterID = 2;
        public const int CropTopParameterID = 3;
        public const int CropRightParameterID = 4;
        public const int CropBottomParameterID = 5;
        public const int CropAspectParameterID = 6;

        public int Rotation;
        public double Straighten;
        public double Left, Top, Right, Bottom;
        public int Aspect;

        /// <summary>
        /// No turn, no straightening, nothing cut.
        /// </summary>
        public static CombinedGeometry None
        {
            get { return new CombinedGeometry { Right = 1, Bottom = 1 }; }
        }

        private static double GetValue(IOperatorProperty property, int id, double missing)
        {
            IParameter parameter = property == null ? null : property.GetParameter(id);
            TypedParameterValue<double> value = parameter == null ? null : parameter.InterpolatedValue(MTime.Zero) as TypedParameterValue<double>;
            return value == null ? missing : value.Value;
        }

        private static void SetValue(IOperatorProperty property, int id, double value)
        {
            IParameter parameter = property.GetParameter(id);
            if (parameter != null)
                parameter.SetConstantValue(new TypedParameterValue<double>(ParameterType.Double, value));
        }

        /// <summary>
        /// The settings of the property; a parameter it lacks keeps its "nothing done" value.
        /// </summary>
        public static CombinedGeometry Read(IOperatorProperty property)
        {
            return new CombinedGeometry
            {
                Rotation = ((int)Math.Round(GetValue(property, RotationParameterID, 0)) % 360 + 360) % 360,
                Straighten = GetValue(property, StraightenParameterID, 0),
                Left = GetValue(property, CropLeftParameterID, 0),
                Top = GetValue(property, CropTopParameterID, 0),
                Right = GetValue(property, CropRightParameterID, 1),
                Bottom = GetValue(property, CropBottomParameterID, 1),
                Aspect = (int)GetValue(property, CropAspectParameterID, 0),
            };
        }

        public void Write(IOperatorProperty property)
        {
            SetValue(property, RotationParameterID, Rotation);
            SetValue(property, StraightenParameterID, Straighten);
            SetValue(property, CropLeftParameterID, Left);
            SetValue(property, CropTopParameterID, Top);
            SetValue(property, CropRightParameterID, Right);
            SetValue(property, CropBottomParameterID, Bottom);
            SetValue(property, CropAspectParameterID, Aspect);
        }

        /// <summary>
        /// The size of an image of the size after the quarter turns.
        /// </summary>
        public Size GetTurnedSize(Size imageSize)
        {
            return Rotation % 180 == 0 ? imageSize : new Size(imageSize.Height, imageSize.Width);
        }

        /// <summary>
        /// The kept part in pixels of the turned image; empty when nothing is cut.
        /// </summary>
        public Rect GetCropRect(Size imageSize)
        {
            if (Left <= 0 && Top <= 0 && Right >= 1 && Bottom >= 1)
                return Rect.Empty;
            Size turned = GetTurnedSize(imageSize);
            return new Rect(new Point(Left * turned.Width, Top * turned.Height), new Point(Right * turned.Width, Bottom * turned.Height));
        }

        /// <summary>
        /// Takes over the kept part (in pixels of a turned image of the size; empty: all).
        /// </summary>
        public void SetCropRect(Rect crop, Size turnedSize)
        {
            if (crop.IsEmpty || turnedSize.Width <= 0 || turnedSize.Height <= 0)
            {
                Left = Top = 0;
                Right = Bottom = 1;
                return;
            }
            Left = crop.Left / turnedSize.Width;
            Top = crop.Top / turnedSize.Height;
            Right = crop.Right / turnedSize.Width;
            Bottom = crop.Bottom / turnedSize.Height;
        }
    }

    public partial class GeometricProcessingHelper
    {
        private static readonly double[] AspectRatios = { 0, 0, 1.0, 4.0 / 3.0, 3.0 / 2.0, 16.0 / 9.0 };

        /// <summary>
        /// The width to height ratio a crop aspect asks for in an image of the size: 0 for Free,
        /// the image's own for Original, then 1:1, 4:3, 3:2 and 16:9.
        /// </summary>
        public static double GetAspectRatio(int aspect, Size imageSize)
        {
            if (aspect == ImageCrop.AspectOriginal)
                return imageSize.Height > 0 ? imageSize.Width / imageSize.Height : 0;
            return aspect >= 0 && aspect < AspectRatios.Length ? AspectRatios[aspect] : 0;
        }

        /// <summary>
        /// The rectangle within the image, shrunk about its center to the ratio (unless 0).
        /// </summary>
        public static Rect FitToAspect(Rect rect, Size imageSize, double ratio)
        {
            rect.Intersect(new Rect(imageSize));
            if (rect.IsEmpty || ratio <= 0 || rect.Height <= 0)
                return rect;
            Point center = new Point(rect.X + rect.Width / 2, rect.Y + rect.Height / 2);
            if (rect.Width / rect.Height > ratio)
                rect.Width = rect.Height * ratio;
            else
                rect.Height = rect.Width / ratio;
            rect.Location = new Point(center.X - rect.Width / 2, center.Y - rect.Height / 2);
            return rect;
        }

        /// <summary>
        /// Sets the rotate, straighten and crop operators (each may be null) from the 2D geometry
        /// property of an image of the size (in pixels).
        /// </summary>
        public static void SplitCombinedGeometry(Size imageSize, IOperatorProperty property, ImageCrop crop, ImageRotate rotate, ImageStraighten straighten)
        {
            CombinedGeometry geometry = CombinedGeometry.Read(property);
            if (rotate != null)
                rotate.Angle = geometry.Rotation;
            if (straighten != null)
                straighten.ApplyAngle(geometry.Straighten);
            if (crop != null)
            {
                crop.CropAspectEnum = geometry.Aspect;
                crop.SetCropRect(geometry.GetCropRect(imageSize), geometry.GetTurnedSize(imageSize));
            }
        }

        /// <summary>
        /// The 2D geometry effect that does what the geometric operators of the list do together;
        /// null when there are none, or the engine has no such effect.
        /// </summary>
        public RTFxGeometricImageOperator GetCombinedGeoEffect()
        {
            if (_operators.Count == 0)
                return null;
            IOperatorManager operatorManager = PublicInterface.Get<IOperatorManager>();
            IOperatorProperty property = operatorManager == null ? null : operatorManager.GetOperatorProperties(ImageOperator.Image2dID, 0);
            if (property == null)
                return null;

            CombinedGeometry geometry = CombinedGeometry.None;
            for (int i = 0; i < _operators.Count; i++)
            {
                if (_operators[i] is ImageRotate)
                    geometry.Rotation = ((ImageRotate)_operators[i]).Angle;
                else if (_operators[i] is ImageStraighten)
                    geometry.Straighten = ((ImageStraighten)_operators[i]).Angle;
                else if (_operators[i] is ImageCrop)
                {
                    geometry.Aspect = ((ImageCrop)_operators[i]).CropAspectEnum;
                    geometry.SetCropRect(((ImageCrop)_operators[i]).CropRect, _inputSizes[i]);
                }
            }
            geometry.Write(property);
            RTFxGeometricImageOperator effect = new RTFxGeometricImageOperator();
            effect.EffectProperty = property;
            return effect;
        }
    }

    public static partial class EffectCollectionHandler
    {
        /// <summary>
        /// Gives the effect of the property's operator in the list its new settings.
        /// </summary>
        public static bool SetEffectProperty(ISource source, IOperatorProperty property, EffectUsage usage, SourceCategories category, ICommandSequence sequence)
        {
            IEffectCollection collection = GetCollection(source, usage);
            int index = property == null ? -1 : FindOperatorPos(collection, property.ID, 0, category);
            if (index == -1)
                return false;
            IEffectPropertySetCommand command = Create<IEffectPropertySetCommand>();
            if (command == null)
                return false;
            command.EffectId = collection[index].ObjectId;
            command.EffectDuration = property.Duration;
            command.SetNewProp(property);
            return Run(sequence, command, false);
        }
    }
}
