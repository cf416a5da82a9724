using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// The view of the editors' player (a BasePlayerModel), found by its name "BasePlayer": the
    /// inlay the engine draws into ("Preview", which takes the mouse and the keyboard for the
    /// editors), and over it the overlay a full-screen player shows (the transport controls).
    /// While the player's IsFullScreen is set, both are shown in a FullScreenWindow, which places
    /// itself on the monitor of the preview settings; closing that window clears the flag.
    /// </summary>
    public class BasePlayerView : View, IBasePlayerView
    {
        private readonly Border _host = new Border();
        private readonly Grid _root = new Grid();
        private readonly Border _preview = new Border { Name = "Preview", Background = Brushes.Black, Focusable = true };
        private readonly ContentControl _overlay = new ContentControl { VerticalAlignment = VerticalAlignment.Bottom };
        private FullScreenWindow _fullScreenWindow;

        public BasePlayerView()
        {
            _root.Children.Add(_preview);
            _root.Children.Add(_overlay);
            _host.Child = _root;
        }

        public override string ViewName
        {
            get { return "BasePlayer"; }
        }

        public override FrameworkElement UIElement
        {
            get { return _host; }
        }

        public override FrameworkElement GetElementByName(string name)
        {
            return name == _preview.Name ? _preview : base.GetElementByName(name);
        }

        public IView OverlayControlView
        {
            set { _overlay.Content = value == null ? null : value.UIElement; }
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            IBasePlayerModel model = Model as IBasePlayerModel;
            if (e.PropertyName != "IsFullScreen" || model == null)
                return;
            if (model.IsFullScreen && _fullScreenWindow == null)
                OpenFullScreenWindow();
            else if (!model.IsFullScreen && _fullScreenWindow != null)
                _fullScreenWindow.Close();
        }

        public override void Shutdown()
        {
            if (_fullScreenWindow != null)
                _fullScreenWindow.Close();
            base.Shutdown();
        }

        private void OpenFullScreenWindow()
        {
            _host.Child = null;
            _fullScreenWindow = new FullScreenWindow();
            _fullScreenWindow.LayoutRoot.Children.Add(_root);
            _fullScreenWindow.Closed += OnFullScreenWindowClosed;
            _fullScreenWindow.DataContext = Model;
            _fullScreenWindow.Show();
        }

        private void OnFullScreenWindowClosed(object sender, EventArgs e)
        {
            _fullScreenWindow.Closed -= OnFullScreenWindowClosed;
            _fullScreenWindow.LayoutRoot.Children.Remove(_root);
            _fullScreenWindow = null;
            _host.Child = _root;
            IBasePlayerModel model = Model as IBasePlayerModel;
            if (model != null && model.IsFullScreen)
                model.IsFullScreen = false;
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
