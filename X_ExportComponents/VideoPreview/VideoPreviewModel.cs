/*
 * Keeps a preview player showing the export model's document and gives the export the range marked
 * in it. Initialize finds the root ExportModel, creates the published player model, nests it and
 * subscribes to the export model's changes. Shutdown removes that subscription, so Initialize must
 * run first. A new export Document reloads the player. UnloadPlayer and ReloadPlayer detach and
 * reattach the document, and each raises a change of PreviewMediaPlayerModel.
 */
using System;
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Export.VideoPreview
{
    /// <summary>
    /// The preview of the exported document.
    /// </summary>
    public interface IVideoPreviewModel : INotifyPropertyChanged
    {
        IPreviewMediaPlayerModel PreviewMediaPlayerModel { get; }

        /// <summary>
        /// Gives the export the range marked in the player.
        /// </summary>
        void ForceSetMarkInOut();

        void UnloadPlayer();
        void ReloadPlayer();
    }

    /// <summary>
    /// Plays the export model's document in the preview player (the player model the program
    /// publishes), and gives the export the range the user marked in it.
    /// </summary>
    public class VideoPreviewModel : Model, IVideoPreviewModel
    {
        private IPreviewMediaPlayerModel _player;
        private ExportModel _exportModel;

        public string Description
        {
            get { return "Video preview model"; }
        }

        public IPreviewMediaPlayerModel PreviewMediaPlayerModel
        {
            get { return _player; }
        }

        public override void Initialize(MVCInfo info)
        {
            // Both lookups throw instead of continuing, because every other member uses
            // _exportModel and _player without null checks.
            _exportModel = FindRootModel() as ExportModel;
            if (_exportModel == null)
            {
                throw new InvalidOperationException("Can't get ExportModel");
            }
            _player = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();
            if (_player == null)
            {
                throw new InvalidOperationException("Can't get the preview player model");
            }
            AddNestedModel(_player);
            // Subscribed before base.Initialize; Shutdown unsubscribes through _exportModel, which
            // is null if Initialize never ran.
            _exportModel.PropertyChanged += OnExportModelPropertyChanged;
            base.Initialize(info);
        }

        public override bool Shutdown()
        {
            _exportModel.PropertyChanged -= OnExportModelPropertyChanged;
            return base.Shutdown();
        }

        private void OnExportModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Document")
            {
                ReloadPlayer();
            }
        }

        /// <summary>
        /// The whole document when nothing is marked.
        /// </summary>
        public void ForceSetMarkInOut()
        {
            ITransportModel transport = _player.M_Transport;
            // A mark counts only when it is enabled and MarkOut is strictly after MarkIn. For
            // example, MarkIn 5s with MarkOut 5s exports from Zero to Duration.
            bool marked = transport.IsMarkInOutEnabled && transport.MarkOut > transport.MarkIn;
            _exportModel.ExecuteSelectMarkInOutCommand(marked ? transport.MarkIn : MTime.Zero, marked ? transport.MarkOut : transport.Duration);
        }

        public void UnloadPlayer()
        {
            _player.Stop();
            _player.SetDocument(null);
            // The player instance is unchanged, but the notification makes bindings read it again
            // after its document changed.
            OnPropertyChanged("PreviewMediaPlayerModel");
        }

        public void ReloadPlayer()
        {
            _player.SetDocument(_exportModel.Document);
            OnPropertyChanged("PreviewMediaPlayerModel");
        }
    }
}
