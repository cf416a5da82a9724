using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Parameter of the "show color picker" command for a solid color; the callbacks report the
    /// chosen color back.
    /// </summary>
    public interface IShowColorCommandParameter : IColorPickerCallBacks
    {
        ISolidColorBrushParameterValue Color { get; set; }
        bool ShowAlpha { get; set; }
    }
}
