namespace NGStudio.Tests
{
    using System;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.Util;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Xunit;

    /// <summary>
    /// The editors' bottom bar (part 023): its Cancel, made by Initialize for a bar whose elements
    /// hold Cancel, drops its owner editor's edits and closes the editor back to its host. The
    /// owner is the program's EditorModel (038), nested in a host with its command sequence under
    /// the host's, as EditorModel.CreateCommandSequence makes it. (The editors whose Initialize
    /// initialises such a bar, the title and montage editors, need WPF, which Mono cannot load.)
    /// </summary>
    [Collection("Engine")]
    public class BottomBarTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();

        public BottomBarTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
        }

        public void Dispose()
        {
            TestSetup.ShutDown(_host);
        }

        [Fact]
        public void TheBottomBarsCancelUndoesItsEditorsEditsAndClosesIt()
        {
            EditorModel host = new EditorModel();
            host.CommandSequence = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Movie", true, null);
            EditorModel editor = new EditorModel();
            editor.CommandSequence = host.CommandSequence.CreateCommandSubSequence("SubSequence Edit (Edit)");
            EditorBottomBarModel bar = new EditorBottomBarModel { Elements = EditorBottomBarElements.Cancel };
            editor.AddNestedModel(bar);
            bar.Initialize(editor);
            host.AddNestedEditorModel(editor);

            // An edit made in the editor (an engine command on its sequence).
            DbFileRecord beach = new DbFileRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Picture"), System.IO.Path.Combine(System.IO.Path.GetTempPath(), "beach.jpg"));
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(beach));
            IAssetDbRecordSetRatingCmd rate = PublicInterface.Get<ICommandRegistry>().CreateCommand<IAssetDbRecordSetRatingCmd>();
            rate.RecordId = beach.Id;
            rate.Rating = 4;
            Assert.True(editor.CommandSequence.Execute(rate));
            Func<int> rating = () => PublicInterface.Get<IAssetDbQuery>().GetDbObject(beach.Id).Record.Rating;
            Assert.Equal(4, rating());

            bar.CancelCommand.Execute(null);

            Assert.Equal(0, rating());
            Assert.True(editor.IsShuttingDown);
            Assert.Empty(host.NestedModels);
        }
    }
}
