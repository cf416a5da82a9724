namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using Braveren.AppFramework;
    using Braveren.NGStudio.DevTools;
    using SYTALOR;
    using Xunit;

    /// <summary>
    /// The developer tools' test viewer (part 032) over the engine's test launcher: the model
    /// behind the viewer's tree, as the Run tests command creates it.
    /// </summary>
    public class DevToolsTests : IDisposable
    {
        private class Test : ITAUTest
        {
            public string Name { get; set; }
            public TAUTestGroup Group { get; set; }
            public TestResult Outcome { get; set; }
        }

        private class Output : IResultKeeper
        {
            public string Result { get; set; }
            public string ResultFailed { get; set; }
            public IResultKeeper VariationsResult { get { return null; } }
        }

        /// <summary>
        /// The engine's launcher with the tests given: running a test returns its outcome.
        /// </summary>
        private class Launcher : ITauLauncher
        {
            public readonly List<ITAUTest> Run = new List<ITAUTest>();
            public string Description { get { return "Launcher"; } }
            public ICollection<ITAUTest> Tests { get; set; }

            public TestResult ExecuteTest(ITAUTest test, out IResultKeeper result)
            {
                Run.Add(test);
                result = new Output { Result = test.Name + " ran", ResultFailed = ((Test)test).Outcome == TestResult.Error ? test.Name + " broke" : "" };
                return ((Test)test).Outcome;
            }

            public bool ExecuteTests(out string result) { throw new NotSupportedException(); }
            public int GetTestCount() { throw new NotSupportedException(); }
            public bool ExecuteTests(int testIndex, out string result) { throw new NotSupportedException(); }
            public string GetReport() { throw new NotSupportedException(); }
            public string GetSummary() { throw new NotSupportedException(); }
        }

        private readonly Launcher _launcher = new Launcher
        {
            Tests = new List<ITAUTest>
            {
                new Test { Name = "Render", Group = TAUTestGroup.Export, Outcome = TestResult.Error },
                new Test { Name = "Licence", Group = TAUTestGroup.Pixie, Outcome = TestResult.Success },
                new Test { Name = "Burn", Group = TAUTestGroup.Export, Outcome = TestResult.Success },
            }
        };
        private readonly BaseModel _viewer;

        public DevToolsTests()
        {
            PublicInterface.Publish<ITauLauncher>(_launcher);
            _viewer = (BaseModel)Activator.CreateInstance(typeof(DevToolsExtenderRegistration).Assembly.GetType("Braveren.NGStudio.DevTools.TestViewerModel"), true);
        }

        public void Dispose()
        {
            PublicInterface.Revoke<ITauLauncher>(_launcher);
        }

        private HierarchicalTAUTestRootClass Tree()
        {
            return ((ICollection<HierarchicalTAUTestRootClass>)_viewer.GetType().GetProperty("TestCollection").GetValue(_viewer)).Single();
        }

        [Fact]
        public void TheTestViewerListsTheLaunchersTestsUnderTheirGroups()
        {
            HierarchicalTAUTestRootClass root = Tree();

            Assert.Equal("Root", root.Name);
            Assert.Equal(new[] { "Export", "Pixie" }, root.Value.Select(g => g.Name).OrderBy(n => n));
            Assert.Equal(new[] { "Render", "Burn" }, root.Value.Single(g => g.Name == "Export").Value.Select(t => t.Name));
            Assert.Same(_launcher.Tests.ElementAt(1), root.Value.Single(g => g.Name == "Pixie").Value.Single().Value);
        }

        [Fact]
        public void ARunRunsTheTickedTestsFailsWithOneFailureAndCountsTheUntickedAsNotRun()
        {
            HierarchicalTAUTestRootClass root = Tree();
            HierarchicalTAUTestClass export = root.Value.Single(g => g.Name == "Export");
            root.IsChecked = true;
            export.Value.Single(t => t.Name == "Burn").IsChecked = false;
            _viewer.GetType().GetProperty("SelectedItem").SetValue(_viewer, export);
            ManualResetEventSlim finished = new ManualResetEventSlim();
            root.PropertyChanged += (sender, e) => { if (e.PropertyName == "Result" && root.Result != "running...") finished.Set(); };

            root.RunTestCommand.Execute(null);

            Assert.True(finished.Wait(10000));
            Assert.Equal("Error", root.Result);
            Assert.Equal(new[] { "Render", "Licence" }, _launcher.Run.Select(t => t.Name).OrderByDescending(n => n));
            string log = (string)_viewer.GetType().GetProperty("LogText").GetValue(_viewer);
            Assert.Equal(export.TextResult, log);
            Assert.StartsWith("Total =  2\nSuccessful    =  0\nFailed           =  1\nSkipped        =  0\nNonExecuted =  1\n", log);
            Assert.Contains("Render ran", log);
        }
    }
}
