/*
 * A concrete IMGPlayerView that places the inlay player's UI element inside
 * TitlePlayerViewControl's InlayFrame. It also binds the inlay preview's Cursor to the model's
 * Cursor property. Initialize depends on the base class having found the inlay view first.
 * Shutdown removes this class's bindings before base.Shutdown clears the model.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Data;
using System.ComponentModel;

using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// This shows the player (inlay view) with the resolution control
    /// </summary>
    public class TitlePlayerView : IMGPlayerView, ITitlePlayerView
    {

        TitlePlayerViewControl _UserControl;
        
        public string Description { get { return "Title Player Editor View"; } }
        public override string ViewName { get { return "TitlePlayer"; } }
        public override IModel Model
        {
            set
            {
                base.Model = value;

                // The guard is needed because base.Shutdown sets Model to null after this class's
                // Shutdown has already released _UserControl.
                if (_UserControl != null)
                    _UserControl.DataContext = Model;
            }
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);

            // _inlayView was assigned by base.Initialize on the line above.
            FrameworkElement inlayUIElement = _inlayView.UIElement;

            if (inlayUIElement != null)
            {
                // Places the element in the first row and column of whatever grid ends up
                // containing it.
                Grid.SetRow(inlayUIElement, 0);
                Grid.SetColumn(inlayUIElement, 0);

                _UserControl.InlayFrame.Child = inlayUIElement;

                // Assumes the inlay returns a non-null Preview element, since SetBinding is called
                // on it below.
                _UserControl.InlayPreview = _inlayView.GetElementByName("Preview");
                Binding cursorBinding = new Binding();
                // The source is the model held at Initialize time, so a later Model assignment
                // does not retarget the cursor binding.
                cursorBinding.Source = Model;
                cursorBinding.Path = new PropertyPath("Cursor");
                _UserControl.InlayPreview.SetBinding(FrameworkElement.CursorProperty, cursorBinding);
            }
        }

        public override void Shutdown()
        {
            if (_UserControl != null)
            {
                BindingOperations.ClearAllBindings(_UserControl);
                // ClearAllBindings on the user control does not reach the preview's cursor
                // binding, so that binding is cleared separately.
                if (_UserControl.InlayPreview != null)
                    BindingOperations.ClearBinding(_UserControl.InlayPreview, FrameworkElement.CursorProperty);
                _UserControl.InlayPreview = null;
                _UserControl.DataContext = null;
                _UserControl = null;
            }
            
            base.Shutdown();
        }

        public TitlePlayerView(IModel model)
        {
            _UserControl = new TitlePlayerViewControl(model);
        }

        public override System.Windows.FrameworkElement UIElement
        {
            get { return _UserControl; }
        }
    }
}
