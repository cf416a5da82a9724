/*
 * The factory ranks a LookAttributesModel as a perfect match and any other model as a mismatch,
 * and Create wraps a new control built on the model it is given.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The look section of the attributes panel: a LookAttributesViewControl on the model.
    /// </summary>
    public class LookAttributesView : ControlView<LookAttributesViewControl>
    {
        public LookAttributesView(IModel model)
            : base(new LookAttributesViewControl(model))
        {
        }

        public override string ViewName
        {
            get { return "LookAttributes"; }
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
            // Create does no check of its own, so only this ranking ties the factory to
            // LookAttributesModel.
            return (model is LookAttributesModel) ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }
}
