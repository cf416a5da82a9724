/*
 * Checks the media editor's behaviour in three xunit classes. MediaEditorTests exercises helpers
 * that need no engine: crop fitting, effect categories, the scenes list and the pan-and-zoom
 * player. The two document classes start an ExtenderHost in each constructor before any
 * PublicInterface lookup, then shut it down in Dispose. They run every edit through a "Media"
 * command sequence so that Wind(-1) can take the last command back. Both share the "Engine"
 * collection, so xunit does not run them in parallel with each other, and MediaEditorMovieTests
 * builds its two-picture movie through static helpers that other tests can reuse.
 */
namespace NGStudio.Tests
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using Braveren.AppFramework;
    using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
    using Braveren.NGStudio.EditorComponents.Util;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.AssetWatcherService;
    using Braveren.TaltaNia.Commands;
    using Braveren.TaltaNia.Commands.Sequence;
    using EngineStandIn;
    using MediaEditor;
    using Xunit;

    /// <summary>
    /// The media editor (part 003) and the parts of the clip editor components it adds (039): the
    /// crop aspect, the effect library's categories and the scenes list. (The sub-editor models and
    /// the photo operators name WPF's bitmap types, which Mono cannot load.)
    /// </summary>
    public class MediaEditorTests
    {
        public MediaEditorTests()
        {
            // xunit constructs a fresh instance for every test, so this registration runs before
            // each test's MTime values are made.
            MTimeFactory.Register();
        }

        [Fact]
        public void TheCropKeepsItsAspectAboutItsCenterInsideThePhoto()
        {
            // Worked case for the first assertion: the square spans y 25..225 with its center at
            // 125, and 4:3 at width 200 needs height 150, so the top becomes 125 - 75 = 50. In the
            // second assertion the rectangle spans x 300..500 and y -10..390, and clipping it to
            // 400x300 leaves x 300..400 and y 0..300.
            Size photo = new Size(400, 300);
            // 4:3 in a 200x200 square: the height shrinks about the center.
            Assert.Equal(new Rect(100, 50, 200, 150), GeometricProcessingHelper.FitToAspect(new Rect(100, 25, 200, 200), photo, GeometricProcessingHelper.GetAspectRatio(3, photo)));
            // Free: only what lies outside the photo is cut off.
            Assert.Equal(new Rect(300, 0, 100, 300), GeometricProcessingHelper.FitToAspect(new Rect(300, -10, 200, 400), photo, GeometricProcessingHelper.GetAspectRatio(ImageCrop.AspectFree, photo)));
            // Original: the photo's own ratio; an unknown aspect is free.
            Assert.Equal(400.0 / 300.0, GeometricProcessingHelper.GetAspectRatio(ImageCrop.AspectOriginal, photo));
            Assert.Equal(0, GeometricProcessingHelper.GetAspectRatio(42, photo));
        }

        [Fact]
        public void ChoosingACategorySelectsItAndChoosingItAgainClearsIt()
        {
            // Each inner list describes one category, name first. As the path assertion expects, a
            // third entry gives the category's path, and without one the name serves as the path.
            ArrayList list = new ArrayList { new ArrayList { "Blur", "Soft focus" }, new ArrayList { "Color", "Colour effects", "Looks/Color" } };
            // The asset type 7 passed here is carried onto the selected subcategory, which the
            // AssetType assertion checks.
            FxCategoriesCollection categories = FxCategoriesCollection.GetCategories(DbEffectTypeFlags.Video, 7, null, list, null);

            Assert.Equal(new[] { "Blur", "Looks/Color" }, new[] { categories[0].Path, categories[1].Path });
            // Toggling looks the subcategory up by name; a second toggle of the same name clears
            // the selection instead of reselecting it.
            categories.ToggleSubCategory("Color");
            Assert.Equal(7u, categories.SelectedSubCategory.AssetType);
            Assert.Equal("Color", categories.SelectedSubCategory.Name);
            categories.ToggleSubCategory("Color");
            Assert.Null(categories.SelectedSubCategory);
            // With nothing selected, a name that no category has leaves the selection null rather
            // than throwing.
            categories.ToggleSubCategory("Unknown");
            Assert.Null(categories.SelectedSubCategory);
        }

        [Fact]
        public void ScenesEndWhereTheNextStartsAndFollowTheSceneList()
        {
            // EndPos closes the last scene. SeekOffset is taken off positions in ConvertPosition,
            // so 5 s maps to 5 - 2 = 3 s.
            ScenesList scenes = new ScenesList { EndPos = new MTime(10.0), SeekOffset = new MTime(2.0) };
            List<SceneBoundary> boundaries = new List<SceneBoundary>
            {
                new SceneBoundary { SceneStart = new MTime(0.0) },
                new SceneBoundary { SceneStart = new MTime(4.0) },
                new SceneBoundary { SceneStart = new MTime(7.5) },
            };
            // Each scene ends where the next boundary starts and the last one ends at EndPos,
            // giving 0–4, 4–7.5 and 7.5–10.
            scenes.UpdateScenes(boundaries);
            Assert.Equal(new[] { 4.0, 7.5, 10.0 }, new[] { scenes[0].EndTime, scenes[1].EndTime, scenes[2].EndTime });

            // Selection is kept by index on the list and reflected in each scene's IsSceneSelected
            // flag.
            scenes.SelectedScene = 1;
            Assert.True(scenes[1].IsSceneSelected);
            int hidden = -1;
            scenes.NewIsHidden += (sender, e) => hidden = e.iSceneIdx;
            // Hiding a single scene raises the list's NewIsHidden event with that scene's index,
            // here 2.
            scenes[2].SetNewIsHidden(true);
            Assert.Equal(2, hidden);

            boundaries.RemoveAt(2);
            // Rebuilding from the shortened boundaries drops the third scene, so the second now
            // runs on to EndPos at 10 s instead of ending at 7.5 s.
            scenes.UpdateScenes(boundaries);
            Assert.Equal(2, scenes.Count);
            Assert.Equal(10.0, scenes[1].EndTime);
            Assert.Equal(new MTime(3.0), scenes.ConvertPosition(new MTime(5.0), false));
        }

        /// <summary>
        /// The pan-and-zoom preview's player over a clip of 10 s, at its start.
        /// </summary>
        private static IPlayer PanAndZoomPlayer()
        {
            // The player is created by reflection from the assembly holding
            // FxCategoriesCollection. The true flag of GetType throws if the type is absent, and
            // nonPublic accepts a non-public parameterless constructor.
            IPlayer player = (IPlayer)Activator.CreateInstance(typeof(FxCategoriesCollection).Assembly.GetType("MediaEditor.PanAndZoomPlayer", true), true);
            // Both player tests depend on this 0–10 s range and on starting at 0.
            player.Start = new MTime(0.0);
            player.End = new MTime(10.0);
            player.Position = new MTime(0.0);
            return player;
        }

        [Fact]
        public void ThePanAndZoomPlayerGoesOnPlayingWhenTheShuttleMovedDuringPlayComesToRest()
        {
            IPlayer player = PanAndZoomPlayer();
            // The plain Play starts forward playback from the current position.
            Assert.True(player.Play());
            // The jog shuttle turned to half speed and let go: speed 0.
            Assert.True(player.Play(player.Position, player.End, 0.5, false));
            // A zero-speed request toward Start, as sent when the shuttle comes to rest, must
            // neither stop nor reverse the player, so it stays in PlayFwd.
            Assert.True(player.Play(player.Position, player.Start, 0d, false));
            Assert.Equal(PlayerStates.PlayFwd, player.State);
            // Pausing ends playback so the player does not keep running after the test.
            player.Pause();
        }

        [Fact]
        public void ThePanAndZoomPlayerPlaysFromTheRequestedTime()
        {
            IPlayer player = PanAndZoomPlayer();
            // Playing at speed 1 from 4 s to End and pausing at once leaves the position at 4 s,
            // showing that Play seeks to the requested start first.
            Assert.True(player.Play(new MTime(4.0), player.End, 1d, false));
            player.Pause();
            Assert.Equal(new MTime(4.0), player.Position);
        }
    }

    /// <summary>
    /// The media editor's corrections and markers (part 039's handlers) on a library item's
    /// document of the engine stand-in.
    /// </summary>
    [Collection("Engine")]
    public class MediaEditorDocumentTests : IDisposable
    {
        /// <summary>
        /// A host is made per test instance, so each test gets services that no earlier test has
        /// touched.
        /// </summary>
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly IDocumentManager _documents;
        private readonly ICommandSequence _commands;

        public MediaEditorDocumentTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
            _documents = PublicInterface.Get<IDocumentManager>();
            // Every edit in these tests goes through this sequence, so each Wind(-1) takes back
            // exactly one executed command.
            _commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Media", true, null);
        }

        public void Dispose()
        {
            // Shutting the host down lets the next test in the collection start a fresh one.
            TestSetup.ShutDown(_host);
        }

        /// <summary>
        /// The source of a new document of a library item of the type.
        /// </summary>
        private ISource Open(string type, string file, out DbRecord record)
        {
            // The record gets a 10 s duration and must be added to the asset database before a
            // document can be opened by its Guid.
            record = new DbFileRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName(type), file) { Duration = new MTime(10) };
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(record));
            IDocument document = _documents.GetDocument(_documents.OpenDocument(record.Guid, false));
            // The library item's document has its source as the root object.
            return document.GetObject(document.RootObjectId).As<ISource>();
        }

        [Fact]
        public void APhotosCropAndTurnAreSavedInItsGeometryCorrectionAndUndoTakesThemOff()
        {
            DbRecord photo;
            ISource source = Open("Picture", "/photos/beach.jpg", out photo);
            OperatorId geometry = new OperatorId(new Guid("6c1d2f4e-8a3b-4d57-9e21-3f0b5a7c9d11"), new Guid("3d5f7a9c-2e4b-4c6d-8f1a-5b7d9e1f3a52"), Guid.Empty);    // ImageOperator.Image2dID

            // A geometric tool adds the correction (ClipEditorImgModel.SetCurrentUserOperations);
            // applying it writes the turn and the crop into the engine's geometry settings
            // (ApplyCommandExecute, GeometricProcessingHelper.GetCombinedGeoEffect).
            Assert.True(EffectCollectionHandler.AddEffect(source, geometry, 0, 0, EffectUsage.Correction, _commands, false));
            // These are the operator's settings for instance 0; filling them and handing them back
            // is what stores the geometry.
            IOperatorProperty settings = PublicInterface.Get<IOperatorManager>().GetOperatorProperties(geometry, 0);
            CombinedGeometry written = CombinedGeometry.None;
            written.Rotation = 90;
            written.Straighten = -2.5;
            written.Aspect = 3;
            // The crop is set against the turned size of the 400x300 photo, because the 90 degree
            // rotation is applied first.
            written.SetCropRect(new Rect(30, 40, 150, 200), written.GetTurnedSize(new Size(400, 300)));
            written.Write(settings);
            // Setting the property is a second command after AddEffect, which is why two undo
            // steps are needed below.
            Assert.True(EffectCollectionHandler.SetEffectProperty(source, settings, EffectUsage.Correction, SourceCategories.Video, _commands));
            Guid variation;
            // Saving as a new variation and reopening it proves the values were stored in the
            // document, not only held in memory.
            Assert.True(_documents.SaveNewVariation(source.DocumentInstanceId, photo.Guid, out variation));

            IDocument saved = _documents.GetDocument(_documents.OpenDocument(variation, false));
            IEffectCollection corrections = EffectCollectionHandler.GetCollection(saved.GetObject(saved.RootObjectId).As<ISource>(), EffectUsage.Correction);
            CombinedGeometry read = CombinedGeometry.Read(Assert.Single(corrections).GetProperty(SourceCategories.Video));
            Assert.Equal(new object[] { 90, -2.5, 3 }, new object[] { read.Rotation, read.Straighten, read.Aspect });
            // Reading the crop against the same unturned size returns the original rectangle, so
            // SetCropRect and GetCropRect undo each other's turn.
            Assert.Equal(new Rect(30, 40, 150, 200), read.GetCropRect(new Size(400, 300)));

            // The first undo takes back only the property write, so the correction remains but its
            // crop is empty again.
            Assert.True(_commands.Wind(-1));
            Assert.Equal(Rect.Empty, CombinedGeometry.Read(EffectCollectionHandler.GetCollection(source, EffectUsage.Correction)[0].GetProperty(SourceCategories.Video)).GetCropRect(new Size(400, 300)));
            // The second undo removes the correction itself, so no correction position is found.
            Assert.True(_commands.Wind(-1));
            Assert.Equal(-1, EffectCollectionHandler.FindCorrectionPos(source, geometry, SourceCategories.Video));
        }

        [Fact]
        public void AVideosMarkersAreListedInTimeOrderWithTheirTitleAndColour()
        {
            DbRecord video;
            ISource source = Open("Video", "/videos/trip.mp4", out video);
            MarkerList markers = new MarkerList();

            // Markers are added out of time order (6 s, then 1 s), and UpdateList lists them by
            // time. The ampersand in the title comes back unchanged.
            Assert.True(MarkersCommandsHandler.AddMarker(_commands, source, "Sunset & sea", new MTime(6), MTime.Zero, 2));
            Assert.True(MarkersCommandsHandler.AddMarker(_commands, source, "Start", new MTime(1), MTime.Zero, 0));
            MarkersCommandsHandler.UpdateList(source, markers);
            Assert.Equal("Start", markers[0].Title);
            Assert.Equal("Sunset & sea", markers[1].Title);
            Assert.Equal(2, markers[1].MarkerColor);

            // Moving the marker to 0.5 s puts it before Start in time order. The delete at index 1
            // therefore removes Start, and Dusk is the marker left.
            Assert.True(MarkersCommandsHandler.ModifyMarker(_commands, source, markers[1], "Dusk", new MTime(0.5), MTime.Zero, "late", 4, true));
            Assert.True(MarkersCommandsHandler.DeleteMarker(_commands, source, 1));
            MarkersCommandsHandler.UpdateList(source, markers);
            Assert.Equal("Dusk", markers[0].Title);
            Assert.Equal("late", markers[0].Comment);
            // Only one marker remains, so the list's indexer throws for index 1.
            Assert.Throws<ArgumentOutOfRangeException>(() => markers[1]);
        }
    }

    /// <summary>
    /// The media editor on the pictures of a movie of the engine stand-in: effect compositions
    /// (023 EffectCompositionModel, 039 EffectsOperationsHandler).
    /// </summary>
    [Collection("Engine")]
    public class MediaEditorMovieTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly ICommandSequence _commands;
        private readonly ISequence _sequence;

        public MediaEditorMovieTests()
        {
            // The asset watcher is started as well, since the composition test imports a file into
            // the library.
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine, TestSetup.AssetWatcher));
            _commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Media", true, null);
            // A new two-picture movie is built for each test, so effects added in one test never
            // reach another.
            _sequence = Movie(_commands, Item("Picture", "/photos/beach.jpg"), Item("Picture", "/photos/dune.jpg"));
        }

        public void Dispose()
        {
            TestSetup.ShutDown(_host);
        }

        /// <summary>
        /// A library item of the file, 5 s long.
        /// </summary>
        internal static DbRecord Item(string type, string file)
        {
            return new DbFileRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName(type), file) { Duration = new MTime(5) };
        }

        /// <summary>
        /// A new movie with the records (added to the library) one after the other, as the timeline
        /// inserts library records.
        /// </summary>
        internal static ISequence Movie(ICommandSequence commands, params DbRecord[] records)
        {
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            IDocument movie = documents.GetDocument(documents.NewSequenceDocument(1, new VideoFormat(), new AudioFormat(), "Holiday"));
            ISequence sequence = movie.GetObject(movie.RootObjectId).As<ISequence>();
            ISequenceInsertCommand insert = PublicInterface.Get<ICommandRegistry>().CreateCommand<ISequenceInsertCommand>();
            foreach (DbRecord record in records)
            {
                Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(record));
                // Unassigned in and out points leave each clip's range to the insert command.
                insert.AddInsertInfo(new RecordInsertInfo(record.Guid, MTime.Unassigned, MTime.Unassigned));
            }
            ((ISequenceEditCommand)insert).SetSequence(sequence.ObjectId);
            insert.Position = MTime.Zero;
            insert.TrackIndex = 0;
            // All records go in with one insert command at position 0 on track 0, so one undo step
            // would remove the whole movie content.
            Assert.True(commands.Execute(insert));
            return sequence;
        }

        /// <summary>
        /// The effects of the movie's clip, as the media editor handles them.
        /// </summary>
        internal static EffectsOperationsHandler Effects(ISequence sequence, ICommandSequence commands, uint clip)
        {
            IBaseClip edited = sequence.GetTrack(0).GetClip(clip);
            // Each call builds a new handler over the clip's current state, so reading Effects
            // after an undo shows the undone result.
            return new EffectsOperationsHandler { _ParentSequence = sequence, _ParentTrack = sequence.GetTrack(0), _iClip = edited, _Source = edited.As<ISource>(), _CommandSequence = commands };
        }

        private EffectsOperationsHandler Effects(uint clip)
        {
            return Effects(_sequence, _commands, clip);
        }

        [Fact]
        public void ACompositionOfTheLibraryIsNamedByItsEffectsAndAddedToAnotherClip()
        {
            OperatorId blur = EngineOperator.Filter.ID;
            Assert.True(Effects(0).Add_Effect(blur, 0, true));

            // A composition of the library: a collection document of the clip's effects, in its file
            // (the composition editor's Save builds its choice in WPF's value bag, so it has no
            // test here).
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            // The composition document is built from clip 0's effects list after the blur was
            // added.
            uint composition = documents.NewFXCollectionDocument(Effects(0).Effects.ToList());
            string file = Path.Combine(TestSetup.NewFolder("Compositions"), "Soft" + EffectCompositionModel.EffectCompositionFileType);
            Assert.True(documents.SaveDocument(composition, file, false, true, false));
            documents.CloseDocument(composition);
            DbFileRecord record = null;
            // Importing the saved file gives the composition a library record whose Guid is used
            // to add it elsewhere.
            Assert.True(PublicInterface.Get<IAssetDbImport>().ImportFile(file, true, new ImportInfo { DisplayName = "Soft" }, ref record));
            Assert.Equal(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName(EffectCompositionModel.AssetTypeString), record.AssetType);
            // The effect names are derived from the library record alone, here the single blur
            // filter.
            Assert.Equal(new List<string> { EngineOperator.Filter.name }, EffectCompositionModel.EffectNamesFromDBItem(record.Guid));

            // Added from the library to the other picture (MediaEditorSubEditorModel.AddEffectList).
            Assert.True(Effects(1).Add_EffectList(record.Guid, true));
            Assert.Equal(blur, Assert.Single(Effects(1).Effects).GetProperty(SourceCategories.Video).ID);
            // The whole list was added as one command, so a single undo empties clip 1's effects
            // again.
            Assert.True(_commands.Wind(-1));
            Assert.Empty(Effects(1).Effects);
        }

        /// <summary>
        /// A drag in the source effects' stack (MediaEditorSubEditorModel.MoveFxStackEffect) moves
        /// the clip's source effects and leaves its track effects as they are.
        /// </summary>
        [Fact]
        public void AMoveInTheSourceEffectsReordersThemAndNotTheTrackEffects()
        {
            OperatorId blur = EngineOperator.Filter.ID;
            OperatorId outline = EngineOperator.TitleLook.ID;
            EffectsOperationsHandler effects = Effects(0);
            // Source effects and track effects are kept in separate stacks, each here holding blur
            // followed by outline.
            Assert.True(effects.Add_SourceEffect(blur, 0, true));
            Assert.True(effects.Add_SourceEffect(outline, 0, true));
            Assert.True(effects.Add_Effect(blur, 0, true));
            Assert.True(effects.Add_Effect(outline, 0, true));

            // Moving blur onto outline's place swaps the two source effects, while the track stack
            // keeps its blur, outline order.
            Assert.True(effects.Move_SourceEffect(blur, 0, SourceCategories.Video, outline, 0, SourceCategories.Video));
            Assert.Equal(new[] { outline, blur }, effects.SourceEffects.Select(e => e.GetProperty(SourceCategories.Video).ID));
            Assert.Equal(new[] { blur, outline }, effects.Effects.Select(e => e.GetProperty(SourceCategories.Video).ID));
        }
    }
}
