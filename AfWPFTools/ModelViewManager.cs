using System.Collections.Generic;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Holds the view factories the extenders register and creates the view for a model: the
    /// factory that ranks the model and hint highest creates it. At equal rank the factory
    /// registered first wins; a MisMatch never creates a view.
    /// </summary>
    public static class ModelViewManager
    {
        private static readonly List<IViewFactory> _factories = new List<IViewFactory>();

        public static void RegisterView(IViewFactory factory)
        {
            lock (_factories)
            {
                if (factory != null && !_factories.Contains(factory))
                {
                    _factories.Add(factory);
                }
            }
        }

        public static IView GetView(IModel model)
        {
            return GetView(model, default(MvViewHint));
        }

        /// <summary>
        /// Returns null when there is no model or no factory can view it. The view gets the model
        /// and the hint, then its child views (and theirs), before it is returned: callers use
        /// them at once, and a parent's CreateChildViews finds views nested deeper. The caller
        /// initializes it.
        /// </summary>
        public static IView GetView(IModel model, MvViewHint hint)
        {
            IViewFactory factory = FindFactory(model, hint);
            if (factory == null)
            {
                return null;
            }

            IView view = factory.Create(model, hint);
            if (view != null)
            {
                if (view.Model != model)
                {
                    view.Model = model;
                }
                view.MvViewHint = hint;
                IChildViewsOnce childViews = view as IChildViewsOnce;
                if (childViews != null)
                {
                    childViews.EnsureChildViews();
                }
            }
            return view;
        }

        private static IViewFactory FindFactory(IModel model, MvViewHint hint)
        {
            if (model == null)
            {
                return null;
            }

            IViewFactory[] factories;
            lock (_factories)
            {
                factories = _factories.ToArray();
            }

            IViewFactory best = null;
            MvRanking bestRanking = MvRanking.MisMatch;
            foreach (IViewFactory factory in factories)
            {
                MvRanking ranking = factory.GetRanking(model, hint);
                if (ranking > bestRanking)
                {
                    best = factory;
                    bestRanking = ranking;
                }
            }
            return best;
        }
    }
}
