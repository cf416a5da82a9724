namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using DesktopNS;
    using Xunit;

    /// <summary>
    /// The desktop (part 009) without its window: the editor bookkeeping that Desktop shows
    /// (opening through the published editor model manager, the current editor, closing editors,
    /// the closing gate, the open-file filters), the user activity of the statistics it publishes,
    /// and the render folder of its folder settings page.
    /// </summary>
    public class DesktopTests : IDisposable
    {
        /// <summary>
        /// An editor whose save question the user answers: saving closes it, a cancel (Refuse)
        /// keeps it open.
        /// </summary>
        private class AskingEditor : EditorModel
        {
            public bool Refuse;
            public int Asked;

            public override bool SaveAndClose(bool bAskToSave)
            {
                Asked++;
                return !Refuse && Shutdown();
            }
        }

        /// <summary>
        /// An editor's factory: it creates the editor it is given, or a plain one, for any data.
        /// </summary>
        private class Factory : IEditorModelFactory
        {
            public IEditorModel Next;
            public IEditorModel Create(object objData, string Hint, ICommandSequence ParentCommandSequence)
            {
                IEditorModel editor = Next ?? new AskingEditor();
                Next = null;
                editor.objData = objData;
                return editor;
            }
            public EditorModelRanking GetRanking(object objData, string Hint) { return objData is string ? EditorModelRanking.GoodMatch : EditorModelRanking.MisMatch; }
            public bool CanOpenWhenAdded(object objData, string Hint) { return true; }
            public bool CanOpenFromContextMenu(object objData, string Hint) { return true; }
            public string EditorName { get { return "Editor"; } }
            public string DataName { get { return "Data"; } }
        }

        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly IEditorModelManager _manager;
        private readonly Factory _factory = new Factory();
        private readonly DesktopEditors _desktop = new DesktopEditors();

        public DesktopTests()
        {
            _host.Start(TestSetup.ExtendersOf("Braveren.NGStudio.ElromexTools.EditorModelManager,"));
            _manager = PublicInterface.Get<IEditorModelManager>();
            _manager.RegisterEditorModel(_factory);
        }

        public void Dispose()
        {
            TestSetup.ShutDown(_host);
            PublicInterface.Revoke<IEditorModelManager>(_manager);
        }

        [Fact]
        public void OpenedEditorIsShownFullSizedAsTheActiveCurrentEditor()
        {
            var activating = new List<IEditorModel>();
            var changed = new List<string>();
            _desktop.EditorActivating += (s, e) => activating.Add(e.EditorModel);
            _desktop.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            IEditorModel editor = _desktop.OpenNewEditor("trip.axp", "File", false, null, false, null);

            Assert.Equal("trip.axp", editor.objData);
            Assert.Same(editor, _desktop.CurrentEditor);
            Assert.True(editor.IsActive && editor.IsFullsized && editor.IsInitialized);
            Assert.Equal(new[] { editor }, _desktop.GetOpenEditors());
            Assert.Equal(new[] { editor }, activating);
            Assert.Contains("CurrentEditor", changed);
        }

        /// <summary>
        /// The first editor of the start is a new one, without a file: activating it stores the
        /// active editor in the program's settings, which refuse an empty string.
        /// </summary>
        [Fact]
        public void ANewEditorWithoutAFileOpensAsTheCurrentEditorWithTheProgramsSettings()
        {
            ISettings settings = new Braveren.AppFramework.WPF.Settings(null, null);
            PublicInterface.Publish<ISettings>(settings);
            try
            {
                IEditorModel editor = _desktop.OpenNewEditor("Movie", null, false, null, false, null);

                Assert.Equal("", editor.FilePath);
                Assert.Same(editor, _desktop.CurrentEditor);
            }
            finally
            {
                PublicInterface.Revoke(settings);
            }
        }

        [Fact]
        public void ActivatingSwitchesTheCurrentEditorAndAClosedCurrentEditorHandsOnToItsParentElseTheLatest()
        {
            IEditorModel first = _desktop.OpenNewEditor("a", null, false, null, false, null);
            IEditorModel second = _desktop.OpenNewEditor("b", null, true, null, false, null);
            Assert.Same(second, _desktop.CurrentEditor);
            Assert.False(first.IsActive);

            _desktop.ActivateEditor(first);
            Assert.Same(first, _desktop.CurrentEditor);
            Assert.True(first.IsActive);
            Assert.False(second.IsActive);
            Assert.Equal(1, _desktop.GetEditorIndex(second));

            // A full-sized editor nested into a shown one hands on to it, not to the latest, also
            // when the editor drops it before the desktop hears of its close (the disc editor's menu editor).
            var nested = new AskingEditor();
            nested.ShuttingDown += (s, e) => first.RemoveNestedModel(nested);
            first.AddNestedEditorModel(nested);
            _desktop.ShowFullsizedEditorView(nested, false);
            Assert.True(nested.SaveAndClose(false));
            Assert.Same(first, _desktop.CurrentEditor);
            Assert.True(first.IsActive);

            // ... and when it was shown on the desktop before it was nested.
            var late = new AskingEditor();
            _desktop.ShowFullsizedEditorView(late, false);
            first.AddNestedEditorModel(late);
            Assert.True(late.SaveAndClose(false));
            Assert.Same(first, _desktop.CurrentEditor);

            Assert.True(first.SaveAndClose(false));
            Assert.Equal(-1, _desktop.GetEditorIndex(first));
            Assert.Same(second, _desktop.CurrentEditor);
            Assert.True(second.IsActive);
        }

        [Fact]
        public void ClosingGateClosesEveryEditorLatestFirstAndStopsAtARefusal()
        {
            var refusing = new AskingEditor { Refuse = true };
            _factory.Next = refusing;
            _desktop.OpenNewEditor("a", null, false, null, false, null);
            IEditorModel latest = _desktop.OpenNewEditor("b", null, false, null, false, null);

            Assert.False(_desktop.RequestClose());
            Assert.Equal(1, refusing.Asked);
            Assert.Equal(new IEditorModel[] { refusing }, _desktop.GetOpenEditors());
            Assert.True(latest.IsShuttingDown);
            Assert.False(_desktop.IsDesktopClosing);

            // A PreviewClosing handler keeps the desktop open before any editor is asked.
            _desktop.PreviewClosing += (s, e) => e.Cancel = true;
            Assert.False(_desktop.RequestClose());
            Assert.Equal(1, refusing.Asked);
        }

        [Fact]
        public void ClosingGatePassesWhenEveryEditorCloses()
        {
            _desktop.OpenNewEditor("a", null, false, null, false, null);
            _desktop.OpenNewEditor("b", null, false, null, false, null);

            Assert.True(_desktop.RequestClose());
            Assert.True(_desktop.IsDesktopClosing);
            Assert.Empty(_desktop.GetOpenEditors());
            Assert.Null(_desktop.CurrentEditor);
        }

        [Fact]
        public void OpeningWithoutAManagerOrAnEditorForTheDataOpensNothing()
        {
            Assert.Null(_desktop.OpenNewEditor(42, null, false, null, false, null));
            PublicInterface.Revoke<IEditorModelManager>(_manager);
            Assert.Null(_desktop.OpenNewEditor("a", null, false, null, false, null));
            Assert.Empty(_desktop.GetOpenEditors());
        }

        [Fact]
        public void EditorsOpenFileFiltersMakeOneDialogFilterAndARegisteredFilterAgainReplacesItsFolder()
        {
            _desktop.RegisterEditorOpenFileFilter("Movie|*.axp", @"C:\Movies", typeof(IMovieEditorModel));
            _desktop.RegisterEditorOpenFileFilter("Disc|*.dxp", @"C:\Discs", typeof(IDVDEditorModel));
            _desktop.RegisterEditorOpenFileFilter("Disc|*.dxp", @"D:\Discs", typeof(IDVDEditorModel));

            Assert.Equal("Movie|*.axp|Disc|*.dxp", _desktop.OpenFileDialogFilter);
            Assert.Equal(@"D:\Discs", _desktop.OpenFileFilters[1].DefaultFolder);
        }

        [Fact]
        public void TheRuntimeRendersIntoTheRenderFolderOfTheStartAndOfAnApplyButNotOfACancel()
        {
            ISettings settings = MemorySettings.Create();
            PublicInterface.Publish<ISettings>(settings);
            var host = new ExtenderHost();
            host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
            IRuntime runtime = PublicInterface.Get<IRuntime>();
            try
            {
                var page = new FolderSettingsInspectorControlPanelModel();
                Assert.Equal(page.RenderFilesFolder, runtime.RenderPath);

                page.RenderFilesFolder = @"D:\Render";
                page.SaveChanges();
                Assert.Equal(@"D:\Render", runtime.RenderPath);

                page.RenderFilesFolder = @"E:\Render";
                page.CancelChanges();
                Assert.Equal(@"D:\Render", page.RenderFilesFolder);
                Assert.Equal(@"D:\Render", runtime.RenderPath);
            }
            finally
            {
                TestSetup.ShutDown(host);
                PublicInterface.Revoke(settings);
            }
        }

        /// <summary>
        /// A click in an editor's window (EditorWindow, as the desktop's statistics) is the user
        /// activity that the watch folders' import and the thumbnail creator hold back for.
        /// </summary>
        [Fact]
        public void AnEditorWindowsActivityCountsAsUserActivity()
        {
            var statistics = new Statistics();
            statistics.ReportUptimeActivity(ActivityType.MainWindowActivity);
            Assert.InRange(statistics.GetLastActivity(ActivityType.UserActivity), 0, 1000);
        }

        /// <summary>
        /// The desktop's Undo and Redo (its Edit menu, Ctrl+Z, Ctrl+Y) wind the command sequence of
        /// the current editor, and that of the other open editor once the user switches to it.
        /// </summary>
        [Fact]
        public void UndoAndRedoWindTheCurrentEditorsCommandsAndFollowTheSwitchToTheOtherEditor()
        {
            var host = new ExtenderHost();
            host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework));
            try
            {
                ICommandRegistry registry = PublicInterface.Get<ICommandRegistry>();
                registry.RegisterCommandClass(typeof(NoteCommand));
                string key = Guid.NewGuid().ToString("N");
                IEditorModel movie = _desktop.OpenNewEditor("movie", null, false, null, false, null);
                IEditorModel disc = _desktop.OpenNewEditor("disc", null, false, null, false, null);
                foreach (IEditorModel editor in new[] { movie, disc })
                {
                    editor.CommandSequence = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence((string)editor.objData, null);
                    INoteCommand note = registry.CreateCommand<INoteCommand>();
                    note.Key = key;
                    note.Note = (string)editor.objData;
                    Assert.True(editor.CommandSequence.Execute(note));
                }

                Assert.False(_desktop.CanWindCurrentEditor(1));
                _desktop.WindCurrentEditor(-1);
                _desktop.WindCurrentEditor(-1);
                Assert.Equal(new[] { "movie" }, NoteCommand.Of(key));

                _desktop.ActivateEditor(movie);
                Assert.True(_desktop.CanWindCurrentEditor(-1));
                _desktop.WindCurrentEditor(-1);
                Assert.Empty(NoteCommand.Of(key));
                _desktop.WindCurrentEditor(1);
                Assert.Equal(new[] { "movie" }, NoteCommand.Of(key));
            }
            finally
            {
                TestSetup.ShutDown(host);
            }
        }

        /// <summary>
        /// Each item of the desktop's menu runs the command its ViewCommandName names: a command of
        /// one of the command lists compiled into the program's assemblies.
        /// </summary>
        [Fact]
        public void EveryCommandTheDesktopsMenuNamesIsACommandOfTheProgramsCommandLists()
        {
            var commands = new HashSet<string>();
            byte[] menu = null;
            foreach (string name in Extenders.TypeNames.Select(n => n.Split(',')[1].Trim()).Distinct())
            {
                System.IO.Stream stream = Assembly.Load(name).GetManifestResourceStream(name + ".g.resources");
                if (stream == null)
                    continue;
                using (var resources = new System.Resources.ResourceReader(stream))
                    foreach (System.Collections.DictionaryEntry entry in resources)
                    {
                        string type;
                        byte[] baml;
                        resources.GetResourceData((string)entry.Key, out type, out baml);
                        if (entry.Key.Equals("desktopns/desktopmenu.baml"))
                            menu = baml;
                        else if (System.Text.Encoding.UTF8.GetString(baml).Contains("ViewCommandList"))
                            commands.UnionWith(BamlValues(baml, "Name"));
                    }
            }

            List<string> items = BamlValues(menu, "ViewCommandName").ToList();
            Assert.Contains("MovieEditor.Save", items);
            Assert.Contains("DVDEditor.Disc", items);
            Assert.All(items, n => Assert.Contains(n, commands));
        }

        /// <summary>
        /// The values that a compiled XAML (BAML) gives a property of the name: its AttributeInfo
        /// record (0x1F, size, id, owner type, usage, name) gives the id that each of its Property
        /// records (0x24, size, id, length, value) carries.
        /// </summary>
        private static IEnumerable<string> BamlValues(byte[] baml, string property)
        {
            byte[] name = System.Text.Encoding.UTF8.GetBytes(property);
            for (int i = 0; i + 8 + name.Length <= baml.Length; i++)
                if (baml[i] == 0x1F && baml[i + 7] == name.Length && baml.Skip(i + 8).Take(name.Length).SequenceEqual(name))
                    for (int j = 0; j + 5 < baml.Length; j++)
                        if (baml[j] == 0x24 && baml[j + 2] == baml[i + 2] && baml[j + 3] == baml[i + 3] && baml[j + 1] == baml[j + 4] + 6 && j + 5 + baml[j + 4] <= baml.Length)
                            yield return System.Text.Encoding.UTF8.GetString(baml, j + 5, baml[j + 4]);
        }
    }
}
