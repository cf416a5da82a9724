/*
 * A WPF view that wraps a NavigatorViewControl, bound to its model through DataContext. The
 * constructor sets the timeline navigator's selection and view-moving switches once, and nested
 * views are placed into the control's grid. Shutdown clears DataContext and bindings and drops the
 * control before base shutdown, so the Model setter and AddNestedView assume Shutdown has not yet
 * run.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class NavigatorView : View, IPublicInterface
    {
        // public

        /* Implementation of View */

        public override string ViewName
        {
            get { return "Navigator"; }
        }

        public override IModel Model
        {
            set
            {
                // The base value is stored first because the next line reads Model back through
                // the base getter to fill DataContext.
                base.Model = value;
                _UserControl.DataContext = Model;
            }
        }

        /* Implementation of IController */
        public override FrameworkElement UIElement
        {
            get { return _UserControl; }
        }

        public override void CreateChildViews()
        {
        }

        public override void AddNestedView(IView view)
        {
            base.AddNestedView(view);
            // After base registration, the nested view's element is added to the grid defined in
            // the control's markup.
            _UserControl.navigatorViewGrid.Children.Add(view.UIElement);
        }

        public NavigatorView(IModel model, bool canSelect, bool canMoveView)
        {
            _UserControl = new NavigatorViewControl();

            // The model is bound directly to the control here; the selection and move flags are
            // fixed for the view's lifetime.
            _UserControl.DataContext = model;
            _UserControl.timelineNavigatorControl.CanSelect = canSelect;
            _UserControl.timelineNavigatorControl.CanMoveView = canMoveView;
        }

        public override void Shutdown()
        {
            if (_UserControl != null)
            {
                _UserControl.DataContext = null;
                // DataContext is nulled before the bindings are cleared, and the control reference
                // is dropped afterwards.
                BindingOperations.ClearAllBindings(_UserControl);
                _UserControl = null;
            }
            base.Shutdown();
        }

        // private
        private NavigatorViewControl _UserControl = null;

        public string Description {
            get { return "Navigator View"; }
        }
    }
}
