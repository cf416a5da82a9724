/*
 * Builds NavigatorViews whose two flags (select, move view) are chosen by the hint's config
 * string, and ranks only NavigatorModel instances with one of four config strings as a perfect
 * match. "NavigatorView NoSelectionMoveView" has no branch in Create and reaches the final return,
 * giving both flags false.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /* A factory responsible for building NavigatorView views associated with NavigatorModels. */
    public class NavigatorViewFactory : IViewFactory
    {
        /* Create */
        public IView Create(IModel model, MvViewHint hint)
        {
            // The explicit string cast throws if config holds a non-string object; a null config
            // matches no branch.
            if ((string)hint.config == "NavigatorView")
            {
                return new NavigatorView(model, true, true);
            }
            else if ((string)hint.config == "NavigatorView NoSelection")
            {
                return new NavigatorView(model, false, true);
            }
            else if ((string)hint.config == "NavigatorView NoMoveView")
            {
                return new NavigatorView(model, true, false);
            }

            // Any other config, including the NoSelectionMoveView variant, yields a view with both
            // selection and view moving off.
            return new NavigatorView(model, false, false);
        }

        /* GetRanking */
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // IsAssignableFrom also accepts subclasses of NavigatorModel.
            if (typeof(NavigatorModel).IsAssignableFrom(model.GetType()) == false)
            {
                return MvRanking.MisMatch;
            }

            if ((string)hint.config == "NavigatorView" || (string)hint.config == "NavigatorView NoSelection" || (string)hint.config == "NavigatorView NoMoveView" || (string)hint.config == "NavigatorView NoSelectionMoveView")
            {
                return MvRanking.PerfectMatch;
            }

            return MvRanking.MisMatch;
        }
    }
}
