/*
 * Tests drive the title editor's components against a real 1920 by 1080 titler whose scene starts
 * five seconds long, wiring each model through Model to one shared command sequence and an adapter
 * on that titler. Every edit goes through the sequence as a command, so Wind(-1) and Wind(1) undo
 * and redo it. Models learn of titler changes only when a test calls OnTitleChangedUIThread with a
 * Changes listing notification types. xUnit builds a fresh instance per test, so each test starts
 * a host and an empty titler, and Dispose tears them down again.
 */
namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.TitleEditorComponents;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using EngineStandIn;
    using TitleEditorNS;
    using Xunit;

    /// <summary>
    /// The title editor's components (part 036) on the engine stand-in's titler: the toolbar's text
    /// attributes and duration, the layer list's order and moves, the text depth's undo; and the
    /// title editor's (018) place among the editors. The title editor's own model holds WPF types,
    /// which do not load here, so the title editor has no test of its own; the adapter the
    /// components reach the titler through (in the program the title editor model) is a plain one
    /// on the titler, and the titler's notifications are handed to a model as its UI thread would
    /// (the models reach that thread through WPF's Application).
    /// </summary>
    public class TitleEditorTests : IDisposable
    {
        /// <summary>
        /// Gives the models the titler, with the instance ID taken from GetTitlerID and
        /// ID.InvalidId for both source and view.
        /// </summary>
        private class Adapter : IIMGAdapterModel
        {
            public Adapter(ITitler titler)
            {
                Titler = titler;
            }

            public ITitler Titler { get; private set; }
            public int IMGInstanceID { get { return Titler.GetTitlerID(); } }
            public ID SourceID { get { return ID.InvalidId; } }
            public ID ViewID { get { return ID.InvalidId; } }
            public string Description { get { return "Title adapter"; } }
        }

        /// <summary>
        /// Event arguments carrying one TitleChangedInfo per type passed, in the order given, with
        /// only its type field set.
        /// </summary>
        private class Changes : TitleChangedEventArgs
        {
            private readonly IList<TitleChangedInfo> _infos;

            public Changes(params TitlerNotificationTypes[] types)
            {
                _infos = types.Select(t => new TitleChangedInfo { type = t }).ToList();
            }

            public override IList<TitleChangedInfo> ChangedObjectIds { get { return _infos; } }
        }

        private readonly ExtenderHost _host = new ExtenderHost();
        /// <summary>
        /// The third argument is the scene duration that the duration test expects undo to restore,
        /// 5.0.
        /// </summary>
        private readonly Titler _titler = new Titler(1920, 1080, 5.0);
        /// <summary>
        /// Shared by every model a test builds, so one Wind(-1) undoes the last command whichever
        /// model issued it.
        /// </summary>
        private readonly ICommandSequence _commands;

        public TitleEditorTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
            // Read only after Start has run the extenders.
            _commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("TitleEditor Sequence", true, null);
        }

        public void Dispose()
        {
            // The titler's instance is released before the host that runs the engine shuts down.
            _titler.ReleaseIMGInstance();
            TestSetup.ShutDown(_host);
        }

        /// <summary>
        /// Returns the model it was given, so construction and wiring fit in one expression.
        /// </summary>
        private T Model<T>(T model) where T : BaseTitleEditorModel
        {
            model.CommandSequence = _commands;
            model.Adapter = new Adapter(_titler);
            return model;
        }

        /// <summary>
        /// Returns the first selected object's ID, which is the new layer because the titler
        /// selects a text layer once it creates it.
        /// </summary>
        private int AddText(BaseTitleEditorModel model, string text)
        {
            ICreateTextLayerTitleCommand create = model.CreateTitleCommand<ICreateTextLayerTitleCommand>();
            create.InitialText = text;
            _commands.Execute(create);
            return model.Adapter.Titler.GetSelectedObject(0);
        }

        private static string[] Names(IEnumerable<HierarchicalLayer> layers)
        {
            return layers.Select(l => l.Name).ToArray();
        }

        [Fact]
        public void TheToolbarSetsHowLongTheTitleLastsAndUndoTakesItBack()
        {
            TitleToolbarModel toolbar = Model(new TitleToolbarModel());

            // The duration arrives as a string, as from the toolbar's text box, and is executed
            // through the sequence.
            toolbar.SetDurationCommand.Execute("8");
            Assert.Equal(8.0, _titler.GetSceneDuration());

            // Wind returns true when there was a command to step back over.
            Assert.True(_commands.Wind(-1));
            Assert.Equal(5.0, _titler.GetSceneDuration());
        }

        [Fact]
        public void TheToolbarsTextAttributesAreOpenForOneSelectedTextLayerOnly()
        {
            TitleToolbarModel toolbar = Model(new TitleToolbarModel());
            AddText(toolbar, "One");
            // The toolbar updates IsTextLayerSelected only on this notification, so without it the
            // assertion would still see the state before the text was added.
            toolbar.OnTitleChangedUIThread(new Changes(TitlerNotificationTypes.SelectSet));
            Assert.True(toolbar.IsTextLayerSelected);
            AddText(toolbar, "Two");

            ISelectObjectsTitleCommand both = toolbar.CreateTitleCommand<ISelectObjectsTitleCommand>();
            // Selects both text layers, and two selected layers close the text attributes even
            // though both are text.
            both.ObjectIds = _titler.GetTopLevelLayers();
            _commands.Execute(both);
            toolbar.OnTitleChangedUIThread(new Changes(TitlerNotificationTypes.SelectSet));
            Assert.False(toolbar.IsTextLayerSelected);
        }

        [Fact]
        public void TheLayerListShowsTheFrontLayerFirstAndMovesTheSelectedLayerAboveAnother()
        {
            LayerListModel list = Model(new LayerListModel());
            AddText(list, "Back");
            AddText(list, "Middle");
            AddText(list, "Front");
            list.InitializeModel();
            // Layers were added Back, Middle, Front, and the list shows the last added at the top.
            Assert.Equal(new[] { "Front", "Middle", "Back" }, Names(list.LayerTree));

            // Selecting in the list selects in the title.
            HierarchicalLayer back = list.LayerTree[2];
            // Selecting an item in the list is pushed to the titler, which the next assertion
            // reads back index by index.
            list.LayerSelectionModel.SetSelectedItem(back);
            Assert.Equal(new[] { back.Id }, Enumerable.Range(0, (int)_titler.GetSelectedObjectCount()).Select(i => _titler.GetSelectedObject((uint)i)));

            // With Back selected and LayerTree[1] being Middle, moving above it gives Front, Back,
            // Middle; InitializeModel rebuilds LayerTree from the titler after the move.
            list.MoveSelectedLayers(list.LayerTree[1], AddLayerLocation.Above);
            list.InitializeModel();
            Assert.Equal(new[] { "Front", "Back", "Middle" }, Names(list.LayerTree));
            Assert.Equal(new[] { "Back" }, Names(list.LayerSelectionModel.SelectedItems));

            // LayerTree[2] is now Middle, so moving the still-selected Back below it restores the
            // first order.
            list.MoveSelectedLayers(list.LayerTree[2], AddLayerLocation.Below);
            list.InitializeModel();
            Assert.Equal(new[] { "Front", "Middle", "Back" }, Names(list.LayerTree));
        }

        [Fact]
        public void TheLayerListMovesLayersIntoAGroupOnlyAndNeverIntoThemselves()
        {
            LayerListModel list = Model(new LayerListModel());
            AddText(list, "Title");
            AddText(list, "Subtitle");
            IGroupObjectsTitleCommand group = list.CreateTitleCommand<IGroupObjectsTitleCommand>();
            // Groups both texts; the prefix and a number make the name "Group 1", and the group
            // ends up selected until Credits is added and takes the selection.
            group.ObjectIds = _titler.GetTopLevelLayers();
            group.TranslatedGroupLayerNamePrefix = "Group ";
            group.SelectGroupObject = true;
            _commands.Execute(group);
            AddText(list, "Credits");
            list.InitializeModel();
            HierarchicalLayer credits = list.LayerTree[0];
            HierarchicalLayer groupLayer = list.LayerTree[1];
            // GetDecendents flattens the tree depth-first, so each group's children follow it.
            Assert.Equal(new[] { "Credits", "Group 1", "Subtitle", "Title" }, Names(list.GetDecendents(list.LayerTree)));

            // Credits is selected, and moving it above itself is refused.
            Assert.False(list.QueryMoveSelectedLayers(credits, AddLayerLocation.Above));
            Assert.True(list.QueryMoveSelectedLayers(groupLayer, AddLayerLocation.Onto));
            // Children[1] is the text layer Title, and Onto is allowed only on a group.
            Assert.False(list.QueryMoveSelectedLayers(groupLayer.Children[1], AddLayerLocation.Onto));

            list.MoveSelectedLayers(groupLayer, AddLayerLocation.Onto);
            list.InitializeModel();
            Assert.Equal(new[] { "Group 1" }, Names(list.LayerTree));
            Assert.Equal(new[] { "Credits", "Subtitle", "Title" }, Names(list.LayerTree[0].Children));

            list.LayerSelectionModel.SetSelectedItem(list.LayerTree[0]);
            // Once the group is selected, it can't move relative to one of its own children.
            Assert.False(list.QueryMoveSelectedLayers(list.LayerTree[0].Children[0], AddLayerLocation.Below));
        }

        [Fact]
        public void TheTextDepthSetInThePanelIsUndoneAndRedoneAsTheTitlerReportsIt()
        {
            // The stereoscopic model is internal to its assembly.
            BaseTitleEditorModel stereo = Model((BaseTitleEditorModel)Activator.CreateInstance(
                typeof(IStereoscopicAttributesModel).Assembly.GetType("Braveren.NGStudio.EditorComponents.TitleEditorComponents.StereoscopicAttributesModel", true)));
            // The text depth is read from the titler's text layer, so one must exist first.
            AddText(stereo, "Title");
            ISetBoolParameterSceneCommand stereoscopic = stereo.CreateTitleCommand<ISetBoolParameterSceneCommand>();
            stereoscopic.ObjectId = _titler.GetScene();
            stereoscopic.ParameterName = "Stereoscopic";
            stereoscopic.ParameterValue = true;
            // The scene's Stereoscopic parameter is switched on before InitializeModel reads the
            // panel's state.
            _commands.Execute(stereoscopic);
            stereo.InitializeModel();
            ValuePropertyDouble depth = (ValuePropertyDouble)stereo.GetType().GetProperty("ZPositionProperty").GetValue(stereo);

            // Setting Value writes the depth to the titler at once as an undoable command, while
            // the property itself changes again only on a notification.
            depth.Value = 40;
            Assert.Equal(40.0, _titler.GetTextLayerDepth());
            stereo.OnTitleChangedUIThread(new Changes(TitlerNotificationTypes.TextDepthChanged));

            Assert.True(_commands.Wind(-1));
            Assert.Equal(0.0, _titler.GetTextLayerDepth());
            stereo.OnTitleChangedUIThread(new Changes(TitlerNotificationTypes.TextDepthChanged));
            // After undo the titler holds 0, and the panel shows it only because the notification
            // was handed over just before.
            Assert.Equal(0.0, depth.Value);

            Assert.True(_commands.Wind(1));
            Assert.Equal(40.0, _titler.GetTextLayerDepth());
            stereo.OnTitleChangedUIThread(new Changes(TitlerNotificationTypes.TextDepthChanged));
            Assert.Equal(40.0, depth.Value);
        }

        [Fact]
        public void TheTitleEditorsFactoryTakesTitleProjectsLessSoForEffectsAndWhatTheTitleHintNames()
        {
            IAssetTypeRegistry types = PublicInterface.Get<IAssetTypeRegistry>();
            // As TitleEditorRegistration.Init registers it (the rest of its Init needs WPF).
            uint projectType = TitleEditorRegistration.RegisterProjectType(types);
            DbFileRecord project = new DbFileRecord(projectType, Path.Combine(Path.GetTempPath(), "Opening" + TitleEditorAssetTypes.TitleFileType));
            DbFileRecord video = new DbFileRecord(types.GetTypeIdByName("Video"), Path.Combine(Path.GetTempPath(), "Opening.mp4"));
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(project));
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(video));
            List<IDbObject> projects = new List<IDbObject> { PublicInterface.Get<IAssetDbQuery>().GetDbObject(project.Guid) };
            List<IDbObject> videos = new List<IDbObject> { PublicInterface.Get<IAssetDbQuery>().GetDbObject(video.Guid) };
            TitleEditorModelFactory factory = new TitleEditorModelFactory();

            // A title project with no hint is a perfect match, and only a good one for the
            // "Effects" hint, while a video or an empty list is a mismatch unless the hint is
            // "Title".
            Assert.Equal(EditorModelRanking.PerfectMatch, factory.GetRanking(projects, null));
            Assert.Equal(EditorModelRanking.GoodMatch, factory.GetRanking(projects, "Effects"));
            Assert.Equal(EditorModelRanking.MisMatch, factory.GetRanking(videos, null));
            Assert.Equal(EditorModelRanking.MisMatch, factory.GetRanking(new List<IDbObject>(), null));
            Assert.Equal(EditorModelRanking.PerfectMatch, factory.GetRanking(videos, "Title"));
        }
    }
}
