/*
 * Progress dialog that binds to its own Progress, ProgressText and TaskDescription and closes
 * itself once Progress reaches 100. Setters may be called off the UI thread, because Notify
 * marshals change events onto the window's dispatcher. Any close that did not come from reaching
 * 100 raises Cancel, so the running task can stop.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.ElromexTools
{
    public partial class ProgressWindow : BraverenWindow, INotifyPropertyChanged
    {
        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        	// Called when the end-user requests that the process be cancelled
		public event EventHandler Cancel;

        #endregion

        #region Fields

        double _progress          = 0.0;
        string _progressText;
        string _taskDescription;
        /// <summary>
        /// Set once the window has closed, so a CloseSuccess still queued after that does nothing.
        /// </summary>
        bool _closed;

        #endregion

        #region Properties

        public double Progress
        {
            get { return _progress; }
            set
            {
                // A value of 100 or more schedules CloseSuccess asynchronously. Going from 100 to
                // 101 schedules it a second time, and _closed makes that later call return without
                // acting.
                if (value != _progress)
                {
                    _progress = value;
                    Notify("Progress");
                    
                    // Close window if we're done
                    if (_progress >= 100.0)
                        this.Dispatcher.BeginInvoke((Action)CloseSuccess);
                }
            }
        }

        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                if (value != _progressText)
                {
                    _progressText = value;
                    Notify("ProgressText");
                }
            }
        }

        public string TaskDescription
        {
            get { return _taskDescription; }
            set
            {
                if (value != _taskDescription)
                {
                    _taskDescription = value;
                    Notify("TaskDescription");
                }
            }
        }

        #endregion

        #region Methods

        void Notify(string propertyName)
        {
		    if (PropertyChanged == null)
			    return;

		    PropertyChangedEventArgs e = new PropertyChangedEventArgs(propertyName);

		    // On the UI thread the handlers run directly; from any other thread Invoke blocks
		    // until they have run on the dispatcher.
		    if (this.Dispatcher.CheckAccess())
                PropertyChanged(this, e);
		    else
			    this.Dispatcher.Invoke(PropertyChanged, this, e);
        }

        void CloseSuccess()
        {
            if (_closed)
                return;
            // Setting DialogResult before Close is what makes OnClosing treat this as success and
            // skip Cancel.
            this.DialogResult = true;
            Close();
        }
        #endregion

        #region Constructor

        public ProgressWindow(string windowTitle, string taskDescription)
        {
            InitializeComponent();

            if (this.Title != null)
                this.Title = windowTitle;

            this.Owner = System.Windows.Application.Current.MainWindow;
            this.TaskDescription = taskDescription;

            if(cancelButton.IsDefault)
                cancelButton.Focus();

            // Let the bindings know what we are
            this.DataContext = this;
        }

        #endregion

        #region Event Handlers
        
        protected override void OnClosing(CancelEventArgs e)
        {
            // Covers the user closing the window and any Close that did not go through
            // CloseSuccess. Cancel is raised, but e.Cancel is left alone, so the window still
            // closes.
            if(this.DialogResult != true)
            {
                // The user didn't either cancel the action from our progress window
                // or we didn't report 100% progress so close and cancel
                // the operation through the Cancel event
				if (Cancel != null)
					Cancel(this, new EventArgs());
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            _closed = true;
            base.OnClosed(e);
        }

        #endregion
    }
}
