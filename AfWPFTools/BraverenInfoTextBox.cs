/*
 * A TextBox that adds an InfoText string and a read-only HasText flag, both usable from styles and
 * bindings. The static constructor points the default style key at this type and attaches a Text
 * change callback that recomputes HasText on every edit. Each instance also gets its own
 * EditorContextMenu.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	public class BraverenInfoTextBox : TextBox
	{
		static BraverenInfoTextBox()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(BraverenInfoTextBox), new FrameworkPropertyMetadata(typeof(BraverenInfoTextBox)));
			// Overriding Text metadata for this type adds TextPropertyChanged as a callback, so
			// HasText follows every change to Text, including changes made through bindings.
			TextProperty.OverrideMetadata(typeof(BraverenInfoTextBox), new FrameworkPropertyMetadata(TextPropertyChanged));
		}

		public BraverenInfoTextBox()
		{
			ContextMenu = new EditorContextMenu();
		}

		public static readonly DependencyProperty InfoTextProperty =
			DependencyProperty.Register
			(
				"InfoText",
				typeof(string),
				typeof(BraverenInfoTextBox),
				new PropertyMetadata(string.Empty)
			);

		public string InfoText
		{
			get { return (string)GetValue(InfoTextProperty); }
			set { SetValue(InfoTextProperty, value); }
		}

		/// <summary>
		/// Registered read-only, so only this class can set HasText, through the private key.
		/// </summary>
		private static readonly DependencyPropertyKey HasTextPropertyKey =
		  DependencyProperty.RegisterReadOnly
		  (
			"HasText",
			typeof(bool),
			typeof(BraverenInfoTextBox),
			new FrameworkPropertyMetadata(false)
		  );

		public static readonly DependencyProperty HasTextProperty = HasTextPropertyKey.DependencyProperty;

		public bool HasText
		{
			get
			{
				return (bool)GetValue(HasTextProperty);
			}
		}

		private static void TextPropertyChanged(DependencyObject sender, DependencyPropertyChangedEventArgs args)
		{
			BraverenInfoTextBox infoTxt = (BraverenInfoTextBox)sender;
			bool hasText = infoTxt.Text.Length > 0;
			// HasText is written only when it flips between empty and non-empty, so ordinary
			// keystrokes raise no HasText change notification.
			if ( hasText != infoTxt.HasText )
			{ 
				infoTxt.SetValue(HasTextPropertyKey, hasText);
			}
		}
	}
}
