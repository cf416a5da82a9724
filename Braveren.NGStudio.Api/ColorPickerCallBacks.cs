/*
 * Delegates and a callback holder through which a color picker passes a new solid color or
 * gradient back to its caller, along with a caption and a refresh flag.
 */
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    public delegate void ColorChangedHandler(ISolidColorBrushParameterValue NewColor);
    public delegate void GradientChangeHandler(ILinearGradientBrushParameterValue NewGradient);

    public interface IColorPickerCallBacks : IPublicInterface
    {
        /// <summary>
        /// Both callbacks are settable, so a caller installs its own handler before the picker
        /// runs.
        /// </summary>
        ColorChangedHandler ColorChangedCallBack { get; set; }
        GradientChangeHandler GradientChangedCallBack { get; set; }
        string Caption { get; set; }
        bool IsNeedRefresh { get; set; }
    }
}
