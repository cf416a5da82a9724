/*
 * A player with property change notification that exposes its first menu and render mode.
 */
using System.ComponentModel;

namespace Braveren.TaltaNia
{
    public interface IDVDPlayer : IPlayer, INotifyPropertyChanged
    {
        int FirstMenu { get; set; }
        IMGMode RenderMode { get; set; }
    }
}
