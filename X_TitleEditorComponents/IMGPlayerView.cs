/*
 * Hosts an inlay player view next to a resolution control and connects the player to two models.
 * Changes to its own IMGPlayerModel are watched: a ResolutionEditMode change opens the resolution
 * dialog and returns the chosen format to the model. The inlay player's model is also watched: an
 * IsFullScreen change attaches or removes a transport overlay, and hovering that overlay moves the
 * player away from or back to its natural position. Initialize must run before inlay events
 * arrive, and Shutdown detaches both subscriptions.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using System.Linq;
using System.Windows;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// This shows the player (inlay view) with the resolution control
    /// </summary>
    public abstract class IMGPlayerView : View, IIMGPlayerView
    {
        /// <summary>
        /// Set in Initialize from the child view named BasePlayer; subclasses place its UI element
        /// and read its Preview element.
        /// </summary>
        protected IBasePlayerView _inlayView;
        protected IModel _inlayModel;

        private IMGPlayerModel _model;
        public override IModel Model
        {
            set
            {
                base.Model = value;
                // Detaches from the previous model first so a replaced model no longer calls into
                // this view; assigning null, as Shutdown does, only detaches.
                if (_model != null)
                    _model.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler(OnIMGPlayerModel_PropertyChanged);

                // A model of any other type leaves _model null, so no handler is attached and the
                // command handlers below do nothing.
                _model = value as IMGPlayerModel;
                if (_model != null)
                    _model.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnIMGPlayerModel_PropertyChanged);
            }
        }

        void OnIMGPlayerModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any change of this property opens the dialog, whatever its new value, and the
            // dialog's result is always passed back to the model.
            if (e.PropertyName == "ResolutionEditMode")
            {
                if (_model != null)
                {
                    Braveren.TaltaNia.VideoFormat val = MovieEditorComponents.ResolutionControlDialog.RunDialog(_model.VideoFormat, Model);
                    _model.UpdateVideoFormatCommand(val);
                }
            }
        }

        public override FrameworkElement GetElementByName(string name)
        {
            return null;
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            // Precondition: a BasePlayer view implementing IBasePlayerView must exist, or the next
            // line dereferences null.
            _inlayView = FindView("BasePlayer", true) as IBasePlayerView;

            _inlayModel = _inlayView.Model;
            _inlayModel.PropertyChanged += new PropertyChangedEventHandler(OnBasePlayerPropertyChanged);
        }

        public override void Shutdown()
        {
            MemDebug.ShouldCollect(this, "TitleEditorModel", typeof(IMGPlayerView).Name + " View");
            base.Shutdown();
            
            if (_inlayModel != null)
            {
                // A new delegate removes the earlier one because delegates compare equal by target
                // and method.
                _inlayModel.PropertyChanged -= new PropertyChangedEventHandler(OnBasePlayerPropertyChanged);
                _inlayModel = null;
            }

            // Runs the Model setter with null, which detaches OnIMGPlayerModel_PropertyChanged.
            Model = null;
        }

        void OnBasePlayerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IBasePlayerModel inlayModel = sender as IBasePlayerModel;

            if (e.PropertyName == "IsFullScreen")
            {
                bool isFullScreenPlayback = inlayModel.IsFullScreen;
                IMGPlayerModel mgModel = Model as IMGPlayerModel;
                // A transport view is fetched and initialized on every IsFullScreen change, in
                // both the entering and leaving branches.
                IView inlayViewForOverlay = ModelViewManager.GetView(mgModel.TransportModel, new MvViewHint(MvExpertLevel.Expert, "Inlay"));
                inlayViewForOverlay.Initialize(new MVCInfo());

                if (isFullScreenPlayback)
                {
                    // Hook up overlay from transport window
                    _inlayView.OverlayControlView = inlayViewForOverlay;
                    // Entering the overlay leaves the natural position and leaving it restores
                    // that position.
                    inlayViewForOverlay.UIElement.MouseEnter += new System.Windows.Input.MouseEventHandler(OnMouseEnterTransportView);
                    inlayViewForOverlay.UIElement.MouseLeave += new System.Windows.Input.MouseEventHandler(OnMouseLeaveTransportView);
                }
                else
                {
                    // Go back to the normal state of the player
                    inlayViewForOverlay.UIElement.MouseEnter -= new System.Windows.Input.MouseEventHandler(OnMouseEnterTransportView);
                    inlayViewForOverlay.UIElement.MouseLeave -= new System.Windows.Input.MouseEventHandler(OnMouseLeaveTransportView);
                    // Removing the overlay returns the player to its normal, non-full-screen
                    // layout.
                    _inlayView.OverlayControlView = null;
                }
            }
        }

        void OnMouseEnterTransportView(object sender, MouseEventArgs e)
        {
            // Mouse events can still arrive after Shutdown has cleared the model.
            if (_model != null)
            {
                _model.LeaveNaturalPositionCommand();
            }
        }

        void OnMouseLeaveTransportView(object sender, MouseEventArgs e)
        {
            if (_model != null)
            {
                _model.SetNaturalPositionCommand();
            }
        }
    }
}
