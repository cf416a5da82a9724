namespace NGStudio.Tests
{
    using System;
    using System.Collections.ObjectModel;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
    using Braveren.TaltaNia;
    using EngineStandIn;
    using Xunit;

    /// <summary>
    /// The clip editor components (part 039): the keyframed parameters list of the media editor's
    /// effect editor, on the soft focus of a movie's video of the engine stand-in. It adds, removes
    /// and moves the effect's keys through the engine's keyframe command, and the transport's player
    /// follows a moved key. (The media editor's ClipEditorAVModel names WPF types, which Mono cannot
    /// load, so the list is filled here as its RefreshEffectEditor fills it.)
    /// </summary>
    [Collection("Engine")]
    public class ClipEditorTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly ICommandSequence _commands;
        private readonly ISequence _movie;
        private readonly IPlayer _player;
        private readonly KeyframedParametersList _list;

        public ClipEditorTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine, "Braveren.NGStudio.EditorComponents.ClipEditorComponents.TransportModelRegistration,"));
            _commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Clip editor", true, null);
            _movie = MediaEditorMovieTests.Movie(_commands, MediaEditorMovieTests.Item("Video", "/videos/trip.mp4"));
            Assert.True(MediaEditorMovieTests.Effects(_movie, _commands, 0).Add_Effect(EngineOperator.Filter.ID, 0, true));

            // The editor's transport plays the movie.
            ITransportModel transport = ClassTypeImplementingInterface.CreateInstance<ITransportModel>();
            _player = PublicInterface.Get<IPlayerController>().CreatePlayer(IntPtr.Zero, null, null, null);
            _player.SetPlayee(PublicInterface.Get<IPlayeeController>().CreatePlayee(_movie.ObjectId));
            transport.SetPlayer(_player, true);

            // The amount's keys: 10 at the start, 50 at 4 s.
            IEffectInterpolationCommand keys = PublicInterface.Get<ICommandRegistry>().CreateCommand<IEffectInterpolationCommand>();
            keys.EffectId = Effect.ObjectId;
            keys.EffectDuration = new MTime(5);
            keys.SetActions(new[] { Key(0, 10), Key(4, 50) }.Select(k => new OperatorInterpolationAction { type = OperatorInterpolationActionType.InsertKeyFrame, key = k }).ToArray());
            Assert.True(_commands.Execute(keys));
            _list = new KeyframedParametersList { EffectID = Effect.ObjectId, EffectDuration = new MTime(5), CommandSequence = _commands, FrameLength = new MTime(0.04), SeekCommand = transport.SeekCommand };
        }

        public void Dispose()
        {
            TestSetup.ShutDown(_host);
        }

        /// <summary>
        /// The effect as the movie now has it (an undo gives the movie its clips of before).
        /// </summary>
        private IEffect Effect
        {
            get { return MediaEditorMovieTests.Effects(_movie, _commands, 0).Effects[0]; }
        }

        private static Keyframe Key(double seconds, double value)
        {
            return new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.Double, value), new MTime(seconds)), null, InterpolationTypes.linear, TimeInterpolation.linear);
        }

        /// <summary>
        /// The times of the amount's keys in the engine, and the list the editor shows of them: the
        /// parameter's keyframes (ClipEditorAVModel.RefreshEffectPropertyBagImpl), selected as the
        /// only list (KeyframedParametersList.LoadNewList, which reads WPF's application resources).
        /// </summary>
        private double[] Listed()
        {
            IParameter amount = Effect.GetProperty(SourceCategories.Video).GetParameter(0);
            KeyframeList keys = new KeyframeList { ParameterID = amount.ID };
            foreach (Keyframe key in amount.Keyframes)
                keys.Add(new KeyframeListItem(key, amount.name));
            _list.Clear();
            _list.Add(keys);
            keys.Properties.IsSelected = true;
            return keys.Select(k => Math.Round(k.Time.Seconds, 6)).ToArray();
        }

        private double Value(double seconds)
        {
            return ((TypedParameterValue<double>)Effect.GetProperty(SourceCategories.Video).GetParameter(0).InterpolatedValue(new MTime(seconds))).Value;
        }

        [Fact]
        public void AKeyIsAddedToEveryParameterAtThePlayheadAndRemovedAgain()
        {
            Listed();
            _list.AddKeyframeAtPosForAll(new MTime(2.0), Effect.GetProperty(SourceCategories.Video));
            Assert.Equal(new[] { 0.0, 2.0, 4.0 }, Listed());

            // Where every parameter has a key, or none has, nothing runs.
            uint done = _commands.UndoCount;
            _list.AddKeyframeAtPosForAll(new MTime(2.0), Effect.GetProperty(SourceCategories.Video));
            _list.DeleteKeyframeAtPosForAll(new MTime(3.0));
            Assert.Equal(done, _commands.UndoCount);

            _list.DeleteKeyframeAtPosForAll(new MTime(2.0));
            Assert.Equal(new[] { 0.0, 4.0 }, Listed());
            Assert.True(_commands.Wind(-1));
            Assert.Equal(new[] { 0.0, 2.0, 4.0 }, Listed());
        }

        [Fact]
        public void AKeyTakesTheValueAtItsTimeAndTheKeysInTheFrameAtThePlayheadAreDeleted()
        {
            Listed();
            foreach (double seconds in new[] { 0.04, 0.07, 0.08 })
                _list.AddKeyframeAtPos(new MTime(seconds), Effect.GetProperty(SourceCategories.Video));
            Assert.Equal(new[] { 0.0, 0.04, 0.07, 0.08, 4.0 }, Listed());
            Assert.Equal(10.8, Value(0.08), 6);

            _list.PlayerPos = new MTime(0.04);
            Assert.Equal(new[] { false, true, true, false, false }, _list[0].Select(k => k.IsSelected));
            _list.DeleteSelectedKeyframes();
            Assert.Equal(new[] { 0.0, 0.08, 4.0 }, Listed());
        }

        [Fact]
        public void MovedKeysLandOnFramesAndThePlayerFollowsTheLatestUnlessTheChangeRequestTakesTheMoveOver()
        {
            Listed();
            _list.SeekOffset = new MTime(10.0);

            Assert.True(_list.ModifyKeyframesPos(0, new Collection<KeyframeListItem>(_list[0]), new MTime(0.31), true));
            Assert.Equal(new[] { 0.32, 4.32 }, Listed());
            Assert.Equal(14.32, _player.Position.Seconds, 6);

            KeyframedParametersListChangeRequestArgs request = null;
            _list.ChangeRequest += (s, e) => { request = e; e.Handled = true; };
            Assert.True(_list.ModifyKeyframesPos(0, new Collection<KeyframeListItem>(_list[0]), new MTime(0.5), true));
            Assert.Equal(new MTime(0.5), request.MoveOffset);
            Assert.Equal(new[] { 0.32, 4.32 }, Listed());
        }

        [Fact]
        public void KeyListStaysInTimeOrderAndFindsOnlyRealKeysAtATime()
        {
            KeyframeList list = new KeyframeList();
            list.InsertAtPos(new KeyframeListItem(Key(2.0, 1)));
            list.InsertAtPos(new KeyframeListItem(Key(1.0, 1), new ParameterPoint(null, new MTime(3.0))));
            list.InsertAtPos(new KeyframeListItem(Key(1.0, 1)));

            Assert.Equal(new[] { 1.0, 2.0, 3.0 }, list.Select(k => k.Time.Seconds));
            Assert.Same(list[0], list.KeyAtPos(new MTime(1.0)));
            Assert.Null(list.KeyAtPos(new MTime(3.0)));
        }
    }
}
