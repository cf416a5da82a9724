namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.Editors.SoundstageEditor;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.Commands.Sequence;
    using EngineStandIn;
    using Xunit;

    /// <summary>
    /// The soundstage editor (part 019): its factory's choice of songs, and the choice of a variation
    /// in its category selectors, on the engine stand-in's documents, soundstage service and scored
    /// music provider.
    /// </summary>
    public class SoundstageEditorTests : IDisposable
    {
        /// <summary>
        /// A movie, and its timeline's insert of an object by id at the movie's start (as
        /// TimelineModel.InsertNewObject inserts it: the timeline model and the movie editor model
        /// hold WPF types, which do not load here).
        /// </summary>
        internal class Movie
        {
            public readonly IDocument Document;
            public readonly ISequence Sequence;

            public Movie()
            {
                IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
                Document = documents.GetDocument(documents.NewSequenceDocument(1, new VideoFormat(), new AudioFormat(), "Holiday"));
                Sequence = Document.GetObject(Document.RootObjectId).As<ISequence>();
            }

            public bool InsertNewObject(object objData)
            {
                ISequenceInsertCommand insert = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISequenceInsertCommand>();
                foreach (ID id in (IList<ID>)objData)
                    insert.AddInsertInfo(new IDInsertInfo(id, MTime.Unassigned, MTime.Unassigned));
                ((ISequenceEditCommand)insert).SetSequence(Sequence.ObjectId);
                insert.Position = MTime.Zero;
                insert.TrackIndex = 0;
                return PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Movie", true, null).Execute(insert);
            }
        }

        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly SoundstageEditorModelFactory _factory = new SoundstageEditorModelFactory();

        public SoundstageEditorTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
        }

        public void Dispose()
        {
            _host.ShutDown();
        }

        private static IDbObject AddSong(string type, Guid provider)
        {
            DbFxRecord record = new DbFxRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName(type), Guid.Empty, provider, Guid.Empty, "Beach song");
            record.Duration = new MTime(40);
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(record));
            return PublicInterface.Get<IAssetDbQuery>().GetDbObject(record.Id);
        }

        private static IDocument Open(IDbObject song)
        {
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            return documents.GetDocument(documents.OpenDocument(song.Record.Guid, false));
        }

        /// <summary>
        /// The editor model's selectors as it joins them (its constructor and objData; the model's
        /// constructor takes a command from WPF's command registry, whose class does not load
        /// here): each feeds the next, the service's provider takes the variation's length and
        /// choice and is handed from the leaf to the root, and the selections are validated from
        /// the root.
        /// </summary>
        private CategoryView[] Open(string cookie, double seconds, Guid providerId = default(Guid))
        {
            ISoundstageProvider provider = PublicInterface.Get<ISoundstageService>().GetProvider(providerId == Guid.Empty ? MusicProvider.ProviderId : providerId);
            provider.SelectionDuration = new MTime(seconds);
            provider.SelectionCookie = cookie;
            CategoryView category2 = new CategoryView(2, null);
            CategoryView category1 = new CategoryView(1, category2);
            CategoryView category0 = new CategoryView(0, category1);
            category2.Provider = provider;
            category1.Provider = provider;
            category0.Provider = provider;
            category0.ValidateSelection();
            category1.ValidateSelection();
            category2.ValidateSelection();
            return new[] { category0, category1, category2 };
        }

        private static void Select(CategoryView view, string name)
        {
            view.SelectedItem = view.Items.Single(i => i.Name == name);
        }

        private static string Selection(CategoryView[] views)
        {
            return string.Join("/", views.Select(v => v.SelectedItem == null ? "-" : v.SelectedItem.Name));
        }

        [Fact]
        public void AVariationIsChosenCategoryByCategoryAndBecomesTheProvidersChoice()
        {
            // A new variation: each category takes its first element, which narrows the next one.
            CategoryView[] views = Open("", 40);
            Assert.Equal("Acoustic/Morning walk/Full", Selection(views));

            List<int> changing = new List<int>();
            foreach (CategoryView view in views)
                view.SelectedItemChanging += (sender, e) => changing.Add(((CategoryView)sender).Index);
            // The version stays: Night drive has one of its name.
            Select(views[0], "Electronic");
            Assert.Equal(new object[] { "Electronic/Night drive/Full", "Electronic\nNight drive\nFull", "0,1" },
                new object[] { Selection(views), PublicInterface.Get<ISoundstageService>().GetProvider(MusicProvider.ProviderId).SelectionCookie, string.Join(",", changing) });

            // A saved variation opens on its own choice.
            Assert.Equal("Orchestral/Horizons/Loop", Selection(Open("Orchestral\nHorizons\nLoop", 40)));
        }

        /// <summary>
        /// A song of the library, opened as the movie editor opens it (its model needs WPF's
        /// command registry, so its steps are taken here as it takes them): the music operator's
        /// provider, its choice made in the selectors and the length set, written into the song
        /// and put into the movie by its timeline; the clip then opens in the editor again.
        /// </summary>
        [Fact]
        public void ASongChosenInTheEditorGoesIntoTheMovieAndReopensFromItsTimeline()
        {
            IDbObject song = AddSong("SoundStage", PublicInterface.Get<IEffectManager>().GetOperatorTypeDescription(EngineOperator.Music.ID).ID.Operator);
            IDocument document = Open(song);
            ISoundstageVariation variation = document.GetObject(document.RootObjectId).As<ISoundstageVariation>();
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(new List<IDbObject> { song }, null));
            ISoundstageProvider provider = PublicInterface.Get<ISoundstageService>().GetProvider(variation.ProviderID);
            CategoryView[] views = Open(variation.SelectionCookie, 20, variation.ProviderID);
            Select(views[0], "Electronic");
            Select(views[2], "Short");

            // AddToMovieState: SetVariation, then the host inserts the song by its id.
            ISetSoundstageVariationCommand set = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISetSoundstageVariationCommand>();
            set.VariationId = document.RootObjectId;
            set.Organization = provider.Organization;
            set.SelectionCookie = provider.SelectionCookie;
            set.DefaultDuration = provider.SelectionDuration;
            set.VariationName = provider.SelectionName;
            Movie movie = new Movie();
            Assert.True(PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Song", true, null).Execute(set));
            Assert.True(movie.InsertNewObject(new List<ID> { document.RootObjectId }));

            ITrack track = movie.Sequence.GetTrack(0);
            ISoundstageVariation clip = track.GetClip(0).As<ISoundstageVariation>();
            Assert.Equal(new object[] { "Night drive (Short)", "Electronic\nNight drive\nShort", 20.0 }, new object[] { clip.Name, clip.SelectionCookie, track.GetDuration(0).Seconds });
            ObjectsInDocument onTimeline = new ObjectsInDocument(movie.Document, new[] { clip.ObjectId, movie.Sequence.ObjectId, track.ObjectId });
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(onTimeline, null));
            Assert.True(_factory.CanOpenFromContextMenu(track.GetClip(0), null));
            CategoryView[] again = Open(clip.SelectionCookie, track.GetDuration(0).Seconds, clip.ProviderID);
            Assert.Equal("Electronic/Night drive/Short", Selection(again));

            // AcceptChangesState: SetSequenceVariation gives the clip the new choice.
            Select(again[2], "Loop");
            ISequenceSetSoundstageVariationCommand accept = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISequenceSetSoundstageVariationCommand>();
            accept.VariationId = clip.ObjectId;
            accept.SetSequence(movie.Sequence.ObjectId);
            accept.SetEditMode(SequenceEditMode.Overwrite);
            accept.Organization = provider.Organization;
            accept.SelectionCookie = provider.SelectionCookie;
            accept.Duration = provider.SelectionDuration;
            accept.VariationName = clip.Name;
            Assert.True(PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Song", true, null).Execute(accept));
            Assert.Equal("Electronic\nNight drive\nLoop", track.GetClip(0).As<ISoundstageVariation>().SelectionCookie);
        }

        [Fact]
        public void TheFactoryTakesTheSongsOfTheSoundstagesOwnProviders()
        {
            IDbObject song = AddSong("SoundStage", MusicProvider.ProviderId);
            IDocument opened = Open(song);
            ObjectsInDocument variation = new ObjectsInDocument(opened, opened.RootObjectId);
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(new List<IDbObject> { song }, null));
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(variation, null));

            // Asked for effects, an effects editor may outrank it.
            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(variation, "Effects"));

            // An outside provider's songs are the external editor's; other data is no song.
            Assert.Equal(EditorModelRanking.MisMatch, _factory.GetRanking(new List<IDbObject> { AddSong("SoundStageExtUi", OutsideMusicProvider.ProviderId) }, null));
            Assert.Equal(EditorModelRanking.MisMatch, _factory.GetRanking(new List<IDbObject>(), null));
            Assert.Equal(EditorModelRanking.MisMatch, _factory.GetRanking("song.mp3", null));
        }
    }
}
