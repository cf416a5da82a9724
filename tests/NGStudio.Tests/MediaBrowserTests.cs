namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.EditorComponents.MediaBrowser;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Xunit;

    /// <summary>
    /// The media library (part 024) on the engine stand-in's asset database, with the command
    /// registry and the licence handler as the program's start joins them.
    /// </summary>
    [Collection("Engine")]
    public class MediaBrowserTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly string _folder = TestSetup.NewFolder("library");
        private readonly IAssetDb _db;

        public MediaBrowserTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
            _db = PublicInterface.Get<IAssetDb>();
            // As PixieHandlerRegistration publishes it; with no licence every feature is off.
            PublicInterface.Publish<IPixieHelper>(PixieHelper.Instance);
        }

        public void Dispose()
        {
            PublicInterface.Revoke<IPixieHelper>(PixieHelper.Instance);
            _host.ShutDown();
            Directory.Delete(_folder, true);
        }

        private DbFileRecord AddPicture(string name)
        {
            string path = Path.Combine(_folder, name);
            File.WriteAllText(path, name);
            DbFileRecord record = new DbFileRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Picture"), path);
            Assert.True(_db.AddRecord(record));
            return record;
        }

        private static MediaLibraryModel NewLibrary()
        {
            MediaLibraryModel library = new MediaLibraryModel();
            library.CommandSequence = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Library", true, null);
            library.IsUpdateViewEnabled = true;
            library.UpdateViewImmediate(true);
            return library;
        }

        [Fact]
        public void The_library_lists_the_assets_and_tags_and_rates_the_selected_ones()
        {
            DbFileRecord beach = AddPicture("beach.jpg");
            DbFileRecord dive = AddPicture("dive.jpg");
            MediaLibraryModel library = NewLibrary();

            // The view list that the library's (internal) back end queried; the shown view copies
            // it through the UI dispatcher.
            Type backEndType = typeof(MediaLibraryModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MediaBrowser.MediaBrowserBackEnd", true);
            IModel backEnd = library.FindModel(backEndType);
            List<uint> view = (List<uint>)backEndType.GetProperty("CurrentView").GetValue(backEnd);
            Assert.Equal(new[] { beach.Id, dive.Id }, view.OrderBy(id => id).ToArray());

            library.SelectedRecords = new List<uint> { dive.Id };
            library.AddTagsToSelectedItems(new List<string> { "Sea" });
            library.ApplyRatingToSelectedItems(4);

            DbRecord tagged = library.GetDbObject(dive.Id).Record;
            Assert.Equal(new[] { "Sea" }, tagged.Tags.ToArray());
            Assert.Equal(4, tagged.Rating);
            Assert.Empty(library.GetDbObject(beach.Id).Record.Tags);
            Assert.Contains("Sea", PublicInterface.Get<IAssetDbQuery>().Tags);
        }

        private static object Call(object target, string method, params object[] args)
        {
            return target.GetType().GetMethod(method).Invoke(target, args);
        }

        [Fact]
        public void The_relink_model_takes_a_moved_file_and_finds_the_files_moved_with_it()
        {
            DbFileRecord beach = AddPicture("beach.jpg");
            DbFileRecord dive = AddPicture("dive.jpg");
            string moved = Path.Combine(_folder, "moved");
            Directory.CreateDirectory(moved);
            File.Move(beach.FullPath, Path.Combine(moved, "beach.jpg"));
            File.Move(dive.FullPath, Path.Combine(moved, "dive.jpg"));
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            // The model behind the relink dialogs (internal to the library).
            object relink = Activator.CreateInstance(typeof(MediaLibraryModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MediaBrowser.RelinkMissingMediaModel", true), true);
            Call(relink, "AddMissingMedia", (object)new[] { query.GetDbObject(beach.Id), query.GetDbObject(dive.Id) });

            Assert.False((bool)Call(relink, "RelinkMedia", beach, Path.Combine(_folder, "beach.mp4")));
            Assert.True((bool)Call(relink, "RelinkMedia", beach, Path.Combine(moved, "beach.jpg")));

            IDictionary<DbRecord, string> relinked = (IDictionary<DbRecord, string>)relink.GetType().GetProperty("RelinkedMediaObjects").GetValue(relink);
            Assert.Equal(new[] { Path.Combine(moved, "beach.jpg"), Path.Combine(moved, "dive.jpg") }, relinked.Values.OrderBy(p => p).ToArray());
            Assert.False((bool)Call(relink, "Contains", dive));
        }

        [Fact]
        public void Deleting_items_with_their_files_removes_records_and_files()
        {
            DbFileRecord beach = AddPicture("beach.jpg");
            DbFileRecord dive = AddPicture("dive.jpg");
            MediaLibraryModel library = NewLibrary();
            // The model behind the delete dialog (internal to the library), as its item action joins it.
            object delete = Activator.CreateInstance(typeof(MediaLibraryModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.MediaBrowser.DeleteItemsModel", true),
                (IList<IDbObject>)new List<IDbObject> { library.GetDbObject(dive.Id) });
            ((CommandEnabledModel)delete).CommandSequence = library.CommandSequence;
            delete.GetType().GetProperty("DeleteFiles").SetValue(delete, true);

            Assert.True((bool)Call(delete, "ApplyChanges"));
            Assert.False(File.Exists(dive.FullPath));
            Assert.Null(PublicInterface.Get<IAssetDbQuery>().GetDbObject(dive.Id));
            Assert.NotNull(PublicInterface.Get<IAssetDbQuery>().GetDbObject(beach.Id));
        }

        [Fact]
        public void A_tag_name_is_trimmed_and_must_be_neither_empty_nor_too_long()
        {
            string name = "  Sea ";
            Assert.Equal(TagValidationResult.Ok, Tag.ValidateTagName(ref name));
            Assert.Equal("Sea", name);
            name = "   ";
            Assert.Equal(TagValidationResult.EmptyName, Tag.ValidateTagName(ref name));
            name = new string('x', Tag.MaxLength + 1);
            Assert.Equal(TagValidationResult.TooLongName, Tag.ValidateTagName(ref name));
        }
    }
}
