/*
 * Abstract test item shown in a checkable tree. RunTestCommand resets the shared cancel flag,
 * raises TestStarted and runs RunTest(true) on a new background thread, while CancelTestCommand
 * only sets that flag for running loops to poll. RunTest sets Result to "running...", calls the
 * subclass's abstract RunTest with an out IResultKeeper, builds TextResult from the keeper's
 * result, failed and variation blocks, then stores the outcome name in Result. Every property
 * setter raises PropertyChanged, so these notifications come from whichever thread runs the test.
 * Only the top-level call from the command passes true and raises TestFinished; nested runs use
 * RunTest(), which passes false.
 */
using System;
using System.Threading;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using SYTALOR;
namespace Braveren.NGStudio.DevTools
{
    public abstract class Checkable : BaseModel
    {
        /// <summary>
        /// Static, so cancelling any item sets the flag read by every Checkable; it is reset to
        /// false only when a run starts from RunTestCommand.
        /// </summary>
        private static Boolean _isUserCanceled;
        private String _result;
        private String _textResult;
        private String _textResultSimple;
        private Boolean _isRunning;
        private ModelCommand _runTestCommand;
        private ModelCommand _cancelTestCommand;
        private Boolean _isChecked;
        
        internal event Action TestFinished;
        internal event Action TestStarted;

        protected void OnTestStarted()
        {
            Action handler = TestStarted;
            if (handler != null)
                handler();
        }

        protected void OnTestFinished()
        {
            Action handler = TestFinished;
            if (handler != null) 
                handler();
        }

        protected Checkable()
        {
            _runTestCommand = new ModelCommand(OnRunTestCommandExecute, null);
            _cancelTestCommand = new ModelCommand(OnCancelTestCommandExecute, null);
        }

        protected Boolean IsUserCanceled
        {
            get { return _isUserCanceled; }
        }

        private void OnCancelTestCommandExecute(object parameter)
        {
            _isUserCanceled = true;   
        }

        public String Result
        {
            get { return _result; }
            private set
            {
                _result = value;
                OnPropertyChanged("Result");
            }
        }

        public virtual String TextResult
        {
            get { return _textResult; }
            protected set 
            {
                _textResult = value; 
                OnPropertyChanged("TextResult"); 
            }
        }

        public virtual String TextResultSimple
        {
            get { return _textResultSimple; }
            protected set
            {
                _textResultSimple = value;
                OnPropertyChanged("TextResultSimple");
            }
        }


        public virtual Boolean IsRunning
        {
            get { return _isRunning; }
            set
            {
                _isRunning = value;
                OnPropertyChanged("IsRunning");
            }
        }

        /// <summary>
        /// Set true at the start of every RunTest and false by ClearResults; group classes override
        /// the getter.
        /// </summary>
        public virtual Boolean IsTestWasExecuted
        {
            get;
            private set;
        }

        public ModelCommand RunTestCommand
        {
            get { return _runTestCommand; }
        }

        public ModelCommand CancelTestCommand
        {
            get { return _cancelTestCommand; }
        }

        private void OnRunTestCommandExecute(object parameter)
        {
            _isUserCanceled = false;
            OnTestStarted();
            var thread = new Thread(ThreadInvoker);
            thread.Start();
        }

        private void ThreadInvoker()
        {
            RunTest(true);
        }

        internal virtual void ClearResults()
        {
            Result = TextResult = string.Empty;
            IsTestWasExecuted = false;
        }

        internal TestResult RunTest()
        {
            return RunTest(false);
        }

        internal TestResult RunTest(Boolean isRaiseEvent)
        {
            IsTestWasExecuted = true;
            // Placeholder shown while the subclass runs; it is replaced by the TestResult name
            // further down.
            Result = "running...";
            IResultKeeper res;
            var result = RunTest(isRaiseEvent, out res);
            var textResult = String.Empty;
            // A null keeper leaves TextResult empty and clears TextResultSimple; otherwise
            // TextResultSimple holds only the main result, and TextResult appends a separator and
            // then any non-empty failed, variation-failed and variation-success blocks in that
            // order.
            if (res != null)
            {
                TextResultSimple = res.Result;
                textResult = res.Result;
                textResult += "\n\n****************************************************\n\n\n";
                
                if (!string.IsNullOrEmpty(res.ResultFailed))
                { 
                    textResult += "                            FAILED case block \n\n";
                    textResult += res.ResultFailed;
                }
                if (res.VariationsResult != null && !string.IsNullOrEmpty(res.VariationsResult.ResultFailed))
                {
                    textResult += "                           ___ variations FAILED block ___ \n\n";
                    textResult += res.VariationsResult.ResultFailed;
                }
                if (res.VariationsResult != null && !string.IsNullOrEmpty(res.VariationsResult.Result))
                {
                    textResult += "                           variations SUCCESS     \n\n";
                    textResult += res.VariationsResult.Result;
                }
               
            }
            else
            {
                TextResultSimple = string.Empty;
            }
            TextResult = textResult;
            // Stored as the enum name, e.g. TestResult.Error becomes "Error"; the group counters
            // compare against these names.
            Result = result.ToString();

            if (isRaiseEvent)
                OnTestFinished();
           
               
            return result;
        }

        public Boolean IsChecked
        {
            get { return _isChecked; }
            set
            {
                // Only a real change runs OnIsCheckedCnanged, which group subclasses use to push
                // the value down to their children.
                if (_isChecked != value)
                {
                    _isChecked = value;
                    OnIsCheckedCnanged();
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        public String Name
        {
            get; protected set;
        }

        /// <summary>
        /// Implemented by subclasses to do the actual work; res is null when there is no detailed
        /// output.
        /// </summary>
        protected abstract TestResult RunTest(Boolean isRaiseEvent, out IResultKeeper res);

        protected virtual void OnIsCheckedCnanged()
        {

        }
    }
}
