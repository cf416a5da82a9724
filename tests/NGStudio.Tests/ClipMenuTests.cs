namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.Commands.Sequence;
    using EngineStandIn;
    using Xunit;

    /// <summary>
    /// A movie clip's menus and its waveform (part 037) on a movie of the engine stand-in. The
    /// timeline model can't load under Mono (its interface names WPF's IDataObject), nor can the
    /// clip controls and the WaveView: the test takes their place where they hand the clip to its
    /// menu model (CreateClipContextMenuCommand) and ask the clip's wave data (WaveView).
    /// </summary>
    [Collection("Engine")]
    public class ClipMenuTests : IDisposable
    {
        /// <summary>
        /// The sequence model of a timeline, as far as a clip's menu talks to it: it keeps the
        /// edit actions it is asked to do.
        /// </summary>
        private class Timeline : SequenceModel
        {
            public readonly List<Tuple<EditActions, EditActionParameterBase>> Actions = new List<Tuple<EditActions, EditActionParameterBase>>();

            protected override void OnTrackStructureUpdate()
            {
            }

            protected override IEditActionResult OnEditAction(EditActions action, EditActionType actionType, EditActionParameterBase parameter)
            {
                Actions.Add(Tuple.Create(action, parameter));
                return EditActionResultBase.SuccessResult;
            }
        }

        /// <summary>
        /// The samples a waveform request gives.
        /// </summary>
        private class Samples : ICacheDataTarget
        {
            public WavSamples Value;
            public CacheItemCreationHints CreationHints { get { return CacheItemCreationHints.None; } }
            public bool NotifyNewRequest(ICacheRequest request) { return true; }
            public bool Create(ICacheRequest request, IntPtr buffer, object bufferDesc) { return false; }

            public bool Create(ICacheRequest request, byte[] buffer, object bufferDesc)
            {
                Value = ((WavCacheResult)bufferDesc)._ws;
                return true;
            }
        }

        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly ICommandSequence _commands;

        public ClipMenuTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
            // As PixieHandlerRegistration starts the licence handler (the rest of its Init needs WPF).
            PixieHandlerRegistration.StartHandler();
            _commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Movie", true, null);
        }

        public void Dispose()
        {
            PublicInterface.Revoke<IPixieHandler>(PixieHandler.Instance);
            PublicInterface.Revoke<IPixieHelper>(PixieHelper.Instance);
            TestSetup.ShutDown(_host);
        }

        private static uint Type(string name)
        {
            return PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName(name);
        }

        /// <summary>
        /// The model of a clip as the timeline makes it for the clip's context menu.
        /// </summary>
        private static ISequenceClipModel ClipModel(SequenceModel timeline, uint trackIndex, uint clipIndex)
        {
            Type type = typeof(SequenceModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineClipModel");
            return (ISequenceClipModel)Activator.CreateInstance(type, timeline, trackIndex, clipIndex);
        }

        [Fact]
        public void AClipsMenuCutsCopiesAndPastesAndAMontagesMenuPastesIntoTheDropZoneChosen()
        {
            // A video and a montage of the library, dropped into a new movie.
            OperatorId op = EngineOperator.All.Single(o => o.Category == OperatorCategory.Montage).ID;
            ISequence sequence = MediaEditorMovieTests.Movie(_commands, new DbFileRecord(Type("Video"), @"C:\Media\dive.mp4") { Duration = new MTime(30) },
                new DbFxRecord(Type("Montage"), op.Engine, op.Operator, op.UI, "Split screen"));
            Timeline timeline = new Timeline { Document = PublicInterface.Get<IDocumentManager>().GetDocument(sequence.DocumentInstanceId), Sequence = sequence };

            // The video's menu: no montage to paste into.
            ClipContextMenuModel menu = new ClipContextMenuModel(ClipModel(timeline, 0, 0));
            Assert.False(menu.ClipMontageSpecialPasteModel.IsPasteVisible);
            Assert.Empty(menu.ClipMontageSpecialPasteModel.DropZones);
            menu.CutCommand.Execute(null);
            menu.CopyCommand.Execute(null);
            Assert.True(menu.PasteCommand.CanExecute(null));
            menu.PasteCommand.Execute(null);

            // The same menu opened on the montage (as the clip control's opening points it there)
            // lists one drop zone for each of its two inputs.
            menu.ClipModel = ClipModel(timeline, 0, 1);
            IList<MontageDropZoneItemModel> zones = menu.ClipMontageSpecialPasteModel.DropZones;
            Assert.True(menu.ClipMontageSpecialPasteModel.IsPasteVisible);
            Assert.Equal(new uint[] { 0, 1 }, zones.Select(z => z.Index).ToArray());
            zones[1].PasteToDropZoneCommand.Execute(null);

            Assert.Equal(new[] { EditActions.selectionCut, EditActions.selectionCopy, EditActions.selectionPaste, EditActions.PasteInputToMontage },
                timeline.Actions.Select(a => a.Item1).ToArray());
            EditActionParameterPasteInputToMontage paste = Assert.IsType<EditActionParameterPasteInputToMontage>(timeline.Actions[3].Item2);
            Assert.Equal(new uint[] { 0, 1, 1 }, new[] { paste.TrackIndex, paste.ClipIndex, paste.DropZoneIndex });
        }

        [Fact]
        public void AClipsEffectsLineRevertsItsCorrectionsItsEffectsMenuDeletesThemAndItsTransitionMenuListsTheRatedTransitions()
        {
            // Two videos, the second with a filter, and two transitions of the library, rated five
            // and four stars.
            ISequence sequence = MediaEditorMovieTests.Movie(_commands, new DbFileRecord(Type("Video"), @"C:\Media\dive.mp4") { Duration = new MTime(30) },
                new DbFileRecord(Type("Video"), @"C:\Media\reef.mp4") { Duration = new MTime(20) });
            Assert.True(MediaEditorMovieTests.Effects(sequence, _commands, 1).Add_Effect(EngineOperator.Filter.ID, 0, true));
            OperatorId op = EngineOperator.Transition.ID;
            DbFxRecord dissolve = new DbFxRecord(Type("Transition"), op.Engine, op.Operator, op.UI, "Dissolve") { Rating = 5 };
            DbFxRecord wipe = new DbFxRecord(Type("Transition"), op.Engine, op.Operator, op.UI, "Wipe") { Rating = 4 };
            foreach (DbFxRecord transition in new[] { dissolve, wipe })
            {
                transition.SetTypeFlags(DbEffectTypeFlags.UseAsTransition);
                Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(transition));
            }
            Timeline timeline = new Timeline { Document = PublicInterface.Get<IDocumentManager>().GetDocument(sequence.DocumentInstanceId), Sequence = sequence };

            // The effects line's menu reverts the corrections; the clip menu's effects submenu
            // shows for the clip with an effect only, and deletes them all.
            new ClipFiltersContextMenuModel(ClipModel(timeline, 0, 1)).CorrectionsRevertToOriginalCommand.Execute(null);
            Assert.False(new ClipContextMenuModel(ClipModel(timeline, 0, 0)).ClipEffectsModel.IsEffectsVisible);
            IClipEffectsMenuModel effects = new ClipContextMenuModel(ClipModel(timeline, 0, 1)).ClipEffectsModel;
            Assert.True(effects.IsEffectsVisible);
            effects.EffectDeleteAllCommand.Execute(null);
            Assert.Equal(new[] { EditActions.deleteAllCorrections, EditActions.deleteAllEffects }, timeline.Actions.Select(a => a.Item1).ToArray());
            Assert.All(timeline.Actions.Select(a => (EditActionParameterTrackClipIndex)a.Item2), p => Assert.Equal(new uint[] { 1, 0 }, new[] { p.ClipIndex, p.TrackIndex }));

            // The fade-in's menu offers the five-star transition to replace it with.
            TransitionItem item = Assert.Single(new ClipTransitionMenuModel(ClipModel(timeline, 0, 1), TransitionType.FadeIn).TopRatedTransitionList);
            Assert.Equal(dissolve.Id, item.RecordId);
            Assert.Equal("Dissolve", item.TransitionName);
        }

        [Fact]
        public void FindSourceOnAClipsTransitionSelectsTheTransitionsLibraryRecord()
        {
            // The library's transition, filed as the effect watcher files an operator.
            OperatorId op = EngineOperator.All.Single(o => o.Category == OperatorCategory.Transition).ID;
            DbFxRecord dissolve = new DbFxRecord(Type("Transition"), op.Engine, op.Operator, op.UI, "Dissolve");
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(dissolve));
            ISequence sequence = MediaEditorMovieTests.Movie(_commands, new DbFileRecord(Type("Video"), @"C:\Media\dive.mp4") { Duration = new MTime(30) });
            ISequenceInsertTransitionCommand insert = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISequenceInsertTransitionCommand>();
            insert.SetSequence(sequence.ObjectId);
            insert.Position = new MTime(1);
            insert.TrackIndex = 0;
            insert.DbRecordGuid = dissolve.Guid;
            insert.DefaultDuration = new MTime(2);
            Assert.True(_commands.Execute(insert));
            Timeline timeline = new Timeline { Document = PublicInterface.Get<IDocumentManager>().GetDocument(sequence.DocumentInstanceId), Sequence = sequence };
            Guid navigated = Guid.Empty;
            timeline.NavigateToDbGuid += (guid, offset) => navigated = guid;

            new ClipTransitionMenuModel(ClipModel(timeline, 0, 0), TransitionType.FadeIn).FindSourceTransitionCommand.Execute(null);

            Assert.Equal(dissolve.Guid, navigated);
        }

        [Fact]
        public void ReplaceOnAClipsTransitionListsTheEnginesDissolve()
        {
            // The engine's transition, filed as the effect watcher files a transition operator.
            OperatorId op = EngineOperator.All.Single(o => o.Category == OperatorCategory.Transition).ID;
            DbFxRecord dissolve = new DbFxRecord(Type("Transition"), op.Engine, op.Operator, op.UI, "Dissolve");
            dissolve.SetTypeFlags(DbEffectTypeFlags.UseAsTransition | DbEffectTypeFlags.Video | DbEffectTypeFlags.Audio);
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(dissolve));
            ISequence sequence = MediaEditorMovieTests.Movie(_commands, new DbFileRecord(Type("Video"), @"C:\Media\dive.mp4") { Duration = new MTime(30) });
            Timeline timeline = new Timeline { Document = PublicInterface.Get<IDocumentManager>().GetDocument(sequence.DocumentInstanceId), Sequence = sequence };

            TransitionItem item = Assert.Single(new ClipTransitionMenuModel(ClipModel(timeline, 0, 0), TransitionType.FadeIn).DissolveTransitionList);
            Assert.Equal(dissolve.Id, item.RecordId);
        }

        /// <summary>
        /// Writes the header of a 16-bit PCM wave file whose data is the given number of bytes.
        /// </summary>
        private static void WaveHeader(BinaryWriter wav, int channels, int rate, int dataBytes)
        {
            wav.Write(System.Text.Encoding.ASCII.GetBytes("RIFF"));
            wav.Write(36 + dataBytes);
            wav.Write(System.Text.Encoding.ASCII.GetBytes("WAVEfmt "));
            foreach (int field in new[] { 16, 1 | channels << 16, rate, rate * channels * 2, channels * 2 | 16 << 16 })
                wav.Write(field);
            wav.Write(System.Text.Encoding.ASCII.GetBytes("data"));
            wav.Write(dataBytes);
        }

        [Fact]
        public void AnAudioClipsWaveDataAsksItsSourceForTheFormatOfTheRequest()
        {
            // A second of silent 16-bit stereo at 8000 a second.
            string file = Path.Combine(TestSetup.NewFolder("Wave"), "song.wav");
            using (BinaryWriter wav = new BinaryWriter(File.Create(file)))
            {
                WaveHeader(wav, 2, 8000, 32000);
                wav.Write(new byte[32000]);
            }
            ISequence sequence = MediaEditorMovieTests.Movie(_commands, new DbFileRecord(Type("Audio"), file) { Duration = new MTime(1) });
            ITrack track = sequence.GetTrack(0);

            // The clip's wave data as BasicClipControl.Get_WaveData makes it, asked as WaveView asks.
            IWaveData data = new Wavform2Wavedata(track.GetClip(0).As<ISource>(), 0, track.GetDuration(0));
            WaveFormat format;
            int bytes;
            Assert.True(data.GetInfo(300, out format, out bytes));
            Assert.Equal(new[] { 300, 16, 2, 300 * 2 * 2 }, new[] { format.nSamplesPerSec, format.wBitsPerSample, format.nChannels, bytes });
            Samples samples = new Samples();
            data.GetData(samples, format, 100, 50);

            // The samples come as asked: from the first, as many, on both channels, two bytes each.
            Assert.Equal(new[] { 100, 50, 2, 50 * 2 }, new[] { samples.Value.First, samples.Value.Count, samples.Value.Channels, samples.Value.GetSamples(1).Length });
        }

        [Fact]
        public void WaveDataKeepsTheFormatsMaximumNotTheLoudestPeak()
        {
            // A second of 16-bit mono at 4000 a second whose loudest sample is 1000.
            MemoryStream wav = new MemoryStream();
            BinaryWriter writer = new BinaryWriter(wav);
            WaveHeader(writer, 1, 4000, 8000);
            for (int i = 0; i < 4000; i++)
                writer.Write((short)(i % 100 == 0 ? 1000 : 0));
            wav.Position = 0;
            WaveStream stream = new WaveStream(wav);

            Assert.Equal(new long[] { 32768, 32768 }, new[] { new WaveData(stream).MaxVal, new WaveData(stream, 1000).MaxVal });
        }
    }
}
