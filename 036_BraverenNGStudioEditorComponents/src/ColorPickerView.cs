using System.Windows;
using System.Windows.Data;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The colour picker of the title editor: a ColorPickerViewControl on the ColorPickerModel.
    /// </summary>
    public class ColorPickerView : View
    {
        private ColorPickerViewControl _UserControl = new ColorPickerViewControl();

        public override string ViewName
        {
            get { return "ColorPicker"; }
        }

        public override FrameworkElement UIElement
        {
            get { return _UserControl; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                _UserControl.DataContext = Model;
            }
        }

        public override void Shutdown()
        {
            BindingOperations.ClearAllBindings(_UserControl);
            _UserControl.DataContext = null;
            _UserControl = null;
            base.Shutdown();
        }
    }

    public class ColorPickerViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new ColorPickerView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return (model is ColorPickerModel) ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }
}
