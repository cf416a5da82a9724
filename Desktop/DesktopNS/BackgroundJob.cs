/*
 * Holds the displayed state of one background job. Id, category and options are set through Init.
 * Description, progress value and progress text raise PropertyChanged with their own name on every
 * assignment, even when the value is unchanged, so bound views refresh.
 */
using System.ComponentModel;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;

namespace DesktopNS
{
    public class BackgroundJob : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        public BackgroundJob(int id, string category, BackgroundJobOptions options)
        {
            Init(id, category, options);
        }

        /// <summary>
        /// Public so an existing job can be reused for a new job of the same category. It replaces
        /// id, category and options, keeps description and progress, and raises no notification.
        /// </summary>
        public void Init(int id, string category, BackgroundJobOptions options)
        {
            _id = id;
            _options = options;
            _category = category;
        }
        public int Id
        {
            get { return _id; }
        }

        public double ProgressValue
        {
            get { return _progressValue; }
            set
            {
                _progressValue = value;
                Notify("ProgressValue");
            }
        }

        public string ProgressText
        {
            get { return _progressText; }
            set
            {
                _progressText = value;
                Notify("ProgressText");
            }
        }

        public string Description
        {
            get { return _description; }
            set
            {
                _description = value;
                Notify("Description");
            }
        }

        public BackgroundJobOptions Options
        {
            get { return _options; }
        }

        public string Category
        {
            get { return _category; }
        }

        private void Notify(string property)
        {
            // No event is raised while no handler is attached.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }

        double _progressValue;
        string _progressText;
        string _description;
        int _id;
        string _category;
        BackgroundJobOptions _options;
    }
}
