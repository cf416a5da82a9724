namespace NGStudio.Tests
{
    using System;
    using System.Data;
    using System.IO;
    using System.Reflection;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.NGStudio.ElromexTools.ArchiveRestore;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.Commands.Sequence;
    using Xunit;

    // The tools publish through the global PublicInterface: no other test runs beside them.
    [CollectionDefinition("ElromexTools", DisableParallelization = true)]
    public class ElromexToolsCollection
    {
    }

    /// <summary>
    /// ElromexTools (part 038): the editor model manager, the licence features under the licence
    /// stand-in, and the archive/restore model.
    /// </summary>
    [Collection("ElromexTools")]
    public class ElromexToolsTests
    {
        /// <summary>
        /// An editor's factory, as the editors register theirs: it ranks every object the same.
        /// </summary>
        private class Factory : IEditorModelFactory
        {
            private readonly EditorModelRanking _ranking;

            public Factory(EditorModelRanking ranking)
            {
                _ranking = ranking;
            }

            public IEditorModel Created { get; private set; }
            public IEditorModel Create(object objData, string Hint, ICommandSequence ParentCommandSequence) { return Created = new EditorModel { objData = objData }; }
            public EditorModelRanking GetRanking(object objData, string Hint) { return _ranking; }
            public bool CanOpenWhenAdded(object objData, string Hint) { return true; }
            public bool CanOpenFromContextMenu(object objData, string Hint) { return true; }
            public string EditorName { get { return "Editor"; } }
            public string DataName { get { return "Data"; } }
        }

        [Fact]
        public void PublishedManagerCreatesTheModelOfARegisteredEditorFactory()
        {
            Assert.Equal(ExtenderRegistration.Error.NoError, new EditorModelManager().Init());
            IEditorModelManager manager = PublicInterface.Get<IEditorModelManager>();
            var factory = new Factory(EditorModelRanking.GoodMatch);

            Assert.True(manager.RegisterEditorModel(factory));
            IEditorModel model = manager.GetEditorModel("trip.axp", "Movie", null);

            Assert.Same(factory.Created, model);
            Assert.Equal("trip.axp", model.objData);
            Assert.Same(factory, manager.FindEditorFactory(typeof(Factory)));
            PublicInterface.Revoke(manager);
        }

        [Fact]
        public void OnlyTheHighestRankedFactoryCreatesAndIgnoringFactoriesAreLeftOut()
        {
            IEditorModelManager manager = new EditorModelManager();
            var partial = new Factory(EditorModelRanking.PartialMatch);
            var perfect = new Factory(EditorModelRanking.PerfectMatch);
            var ignoring = new Factory(EditorModelRanking.MisMatch);
            manager.RegisterEditorModel(partial);
            manager.RegisterEditorModel(ignoring);
            manager.RegisterEditorModel(perfect);

            Assert.Equal(new IEditorModelFactory[] { perfect, partial }, manager.GetMatchingEditors("trip.axp", "Movie"));
            manager.GetEditorModel("trip.axp", "Movie", null);
            Assert.NotNull(perfect.Created);
            Assert.Null(partial.Created);

            Assert.False(manager.RegisterEditorModel(null));
            Assert.True(manager.UnregisterEditorModel(perfect));
            Assert.False(manager.UnregisterEditorModel(perfect));
        }

        [Fact]
        public void PixieHandlerClosesTheLicensedFeaturesUnderTheLicenceStandIn()
        {
            PixieHandler pixie = PixieHandler.Instance;

            // The licence library gives no product ID: no edition, so nothing is licensed.
            Assert.False(pixie.Init());
            Assert.Equal(PixieSKUCode.None, pixie.SKU);
            // Enabled in the matrix column of every edition, and a codec every trial gets.
            Assert.False(pixie.IsFeatureEnabled(PixieFeatureenum.Timeline_Source_Preview_InsertToTimelineSendToTimeline));
            Assert.False(pixie.IsCodecEnabled(PixieFeatureenum.Pixie_H264Activated, true));

            // The bindings ask through the helper, by the feature's name.
            PublicInterface.Publish<IPixieHandler>(pixie);
            Assert.False(PixieHelper.Instance["Library_Collections"]);
            Assert.Throws<InvalidExpressionException>(() => PixieHelper.Instance["NoSuchFeature"]);
            PublicInterface.Revoke<IPixieHandler>(pixie);
        }

        /// <summary>
        /// A movie with a video of the library, archived and restored by the engine's archiver as
        /// the archive/restore model's worker runs it (the worker and the dialog need WPF), into
        /// the restore folder of the desktop's folder page, the model following the progress;
        /// restored where the library lacks the video's record. A cancel on the model's button is
        /// handed back to the archiver at its next report.
        /// </summary>
        [Fact]
        public void AMovieIsArchivedWithItsMediaAndRestoredElsewhereAsTheModelFollowsItUntilACancel()
        {
            string folder = TestSetup.NewFolder("bundle");
            ExtenderHost host = new ExtenderHost();
            host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
            // The desktop publishes its folder page as it is made (its window needs WPF); the user
            // chose the restore folder on it.
            var page = new DesktopNS.FolderSettingsInspectorControlPanelModel { RestoreProjectFolder = Path.Combine(folder, "Restored") };
            PublicInterface.Publish<IFolderSettingsInspectorControlPanelModel>(page);
            try
            {
                string media = Path.Combine(folder, "dive.mp4");
                File.WriteAllText(media, "video");
                IAssetDb db = PublicInterface.Get<IAssetDb>();
                DbFileRecord video = new DbFileRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Video"), media) { Duration = new MTime(30) };
                Assert.True(db.AddRecord(video));
                IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
                IDocument movie = documents.GetDocument(documents.NewSequenceDocument(1, new VideoFormat(), new AudioFormat(), "Trip"));
                ISequenceInsertCommand insert = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISequenceInsertCommand>();
                insert.AddInsertInfo(new RecordInsertInfo(video.Guid));
                ((ISequenceEditCommand)insert).SetSequence(movie.RootObjectId);
                insert.Position = MTime.Zero;
                Assert.True(PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Movie", true, null).Execute(insert));

                var model = new ArchiveRestoreModel();
                // Nothing starts before a bundle is chosen.
                Assert.False(model.StartOkCancelCommand.CanExecute(null));
                IArchiverService archiver = PublicInterface.Get<IArchiverService>();
                Assert.False(archiver.HasMissingMedia(movie.DocumentId));
                string bundle = Path.Combine(folder, "Trip.Movie.axx");
                Assert.True(archiver.ArchiveProject(movie.DocumentId, bundle));
                Assert.Equal(folder, model.ProgressFilePath);
                Assert.Equal(@"\dive.mp4", model.ProgressFileName);
                Assert.Equal(50, model.ProgressStep);

                // Elsewhere: the library lacks the video.
                File.Delete(media);
                Assert.True(archiver.HasMissingMedia(movie.DocumentId));
                Assert.True(db.RemoveRecord(video.Id));
                Assert.True(archiver.RestoreProject(bundle, page.RestoreProjectFolder, page.RestoreProjectFolder));
                string project = Path.Combine(page.RestoreProjectFolder, "Trip.Movie.axp");
                // The project file UnPackBundle hands the movie editor, read where UnPackBundle
                // reads it: UnPackBundle shows the dialog (WPF) before it returns.
                Assert.Equal(project, typeof(ArchiveRestoreModel).GetField("_projectFileName", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(model));
                IDocument again = documents.GetDocument(documents.OpenDocument(project, false));
                Assert.False(archiver.HasMissingMedia(again.DocumentId));
                Assert.Equal("video", File.ReadAllText(((DbFileRecord)PublicInterface.Get<IAssetDbQuery>().GetDbObject(video.Guid).Record).FullPath));

                model.DestinationFile = bundle;
                Assert.True(model.StartOkCancelCommand.CanExecute(null));
                model.StartOkCancelCommand.Execute(null);
                Assert.Equal(ArchiveRestoreButtonState.Cancel, model.ButtonState);
                model.StartOkCancelCommand.Execute(null);
                Assert.False(model.DialogResult.Value);
                Assert.False(archiver.ArchiveProject(again.DocumentId, Path.Combine(folder, "Again.axx")));
                Assert.False(File.Exists(Path.Combine(folder, "Again.axx")));
            }
            finally
            {
                PublicInterface.Revoke(PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>());
                TestSetup.ShutDown(host);
                Directory.Delete(folder, true);
            }
        }
    }
}
