namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.DVDEditorComponents;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using TitleEditorNS;
    using Xunit;

    /// <summary>
    /// The DVD editor's components (part 027) on the engine stand-in's DVD project: the tool bar
    /// model's menu buttons. The menu list, chapter list and menu overlay models can't run under
    /// Mono (they hold or draw with WPF brushes and cursors), so the menus and chapters the tool
    /// bar works on are made here as those models make them, of the library's disc menu (the effect
    /// watcher's record of the engine's operator). A menu's page goes to the title editor, as the
    /// DVD editor's Edit Menu hands it over, where it is edited as the menu editor edits it.
    /// </summary>
    public class DVDEditorComponentsTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly IDocument _disc;
        private readonly IDVDProject _project;
        private readonly ICommandSequence _commands;
        private readonly ICommandRegistry _registry;
        // The effect watcher reads the settings as it starts (the program's, which keep nothing here).
        private readonly ISettings _settings = new Braveren.AppFramework.WPF.Settings(null, null);

        public DVDEditorComponentsTests()
        {
            PublicInterface.Publish<ISettings>(_settings);
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine, TestSetup.AssetWatcher));
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            VideoFormat pal = new VideoFormat { PixelX = 720, PixelY = 576, PixelAspect = 1.0 };
            _disc = documents.GetDocument(documents.NewDVDProjectDocument(1, pal, new AudioFormat(), "Holiday disc"));
            _project = _disc.GetObject(_disc.RootObjectId).As<IDVDProject>();
            _commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("DVD", true, null);
            _registry = PublicInterface.Get<ICommandRegistry>();
        }

        public void Dispose()
        {
            TestSetup.ShutDown(_host);
            PublicInterface.Revoke(_settings);
        }

        /// <summary>
        /// The library's record of the type, once the effect watcher has made it.
        /// </summary>
        private static IDbObject Library(string type)
        {
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            string select = "<SELECT FIELD=\"DataType\" CONDITION=\"EQU\">" + PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName(type) + "</SELECT>";
            for (DateTime end = DateTime.Now.AddSeconds(10); !query.Query(select).Any() && DateTime.Now < end; )
                Thread.Sleep(20);
            return query.GetDbObject(query.Query(select).First());
        }

        /// <summary>
        /// A menu of the library's disc menu, before the index, as the menu list adds a dropped menu.
        /// </summary>
        private uint AddMenu(int insertIndex)
        {
            IDbObject record = Library("DVDMenu");
            IDVDAddItemsCommand add = _registry.CreateCommand<IDVDAddItemsCommand>();
            add.DVDProjectId = _project.ObjectId;
            add.TrackIndex = 0;
            add.DefaultDuration = new MTime(1.0);
            add.InsertBeforeIndex = (uint)insertIndex;
            add.AddInsertInfo(new RecordInsertInfo(record.Record.Guid));
            Assert.True(_commands.Execute(add));
            return _project.GetMenu((uint)insertIndex).UID;
        }

        /// <summary>
        /// A scene selection menu with a button for each chapter, as the menu list fills one.
        /// </summary>
        private void FillSceneSelection(int interval)
        {
            IDVDPopulateSceneSelectionCommand fill = _registry.CreateCommand<IDVDPopulateSceneSelectionCommand>();
            fill.DVDProjectId = _project.ObjectId;
            fill.OptimalInterval = interval;
            fill.TimelineMarkers = false;
            fill.SelectedClipsOnly = false;
            fill.MovieEndReturn = true;
            fill.MenuIndex = 0;
            fill.ChaptersOnly = false;
            Assert.True(_commands.Execute(fill));
        }

        private DVDToolbarModel Toolbar()
        {
            return new DVDToolbarModel { CommandSequence = _commands, Document = _disc };
        }

        /// <summary>
        /// A chapter at the position and a button linked to it after the menu's first button, as
        /// the tool bar inserts a link for the selected button.
        /// </summary>
        private bool InsertButton(double position)
        {
            IDVDMenuInsertLinkCommand insert = _registry.CreateCommand<IDVDMenuInsertLinkCommand>();
            insert.DVDProjectId = _disc.RootObjectId;
            insert.BucketId = _project.GetBucket(0).ObjectId;
            insert.LinkUID = _project.GetMenu(0).Page_GetLinkUID(0, 0);
            insert.Position = new MTime(position);
            insert.SnapFrames = 0;
            return insert.CanDo() && _commands.Execute(insert);
        }

        [Fact]
        public void TheToolBarCyclesThroughTheButtonsRenamesAndUnlinksTheSelectedOne()
        {
            AddMenu(0);
            FillSceneSelection(10);
            Assert.True(InsertButton(25));
            Assert.True(InsertButton(40));
            DVDToolbarModel toolbar = Toolbar();
            Assert.False(toolbar.RemoveLinkForSelectedButton.CanExecute(null));
            Assert.False(toolbar.SetButtonNameCommand.CanExecute(null));

            toolbar.SelectPreviousButton.Execute(null);
            Assert.Equal("Chapter 1", toolbar.SelectedButtonName);
            toolbar.SelectPreviousButton.Execute(null);
            Assert.Equal("Chapter 2", toolbar.SelectedButtonName);
            toolbar.SelectNextButton.Execute(null);
            Assert.Equal("Chapter 1", toolbar.SelectedButtonName);

            toolbar.SetButtonNameCommand.Execute(42);
            Assert.Equal("Chapter 1", toolbar.SelectedButtonName);
            toolbar.SetButtonNameCommand.Execute("Beach");
            Assert.Equal("Beach", toolbar.SelectedButtonName);

            Assert.True(toolbar.RemoveLinkForSelectedButton.CanExecute(null));
            toolbar.RemoveLinkForSelectedButton.Execute(null);
            Assert.Equal(0u, _project.GetMenu(0).Link_GetTargetUID(0));
            Assert.False(toolbar.RemoveLinkForSelectedButton.CanExecute(null));
            Assert.False(toolbar.CreateLinkForSelectedButton.CanExecute(null));

            Assert.True(_commands.Wind(-2));
            Assert.Equal("Chapter 1", _project.GetMenu(0).Page_Button_GetName(0, 0));
            Assert.NotEqual(0u, _project.GetMenu(0).Link_GetTargetUID(0));
        }

        [Fact]
        public void WithoutMenusTheToolBarHasNoButtonAndDoesNothing()
        {
            DVDToolbarModel toolbar = Toolbar();
            toolbar.SelectNextButton.Execute(null);
            toolbar.SetButtonNameCommand.Execute("Beach");

            Assert.True(toolbar.IsNoButtonSelected);
            Assert.False(toolbar.SetButtonNameCommand.CanExecute(null));
            Assert.False(_commands.Wind(-1));
        }

        [Fact]
        public void AMenusPageGoesToTheTitleEditorAndItsButtonsLieOnThePageUnderTheirRenderIds()
        {
            AddMenu(0);
            FillSceneSelection(10);
            Assert.True(InsertButton(25));
            IDVDMenu menu = _project.GetMenu(0);

            // Edit Menu hands the menu over; the title editor edits its page.
            Assert.Equal(EditorModelRanking.PerfectMatch, new TitleEditorModelFactory().GetRanking(new ObjectsInDocument(_disc, new[] { menu.ObjectId }), null));

            // The menu overlay finds each button's link by its render id, where its page shows it.
            IDVDMenuInfo info = PublicInterface.Get<IDVDInfo>().GetMenuInfo(_project, menu, new VideoFormat());
            Assert.Equal(new[] { menu.Links_GetRenderID(0), menu.Links_GetRenderID(1) }, info.Buttons.Select(b => (uint)b.RefId));
            Assert.All(info.Buttons, b => Assert.True(b.Geometry.LeftTopX >= 0 && b.Geometry.LeftTopX < b.Geometry.RightBottomX && b.Geometry.RightBottomY <= 1));
            uint link, index;
            Assert.True(_project.MenuRenderID_GetLink(0, (uint)info.Buttons[1].RefId, out link, out index));
            Assert.Equal(menu.Page_GetLinkUID(0, 1), link);
        }
    }
}
