/*
 * Tests the player event aggregator and the operator property bag's numeric settings. The first
 * test subscribes an unfiltered and a filtered handler to one shared event, publishes three
 * arguments and checks which handler received which. The second makes a bag item for an integer
 * effect parameter, changes the parameter's constant, then reads it back into that item.
 */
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
    /// EditorComponentsUtil (part 023): the event aggregator its players talk through, and the
    /// operator property bag's number settings. (The bag itself reads WPF's application resources
    /// while it builds, so it does not load here.)
    /// </summary>
    public class EditorComponentsUtilTests
    {
        [Fact]
        public void AggregatorEventReachesItsSubscribersThroughFilterAndUntilUnsubscribed()
        {
            OnPlayerModeChanged modeChanged = EventAggregator.GetInstance().GetEvent<OnPlayerModeChanged>();
            Assert.Same(modeChanged, EventAggregator.GetInstance().GetEvent<OnPlayerModeChanged>());

            List<long> all = new List<long>();
            List<long> ofJob7 = new List<long>();
            Action<OnPlayerModeChangedArgs> toAll = args => all.Add(args.InvokedID);
            modeChanged.Subscribe(toAll, ThreadOption.PublisherThread, true);
            // The filter passes only arguments whose InvokedID is 7, so the publish with 8 never
            // reaches this list.
            modeChanged.Subscribe(args => ofJob7.Add(args.InvokedID), ThreadOption.PublisherThread, true, args => args.InvokedID == 7);

            modeChanged.Publish(new OnPlayerModeChangedArgs(PlaybackDisplayMode.PS_Stereo_Anaglyph, 7));
            modeChanged.Publish(new OnPlayerModeChangedArgs(PlaybackDisplayMode.PS_Default, 8));
            // Unsubscribing needs the same delegate instance, which is why toAll is kept in a
            // variable.
            modeChanged.Unsubscribe(toAll);
            modeChanged.Publish(new OnPlayerModeChangedArgs(PlaybackDisplayMode.PS_Default, 7));

            // Traced: the first publish (7) reaches both handlers, the second (8) only the
            // unfiltered one, and the third (7) only the filtered one, giving {7, 8} and {7, 7}.
            Assert.Equal(new long[] { 7, 8 }, all);
            Assert.Equal(new long[] { 7, 7 }, ofJob7);
        }

        [Fact]
        public void AnIntegerSettingIsReadBackIntoTheBagItemMadeForIt()
        {
            EffectProperty settings = new EffectProperty(EngineOperator.Filter.ID);
            settings.Items.Add(new EffectParameter { ID = 0, name = "Passes", ValueType = ParameterType.Int32, Min = 1, Max = 9, Granularity = 1, Numeric = true,
                Default = new TypedParameterValue<int>(ParameterType.Int32, 3) });
            ValuePropertyBase passes = OperatorPropertyBag.CreateNumericProperty(settings, new OperatorControl("Passes", ControlType.Numeric, 0, null), "passes", 0, false, "");

            // The item was built while the default was 3, so it keeps the old value until
            // SetNumericProperty reads parameter 0 at time zero into it.
            settings.Items[0].SetConstantValue(new TypedParameterValue<int>(ParameterType.Int32, 7));
            Assert.True(OperatorPropertyBag.SetNumericProperty(settings, 0, MTime.Zero, passes));
            Assert.Equal(7, Assert.IsType<ValuePropertyInt>(passes).Value);
        }
    }
}
