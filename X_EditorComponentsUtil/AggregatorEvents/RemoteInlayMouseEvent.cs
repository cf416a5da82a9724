using Braveren.AppFramework.WPF.EventAggregator;
using Braveren.NGStudio.EditorComponents.Util.AggregatorEventArgs;

namespace Braveren.NGStudio.EditorComponents.Util.AggregatorEvents
{
    /// <summary>
    /// Event-aggregator event whose subscribers receive a RemoteInlayMouseEventArgs payload.
    /// </summary>
    public class RemoteInlayMouseEvent : CompositePresentationEvent<RemoteInlayMouseEventArgs>
    {
    }
}
