/*
 * A slide show model and its view: MediaPlayerModel keeps a list of picture paths and an index,
 * and a DispatcherTimer moves the index on once per SlideDuration while it runs. Each index change
 * raises CurrentPosition and CurrentItem. MediaPlayerView listens for CurrentItem on the model in
 * its DataContext and loads that path into its Image. MediaPlayerViewFactory ranks the view a
 * perfect match for a MediaPlayerModel.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaPlayer
{
    /// <summary>
    /// Plays a list of pictures as a slide show: Run shows them one after the other from
    /// CurrentPosition, SlideDuration each, and starts again after the last one; Stop halts it.
    /// </summary>
    public class MediaPlayerModel : Model
    {
        private IList<string> _source = new List<string>();
        private int _currentPosition;
        /// <summary>
        /// DispatcherTimer raises Tick on the dispatcher of the thread that creates the model, so
        /// position changes and their notifications happen on that thread.
        /// </summary>
        private readonly DispatcherTimer _timer = new DispatcherTimer();

        public MediaPlayerModel()
        {
            SlideDuration = TimeSpan.FromSeconds(4);
            // Wraps around: with 3 pictures, position 2 goes to (2 + 1) % 3 = 0. An empty list
            // keeps the position at 0 rather than dividing by zero.
            _timer.Tick += (s, e) => CurrentPosition = _source.Count == 0 ? 0 : (_currentPosition + 1) % _source.Count;
        }

        public IList<string> Source
        {
            get { return _source; }
            set
            {
                // A null list becomes an empty one, so Count and the indexer never meet null.
                _source = value ?? new List<string>();
                OnPropertyChanged("Source");
                CurrentPosition = 0;
            }
        }

        public int CurrentPosition
        {
            get { return _currentPosition; }
            set
            {
                _currentPosition = value;
                OnPropertyChanged("CurrentPosition");
                // CurrentItem is derived from the position, so its change is raised here; the view
                // listens only for CurrentItem.
                OnPropertyChanged("CurrentItem");
            }
        }

        /// <summary>
        /// The path of the picture shown; null when the list is empty.
        /// </summary>
        public string CurrentItem
        {
            // A position outside the list also gives null: position 5 with 3 pictures shows
            // nothing.
            get { return _currentPosition >= 0 && _currentPosition < _source.Count ? _source[_currentPosition] : null; }
        }

        public TimeSpan SlideDuration { get; set; }

        public bool IsRunning { get { return _timer.IsEnabled; } }

        public void Run()
        {
            // The interval is read only here, so a changed SlideDuration takes effect at the next
            // Run.
            _timer.Interval = SlideDuration;
            _timer.Start();
        }

        public void Stop()
        {
            _timer.Stop();
        }

        public override bool Shutdown()
        {
            Stop();
            return base.Shutdown();
        }
    }

    /// <summary>
    /// Shows the picture a MediaPlayerModel plays, filling the view.
    /// </summary>
    public class MediaPlayerView : UserControlView
    {
        private readonly Image _image = new Image();

        public MediaPlayerView()
        {
            Content = _image;
            // A DataContext that is not a MediaPlayerModel counts as null, so the view detaches
            // from the old model and clears the picture.
            DataContextChanged += (s, e) => Attach(e.OldValue as MediaPlayerModel, e.NewValue as MediaPlayerModel);
        }

        private void Attach(MediaPlayerModel oldModel, MediaPlayerModel newModel)
        {
            if (oldModel != null)
                oldModel.PropertyChanged -= OnModelPropertyChanged;
            if (newModel != null)
                newModel.PropertyChanged += OnModelPropertyChanged;
            ShowCurrentItem(newModel);
        }

        private void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentItem")
                ShowCurrentItem(sender as MediaPlayerModel);
        }

        private void ShowCurrentItem(MediaPlayerModel model)
        {
            string path = model == null ? null : model.CurrentItem;
            _image.Source = string.IsNullOrEmpty(path) ? null : new BitmapImage(new Uri(path));
        }
    }

    public class MediaPlayerViewFactory : IViewFactory
    {
        /// <summary>
        /// The view is made without the model and picks it up through DataContextChanged.
        /// </summary>
        public IView Create(IModel model, MvViewHint hint)
        {
            return new MediaPlayerView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return model is MediaPlayerModel ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }
}
