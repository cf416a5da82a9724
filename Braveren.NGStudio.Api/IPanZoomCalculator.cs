using System.ComponentModel;
using System.Windows;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Works out the zoom factor and the pan of content shown in a view of another size.
    /// </summary>
    public interface IPanZoomCalculator : INotifyPropertyChanged
    {
        bool IsInitialized { get; }
        Size OriginalContentSize { get; set; }
        ZoomModes ZoomMode { get; set; }
        double ZoomFactor { get; set; }
        double FitZoomFactor { get; }
        Thickness FitMargin { get; set; }
        Vector Pan { get; set; }
    }
}
