namespace NGStudio.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.Commands.Documents;
    using Braveren.TaltaNia.Commands.Sequence;
    using Braveren.TaltaNia.Commands.Smart;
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
        private readonly EditorModelManager _manager = new EditorModelManager();
        private readonly IDocumentManager _documents;
        private readonly uint _projectType;

        public MovieEditorTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
            _documents = PublicInterface.Get<IDocumentManager>();
            // AssetDbHelper and DbSubRecord keep the services of the first engine the process
            // started (the program starts one); here each test starts its own.
            typeof(AssetDbHelper).GetField("_assetTypeRegistry", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, PublicInterface.Get<IAssetTypeRegistry>());
            typeof(DbSubRecord).GetField("_assetDbQuery", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, PublicInterface.Get<IAssetDbQuery>());
            // As MovieEditorRegistration.Init registers it.
            _projectType = PublicInterface.Get<IAssetTypeRegistry>().RegisterAssetType("MovieProject", AssetTypeOption.ProjectAsset);
            _manager.RegisterEditorModel(_factory);
        }

        public void Dispose()
        {
            _host.ShutDown();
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
            return Record(new DbFileRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Video"), Path.Combine(_folder, name + ".mp4")));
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
            Assert.Equal(new IEditorModelFactory[] { _factory }, _manager.GetMatchingEditors(new List<IDbObject> { Project("Trip") }, null));
            Assert.Empty(_manager.GetMatchingEditors(new List<IDbObject> { Video("beach") }, null));
        }

        [Fact]
        public void AMovieSavedThroughTheCommandSequenceOpensAsAMovieFile()
        {
            IDocument movie = NewMovie();
            string path = Path.Combine(_folder, "Holiday.Movie.axp");
            ISaveDocumentCommand save = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISaveDocumentCommand>();
            save.Overwrite = File.Exists(path);
            save.DocumentId = movie.DocumentId;
            save.FilePath = path;
            save.ProjectAssetTypeId = _projectType;
            PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Movie", true, null).Execute(save);

            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(path, "File"));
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

        private class ErrorsSeen : ICommandErrorHandler
        {
            public readonly List<ICommandError> Errors = new List<ICommandError>();
            public bool Process(ICommandError error) { Errors.Add(error); return true; }
        }

        [Fact]
        public void AMovieInAReadOnlyFileRefusesEditsWithTheReadOnlyError()
        {
            string path = Path.Combine(_folder, "Archive.Movie.axp");
            Assert.True(_documents.SaveDocument(NewMovie().DocumentId, path, false, false, false));
            File.SetAttributes(path, FileAttributes.ReadOnly);
            IDocument movie = _documents.GetDocument(_documents.OpenDocument(path, false));
            ICommandSequence commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Movie", true, null);
            ErrorsSeen handler = new ErrorsSeen();
            commands.RegisterErrorHandler(handler);

            ISequenceInsertCommand insert = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISequenceInsertCommand>();
            insert.SetSequence(movie.RootObjectId);
            insert.Position = new MTime(0);
            insert.AddInsertInfo(new RecordInsertInfo(Video("beach").Record.Guid, new MTime(0), new MTime(5)));
            commands.Execute(insert);
            File.SetAttributes(path, FileAttributes.Normal);

            Assert.IsType<DocumentReadOnlyError>(Assert.Single(handler.Errors));
            Assert.Equal(0u, movie.GetObject(movie.RootObjectId).As<ISequence>().GetTrack(0).GetClipCount());
            Assert.Equal(0u, commands.UndoCount);
        }

        [Fact]
        public void ASmartMovieOfAPhotoAndASongOpensInTheMovieEditor()
        {
            IAssetTypeRegistry types = PublicInterface.Get<IAssetTypeRegistry>();
            IDbObject photo = Record(new DbFileRecord(types.GetTypeIdByName("Picture"), Path.Combine(_folder, "beach.jpg")));
            IDbObject song = Record(new DbFileRecord(types.GetTypeIdByName("Audio"), Path.Combine(_folder, "song.mp3")) { Duration = new MTime(30) });
            IDocument smart = _documents.GetDocument(_documents.NewSmartCollectionDocument(2, "Holiday"));
            ISmartCollection lists = smart.GetObject(smart.RootObjectId).As<ISmartCollection>();
            ICommandSequence commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Smart", true, null);
            foreach (var media in new[] { Tuple.Create(0u, photo), Tuple.Create(1u, song) })
            {
                ISmartInsertCommand insert = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISmartInsertCommand>();
                insert.SetSmartCollection(lists.GetObjectID(media.Item1));
                insert.InsertInfos = new[] { new RecordInsertInfo(media.Item2.Record.Guid) };
                Assert.True(commands.Execute(insert));
            }

            ITransformerService transformer = PublicInterface.Get<ITransformerService>();
            transformer.TargetEngine = SmartGeneratorDefines.UnmanagedEngineGuid;
            transformer.CurrentTransformer = transformer.Transformers[0].ID;
            Assert.True(transformer.SetDocument(smart.DocumentId));
            BlockingCollection<TransformationFinishedEventArgs> finished = new BlockingCollection<TransformationFinishedEventArgs>();
            transformer.TransformationFinished += (sender, e) => finished.Add(e);
            Assert.True(transformer.Do(true));
            TransformationFinishedEventArgs made;
            Assert.True(finished.TryTake(out made, 10000));

            Assert.True(made.IsSucceed);
            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(made.NewDocumentID, null));
            IDocument movie = _documents.GetDocument(made.NewDocumentID);
            ISequence sequence = movie.GetObject(movie.RootObjectId).As<ISequence>();
            Assert.Equal(photo.Record.Guid, sequence.GetTrack(0).GetClip(0).As<IMediaExtern>().MediaGuid);
            Assert.Equal(30.0, sequence.GetTrack(1).GetDuration(0).Seconds);
        }
    }
}
