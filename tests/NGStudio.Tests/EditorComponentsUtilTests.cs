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
    /// EditorComponentsUtil (part 023): the operator property bag that effect editors show, over
    /// the engine stand-in's operator manager, and the event aggregator its players talk through.
    /// </summary>
    [Collection("Engine")]
    public class EditorComponentsUtilTests
    {
        /// <summary>
        /// A slider of one parameter; controls with the same LockID move together.
        /// </summary>
        private class Control : IOperatorEditorControlDescription
        {
            public string name { get; set; }
            public string description { get { return ""; } }
            public ConditionAction CheckConditions(IOperatorProperty iOP, MTime pos, IConditionEnvironment env) { return ConditionAction.None; }
            public ControlType Type { get { return ControlType.Numeric; } }
            public IList<int> ParameterIDs { get; set; }
            public int LockID { get; set; }
            public string GetAttribute(string key) { return ""; }
            public string TranslateValue(ParameterValue value) { throw new NotSupportedException(); }
        }

        private class Group : IOperatorEditorGroupDescription
        {
            public string name { get { return "Group"; } }
            public string description { get { return ""; } }
            public ConditionAction CheckConditions(IOperatorProperty iOP, MTime pos, IConditionEnvironment env) { return ConditionAction.None; }
            public IList<IOperatorEditorElement> Elements { get; set; }
            public GroupInitialState InitialState { get { return GroupInitialState.Expanded; } }
            public string usage { get { return ""; } }
        }

        private class Editor : IOperatorEditorDescription
        {
            public bool IsValid { get { return true; } }
            public bool IsEmpty { get { return false; } }
            public OperatorId ID { get { return new OperatorId(Guid.Empty, Guid.Empty, Guid.Empty); } }
            public int EditorID { get { return 1; } }
            public string name { get { return "Effect"; } }
            public IList<IOperatorPreset> Presets { get { return null; } }
            public IList<IOperatorEditorElement> Elements { get; set; }
            public SourceCategories SupportedSourceCategories { get { return SourceCategories.Video; } }
            public CustomEditorType CustomEditor { get { return CustomEditorType.None; } }
            public bool IsAutomaticActive { get { return false; } }
            public bool IsStabilizeActive { get { return false; } }
            public string CustomModule { get { return null; } }
            public string Theme { get { return null; } }
            public string DemoMovie { get { return null; } }
            public string host { get { return null; } }
        }

        private readonly OperatorPropertyDouble _property = new OperatorPropertyDouble();

        public EditorComponentsUtilTests()
        {
            // The bag reaches the engine's operator manager through PublicInterface, as in the program.
            Assert.Equal(ExtenderRegistration.Error.NoError, new EngineRegistration().Init());
            _property.Params.Add(new ParameterDouble { ID = 1, Value = 2.5 });
            _property.Params.Add(new ParameterDouble { ID = 2, Value = 4 });
        }

        private static Editor EditorOf(params IOperatorEditorElement[] elements)
        {
            return new Editor { Elements = elements.ToList() };
        }

        private static OperatorInterpolationAction[] ActionsFor(OperatorPropertyBag bag, ValuePropertyBase edited)
        {
            object actions, parameters;
            bag.GetActionsForModifiedProperty(edited, out actions, out parameters);
            return (OperatorInterpolationAction[])actions;
        }

        private static double ValueOf(OperatorInterpolationAction action)
        {
            return ((TypedParameterValue<double>)action.key.key.Value).Value;
        }

        [Fact]
        public void Bag_shows_a_parameter_value_and_turns_an_edit_into_a_set_value_action_for_it()
        {
            OperatorPropertyBag bag = new OperatorPropertyBag();
            Assert.True(bag.Init(_property, EditorOf(new Control { name = "Size", ParameterIDs = new List<int> { 1 } }), false, false));

            ValuePropertyDouble size = (ValuePropertyDouble)bag.TheBag.ValuePropertyList.Single();
            Assert.Equal(2.5, size.Value);

            List<ValuePropertyBase> changed = new List<ValuePropertyBase>();
            bag.BagChanged += (sender, name) => changed.Add(sender);
            bag.CurrentPos = new MTime(3.0);
            size.Value = 7;
            Assert.Equal(new ValuePropertyBase[] { size }, changed);

            OperatorInterpolationAction action = ActionsFor(bag, size).Single();
            Assert.Equal(1, action.ParameterID);
            Assert.Equal(OperatorInterpolationActionType.SetValue, action.type);
            Assert.Equal(7.0, ValueOf(action));
            Assert.Equal(new MTime(3.0), action.key.key.Time);

            // A new position reads the values again: the bag follows the parameters.
            _property.Params[0].Value = 1;
            bag.CurrentPos = new MTime(4.0);
            Assert.Equal(1.0, size.Value);
        }

        [Fact]
        public void Locked_controls_of_a_group_take_the_edited_value_and_get_their_own_actions()
        {
            Group group = new Group
            {
                Elements = new List<IOperatorEditorElement>
                {
                    new Control { name = "Width", ParameterIDs = new List<int> { 1 }, LockID = 3 },
                    new Control { name = "Height", ParameterIDs = new List<int> { 2 }, LockID = 3 },
                },
            };
            OperatorPropertyBag bag = new OperatorPropertyBag();
            Assert.True(bag.Init(_property, EditorOf(group), false, false));
            ValuePropertyBag groupBag = (ValuePropertyBag)bag.TheBag.ValuePropertyList.Single();
            ValuePropertyDouble width = (ValuePropertyDouble)groupBag.ValuePropertyList[0];
            ValuePropertyDouble height = (ValuePropertyDouble)groupBag.ValuePropertyList[1];

            width.Value = 6;

            OperatorInterpolationAction[] actions = ActionsFor(bag, width);
            Assert.Equal(new[] { 1, 2 }, actions.Select(a => a.ParameterID));
            Assert.Equal(6.0, ValueOf(actions[0]));
            Assert.Equal(6.0, height.Value);

            // Unlocked, an edit is the edited control's alone.
            width.PropertyLocking.IsLocked = false;
            Assert.Equal(new[] { 1 }, ActionsFor(bag, width).Select(a => a.ParameterID));
        }

        [Fact]
        public void Bag_is_not_built_for_an_operator_the_engine_has_no_editor_for_and_positions_are_not_negative()
        {
            OperatorPropertyBag bag = new OperatorPropertyBag();
            Assert.False(bag.Init(_property, 0, false, false));
            Assert.Null(bag.TheBag);

            Assert.True(bag.Init(_property, EditorOf(new Control { name = "Size", ParameterIDs = new List<int> { 1 } }), false, false));
            bag.CurrentPos = new MTime(-2.0);
            Assert.Equal(MTime.Zero, bag.CurrentPos);
        }

        [Fact]
        public void Aggregator_event_reaches_its_subscribers_through_filter_and_until_unsubscribed()
        {
            OnPlayerModeChanged modeChanged = EventAggregator.GetInstance().GetEvent<OnPlayerModeChanged>();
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

            Assert.Equal(new long[] { 7, 8 }, all);
            Assert.Equal(new long[] { 7, 7 }, ofJob7);
        }
    }
}
