using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// This control is a component part of the rocket user interface. Please consult the rocket user interface documentation for details on
	/// its use and integration into dialog boxes.
	/// </summary>
	public class BraverenComboBoxEnumItem : ComboBoxItem
	{
		[Localizability(LocalizationCategory.NeverLocalize)]
		public string EnumValue
		{
			get;
			set;
		}
	}
}
