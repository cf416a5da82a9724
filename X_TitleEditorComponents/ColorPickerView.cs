/*
 * Pairs the title editor's colour picker control with its model. The view wraps a new
 * ColorPickerViewControl, and the factory creates that view and claims only ColorPickerModel.
 */
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The colour picker of the title editor: a ColorPickerViewControl on the ColorPickerModel.
    /// </summary>
    public class ColorPickerView : ControlView<ColorPickerViewControl>
    {
        public ColorPickerView()
            : base(new ColorPickerViewControl())
        {
        }

        public override string ViewName
        {
            get { return "ColorPicker"; }
        }
    }

    public class ColorPickerViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new ColorPickerView();
        }

        /// <summary>
        /// Create ignores its arguments, so this ranking alone keeps the view to colour picker
        /// models.
        /// </summary>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return (model is ColorPickerModel) ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }
}
