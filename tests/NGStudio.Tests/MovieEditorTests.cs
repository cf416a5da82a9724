namespace NGStudio.Tests
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Threading;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.Commands;
    using Braveren.TaltaNia.Commands.Documents;
    using Braveren.TaltaNia.Commands.Sequence;
    using Braveren.TaltaNia.Commands.Smart;
    using EngineStandIn;
    using MovieEditorNS;
    using Xunit;

    /// <summary>
    /// The movie editor (part 028): which data the editor model manager hands to it, and the movie
    /// files it saves through its command sequence. Its model and view name WPF types, which do
    /// not load here.
    /// </summary>
    [Collection("Engine")]
    public class MovieEditorTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly string _folder = TestSetup.NewFolder("movieeditor");
        private readonly MovieEditorModelFactory _factory = new MovieEditorModelFactory();
        private readonly EditorModelManager _manager = new EditorModelManager();
        private readonly IDocumentManager _documents;
        private readonly uint _projectType;

        public MovieEditorTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
            _documents = PublicInterface.Get<IDocumentManager>();
            // AssetDbHelper and DbSubRecord keep the services of the first engine the process
            // started (the program starts one); here each test starts its own.
            typeof(AssetDbHelper).GetField("_assetTypeRegistry", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, PublicInterface.Get<IAssetTypeRegistry>());
            typeof(DbSubRecord).GetField("_assetDbQuery", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, PublicInterface.Get<IAssetDbQuery>());
            // As MovieEditorRegistration.Init registers it.
            _projectType = PublicInterface.Get<IAssetTypeRegistry>().RegisterAssetType("MovieProject", AssetTypeOption.ProjectAsset);
            _manager.RegisterEditorModel(_factory);
        }

        public void Dispose()
        {
            _host.ShutDown();
            Directory.Delete(_folder, true);
        }

        private IDbObject Record(DbRecord record)
        {
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(record));
            return PublicInterface.Get<IAssetDbQuery>().GetDbObject(record.Guid);
        }

        private IDbObject Project(string name)
        {
            return Record(new DbFileRecord(_projectType, Path.Combine(_folder, name + ".Movie.axp")));
        }

        private IDbObject Video(string name)
        {
            return Record(new DbFileRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Video"), Path.Combine(_folder, name + ".mp4")) { Duration = new MTime(30) });
        }

        private static T Command<T>() where T : class, ICommand
        {
            return PublicInterface.Get<ICommandRegistry>().CreateCommand<T>();
        }

        private static ICommandSequence Commands()
        {
            return PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Movie", true, null);
        }

        /// <summary>
        /// The movie with the video's first ten seconds put at each start, as the timeline inserts
        /// library records.
        /// </summary>
        private ISequence WithClips(IDocument movie, ICommandSequence commands, params double[] starts)
        {
            ISequence sequence = movie.GetObject(movie.RootObjectId).As<ISequence>();
            Guid video = Video("beach").Record.Guid;
            foreach (double start in starts)
            {
                ISequenceInsertCommand insert = Command<ISequenceInsertCommand>();
                insert.SetSequence(sequence.ObjectId);
                insert.Position = new MTime(start);
                insert.AddInsertInfo(new RecordInsertInfo(video, new MTime(0), new MTime(10)));
                Assert.True(commands.Execute(insert));
            }
            return sequence;
        }

        /// <summary>
        /// Saves the document into the file as the movie editor does (ExecuteSaveProject), and
        /// opens the file as the desktop's Open does (OpenDocFile).
        /// </summary>
        private IDocument SavedAndReopened(IDocument document, string name)
        {
            string path = Path.Combine(_folder, name + ".Movie.axp");
            ISaveDocumentCommand save = Command<ISaveDocumentCommand>();
            save.Overwrite = File.Exists(path);
            save.DocumentId = document.DocumentId;
            save.FilePath = path;
            save.ProjectAssetTypeId = _projectType;
            Assert.True(Commands().Execute(save));
            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(path, "File"));
            return _documents.GetDocument(_documents.OpenDocument(path, true));
        }

        private IDocument NewMovie()
        {
            return _documents.GetDocument(_documents.NewSequenceDocument(2, new VideoFormat(), new AudioFormat(), Path.Combine(_folder, "New movie.Movie.axp")));
        }

        [Fact]
        public void TheManagerHandsANewMovieAndAMovieProjectToTheMovieEditorFirst()
        {
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(new List<IDbObject>(), null));
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(new List<IDbObject> { Project("Holiday") }, null));
            Assert.Equal(new IEditorModelFactory[] { _factory }, _manager.GetMatchingEditors(new List<IDbObject> { Project("Trip") }, null));
            Assert.Empty(_manager.GetMatchingEditors(new List<IDbObject> { Video("beach") }, null));
        }

        [Fact]
        public void AMovieSavedThroughTheCommandSequenceOpensAsAMovieFile()
        {
            IDocument movie = NewMovie();
            string path = Path.Combine(_folder, "Holiday.Movie.axp");
            ISaveDocumentCommand save = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISaveDocumentCommand>();
            save.Overwrite = File.Exists(path);
            save.DocumentId = movie.DocumentId;
            save.FilePath = path;
            save.ProjectAssetTypeId = _projectType;
            PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Movie", true, null).Execute(save);

            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(path, "File"));
            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(movie.DocumentId, null));

            // A file that holds no movie is not the movie editor's.
            string text = Path.Combine(_folder, "notes.Movie.axp");
            File.WriteAllText(text, "notes");
            Assert.Equal(EditorModelRanking.MisMatch, _factory.GetRanking(text, "File"));
        }

        [Fact]
        public void ASendToInCompactModeOrAMixOfMediaRanksBelowASingleProject()
        {
            IDbObject project = Project("Holiday");
            IDbObject scene = Record(new DbSubRecord(_projectType, project.Record.Guid, new[] { 1 }));

            Assert.Equal(EditorModelRanking.MisMatch, _factory.GetRanking(new List<IDbObject> { project }, "compact:sendTo"));
            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(new List<IDbObject>(), "NewMovie"));
            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(new List<IDbObject> { Video("beach"), project }, null));
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(new List<IDbObject> { scene }, null));
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(new List<object> { new List<IDbObject> { project }, "from the desktop" }, null));
        }

        [Fact]
        public void ASequenceOfADocumentIsTheMovieEditorsAndMoreSoWithEffects()
        {
            IDocument movie = NewMovie();
            ObjectsInDocument sequence = new ObjectsInDocument(movie, movie.RootObjectId);

            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(sequence, null));
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(sequence, "Effects"));
            uint collection = _documents.NewSmartCollectionDocument(1, "Smart");
            Assert.Equal(EditorModelRanking.MisMatch, _factory.GetRanking(collection, null));
        }

        private class ErrorsSeen : ICommandErrorHandler
        {
            public readonly List<ICommandError> Errors = new List<ICommandError>();
            public bool Process(ICommandError error) { Errors.Add(error); return true; }
        }

        [Fact]
        public void AMovieInAReadOnlyFileRefusesEditsWithTheReadOnlyError()
        {
            string path = Path.Combine(_folder, "Archive.Movie.axp");
            Assert.True(_documents.SaveDocument(NewMovie().DocumentId, path, false, false, false));
            File.SetAttributes(path, FileAttributes.ReadOnly);
            IDocument movie = _documents.GetDocument(_documents.OpenDocument(path, false));
            ICommandSequence commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Movie", true, null);
            ErrorsSeen handler = new ErrorsSeen();
            commands.RegisterErrorHandler(handler);

            ISequenceInsertCommand insert = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISequenceInsertCommand>();
            insert.SetSequence(movie.RootObjectId);
            insert.Position = new MTime(0);
            insert.AddInsertInfo(new RecordInsertInfo(Video("beach").Record.Guid, new MTime(0), new MTime(5)));
            commands.Execute(insert);
            File.SetAttributes(path, FileAttributes.Normal);

            Assert.IsType<DocumentReadOnlyError>(Assert.Single(handler.Errors));
            Assert.Equal(0u, movie.GetObject(movie.RootObjectId).As<ISequence>().GetTrack(0).GetClipCount());
            Assert.Equal(0u, commands.UndoCount);
        }

        [Fact]
        public void ASmartMovieOfAPhotoAndASongOpensInTheMovieEditor()
        {
            IAssetTypeRegistry types = PublicInterface.Get<IAssetTypeRegistry>();
            IDbObject photo = Record(new DbFileRecord(types.GetTypeIdByName("Picture"), Path.Combine(_folder, "beach.jpg")));
            IDbObject song = Record(new DbFileRecord(types.GetTypeIdByName("Audio"), Path.Combine(_folder, "song.mp3")) { Duration = new MTime(30) });
            IDocument smart = _documents.GetDocument(_documents.NewSmartCollectionDocument(2, "Holiday"));
            ISmartCollection lists = smart.GetObject(smart.RootObjectId).As<ISmartCollection>();
            ICommandSequence commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Smart", true, null);
            foreach (var media in new[] { Tuple.Create(0u, photo), Tuple.Create(1u, song) })
            {
                ISmartInsertCommand insert = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISmartInsertCommand>();
                insert.SetSmartCollection(lists.GetObjectID(media.Item1));
                insert.InsertInfos = new[] { new RecordInsertInfo(media.Item2.Record.Guid) };
                Assert.True(commands.Execute(insert));
            }

            ITransformerService transformer = PublicInterface.Get<ITransformerService>();
            transformer.TargetEngine = SmartGeneratorDefines.UnmanagedEngineGuid;
            transformer.CurrentTransformer = transformer.Transformers[0].ID;
            Assert.True(transformer.SetDocument(smart.DocumentId));
            BlockingCollection<TransformationFinishedEventArgs> finished = new BlockingCollection<TransformationFinishedEventArgs>();
            transformer.TransformationFinished += (sender, e) => finished.Add(e);
            Assert.True(transformer.Do(true));
            TransformationFinishedEventArgs made;
            Assert.True(finished.TryTake(out made, 10000));

            Assert.True(made.IsSucceed);
            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(made.NewDocumentID, null));
            IDocument movie = _documents.GetDocument(made.NewDocumentID);
            ISequence sequence = movie.GetObject(movie.RootObjectId).As<ISequence>();
            Assert.Equal(photo.Record.Guid, sequence.GetTrack(0).GetClip(0).As<IMediaExtern>().MediaGuid);
            Assert.Equal(30.0, sequence.GetTrack(1).GetDuration(0).Seconds);
        }
    
        [Fact]
        public void AMovieSavedAsAndReopenedKeepsItsClipsSettingsMarkersAndMetadata()
        {
            IDocument movie = NewMovie();
            ICommandSequence commands = Commands();
            ISequence sequence = WithClips(movie, commands, 0);
            ISourceSetVolumeCommand volume = Command<ISourceSetVolumeCommand>();
            volume.SourceId = sequence.GetTrack(0).GetClipId(0);
            volume.Volume = 0.5;
            IClipSpeedSetSpeedCommand speed = Command<IClipSpeedSetSpeedCommand>();
            speed.Speed = 2.0;
            ISetFormatterModesCommand scaling = Command<ISetFormatterModesCommand>();
            scaling.TrackIndex = speed.TrackIndex = 0;
            scaling.ClipIndex = speed.ClipIndex = 0;
            scaling.ScalerMode = FormatterScalerModes.FitAspectCrop;
            IObjectAddMarkerCommand marker = Command<IObjectAddMarkerCommand>();
            Assert.True(marker.SetObject(sequence.ObjectId));
            marker.Position = new MTime(3);
            marker.Duration = MTime.Zero;
            marker.Property = "Chapter";
            // As the movie editor stores its navigation on the sequence (StoreMetadata).
            string navigation = "<MovieEditorMetadata><MovieEditorModel NavigationMode=\"Storyline\" /></MovieEditorMetadata>";
            IObjectSetMetadataCommand metadata = Command<IObjectSetMetadataCommand>();
            metadata.Metadata = navigation;
            Assert.True(metadata.SetObject(sequence.ObjectId));
            foreach (ISequenceEditCommand edit in new ISequenceEditCommand[] { speed, scaling })
                edit.SetSequence(sequence.ObjectId);
            foreach (ICommand command in new ICommand[] { volume, speed, scaling, marker, metadata })
                Assert.True(commands.Execute(command));

            // Saved as the movie editor saves as (SaveAsProjectCore): a copy of the document.
            IDocument reopened = SavedAndReopened(_documents.GetDocument(_documents.CopyDocument(movie.DocumentId)), "Holiday");
            ISequence saved = reopened.GetObject(reopened.RootObjectId).As<ISequence>();
            ITrack track = saved.GetTrack(0);
            Assert.Equal(new object[] { 0.5, 2.0, FormatterScalerModes.FitAspectCrop, 5.0, 1u, 3.0, navigation },
                new object[] { track.GetClip(0).As<ISource>().Volume, track.GetSpeedValue(0), track.GetFormatterScalerMode(0), track.GetDuration(0).Seconds,
                    saved.GetNumberOfMarkers(), saved.GetMarkerPosition(0).Seconds, saved.GetMetadata("MovieEditorMetadata") });
        }
    
        [Fact]
        public void TheTrimPreviewShowsHowFarTheClipWasTrimmedSinceTrimModeBegan()
        {
            IDocument movie = NewMovie();
            ICommandSequence commands = Commands();
            ISequence sequence = WithClips(movie, commands, 0, 10);
            ISequenceSetTrimPointCommand point = Command<ISequenceSetTrimPointCommand>();
            point.SetSequence(sequence.ObjectId);
            point.Position = new MTime(10);
            point.TrackIndex = 0;
            Assert.True(commands.Execute(point));

            // As the movie editor enters trim mode (IsTrimMode): the version before is kept as the
            // reference; then the trim editor trims and shows the trim focus.
            uint reference = movie.GetPreviousVersion();
            Assert.True(movie.SetVersionProtection(reference, true));
            ISequenceTrimCommand trim = Command<ISequenceTrimCommand>();
            trim.SetSequence(sequence.ObjectId);
            trim.TrimTime = new MTime(-2);
            Assert.True(commands.Execute(trim));
            ITrimEditorModel editor = (ITrimEditorModel)Activator.CreateInstance(Type.GetType("Braveren.NGStudio.EditorComponents.MovieEditorComponents.TrimEditorModel, X_MovieEditorComponents", true));
            editor.Activate(sequence, reference);

            object outgoing = editor.GetType().GetProperty("LeftPreviewModel").GetValue(editor);
            Assert.Equal(-2.0, ((MTime)outgoing.GetType().GetProperty("TrimmedTime").GetValue(outgoing)).Seconds);
        }

        [Fact]
        public void ASceneDroppedOnAMontageInputOpensAtItsPartOfTheVideoAndFillsTheInput()
        {
            IDbObject video = Video("dive");
            // Scenes every ten seconds, as the library's scene detection finds and records them.
            IVideoSceneDetector detector = (IVideoSceneDetector)PublicInterface.Get<IContentAnalysisService>().GetAnalyzer(ContentAnalyzerIdentifier.VideoSceneDetector);
            ManualResetEvent done = new ManualResetEvent(false);
            detector.JobEvents += (sender, e) => { if (e.ProgressionState == JobProgressionState.Completed) done.Set(); };
            Assert.True(detector.SetContent(video.Record.Guid));
            detector.SceneType = SceneDetectionType.Interval;
            detector.TimeInterval = new MTime(10);
            Assert.True(detector.Analyze() && done.WaitOne(10000));
            PublicInterface.Get<IAssetDb>().CreateSubClips(video.Record.Guid);
            IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
            DbSubRecord scene = query.FindSubRecords(video.Record.Id).Select(id => (DbSubRecord)query.GetDbObject(id).Record).Single(r => r.SubIdPath[0] == 1);

            // The drop zone shows the scene's document, opened by its video and path: the video,
            // marked from the scene's start to its end.
            IDocument dropped = _documents.OpenReadOnlyDocument(scene.SuperRecordId, scene.SubIdPath);
            IBaseClip shown = dropped.GetObject(dropped.RootObjectId).As<IBaseClip>();
            Assert.Equal(new[] { 10.0, 20.0, 30.0 }, new[] { shown.ClipIn.Seconds, shown.ClipOut.Seconds, shown.As<ISource>().GetMediaEnd().Seconds });

            // The montage editor sets the input by the scene's video and path (SetInput).
            IDocument movie = NewMovie();
            ICommandSequence commands = Commands();
            OperatorId op = EngineOperator.All.Single(o => o.Category == OperatorCategory.Montage).ID;
            Guid montage = Record(new DbFxRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Montage"), op.Engine, op.Operator, op.UI, "Split screen")).Record.Guid;
            ISequenceInsertCommand insert = Command<ISequenceInsertCommand>();
            insert.SetSequence(movie.RootObjectId);
            insert.Position = MTime.Zero;
            insert.AddInsertInfo(new RecordInsertInfo(montage, MTime.Unassigned, MTime.Unassigned));
            Assert.True(commands.Execute(insert));
            ID clip = movie.GetObject(movie.RootObjectId).As<ISequence>().GetTrack(0).GetClipId(0);
            IMontageSetInputCommand setInput = Command<IMontageSetInputCommand>();
            setInput.InputId = 0;
            setInput.SetInsertInfo(new SceneInsertInfo(scene.SuperRecordId, scene.SubIdPath.Select(n => (uint)n).ToArray(), MTime.Unassigned, MTime.Unassigned));
            setInput.TargetObjectId = clip;
            Assert.True(commands.Execute(setInput));

            IBaseClip input = movie.GetObject(movie.GetObject(clip).As<IInputList>().GetInput(0)).As<IBaseClip>();
            Assert.Equal(new[] { 10.0, 20.0 }, new[] { input.ClipIn.Seconds, input.ClipOut.Seconds });
        }

        /// <summary>
        /// The save command as the movie editor runs it (ExecuteSaveProject), which then reads its
        /// success.
        /// </summary>
        private ISaveDocumentCommand Saved(IDocument movie, string path, ICommandSequence commands)
        {
            ISaveDocumentCommand save = Command<ISaveDocumentCommand>();
            save.Overwrite = File.Exists(path);
            save.DocumentId = movie.DocumentId;
            save.FilePath = path;
            save.ProjectAssetTypeId = _projectType;
            commands.Execute(save);
            return save;
        }

        [Fact]
        public void AMovieSavedIsALibraryProjectThatOpensFromThereAndASaveIntoAGoneFolderFails()
        {
            IDocument movie = NewMovie();
            ICommandSequence commands = Commands();
            WithClips(movie, commands, 0);
            Assert.False(Saved(movie, Path.Combine(_folder, "gone", "Holiday.Movie.axp"), commands).QuerySuccess());
            Assert.True(movie.Modified);

            string path = Path.Combine(_folder, "Holiday.Movie.axp");
            Assert.True(Saved(movie, path, commands).QuerySuccess());
            Assert.False(movie.Modified);
            // The library's record of the file, opened as the movie editor opens a project (OpenDocFile).
            uint id;
            Assert.True(PublicInterface.Get<IAssetDbQuery>().FindRecord(new DbFileRecordKeyPattern(path), out id));
            IDbObject project = PublicInterface.Get<IAssetDbQuery>().GetDbObject(id);
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(new List<IDbObject> { project }, null));
            IDocument reopened = _documents.GetDocument(_documents.OpenDocument(((DbFileRecord)project.Record).FullPath, true));
            Assert.Equal(1u, reopened.GetObject(reopened.RootObjectId).As<ISequence>().GetTrack(0).GetClipCount());
        }

        [Fact]
        public void TheReopenedMovieKnowsWhichTransitionWasDroppedOnItsClip()
        {
            IDocument movie = NewMovie();
            ICommandSequence commands = Commands();
            ISequence sequence = WithClips(movie, commands, 0);
            OperatorId op = EngineOperator.All.Single(o => o.Category == OperatorCategory.Transition).ID;
            IDbObject dissolve = Record(new DbFxRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName("Transition"), op.Engine, op.Operator, op.UI, "Dissolve"));
            // As the timeline drops a transition of the library near the clip's start (DoEditAction_transitionInsert).
            ISequenceInsertTransitionCommand insert = Command<ISequenceInsertTransitionCommand>();
            insert.SetSequence(sequence.ObjectId);
            insert.Position = new MTime(1);
            insert.TrackIndex = 0;
            insert.DbRecordGuid = dissolve.Record.Guid;
            insert.DefaultDuration = new MTime(2);
            Assert.True(commands.Execute(insert));

            IDocument reopened = SavedAndReopened(movie, "Holiday");
            ITrack track = reopened.GetObject(reopened.RootObjectId).As<ISequence>().GetTrack(0);
            Assert.Equal(op.Operator, Braveren.NGStudio.EditorComponents.MovieEditorComponents.SequenceHelper.GetTransitionGuid(track.GetFadeIn(0)));
        }
    }
}
