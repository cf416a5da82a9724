namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
    using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.Commands.Sequence;
    using EngineStandIn;
    using Xunit;

    /// <summary>
    /// The movie editor components (part 037) on the engine stand-in's movie document: the
    /// voice-over that records a narration into the movie.
    /// The timeline model itself can't load under Mono (its interface names WPF's IDataObject), nor
    /// can the movie editor model that holds the voice-over (it gives it its movie, scrubber time
    /// and command sequence; here the test does).
    /// </summary>
    [Collection("Engine")]
    public class MovieEditorComponentsTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "voiceover-" + Guid.NewGuid().ToString("N"));
        private readonly IDocument _movie;
        private readonly ISequence _sequence;
        private readonly ICommandSequence _commands;

        public MovieEditorComponentsTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine, "Braveren.TaltaNia.AssetWatcherService.AssetWatcherServiceRegistration,",
                "Braveren.NGStudio.EditorComponents.MovieEditorComponents.VoiceOverRegistration,"));
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            _movie = documents.GetDocument(documents.NewSequenceDocument(2, new VideoFormat(), new AudioFormat(), "Holiday"));
            _sequence = _movie.GetObject(_movie.RootObjectId).As<ISequence>();
            _commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Movie", true, null);
        }

        public void Dispose()
        {
            TestSetup.ShutDown(_host);
            if (Directory.Exists(_folder))
                Directory.Delete(_folder, true);
        }

        /// <summary>
        /// The voice-over as the movie editor makes it (of the class VoiceOverRegistration publishes).
        /// </summary>
        private VoiceOverModel NewVoiceOver()
        {
            VoiceOverModel voiceOver = (VoiceOverModel)ClassTypeImplementingInterface.CreateInstance<IVoiceOverModel>();
            voiceOver.Directory = _folder;
            voiceOver.Sequence = _sequence;
            voiceOver.RecordingPosition = 4.0;
            voiceOver.CommandSequence = _commands;
            return voiceOver;
        }

        [Fact]
        public void AVoiceOverGoesIntoTheMovieAsANarrationClipAndUndoTakesItOut()
        {
            VoiceOverModel voiceOver = NewVoiceOver();
            voiceOver.SetDefaultFileName();
            string fileName = voiceOver.FileName;

            voiceOver.StartRecording();
            voiceOver.StopRecording();

            Assert.Equal(3u, _sequence.GetTrackCount());
            Assert.True(_sequence.IsTrackNarrator(2));
            ITrack narration = _sequence.GetTrack(2);
            Assert.Equal(1u, narration.GetClipCount());
            Assert.Equal(4.0, narration.GetRecIn(0).Seconds);
            DbFileRecord record = PublicInterface.Get<IAssetDbQuery>().GetDbObject(narration.GetClip(0).As<IMediaExtern>().MediaGuid).Record as DbFileRecord;
            Assert.Equal(Path.Combine(_folder, fileName + ".wav"), record.FullPath);

            Assert.True(_commands.Wind(-1));
            Assert.Equal(2u, _sequence.GetTrackCount());
        }

        [Fact]
        public void TheVoiceOverRecordsPausesAndStopsInTurn()
        {
            VoiceOverModel voiceOver = NewVoiceOver();
            voiceOver.FileName = "Take";
            List<string> states = new List<string>();
            voiceOver.PropertyChanged += (sender, e) => { if (e.PropertyName == "State") states.Add(voiceOver.State.ToString()); };

            Assert.ThrowsAny<Exception>(() => voiceOver.StopRecording());
            voiceOver.StartRecording();
            Assert.ThrowsAny<Exception>(() => voiceOver.StartRecording());
            voiceOver.PauseRecording();
            Assert.ThrowsAny<Exception>(() => voiceOver.PauseRecording());
            voiceOver.StartRecording();
            voiceOver.StopRecording();

            Assert.Equal(new[] { "Recording", "Paused", "Recording", "Idle" }, states);
            Assert.Null(voiceOver.FileName);
        }

        [Fact]
        public void AVoiceOverDoesNotStartOverAnExistingFileOrWithoutAMovie()
        {
            VoiceOverModel voiceOver = NewVoiceOver();
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "Voice-over 1.wav"), "taken");
            voiceOver.FileName = "Voice-over 1";

            Assert.ThrowsAny<Exception>(() => voiceOver.StartRecording());
            Assert.Equal(VoiceOverState.Idle, voiceOver.State);
            voiceOver.SetDefaultFileName();
            Assert.Equal("Voice-over 2", voiceOver.FileName);

            voiceOver.Sequence = null;
            Assert.ThrowsAny<Exception>(() => voiceOver.StartRecording());
            Assert.Equal(VoiceOverState.Idle, voiceOver.State);
        }

        /// <summary>
        /// Inserts ten seconds of an imported video at the start of the first track.
        /// </summary>
        private void InsertVideo()
        {
            string file = Path.Combine(_folder, "beach.avi");
            Directory.CreateDirectory(_folder);
            File.WriteAllText(file, "video");
            DbFileRecord record = null;
            Assert.True(PublicInterface.Get<Braveren.TaltaNia.AssetWatcherService.IAssetDbImport>().ImportFile(file, false, ref record));
            ISequenceInsertCommand insert = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISequenceInsertCommand>();
            insert.SetSequence(_sequence.ObjectId);
            insert.Position = new MTime(0);
            insert.TrackIndex = 0;
            insert.AddInsertInfo(new RecordInsertInfo(record.Guid, new MTime(0), new MTime(10)));
            Assert.True(_commands.Execute(insert));
        }

        [Fact]
        public void AnInsertTellsTheTimelineItsClipsOnlyWhenDoneAndAClipEffectIsUndone()
        {
            List<ICommandInfo> runs = new List<ICommandInfo>();
            _commands.CommandExecuted += (sender, e) => runs.Add(e.CustomCommandInfo);
            InsertVideo();
            Assert.True(_commands.Wind(-1));
            Assert.True(_commands.Wind(1));

            Assert.Equal(new[] { CommandExecutionMode.Execute, CommandExecutionMode.Undo, CommandExecutionMode.Redo }, runs.Select(r => r.ExecutionMode).ToArray());
            ITrack track = _sequence.GetTrack(0);
            Assert.Equal(new[] { track.GetClipId(0) }, ((ISequenceInsertCommandInfo)runs[0]).InsertedClips);

            OperatorId blur = new OperatorId(Guid.NewGuid(), Guid.NewGuid(), Guid.Empty);
            Assert.True(EffectCollectionHandler.AddEffect(_sequence, track, track.GetClip(0), blur, 2, 0, _commands, false));
            Assert.Equal(0, EffectCollectionHandler.FindOperatorPos(track, track.GetClip(0), blur, 0, SourceCategories.Video));
            Assert.True(_commands.Wind(-1));
            Assert.Empty(_sequence.GetTrack(0).GetClipEffects(0));
        }
    }
}
