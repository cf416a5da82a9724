/*
 * Window that logs operations posted to and completed by another thread's Dispatcher. Dispatcher
 * hook handlers are attached on Loaded according to the posted and completed check boxes and
 * detached on Unloaded. They filter by per-priority check boxes and queue text lines into a locked
 * backlog. A 100 ms DispatcherTimer on the window's own thread moves the backlog into the log list
 * and trims the oldest items toward _logLength.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Braveren.NGStudio.DevTools
{
    public partial class UiThreadObserverWindow
    {
        private static int _logLength = 1000;
        private readonly Dispatcher _observedDispatcher;
        private List<String> _backlog = new List<string>();
        private Dictionary<DispatcherPriority, Boolean> _showPriority = new Dictionary<DispatcherPriority, Boolean>();

        public UiThreadObserverWindow(Dispatcher observedDispatcher)
        {
            _observedDispatcher = observedDispatcher;

            // Every priority starts hidden and gets a key, so the dictionary lookups in the hook
            // handlers find an entry for any priority.
            foreach (DispatcherPriority dp in Enum.GetValues(typeof(DispatcherPriority)))
            {
                _showPriority[dp] = false;
            }
            
            InitializeComponent();
            
            DispatcherTimer refreshTimer = new DispatcherTimer();
            refreshTimer.Interval = TimeSpan.FromMilliseconds(100);
            refreshTimer.Tick += OnRefresh;            
            refreshTimer.Start();

            foreach (DispatcherPriority dp in Enum.GetValues(typeof(DispatcherPriority)))
            {
                CheckBox prioCheck = new CheckBox();
                prioCheck.Content = dp.ToString();
                prioCheck.IsChecked = _showPriority[dp];
                prioCheck.Checked += OnPriorityChecked;
                prioCheck.Unchecked += OnPriorityUnchecked;
                // The Tag carries the priority, so the shared Checked and Unchecked handlers know
                // which entry to update.
                prioCheck.Tag = dp;

                priorityPanel.Children.Add(prioCheck);
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            InstallHandlers();
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            ReleaseHandlers();
        }

        private void OnMsgCheckChanged(object sender, RoutedEventArgs e)
        {
            // Before Loaded no handlers are installed; afterwards they are removed and added again
            // to match the current check boxes.
            if (this.IsLoaded)
            {
                ReleaseHandlers();
                InstallHandlers();
            }
        }

        private void InstallHandlers()
        {
            if (postedCheck.IsChecked ?? false)
            {
                _observedDispatcher.Hooks.OperationPosted += OnOperationPosted;
            }

            if (completedCheck.IsChecked ?? false)
            {
                _observedDispatcher.Hooks.OperationCompleted += OnOperationCompleted;
            }
        }

        private void ReleaseHandlers()
        {
            // Both are removed unconditionally; removing a handler that was never added has no
            // effect on the event.
            _observedDispatcher.Hooks.OperationPosted -= OnOperationPosted;
            _observedDispatcher.Hooks.OperationCompleted -= OnOperationCompleted;
        }

        private void OnPriorityChecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            _showPriority[(DispatcherPriority)cb.Tag] = true;
        }

        private void OnPriorityUnchecked(object sender, RoutedEventArgs e)
        {
            CheckBox cb = sender as CheckBox;
            _showPriority[(DispatcherPriority)cb.Tag] = false;
        }

        /// <summary>
        /// May run on a thread other than the window's, so Log only appends to the locked backlog
        /// instead of touching the list.
        /// </summary>
        public void OnOperationPosted(Object sender, DispatcherHookEventArgs args)
        {
            if (!_showPriority[args.Operation.Priority])
                return;

            Log(DateTime.Now.ToString("o") + ": posted " + GetOperationInfo(args.Operation) + "\n");
        }

        public void OnOperationCompleted(Object sender, DispatcherHookEventArgs args)
        {
            if (!_showPriority[args.Operation.Priority])
                return;

            Log(DateTime.Now.ToString("o") + ": completed " + GetOperationInfo(args.Operation));
        }

        private string GetOperationInfo(DispatcherOperation op)
        {
            // Reads the operation's non-public instance property Name through reflection.
            string opName = 
                (string)op.GetType().InvokeMember("Name", BindingFlags.GetProperty | BindingFlags.NonPublic | BindingFlags.Instance, null, op, null);

            return " (" + op.Priority + ") " + opName;
        }

        private void Log(String msg)
        {
            lock (_backlog)
            {
                _backlog.Add(msg);
            }
        }

        private void OnRefresh(Object sender, EventArgs args)
        {
            lock (_backlog)
            {
                // Removes the oldest items by the excess, but never more than the list holds.
                // Example: 990 items and 30 queued give an excess of 20, so 20 are removed and the
                // list ends at 1000; with 500 items and 1200 queued, all 500 go and 1200 remain
                // until the next tick trims them.
                if (log.Items.Count + _backlog.Count > _logLength)
                {
                    int removeCount = Math.Min(log.Items.Count + _backlog.Count - _logLength, log.Items.Count);
                    for (int index = 0; index < removeCount; index++)
                    {
                        log.Items.RemoveAt(0);
                    }
                }

                foreach (String msg in _backlog)
                {
                    log.Items.Add(msg);
                }
                _backlog.Clear();
            }
        }
    }
}
