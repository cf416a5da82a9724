namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF.EventAggregator;
    using Braveren.NGStudio.EditorComponents.Util;
    using Braveren.NGStudio.EditorComponents.Util.AggregatorEventArgs;
    using Braveren.NGStudio.EditorComponents.Util.AggregatorEvents;
    using Braveren.TaltaNia;
    using EngineStandIn;
    using Xunit;

    /// <summary>
    /// EditorComponentsUtil (part 023): the event aggregator its players talk through. (The
    /// operator property bag reads WPF's application resources while it builds, so it does not
    /// load here.)
    /// </summary>
    public class EditorComponentsUtilTests
    {
        [Fact]
        public void AggregatorEventReachesItsSubscribersThroughFilterAndUntilUnsubscribed()
        {
            OnPlayerModeChanged modeChanged = EventAggregator.GetInstance().GetEvent<OnPlayerModeChanged>();
            // One instance per event type, so publishers and subscribers meet on the same object.
            Assert.Same(modeChanged, EventAggregator.GetInstance().GetEvent<OnPlayerModeChanged>());

            List<long> all = new List<long>();
            List<long> ofJob7 = new List<long>();
            Action<OnPlayerModeChangedArgs> toAll = args => all.Add(args.InvokedID);
            modeChanged.Subscribe(toAll, ThreadOption.PublisherThread, true);
            modeChanged.Subscribe(args => ofJob7.Add(args.InvokedID), ThreadOption.PublisherThread, true, args => args.InvokedID == 7);

            modeChanged.Publish(new OnPlayerModeChangedArgs(PlaybackDisplayMode.PS_Stereo_Anaglyph, 7));
            modeChanged.Publish(new OnPlayerModeChangedArgs(PlaybackDisplayMode.PS_Default, 8));
            modeChanged.Unsubscribe(toAll);
            modeChanged.Publish(new OnPlayerModeChangedArgs(PlaybackDisplayMode.PS_Default, 7));

            // toAll saw 7 and 8 before it was unsubscribed. The filtered subscriber saw only the
            // two publishes with id 7.
            Assert.Equal(new long[] { 7, 8 }, all);
            Assert.Equal(new long[] { 7, 7 }, ofJob7);
        }
    }
}
