using System.Windows;
using System.Windows.Data;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The title editor's library of looks and motions: a TitleLowerLibViewControl with the lower
    /// library view of the model's library below its category buttons.
    /// </summary>
    public class TitleLowerLibView : View
    {
        private TitleLowerLibViewControl _UserControl;

        public TitleLowerLibView(IModel model)
        {
            _UserControl = new TitleLowerLibViewControl(model);
        }

        public override string ViewName
        {
            get { return "TitleLowerLib"; }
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

        public override void CreateChildViews()
        {
            TitleLowerLibModel model = Model as TitleLowerLibModel;
            if (model == null || model.LowerLibraryModel == null)
                return;
            IView libraryView = ModelViewManager.GetView(model.LowerLibraryModel, new MvViewHint(MvExpertLevel.Expert, "lower"));
            if (libraryView == null)
                return;
            AddNestedView(libraryView);
            _UserControl.LowerLibraryView = libraryView;
            _UserControl.LowerLibraryPanel.Children.Add(libraryView.UIElement);
        }

        public override void Shutdown()
        {
            BindingOperations.ClearAllBindings(_UserControl);
            _UserControl.LowerLibraryView = null;
            _UserControl.DataContext = null;
            _UserControl = null;
            base.Shutdown();
        }
    }

    public class TitleLowerLibViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new TitleLowerLibView(model);
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return (model is TitleLowerLibModel) ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }
}
