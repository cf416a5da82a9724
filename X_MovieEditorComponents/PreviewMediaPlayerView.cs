using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// A view of a preview player: with the hint "Inlay" the picture of its player (the view of
    /// M_Player), with "TransportControls" its transport bar (the view of M_Transport). That view
    /// is nested, so that FindView finds it ("BasePlayer", "Transport Controls").
    /// </summary>
    public class PreviewMediaPlayerView : View
    {
        private readonly Grid _grid = new Grid();

        public override FrameworkElement UIElement
        {
            get { return _grid; }
        }

        public override void CreateChildViews()
        {
            IPreviewMediaPlayerModel model = Model as IPreviewMediaPlayerModel;
            if (model == null)
                return;
            IModel part = "TransportControls".Equals(MvViewHint.config as string) ? (IModel)model.M_Transport : model.M_Player;
            IView view = ModelViewManager.GetView(part, MvViewHint);
            if (view != null)
            {
                AddNestedView(view);
                _grid.Children.Add(view.UIElement);
            }
        }
    }

    public class PreviewMediaPlayerViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new PreviewMediaPlayerView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            string config = hint.config as string;
            return model is IPreviewMediaPlayerModel && (config == "Inlay" || config == "TransportControls") ? MvRanking.GoodMatch : MvRanking.MisMatch;
        }
    }
}
