/*
 * The factory ranks a StereoscopicAttributesModel as a perfect match and any other model as a
 * mismatch, and Create wraps a new control built on the model it is given, which is handed to the
 * base view as its control.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The stereoscopic section of the attributes panel: a StereoscopicAttributesViewControl on the model.
    /// </summary>
    public class StereoscopicAttributesView : ControlView<StereoscopicAttributesViewControl>
    {
        public StereoscopicAttributesView(IModel model)
            : base(new StereoscopicAttributesViewControl(model))
        {
        }

        public override string ViewName
        {
            get { return "StereoscopicAttributes"; }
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
            // Create does no check of its own, so only this ranking ties the factory to
            // StereoscopicAttributesModel.
            return (model is StereoscopicAttributesModel) ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }
}
