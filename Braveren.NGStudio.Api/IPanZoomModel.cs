using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Model of the pan and zoom controls of an editor's preview.
    /// </summary>
    public interface IPanZoomModel : IModel
    {
        PanZoomStates PanZoomState { get; set; }
        IPanZoomCalculator PnZCal { get; }
        Size OriginalContentSize { get; set; }
        Thickness FitMargin { get; set; }
    }
}
