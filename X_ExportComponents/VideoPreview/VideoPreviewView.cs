using System.ComponentModel;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.Api;


namespace Braveren.NGStudio.EditorComponents.Export.VideoPreview
{
    /// <summary>
    /// View for the video preview area
    /// </summary>
    public class VideoPreviewView : View
    {
        /// <summary>
        /// The ID
        /// </summary>
        public const string ViewId = "VideoPreviewView";

        private IView _transportView;
        private IView _transportDVDView;
        private VideoPreviewControl _userControl;


        /// <summary>
        /// Constructor
        /// </summary>
        public VideoPreviewView()
        {
            // Created here rather than in Initialize, so UIElement is never null, even before
            // initialization.
            _userControl = new VideoPreviewControl();
        }


        /// <summary>
        /// Gets the model for this view
        /// </summary>
        public IVideoPreviewModel VideoPreviewModel
        {
            get
            {
                // Null when Model does not implement IVideoPreviewModel; Initialize, the update
                // and Shutdown dereference it without checks.
                return Model as IVideoPreviewModel;
            }
        }


        /// <summary>
        /// Gets the name for the view
        /// </summary>
        public override string ViewName
        {
            get
            {
                return ViewId;
            }
        }


        /// <summary>
        /// Gets the view's top UI Element
        /// </summary>
        public override FrameworkElement UIElement
        {
            get
            {
                return _userControl;
            }
        }


        /// <summary>
        /// Initializes the view
        /// </summary>
        /// <param name="info">Mvc info</param>
        public override void Initialize(MVCInfo info)
        {
            //set the control's data context to our view model
            _userControl.DataContext = Model;

            //add an event handler for the view model property changed event
            VideoPreviewModel.PropertyChanged += OnVideoPreviewModelPropertyChanged;

            //create the inlay for the model, add it as a nested view, and add it to the presenter
            IView inlayView =
                ModelViewManager.GetView(VideoPreviewModel.PreviewMediaPlayerModel,
                                         new MvViewHint(MvExpertLevel.Normal, "Inlay"));
            AddNestedView(inlayView);
            // The inlay stays in PlayerPresenter for the life of the view; only the scrubber area
            // is swapped.
            _userControl.PlayerPresenter.Content = inlayView.UIElement;

            //create the transport view, and add it as a nested view
            _transportView = ModelViewManager.GetView(
                VideoPreviewModel.PreviewMediaPlayerModel,
                new MvViewHint(MvExpertLevel.Normal, "TransportControls"));
            // Kept in a field although not shown yet; UpdateTransportControls swaps it in and out
            // of ScrubberPresenter.
            AddNestedView(_transportView);

            //create the transport DVD view, and add it as a nested view
            _transportDVDView = ModelViewManager.GetView(
                VideoPreviewModel.PreviewMediaPlayerModel.M_Transport,
                new MvViewHint(MvExpertLevel.Normal, "DVDInlay"));
            // This view is built from M_Transport, not from the player model as the other two are.
            AddNestedView(_transportDVDView);

            base.Initialize(info);

            //set the transport controls
            TransportView_Controls tv = FindView("Transport Controls", true) as TransportView_Controls;
            if (tv != null)
            {
                // The restrictions are combined as bit flags and replace any Elements value the
                // view already had.
                tv.Elements = TransportElements.Compact |
                              TransportElements.MarkInOut |
                              TransportElements.JogShuttle |
                              TransportElements.JogShuttle;

                ElromexTools.IPixieHandler pix = PublicInterface.Get<ElromexTools.IPixieHandler>();
                if (pix != null && !pix.IsFeatureEnabled(ElromexTools.PixieFeatureenum.ePixieFeature_SeekMarks))
                {
                    tv.Elements = tv.Elements & ~TransportElements.MarkInOut;
                }

                if (pix != null && !pix.IsFeatureEnabled(ElromexTools.PixieFeatureenum.ePixieFeature_VariableSpeed))
                {
                    tv.Elements = tv.Elements & ~TransportElements.JogShuttle;
                }
            }

            // The handler only runs on later changes, so the scrubber area is filled once here to
            // match the current mode.
            UpdateTransportControls();
        }


        /// <summary>
        /// Event handler for the view model's property changed event
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnVideoPreviewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Runs on every change whatever the property name, so the scrubber view is re-chosen
            // each time.
            UpdateTransportControls();
        }

        /// <summary>
        /// Updates the transport control based on the current state of the transport model
        /// </summary>
        private void UpdateTransportControls()
        {
            // Both transport fields are assigned only in Initialize, so this must not run before
            // Initialize.
            if (VideoPreviewModel.PreviewMediaPlayerModel.M_Transport.DVDMode)
            {
                _userControl.ScrubberPresenter.Content = _transportDVDView.UIElement;
            }
            else
            {
                _userControl.ScrubberPresenter.Content = _transportView.UIElement;
            }
        }


        /// <summary>
        /// Shuts down the view
        /// </summary>
        public override void Shutdown()
        {
            // Unsubscribes so the model stops calling into this view after shutdown; Model must
            // still be set here.
            VideoPreviewModel.PropertyChanged -= OnVideoPreviewModelPropertyChanged;
            base.Shutdown();
        }


        /// <summary>
        /// Creates the child views
        /// </summary>
        public override void CreateChildViews()
        {
            base.CreateChildViews();
        }
    }
}
