namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Windows.Threading;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.Editors.SoundstageExtEditor;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using EngineStandIn;
    using Xunit;

    /// <summary>
    /// The soundstage external editor (part 005) on the engine stand-in's documents, commands and
    /// soundstage service, with its outside music application, whose user the test plays.
    /// </summary>
    [Collection("Engine")]
    public class SoundstageExtEditorTests : IDisposable
    {
        /// <summary>
        /// The movie editor as the host of the nested editor (MovieEditorModel, whose model and
        /// timeline need WPF): it opens the editor as the editor model manager has the factory make
        /// it, and its timeline inserts the new object.
        /// </summary>
        private class Movie : Model, INestedObjectEditorHost
        {
            public readonly List<string> Closed = new List<string>();
            public readonly SoundstageEditorTests.Movie Timeline = new SoundstageEditorTests.Movie();

            public SoundstageExtEditorModel Editor { get; private set; }
            public string HostName { get { return "Timeline"; } }
            public MTime GetSuggestedDuration() { return new MTime(45); }
            public bool InsertNewObject(object objData) { return Timeline.InsertNewObject(objData); }

            public bool OpenObjectEditor(object objData, string hint)
            {
                Editor = Open(objData, Closed);
                Editor.Initialize(new MVCInfo());
                AddNestedModel(Editor);
                return true;
            }
        }

        private readonly ExtenderHost _host = new ExtenderHost();
        // The effect watcher reads its OEM setting (the program's settings, which keep nothing here).
        private readonly ISettings _settings = new Settings(null, null);
        private readonly OutsideMusicProvider _application;

        public SoundstageExtEditorTests()
        {
            // The statistics the desktop publishes (its window needs WPF), which the asset watchers read.
            PublicInterface.Publish<IStatistics>(new DesktopNS.Statistics());
            PublicInterface.Publish<ISettings>(_settings);
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine, TestSetup.AssetWatcher,
                "Braveren.NGStudio.ElromexTools.ErrorHandlerRegistration,"));
            _application = (OutsideMusicProvider)PublicInterface.Get<ISoundstageService>().GetProvider(OutsideMusicProvider.ProviderId);
        }

        public void Dispose()
        {
            TestSetup.ShutDown(_host);
            PublicInterface.Revoke(_settings);
        }

        private static IDbObject AddSong(Guid provider)
        {
            DbFxRecord record = new DbFxRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("SoundStageExtUi"), Guid.Empty, provider, Guid.Empty, "Beach song");
            record.Duration = new MTime(40);
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(record));
            return PublicInterface.Get<IAssetDbQuery>().GetDbObject(record.Id);
        }

        /// <summary>
        /// The editor as its factory makes it (Create; the factory merges WPF resources as it is
        /// made, and the model's own command sequence reports through WPF's dispatcher).
        /// </summary>
        private static SoundstageExtEditorModel Open(object data, List<string> closed)
        {
            SoundstageExtEditorModel model = new SoundstageExtEditorModel();
            model.CommandSequence = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Music", true, null);
            model.ShuttingDown += (sender, e) => closed.Add("closed");
            model.objData = data;
            return model;
        }

        /// <summary>
        /// Runs the dispatcher until the editor closes (the provider's events are handled on its
        /// timer); five seconds at most.
        /// </summary>
        private static void RunUntilClosed(List<string> closed)
        {
            DispatcherFrame frame = new DispatcherFrame();
            DispatcherTimer poll = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(20) };
            DateTime end = DateTime.Now.AddSeconds(5);
            poll.Tick += (sender, e) => frame.Continue = closed.Count == 0 && DateTime.Now < end;
            poll.Start();
            Dispatcher.PushFrame(frame);
            poll.Stop();
        }

        private static ISoundstageVariation Variation(IDocument document)
        {
            return document.GetObject(document.RootObjectId).As<ISoundstageVariation>();
        }

        /// <summary>
        /// SoundstageExtEditor.NewExtSong (its handler, NewSongCommandExec: the factory that holds
        /// the command merges WPF resources as it is made) on the movie editor: the editor of the
        /// outside music application's operator opens in the movie, its view starts the application
        /// (SoundstageExtEditorView.Initialize), the user's choice is saved into the song and the
        /// song goes into the movie.
        /// </summary>
        [Fact]
        public void ANewSongChosenInTheOutsideApplicationGoesIntoTheMovie()
        {
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            for (DateTime end = DateTime.Now.AddSeconds(10); query.Query("<SELECT FIELD=\"Name\" CONDITION=\"EQU\">internal operator</SELECT>").Count == 0 && DateTime.Now < end; )
                System.Threading.Thread.Sleep(20);
            Movie movie = new Movie();
            typeof(SoundstageExtEditorModelFactory).GetMethod("NewSongCommandExec", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { movie });

            Assert.True(movie.Editor.ExtUiActivate());
            Assert.Equal(45.0, _application.SelectionDuration.Seconds);
            Assert.True(_application.Choose("Sunset", new MTime(52)));
            RunUntilClosed(movie.Closed);

            ITrack track = movie.Timeline.Sequence.GetTrack(0);
            ISoundstageVariation song = track.GetClip(0).As<ISoundstageVariation>();
            Assert.Equal(new object[] { OutsideMusicProvider.ProviderId, "Sunset\n52", 52.0, "Sunset" }, new object[] { song.ProviderID, song.SelectionCookie, track.GetDuration(0).Seconds, track.GetClip(0).Name });
            Assert.Single(movie.Closed);
        }

        [Fact]
        public void AnEditedVariationStartsFromItsOwnDurationAndTakesTheChosenSongsName()
        {
            List<string> closed = new List<string>();
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            IDocument document = documents.GetDocument(documents.OpenDocument(AddSong(OutsideMusicProvider.ProviderId).Record.Guid, false));
            SoundstageExtEditorModel model = Open(new ObjectsInDocument(document, document.RootObjectId), closed);

            Assert.True(model.ExtUiActivate());
            Assert.Equal(40.0, _application.SelectionDuration.Seconds);
            Assert.True(_application.Choose("Harbour", new MTime(61)));
            RunUntilClosed(closed);

            ISoundstageVariation variation = Variation(document);
            Assert.Equal(new object[] { "Harbour\n61", 61.0, "Harbour" }, new object[] { variation.SelectionCookie, variation.DefaultDuration.Seconds, variation.Name });
        }

        [Fact]
        public void AClosedApplicationOrAMissingProviderChangeNothing()
        {
            // Closed without a choice (no cookie): the editing is cancelled, nothing is written or
            // inserted.
            Movie movie = new Movie();
            movie.OpenObjectEditor(new List<IDbObject> { AddSong(OutsideMusicProvider.ProviderId) }, null);
            Assert.True(movie.Editor.ExtUiActivate());
            Assert.True(_application.Cancel());
            RunUntilClosed(movie.Closed);
            Assert.Equal(new object[] { 0u, 1, 0u }, new object[] { movie.Editor.Document.DocumentVersion, movie.Closed.Count, movie.Timeline.Sequence.GetTrack(0).GetClipCount() });

            // A song of a provider that is not installed closes the editor as its data is set.
            List<string> closed = new List<string>();
            Open(new List<IDbObject> { AddSong(Guid.NewGuid()) }, closed);
            Assert.Single(closed);
        }

        [Fact]
        public void CancellingTheEditorClosesTheOutsideApplication()
        {
            List<string> closed = new List<string>();
            SoundstageExtEditorModel model = Open(new List<IDbObject> { AddSong(OutsideMusicProvider.ProviderId) }, closed);
            Assert.True(model.ExtUiActivate());

            model.CancelCommand.Execute(null);

            Assert.Single(closed);
            // The application closed with the editor: a choice can no longer be made in it.
            Assert.False(_application.Choose("Sunset", new MTime(52)));
        }
    }
}
