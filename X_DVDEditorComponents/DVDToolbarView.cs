/*
 * A factory pairs DVD toolbar models with a view that wraps a toolbar user control. The control
 * gets the model as its data context at construction, and again each time Model is assigned.
 * Shutdown detaches the bindings and the data context, then drops the control.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    public class DVDToolbarViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new DVDToolbarView(model);
        }


        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // Accepts DVDToolbarModel and any subclass of it; every other model type is ranked a
            // mismatch.
            if (typeof(DVDToolbarModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.PerfectMatch;
            }
            else
            {
                return MvRanking.MisMatch;
            }
        }
    }
    
    public class DVDToolbarView : View, IDVDToolbarView
    {
        #region Variables

        private DVDToolbarViewControl _UserControl;

        #endregion

        #region IView Members

        public string Description
        {
            get { return "DVD Toolbar View"; }
        }
        
        public override string ViewName
        {
            get { return "DVDToolbar"; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // Keeps the control's data context in step with the model the base view holds,
                // replacing the one passed to the constructor.
                _UserControl.DataContext = Model;
            }
        }

        public override void Shutdown()
        {
            // Clear the bindings before the data context is removed.
            BindingOperations.ClearAllBindings(_UserControl);
            _UserControl.DataContext = null;

            // From here on UIElement yields null, and a second Shutdown would fail on the cleared
            // control.
            _UserControl = null;
            base.Shutdown();
        }

        public override FrameworkElement UIElement
        {
            get { return _UserControl; }
        }

        /// <summary>
        /// No named elements are exposed; every lookup returns null.
        /// </summary>
        public override FrameworkElement GetElementByName(string name)
        {
            return null;
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
        }

        #endregion IView Members

        #region Constructor/Destructor

        public DVDToolbarView(IModel model)
        {
            _UserControl = new DVDToolbarViewControl(model);
        }
        #endregion
    }
}
