using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// The view of the editors' player (a BasePlayerModel), found by its name "BasePlayer": the
    /// inlay the engine draws into ("Preview", which takes the mouse and the keyboard for the
    /// editors), and over it the overlay a full-screen player shows (the transport controls).
    /// </summary>
    public class BasePlayerView : View, IBasePlayerView
    {
        private readonly Grid _root = new Grid();
        private readonly Border _preview = new Border { Name = "Preview", Background = Brushes.Black, Focusable = true };
        private readonly ContentControl _overlay = new ContentControl { VerticalAlignment = VerticalAlignment.Bottom };

        public BasePlayerView()
        {
            _root.Children.Add(_preview);
            _root.Children.Add(_overlay);
        }

        public override string ViewName
        {
            get { return "BasePlayer"; }
        }

        public override FrameworkElement UIElement
        {
            get { return _root; }
        }

        public override FrameworkElement GetElementByName(string name)
        {
            return name == _preview.Name ? _preview : base.GetElementByName(name);
        }

        public IView OverlayControlView
        {
            set { _overlay.Content = value == null ? null : value.UIElement; }
        }
    }

    public class BasePlayerViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new BasePlayerView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return model is BasePlayerModel ? MvRanking.GoodMatch : MvRanking.MisMatch;
        }
    }
}
