namespace Braveren.TaltaNia
{
    /// <summary>
    /// ILinearGradientBrushParameterValue is the interface representing a linear gradient in the fx window.
    /// </summary>
    /// <remarks>
    /// The client should never need to cast to this type, as the public tag applied on interface IParameterValue, 
    /// which inherits from ILinearGradientBrushParameterValue, is offered public for usual fx access purposes.
    /// </remarks>
    public interface ILinearGradientBrushParameterValue : IGradientBrushParameterValue
    {
        /// <summary>
        /// The angle of the linear gradient.
        /// </summary>
        double Angle { get; set; }
    }
}
