using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Straightens an image: turns it by Angle (degrees, clockwise) about its center and zooms
    /// it just enough that no empty corners show, keeping the image size.
    /// </summary>
    public class ImageStraighten : ImageOperator, IImageGeometryOperator, IImageOperatorParameters
    {
        public const double MaxAngle = 45.0;

        private readonly ValuePropertyDouble _angle;
        private readonly ValuePropertyBag _parameters;
        private Point _startPosition;
        private double _startAngle;

        public ImageStraighten()
        {
            _angle = new ValuePropertyDouble("Angle", null, -MaxAngle, MaxAngle, 0.0, 0.01);
            _angle.ChangeEvent += (sender, propertyName) => OnPropertyChanged("Angle");
            _parameters = new ValuePropertyBag("Straighten");
            _parameters.Add(_angle);
        }

        public override OperatorId ID { get { return StraightenID; } }
        public override string OperatorName { get { return "Straighten"; } }
        public ValuePropertyBag Parameters { get { return _parameters; } }

        public double Angle { get { return _angle.Value; } }

        public bool IsActive { get { return Angle != 0.0; } }

        /// <summary>
        /// Sets the angle, limited to plus or minus MaxAngle.
        /// </summary>
        public void ApplyAngle(double angle)
        {
            _angle.Value = angle;
        }

        public void Reset()
        {
            ApplyAngle(0.0);
        }

        /// <summary>
        /// Starts a drag at the position (in the overlay's coordinates).
        /// </summary>
        public void SetStartPosition(Point position)
        {
            _startPosition = position;
            _startAngle = Angle;
        }

        /// <summary>
        /// Turns the image by the angle the drag swept about the center of the overlay of the size.
        /// </summary>
        public void CalculateAngle(Point position, Size size)
        {
            Point center = new Point(size.Width / 2, size.Height / 2);
            Vector from = _startPosition - center;
            Vector to = position - center;
            if (from.Length == 0 || to.Length == 0)
                return;
            ApplyAngle(_startAngle + Vector.AngleBetween(from, to));
        }

        /// <summary>
        /// The zoom that covers an image of the size turned by the angle: 1 for no angle.
        /// </summary>
        public static double GetCoverScale(Size size, double angle)
        {
            double a = Math.Abs(angle) * Math.PI / 180.0;
            return Math.Max(Math.Cos(a) + size.Height / size.Width * Math.Sin(a),
                            size.Width / size.Height * Math.Sin(a) + Math.Cos(a));
        }

        private Matrix GetTransform(Size size)
        {
            double scale = GetCoverScale(size, Angle);
            Matrix m = Matrix.Identity;
            m.Translate(-size.Width / 2, -size.Height / 2);
            m.Rotate(Angle);
            m.Scale(scale, scale);
            m.Translate(size.Width / 2, size.Height / 2);
            return m;
        }

        public Size GetResultSize(Size sourceSize)
        {
            return sourceSize;
        }

        public Point ToSource(Point resultPoint, Size sourceSize)
        {
            Matrix m = GetTransform(sourceSize);
            m.Invert();
            return m.Transform(resultPoint);
        }

        public override BitmapSource Process(BitmapSource image)
        {
            if (!IsActive)
                return image;
            Size size = new Size(image.PixelWidth, image.PixelHeight);
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.PushTransform(new MatrixTransform(GetTransform(size)));
                dc.DrawImage(image, new Rect(size));
            }
            RenderTargetBitmap result = new RenderTargetBitmap(image.PixelWidth, image.PixelHeight, 96, 96, PixelFormats.Pbgra32);
            result.Render(visual);
            result.Freeze();
            return result;
        }
    }
}
