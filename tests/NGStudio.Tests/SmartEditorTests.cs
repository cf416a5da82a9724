namespace NGStudio.Tests
{
    using System;
    using System.IO;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.Commands.Smart;
    using Xunit;

    /// <summary>
    /// The smart movie tool (part 002): an item of its media, double-clicked, goes to the editors
    /// the program registers. The tool's model and views hold WPF types, which do not load here;
    /// the item is handed over as the tool hands it (SmartModel.SendToEditor).
    /// </summary>
    [Collection("Engine")]
    public class SmartEditorTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();

        public SmartEditorTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine, "Braveren.NGStudio.ElromexTools.EditorModelManager,"));
        }

        public void Dispose()
        {
            TestSetup.ShutDown(_host);
        }

        [Fact]
        public void ADoubleClickedPictureOfTheSmartMovieGoesToTheMediaEditor()
        {
            DbFileRecord photo = new DbFileRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Picture"), Path.Combine(Path.GetTempPath(), "beach.jpg"));
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(photo));
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            IDocument smart = documents.GetDocument(documents.NewSmartCollectionDocument(2, "Holiday"));
            ISmartCollection lists = smart.GetObject(smart.RootObjectId).As<ISmartCollection>();
            ISmartInsertCommand insert = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISmartInsertCommand>();
            insert.SetSmartCollection(lists.GetObjectID(0));
            insert.InsertInfos = new[] { new RecordInsertInfo(photo.Guid) };
            Assert.True(PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Smart", true, null).Execute(insert));

            // The factories, as the editors' registrations register them with the published manager
            // (the rest of their Init needs WPF; the soundstage editor's factory of part 005 names
            // WPF types; the disc editor's Init registers its factory only past the disc licence
            // check, which the licence stand-in refuses), asked for the clip in the tool's id array.
            TitleEditorNS.TitleEditorRegistration.RegisterModelFactory();
            MovieEditorNS.MovieEditorRegistration.RegisterModelFactory();
            global::MediaEditor.MediaEditorComponent.RegisterModelFactory();
            Braveren.NGStudio.EditorComponents.MediaBrowser.MediaBrowserComponentsRegistration.RegisterModelFactory();
            global::MontageEditor.MontageEditorRegistration.RegisterModelFactory();
            Braveren.NGStudio.Editors.SoundstageEditor.SoundstageEditorRegistration.RegisterModelFactory();
            IEditorModelManager manager = PublicInterface.Get<IEditorModelManager>();
            ID clip = lists.GetObject(0).As<ISmartCollection>().GetObjectID(0);
            Assert.IsType<global::MediaEditor.MediaEditorModelFactory>(Assert.Single(manager.GetMatchingEditors(new ObjectsInDocument(smart, new ID[] { clip, null, null }), null)));
        }
    }
}
