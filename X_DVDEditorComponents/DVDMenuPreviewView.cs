using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using System.ComponentModel;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// class representing the DVD menu preview View.
    /// </summary>
    public class DVDMenuPreviewView : GenericPreviewView
    {
        /// <summary>
        /// Cache for the translated "no menus" text, filled on first read.
        /// </summary>
        private string _nothingString;

        /// <summary>
        /// Constructor - defines the views user control.
        /// </summary>
        public DVDMenuPreviewView()
        {
            _userControl = new GenericPreviewControl();
        }

        /// <summary>
        /// The name of the view.
        /// </summary>
        public override string ViewName
        {
            get
            {
                return "DVDPreviewView";
            }
        }

        /// <summary>
        /// Create child views.
        /// </summary>
        public override void CreateChildViews()
        {
            base.CreateChildViews();

            // Null when the model is not a DVDMenuPreviewModel; GetView then receives null.
            DVDMenuPreviewModel dvdPreviewModel = this.Model as DVDMenuPreviewModel;

            // Either nested view may be missing; each one is only attached and stored when a
            // factory supplies it.
            IView inlayView = ModelViewManager.GetView(dvdPreviewModel, new MvViewHint(MvExpertLevel.Expert, "DVDInlay"));

            if (inlayView != null)
            {
                this.AddNestedView(inlayView);
                this.InlayView = inlayView;
            }

            IView transportView = ModelViewManager.GetView(dvdPreviewModel, new MvViewHint(MvExpertLevel.Expert, "DVDMenuTransport"));

            if (transportView != null)
            {
                this.AddNestedView(transportView);
                this.TransportView = transportView;
            }
        }

        /// <summary>
        /// Handles model property change events.
        /// </summary>
        /// <param name="sender">Source of this event.</param>
        /// <param name="e">Event argument.</param>
        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);

            // IsSourceSelected is computed from the model's IsAssetLoaded, so bindings only
            // refresh if the change is forwarded under the new name.
            switch (e.PropertyName)
            {
                case "IsAssetLoaded":
                    OnPropertyChanged("IsSourceSelected");
                    break;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the dvd menu parts are visible.
        /// </summary>
        public override bool IsDvdMenuPartsVisible
        {
            // Fixed values that switch the shared preview into disc menu mode: menu parts and
            // parent menu button shown, time control and full screen button hidden.
            get { return true; }
        }

        /// <summary>
        /// Determines whether the full screen button is shown.
        /// </summary>
        public override bool HideFullScreenButton
        {
            get { return true; }
        }

        /// <summary>
        /// Gets if the time control is visible.
        /// </summary>
        public override bool IsTimeControlVisible
        {
            get { return false; }
        }

        /// <summary>
        /// Gets if the parent menu button is visible.
        /// </summary>
        public override bool IsMenuButtonVisible
        {
            get { return true; }
        }

        /// <summary>
        /// Gets the nothing selected string.
        /// </summary>
        public override string NothingSelectedMessage
        {
            get
            {
                // Looked up again while the result is null or empty, so a missing translation is
                // retried on each read.
                if (string.IsNullOrEmpty(_nothingString))
                {
                    _nothingString = StringTranslator.GetString("DVD.Preview.DVDMenuPreviewNoMenus");
                }
                return _nothingString;
            }
        }

        /// <summary>
        /// Returns whether an asset is selected in the preview.
        /// </summary>
        public override bool IsSourceSelected
        {
            get
            {
                // Throws InvalidCastException if the preview model does not implement
                // IPreviewMediaPlayerModel.
                return ((IPreviewMediaPlayerModel)this.GenericPreviewModel).IsAssetLoaded;
            }
        }
    }
}
