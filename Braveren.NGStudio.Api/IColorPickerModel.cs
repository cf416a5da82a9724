/*
 * A color picker model, shown for either a solid color or a gradient depending on the parameter
 * type passed, and hidden with Hide.
 */
using System.ComponentModel;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    public interface IColorPickerModel : IModel, INotifyPropertyChanged
    {
        void Show(IShowColorCommandParameter parameter);
        void Show(IShowGradientCommandParameter parameter);

        void Hide();
    }
}
