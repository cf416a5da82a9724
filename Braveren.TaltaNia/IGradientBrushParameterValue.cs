using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// IGradientBrushParameterValue is the interface representing a gradient (linear or radial) in the fx window.
    /// This is the base type for all gradients.
    /// </summary>
    /// <remarks>
    /// The client should never need to cast to this type, as the public tag applied on interface IParameterValue, 
    /// which inherits from IBrushParameterValue, is offered public for usual fx access purposes.
    /// </remarks>
    public interface IGradientBrushParameterValue : IBrushParameterValue
    {
        /// <summary>
        /// Set Colors before ColorPositionPercents; the positions depend on the color count.
        /// </summary>
        IList<ISolidColorBrushParameterValue> Colors { get; set; }
        /// <summary>
        /// Responsible for the color positions in a gradient.
        /// </summary>
        /// <remarks>
        /// Note that the set method in this property works well only after fully initializing the interface
        /// with the desired colors. If the number of colors changes later on, the
        /// getter and setter might return an unexpected/arbitrary number of positions.
        /// </remarks>
        IList<double> ColorPositionPercents { get; set; }
    }
}
