/*
 * Wraps a FontAttributesControl as a framework view. The constructor builds the control from the
 * model, and setting Model later rebinds the control's DataContext. Shutdown detaches the control
 * from its model and drops it.
 */
using System.Windows;
using System.ComponentModel;
using System.Windows.Data;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    public class FontAttributesView : View, IFontAttributesView
    {
        public string Description
        {
            get { return "Font Attributes View"; }
        }

        public override string ViewName
        {
            get { return "FontAttributes"; }
        }

        public override FrameworkElement UIElement
        {
            get { return _UserControl; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // The control binds to whatever the inherited Model getter returns after
                // base.Model is assigned.
                _UserControl.DataContext = Model;
            }
        }

        public override void Shutdown()
        {
            MemDebug.ShouldCollect(this, "TitleEditorModel", typeof(FontAttributesView).Name + " View");
            MemDebug.ShouldCollect(_UserControl, "TitleEditorModel", typeof(FontAttributesView).Name + " Control");
            // Bindings and DataContext are cleared before the reference is dropped, so the control
            // no longer refers to the model; UIElement returns null after Shutdown.
            BindingOperations.ClearAllBindings(_UserControl);
            _UserControl.DataContext = null;
            _UserControl = null;
            base.Shutdown();
        }

        public FontAttributesView(IModel model)
        {
            _UserControl = new FontAttributesControl(model);
        }

        FontAttributesControl _UserControl;
    }
}
