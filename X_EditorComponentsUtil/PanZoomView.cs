using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// The entries of the zoom combo box (the Tag of each item): fit to the screen, or 100%.
    /// </summary>
    public enum PanZoomCommands
    {
        FitCommand,
        FullCommand
    }

    /// <summary>
    /// The view of a PanZoomModel: a PanZoomViewControl with the model as its DataContext, so that
    /// its commands (PanZoomViewCommands) reach the model's.
    /// </summary>
    class PanZoomView : View
    {
        private readonly PanZoomViewControl _control = new PanZoomViewControl();

        public override IModel Model
        {
            get { return base.Model; }
            set
            {
                base.Model = value;
                _control.DataContext = value;
            }
        }

        public override FrameworkElement UIElement
        {
            get { return _control; }
        }
    }

    public class PanZoomViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new PanZoomView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return model is PanZoomModel ? MvRanking.GoodMatch : MvRanking.MisMatch;
        }
    }
}
