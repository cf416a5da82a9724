/*
 * Drives the voice-over model against a fresh two-track sequence document, wiring in its
 * directory, sequence, recording position and command sequence by hand. Recording appends a
 * narrator track holding one clip at the recording position, whose media is a .wav file in the
 * test folder. Undoing once through the command sequence removes that track again. The model moves
 * between Recording, Paused and Idle, throws on steps out of turn, and refuses to start over an
 * existing file or without a sequence.
 */
namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using Braveren.AppFramework;
    using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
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
        /// <summary>
        /// Nothing creates this folder up front, so Dispose deletes it only if it exists.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "voiceover-" + Guid.NewGuid().ToString("N"));
        private readonly IDocument _movie;
        private readonly ISequence _sequence;
        private readonly ICommandSequence _commands;

        public MovieEditorComponentsTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine, "Braveren.TaltaNia.AssetWatcherService.AssetWatcherServiceRegistration,",
                "Braveren.NGStudio.EditorComponents.MovieEditorComponents.VoiceOverRegistration,"));
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            // The document starts with two tracks, which is why the narration lands at index 2 and
            // the track count goes from 2 to 3.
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
            // CreateInstance returns the registered IVoiceOverModel implementation; the cast
            // requires it to be VoiceOverModel.
            VoiceOverModel voiceOver = (VoiceOverModel)ClassTypeImplementingInterface.CreateInstance<IVoiceOverModel>();
            voiceOver.Directory = _folder;
            voiceOver.Sequence = _sequence;
            // Position in seconds where the narration clip is expected to start.
            voiceOver.RecordingPosition = 4.0;
            voiceOver.CommandSequence = _commands;
            return voiceOver;
        }

        [Fact]
        public void AVoiceOverGoesIntoTheMovieAsANarrationClipAndUndoTakesItOut()
        {
            VoiceOverModel voiceOver = NewVoiceOver();
            // The name is read before recording because StopRecording clears FileName, as the
            // state test shows.
            voiceOver.SetDefaultFileName();
            string fileName = voiceOver.FileName;

            voiceOver.StartRecording();
            voiceOver.StopRecording();

            // The narration becomes a third track, at index 2, and is marked as the narrator
            // track.
            Assert.Equal(3u, _sequence.GetTrackCount());
            Assert.True(_sequence.IsTrackNarrator(2));
            ITrack narration = _sequence.GetTrack(2);
            Assert.Equal(1u, narration.GetClipCount());
            Assert.Equal(4.0, narration.GetRecIn(0).Seconds);
            DbFileRecord record = PublicInterface.Get<IAssetDbQuery>().GetDbObject(narration.GetClip(0).As<IMediaExtern>().MediaGuid).Record as DbFileRecord;
            // The clip's media guid leads to a file record whose path is the folder plus the file
            // name with .wav appended.
            Assert.Equal(Path.Combine(_folder, fileName + ".wav"), record.FullPath);

            // A single step back with Wind(-1) undoes the whole recording, track included.
            Assert.True(_commands.Wind(-1));
            Assert.Equal(2u, _sequence.GetTrackCount());
        }

        [Fact]
        public void TheVoiceOverRecordsPausesAndStopsInTurn()
        {
            VoiceOverModel voiceOver = NewVoiceOver();
            voiceOver.FileName = "Take";
            List<string> states = new List<string>();
            // Only State changes are collected, as strings, in the order they are raised.
            voiceOver.PropertyChanged += (sender, e) => { if (e.PropertyName == "State") states.Add(voiceOver.State.ToString()); };

            // Stop while idle, Start while recording and Pause while paused each throw, and none
            // of them adds a state change.
            Assert.ThrowsAny<Exception>(() => voiceOver.StopRecording());
            voiceOver.StartRecording();
            Assert.ThrowsAny<Exception>(() => voiceOver.StartRecording());
            voiceOver.PauseRecording();
            Assert.ThrowsAny<Exception>(() => voiceOver.PauseRecording());
            // Start from Paused resumes recording.
            voiceOver.StartRecording();
            voiceOver.StopRecording();

            Assert.Equal(new[] { "Recording", "Paused", "Recording", "Idle" }, states);
            // A finished recording clears the file name.
            Assert.Null(voiceOver.FileName);
        }

        [Fact]
        public void AVoiceOverDoesNotStartOverAnExistingFileOrWithoutAMovie()
        {
            VoiceOverModel voiceOver = NewVoiceOver();
            Directory.CreateDirectory(_folder);
            // A file already exists at the name the model would record to.
            File.WriteAllText(Path.Combine(_folder, "Voice-over 1.wav"), "taken");
            voiceOver.FileName = "Voice-over 1";

            // The start fails and the state stays Idle.
            Assert.ThrowsAny<Exception>(() => voiceOver.StartRecording());
            Assert.Equal(VoiceOverState.Idle, voiceOver.State);
            voiceOver.SetDefaultFileName();
            // The default name skips the taken number 1 and yields Voice-over 2.
            Assert.Equal("Voice-over 2", voiceOver.FileName);

            voiceOver.Sequence = null;
            // With no sequence the start also fails without leaving Idle.
            Assert.ThrowsAny<Exception>(() => voiceOver.StartRecording());
            Assert.Equal(VoiceOverState.Idle, voiceOver.State);
        }
    }
}
