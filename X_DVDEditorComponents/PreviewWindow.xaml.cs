/*
 * Shows one modeless preview of a DVD document at a time. ShowPreview builds the window only when
 * none is open; InitSource creates a preview player model and three views for the player, scrubber
 * and transport controls, places them in the window's borders, then copies the mark points and
 * rewinds the transport. Closing stops playback, shuts the views and model down, and clears the
 * static reference so the next call builds a fresh window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using System.Windows.Threading;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// Interaction logic for PreviewWindow.xaml
    /// </summary>
    public partial class PreviewWindow : BraverenWindow
    {
        private IPreviewMediaPlayerModel _previewModel = null;
        private IView _previewView = null;
        private IView _scrubberView = null;
        private IView _transportView = null;

        /// <summary>
        /// Non-null while a preview is open, so further ShowPreview calls do nothing; OnClosed
        /// clears it.
        /// </summary>
        private static PreviewWindow _previewWindow = null;

        private ModelCommand _fullScreenCommand;

        public PreviewWindow()
        {
            InitializeComponent();
            DataContext = this;
            _fullScreenCommand = new ModelCommand(ExecuteFullScreen, null);
        }

        public static void ShowPreview(IDocument source)
        {
            if (_previewWindow == null)
            {
                _previewWindow = new PreviewWindow();
                _previewWindow.Owner = Application.Current.MainWindow;
                _previewWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                _previewWindow.InitSource(source);
                _previewWindow.Show();
            }
        }

        /// <summary>
        /// All three views are placed before the transport check, so a false result still leaves
        /// them on screen, but without marks or a start position; ShowPreview ignores the result.
        /// </summary>
        public bool InitSource(IDocument source)
        {
            _previewModel = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();

            _previewModel.Initialize(new MVCInfo());
            _previewModel.M_Player.EnableDoubleClick = true;

            _previewModel.SetDocument(source, new CustomPlayerInfo(PlayerType.DVD));

            _previewView = ModelViewManager.GetView(_previewModel, new MvViewHint(MvExpertLevel.Expert, "Inlay"));
            _previewView.Initialize(new MVCInfo());

            playerBorder.Child = (UIElement)_previewView.UIElement;

            _scrubberView = ModelViewManager.GetView(_previewModel, new MvViewHint(MvExpertLevel.Expert, "Transport"));
            _scrubberView.Initialize(new MVCInfo());

            scrubberBorder.Child = (UIElement)_scrubberView.UIElement;

            _transportView = ModelViewManager.GetView(_previewModel.M_Transport, new MvViewHint(MvExpertLevel.Expert, "DVDPreviewControls"));
            _transportView.Initialize(new MVCInfo());

            transportBorder.Child = (UIElement)_transportView.UIElement;

            if (_previewModel.M_Transport == null
            || _previewModel.M_Transport.Player == null)
            {
                
                return false;
            }
            // Copies the model's mark in and mark out onto the transport, then moves the transport
            // to the player's start.
            _previewModel.M_Transport.MarkIn = _previewModel.MarkIn;

            _previewModel.M_Transport.MarkOut = _previewModel.MarkOut;

            _previewModel.M_Transport.Position = _previewModel.M_Transport.Player.Start;

            return true;
        }

        /// <summary>
        /// Stops playback only when a transport with a player exists and is playing. Then it shuts
        /// the views down in reverse order of creation, the model last, and frees the
        /// single-instance slot.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            if (_previewModel.M_Transport != null
            && _previewModel.M_Transport.Player != null && _previewModel.IsPlaying)
            {
                _previewModel.Stop();
            }
            _transportView.Shutdown();
            _scrubberView.Shutdown();
            _previewView.Shutdown();
            _previewModel.Shutdown();
            _previewWindow = null;
        }

        public ICommand FullScreenCommand { get { return _fullScreenCommand; } }
        /// <summary>
        /// Only turns full screen on; before InitSource has run there is no model, so the call does
        /// nothing.
        /// </summary>
        private void ExecuteFullScreen(object parameter)
        {
            if (_previewModel != null)
                _previewModel.M_Player.IsFullScreen = true;
        }
    }
}
