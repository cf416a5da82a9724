namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.Commands.Sequence;
    using EngineStandIn;
    using MontageEditor;
    using Xunit;

    /// <summary>
    /// The montage editor (part 010) on a montage of the library dropped into a movie of the engine
    /// stand-in: the editor model manager offers the editor for it as the timeline asks
    /// (ClipContextMenuModel.CanOpenEditorCore, SequenceModel.GetObjectInDocument), and the editor
    /// (which builds WPF elements, so its commands are run here as it runs them) fills its inputs
    /// and changes its settings.
    /// </summary>
    [Collection("Engine")]
    public class MontageEditorTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly ICommandSequence _commands;
        private readonly IDocument _movie;
        private readonly ISequence _sequence;
        private readonly IBaseClip _montage;

        /// <summary>
        /// The library's record of the montage operator the effect watcher found (AssetWatcherTests),
        /// dropped at the start of a new movie.
        /// </summary>
        public MontageEditorTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine, "Braveren.NGStudio.ElromexTools.EditorModelManager,"));
            MontageEditorRegistration.RegisterModelFactory();
            _commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Montage", true, null);
            OperatorId op = EngineOperator.All.Single(o => o.Category == OperatorCategory.Montage).ID;
            _sequence = MediaEditorMovieTests.Movie(_commands, new DbFxRecord(Type("Montage"), op.Engine, op.Operator, op.UI, "Split screen"));
            _movie = PublicInterface.Get<IDocumentManager>().GetDocument(_sequence.DocumentInstanceId);
            _montage = _sequence.GetTrack(0).GetClip(0);
        }

        public void Dispose()
        {
            _host.ShutDown();
        }

        private static uint Type(string name)
        {
            return PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName(name);
        }

        private static T Command<T>() where T : class, ICommand
        {
            return PublicInterface.Get<ICommandRegistry>().CreateCommand<T>();
        }

        private static DbRecord Add(DbRecord record)
        {
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(record));
            return record;
        }

        private bool Run(ICommand command)
        {
            return command.CanDo() && _commands.TryLockContext(command) && _commands.Execute(command);
        }

        /// <summary>
        /// The objects as the timeline names them to the editor model manager: a clip (and its
        /// effect), the movie, the track.
        /// </summary>
        private ObjectsInDocument Edited(params ID[] objects)
        {
            return new ObjectsInDocument(_movie, objects.Concat(new[] { _sequence.ObjectId, _sequence.GetTrack(0).ObjectId }).ToArray());
        }

        private static IList<IEditorModelFactory> Editors(object edited)
        {
            return PublicInterface.Get<IEditorModelManager>().GetMatchingEditors(edited, null);
        }

        [Fact]
        public void ADroppedMontageOpensInTheMontageEditorAndTakesMediaIntoAnInputAndANewSetting()
        {
            Assert.True(Assert.IsType<MontageEditorModelFactory>(Assert.Single(Editors(Edited(_montage.ObjectId)))).CanOpenFromContextMenu(_montage, null));
            Assert.Equal(10.0, _sequence.GetTrack(0).GetDuration(0).Seconds);

            // A video of the library dropped on the first input (SetInput).
            DbFileRecord video = (DbFileRecord)Add(new DbFileRecord(Type("Video"), @"C:\Media\dive.mp4") { Duration = new MTime(30) });
            IMontageSetInputCommand setInput = Command<IMontageSetInputCommand>();
            setInput.InputId = 0;
            setInput.SetInsertInfo(new RecordInsertInfo(video.Guid, MTime.Unassigned, MTime.Unassigned));
            setInput.TargetObjectId = _montage.ObjectId;
            Assert.True(Run(setInput));

            IInputList inputs = _movie.GetObject(_montage.ObjectId).As<IInputList>();
            IBaseClip input = _movie.GetObject(inputs.GetInput(0)).As<IBaseClip>();
            Assert.Equal(new object[] { "dive.mp4", 30.0, true }, new object[] { input.Name, input.ClipDuration.Seconds, inputs.IsPlaceholderInput(1) });

            // The settings panel's new value of the first setting (SettingsChanged).
            IAccessProperty settings = _movie.GetObject(_montage.ObjectId).As<IAccessProperty>();
            int divider = settings.GetProperty(SourceCategories.Video).Parameters[0].ID;
            IEffectInterpolationCommand interpolation = Command<IEffectInterpolationCommand>();
            interpolation.EffectId = _montage.ObjectId;
            interpolation.SetActions(new[] { new OperatorInterpolationAction { type = OperatorInterpolationActionType.SetValue, ParameterID = divider,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.Double, 80.0), MTime.Zero), null, InterpolationTypes.hold, TimeInterpolation.linear) } });
            interpolation.EffectDuration = MTime.Zero;
            Assert.True(_commands.Execute(interpolation));
            Func<double> value = () => ((TypedParameterValue<double>)_movie.GetObject(_montage.ObjectId).As<IAccessProperty>().GetProperty(SourceCategories.Video).GetParameter(divider).InterpolatedValue(MTime.Zero)).Value;
            Assert.Equal(80.0, value());

            Assert.True(_commands.Wind(-2));
            Assert.Equal(50.0, value());
            Assert.Equal(ID.InvalidId, _movie.GetObject(_montage.ObjectId).As<IInputList>().GetInput(0));
        }

        [Fact]
        public void AMontageRanksLowerWithAnEffectOrTheEffectsHintAndAMontageHintWinsForAnyObject()
        {
            EffectsOperationsHandler effects = MediaEditorMovieTests.Effects(_sequence, _commands, 0);
            Assert.True(effects.Add_Effect(EngineOperator.Filter.ID, 0, true));
            ID effect = effects.Effects[0].ObjectId;
            IEditorModelFactory editor = Assert.Single(Editors(Edited(_montage.ObjectId)));

            Assert.Equal(EditorModelRanking.PerfectMatch, editor.GetRanking(Edited(_montage.ObjectId), "effects"));
            Assert.Equal(EditorModelRanking.GoodMatch, editor.GetRanking(Edited(_montage.ObjectId), "Effects"));
            Assert.Equal(EditorModelRanking.GoodMatch, editor.GetRanking(Edited(_montage.ObjectId, effect), null));

            // The montage's effect, the movie or a file is no montage, unless the hint names it.
            Assert.Empty(Editors(Edited(effect, _montage.ObjectId)));
            Assert.Empty(Editors("holiday.mpg"));
            Assert.False(editor.CanOpenFromContextMenu(_sequence, null) || editor.CanOpenFromContextMenu("holiday.mpg", null));
            Assert.Equal(EditorModelRanking.PerfectMatch, editor.GetRanking(Edited(effect), "montage"));
            Assert.Equal(EditorModelRanking.PerfectMatch, editor.GetRanking("holiday.mpg", "Open in MONTAGE editor"));
        }

        [Fact]
        public void AnInputTakesOnlyMediaShiftsWithinItAndAMontageKeepsItsInputsThroughAnEditsUndo()
        {
            DbFileRecord song = (DbFileRecord)Add(new DbFileRecord(Type("Audio"), @"C:\Media\song.wav") { Duration = new MTime(20) });
            DbRecord filter = Add(new DbFxRecord(Type("Filter"), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), "Blur"));
            foreach (DbRecord record in new[] { filter, song })
            {
                IMontageSetInputCommand setInput = Command<IMontageSetInputCommand>();
                setInput.InputId = 1;
                setInput.SetInsertInfo(new RecordInsertInfo(record.Guid, MTime.Unassigned, MTime.Unassigned));
                setInput.TargetObjectId = _montage.ObjectId;
                Assert.Equal(record == song, Run(setInput));
            }

            foreach (double start in new[] { 25.0, 5.0 })
            {
                IMontageShiftInputCommand shift = Command<IMontageShiftInputCommand>();
                shift.InputId = 1;
                shift.TimeShift = new MTime(start);
                shift.TargetObjectId = _montage.ObjectId;
                Assert.Equal(start < 20, Run(shift));
            }
            MTime markIn, duration;
            Assert.True(_movie.GetObject(_montage.ObjectId).As<IInputList>().GetInputRange(1, out markIn, out duration));
            Assert.Equal(5.0, markIn.Seconds);

            // Muted, the input gives no sound.
            IMontageMuteAudioInputCommand mute = Command<IMontageMuteAudioInputCommand>();
            mute.InputId = 1;
            mute.Mute = true;
            mute.TargetObjectId = _montage.ObjectId;
            Assert.True(Run(mute));
            bool video = false, audio = true;
            Assert.True(_movie.GetObject(_montage.ObjectId).As<IAccessProperty>().GetInputs(SourceCategories.Video).GetChannels(1, ref video, ref audio));
            Assert.False(audio);

            // A trim of the montage, taken back, leaves it a montage with its input.
            ISequenceSetTransitionDurationCommand fade = Command<ISequenceSetTransitionDurationCommand>();
            ((ISequenceEditCommand)fade).SetSequence(_sequence.ObjectId);
            fade.Type = TransitionType.FadeIn;
            fade.Duration = new MTime(1);
            Assert.True(_commands.Execute(fade));
            Assert.True(_commands.Wind(-1));
            IInputList inputs = _sequence.GetTrack(0).GetClip(0).As<IInputList>();
            Assert.Equal("song.wav", _movie.GetObject(inputs.GetInput(1)).As<IBaseClip>().Name);
        }

        /// <summary>
        /// A clip of the movie copied as the timeline copies its selection, pasted into a drop zone
        /// of the montage as the timeline's PasteInputToMontage runs the paste (the timeline model
        /// names WPF types, so its steps are taken here).
        /// </summary>
        [Fact]
        public void AClipPastedIntoAMontagesDropZoneFillsThatInputAndUndoEmptiesIt()
        {
            DbFileRecord video = (DbFileRecord)Add(new DbFileRecord(Type("Video"), @"C:\Media\dive.mp4") { Duration = new MTime(30) });
            ISequenceInsertCommand insert = Command<ISequenceInsertCommand>();
            insert.AddInsertInfo(new RecordInsertInfo(video.Guid, new MTime(4), new MTime(6)));
            ((ISequenceEditCommand)insert).SetSequence(_sequence.ObjectId);
            insert.Position = new MTime(10);
            insert.TrackIndex = 0;
            Assert.True(_commands.Execute(insert));
            ISequenceSelectCommand select = Command<ISequenceSelectCommand>();
            select.SetSequence(_sequence.ObjectId);
            select.SetRegion(0, 0, new MTime(12), new MTime(12), SelectionType.Exclusive, false);
            Assert.True(_commands.Execute(select));
            IClipboardObject copied = _sequence.Clipboard;

            Func<uint, uint, bool> paste = (clipIndex, dropZone) =>
            {
                IPasteToMontageInputCommand command = Command<IPasteToMontageInputCommand>();
                command.SetSequence(_sequence.ObjectId);
                command.SetEditMode(SequenceEditMode.Smart);
                command.Clipboard = copied;
                command.TrackIndex = 0;
                command.ClipIndex = clipIndex;
                command.DropZoneIndex = dropZone;
                return Run(command);
            };
            Assert.False(paste(1, 1));      // the copied clip is no montage
            Assert.False(paste(0, 2));      // the montage has two inputs
            Assert.True(paste(0, 1));

            IInputList inputs = _movie.GetObject(_montage.ObjectId).As<IInputList>();
            MTime markIn, duration;
            Assert.True(inputs.GetInputRange(1, out markIn, out duration));
            Assert.Equal(new object[] { "dive.mp4", 4.0, true }, new object[] { _movie.GetObject(inputs.GetInput(1)).As<IBaseClip>().Name, markIn.Seconds, inputs.IsPlaceholderInput(0) });
            Assert.True(_commands.Wind(-1));
            Assert.True(_movie.GetObject(_montage.ObjectId).As<IInputList>().IsPlaceholderInput(1));
        }
    }
}
