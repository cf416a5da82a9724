/*
 * The view is built in two steps. The constructor makes the control on the model, and
 * CreateChildViews then asks the model-view manager for the view of the model's lower library and
 * places it in the control's panel. Shutdown lets go of the control's hold on that view.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The title editor's library of looks and motions: a TitleLowerLibViewControl with the lower
    /// library view of the model's library below its category buttons.
    /// </summary>
    public class TitleLowerLibView : ControlView<TitleLowerLibViewControl>
    {
        public TitleLowerLibView(IModel model)
            : base(new TitleLowerLibViewControl(model))
        {
        }

        public override string ViewName
        {
            get { return "TitleLowerLib"; }
        }

        public override void CreateChildViews()
        {
            TitleLowerLibModel model = Model as TitleLowerLibModel;
            if (model == null || model.LowerLibraryModel == null)
                return;
            // The expert-level "lower" hint picks the library's view. With no TitleLowerLibModel,
            // no library model or no view found, the panel stays empty.
            IView libraryView = ModelViewManager.GetView(model.LowerLibraryModel, new MvViewHint(MvExpertLevel.Expert, "lower"));
            if (libraryView == null)
                return;
            AddNestedView(libraryView);
            _control.LowerLibraryView = libraryView;
            _control.LowerLibraryPanel.Children.Add(libraryView.UIElement);
        }

        public override void Shutdown()
        {
            // This is cleared before the base shutdown runs, so the control keeps no reference to
            // the nested view.
            _control.LowerLibraryView = null;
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
