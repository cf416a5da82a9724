using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// This control is a component part of the rocket user interface. Please consult the rocket user interface documentation for details on
	/// its use and integration into dialog boxes.
	/// </summary>
	public class BraverenComboBoxEnum : BraverenComboBoxEnumBase
	{
		/// <summary>
		/// This property is the only member on the control. It specifies the Enum type that will be used by
		/// the control. It is used when this control when this control is used directly with an Enum type rather
		/// than being used in conjunction with the <see cref="System.Windows.Data.ObjectDataProvider"/> or
		/// declaring the combobox inside of any type of resource.
		/// </summary>
		public static readonly DependencyProperty EnumerationProperty = DependencyProperty.Register("Enumeration", typeof(System.Enum), typeof(BraverenComboBoxEnum),
																									 new PropertyMetadata(EnumChanged));
		/// <summary>
		/// This is the property setter and getter for the Enumeration property.
		/// </summary>
		public System.Enum Enumeration
		{
			get
			{
				return (System.Enum)GetValue(EnumerationProperty);
			}
			set
			{
				SetValue(EnumerationProperty, value);
			}
		}

		/// <summary>
		/// This static function is called when the value for the Enumeration property changes so that the control
		/// can adjust to the new Enum type
		/// </summary>
		/// <param name="d">This is the Braveren combo box object</param>
		/// <param name="e">This object contains the old and new value for the Enumeration property</param>
		private static void EnumChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// Only combo boxes derived from the enum base respond; the new enum's name (ToString)
			// is matched against the item strings to pick the selected item.
			BraverenComboBoxEnumBase c = d as BraverenComboBoxEnumBase;
			if (c == null || e.NewValue == null) return;
			else c.StringToItem(e.NewValue.ToString());
		}
		
		protected override void StringToValue(string valuestring)
		{
			// A null Enumeration gives no type to parse against, so the combo box cannot drive the
			// value until the binding supplies one.
			if (valuestring == null || Enumeration == null)
				return;

			// A string that names no member of the current enum type leaves Enumeration unchanged
			// and switches the state off.
			if (System.Enum.IsDefined(Enumeration.GetType(), valuestring))
			{
				Enumeration = (System.Enum)System.Enum.Parse(Enumeration.GetType(), valuestring);
				// State is on unless FalseStateEnum is set and the chosen name equals it, so with
				// no FalseStateEnum every defined value counts as on.
				State = (FalseStateEnum == null || valuestring != FalseStateEnum);
			}
			else State = false;
		}
	}
}
