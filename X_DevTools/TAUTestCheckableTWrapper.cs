/*
 * Leaf node that wraps one ITAUTest, is named after that test, and runs it through the launcher's
 * ExecuteTest, which also supplies the detailed result keeper.
 */
using System;
using SYTALOR;
namespace Braveren.NGStudio.DevTools
{
    public class TAUTestCheckableTWrapper : CheckableT<ITAUTest>
    {
        public TAUTestCheckableTWrapper(ITAUTest value, ITauLauncher launcher)
            : base(value, value.Name, launcher)
        {

        }
        
        protected override TestResult RunTest(Boolean isRaiseEvent, out IResultKeeper res)
        {
            return _tauLancher.ExecuteTest(Value, out res);
        }
    }
}
