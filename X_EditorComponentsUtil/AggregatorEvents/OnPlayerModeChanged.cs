/*
 * Event type for the event aggregator whose payload is OnPlayerModeChangedArgs; it adds nothing to
 * its generic base.
 */
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.EventAggregator;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util.AggregatorEventArgs;

namespace Braveren.NGStudio.EditorComponents.Util.AggregatorEvents
{
    public class OnPlayerModeChanged : CompositePresentationEvent<OnPlayerModeChangedArgs>
    {
    }
}
