namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.Commands;
    using Braveren.TaltaNia.Commands.Documents;
    using Braveren.TaltaNia.Commands.Sequence;
    using MovieEditorNS;
    using Xunit;

    /// <summary>
    /// The movie editor (part 028): which data the editor model manager hands to it, and the movie
    /// files it saves through its command sequence. Its model and view name WPF types, which do
    /// not load here.
    /// </summary>
    [Collection("Engine")]
    public class MovieEditorTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly string _folder = TestSetup.NewFolder("movieeditor");
        private readonly MovieEditorModelFactory _factory = new MovieEditorModelFactory();
        private readonly EditorModelManager _manager;
        private readonly IDocumentManager _documents;
        private readonly uint _projectType;

        public MovieEditorTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine, "Braveren.NGStudio.ElromexTools.EditorModelManager,"));
            _documents = PublicInterface.Get<IDocumentManager>();
            _manager = (EditorModelManager)PublicInterface.Get<IEditorModelManager>();
            // What MovieEditorRegistration.Init registers (the rest of its Init needs WPF): the
            // project type, and the factory with the published manager.
            _projectType = MovieEditorRegistration.RegisterProjectType(PublicInterface.Get<IAssetTypeRegistry>());
            MovieEditorRegistration.RegisterModelFactory();
        }

        public void Dispose()
        {
            TestSetup.ShutDown(_host);
            Directory.Delete(_folder, true);
        }

        private IDbObject Record(DbRecord record)
        {
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(record));
            return PublicInterface.Get<IAssetDbQuery>().GetDbObject(record.Guid);
        }

        private IDbObject Project(string name)
        {
            return Record(new DbFileRecord(_projectType, Path.Combine(_folder, name + ".Movie.axp")));
        }

        private IDbObject Video(string name)
        {
            return Record(new DbFileRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Video"), Path.Combine(_folder, name + ".mp4")) { Duration = new MTime(30) });
        }

        private static T Command<T>() where T : class, ICommand
        {
            return PublicInterface.Get<ICommandRegistry>().CreateCommand<T>();
        }

        private static ICommandSequence Commands()
        {
            return PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Movie", true, null);
        }

        /// <summary>
        /// The movie with the video's first ten seconds put at each start, as the timeline inserts
        /// library records.
        /// </summary>
        private ISequence WithClips(IDocument movie, ICommandSequence commands, params double[] starts)
        {
            ISequence sequence = movie.GetObject(movie.RootObjectId).As<ISequence>();
            Guid video = Video("beach").Record.Guid;
            foreach (double start in starts)
            {
                ISequenceInsertCommand insert = Command<ISequenceInsertCommand>();
                insert.SetSequence(sequence.ObjectId);
                insert.Position = new MTime(start);
                insert.AddInsertInfo(new RecordInsertInfo(video, new MTime(0), new MTime(10)));
                Assert.True(commands.Execute(insert));
            }
            return sequence;
        }

        /// <summary>
        /// Saves the document into the file with the engine's save command, and opens the file as
        /// the desktop's Open does (OpenDocFile).
        /// </summary>
        private IDocument SavedAndReopened(IDocument document, string name)
        {
            string path = Path.Combine(_folder, name + ".Movie.axp");
            ISaveDocumentCommand save = Command<ISaveDocumentCommand>();
            save.Overwrite = File.Exists(path);
            save.DocumentId = document.DocumentId;
            save.FilePath = path;
            save.ProjectAssetTypeId = _projectType;
            Commands().Execute(save);
            // The movie editor takes the outcome from its own command.
            Assert.True(save.QuerySuccess());
            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(path, "File"));
            return _documents.GetDocument(_documents.OpenDocument(path, true));
        }

        /// <summary>
        /// A model that runs commands on its command sequence as the timeline does (ExecuteCommand).
        /// </summary>
        private class Editor : CommandEnabledModel
        {
            public bool Run(ICommand command, bool simulate)
            {
                return ExecuteCommand(command, simulate, false);
            }
        }

        /// <summary>
        /// A step of a drag of the edge at 10 s on the first track by the shift, as the timeline's
        /// clip adjust sends it (ripple edit).
        /// </summary>
        private static ISequenceAdjustCommand DragStep(ISequence sequence, double shift)
        {
            ISequenceAdjustCommand adjust = Command<ISequenceAdjustCommand>();
            adjust.Position = new MTime(10);
            adjust.Shift = new MTime(shift);
            adjust.TrackIndex = 0;
            ((ISequenceEditCommand)adjust).SetEditMode(SequenceEditMode.Ripple);
            ((ISequenceEditCommand)adjust).SetSequence(sequence.ObjectId);
            return adjust;
        }

        private IDocument NewMovie()
        {
            return _documents.GetDocument(_documents.NewSequenceDocument(2, new VideoFormat(), new AudioFormat(), Path.Combine(_folder, "New movie.Movie.axp")));
        }

        [Fact]
        public void TheManagerHandsANewMovieAndAMovieProjectToTheMovieEditorFirst()
        {
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(new List<IDbObject>(), null));
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(new List<IDbObject> { Project("Holiday") }, null));
            Assert.IsType<MovieEditorModelFactory>(Assert.Single(_manager.GetMatchingEditors(new List<IDbObject> { Project("Trip") }, null)));
            Assert.Empty(_manager.GetMatchingEditors(new List<IDbObject> { Video("beach") }, null));
        }

        [Fact]
        public void AMovieFileOrAnOpenMovieGoesToTheMovieEditorButAFileWithoutAMovieDoesNot()
        {
            IDocument movie = NewMovie();
            SavedAndReopened(movie, "Holiday");
            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(movie.DocumentId, null));

            // A file that holds no movie is not the movie editor's.
            string text = Path.Combine(_folder, "notes.Movie.axp");
            File.WriteAllText(text, "notes");
            Assert.Equal(EditorModelRanking.MisMatch, _factory.GetRanking(text, "File"));
        }

        [Fact]
        public void ASendToInCompactModeOrAMixOfMediaRanksBelowASingleProject()
        {
            IDbObject project = Project("Holiday");
            IDbObject scene = Record(new DbSubRecord(_projectType, project.Record.Guid, new[] { 1 }));

            Assert.Equal(EditorModelRanking.MisMatch, _factory.GetRanking(new List<IDbObject> { project }, "compact:sendTo"));
            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(new List<IDbObject>(), "NewMovie"));
            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(new List<IDbObject> { Video("beach"), project }, null));
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(new List<IDbObject> { scene }, null));
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(new List<object> { new List<IDbObject> { project }, "from the desktop" }, null));
        }

        [Fact]
        public void ASequenceOfADocumentIsTheMovieEditorsAndMoreSoWithEffects()
        {
            IDocument movie = NewMovie();
            ObjectsInDocument sequence = new ObjectsInDocument(movie, movie.RootObjectId);

            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(sequence, null));
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(sequence, "Effects"));
            uint collection = _documents.NewSmartCollectionDocument(1, "Smart");
            Assert.Equal(EditorModelRanking.MisMatch, _factory.GetRanking(collection, null));
        }

        [Fact]
        public void DraggingAClipsEndPreviewsEveryStepAndItsReleaseCommitsOneUndoableTrim()
        {
            // Two clips 2 s apart: after a preview the second's start lies nearer the press than
            // the first's end.
            IDocument movie = NewMovie();
            ICommandSequence commands = Commands();
            ISequence sequence = WithClips(movie, commands, 0, 12);
            Editor timeline = new Editor { CommandSequence = commands };
            AutoResetEvent previewed = new AutoResetEvent(false);
            commands.CommandExecuted += (sender, e) => previewed.Set();
            uint undoCount = commands.UndoCount;

            // Each preview runs on the sequence's worker; the next step waits for it.
            Assert.True(timeline.Run(DragStep(sequence, -3), true));
            Assert.True(previewed.WaitOne(10000));
            Assert.True(timeline.Run(DragStep(sequence, -4), true));
            Assert.True(previewed.WaitOne(10000));
            Assert.True(timeline.Run(DragStep(sequence, -4), false));

            ITrack track = sequence.GetTrack(0);
            Assert.Equal(new[] { 6.0, 8.0 }, new[] { track.GetDuration(0).Seconds, track.GetRecIn(1).Seconds });
            Assert.Equal(undoCount + 1, commands.UndoCount);
            Assert.True(commands.Wind(-1));
            Assert.Equal(new[] { 10.0, 12.0 }, new[] { sequence.GetTrack(0).GetDuration(0).Seconds, sequence.GetTrack(0).GetRecIn(1).Seconds });
        }

        /// <summary>
        /// A clip's end dragged past the end of its media (the video's 30 s) is refused; up to it, taken.
        /// </summary>
        [Fact]
        public void DraggingAClipsEndStopsAtTheEndOfItsMedia()
        {
            IDocument movie = NewMovie();
            ICommandSequence commands = Commands();
            ISequence sequence = WithClips(movie, commands, 0);
            Editor timeline = new Editor { CommandSequence = commands };

            Assert.False(timeline.Run(DragStep(sequence, 25), false));
            Assert.True(timeline.Run(DragStep(sequence, 20), false));
            Assert.Equal(30.0, sequence.GetTrack(0).GetDuration(0).Seconds);
        }
    }
}
