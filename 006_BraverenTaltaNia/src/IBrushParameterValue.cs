namespace Braveren.TaltaNia
{
    /// <summary>
    /// Base of the brush parameter values (solid colour, gradients).
    /// </summary>
    public interface IBrushParameterValue : IParameterValue
    {
    }
}
