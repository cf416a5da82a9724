namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.ControlPanelComponents;
    using Xunit;

    // The control panel and its pages use the global PublicInterface: no other test runs beside them.
    [CollectionDefinition("ControlPanel", DisableParallelization = true)]
    public class ControlPanelCollection
    {
    }

    /// <summary>
    /// The control panel (part 022): the published IControlPanel that the extenders register their
    /// settings pages with, its categories, and the pages that keep their values in ISettings.
    /// </summary>
    [Collection("ControlPanel")]
    public class ControlPanelTests
    {
        /// <summary>
        /// A settings page as the desktop's are built: one value in its property bag.
        /// </summary>
        private class Page : InspectorControlPanelModel
        {
            // set before the base class reads the stored values under it
            private readonly Guid _id = Guid.NewGuid();
            public readonly List<bool> Closed = new List<bool>();

            public Page()
            {
                ValuePropertyBag bag = new ValuePropertyBag("Page");
                bag.Add(new ValuePropertyBool("AutoSave", "Auto save", null, false, true));
                PropertyBag = bag;
            }

            public override Guid Id { get { return _id; } }

            public ValuePropertyBool AutoSave { get { return PropertyBag.GetProperty<ValuePropertyBool>("AutoSave"); } }

            public override void OnClose(bool apply)
            {
                Closed.Add(apply);
            }
        }

        private static ISettings PublishSettings()
        {
            ISettings settings = MemorySettings.Create();
            PublicInterface.Publish<ISettings>(settings);
            return settings;
        }

        [Fact]
        public void PagesRegisteredWithTheControlPanelAreFoundByCategoryAndApplyAndCancelReachThem()
        {
            ISettings settings = PublishSettings();
            IControlPanel controlPanel = ControlPanel.Instance;
            Page errors = new Page();
            Page licence = new Page();

            controlPanel.Register(200, "Licence", "", 0, licence, "");
            controlPanel.Register(100, "Error Handling", "", 0, errors, "Errors");
            ControlPanelMainModel main = ControlPanel.Instance.Model;

            Assert.Equal(new[] { "Error Handling", "Licence" }, main.Categories.Select(c => c.Name));
            Assert.Same(errors, main.Categories[0].SubCategories[""].Single().Model);
            errors.AutoSave.Value = true;
            Assert.True(main.ApplyChanges());
            Assert.Equal("<Bag ID=\"Page\"><Value ID=\"AutoSave\">True</Value></Bag>", settings.ReadSettingString("ControlPanel", "InspectorModel_" + errors.Id, null));
            errors.AutoSave.Value = false;
            Assert.True(main.CancelChanges());
            Assert.True(errors.AutoSave.Value);

            controlPanel.Unregister(100, "Error Handling", "", 0, errors);
            controlPanel.Unregister(200, "Licence", "", 0, licence);
            Assert.Empty(main.Categories);
            PublicInterface.Revoke(settings);
        }

        [Fact]
        public void ShowControlPanelIsEnabledOnlyOnceTheControlPanelIsPublished()
        {
            Assert.False(ControlPanelCommands.ShowControlPanel.CanExecute(null));
            PublicInterface.Publish<IControlPanel>(ControlPanel.Instance);
            Assert.True(ControlPanelCommands.ShowControlPanel.CanExecute(null));
            PublicInterface.Revoke<IControlPanel>(ControlPanel.Instance);
        }

        [Fact]
        public void CategoriesShareANameKeepTheFirstPriorityAndSortByPriorityThenName()
        {
            ControlPanelMainModel main = new ControlPanelMainModel();
            Model a1 = new Model(), a2 = new Model(), z = new Model(), b = new Model();

            main.AddCategory(2, "B", "", 0, b, "B");
            main.AddCategory(1, "Z", "", 0, z, "Z");
            main.AddCategory(1, "A", "Video", 5, a1, "first");
            main.AddCategory(3, "A", "Video", 1, a2, "second");
            main.AddCategory(3, "A", "Audio", 0, a2, "third");

            Assert.Equal(new[] { "A", "Z", "B" }, main.Categories.Select(c => c.Name));
            ControlPanelMainModel.Category cat = main.Categories[0];
            Assert.Equal(1, cat.Priority);
            Assert.Equal("first", cat.Header);
            Assert.Equal(new[] { "Audio", "Video" }, cat.SubCategories.Keys);
            Assert.Equal(new IModel[] { a2, a1 }, cat.SubCategories["Video"].Select(e => e.Model));
        }

        [Fact]
        public void UnregisterRemovesOnlyTheMatchingEntryThenEmptySubCategoriesAndCategories()
        {
            ControlPanelMainModel main = new ControlPanelMainModel();
            Model page = new Model(), other = new Model();
            main.AddCategory(1, "A", "Video", 0, page, "");
            main.AddCategory(1, "A", "Audio", 0, other, "");

            main.RemoveCategory(1, "A", "Video", 7, page);
            Assert.Single(main.Categories[0].SubCategories["Video"]);
            main.RemoveCategory(1, "A", "Video", 0, page);
            Assert.Equal(new[] { "Audio" }, main.Categories[0].SubCategories.Keys);
            main.RemoveCategory(1, "A", "Audio", 0, other);
            Assert.Empty(main.Categories);
            main.RemoveCategory(1, "Unknown", "", 0, page);
        }

        [Fact]
        public void UnregisteringAnUnknownSubCategoryIsLoggedAndLeavesTheCategory()
        {
            Model page = new Model();
            ControlPanel.Instance.Register(1, "Sub", "Known", 0, page, "");

            Assert.True(ControlPanel.Instance.Unregister(1, "Sub", "Unknown", 0, page));
            Assert.Contains(ControlPanel.Instance.Model.Categories, c => c.Name == "Sub");
            ControlPanel.Instance.Unregister(1, "Sub", "Known", 0, page);
        }

        [Fact]
        public void ApplyStopsAtAPageWithoutSettingsAndCancelGoesOnReportingSuccess()
        {
            ISettings settings = PublishSettings();
            Page stored = new Page();
            PublicInterface.Revoke(settings);
            Page unstored = new Page();
            Page after = new Page();
            ControlPanelMainModel main = new ControlPanelMainModel();
            main.AddNestedModel(stored);
            main.AddNestedModel(unstored);
            main.AddNestedModel(after);
            string changed = null;
            main.PropertyChanged += (s, e) => changed = e.PropertyName;

            Assert.False(main.ApplyChanges());
            Assert.Equal(ControlPanelMainModel.Error.CantSaveSettings, main.Status);
            Assert.Equal("Status", changed);
            Assert.Equal(new[] { true }, stored.Closed);
            Assert.Equal(new[] { true }, unstored.Closed);
            Assert.Empty(after.Closed);

            Assert.True(main.CancelChanges());
            Assert.Equal(ControlPanelMainModel.Error.CantResetSettings, main.Status);
            Assert.Equal(new[] { true, false }, unstored.Closed);
            Assert.Empty(after.Closed);
        }
    }
}
