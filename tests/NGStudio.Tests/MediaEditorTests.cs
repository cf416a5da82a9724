namespace NGStudio.Tests
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Windows;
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
}
