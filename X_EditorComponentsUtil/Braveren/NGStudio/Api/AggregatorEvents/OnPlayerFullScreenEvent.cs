using Braveren.AppFramework.WPF.EventAggregator;

namespace Braveren.NGStudio.Api.AggregatorEvents
{
    /// <summary>
    /// Player full screen notification ( mode from setting )
    /// </summary>
    public class OnPlayerFullScreenEvent:CompositePresentationEvent<bool>
    {
    }
}
