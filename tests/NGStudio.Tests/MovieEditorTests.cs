namespace NGStudio.Tests
{
    using System;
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
    }
}
