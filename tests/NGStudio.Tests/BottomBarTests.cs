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
    /// The bottom bar (part 023) of an editor nested in another, as the title editor opened from a
    /// movie's clip or a disc's menu has it: its Cancel drops the editor's edits and closes it back
    /// to its host. (The title editor's own model names WPF types, which Mono cannot load; here its
    /// base, the program's EditorModel, owns the bar, with its command sequence under the host's as
    /// EditorModel.CreateCommandSequence makes it, and the bar is initialised as
    /// TitleEditorModel.Initialize does. OK's save, EditorModel.ExecuteSaveLogic, names WPF's
    /// SaveDialog, so OK is not run here.)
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
            _host.ShutDown();
        }

        [Fact]
        public void CancelDropsTheNestedEditorsEditsAndReturnsToTheHost()
        {
            EditorModel host = new EditorModel();
            host.CommandSequence = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Movie", true, null);
            EditorModel editor = new EditorModel();
            editor.CommandSequence = host.CommandSequence.CreateCommandSubSequence("SubSequence Edit (TitleEditor Sequence)");
            EditorBottomBarModel bar = new EditorBottomBarModel { Elements = EditorBottomBarElements.TitleEditor };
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

            Assert.NotNull(bar.OkCommand);
            bar.CancelCommand.Execute(null);

            Assert.Equal(0, rating());
            Assert.True(editor.IsShuttingDown);
            Assert.Empty(host.NestedModels);
        }
    }
}
