/*
 * Lets the view factories show the keyboard settings page: the factory ranks itself a perfect
 * match only for an IKeyboardControlPanelModel, and each Create wraps a new
 * KeyboardControlPanelControl in a new view.
 */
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
            // The model and hint go unused here, so only GetRanking checks the model's type.
            return new KeyboardControlPanelView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return model is IKeyboardControlPanelModel ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }

    public class KeyboardControlPanelView : ControlView<KeyboardControlPanelControl>
    {
        public KeyboardControlPanelView()
            : base(new KeyboardControlPanelControl())
        {
        }
    }
}
