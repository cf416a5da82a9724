/*
 * Keeps a single player model and view for the window, built on the first load and reused
 * afterwards, so that later loads only swap the document. The reload button is enabled only for
 * the two states in which the generated movie is outdated. Clicking it stops playback and then
 * raises InputReloadNeed. Closing the window stops playback and shuts down the view and the model,
 * but only if a load ever created them.
 */
using System;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Smart
{
    /// <summary>
    /// Plays the movie the smart generator made. While the project has changed since, its Update
    /// button asks the bar tool (InputReloadNeed) to make the movie again.
    /// </summary>
    public partial class PreviewWindow : BraverenWindow
    {
        private IPreviewMediaPlayerModel _previewModel;
        private IView _previewView;

        public event EventHandler InputReloadNeed;

        public PreviewWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Loads the generated document into the player, shows the window and plays. Background
        /// rendering of the preview is the engine's player's own.
        /// </summary>
        public void LoadPlayableData(uint documentId, bool enableBGRender)
        {
            IDocument document = PublicInterface.Get<IDocumentManager>().GetDocument(documentId);
            // The player is built only on the first call. Its view goes into playerBorder, and
            // later calls reuse both.
            if (_previewModel == null)
            {
                _previewModel = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();
                _previewModel.Initialize(new MVCInfo());
                _previewView = ModelViewManager.GetView(_previewModel, new MvViewHint(MvExpertLevel.Rookie, "Inlay"));
                _previewView.Initialize(new MVCInfo());
                playerBorder.Child = _previewView.UIElement;
            }
            _previewModel.SetDocument(document);
            // An already open window is not shown again. A repeated load just replaces the
            // document and plays it.
            if (!IsVisible)
            {
                Owner = Application.Current.MainWindow;
                Show();
            }
            _previewModel.Play();
        }

        public void UpdatePreview(TransformationResult transformationResult, SmartDocumetState state)
        {
            SeSmartDocumetState(state);
        }

        public void SeSmartDocumetState(SmartDocumetState state)
        {
            // For example, NotReady or ParametersChanged enables the button, and any other state
            // disables it.
            reloadButton.IsEnabled = state == SmartDocumetState.NotReady || state == SmartDocumetState.ParametersChanged;
        }

        public void CancelBackgroundRendering()
        {
            if (_previewModel != null && _previewModel.IsPlaying)
            {
                _previewModel.Stop();
            }
        }

        private void OnReload_Click(object sender, RoutedEventArgs e)
        {
            CancelBackgroundRendering();
            if (InputReloadNeed != null)
            {
                InputReloadNeed(this, EventArgs.Empty);
            }
        }

        private void OnClosed(object sender, EventArgs e)
        {
            // If no document was ever loaded, there is no player to stop or shut down.
            if (_previewModel == null)
                return;
            CancelBackgroundRendering();
            _previewView.Shutdown();
            _previewModel.Shutdown();
        }
    }
}
