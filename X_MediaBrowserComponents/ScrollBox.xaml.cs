/*
 * Fades this control in while an attached ScrollViewer keeps scrolling and fades it out once
 * scrolling pauses. Setting the ScrollViewer property moves the ScrollChanged subscription from
 * the old viewer to the new one. OnScrollChanged treats events less than 300 ms apart as one
 * continuous scroll. Once such a scroll has lasted longer than ActivationDelay seconds and Text is
 * non-empty, it fades the box in, marks it active and starts a timer. That timer ticks every 300
 * ms. When no scroll event has come for more than 300 ms, it fades the box out, resets the state
 * and stops itself.
 */
#pragma warning disable 1591

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    using System;
    using System.Windows;
    using System.Windows.Media.Animation;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for ScrollBox.xaml
    /// </summary>
    internal partial class ScrollBox : UserControl
    {
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// A change to Text triggers remeasure, rearrange and rerender. With the null default the
        /// box never shows, because OnScrollChanged requires a non-empty Text.
        /// </summary>
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ScrollBox), 
            new FrameworkPropertyMetadata((string)null,
                FrameworkPropertyMetadataOptions.AffectsMeasure | FrameworkPropertyMetadataOptions.AffectsArrange | FrameworkPropertyMetadataOptions.AffectsRender));

        #region ScrollViewer Property

        public ScrollViewer ScrollViewer
        {
            get { return (ScrollViewer)GetValue(ScrollViewerProperty); }
            set { SetValue(ScrollViewerProperty, value); }
        }
        
        public static readonly DependencyProperty ScrollViewerProperty =
            DependencyProperty.Register("ScrollViewer", typeof(ScrollViewer), typeof(ScrollBox), 
            new PropertyMetadata(OnScrollViewerPropertyChanged
                ));

        /// <summary>
        /// The old viewer is detached before the new one is attached, so only the current viewer
        /// drives the box; setting the property to null just unsubscribes, because both helpers
        /// ignore null.
        /// </summary>
        internal static void OnScrollViewerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScrollBox box = d as ScrollBox;

            box.ReleaseHandler(e.OldValue as ScrollViewer);
            box.InstallHandler(e.NewValue as ScrollViewer);
        }
        #endregion

        bool _scrollBoxActive = false;
        /// <summary>
        /// Measured in seconds, since it is compared with TotalSeconds of the scroll duration.
        /// </summary>
        double _activationDelay = 0.0;

        public Boolean IsActive
        {
            get { return _scrollBoxActive; }
        }

        public double ActivationDelay
        {
            get { return _activationDelay; }
            set { _activationDelay = value; }
        }

        public ScrollBox()
        {
            InitializeComponent();

        }

        void InstallHandler(ScrollViewer sv)
        {
            if (sv != null)
            {
                sv.ScrollChanged += OnScrollChanged;
            }
        }

        void ReleaseHandler(ScrollViewer sv)
        {
            if (sv != null)
            {
                sv.ScrollChanged -= OnScrollChanged;
            }
        }

        /// <summary>
        /// A zero-tick timestamp means "not set": no previous scroll event, or no continuous scroll
        /// in progress.
        /// </summary>
        DateTime _lastScrollTimeStamp = new DateTime(0);
        DateTime _scrollStartTimeStamp = new DateTime(0);
        TimeSpan _continuousScrollLimit = TimeSpan.FromMilliseconds(300.0);

        internal void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            DateTime now = DateTime.Now;
            
            // Example with events at 0, 100 and 250 ms: the first only records its time, the
            // second (gap 100 ms) starts the scroll at 100, and the third measures 0.15 s from
            // that start. A gap of 300 ms or more resets the start.
            if (_lastScrollTimeStamp.Ticks > 0 && now - _lastScrollTimeStamp < _continuousScrollLimit)
            {
                if (_scrollStartTimeStamp.Ticks == 0)
                {
                    _scrollStartTimeStamp = now;
                }
                
                // The active flag keeps a second timer from starting and the fade-in from
                // restarting while the box is already shown.
                if ((now - _scrollStartTimeStamp).TotalSeconds > _activationDelay && 
                    _scrollBoxActive == false &&
                    !String.IsNullOrEmpty(Text))
                {
                    ShowScrollBox();
                    StartScrollBoxTimer();
                    _scrollBoxActive = true;
                }
                
            }
            else
            {
                _scrollStartTimeStamp = new DateTime(0);
            }
            
            _lastScrollTimeStamp = now;
        }

        /// <summary>
        /// A new timer is created for each activation and stops itself in its tick handler; the
        /// active flag is cleared only there, so no new timer starts while one is still running.
        /// </summary>
        void StartScrollBoxTimer()
        {
            System.Windows.Threading.DispatcherTimer timer = new System.Windows.Threading.DispatcherTimer();
            
            timer.Tick += new EventHandler(OnScrollBoxTimerTick);
            timer.Interval = TimeSpan.FromMilliseconds(300.0);
            timer.Start();
            
        }

        void OnScrollBoxTimerTick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;

            // Example: the last scroll event is at 1000 ms. A tick at 1200 ms sees 200 ms and
            // keeps the box; a tick at 1500 ms sees 500 ms and hides it.
            if (now - _lastScrollTimeStamp > _continuousScrollLimit)
            {
                HideScrollBox();
                _scrollBoxActive = false;
                // Clearing the start means the next scroll must again last longer than
                // ActivationDelay before the box reappears.
                _scrollStartTimeStamp = new DateTime(0);
                
                System.Windows.Threading.DispatcherTimer timer = (sender as System.Windows.Threading.DispatcherTimer);
                timer.Stop();
            }
        }

        void ShowScrollBox()
        {
            DoubleAnimation anim = new DoubleAnimation();
            anim.From = 0.0;
            anim.To = 1.0;
            anim.Duration = TimeSpan.FromSeconds(0.5);
            // HoldEnd keeps Opacity at 1 after the half-second fade until the fade-out replaces
            // the animation.
            anim.FillBehavior = FillBehavior.HoldEnd;

            this.BeginAnimation(OpacityProperty, anim);
        }

        void HideScrollBox()
        {
            DoubleAnimation anim = new DoubleAnimation();
            anim.From = 1.0;
            anim.To = 0.0;
            anim.Duration = TimeSpan.FromSeconds(0.2);
            // With Stop, Opacity falls back to its non-animated value once the 0.2 s fade ends.
            anim.FillBehavior = FillBehavior.Stop;

            this.BeginAnimation(OpacityProperty, anim);
        }
    }
}
