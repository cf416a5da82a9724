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

        /// <summary>
        /// The engine's archiver, reporting its progress as it packs or unpacks.
        /// </summary>
        private class Archiver : IArchiverService
        {
            public string Description { get { return "Archiver"; } }
            public event EventHandler ProgressStart;
            public event EventHandler<ArchiverProgressEventArgs> ProgressInfo;
            public event EventHandler ProgressEnd;
            public event EventHandler<FileOverwriteEventArgs> Overwrite;
            public bool HasMissingMedia(uint docID) { return false; }
            public bool ArchiveProject(uint docId, string archivePath) { return false; }
            public bool ArchiveProject(string projectPath, string archivePath) { return false; }
            public bool RestoreProject(string archivePath, string projectPath, string mediaPath) { return false; }
            public string ErrorDescription { get { return "DiskFull"; } }

            public ArchiverProgressEventArgs Report(string fileName, double percent)
            {
                var e = new ArchiverProgressEventArgs(fileName, percent);
                ProgressInfo(this, e);
                return e;
            }
        }

        /// <summary>
        /// The desktop's folder settings: only the restore folder is read.
        /// </summary>
        private class FolderSettings : IFolderSettingsInspectorControlPanelModel
        {
            public string Description { get { return "FolderSettings"; } }
            public void DeleteRenderFiles() { }
            public string TempDocumentsFolder { get; set; }
            public string DefaultDocumentsFolder { get; set; }
            public string MovieDocumentsFolder { get; set; }
            public string MovieDocumentDefaultName { get; set; }
            public string DvdDocumentsFolder { get; set; }
            public string TitleFilesFolder { get; set; }
            public string TitleFileDefaultName { get; set; }
            public string RenderFilesFolder { get; set; }
            public string MenuFilesFolder { get; set; }
            public string MenuFileDefaultName { get; set; }
            public string RestoreProjectFolder { get; set; }
            public void SaveChanges() { }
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

        [Fact]
        public void ArchiverProgressIsShownAndACancelIsHandedBackToIt()
        {
            string folder = Path.Combine(Path.GetTempPath(), "restore-" + Guid.NewGuid().ToString("N"));
            var archiver = new Archiver();
            PublicInterface.Publish<IArchiverService>(archiver);
            PublicInterface.Publish<IFolderSettingsInspectorControlPanelModel>(new FolderSettings { RestoreProjectFolder = folder });
            try
            {
                var model = new ArchiveRestoreModel();
                // Nothing starts before a bundle is chosen.
                Assert.False(model.StartOkCancelCommand.CanExecute(null));
                model.DestinationFile = Path.Combine(folder, "trip.arb");
                Assert.True(model.StartOkCancelCommand.CanExecute(null));

                ArchiverProgressEventArgs progress = archiver.Report(Path.Combine(folder, "clip.mp4"), 40);
                Assert.Equal(folder, model.ProgressFilePath);
                Assert.Equal(@"\clip.mp4", model.ProgressFileName);
                Assert.Equal(40, model.ProgressStep);
                Assert.False(progress.Cancel);

                model.StartOkCancelCommand.Execute(null);
                Assert.Equal(ArchiveRestoreButtonState.Cancel, model.ButtonState);
                model.StartOkCancelCommand.Execute(null);
                Assert.False(model.DialogResult.Value);
                Assert.True(archiver.Report(Path.Combine(folder, "clip2.mp4"), 50).Cancel);
            }
            finally
            {
                PublicInterface.Revoke<IArchiverService>(archiver);
                PublicInterface.Revoke(PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>());
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }
    
        /// <summary>
        /// A movie with a video of the library, archived and restored by the engine's archiver as
        /// the archive/restore model's worker runs it (its dialog and questions need WPF), the
        /// model following its progress; restored where the library lacks the video's record.
        /// </summary>
        [Fact]
        public void AMovieIsArchivedWithItsMediaAndRestoredElsewhereAsTheModelFollowsIt()
        {
            string folder = TestSetup.NewFolder("bundle");
            string restored = Path.Combine(folder, "Restored");
            ExtenderHost host = new ExtenderHost();
            host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
            PublicInterface.Publish<IFolderSettingsInspectorControlPanelModel>(new FolderSettings { RestoreProjectFolder = restored });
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
                IArchiverService archiver = PublicInterface.Get<IArchiverService>();
                Assert.False(archiver.HasMissingMedia(movie.DocumentId));
                string bundle = Path.Combine(folder, "Trip.Movie.axx");
                Assert.True(archiver.ArchiveProject(movie.DocumentId, bundle));
                Assert.Equal(@"\dive.mp4", model.ProgressFileName);

                // Elsewhere: the library lacks the video.
                File.Delete(media);
                Assert.True(archiver.HasMissingMedia(movie.DocumentId));
                Assert.True(db.RemoveRecord(video.Id));
                Assert.True(archiver.RestoreProject(bundle, restored, restored));
                string project = Path.Combine(restored, "Trip.Movie.axp");
                Assert.Equal(project, typeof(ArchiveRestoreModel).GetField("_projectFileName", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(model));
                IDocument again = documents.GetDocument(documents.OpenDocument(project, false));
                Assert.False(archiver.HasMissingMedia(again.DocumentId));
                Assert.Equal("video", File.ReadAllText(((DbFileRecord)PublicInterface.Get<IAssetDbQuery>().GetDbObject(video.Guid).Record).FullPath));
            }
            finally
            {
                PublicInterface.Revoke(PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>());
                host.ShutDown();
                Directory.Delete(folder, true);
            }
        }
    }
}
