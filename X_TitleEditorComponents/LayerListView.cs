/*
 * Wraps a LayerListViewControl as a framework view. The constructor builds the control from the
 * model the factory supplies. Initialize fetches the project-settings model from PublicInterface
 * and points the control back at this view. Shutdown undoes those links before releasing the
 * control.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    public class LayerListView : View, ILayerListView
    {
        private LayerListViewControl _UserControl = null;
        private IProjectSettingsInspectorControlPanelModel _projectsettings;
        public IProjectSettingsInspectorControlPanelModel ProjectSettings
        {
            get 
            {
                return _projectsettings;
            }
        }

        public string Description { get { return "Layer List View"; } }

        public override string ViewName
        {
            get { return "LayerList"; }
        }

        /// <summary>
        /// Stores the model in the base first, then reads it back through the base getter, so the
        /// control's DataContext matches what the view holds; setting it after Shutdown
        /// dereferences a null control.
        /// </summary>
        public override IModel Model
        {
            set
            {
                base.Model = value;
                _UserControl.DataContext = Model;
            }
        }

        /// <summary>
        /// MemDebug is called while both references still exist. Bindings, the control's View
        /// back-reference and its DataContext are then cleared so neither object keeps the other
        /// reachable; afterwards UIElement returns null.
        /// </summary>
        public override void Shutdown()
        {
            MemDebug.ShouldCollect(this, "TitleEditorModel", typeof(LayerListView).Name + " View");
            MemDebug.ShouldCollect(_UserControl, "TitleEditorModel", typeof(LayerListView).Name + " Control");

            BindingOperations.ClearAllBindings(_UserControl);
            _projectsettings = null;
            _UserControl.View = null;
            _UserControl.DataContext = null;
            _UserControl = null;
            base.Shutdown();
        }

        public override FrameworkElement UIElement
        {
            get { return _UserControl; }
        }

        public override FrameworkElement GetElementByName(string name)
        {
            return null;
        }

        /// <summary>
        /// Relies on the control made in the constructor, so it must follow construction and
        /// precede Shutdown.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            _projectsettings = PublicInterface.Get<IProjectSettingsInspectorControlPanelModel>();
            _UserControl.View = this;
            base.Initialize(info);
        }

        public override void CreateChildViews()
        {
            base.CreateChildViews();
        }

        // Model is provided by the Factory that creates this view
        public LayerListView(IModel model)
        {
            _UserControl = new LayerListViewControl(model);
        }

    }
}
