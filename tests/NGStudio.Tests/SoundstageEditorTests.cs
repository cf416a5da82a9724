namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.Editors.SoundstageEditor;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.Commands.Sequence;
    using EngineStandIn;
    using Xunit;

    /// <summary>
    /// The soundstage editor (part 019): its factory's choice of songs, on the engine stand-in's
    /// documents and soundstage service. (The editor model takes its commands from WPF's command
    /// registry, whose class does not load here.)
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
            TestSetup.ShutDown(_host);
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
