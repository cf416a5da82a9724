using System;
using System.Windows;
using System.Windows.Controls;


#region PROGRAM NAMESPACE

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// This class is a helper class to manage PasswordBox dependency properties
	/// </summary>
	/// <remarks>
	/// PasswordBox is very restrictive in it's usage. Since the Password is a 
	/// secure string for password reasons, it is not exposed for binding in XAML.
	/// Setting IsHasTextTurnOn to true starts tracking the PasswordBox, and the
	/// read-only HasText property then tells whether the PasswordBox contains
	/// any text, without exposing the password itself.
	/// </remarks>
    public static class PasswordBoxHelper
    {
		/// <summary>
		/// When this is turned on, the PasswordChanged event keeps HasText up to date. The password
		/// itself is never stored.
		/// </summary>
		public static readonly DependencyProperty IsHasTextTurnOnProperty =
			DependencyProperty.RegisterAttached("IsHasTextTurnOn", typeof(bool), typeof(PasswordBoxHelper),
				new FrameworkPropertyMetadata(false, OnIsHasTextTurnOnChanged));

		static void OnIsHasTextTurnOnChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var passwordBox = d as PasswordBox;

			if (passwordBox == null)
				return;

			if ((Boolean)e.NewValue)
			{
				passwordBox.PasswordChanged += OnPasswordChanged;
				// The handler is called once right away so that HasText reflects the current
				// content, not only later edits. The null event args are never read.
				OnPasswordChanged(d, null);
			}
			else
			{
				passwordBox.PasswordChanged -= OnPasswordChanged;
				// Turning tracking off sets HasText back to null, which lets bindings tell "off"
				// apart from "empty", which is false.
				passwordBox.SetValue(HasTextPropertyKey, null);
			}
		}

		static void OnPasswordChanged(Object sender, RoutedEventArgs e)
		{
			var passwordBox = (PasswordBox)sender;
			// An empty password gives false and any character gives true. The string is only
			// tested and is not kept.
			passwordBox.SetValue(HasTextPropertyKey, !String.IsNullOrEmpty(passwordBox.Password));
		}

		/// <summary>
		/// Turns tracking of whether a PasswordBox has text on or off
		/// </summary>
		public static void SetIsHasTextTurnOn(DependencyObject d, Boolean hastext)
		{
			d.SetValue(IsHasTextTurnOnProperty, hastext);
		}

		/// <summary>
		/// Gets the IsHasTextTurnOnProperty of a PasswordBox
		/// </summary>
		public static Boolean GetIsHasTextTurnOn(DependencyObject d)
		{
			return (Boolean)d.GetValue(IsHasTextTurnOnProperty);
		}

		/// <summary>
		/// The key is public even though the property is read-only, so any code holding it can
		/// still set HasText.
		/// </summary>
		public static readonly DependencyPropertyKey HasTextPropertyKey =
			DependencyProperty.RegisterAttachedReadOnly("HasText", typeof(Boolean?), typeof(PasswordBoxHelper),
				new FrameworkPropertyMetadata(null));

		/// <summary>
		/// This is private, so bindings and code outside the class reach the value only through
		/// GetHasText.
		/// </summary>
		static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

		/// <summary>
		/// Gets whether the PasswordBox has text, or null when tracking is turned off
		/// </summary>
		public static Boolean? GetHasText(DependencyObject d)
		{
			return (Boolean?)d.GetValue(HasTextProperty);
		}
    }
}
#endregion
