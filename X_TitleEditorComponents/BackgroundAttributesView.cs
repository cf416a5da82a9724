/*
 * Presents a background attributes model through a BackgroundAttributesViewControl created in the
 * constructor, exposes that control as the view's UI element, and keeps the control's DataContext
 * in step with the model. Shutdown undoes this in order: memory-tracking registration, binding
 * removal, then releasing the control.
 */
using System.Windows;
using System.Windows.Data;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    public class BackgroundAttributesView : View, IBackgroundAttributesView
    {
        #region Data Members

        // Representing the UI Sets
        private BackgroundAttributesViewControl _UserControl;

        #endregion

        #region IBackgroundAttributesView Members

        public string Description { get { return "Background Attributes View"; } }

        public override string ViewName
        {
            get { return "BackgroundAttributes"; }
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
                // The control's bindings resolve against the value the base setter stored, which
                // is read back through this.Model.
                _UserControl.DataContext = this.Model;
            }
        }

        public override void Shutdown()
        {
            MemDebug.ShouldCollect(this, "TitleEditorModel", typeof(BackgroundAttributesView).Name + " View");
            MemDebug.ShouldCollect(_UserControl, "TitleEditorModel", typeof(BackgroundAttributesView).Name + " Control");

            // Bindings are cleared and the DataContext dropped before the field is nulled, so the
            // control keeps no reference to the model; after this, UIElement returns null.
            BindingOperations.ClearAllBindings(_UserControl);
            _UserControl.DataContext = null;
            _UserControl = null;
            base.Shutdown();
        }
        #endregion

        public BackgroundAttributesView(IModel model)
        {
            _UserControl = new BackgroundAttributesViewControl(model);
        }
    }
}
