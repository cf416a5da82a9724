using System.Windows.Controls;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A list of settings groups (e.g. the effects of a stack), whose items the user can reorder
    /// by dragging.
    /// </summary>
    public class SettingsAccordion : BraverenListBox
    {
    }

    /// <summary>
    /// An inspector's slider alone, for the number property in its data context (Value within
    /// MinRange and MaxRange).
    /// </summary>
    public class InspectorItemSliderOnly : Slider
    {
        public InspectorItemSliderOnly()
        {
            SetBinding(MinimumProperty, new Binding("MinRange"));
            SetBinding(MaximumProperty, new Binding("MaxRange"));
            SetBinding(ValueProperty, new Binding("Value") { Mode = BindingMode.TwoWay });
        }
    }
}
