/*
 * Tests cover how the control panel's main model files pages into categories and subcategories,
 * and how Apply and Cancel walk its nested page models and close them. Pages keep their values
 * through whichever ISettings is published in PublicInterface at the time they are built. Each
 * test that publishes a MemorySettings revokes it before finishing. The Apply/Cancel test revokes
 * it midway, so that later pages are built without any settings.
 */
namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.ControlPanelComponents;
    using DesktopNS;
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
        /// A settings page as the desktop's are built, with one value in its property bag, that
        /// records when the main model closes it.
        /// </summary>
        private class Page : InspectorControlPanelModel
        {
            // set before the base class reads the stored values under it
            private readonly Guid _id = Guid.NewGuid();
            /// <summary>
            /// Records the apply flag of each OnClose call in order: true for Apply and false for
            /// Cancel.
            /// </summary>
            public readonly List<bool> Closed = new List<bool>();

            public Page()
            {
                ValuePropertyBag bag = new ValuePropertyBag("Page");
                bag.Add(new ValuePropertyBool("AutoSave", "Auto save", null, false, true));
                PropertyBag = bag;
            }

            /// <summary>
            /// Every Page has its own Id, so each one keeps its values under a separate key in the
            /// settings.
            /// </summary>
            public override Guid Id { get { return _id; } }

            public override void OnClose(bool apply)
            {
                Closed.Add(apply);
            }
        }

        private static ISettings PublishSettings()
        {
            // Published before any page is built, so pages built afterwards can read and store
            // values. The caller must revoke it.
            ISettings settings = MemorySettings.Create();
            PublicInterface.Publish<ISettings>(settings);
            return settings;
        }

        /// <summary>
        /// The control panel as its Registration publishes it, with the desktop's folder page as the
        /// desktop registers it: the Settings menu's command shows the control panel's main model,
        /// whose Apply stores the page's folders for the next start and whose Cancel brings back
        /// the stored ones.
        /// </summary>
        [Fact]
        public void ThePublishedControlPanelShowsTheRegisteredPagesAndApplyAndCancelReachThem()
        {
            ISettings settings = PublishSettings();
            // The show command cannot execute until RegisterControlPanel has published the control
            // panel.
            Assert.False(ControlPanelCommands.ShowControlPanel.CanExecute(null));
            ControlPanelRegistration.RegisterControlPanel();
            IControlPanel controlPanel = PublicInterface.Get<IControlPanel>();
            try
            {
                Assert.True(ControlPanelCommands.ShowControlPanel.CanExecute(null));
                var folders = new FolderSettingsInspectorControlPanelModel();
                controlPanel.Register(70, "Folders", "", 0, folders, "");
                ControlPanelMainModel main = ControlPanel.Instance.Model;
                // The page registered under "Folders" with an empty subcategory is that
                // subcategory's single entry.
                Assert.Same(folders, main.Categories.Single(c => c.Name == "Folders").SubCategories[""].Single().Model);

                folders.RestoreProjectFolder = @"D:\Restored";
                Assert.True(main.ApplyChanges());
                // The next start's page reads it.
                Assert.Equal(@"D:\Restored", new FolderSettingsInspectorControlPanelModel().RestoreProjectFolder);
                folders.RestoreProjectFolder = @"E:\Restored";
                // Cancel brings back the stored D:\ value, dropping the unapplied E:\ one.
                Assert.True(main.CancelChanges());
                Assert.Equal(@"D:\Restored", folders.RestoreProjectFolder);

                // Unregistering with the same arguments removes the entry, and with it the
                // category that is now empty.
                controlPanel.Unregister(70, "Folders", "", 0, folders);
                Assert.DoesNotContain(main.Categories, c => c.Name == "Folders");
            }
            finally
            {
                PublicInterface.Revoke(controlPanel);
                PublicInterface.Revoke(settings);
            }
        }

        [Fact]
        public void CategoriesShareANameKeepTheFirstPriorityAndSortByPriorityThenName()
        {
            ControlPanelMainModel main = new ControlPanelMainModel();
            Model a1 = new Model(), a2 = new Model(), z = new Model(), b = new Model();

            // Trace: A is first added at priority 1 with header "first", and later A entries keep
            // both. Categories sort by priority, then name: A(1), Z(1), B(2). Subcategory keys
            // sort alphabetically. Within Video, a2 (priority 1) comes before a1 (priority 5).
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

            // Priority 7 does not match the entry's 0, so nothing is removed.
            main.RemoveCategory(1, "A", "Video", 7, page);
            Assert.Single(main.Categories[0].SubCategories["Video"]);
            // Removing the last Video entry also removes the Video subcategory.
            main.RemoveCategory(1, "A", "Video", 0, page);
            Assert.Equal(new[] { "Audio" }, main.Categories[0].SubCategories.Keys);
            main.RemoveCategory(1, "A", "Audio", 0, other);
            Assert.Empty(main.Categories);
            // An unknown category is ignored without an exception.
            main.RemoveCategory(1, "Unknown", "", 0, page);
        }

        [Fact]
        public void UnregisteringAnUnknownSubCategoryIsLoggedAndLeavesTheCategory()
        {
            Model page = new Model();
            ControlPanel.Instance.Register(1, "Sub", "Known", 0, page, "");

            // Returns true even for an unknown subcategory, and the category stays.
            Assert.True(ControlPanel.Instance.Unregister(1, "Sub", "Unknown", 0, page));
            Assert.Contains(ControlPanel.Instance.Model.Categories, c => c.Name == "Sub");
            ControlPanel.Instance.Unregister(1, "Sub", "Known", 0, page);
        }

        [Fact]
        public void ApplyStopsAtAPageWithoutSettingsAndCancelGoesOnReportingSuccess()
        {
            // stored is built while settings are published. unstored and after are built after
            // they are revoked.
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

            // Apply closes stored and unstored with true, fails at unstored, sets Status (raising
            // PropertyChanged) and never reaches after.
            Assert.False(main.ApplyChanges());
            Assert.Equal(ControlPanelMainModel.Error.CantSaveSettings, main.Status);
            Assert.Equal("Status", changed);
            Assert.Equal(new[] { true }, stored.Closed);
            Assert.Equal(new[] { true }, unstored.Closed);
            Assert.Empty(after.Closed);

            // Cancel returns true even though Status becomes CantResetSettings. unstored is closed
            // with false and after still is not closed.
            Assert.True(main.CancelChanges());
            Assert.Equal(ControlPanelMainModel.Error.CantResetSettings, main.Status);
            Assert.Equal(new[] { true, false }, unstored.Closed);
            Assert.Empty(after.Closed);
        }
    }
}
