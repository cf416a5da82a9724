/*
 * Transport view for DVD menus that creates its own transport control. After the base class builds
 * its child views, it asks the view manager for an expert-level view hinted "DVDTransport" for the
 * shared preview model, then nests that view and records it as the transport view.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// Contains the transport view parts of the UI.
    /// </summary>
    public class DVDMenuTransportView : CommonTransportView
    {
        #region Constructors

        public DVDMenuTransportView()
        {
            this._userControl = new DVDMenuTransportControl();
        }
        #endregion      

        #region constants
        public override string ViewName
        {
            get { return "DVDMenuTransportView"; }
        }

        public override string TransportType
        {
            get { return "DVDMenu"; }
        }
        #endregion

        #region View methods

        /// <summary>
        /// From the parent class so it can add 'TransportView' child.
        /// </summary>
        public override void CreateChildViews() 
        {
            base.CreateChildViews();
            IView transportView = ModelViewManager.GetView(GenericPreviewModel, new MvViewHint(MvExpertLevel.Expert, "DVDTransport"));

            // When no view comes back, nothing is nested and TransportView keeps whatever value
            // the base class gave it.
            if (null != transportView)
            {
                this.AddNestedView(transportView);
                this.TransportView = transportView;
            }

        }
        #endregion
    }
}
