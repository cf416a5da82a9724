/*
 * Text box with a Unit string property, its own default style key and a context menu created for
 * each instance.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

namespace Braveren.AppFramework.WPF
{
    public class BraverenUnitTextBox : TextBox
    {
        static BraverenUnitTextBox()
        {
            // Unit defaults to an empty string.
            UnitProperty = DependencyProperty.Register("Unit", typeof(string), typeof(BraverenUnitTextBox), new FrameworkPropertyMetadata(string.Empty));

            // Makes WPF look up the default style keyed by this type instead of the TextBox style.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(BraverenUnitTextBox), new FrameworkPropertyMetadata(typeof(BraverenUnitTextBox)));
        }

        public BraverenUnitTextBox()
        {
            // Each control gets its own new EditorContextMenu rather than sharing one.
            ContextMenu = new EditorContextMenu();
        }

        public static readonly DependencyProperty UnitProperty;

		public string Unit
		{
			get { return (string)GetValue(UnitProperty); }
			set { SetValue(UnitProperty, value); }
		}
	}
}
