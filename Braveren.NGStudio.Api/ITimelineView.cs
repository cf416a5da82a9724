/*
 * Declares the timeline view contract, an IView that raises events when the track header width or
 * the track width changes.
 */
using System.Windows.Markup;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
    public delegate void TrackWidthChangedEventHandler(object sender, TrackWidthChangedEventArgs e);

    public interface ITimelineView : IView
    {
        event TrackWidthChangedEventHandler TrackHeaderWidthChanged;
        event TrackWidthChangedEventHandler TrackWidthChanged;
    }
}
