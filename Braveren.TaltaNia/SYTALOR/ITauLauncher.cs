/*
 * Declares a test runner that runs all tests, one test by index, or one ITAUTest object. It also
 * gives the test count, a report and a summary. ExecuteTest returns a TestResult and an
 * IResultKeeper.
 */
using System;
using System.Collections.Generic;
using Braveren.AppFramework;


namespace SYTALOR
{
    public interface ITauLauncher : IPublicInterface
    {
        bool ExecuteTests(out String result);
        int GetTestCount();
        bool ExecuteTests(int testIndex, out String result);
        TestResult ExecuteTest(ITAUTest test, out IResultKeeper result);
        String GetReport();
        String GetSummary();
        ICollection<ITAUTest> Tests { get; }
    }
}
