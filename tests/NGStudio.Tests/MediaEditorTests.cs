namespace NGStudio.Tests
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Windows;
    using Braveren.AppFramework;
    using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using EngineStandIn;
    using MediaEditor;
    using Xunit;

    /// <summary>
    /// The media editor (part 003) and the parts of the clip editor components it adds (039): the
    /// photo's 2D geometry (turn, straighten, crop) kept in one engine effect, the crop aspect,
    /// the effect library's categories, the effect stack's positions and the scenes list. (The
    /// sub-editor models and the photo operators name WPF's bitmap types, which Mono cannot load.)
    /// </summary>
    public class MediaEditorTests
    {
        public MediaEditorTests()
        {
            MTimeFactory.Register();
        }

        [Fact]
        public void TheGeometryEffectGivesBackTheCropOfTheTurnedPhoto()
        {
            // A 400x300 photo turned a quarter is 300x400; the kept part is given in its pixels.
            CombinedGeometry written = CombinedGeometry.None;
            written.Rotation = 90;
            written.Straighten = -2.5;
            written.Aspect = 3;
            written.SetCropRect(new Rect(30, 40, 150, 200), written.GetTurnedSize(new Size(400, 300)));
            OperatorPropertyDouble property = new OperatorPropertyDouble(7);
            written.Write(property);

            CombinedGeometry read = CombinedGeometry.Read(property);
            Assert.Equal(90, read.Rotation);
            Assert.Equal(-2.5, read.Straighten);
            Assert.Equal(3, read.Aspect);
            Assert.Equal(new Rect(30, 40, 150, 200), read.GetCropRect(new Size(400, 300)));
        }

        [Fact]
        public void TheCropKeepsItsAspectAboutItsCenterInsideThePhoto()
        {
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
            ArrayList list = new ArrayList { new ArrayList { "Blur", "Soft focus" }, new ArrayList { "Color", "Colour effects", "Looks/Color" } };
            FxCategoriesCollection categories = FxCategoriesCollection.GetCategories(DbEffectTypeFlags.Video, 7, null, list, null);

            Assert.Equal(new[] { "Blur", "Looks/Color" }, new[] { categories[0].Path, categories[1].Path });
            categories.ToggleSubCategory("Color");
            Assert.Equal(7u, categories.SelectedSubCategory.AssetType);
            Assert.Equal("Color", categories.SelectedSubCategory.Name);
            categories.ToggleSubCategory("Color");
            Assert.Null(categories.SelectedSubCategory);
            categories.ToggleSubCategory("Unknown");
            Assert.Null(categories.SelectedSubCategory);
        }

        [Fact]
        public void AStackItemIsFoundAsTheNthEffectOfItsOperatorAndList()
        {
            OperatorId blur = new OperatorId(Guid.NewGuid(), Guid.Empty, Guid.Empty), glow = new OperatorId(Guid.NewGuid(), Guid.Empty, Guid.Empty);
            FxStackEffectsCollection stack = new FxStackEffectsCollection();
            Func<OperatorId, EffectUsage, FxStackEffectItem> item = (id, usage) =>
                new FxStackEffectItem(stack, null, null, null, null, new ObjectIdDouble(), null, id, usage, SourceCategories.Video, "fx", true, true, true, true, null);
            ID second = new ObjectIdDouble();
            stack.Add(item(blur, EffectUsage.Effect));
            stack.Add(item(glow, EffectUsage.Effect));
            stack.Add(item(blur, EffectUsage.Correction));
            stack.Add(new FxStackEffectItem(stack, null, null, null, null, second, null, blur, EffectUsage.Effect, SourceCategories.Video, "fx", true, true, true, true, null));

            OperatorId id;
            int pos;
            EffectUsage usage;
            SourceCategories category;
            Assert.True(stack.GetEffectIDIdx(3, out id, out pos, out usage, out category));
            Assert.Equal(blur, id);
            Assert.Equal(1, pos);
            Assert.Equal(EffectUsage.Effect, usage);
            Assert.Equal(3, stack.GetEffectIndex(second));
            Assert.False(stack.GetEffectIDIdx(4, out id, out pos, out usage, out category));
            Assert.False(stack.GetEffectIDIdx(item(glow, EffectUsage.Effect), out id, out pos, out usage, out category));
        }

        [Fact]
        public void ScenesEndWhereTheNextStartsAndFollowTheSceneList()
        {
            ScenesList scenes = new ScenesList { EndPos = new MTime(10.0), SeekOffset = new MTime(2.0) };
            List<SceneBoundary> boundaries = new List<SceneBoundary>
            {
                new SceneBoundary { SceneStart = new MTime(0.0) },
                new SceneBoundary { SceneStart = new MTime(4.0) },
                new SceneBoundary { SceneStart = new MTime(7.5) },
            };
            scenes.UpdateScenes(boundaries);
            Assert.Equal(new[] { 4.0, 7.5, 10.0 }, new[] { scenes[0].EndTime, scenes[1].EndTime, scenes[2].EndTime });

            scenes.SelectedScene = 1;
            Assert.True(scenes[1].IsSceneSelected);
            int hidden = -1;
            scenes.NewIsHidden += (sender, e) => hidden = e.iSceneIdx;
            scenes[2].SetNewIsHidden(true);
            Assert.Equal(2, hidden);

            boundaries.RemoveAt(2);
            scenes.UpdateScenes(boundaries);
            Assert.Equal(2, scenes.Count);
            Assert.Equal(10.0, scenes[1].EndTime);
            Assert.Equal(new MTime(3.0), scenes.ConvertPosition(new MTime(5.0), false));
        }
    }

    /// <summary>
    /// The media editor's corrections and markers (part 039's handlers) on a library item's
    /// document of the engine stand-in.
    /// </summary>
    [Collection("Engine")]
    public class MediaEditorDocumentTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly IDocumentManager _documents;
        private readonly ICommandSequence _commands;

        public MediaEditorDocumentTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
            _documents = PublicInterface.Get<IDocumentManager>();
            // DbSubRecord keeps the query service of the first engine the process started.
            typeof(DbSubRecord).GetField("_assetDbQuery", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, PublicInterface.Get<IAssetDbQuery>());
            _commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Media", true, null);
        }

        public void Dispose()
        {
            _host.ShutDown();
        }

        /// <summary>
        /// The source of a new document of a library item of the type.
        /// </summary>
        private ISource Open(string type, string file, out DbRecord record)
        {
            record = new DbFileRecord(PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName(type), file) { Duration = new MTime(10) };
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(record));
            IDocument document = _documents.GetDocument(_documents.OpenDocument(record.Guid, false));
            return document.GetObject(document.RootObjectId).As<ISource>();
        }

        [Fact]
        public void APhotosCorrectionIsSavedWithItsVariationAndUndoTakesItOff()
        {
            DbRecord photo;
            ISource source = Open("Picture", "/photos/beach.jpg", out photo);
            OperatorId geometry = new OperatorId(Guid.NewGuid(), Guid.NewGuid(), Guid.Empty);

            Assert.True(EffectCollectionHandler.AddEffect(source, geometry, 0, 0, EffectUsage.Correction, _commands, false));
            Assert.Equal(0, EffectCollectionHandler.FindCorrectionPos(source, geometry, SourceCategories.Video));
            Assert.True(EffectCollectionHandler.SetEffectActive(source, 0, false, EffectUsage.Correction, _commands));
            Guid variation;
            Assert.True(_documents.SaveNewVariation(source.DocumentInstanceId, photo.Guid, out variation));

            IDocument saved = _documents.GetDocument(_documents.OpenDocument(variation, false));
            IEffectCollection corrections = EffectCollectionHandler.GetCollection(saved.GetObject(saved.RootObjectId).As<ISource>(), EffectUsage.Correction);
            Assert.Equal(geometry, Assert.Single(corrections).GetProperty(SourceCategories.Video).ID);
            Assert.False(corrections.IsActive(0));

            Assert.True(_commands.Wind(-2));
            Assert.Equal(-1, EffectCollectionHandler.FindCorrectionPos(source, geometry, SourceCategories.Video));
            Assert.False(EffectCollectionHandler.RemoveEffect(source, 0, EffectUsage.Correction, _commands));
        }

        [Fact]
        public void AVideosMarkersAreListedInTimeOrderWithTheirTitleAndColour()
        {
            DbRecord video;
            ISource source = Open("Video", "/videos/trip.mp4", out video);
            MarkerList markers = new MarkerList();

            Assert.True(MarkersCommandsHandler.AddMarker(_commands, source, "Sunset & sea", new MTime(6), MTime.Zero, 2));
            Assert.True(MarkersCommandsHandler.AddMarker(_commands, source, "Start", new MTime(1), MTime.Zero, 0));
            MarkersCommandsHandler.UpdateList(source, markers);
            Assert.Equal("Start", markers[0].Title);
            Assert.Equal("Sunset & sea", markers[1].Title);
            Assert.Equal(2, markers[1].MarkerColor);

            Assert.True(MarkersCommandsHandler.ModifyMarker(_commands, source, markers[1], "Dusk", new MTime(0.5), MTime.Zero, "late", 4, true));
            Assert.True(MarkersCommandsHandler.DeleteMarker(_commands, source, 1));
            MarkersCommandsHandler.UpdateList(source, markers);
            Assert.Equal("Dusk", markers[0].Title);
            Assert.Equal("late", markers[0].Comment);
            Assert.Throws<ArgumentOutOfRangeException>(() => markers[1]);
        }
    }
}
