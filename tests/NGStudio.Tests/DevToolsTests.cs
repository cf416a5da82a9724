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
    /// behind the viewer's tree, as the Run tests command creates it (its window needs WPF).
    /// </summary>
    public class DevToolsTests
    {
        /// <summary>
        /// One of the engine's test units, which are native and not in this code.
        /// </summary>
        private class Test : ITAUTest
        {
            public string Name { get; set; }
            public TAUTestGroup Group { get; set; }
        }

        [Fact]
        public void TheTestViewerListsTheEnginesTestsUnderTheirGroupsAndRunsTheTickedOnes()
        {
            var host = new ExtenderHost();
            host.Start(TestSetup.ExtendersOf(TestSetup.Engine));
            try
            {
                ICollection<ITAUTest> tests = PublicInterface.Get<ITauLauncher>().Tests;
                tests.Add(new Test { Name = "Render", Group = TAUTestGroup.Export });
                tests.Add(new Test { Name = "Licence", Group = TAUTestGroup.Pixie });
                tests.Add(new Test { Name = "Burn", Group = TAUTestGroup.Export });
                BaseModel viewer = (BaseModel)Activator.CreateInstance(typeof(DevToolsExtenderRegistration).Assembly.GetType("Braveren.NGStudio.DevTools.TestViewerModel"), true);
                HierarchicalTAUTestRootClass root = ((ICollection<HierarchicalTAUTestRootClass>)viewer.GetType().GetProperty("TestCollection").GetValue(viewer)).Single();

                Assert.Equal("Root", root.Name);
                Assert.Equal(new[] { "Export", "Pixie" }, root.Value.Select(g => g.Name).OrderBy(n => n));
                HierarchicalTAUTestClass export = root.Value.Single(g => g.Name == "Export");
                Assert.Equal(new[] { "Render", "Burn" }, export.Value.Select(t => t.Name));
                Assert.Same(tests.ElementAt(1), root.Value.Single(g => g.Name == "Pixie").Value.Single().Value);

                root.IsChecked = true;
                export.Value.Single(t => t.Name == "Burn").IsChecked = false;
                viewer.GetType().GetProperty("SelectedItem").SetValue(viewer, export);
                ManualResetEventSlim finished = new ManualResetEventSlim();
                root.PropertyChanged += (sender, e) => { if (e.PropertyName == "Result" && root.Result != "running...") finished.Set(); };
                root.RunTestCommand.Execute(null);

                // The engine's launcher runs none of them: they are skipped, the unticked one is not run.
                Assert.True(finished.Wait(10000));
                Assert.Equal(new[] { "Skipped", "" }, export.Value.Select(t => t.Result));
                string log = (string)viewer.GetType().GetProperty("LogText").GetValue(viewer);
                Assert.Equal(export.TextResult, log);
                Assert.StartsWith("Total =  2\nSuccessful    =  0\nFailed           =  0\nSkipped        =  1\nNonExecuted =  1\n", log);
            }
            finally
            {
                TestSetup.ShutDown(host);
            }
        }
    }
}
