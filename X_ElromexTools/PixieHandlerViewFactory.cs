/*
 * Lets the view framework choose PixieHandlerMainView. A PixieHandlerMainModel or any subclass
 * ranks as a good match and every other model as a mismatch, and Create ignores its arguments.
 */
using Braveren.AppFramework.WPF;
using Braveren.Pixie;

namespace Braveren.NGStudio.ElromexTools
{
    public class PixieHandlerViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new PixieHandlerMainView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return typeof(PixieHandlerMainModel).IsAssignableFrom(model.GetType())
                       ? MvRanking.GoodMatch
                       : MvRanking.MisMatch;
        }
    }
}
