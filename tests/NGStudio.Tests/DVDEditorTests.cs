namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.Commands.Sequence;
    using Xunit;
    using Dispatcher = System.Windows.Threading.Dispatcher;

    /// <summary>
    /// The DVD editor (part 014): its timeline over the disc's movie. Its Registration's Init names
    /// WPF types, so Mono cannot run it, nor the conversion of a disc to a movie that it publishes
    /// before the disc licence check; the editor and its factory are registered only past that
    /// check, which the licence stand-in refuses; its model is a movie editor model and names WPF
    /// types, which do not load here, nor does the timeline model (its interface names WPF's
    /// IDataObject); the chapters and menu buttons it adds through its components are run in
    /// DVDEditorComponentsTests.
    /// </summary>
    public class DVDEditorTests : IDisposable
    {
        /// <summary>
        /// The sequence model of the disc editor's timeline, as far as it watches its document.
        /// </summary>
        private class Timeline : SequenceModel
        {
            protected override void OnTrackStructureUpdate()
            {
            }
        }

        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "dvdeditor-" + Guid.NewGuid().ToString("N"));

        public DVDEditorTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
            Directory.CreateDirectory(_folder);
            // As PixieHandlerRegistration starts the licence handler (the rest of its Init needs WPF).
            PixieHandlerRegistration.StartHandler();
        }

        public void Dispose()
        {
            PublicInterface.Revoke<IPixieHandler>(PixieHandler.Instance);
            PublicInterface.Revoke<IPixieHelper>(PixieHelper.Instance);
            TestSetup.ShutDown(_host);
            Directory.Delete(_folder, true);
        }

        private IDbObject Video(string name)
        {
            DbFileRecord record = new DbFileRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Video"), Path.Combine(_folder, name + ".mp4"));
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(record));
            return PublicInterface.Get<IAssetDbQuery>().GetDbObject(record.Guid);
        }

        /// <summary>
        /// The disc editor's timeline watches the disc project: a clip inserted into the disc's
        /// movie reaches it with the changes it refreshes its view from.
        /// </summary>
        [Fact]
        public void AClipInsertedIntoTheDiscsMovieReachesItsTimeline()
        {
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            IDocument disc = documents.GetDocument(documents.NewDVDProjectDocument(1, new VideoFormat(), new AudioFormat(), "Trip"));
            Timeline timeline = new Timeline { UIDispatcher = Dispatcher.CurrentDispatcher, Document = disc };
            timeline.Sequence = disc.GetObject(disc.RootObjectId).As<IDVDProject>().GetBucket(0).GetSequence();
            List<ObjectChangedInfo> changes = new List<ObjectChangedInfo>();
            timeline.DocumentChanged += (document, type, changed) => changes.AddRange(changed);

            ISequenceInsertCommand insert = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISequenceInsertCommand>();
            insert.SetSequence(timeline.Sequence.ObjectId);
            insert.Position = new MTime(0);
            insert.TrackIndex = 0;
            insert.AddInsertInfo(new RecordInsertInfo(Video("beach").Record.Guid, new MTime(0), new MTime(10)));
            Assert.True(PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Disc", true, null).Execute(insert));

            Assert.Contains(timeline.Sequence.GetTrack(0).GetClipId(0), changes.Select(c => c.ObjectId));
        }
    }
}
