// Stand-in for the native media engine, which is outside this code: the parameter values of its
// titles that the title editor makes (ClassTypeImplementingInterface.CreateInstance) and hands to
// the title commands: a colour, a linear gradient, a picture or video fill (Titler.ImageValue), and
// the media of a new picture layer or shape. They hold what is set on them.
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public static class TitleParameters
    {
        public static void Publish()
        {
            ClassTypeImplementingInterface.Publish<ISolidColorBrushParameterValue>(typeof(SolidColorValue));
            ClassTypeImplementingInterface.Publish<ILinearGradientBrushParameterValue>(typeof(LinearGradientValue));
            ClassTypeImplementingInterface.Publish<IImageParameterValue>(typeof(Titler.ImageValue));
            ClassTypeImplementingInterface.Publish<IMediaLayerParameters>(typeof(MediaLayerParameters));
            ClassTypeImplementingInterface.Publish<IShapeLayerMediaParameters>(typeof(ShapeLayerMediaParameters));
        }
    }

    [Serializable]
    public class SolidColorValue : ISolidColorBrushParameterValue
    {
        public ParameterTypes Type { get { return ParameterTypes.SolidColorBrush; } }
        public FillSpreadTypes FillSpreadType { get; set; }
        public byte ColorA { get; set; }
        public byte ColorR { get; set; }
        public byte ColorG { get; set; }
        public byte ColorB { get; set; }
    }

    [Serializable]
    public class LinearGradientValue : ILinearGradientBrushParameterValue
    {
        public ParameterTypes Type { get { return ParameterTypes.LinearGradientBrush; } }
        public FillSpreadTypes FillSpreadType { get; set; }
        public IList<ISolidColorBrushParameterValue> Colors { get; set; }
        public IList<double> ColorPositionPercents { get; set; }
        public double Angle { get; set; }
    }

    /// <summary>
    /// A picture layer's media file, place and size in the scene.
    /// </summary>
    [Serializable]
    public class MediaLayerParameters : IMediaLayerParameters
    {
        public string Description { get { return "MediaLayerParameters"; } }
        public string MediaFileName { get; set; }
        public double PositionX { get; set; }
        public double PositionY { get; set; }
        public double Width { get; set; }
        public double Height { get; set; }
    }

    [Serializable]
    public class ShapeLayerMediaParameters : IShapeLayerMediaParameters
    {
        public string Description { get { return "ShapeLayerMediaParameters"; } }
        public string MediaFileName { get; set; }
    }
}
