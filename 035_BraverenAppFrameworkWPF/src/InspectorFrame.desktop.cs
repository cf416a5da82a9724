using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// The inspector's label: a property names this type as its customized control type to be shown
    /// as a label.
    /// </summary>
    public class InspectorItemLabel : Control
    {
    }

    /// <summary>
    /// Sets what the inspector shows of a property.
    /// </summary>
    public static class InspectorFrameHelper
    {
        /// <summary>
        /// Sets the property's hint (the inspector's tooltip) to the translated text of toolTipKey,
        /// followed on a new line by the property's value (e.g. the chosen folder) when appendValue
        /// is set. Without replace, a hint the property already has is kept.
        /// </summary>
        public static void SetToolTip(ValuePropertyBase property, string toolTipKey, bool appendValue, bool replace)
        {
            if (!replace && !string.IsNullOrEmpty(property.Hint))
                return;

            string text = StringTranslator.GetString(toolTipKey);
            string value = property.ValueToText();
            if (appendValue && !string.IsNullOrEmpty(value))
                text += "\n" + value;
            property.Hint = text;
        }
    }
}
