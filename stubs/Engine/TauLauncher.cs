// Stand-in for the native media engine, which is outside this code: its test automation launcher
// (SYTALOR), which the developer tools' test viewer lists and runs. The engine's test units are
// native and not in this code: the launcher holds no tests.
using System;
using System.Collections.Generic;
using SYTALOR;

namespace EngineStandIn
{
    public class TauLauncher : ITauLauncher
    {
        private readonly List<ITAUTest> _tests = new List<ITAUTest>();

        public string Description
        {
            get { return "TauLauncher"; }
        }

        public ICollection<ITAUTest> Tests
        {
            get { return _tests; }
        }

        /// <summary>
        /// A test that the launcher doesn't hold is not run: it is skipped, with no output.
        /// </summary>
        public TestResult ExecuteTest(ITAUTest test, out IResultKeeper result)
        {
            result = null;
            return TestResult.Skipped;
        }

        public bool ExecuteTests(out string result) { throw new NotSupportedException(); }
        public int GetTestCount() { throw new NotSupportedException(); }
        public bool ExecuteTests(int testIndex, out string result) { throw new NotSupportedException(); }
        public string GetReport() { throw new NotSupportedException(); }
        public string GetSummary() { throw new NotSupportedException(); }
    }
}
