/*
 * A player view that accepts an overlay control view through a write-only property.
 */
using System.ComponentModel;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
    public interface IBasePlayerView : IView, INotifyPropertyChanged
    {
        IView OverlayControlView { set; }
    }
}
