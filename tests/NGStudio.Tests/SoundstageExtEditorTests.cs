namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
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
    /// soundstage service, with a music provider whose outside application is played by the test.
    /// </summary>
    [Collection("Engine")]
    public class SoundstageExtEditorTests : IDisposable
    {
        private class Provider : ISoundstageProvider
        {
            public bool CanActivate = true;
            public bool Active;

            public Guid ID { get; } = Guid.NewGuid();
            public SoundstageProviderState State { get { return SoundstageProviderState.OK; } }
            public string Name { get { return "Tunes"; } }
            public string Organization { get; set; } = "Loops";
            public string SelectionCookie { get; set; }
            public string SelectionName { get { return "Sunset"; } }
            public MTime SelectionDuration { get; set; }
            public bool HasExternalUi { get { return true; } }
            public bool ExtUiRenderEnable { get; set; }
            public bool Subscribed { get { return ExtUiSelectionComplete != null || ExtUiSaveRequest != null; } }

            public event EventHandler<SoundstageSelectionEventArgs> ExtUiSelectionComplete;
            public event EventHandler<SoundstageSaveEventArgs> ExtUiSaveRequest;

            public bool ExtUiActivate(bool blocking_mode) { Active = CanActivate; return Active; }
            public bool ExtUiDeactivate() { Active = false; return true; }

            public void Select(string cookie, double seconds)
            {
                if (ExtUiSelectionComplete != null)
                    ExtUiSelectionComplete(this, new SoundstageSelectionEventArgs("target", cookie, new MTime(seconds)));
            }

            public string ScratchDirectory { get; set; }
            public string ExtUiTargetId { get; set; }
            public string ExtUiTargetDescription { get; set; }
            public SoundstagePlayState PreviewPlayState { get { throw new NotSupportedException(); } }
            public SoundstageRenderState RenderState { get { throw new NotSupportedException(); } }
            public float RenderCompletionProgress { get { throw new NotSupportedException(); } }
            public IList<ISoundstageElementDescription> OrganizationNames { get { throw new NotSupportedException(); } }
            public IList<ISoundstageElementDescription> CategoryNames { get { throw new NotSupportedException(); } }
            public IList<ISoundstageElementDescription> GetCategoryList(string category_name) { throw new NotSupportedException(); }
            public string GetCurrentSelection(string category_name) { throw new NotSupportedException(); }
            public bool SetCurrentSelection(string category_name, string element_name) { throw new NotSupportedException(); }
            public bool Play() { throw new NotSupportedException(); }
            public bool Stop() { throw new NotSupportedException(); }
            public bool StartRender(string destination_file) { throw new NotSupportedException(); }
            public bool CancelRender() { throw new NotSupportedException(); }
            public bool NotifyCdInserted(int drive_index) { throw new NotSupportedException(); }
            public bool NotifyCdRemoved(int drive_index) { throw new NotSupportedException(); }
            public bool DisplayProviderAbout() { throw new NotSupportedException(); }
            public bool GetMoreContent() { throw new NotSupportedException(); }
        }

        /// <summary>
        /// An editor that opens the music editor nested in it, e.g. the movie editor's timeline.
        /// </summary>
        private class Host : Model, INestedObjectEditorHost
        {
            public readonly List<object> Inserted = new List<object>();
            public string HostName { get { return "Timeline"; } }
            public MTime GetSuggestedDuration() { return new MTime(45); }
            public bool InsertNewObject(object objData) { Inserted.Add(objData); return true; }
            public bool OpenObjectEditor(object objData, string hint) { throw new NotSupportedException(); }
        }

        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly Provider _provider = new Provider();
        private readonly IDbObject _song;

        public SoundstageExtEditorTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
            PublicInterface.Publish<IErrorHandler>(ErrorHandler.Instance);
            ((SoundstageService)PublicInterface.Get<ISoundstageService>()).Install(_provider);
            _song = AddSong(_provider.ID);
        }

        public void Dispose()
        {
            PublicInterface.Revoke<IErrorHandler>(ErrorHandler.Instance);
            _host.ShutDown();
        }

        private static IDbObject AddSong(Guid provider)
        {
            DbFxRecord record = new DbFxRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("SoundStageExtUi"), Guid.Empty, provider, Guid.Empty, "Beach song");
            record.Duration = new MTime(40);
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(record));
            return PublicInterface.Get<IAssetDbQuery>().GetDbObject(record.Id);
        }

        /// <summary>
        /// The editor as its factory makes it (Create), nested in the host when there is one.
        /// </summary>
        private static SoundstageExtEditorModel Open(object data, Host host, List<string> closed)
        {
            SoundstageExtEditorModel model = new SoundstageExtEditorModel();
            model.CommandSequence = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Music", true, null);
            model.ShuttingDown += (sender, e) => closed.Add("closed");
            if (host != null)
                host.AddNestedModel(model);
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

        [Fact]
        public void ANewSongGetsTheHostsDurationAndTheProvidersChoiceAndGoesIntoTheHost()
        {
            List<string> closed = new List<string>();
            Host host = new Host();
            SoundstageExtEditorModel model = Open(new List<IDbObject> { _song }, host, closed);

            Assert.True(model.ExtUiActivate());
            Assert.Equal(45.0, _provider.SelectionDuration.Seconds);
            _provider.Select("cookie-7", 52);
            RunUntilClosed(closed);

            ISoundstageVariation variation = Variation(model.Document);
            Assert.Equal(new object[] { "cookie-7", 52.0, "Beach song", "Loops" },
                new object[] { variation.SelectionCookie, variation.DefaultDuration.Seconds, variation.Name, variation.Organization });
            Assert.Equal(new[] { model.Document.RootObjectId }, (List<ID>)Assert.Single(host.Inserted));
            Assert.False(_provider.Active);
            Assert.Single(closed);
        }

        [Fact]
        public void AnEditedVariationStartsFromItsOwnDurationAndTakesTheProvidersSelectionName()
        {
            List<string> closed = new List<string>();
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            IDocument document = documents.GetDocument(documents.OpenDocument(_song.Record.Guid, false));
            SoundstageExtEditorModel model = Open(new ObjectsInDocument(document, document.RootObjectId), null, closed);

            Assert.True(model.ExtUiActivate());
            Assert.Equal(40.0, _provider.SelectionDuration.Seconds);
            _provider.Select("cookie-9", 61);
            RunUntilClosed(closed);

            ISoundstageVariation variation = Variation(document);
            Assert.Equal(new object[] { "cookie-9", 61.0, "Sunset" }, new object[] { variation.SelectionCookie, variation.DefaultDuration.Seconds, variation.Name });
        }

        [Fact]
        public void ASelectionWithoutCookieAMissingProviderOrAFailedActivationChangeNothing()
        {
            // No cookie: the editing is cancelled, nothing is written or inserted.
            List<string> closed = new List<string>();
            Host host = new Host();
            SoundstageExtEditorModel model = Open(new List<IDbObject> { _song }, host, closed);
            Assert.True(model.ExtUiActivate());
            _provider.Select("", 52);
            RunUntilClosed(closed);
            Assert.Equal(new object[] { 0u, 1 }, new object[] { model.Document.DocumentVersion, closed.Count });
            Assert.Empty(host.Inserted);

            // A song of a provider that is not installed closes the editor as its data is set.
            List<string> closedToo = new List<string>();
            Open(new List<IDbObject> { AddSong(Guid.NewGuid()) }, null, closedToo);
            Assert.Single(closedToo);

            // A provider that cannot start leaves no handler behind.
            _provider.CanActivate = false;
            Assert.False(Open(new List<IDbObject> { _song }, null, new List<string>()).ExtUiActivate());
            Assert.False(_provider.Subscribed);
        }
    }
}
