namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.TitleEditorComponents;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using EngineStandIn;
    using TitleEditorNS;
    using Xunit;

    /// <summary>
    /// The title editor (parts 018 and 036) on the engine stand-in's titler: a text layer and its
    /// font, the layer list's order and moves, and the title editor's place among the editors. The
    /// title editor's own model and its player and font models hold WPF types, which do not load
    /// here; the adapter (in the program the title editor model) is a plain one on the titler, and
    /// the titler's notifications are handed to a model as its UI thread would.
    /// </summary>
    public class TitleEditorTests : IDisposable
    {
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
        private readonly Titler _titler = new Titler(1920, 1080, 5.0);
        private readonly ICommandSequence _commands;

        public TitleEditorTests()
        {
            _host.Start(Extenders.TypeNames.Where(n => n.StartsWith("Braveren.TaltaNia.Registration,") || n.StartsWith("EngineStandIn.")));
            // AssetDbHelper keeps the type registry of the first engine the process started.
            typeof(AssetDbHelper).GetField("_assetTypeRegistry", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, PublicInterface.Get<IAssetTypeRegistry>());
            _commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("TitleEditor Sequence", true, null);
        }

        public void Dispose()
        {
            _titler.ReleaseIMGInstance();
            _host.ShutDown();
        }

        private T Model<T>(T model) where T : BaseTitleEditorModel
        {
            model.CommandSequence = _commands;
            model.Adapter = new Adapter(_titler);
            return model;
        }

        private int AddText(BaseTitleEditorModel model, string text)
        {
            ICreateTextLayerTitleCommand create = model.CreateTitleCommand<ICreateTextLayerTitleCommand>();
            create.InitialText = text;
            _commands.Execute(create);
            return _titler.GetSelectedObject(0);
        }

        private static string[] Names(IEnumerable<HierarchicalLayer> layers)
        {
            return layers.Select(l => l.Name).ToArray();
        }

        [Fact]
        public void A_title_gets_a_text_layer_whose_font_the_editor_changes()
        {
            TitleToolbarModel toolbar = Model(new TitleToolbarModel());
            int layer = AddText(toolbar, "Summer");

            ISetTextLayerFontTitleCommand font = toolbar.CreateTitleCommand<ISetTextLayerFontTitleCommand>();
            font.IsBold = true;
            font.FontSize = 60;
            _commands.Execute(font);
            toolbar.OnTitleChangedUIThread(new Changes(TitlerNotificationTypes.SelectSet));

            Assert.Equal(new[] { layer }, _titler.GetTopLevelLayers());
            Assert.Equal(TitlerObjectTypes.Text, _titler.GetObjectType(layer));
            Assert.True(toolbar.IsTextLayerSelected);
            IFontDetails details = _titler.CalculateCurrentFont();
            Assert.True(details.IsBold);
            Assert.Equal(60, details.PointsHeight);
        }

        [Fact]
        public void The_toolbar_sets_how_long_the_title_lasts_and_undo_takes_it_back()
        {
            TitleToolbarModel toolbar = Model(new TitleToolbarModel());

            toolbar.SetDurationCommand.Execute("8");
            Assert.Equal(8.0, _titler.GetSceneDuration());
            toolbar.SetDurationCommand.Execute("0");
            Assert.Equal(8.0, _titler.GetSceneDuration());

            Assert.True(_commands.Wind(-1));
            Assert.Equal(5.0, _titler.GetSceneDuration());
        }

        [Fact]
        public void The_font_attributes_are_open_for_one_selected_text_layer_only()
        {
            TitleToolbarModel toolbar = Model(new TitleToolbarModel());
            AddText(toolbar, "One");
            AddText(toolbar, "Two");

            ISelectObjectsTitleCommand both = toolbar.CreateTitleCommand<ISelectObjectsTitleCommand>();
            both.ObjectIds = _titler.GetTopLevelLayers();
            _commands.Execute(both);
            toolbar.OnTitleChangedUIThread(new Changes(TitlerNotificationTypes.SelectSet));
            Assert.False(toolbar.IsTextLayerSelected);
        }

        [Fact]
        public void The_layer_list_shows_the_front_layer_first_and_moves_the_selected_layer_above_another()
        {
            LayerListModel list = Model(new LayerListModel());
            AddText(list, "Back");
            AddText(list, "Middle");
            AddText(list, "Front");
            list.InitializeModel();
            Assert.Equal(new[] { "Front", "Middle", "Back" }, Names(list.LayerTree));

            // Selecting in the list selects in the title.
            HierarchicalLayer back = list.LayerTree[2];
            list.LayerSelectionModel.SetSelectedItem(back);
            Assert.Equal(new[] { back.Id }, Enumerable.Range(0, (int)_titler.GetSelectedObjectCount()).Select(i => _titler.GetSelectedObject((uint)i)));

            list.MoveSelectedLayers(list.LayerTree[1], AddLayerLocation.Above);
            list.InitializeModel();
            Assert.Equal(new[] { "Front", "Back", "Middle" }, Names(list.LayerTree));
            Assert.Equal(new[] { "Back" }, Names(list.LayerSelectionModel.SelectedItems));

            list.MoveSelectedLayers(list.LayerTree[2], AddLayerLocation.Below);
            list.InitializeModel();
            Assert.Equal(new[] { "Front", "Middle", "Back" }, Names(list.LayerTree));
        }

        [Fact]
        public void Layers_go_into_a_group_only_and_never_into_themselves()
        {
            LayerListModel list = Model(new LayerListModel());
            AddText(list, "Title");
            AddText(list, "Subtitle");
            IGroupObjectsTitleCommand group = list.CreateTitleCommand<IGroupObjectsTitleCommand>();
            group.ObjectIds = _titler.GetTopLevelLayers();
            group.TranslatedGroupLayerNamePrefix = "Group ";
            group.SelectGroupObject = true;
            _commands.Execute(group);
            AddText(list, "Credits");
            list.InitializeModel();
            HierarchicalLayer credits = list.LayerTree[0];
            HierarchicalLayer groupLayer = list.LayerTree[1];
            Assert.Equal(new[] { "Credits", "Group 1", "Subtitle", "Title" }, Names(list.GetDecendents(list.LayerTree)));

            Assert.False(list.QueryMoveSelectedLayers(credits, AddLayerLocation.Above));
            Assert.True(list.QueryMoveSelectedLayers(groupLayer, AddLayerLocation.Onto));
            list.MoveSelectedLayers(groupLayer.Children[1], AddLayerLocation.Onto);
            Assert.Equal(new[] { credits.Id, groupLayer.Id }, _titler.GetTopLevelLayers());

            list.MoveSelectedLayers(groupLayer, AddLayerLocation.Onto);
            list.InitializeModel();
            Assert.Equal(new[] { "Group 1" }, Names(list.LayerTree));
            Assert.Equal(new[] { "Credits", "Subtitle", "Title" }, Names(list.LayerTree[0].Children));

            list.LayerSelectionModel.SetSelectedItem(list.LayerTree[0]);
            Assert.False(list.QueryMoveSelectedLayers(list.LayerTree[0].Children[0], AddLayerLocation.Below));
        }

        [Fact]
        public void The_title_editor_is_offered_for_titles_and_title_projects_and_less_so_for_effects()
        {
            IAssetTypeRegistry types = PublicInterface.Get<IAssetTypeRegistry>();
            // As TitleEditorRegistration.Init registers it.
            uint projectType = types.RegisterAssetType(TitleEditorAssetTypes.TitleProject, AssetTypeOption.ProjectAsset | AssetTypeOption.DocumentAsset);
            DbFileRecord project = new DbFileRecord(projectType, Path.Combine(Path.GetTempPath(), "Opening" + TitleEditorAssetTypes.TitleFileType));
            DbFileRecord video = new DbFileRecord(types.GetTypeIdByName("Video"), Path.Combine(Path.GetTempPath(), "Opening.mp4"));
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(project));
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(video));
            List<IDbObject> projects = new List<IDbObject> { PublicInterface.Get<IAssetDbQuery>().GetDbObject(project.Guid) };
            List<IDbObject> videos = new List<IDbObject> { PublicInterface.Get<IAssetDbQuery>().GetDbObject(video.Guid) };
            TitleEditorModelFactory factory = new TitleEditorModelFactory();

            Assert.Equal(EditorModelRanking.PerfectMatch, factory.GetRanking(projects, null));
            Assert.Equal(EditorModelRanking.GoodMatch, factory.GetRanking(projects, "Effects"));
            Assert.Equal(EditorModelRanking.MisMatch, factory.GetRanking(videos, null));
            Assert.Equal(EditorModelRanking.MisMatch, factory.GetRanking(new List<IDbObject>(), null));
            Assert.Equal(EditorModelRanking.PerfectMatch, factory.GetRanking(videos, "Title"));
        }
    }
}
