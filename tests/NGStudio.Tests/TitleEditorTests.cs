namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.TitleEditorComponents;
    using Braveren.NGStudio.EditorComponents.Util;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.Commands.Documents;
    using Braveren.TaltaNia.Commands.Sequence;
    using EngineStandIn;
    using TitleEditorNS;
    using Xunit;

    /// <summary>
    /// The title editor (parts 018 and 036) on the engine stand-in's titler: a text layer and its
    /// font, the layer list's order and moves, the title editor's place among the editors, and a
    /// title opened, edited and saved as the title editor does, through the editors' player (023).
    /// The title editor's own model and its player and font models hold WPF types, which do not load
    /// here; the adapter (in the program the title editor model) is a plain one on the titler, and
    /// the titler's notifications are handed to a model as its UI thread would (the models reach
    /// that thread through WPF's Application).
    /// </summary>
    public class TitleEditorTests : IDisposable
    {
        private class Adapter : IIMGAdapterModel
        {
            public Adapter(ITitler titler)
            {
                Titler = titler;
            }

            public ITitler Titler { get; private set; }
            public int IMGInstanceID { get { return Titler.GetTitlerID(); } }
            public ID SourceID { get { return ID.InvalidId; } }
            public ID ViewID { get { return ID.InvalidId; } }
            public string Description { get { return "Title adapter"; } }
        }

        private class Changes : TitleChangedEventArgs
        {
            private readonly IList<TitleChangedInfo> _infos;

            public Changes(params TitlerNotificationTypes[] types)
            {
                _infos = types.Select(t => new TitleChangedInfo { type = t }).ToList();
            }

            public override IList<TitleChangedInfo> ChangedObjectIds { get { return _infos; } }
        }

        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly Titler _titler = new Titler(1920, 1080, 5.0);
        private readonly ICommandSequence _commands;
        // The effect watcher reads the settings as it starts (the program's, which keep nothing here).
        private readonly ISettings _settings = new Braveren.AppFramework.WPF.Settings(null, null);

        public TitleEditorTests()
        {
            PublicInterface.Publish<ISettings>(_settings);
            // The effect watcher loads the engine's effects at start; its content holds the default title.
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine, TestSetup.AssetWatcher,
                "Braveren.NGStudio.ElromexTools.EditorModelManager,", "Braveren.NGStudio.EditorComponents.Util.BasePlayerRegistration,"));
            _commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("TitleEditor Sequence", true, null);
        }

        public void Dispose()
        {
            _titler.ReleaseIMGInstance();
            _host.ShutDown();
            PublicInterface.Revoke(_settings);
        }

        private T Model<T>(T model, ITitler titler = null) where T : BaseTitleEditorModel
        {
            model.CommandSequence = _commands;
            model.Adapter = new Adapter(titler ?? _titler);
            return model;
        }

        private int AddText(BaseTitleEditorModel model, string text)
        {
            ICreateTextLayerTitleCommand create = model.CreateTitleCommand<ICreateTextLayerTitleCommand>();
            create.InitialText = text;
            _commands.Execute(create);
            return model.Adapter.Titler.GetSelectedObject(0);
        }

        private static string[] LayerNames(ITitler titler)
        {
            return titler.GetTopLevelLayers().Select(titler.GetObjectName).ToArray();
        }

        /// <summary>
        /// The titler of the edited object, as the title player makes its inlay (of the class
        /// BasePlayerRegistration publishes), has it load the view and asks its player for the titler.
        /// </summary>
        private static ITitler OpenTitler(ID view, ID edit)
        {
            IBasePlayerModel inlay = ClassTypeImplementingInterface.CreateInstance<IBasePlayerModel>();
            inlay.Load(view, null, MTime.Unassigned, true);
            Assert.NotNull(inlay.Player);
            return inlay.Player.EndOpenRTInterface<ITitler>(inlay.Player.BeginOpenRTInterface<ITitler>(edit, null, null, true));
        }

        /// <summary>
        /// The library's default title (the one New Title inserts), once the effect watcher has
        /// loaded the engine's content.
        /// </summary>
        private static IDbObject DefaultTitle()
        {
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            for (DateTime end = DateTime.Now.AddSeconds(10); query.GetDbObject(TitleDocument.DefaultTitle) == null && DateTime.Now < end; )
                System.Threading.Thread.Sleep(20);
            return query.GetDbObject(TitleDocument.DefaultTitle);
        }

        private static string[] Names(IEnumerable<HierarchicalLayer> layers)
        {
            return layers.Select(l => l.Name).ToArray();
        }

        [Fact]
        public void ATitleGetsATextLayerWhoseFontTheEditorChanges()
        {
            TitleToolbarModel toolbar = Model(new TitleToolbarModel());
            int layer = AddText(toolbar, "Summer");

            ISetTextLayerFontTitleCommand font = toolbar.CreateTitleCommand<ISetTextLayerFontTitleCommand>();
            font.IsBold = true;
            font.FontSize = 60;
            _commands.Execute(font);
            toolbar.OnTitleChangedUIThread(new Changes(TitlerNotificationTypes.SelectSet));

            Assert.Equal(new[] { layer }, _titler.GetTopLevelLayers());
            Assert.Equal(TitlerObjectTypes.Text, _titler.GetObjectType(layer));
            Assert.True(toolbar.IsTextLayerSelected);
            IFontDetails details = _titler.CalculateCurrentFont();
            Assert.True(details.IsBold);
            Assert.Equal(60, details.PointsHeight);
        }

        [Fact]
        public void TheToolbarSetsHowLongTheTitleLastsAndUndoTakesItBack()
        {
            TitleToolbarModel toolbar = Model(new TitleToolbarModel());

            toolbar.SetDurationCommand.Execute("8");
            Assert.Equal(8.0, _titler.GetSceneDuration());
            toolbar.SetDurationCommand.Execute("0");
            Assert.Equal(8.0, _titler.GetSceneDuration());

            Assert.True(_commands.Wind(-1));
            Assert.Equal(5.0, _titler.GetSceneDuration());
        }

        [Fact]
        public void TheFontAttributesAreOpenForOneSelectedTextLayerOnly()
        {
            TitleToolbarModel toolbar = Model(new TitleToolbarModel());
            AddText(toolbar, "One");
            AddText(toolbar, "Two");

            ISelectObjectsTitleCommand both = toolbar.CreateTitleCommand<ISelectObjectsTitleCommand>();
            both.ObjectIds = _titler.GetTopLevelLayers();
            _commands.Execute(both);
            toolbar.OnTitleChangedUIThread(new Changes(TitlerNotificationTypes.SelectSet));
            Assert.False(toolbar.IsTextLayerSelected);
        }

        [Fact]
        public void TheLayerListShowsTheFrontLayerFirstAndMovesTheSelectedLayerAboveAnother()
        {
            LayerListModel list = Model(new LayerListModel());
            AddText(list, "Back");
            AddText(list, "Middle");
            AddText(list, "Front");
            list.InitializeModel();
            Assert.Equal(new[] { "Front", "Middle", "Back" }, Names(list.LayerTree));

            // Selecting in the list selects in the title.
            HierarchicalLayer back = list.LayerTree[2];
            list.LayerSelectionModel.SetSelectedItem(back);
            Assert.Equal(new[] { back.Id }, Enumerable.Range(0, (int)_titler.GetSelectedObjectCount()).Select(i => _titler.GetSelectedObject((uint)i)));

            list.MoveSelectedLayers(list.LayerTree[1], AddLayerLocation.Above);
            list.InitializeModel();
            Assert.Equal(new[] { "Front", "Back", "Middle" }, Names(list.LayerTree));
            Assert.Equal(new[] { "Back" }, Names(list.LayerSelectionModel.SelectedItems));

            list.MoveSelectedLayers(list.LayerTree[2], AddLayerLocation.Below);
            list.InitializeModel();
            Assert.Equal(new[] { "Front", "Middle", "Back" }, Names(list.LayerTree));
        }

        [Fact]
        public void LayersGoIntoAGroupOnlyAndNeverIntoThemselves()
        {
            LayerListModel list = Model(new LayerListModel());
            AddText(list, "Title");
            AddText(list, "Subtitle");
            IGroupObjectsTitleCommand group = list.CreateTitleCommand<IGroupObjectsTitleCommand>();
            group.ObjectIds = _titler.GetTopLevelLayers();
            group.TranslatedGroupLayerNamePrefix = "Group ";
            group.SelectGroupObject = true;
            _commands.Execute(group);
            AddText(list, "Credits");
            list.InitializeModel();
            HierarchicalLayer credits = list.LayerTree[0];
            HierarchicalLayer groupLayer = list.LayerTree[1];
            Assert.Equal(new[] { "Credits", "Group 1", "Subtitle", "Title" }, Names(list.GetDecendents(list.LayerTree)));

            Assert.False(list.QueryMoveSelectedLayers(credits, AddLayerLocation.Above));
            Assert.True(list.QueryMoveSelectedLayers(groupLayer, AddLayerLocation.Onto));
            list.MoveSelectedLayers(groupLayer.Children[1], AddLayerLocation.Onto);
            Assert.Equal(new[] { credits.Id, groupLayer.Id }, _titler.GetTopLevelLayers());

            list.MoveSelectedLayers(groupLayer, AddLayerLocation.Onto);
            list.InitializeModel();
            Assert.Equal(new[] { "Group 1" }, Names(list.LayerTree));
            Assert.Equal(new[] { "Credits", "Subtitle", "Title" }, Names(list.LayerTree[0].Children));

            list.LayerSelectionModel.SetSelectedItem(list.LayerTree[0]);
            Assert.False(list.QueryMoveSelectedLayers(list.LayerTree[0].Children[0], AddLayerLocation.Below));
        }

        [Fact]
        public void TheTitleEditorIsOfferedForTitlesAndTitleProjectsAndLessSoForEffects()
        {
            IAssetTypeRegistry types = PublicInterface.Get<IAssetTypeRegistry>();
            // As TitleEditorRegistration.Init registers it (the rest of its Init needs WPF).
            uint projectType = TitleEditorRegistration.RegisterProjectType(types);
            DbFileRecord project = new DbFileRecord(projectType, Path.Combine(Path.GetTempPath(), "Opening" + TitleEditorAssetTypes.TitleFileType));
            DbFileRecord video = new DbFileRecord(types.GetTypeIdByName("Video"), Path.Combine(Path.GetTempPath(), "Opening.mp4"));
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(project));
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(video));
            List<IDbObject> projects = new List<IDbObject> { PublicInterface.Get<IAssetDbQuery>().GetDbObject(project.Guid) };
            List<IDbObject> videos = new List<IDbObject> { PublicInterface.Get<IAssetDbQuery>().GetDbObject(video.Guid) };
            TitleEditorModelFactory factory = new TitleEditorModelFactory();

            Assert.Equal(EditorModelRanking.PerfectMatch, factory.GetRanking(projects, null));
            Assert.Equal(EditorModelRanking.GoodMatch, factory.GetRanking(projects, "Effects"));
            Assert.Equal(EditorModelRanking.MisMatch, factory.GetRanking(videos, null));
            Assert.Equal(EditorModelRanking.MisMatch, factory.GetRanking(new List<IDbObject>(), null));
            Assert.Equal(EditorModelRanking.PerfectMatch, factory.GetRanking(videos, "Title"));
        }

        [Fact]
        public void ALibraryTitleOpensInThePlayerIsEditedUndoneSavedAndReopened()
        {
            IDbObject title = DefaultTitle();
            Assert.Equal(EditorModelRanking.PerfectMatch, new TitleEditorModelFactory().GetRanking(new List<IDbObject> { title }, null));

            // As the title editor opens a library title: its document, prepared for the project's
            // video format, in the player.
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            IDocument document = documents.GetDocument(documents.OpenDocument(title.Record.Guid, false));
            IPrepareTitleCommand prepare = PublicInterface.Get<ICommandRegistry>().CreateCommand<IPrepareTitleCommand>();
            Assert.True(prepare.SetObject(document.RootObjectId));
            prepare.VideoFormat = new VideoFormat { PixelX = 1280, PixelY = 720, PixelAspect = 1.0 };
            Assert.True(_commands.Execute(prepare));
            uint loaded = document.DocumentVersion;
            ITitler titler = OpenTitler(document.RootObjectId, document.RootObjectId);
            Assert.Equal(1280u, titler.GetSceneWidth());

            TitleToolbarModel toolbar = Model(new TitleToolbarModel(), titler);
            AddText(toolbar, "Summer");
            Assert.True(document.IsChangedFromVersion(loaded));
            Assert.True(_commands.Wind(-1));
            Assert.Empty(titler.GetTopLevelLayers());
            Assert.True(_commands.Wind(1));

            // Saved as the title editor saves it: a copy of the title, into a title file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + TitleEditorAssetTypes.TitleFileType);
            ISaveDocumentCommand save = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISaveDocumentCommand>();
            save.DocumentId = documents.NewObjectIDDocument(document.RootObjectId);
            save.FilePath = path;
            try
            {
                Assert.True(_commands.Execute(save));
                IDocument reopened = documents.GetDocument(documents.OpenDocument(path, false));
                ITitler saved = OpenTitler(reopened.RootObjectId, reopened.RootObjectId);
                Assert.Equal(new[] { "Summer" }, LayerNames(saved));
                Assert.Equal(720u, saved.GetSceneHeight());
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ATitlePutIntoAMovieGoesToTheTitleEditorIsEditedInPlaceAndSavedWithTheMovie()
        {
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            IDocument movie = documents.GetDocument(documents.NewSequenceDocument(1, new VideoFormat(), new AudioFormat(), "Holiday"));
            ISequence sequence = movie.GetObject(movie.RootObjectId).As<ISequence>();
            ISequenceInsertCommand insert = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISequenceInsertCommand>();
            insert.SetSequence(sequence.ObjectId);
            insert.Position = new MTime(0);
            insert.TrackIndex = 0;
            insert.AddInsertInfo(new RecordInsertInfo(DefaultTitle().Record.Guid, MTime.Unassigned, MTime.Unassigned));
            Assert.True(_commands.Execute(insert));

            // The timeline hands the clip with its track and sequence to the editors (the factories
            // as the media and title editors' registrations register them; the rest of their Init
            // needs WPF).
            ITrack track = sequence.GetTrack(0);
            ID clip = track.GetClip(0).ObjectId;
            IEditorModelManager manager = PublicInterface.Get<IEditorModelManager>();
            manager.RegisterEditorModel(new global::MediaEditor.MediaEditorModelFactory());
            manager.RegisterEditorModel(new TitleEditorModelFactory());
            Assert.IsType<TitleEditorModelFactory>(manager.GetMatchingEditors(new ObjectsInDocument(movie, new[] { clip, track.ObjectId, sequence.ObjectId }, MTime.Unassigned), null).First());

            // The player plays the movie and opens the title of the clip.
            ITitler titler = OpenTitler(sequence.ObjectId, clip);
            AddText(Model(new TitleToolbarModel(), titler), "Credits");
            Assert.Equal(new[] { "Credits" }, LayerNames(OpenTitler(sequence.ObjectId, clip)));
            IDocument copy = documents.GetDocument(documents.NewObjectIDDocument(clip));
            Assert.Equal(new[] { "Credits" }, LayerNames(OpenTitler(copy.RootObjectId, copy.RootObjectId)));

            // The movie saved as the movie editor saves it, and opened again.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".Movie.axp");
            ISaveDocumentCommand save = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISaveDocumentCommand>();
            save.DocumentId = movie.DocumentId;
            save.FilePath = path;
            try
            {
                Assert.True(_commands.Execute(save));
                IDocument reopened = documents.GetDocument(documents.OpenDocument(path, true));
                ISequence saved = reopened.GetObject(reopened.RootObjectId).As<ISequence>();
                Assert.Equal(new[] { "Credits" }, LayerNames(OpenTitler(saved.ObjectId, saved.GetTrack(0).GetClip(0).ObjectId)));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void ATitleSavedByTheTitleEditorIsALibraryTitleProjectThatOpensFromThere()
        {
            // As TitleEditorRegistration.Init registers it (the rest of its Init needs WPF).
            TitleEditorRegistration.RegisterProjectType(PublicInterface.Get<IAssetTypeRegistry>());
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            IDocument document = documents.GetDocument(documents.OpenDocument(DefaultTitle().Record.Guid, false));
            AddText(Model(new TitleToolbarModel(), OpenTitler(document.RootObjectId, document.RootObjectId)), "Summer");

            // Saved as the title editor saves a title as (SaveCmd): a copy, into a title file.
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + TitleEditorAssetTypes.TitleFileType);
            ISaveDocumentCommand save = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISaveDocumentCommand>();
            save.DocumentId = documents.NewObjectIDDocument(document.RootObjectId);
            save.FilePath = path;
            save.ProjectAssetTypeId = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleProject);
            try
            {
                Assert.True(_commands.Execute(save));
                // The library's record of the file, opened as the title editor opens a title project.
                uint id;
                Assert.True(PublicInterface.Get<IAssetDbQuery>().FindRecord(new DbFileRecordKeyPattern(path), out id));
                IDbObject project = PublicInterface.Get<IAssetDbQuery>().GetDbObject(id);
                Assert.Equal(EditorModelRanking.PerfectMatch, new TitleEditorModelFactory().GetRanking(new List<IDbObject> { project }, null));
                string file = ((DbFileRecord)project.Record).FullPath;
                IDocument reopened = documents.IsDocumentEdited(file) ? documents.OpenReadOnlyDocument(file) : documents.GetDocument(documents.OpenDocument(file, false));
                Assert.Equal(new[] { "Summer" }, LayerNames(OpenTitler(reopened.RootObjectId, reopened.RootObjectId)));
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
