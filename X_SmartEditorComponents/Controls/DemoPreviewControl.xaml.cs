/*
 * Plays a theme's demo file inside the control and shows a still image of it while idle. A small
 * state machine decides whether the preview player is playing, reset to the start, or shut down.
 * SetState drives it, and it is called from the Play and Stop buttons, from Unloaded and from
 * theme changes. The player model and its view are created lazily through PreviewElement and
 * discarded on Inactive, so each new play builds a fresh player for the current DemoPath. Opening
 * does the first image load and subscribes to the model's changes, and Closing removes that
 * subscription.
 */
using System;
using System.ComponentModel;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{   /// <summary>
    /// Interaction logic for DemoPreviewControl.xaml
    /// </summary>
    public partial class DemoPreviewControl : System.Windows.Controls.UserControl, IToolObserver
    {
        #region Data members
        private IPreviewMediaPlayerModel _previewModel;
        private IView                    _previewView;
        /// <summary>
        /// Starts as Uninitialized, the enum's default value, so the first SetState call with any
        /// other state always runs its transition.
        /// </summary>
        private State                    _state;
        private IMediaImportAccess       _mediaImportAccess;

        public enum State
        {
            Uninitialized,
            Inactive,
            ReadyReset,
            Playing
        }
        #endregion

        #region Smart Model

        private SmartModel SmartModel
        {
            get
            {
                if (DataContext != null)
                    return DataContext as SmartModel;
                return null;
            }
        }

        #endregion

        public DemoPreviewControl()
        {
            InitializeComponent();
            _mediaImportAccess = PublicInterface.Get<IMediaImportAccess>();
        }

        /// <summary>
        /// Runs the side effects for entering a state and records the state only afterwards, and a
        /// request for the current state does nothing. Because _state still holds the old value
        /// while the switch runs, the nested SetState(Inactive) from ShowPreview sees a real
        /// change. That call shuts the old player down before Playing is stored.
        /// </summary>
        private void SetState(State state)
        {
            if (_state == state) 
            {
                return;
            }

            switch (state)
            {
                case State.Inactive:
                    HidePreview();
                    Shutdown();
                    break;
                case State.ReadyReset:
                    ResetToStart();
                    HidePreview();
                    break;
                case State.Playing:
                    ShowPreview();
                    Play();
                    break;
                default:
                    break;
            }

            _state = state;
        }
        private void Play()
        {
            if (_previewModel == null)
                return;

            _previewModel.Play();
            demoImage.Visibility = System.Windows.Visibility.Hidden;
            playButton.Visibility = System.Windows.Visibility.Hidden;
            stopButton.Visibility = System.Windows.Visibility.Visible;
        }
        private void ResetToStart()
        {
            // No player exists before the first play or after Shutdown, so there is nothing to
            // reset, and the buttons keep their current visibility.
            if (_previewModel == null)
                return;

            _previewModel.Stop();
            // Rewinding after the stop means the next Play starts from the beginning of the demo.
            _previewModel.M_Transport.Position = MTime.Zero;

            demoImage.Visibility = System.Windows.Visibility.Visible;
            playButton.Visibility = System.Windows.Visibility.Visible;
            stopButton.Visibility = System.Windows.Visibility.Hidden;
        }
        private void Stop()
        {
            if (_previewModel == null)
                return;

            _previewModel.Stop();
        }

        /// <summary>
        /// Errors from the player's own shutdown are swallowed so that the references are always
        /// cleared. With both references null, the next read of PreviewElement builds a new model
        /// and view.
        /// </summary>
        private void Shutdown()
        {
            if (_previewModel != null)
            {
                try
                {
                    _previewModel.Shutdown();
                }
                catch (Exception) { }
                _previewModel = null;
            }
            _previewView = null;
        }

        /// <summary>
        /// Builds the model and view on first read and caches only the view. If any step throws,
        /// the getter returns null and caches nothing, so the next read tries again and the holder
        /// is left empty.
        /// </summary>
        private System.Windows.UIElement PreviewElement
        {
            get
            {
                if (_previewView == null)
                {
                    try
                    {
                        InitPreviewModel();
                        _previewModel.SetFile(SmartModel.DemoPath);
                        _previewView = ModelViewManager.GetView(_previewModel, new MvViewHint(MvExpertLevel.Rookie, "Inlay"));
                        _previewView.Initialize(new MVCInfo());
                    }
                    catch
                    {
                        return null;
                    }
                }

                return _previewView.UIElement;
            }
        }

        private void InitPreviewModel()
        {
            if (_previewModel != null)
            {
                return;
            }

            _previewModel = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();
            _previewModel.M_Player.EnableDoubleClick = true;
            _previewModel.Initialize(new MVCInfo());
        }

        /// <summary>
        /// Entering Playing from, for example, ReadyReset first goes to Inactive, which hides and
        /// shuts down any old player. PreviewElement then builds a new one for the current
        /// DemoPath. If the control is already Inactive, that nested call returns at once.
        /// </summary>
        private void ShowPreview()
        {
            // this is a little odd, but we need this state to stop the preview engine and release resources
            SetState(State.Inactive);
            previewHolder.Child = PreviewElement;
            previewHolder.Visibility = System.Windows.Visibility.Visible;
        }

        private void HidePreview()
        {
            previewHolder.Child = null;
            previewHolder.Visibility = System.Windows.Visibility.Collapsed;
        }

        #region UI Event Handlers

        private void PlayButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            playButton.Visibility = System.Windows.Visibility.Hidden;
            stopButton.Visibility = System.Windows.Visibility.Visible;
            SetState(State.Playing);
        }

        private void StopButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            playButton.Visibility = System.Windows.Visibility.Visible;
            stopButton.Visibility = System.Windows.Visibility.Hidden;
            SetState(State.ReadyReset);
        }

        private void OnUserControl_Unloaded(object sender, System.Windows.RoutedEventArgs e)
        {
            SetState(State.Inactive);
        }
        #endregion

        private void ReloadDemoImage()
        {
            // Without a demo path there is no image to load, so the state and the image stay as
            // they were.
            if (SmartModel.DemoPath == null)
            {
                return;
            }

            // Move to a started state
            SetState(State.ReadyReset); 
            // The switch to ReadyReset just before this stops any playing demo, since the theme it
            // showed may have changed.
            IMediaObject mediaObject = _mediaImportAccess.GetMediaObjectForFile(SmartModel.DemoPath);

            if (mediaObject != null)
            {
                IImageSource imageSource = mediaObject.As<IImageSource>();
                demoImage.SourceObject = imageSource;
            }
            else
            {
                Dbg.Write(DbgLevel.Error, "DemoPreviewControl.ReloadDemoImage", "Thubnails generation error for " + SmartModel.DemoPath);
                // The image is cleared rather than left showing the previous theme's picture.
                demoImage.SourceObject = null;
            }
        }

        /// <summary>
        /// Only a theme change reloads the image, and every other model property is ignored.
        /// </summary>
        private void SmartModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case "ThemeCurrentIndex":
                    ReloadDemoImage();
                    break;
                default:
                    break;
            }
        }

        #region IToolObserver Members

        public void Opening()
        {
            ReloadDemoImage();
            SmartModel.PropertyChanged += new PropertyChangedEventHandler(SmartModel_PropertyChanged);
        }

        public void Closing()
        {
            // A new delegate for the same method on the same instance compares equal, so this
            // removes the handler that Opening added.
            SmartModel.PropertyChanged -= new PropertyChangedEventHandler(SmartModel_PropertyChanged);
        }

        #endregion
    }
}
