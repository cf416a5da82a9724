using System.Windows;
using System.Windows.Controls;


#region PROGRAM NAMESPACE

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// An attached property than can be used to give a TextBox the option
	/// of showing an Info Tip
	/// </summary>
    public static class InfoTextAttachedProperty
    {
		/// <summary>
		/// The default is an empty string rather than null, so GetInfoText returns an empty string
		/// on any element where it was never set.
		/// </summary>
		public static readonly DependencyProperty InfoTextProperty =
			DependencyProperty.RegisterAttached("InfoText", typeof(string), 
			typeof(InfoTextAttachedProperty), 
			new FrameworkPropertyMetadata(string.Empty));
			
		/// <summary>
		/// Nothing here reads the value. It only stores text on the element for styles or templates
		/// to show.
		/// </summary>
		public static string GetInfoText(DependencyObject obj)
		{
			return (string)obj.GetValue(InfoTextProperty);
		}

		public static void SetInfoText(DependencyObject obj, string value)
		{
			obj.SetValue(InfoTextProperty, value);
		}
    }
}
#endregion
