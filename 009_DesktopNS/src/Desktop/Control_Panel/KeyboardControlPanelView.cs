using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Desktop.Control_Panel
{
    /// <summary>
    /// Views the keyboard settings page of the control panel.
    /// </summary>
    public class KeyboardControlPanelViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new KeyboardControlPanelView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return model is IKeyboardControlPanelModel ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }

    public class KeyboardControlPanelView : View
    {
        private readonly KeyboardControlPanelControl _control = new KeyboardControlPanelControl();

        public override FrameworkElement UIElement
        {
            get { return _control; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                _control.DataContext = value;
            }
        }
    }
}
