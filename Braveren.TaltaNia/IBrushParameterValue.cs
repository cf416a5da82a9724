namespace Braveren.TaltaNia
{
    /// <summary>
    /// Base of the brush parameter values (solid colour, gradients): fills that spread over a layer.
    /// </summary>
    public interface IBrushParameterValue : IFillParameterValue
    {
    }
}
