using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Parameter of the "show color picker" command for a linear gradient; the callbacks report
    /// the chosen gradient back.
    /// </summary>
    public interface IShowGradientCommandParameter : IColorPickerCallBacks
    {
        ILinearGradientBrushParameterValue Gradient { get; set; }
        bool ShowAlpha { get; set; }
    }
}
