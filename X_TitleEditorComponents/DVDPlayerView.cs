/*
 * Builds a DVD player editor view on top of IMGPlayerView. The constructor creates a
 * DVDPlayerViewControl. Initialize embeds the base class's inlay view into the control's
 * InlayFrame and binds the inlay's Preview element cursor to the model's Cursor property. Shutdown
 * removes those bindings and releases the control before handing over to the base.
 */
using System.Windows;
using System.Windows.Data;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using System.Windows.Controls;
using System.IO;
using System.Windows.Input;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    public class DVDPlayerView : IMGPlayerView, IDVDPlayerView
    {
        #region Member Data
        private DVDPlayerViewControl _UserControl;
        #endregion

        #region IDVDPlayerView members
        /// <summary>
        /// IDVDPlayerView Description Property.
        /// </summary>
        public string Description { get { return "DVD Player Editor View"; } }

        public override string ViewName
        {
            get { return "DVDPlayer"; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // Because of this null check, a Model assigned after Shutdown only updates the
                // base.
                if (_UserControl != null)
                {
                    _UserControl.DataContext = this.Model;
                }
            }
        }

        public override void Initialize(MVCInfo info)
        {
            // The base initialization runs first because _inlayView is read right after it; when
            // the inlay has no UI element, nothing is embedded or bound.
            base.Initialize(info);
            FrameworkElement inlayElement = _inlayView.UIElement;

            if (inlayElement != null)
            {
                Grid.SetRow(inlayElement, 0); // First embedded element
                Grid.SetColumn(inlayElement, 0);
                _UserControl.InlayFrame.Children.Add(inlayElement);
                _UserControl.InlayPreview = _inlayView.GetElementByName("Preview");

                Binding b = new Binding();
                // The source is the model instance current at this point and does not follow later
                // Model assignments.
                b.Source = this.Model;
                b.Path = new PropertyPath("Cursor");
                _UserControl.InlayPreview.SetBinding(FrameworkElement.CursorProperty, b);
            }
        }

        public override void Shutdown()
        {
            if (_UserControl != null)
            {
                BindingOperations.ClearAllBindings(_UserControl);
                // ClearAllBindings on the control does not reach the Cursor binding set on
                // InlayPreview, which is a separate element, so that binding is cleared
                // explicitly; a repeated Shutdown skips straight to the base.
                if (_UserControl.InlayPreview != null)
                {
                    BindingOperations.ClearBinding(_UserControl.InlayPreview,
                        FrameworkElement.CursorProperty);
                }
                _UserControl.InlayPreview = null;
                _UserControl.DataContext = null;
                _UserControl = null;
            }

            base.Shutdown();
        }

        /// <summary>
        /// IDVDPlayerView UIElement Property.
        /// </summary>
        public override FrameworkElement UIElement { get { return _UserControl; } }

        #endregion

        public DVDPlayerView(IModel model)
        {
            _UserControl = new DVDPlayerViewControl(model);
        }

    }
}
