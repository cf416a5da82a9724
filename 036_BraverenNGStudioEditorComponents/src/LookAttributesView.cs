using System.Windows;
using System.Windows.Data;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The look section of the attributes panel: a LookAttributesViewControl on the model.
    /// </summary>
    public class LookAttributesView : View
    {
        private LookAttributesViewControl _UserControl;

        public LookAttributesView(IModel model)
        {
            _UserControl = new LookAttributesViewControl(model);
        }

        public override string ViewName
        {
            get { return "LookAttributes"; }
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
                _UserControl.DataContext = Model;
            }
        }

        public override void Shutdown()
        {
            BindingOperations.ClearAllBindings(_UserControl);
            _UserControl.DataContext = null;
            _UserControl = null;
            base.Shutdown();
        }
    }

    public class LookAttributesViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new LookAttributesView(model);
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return (model is LookAttributesModel) ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }
}
