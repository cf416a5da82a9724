/*
 * Builds a two-level test tree: HierarchicalTAUTestClass groups TAUTestCheckableTWrapper leaves,
 * and HierarchicalTAUTestRootClass groups those groups. The generic base pushes IsChecked and
 * IsRunning down to every child, so setting them on the root cascades through the groups to the
 * leaves. Running a node runs its children in order, stops early once the shared cancel flag is
 * set, and folds their outcomes into one TestResult. Summaries are recomputed on every read:
 * GetCountResult tallies leaf Result strings, and TextResult prints the counts followed by a
 * section for each executed child.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SYTALOR;

namespace Braveren.NGStudio.DevTools
{
    /// <summary>
    /// Totals for one node. Total counts every child, executed or not, so the other four counters
    /// do not add up to it when an executed child's Result matches none of Error, Skipped or
    /// Success.
    /// </summary>
    internal struct TestCountResult
    {
        public Int32 TotalCounter { get; set; }
        public Int32 FailedCounter { get; set; }
        public Int32 SkippedCounter { get; set; }
        public Int32 SuccessfulCounter { get; set; }
        public Int32 UnexecutedCounter { get; set; }
    }

    public abstract class HierarchicalTAUTestClass<T, T1> : CheckableT<T1> where T1 : IEnumerable<T> where T : Checkable
    {

        protected HierarchicalTAUTestClass(T1 value, TAUTestGroup group, ITauLauncher launcher)
            : base(value, group.ToString(), launcher)
        {

        }

        protected HierarchicalTAUTestClass(T1 value, String name, ITauLauncher launcher)
            : base(value, name, launcher)
        {

        }

        protected override void OnIsCheckedCnanged()
        {
            base.OnIsCheckedCnanged();
            foreach (var checkable in Value)
            {
                checkable.IsChecked = IsChecked;
            }
        }

        public override Boolean IsRunning
        {
            get
            {
                return base.IsRunning;
            }
            set
            {
                // Sets each child first and then this node, whose base setter raises
                // PropertyChanged for IsRunning.
                foreach (var checkable in Value)
                {
                    checkable.IsRunning = value;
                }
                base.IsRunning = value;   

            }
        }
        /// <summary>
        /// Implemented in groups as a tally of leaf results and in the root as a sum over its
        /// groups.
        /// </summary>
        internal abstract TestCountResult GetCountResult();
    }
    public class HierarchicalTAUTestClass : HierarchicalTAUTestClass<TAUTestCheckableTWrapper, ICollection<TAUTestCheckableTWrapper>>
    {
        public HierarchicalTAUTestClass(ICollection<TAUTestCheckableTWrapper> value, TAUTestGroup group, ITauLauncher launcher)
            : base(value, group, launcher)
        {
            
        }

        internal override void ClearResults()
        {
            base.ClearResults();
            foreach (var checkable in Value)
            {
                checkable.ClearResults();
            }
        }

        public override bool IsTestWasExecuted
        {
            // Derived from the children rather than from the flag the base RunTest sets; it is
            // false for an empty group.
            get { return Value.Any(checkable => checkable.IsTestWasExecuted); }
        }

        public override string TextResult
        {
            // The getter ignores the value stored by the base RunTest, but that assignment still
            // raises PropertyChanged, so bindings re-read this computed summary.
            get
            {
                var sb = new StringBuilder();
                var counter = GetCountResult();
                sb.Append(String.Format("Total =  {0}\n", counter.TotalCounter));
                sb.Append(String.Format("Successful    =  {0}\n", counter.SuccessfulCounter));
                sb.Append(String.Format("Failed           =  {0}\n", counter.FailedCounter));
                sb.Append(String.Format("Skipped        =  {0}\n", counter.SkippedCounter));
                sb.Append(String.Format("NonExecuted =  {0}\n", counter.UnexecutedCounter));
                // Only executed leaves get a section: the leaf name between underscores, followed
                // by the leaf's TextResultSimple.
                foreach (var checkableT in Value)
                {
                    if (checkableT.IsTestWasExecuted)
                    {
                        sb.Append("\n");
                        sb.Append(String.Format("__________{0}_________", checkableT.Name));
                        sb.Append("\n");
                        sb.Append(checkableT.TextResultSimple);
                        sb.Append("\n");                        
                    }
                }
                return sb.ToString();
            }
        }

        internal override TestCountResult GetCountResult()
        {
            TestCountResult ret = new TestCountResult();
            ret.TotalCounter = Value.Count;
            foreach (TAUTestCheckableTWrapper v in Value)
            {
                if (v.IsTestWasExecuted)
                {
                    // Compares against the enum names that Checkable.RunTest stores, so a Result
                    // such as "running..." or an empty string counts in none of the three.
                    if (v.Result == TestResult.Error.ToString())
                    {
                        ret.FailedCounter++;
                    }
                    else if (v.Result == TestResult.Skipped.ToString())
                    {
                        ret.SkippedCounter++;
                    }
                    else if (v.Result == TestResult.Success.ToString())
                    {
                        ret.SuccessfulCounter++;
                    }
                }
                else
                {
                    ret.UnexecutedCounter++;
                }
            }

            return ret;
        }
        /// <summary>
        /// Starts at Skipped; any Error child makes it Error, and any other outcome sets hasOk.
        /// Example: children Success and Error give Error; a single Skipped child gives Success,
        /// since Skipped is not Error; no checked children leaves Skipped.
        /// </summary>
        protected override TestResult RunTest(Boolean isRaiseEvent, out IResultKeeper res)
        {
            var result = TestResult.Skipped;
            var hasOk = false;
            res = null;

            foreach (var checkable in Value)
            {
                if (IsUserCanceled)
                    break;
                // Clears every leaf, checked or not, so unchecked leaves report as not executed
                // afterwards.
                checkable.ClearResults();
                if (checkable.IsChecked)
                {
                    // The parameterless call passes false, so leaves do not raise TestFinished
                    // themselves.
                    var runResult = checkable.RunTest();
                    if (runResult == TestResult.Error)
                        result = TestResult.Error;
                    else
                        hasOk = true;
                }
                    
            }

            if (hasOk && result != TestResult.Error)
                result = TestResult.Success;

            if (isRaiseEvent)
                OnTestFinished();
            return result;            
        }

       
    }

    public class HierarchicalTAUTestRootClass :HierarchicalTAUTestClass<HierarchicalTAUTestClass, ICollection<HierarchicalTAUTestClass>>
    {
        public HierarchicalTAUTestRootClass(ICollection<HierarchicalTAUTestClass> value, String name, ITauLauncher launcher) : base(value, name, launcher)
        {
        }

        public override string TextResult
        {
            get
            {
                var sb = new StringBuilder();
                var counter = GetCountResult();
                sb.Append(String.Format("Total =  {0}\n", counter.TotalCounter));
                sb.Append(String.Format("Successful    =  {0}\n", counter.SuccessfulCounter));
                sb.Append(String.Format("Failed           =  {0}\n", counter.FailedCounter));
                sb.Append(String.Format("Skipped        =  {0}\n", counter.SkippedCounter));
                sb.Append(String.Format("NonExecuted =  {0}\n", counter.UnexecutedCounter));

                foreach (var checkableT in Value)
                {
                    if (checkableT.IsTestWasExecuted)
                    {
                        sb.Append("\n");
                        // Each executed group contributes its own summary TextResult under its
                        // name between hash marks.
                        sb.Append(String.Format("########{0}########", checkableT.Name));
                        sb.Append("\n");
                        sb.Append(checkableT.TextResult);
                        sb.Append("\n");                       
                    }
                }
               
                return sb.ToString();
            }
        }

        /// <summary>
        /// Uses the same folding as the group, but runs every group regardless of its IsChecked;
        /// each group then picks its own checked leaves.
        /// </summary>
        protected override TestResult RunTest(Boolean isRaiseEvent, out IResultKeeper res)
        {
            var result = TestResult.Skipped;
            var hasOk = false;

            foreach (var checkable in Value)
            {
                if (IsUserCanceled)
                    break;

                var runResult = checkable.RunTest();
                if (runResult == TestResult.Error)
                    result = TestResult.Error;
                else
                    hasOk = true;
                
            }

            res = null;
            if (hasOk && result != TestResult.Error)
                result = TestResult.Success;
            if (isRaiseEvent)
                OnTestFinished();

            return result;
        }

        /// <summary>
        /// Sums each group's tally, so Total here is the number of leaves, not the number of
        /// groups.
        /// </summary>
        internal override TestCountResult GetCountResult()
        {
            TestCountResult ret = new TestCountResult();

            foreach (var v in Value)
            {
                TestCountResult c = v.GetCountResult();
                ret.SkippedCounter += c.SkippedCounter;
                ret.FailedCounter += c.FailedCounter;
                ret.SuccessfulCounter += c.SuccessfulCounter;
                ret.TotalCounter += c.TotalCounter;
                ret.UnexecutedCounter += c.UnexecutedCounter;
            }

            return ret;
        }
    }
}
