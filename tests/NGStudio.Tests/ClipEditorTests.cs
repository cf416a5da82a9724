namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
    using Braveren.TaltaNia;
    using EngineStandIn;
    using Xunit;

    /// <summary>
    /// Test double of the engine's keyframe command (the engine implements IEffectInterpolationCommand):
    /// it keeps what it was run with.
    /// </summary>
    [Serializable]
    public class EffectInterpolationCommandDouble : CommandDouble, IEffectInterpolationCommand
    {
        public static readonly List<EffectInterpolationCommandDouble> Executed = new List<EffectInterpolationCommandDouble>();

        public OperatorInterpolationAction[] Actions;
        public ID Effect;

        public void SetActions(OperatorInterpolationAction[] actions) { Actions = actions; }
        public ID EffectId { set { Effect = value; } }
        public MTime EffectDuration { set { } }
        public MTime KeySnapTolerance { set { } }

        public override string Name { get { return "Keyframes"; } }
        public override Type CommandType { get { return typeof(IEffectInterpolationCommand); } }

        public override void Do() { success = true; Executed.Add(this); }
        public override void Undo() { }
        public override void Redo() { }
    }

    /// <summary>
    /// The clip editor components (part 039): the keyframed parameters list that adds, removes and
    /// moves an effect's keyframes through the engine's keyframe command. (The photo operators
    /// name WPF's bitmap types in their virtual methods, which Mono cannot load.)
    /// </summary>
    public class ClipEditorTests : IDisposable
    {
        private class Seek : System.Windows.Input.ICommand
        {
            public readonly List<object> Targets = new List<object>();
            public event EventHandler CanExecuteChanged { add { } remove { } }
            public bool CanExecute(object parameter) { return true; }
            public void Execute(object parameter) { Targets.Add(parameter); }
        }

        private readonly ICommandRegistry _registry;
        private readonly KeyframedParametersList _list;
        private readonly Seek _seek = new Seek();

        public ClipEditorTests()
        {
            MTimeFactory.Register();
            Assert.Equal(ExtenderRegistration.Error.NoError, new Registration().Init());
            _registry = PublicInterface.Get<ICommandRegistry>();
            _registry.RegisterCommandClass(typeof(EffectInterpolationCommandDouble));
            EffectInterpolationCommandDouble.Executed.Clear();
            _list = new KeyframedParametersList
            {
                EffectID = new ObjectIdDouble(),
                CommandSequence = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Clip editor", true, null),
                FrameLength = new MTime(0.04),
                SeekCommand = _seek,
            };
        }

        public void Dispose()
        {
            _registry.UnRegisterCommandClass(typeof(EffectInterpolationCommandDouble));
        }

        /// <summary>
        /// The effect's parameters 1 and 2, whose values grow with time (10 per second).
        /// </summary>
        private static OperatorPropertyDouble Property()
        {
            OperatorPropertyDouble property = new OperatorPropertyDouble(3);
            property.Params.ForEach(p => { p.Value = 0; p.PerSecond = 10; });
            return property;
        }

        private static Keyframe Key(double seconds)
        {
            return new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.Double, 1), new MTime(seconds)), null, InterpolationTypes.linear, TimeInterpolation.linear);
        }

        private KeyframeList AddList(int parameterId, params double[] keys)
        {
            KeyframeList list = new KeyframeList { ParameterID = parameterId };
            foreach (double key in keys)
                list.Add(new KeyframeListItem(Key(key), "p" + parameterId));
            _list.Add(list);
            return list;
        }

        private OperatorInterpolationAction[] LastActions
        {
            get { return EffectInterpolationCommandDouble.Executed.Last().Actions; }
        }

        [Fact]
        public void KeyframesAreAddedAndRemovedForEveryParameterThroughTheKeyframeCommand()
        {
            AddList(1, 2.0);
            AddList(2);

            _list.AddKeyframeAtPosForAll(new MTime(2.0), Property());

            OperatorInterpolationAction[] added = LastActions;
            Assert.Equal(OperatorInterpolationActionType.none, added[0].type);
            Assert.Equal(OperatorInterpolationActionType.InsertKeyFrame, added[1].type);
            Assert.Equal(2, added[1].ParameterID);
            Assert.Equal(20.0, ((TypedParameterValue<double>)added[1].key.key.Value).Value);
            Assert.Same(_list.EffectID, EffectInterpolationCommandDouble.Executed.Last().Effect);

            _list.DeleteKeyframeAtPosForAll(new MTime(2.0));

            OperatorInterpolationAction[] removed = LastActions;
            Assert.Equal(OperatorInterpolationActionType.RemoveKeyframe, removed[0].type);
            Assert.Equal(new MTime(2.0), removed[0].key.key.Time);
            Assert.Equal(OperatorInterpolationActionType.none, removed[1].type);

            // Nothing to remove at a time without keys: no command runs.
            _list.DeleteKeyframeAtPosForAll(new MTime(3.0));
            Assert.Equal(2, EffectInterpolationCommandDouble.Executed.Count);
        }

        [Fact]
        public void ASingleKeyGoesIntoTheSelectedParameterOnly()
        {
            AddList(1);
            KeyframeList second = AddList(2);

            _list.AddKeyframeAtPos(new MTime(1.0), Property());
            Assert.Empty(EffectInterpolationCommandDouble.Executed);

            second.Properties.IsSelected = true;
            Assert.Same(second, _list.Properties.SelectedKeyframeList);
            _list.AddKeyframeAtPos(new MTime(1.0), Property());

            OperatorInterpolationAction action = Assert.Single(LastActions);
            Assert.Equal(2, action.ParameterID);
            Assert.Equal(10.0, ((TypedParameterValue<double>)action.key.key.Value).Value);
        }

        [Fact]
        public void KeysWithinTheFrameAtThePlayheadAreSelectedAndDeleted()
        {
            KeyframeList keys = AddList(1, 1.0, 1.03, 1.04);
            keys.Properties.IsSelected = true;

            _list.PlayerPos = new MTime(1.0);

            Assert.Equal(new[] { true, true, false }, keys.Select(k => k.IsSelected));
            Assert.Same(keys[0], keys.Properties.SelectedKeyframe);

            _list.DeleteSelectedKeyframes();
            Assert.Equal(new[] { 1.0, 1.03 }, LastActions.Select(a => a.key.key.Time.Seconds));
            Assert.All(LastActions, a => Assert.Equal(OperatorInterpolationActionType.RemoveKeyframe, a.type));
        }

        [Fact]
        public void MovedKeysLandOnFramesSkipAnchorsAndThePlayerFollowsTheLatest()
        {
            KeyframeList keys = AddList(1);
            keys.Add(new KeyframeListItem(Key(1.0)));
            keys.Add(new KeyframeListItem(Key(1.0), new ParameterPoint(null, new MTime(1.5))));
            keys.Add(new KeyframeListItem(Key(2.0)));
            _list.SeekOffset = new MTime(10.0);

            Assert.True(_list.ModifyKeyframesPos(1, new Collection<KeyframeListItem>(keys), new MTime(0.31), true));

            Assert.Equal(new[] { 1.32, 2.32 }, LastActions.Select(a => Math.Round(a.ModifiedKey.key.Time.Seconds, 6)));
            Assert.All(LastActions, a => Assert.Equal(OperatorInterpolationActionType.MofifyKeyframe, a.type));
            Assert.Equal(12.32, double.Parse((string)_seek.Targets.Single()), 6);
        }

        [Fact]
        public void AMoveTakenOverByTheChangeRequestRunsNoCommand()
        {
            KeyframeList keys = AddList(1, 1.0);
            KeyframedParametersListChangeRequestArgs request = null;
            _list.ChangeRequest += (s, e) => { request = e; e.Handled = true; };

            Assert.True(_list.ModifyKeyframesPos(1, new Collection<KeyframeListItem>(keys), new MTime(0.5), false));

            Assert.Equal(KeyframedParametersListChangeRequestType.Move, request.Type);
            Assert.Equal(new MTime(0.5), request.MoveOffset);
            Assert.Empty(EffectInterpolationCommandDouble.Executed);
        }

        [Fact]
        public void KeyListStaysInTimeOrderAndFindsOnlyRealKeysAtATime()
        {
            KeyframeList list = new KeyframeList();
            list.InsertAtPos(new KeyframeListItem(Key(2.0)));
            list.InsertAtPos(new KeyframeListItem(Key(1.0), new ParameterPoint(null, new MTime(3.0))));
            list.InsertAtPos(new KeyframeListItem(Key(1.0)));

            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, list.Select(k => k.Time.Seconds));
            Assert.Same(list[0], list.KeyAtPos(new MTime(1.0)));
            Assert.Null(list.KeyAtPos(new MTime(3.0)));
        }
    }
}
