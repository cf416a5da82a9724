using System.Windows;
using System.Windows.Data;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The stereoscopic section of the attributes panel: a StereoscopicAttributesViewControl on the model.
    /// </summary>
    public class StereoscopicAttributesView : View
    {
        private StereoscopicAttributesViewControl _UserControl;

        public StereoscopicAttributesView(IModel model)
        {
            _UserControl = new StereoscopicAttributesViewControl(model);
        }

        public override string ViewName
        {
            get { return "StereoscopicAttributes"; }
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

    public class StereoscopicAttributesViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new StereoscopicAttributesView(model);
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return (model is StereoscopicAttributesModel) ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }
}
