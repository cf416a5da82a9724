/*
 * Turns the embedded colour picker's current brush into a brush parameter value and hands it to
 * the ColorPickerModel held in DataContext. The model reference is refreshed on every DataContext
 * change, and the apply handler does nothing until a ColorPickerModel is present and the brush
 * converts to something.
 */
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.TaltaNia;



namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    public partial class ColorPickerViewControl : UserControl
    {
        private ColorPickerModel _myModel;

        public ColorPickerViewControl()
        {
            InitializeComponent();
            this.DataContextChanged +=new DependencyPropertyChangedEventHandler(ColorPickerViewControlDataContextChanged);
        }

        void ColorPickerViewControlDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Becomes null when DataContext is anything other than a ColorPickerModel, which makes
            // OnApplyPicker a no-op.
            _myModel = DataContext as ColorPickerModel;
        }

        private void OnApplyPicker(object sender, RoutedEventArgs e)
        {
            var converter = new DetailedColorToWPFColorConverter();

            // Two target types are passed because ConvertBack answers with a pair: slot 0 for a
            // solid brush, slot 1 for a linear gradient; if the angle argument is a double it
            // replaces the angle read from the brush.
            object[] backConverted = converter.ConvertBack(ColorPicker.CurrentColorPickerBrush,
                                                            new[]
                                                                {
                                                                    typeof(IBrushParameterValue),
                                                                    typeof(IBrushParameterValue)
                                                                },
                                                            // Linear gradiant brushes don't have angles, apply ours
                                                            ColorPicker.GradientAngleProperty,
                                                                culture: CultureInfo.InvariantCulture);
            // Whichever slot is filled wins; an unsupported brush yields two nulls and nothing is
            // sent.
            var colorPicker = backConverted.FirstOrDefault(p=>p!=null) as IBrushParameterValue;
            if (colorPicker!=null && _myModel!=null)
                _myModel.UpdateColorPickerValueCommand(colorPicker);            
        }
       
    }
}
