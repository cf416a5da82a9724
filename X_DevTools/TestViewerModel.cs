/*
 * View model for the test viewer. Reading TestCollection rebuilds the whole tree from the
 * launcher's tests and returns a one-item collection holding a new root. LogText mirrors the
 * selected node's TextResult and is refreshed when the selection changes and when any subscribed
 * node raises TestFinished. TestStarted and TestFinished set the root's IsRunning, which cascades
 * to every group and leaf.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using SYTALOR;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.DevTools
{
    class TestViewerModel : BaseModel
    {
        private ITauLauncher _launcher;
        private Checkable _selectedItem;
        private String _logText = String.Empty;
        private HierarchicalTAUTestRootClass _root;

        public TestViewerModel()
        {
            // Resolved once through PublicInterface and passed to every node built later.
            _launcher = PublicInterface.Get<ITauLauncher>();
        }

        private ICollection<HierarchicalTAUTestClass> _tests = new Collection<HierarchicalTAUTestClass>();

        public Checkable SelectedItem
        {
            get
            {
                return _selectedItem;
            }
            set
            {
                _selectedItem = value;
                UpdateLogText();
            }
        }


        private void UpdateLogText()
        {
            // Does nothing when no item is selected, so the previous text stays.
            var current = _selectedItem;
            if (current != null)
            {
                LogText = current.TextResult;
            }
        }

        public String LogText
        {
            get { return _logText; }
            private set
            {
                _logText = value;
                OnPropertyChanged("LogText");
            }
        }



        public ICollection<HierarchicalTAUTestRootClass> TestCollection
        {
            get
            {
                var ret = new Collection<HierarchicalTAUTestRootClass>();

                if (_root != null)
                {
                    _root.TestFinished -= TestFinished;
                    _root.TestStarted -= TestStarted;
                }
                // The root is created over the same _tests collection that is cleared and refilled
                // below, so it holds the new groups.
                _root = new HierarchicalTAUTestRootClass(_tests, "Root", _launcher);
                _root.TestFinished += TestFinished;
                _root.TestStarted += TestStarted;
                ret.Add(_root);


                // Detaches handlers from the previous groups and leaves before clearing, so the
                // discarded nodes no longer call into this model.
                foreach (var htaut in _tests)
                {
                    htaut.TestFinished -= TestFinished;
                    htaut.TestStarted -= TestStarted;
                    foreach (TAUTestCheckableTWrapper tct in htaut.Value)
                    {
                        tct.TestFinished -= TestFinished;
                        tct.TestStarted -= TestStarted;
                    }
                }

                

                _tests.Clear();
                var dict = new Dictionary<TAUTestGroup, Collection<TAUTestCheckableTWrapper>>();


                // Tests are bucketed by Group; each bucket becomes one HierarchicalTAUTestClass
                // whose leaves keep the launcher's order.
                foreach (var test in _launcher.Tests)
                {
                    Collection<TAUTestCheckableTWrapper> tempCollection;
                    if (dict.ContainsKey(test.Group))
                    {
                        tempCollection = dict[test.Group];
                    }
                    else
                    {
                        tempCollection = new Collection<TAUTestCheckableTWrapper>();
                        dict.Add(test.Group, tempCollection);
                    }

                    var tcw = new TAUTestCheckableTWrapper(test, _launcher);
                    tcw.TestFinished += TestFinished;
                    tcw.TestStarted += TestStarted;
                    tempCollection.Add(tcw);
                }

                foreach (var kv in dict)
                {
                    var htaut = new HierarchicalTAUTestClass(kv.Value, kv.Key, _launcher);
                    htaut.TestFinished += TestFinished;
                    htaut.TestStarted += TestStarted;
                    _tests.Add(htaut);
                }

                return ret;
            }
        }

        private void TestStarted()
        {
            _root.IsRunning = true;
        }

        /// <summary>
        /// Runs on the thread that raised the event, which for a command-started run is that run's
        /// worker thread.
        /// </summary>
        private void TestFinished()
        {
            UpdateLogText();
            _root.IsRunning = false;
        }
    }
}
