// Stand-in for the native media engine, which is outside this code: the custom setting of a
// timeline clip's video formatter (its pan and zoom: zoom, x and y over the clip's time, the
// settings of the engine's formatter operator, Operators.cs), and the engine's maths of it
// (ICustomFormatterSupport) that the media editor's pan and zoom uses. Zoom 1
// is the picture fitted into the movie's frame as the scaler mode says; x and y move the picture's
// middle away from the frame's middle, in halves of the frame's width and height.
using System;
using System.Linq;
using System.Windows;
using System.Xml;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class CustomFormatter : ICustomFormatterSupport
    {
        public static readonly OperatorId Operator = EngineOperator.Formatter.ID;
        public const int Zoom = 0, X = 1, Y = 2;

        private Size _frame;

        public string Description { get { return "CustomFormatter"; } }

        /// <summary>
        /// The whole picture, still, for the length.
        /// </summary>
        internal static EffectProperty Default(MTime duration)
        {
            EffectProperty property = EngineOperator.Formatter.NewProperty();
            property.Duration = duration;
            return property;
        }

        /// <summary>
        /// The picture's size at zoom 1, in the frame's square pixels.
        /// </summary>
        public Size Size0 { get; private set; }

        /// <summary>
        /// Fits the picture into the movie's frame: whole (letterboxed), filling it (cropped), or
        /// stretched to it.
        /// </summary>
        public void Init(double SequenceWidth, double SequenceHeight, double SequenceAspect, double ImageWidth, double ImageHeight, FormatterScalerModes mode)
        {
            _frame = new Size(SequenceWidth * SequenceAspect, SequenceHeight);
            FormatterScalerModes scale = mode & FormatterScalerModes.ScaleMask;
            if (scale == FormatterScalerModes.Fit || ImageWidth <= 0 || ImageHeight <= 0)
            {
                Size0 = _frame;
                return;
            }
            double fitWidth = _frame.Width / ImageWidth, fitHeight = _frame.Height / ImageHeight;
            double factor = scale == FormatterScalerModes.FitAspectCrop ? Math.Max(fitWidth, fitHeight) : Math.Min(fitWidth, fitHeight);
            Size0 = new Size(ImageWidth * factor, ImageHeight * factor);
        }

        public Size ZoomToSize(double zoom) { return new Size(Size0.Width * zoom, Size0.Height * zoom); }
        public double WidthToZoom(double Width) { return Size0.Width > 0 ? Width / Size0.Width : 0; }
        public Vector XYToShift(double x, double y) { return new Vector(x * _frame.Width / 2, y * _frame.Height / 2); }

        public void ShiftToXY(Vector v, out double x, out double y)
        {
            x = _frame.Width > 0 ? v.X * 2 / _frame.Width : 0;
            y = _frame.Height > 0 ? v.Y * 2 / _frame.Height : 0;
        }

        /// <summary>
        /// A motion from showing the start part of the picture to showing the end part (each in
        /// parts of the picture's width and height) over the setting's length.
        /// </summary>
        public IOperatorProperty SetStartEndFrame(IOperatorProperty iOP, Rect start, Rect end, TimeInterpolation eTI)
        {
            EffectProperty property = EffectProperty.Of(iOP);
            if (property == null || property.Find(Zoom) == null || property.Find(X) == null || property.Find(Y) == null || start.IsEmpty || end.IsEmpty)
                return null;
            MTime length = property.Duration.IsAssigned ? property.Duration : MTime.Zero;
            foreach (EffectParameter parameter in property.Items.Where(p => p.ID <= Y))
                parameter.Keys.Clear();
            Show(property, start, MTime.Zero, eTI);
            Show(property, end, length, eTI);
            return property;
        }

        private void Show(EffectProperty property, Rect part, MTime time, TimeInterpolation interpolation)
        {
            double zoom = part.Width > 0 ? 1 / part.Width : 1;
            Size size = ZoomToSize(zoom);
            double x, y;
            ShiftToXY(new Vector((0.5 - (part.X + part.Width / 2)) * size.Width, (0.5 - (part.Y + part.Height / 2)) * size.Height), out x, out y);
            double[] values = { zoom, x, y };
            for (int id = Zoom; id <= Y; id++)
                property.Find(id).SetKey(new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.Double, values[id]), time), null, InterpolationTypes.linear, interpolation));
        }

        public XmlDocument SetStartEndFrame(XmlElement xml, OperatorId OpID, MTime duration, Rect start, Rect end, TimeInterpolation eTI) { throw new NotSupportedException(); }
        public IOperatorProperty SetZoomParams(IOperatorProperty iOP, Rect fitRect) { throw new NotSupportedException(); }
    }
}
