/*
 * Tests the model tree of the MVC base, the view lookup of ModelViewManager and the value-property
 * bags, all without a window. BuildTree gives the tree tests a root with a panel and a nested
 * editor that holds its own panel; each test builds a fresh tree and watches it through the
 * models' events. RankingFactory instances go into ModelViewManager through static calls and
 * record which models they were asked to view. BuildMetaDataBag builds the nested bags that are
 * written out with XMLValueTree and read back with XMLMerge.
 */
namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Xunit;

    /// <summary>
    /// The model side of the MVC base (Model, ModelViewManager) and the value-property bags; none
    /// of it needs a window.
    /// </summary>
    public class MvcTests
    {
        private class EditorModel : Model { }

        private class PanelModel : Model { }

        /// <summary>
        /// A nested model that refuses to shut down, as an editor with unsaved changes does.
        /// </summary>
        private class StubbornModel : Model
        {
            /// <summary>
            /// Returning false is the refusal that stops the parent's Shutdown in
            /// ShutdownStopsWhenANestedModelRefuses.
            /// </summary>
            public override bool Shutdown()
            {
                return false;
            }
        }

        /// <summary>
        /// Insertion order matters: panel is added before sub, so panel is index 0 among the
        /// PanelModel matches of FindModel, and subPanel sits one level deeper, under sub.
        /// </summary>
        private static (EditorModel root, PanelModel panel, EditorModel sub, PanelModel subPanel) BuildTree()
        {
            var root = new EditorModel();
            var panel = new PanelModel();
            var sub = new EditorModel();
            var subPanel = new PanelModel();
            root.AddNestedModel(panel);
            root.AddNestedModel(sub);
            sub.AddNestedModel(subPanel);
            return (root, panel, sub, subPanel);
        }

        [Fact]
        public void NestedModelsFormATreeThatInitializeAndFindWalk()
        {
            var (root, panel, sub, subPanel) = BuildTree();
            var added = new List<IModel>();
            // Subscribed after BuildTree has run, so only the late model is recorded.
            root.NestedModelAdded += added.Add;
            var late = new PanelModel();
            root.AddNestedModel(late);

            // Initializing the root reaches subPanel two levels down, as its IsInitialized shows.
            root.Initialize(new MVCInfo());

            Assert.Equal(new IModel[] { late }, added);
            Assert.Same(sub, subPanel.ParentModel);
            Assert.True(subPanel.IsInitialized);
            Assert.Same(root, subPanel.FindRootModel());
            // The first FindParentModel from subPanel stops at sub; calling it again from sub
            // climbs to root.
            Assert.Same(root, subPanel.FindParentModel(typeof(EditorModel)).FindParentModel(typeof(EditorModel)));
            Assert.Same(panel, root.FindModel(typeof(PanelModel), true));
            // late was added after sub, yet index 1 is late and index 2 is subPanel: all of the
            // root's direct children are matched before any grandchild.
            Assert.Same(late, root.FindModel(typeof(PanelModel), true, 1));
            Assert.Same(subPanel, root.FindModel(typeof(PanelModel), true, 2));
        }

        [Fact]
        public void FindRulesRecurseLimitsTheSearchAndMissesGiveNull()
        {
            var (root, panel, sub, subPanel) = BuildTree();

            // Without recursion only root's own children count, and panel is its only PanelModel,
            // so index 1 misses.
            Assert.Null(root.FindModel(typeof(PanelModel), false, 1));
            Assert.Null(root.FindModel(typeof(StubbornModel), true));
            var deep = new PanelModel();
            subPanel.AddNestedModel(deep);
            // deep's parent is subPanel, a PanelModel, so with the climb turned off the search
            // stops there and gives null; the default climbs on to sub.
            Assert.Null(deep.FindParentModel(typeof(EditorModel), false));
            Assert.Same(sub, deep.FindParentModel(typeof(EditorModel)));
            // The root has no parent, so even the base type Model matches nothing.
            Assert.Null(root.FindParentModel(typeof(Model)));
            Assert.Same(root, root.FindRootModel());
        }

        [Fact]
        public void ShutdownTakesNestedModelsDownLastFirstAndLeavesTheParent()
        {
            var (root, panel, sub, subPanel) = BuildTree();
            var order = new List<object>();
            foreach (var model in new Model[] { root, panel, sub, subPanel })
            {
                // Each handler records its sender, so order shows the sequence in which the models
                // shut down.
                model.ShuttingDown += (sender, e) => order.Add(sender);
            }
            var removed = new List<IModel>();
            root.NestedModelRemoved += removed.Add;

            // Shutting down sub takes subPanel first, then detaches sub from root, clearing its
            // ParentModel.
            Assert.True(sub.Shutdown());
            Assert.Equal(new object[] { subPanel, sub }, order);
            Assert.Equal(new IModel[] { sub }, removed);
            Assert.Null(sub.ParentModel);

            // sub is no longer root's child, so it is not shut down again; panel goes before root.
            Assert.True(root.Shutdown());
            Assert.Equal(new object[] { subPanel, sub, panel, root }, order);
            Assert.False(root.HasNestedModels);
        }

        [Fact]
        public void ShutdownStopsWhenANestedModelRefuses()
        {
            var root = new EditorModel();
            var panel = new PanelModel();
            var stubborn = new StubbornModel();
            // stubborn is added first and panel second; going last first, panel is shut down and
            // detached before stubborn refuses, and root then stops without raising ShuttingDown.
            root.AddNestedModel(stubborn);
            root.AddNestedModel(panel);
            bool rootShutDown = false;
            root.ShuttingDown += (sender, e) => rootShutDown = true;

            Assert.False(root.Shutdown());
            Assert.False(rootShutDown);
            Assert.Equal(new IModel[] { stubborn }, root.NestedModels);
            Assert.Null(panel.ParentModel);
        }

        [Fact]
        public void AddingAModelTwiceOrRemovingAStrangerChangesNothing()
        {
            var root = new EditorModel();
            var panel = new PanelModel();
            var removed = new List<IModel>();
            root.NestedModelRemoved += removed.Add;

            root.AddNestedModel(panel);
            // The second add of the same model is ignored, and removing a model that was never
            // added raises no NestedModelRemoved.
            root.AddNestedModel(panel);
            root.RemoveNestedModel(new PanelModel());

            Assert.Single(root.NestedModels);
            Assert.Empty(removed);
        }

        /// <summary>
        /// Ranks a model by its type and records which models it was asked to view.
        /// </summary>
        private class RankingFactory : IViewFactory
        {
            private readonly Type _modelType;
            private readonly MvRanking _ranking;
            /// <summary>
            /// Create returns null, so this list is the only way the tests see which factory
            /// GetView chose.
            /// </summary>
            public readonly List<IModel> Created = new List<IModel>();

            public RankingFactory(Type modelType, MvRanking ranking)
            {
                _modelType = modelType;
                _ranking = ranking;
            }

            public IView Create(IModel model, MvViewHint hint)
            {
                Created.Add(model);
                return null;
            }

            public MvRanking GetRanking(IModel model, MvViewHint hint)
            {
                // Models of any other type get MisMatch.
                return _modelType.IsInstanceOfType(model) ? _ranking : MvRanking.MisMatch;
            }
        }

        private class RankedModel : Model { }

        private class UnviewedModel : Model { }

        [Fact]
        public void GetViewLetsTheBestRankedFactoryCreateTheView()
        {
            var good = new RankingFactory(typeof(RankedModel), MvRanking.GoodMatch);
            var perfect = new RankingFactory(typeof(RankedModel), MvRanking.PerfectMatch);
            // tie has the same ranking as perfect but is registered after it; the test expects the
            // first registered of equal rankings to win.
            var tie = new RankingFactory(typeof(RankedModel), MvRanking.PerfectMatch);
            ModelViewManager.RegisterView(good);
            ModelViewManager.RegisterView(perfect);
            ModelViewManager.RegisterView(tie);
            var model = new RankedModel();

            ModelViewManager.GetView(model, new MvViewHint(MvExpertLevel.Normal, "Inlay"));

            Assert.Equal(new IModel[] { model }, perfect.Created);
            Assert.Empty(good.Created);
            Assert.Empty(tie.Created);
        }

        [Fact]
        public void GetViewGivesNullWithoutAModelOrAMatchingFactory()
        {
            // PartialMatch only for RankedModel, so an UnviewedModel gets MisMatch and no view.
            var factory = new RankingFactory(typeof(RankedModel), MvRanking.PartialMatch);
            ModelViewManager.RegisterView(factory);

            // A null model gives null before any factory is asked, since Created stays empty.
            Assert.Null(ModelViewManager.GetView(null, default(MvViewHint)));
            Assert.Null(ModelViewManager.GetView(new UnviewedModel()));
            Assert.Empty(factory.Created);
        }

        /// <summary>
        /// A MetaData bag holding one TimelineModel bag with a double, a bool and a string; the
        /// arguments set their values.
        /// </summary>
        private static ValuePropertyBag BuildMetaDataBag(double scrubberTime, bool magnetic, string exportSettings)
        {
            var timeline = new ValuePropertyBag("TimelineModel");
            timeline.AddProperty(new ValuePropertyDouble("ScrubberTime", "", 0, double.MaxValue, 0, 0.01) { Value = scrubberTime });
            timeline.AddProperty(new ValuePropertyBool("IsMagneticToolMode", "") { Value = magnetic });
            timeline.AddProperty(new ValuePropertyString("ExportSettings", "Export Settings", "Hint", "") { Value = exportSettings });
            var metaData = new ValuePropertyBag("MetaData");
            metaData.Add(timeline);
            return metaData;
        }

        [Fact]
        public void BagValuesAreSavedAsXmlAndMergedBackThroughNestedBags()
        {
            // The value has many digits and the string holds XML special characters, to check that
            // both survive the round trip exactly.
            string xml = BuildMetaDataBag(12.345678901, true, "a<b & \"c\"").XMLValueTree;

            // Built with other values, so the assertions can pass only if the merge wrote them.
            var restored = BuildMetaDataBag(0, false, "");
            restored.XMLMerge(xml);

            Assert.Equal(12.345678901, restored.GetProperty<ValuePropertyDouble>("ScrubberTime").Value);
            Assert.True(((ValuePropertyBool)restored.GetProperty("IsMagneticToolMode")).Value);
            Assert.Equal("a<b & \"c\"", restored.GetProperty<ValuePropertyString>("ExportSettings").Value);
        }

        [Fact]
        public void MergeKeepsPropertiesTheXmlDoesNotNameAndSkipsUnknownIds()
        {
            // The older bag lacks ScrubberTime and ExportSettings and has a Retired property that
            // the current bag does not know.
            var older = new ValuePropertyBag("MetaData");
            var olderTimeline = new ValuePropertyBag("TimelineModel");
            olderTimeline.AddProperty(new ValuePropertyBool("IsMagneticToolMode", "") { Value = true });
            olderTimeline.AddProperty(new ValuePropertyBool("Retired", "") { Value = true });
            older.Add(olderTimeline);

            var current = BuildMetaDataBag(7.5, false, "kept");
            // After the merge IsMagneticToolMode takes the older true, 7.5 and "kept" stay, and
            // Retired is not added.
            current.XMLMerge(older.XMLValueTree);

            Assert.True(current.GetProperty<ValuePropertyBool>("IsMagneticToolMode").Value);
            Assert.Equal(7.5, current.GetProperty<ValuePropertyDouble>("ScrubberTime").Value);
            Assert.Equal("kept", current.GetProperty<ValuePropertyString>("ExportSettings").Value);
            Assert.Null(current.GetProperty("Retired"));
        }

        [Fact]
        public void BagsReportChangesOfThePropertiesBelowThem()
        {
            var bag = BuildMetaDataBag(0, false, "");
            var changes = new List<string>();
            // The handler sits on the outer bag, yet sender is the property itself, so changes
            // reach it through the nested TimelineModel bag.
            bag.ChangeEvent += (sender, name) => changes.Add(sender.ID + "." + name);
            var scrubber = bag.GetProperty<ValuePropertyDouble>("ScrubberTime");

            scrubber.Value = 3;
            // Setting the same value again raises nothing, so ScrubberTime appears once.
            scrubber.Value = 3;
            bag.GetProperty<ValuePropertyBool>("IsMagneticToolMode").Value = true;

            Assert.Equal(new[] { "ScrubberTime.Value", "IsMagneticToolMode.Value" }, changes);
        }
    }
}
