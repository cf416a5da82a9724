#region Imported Namespaces
using System.Windows;
using System.Windows.Controls;
#endregion

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// This control is a component part of the rocket user interface. Please consult the rocket user interface documentation for details on
	/// its use and integration into dialog boxes.
	/// </summary>
	public class BraverenComboBoxEnumString : BraverenComboBoxEnumBase
	{
		/// <summary>
		/// This is the interface for the attached behavior controlling the display of the current selected value. This <see cref="DependencyProperty"/>
		/// is a string that contains the selected item
		/// </summary>
		public static readonly DependencyProperty EnumerationProperty = DependencyProperty.Register("Enumeration", typeof(string), typeof(BraverenComboBoxEnumString),
																									 new PropertyMetadata(EnumChanged));
		/// <summary>
		/// Setter and getter for the <see cref="BraverenComboBoxEnumString.EnumerationProperty"/> dependency property.
		/// </summary>
		[Localizability(LocalizationCategory.NeverLocalize)]
		public string Enumeration 
		{
			get
			{
				return (string)GetValue(EnumerationProperty);
			}
			set
			{
				SetValue(EnumerationProperty, value);
			}
		}

		private static void EnumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BraverenComboBoxEnumBase c = d as BraverenComboBoxEnumBase;
			// A null value is ignored, so the current selection and state stay as they are.
			if (c == null || e.NewValue == null) return;
			else c.StringToItem(e.NewValue.ToString());
		}
		
		protected override void StringToValue(string valuestring)
		{
			// Until Enumeration holds a value, selecting an item does not write back to it.
			if (valuestring == null || Enumeration == null)
				return;

			Enumeration = valuestring;
			// The same on/off rule as the enum version applies: a value matches the off state only
			// when FalseStateEnum is set and equal.
			State = (FalseStateEnum == null || valuestring != FalseStateEnum);
		}
	}
}
