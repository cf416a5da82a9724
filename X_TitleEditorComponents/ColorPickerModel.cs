using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The title editor's colour picker: it is shown for the colour or gradient of one parameter
    /// (an attribute of a layer or of the background), and hands the colour the user applies back
    /// to that parameter's callback.
    /// </summary>
    public class ColorPickerModel : Model, IColorPickerModel
    {
        private IColorPickerCallBacks _target;

        public bool IsVisible { get; private set; }

        public string Caption
        {
            get { return _target == null ? null : _target.Caption; }
        }

        /// <summary>
        /// The colour being edited; null while a gradient is edited.
        /// </summary>
        public ISolidColorBrushParameterValue Color { get; private set; }

        /// <summary>
        /// The gradient being edited; null while a colour is edited.
        /// </summary>
        public ILinearGradientBrushParameterValue Gradient { get; private set; }

        public bool ShowAlpha { get; private set; }

        public void Show(IShowColorCommandParameter parameter)
        {
            _target = parameter;
            Color = parameter.Color;
            Gradient = null;
            ShowAlpha = parameter.ShowAlpha;
            SetVisible(true);
        }

        public void Show(IShowGradientCommandParameter parameter)
        {
            _target = parameter;
            Color = null;
            Gradient = parameter.Gradient;
            ShowAlpha = parameter.ShowAlpha;
            SetVisible(true);
        }

        public void Hide()
        {
            SetVisible(false);
        }

        /// <summary>
        /// Applies the picked brush: a colour goes to the colour callback, a gradient to the
        /// gradient callback. Nothing happens while the picker is hidden.
        /// </summary>
        public void UpdateColorPickerValueCommand(IBrushParameterValue value)
        {
            if (_target == null || !IsVisible)
                return;
            ISolidColorBrushParameterValue color = value as ISolidColorBrushParameterValue;
            ILinearGradientBrushParameterValue gradient = value as ILinearGradientBrushParameterValue;
            if (color != null && _target.ColorChangedCallBack != null)
            {
                Color = color;
                _target.ColorChangedCallBack(color);
            }
            else if (gradient != null && _target.GradientChangedCallBack != null)
            {
                Gradient = gradient;
                _target.GradientChangedCallBack(gradient);
            }
        }

        private void SetVisible(bool visible)
        {
            IsVisible = visible;
            OnPropertyChanged("Caption");
            OnPropertyChanged("Color");
            OnPropertyChanged("Gradient");
            OnPropertyChanged("ShowAlpha");
            OnPropertyChanged("IsVisible");
        }
    }
}
