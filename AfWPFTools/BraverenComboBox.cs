/*
 * An editable ComboBox that shows a placeholder TextBlock while nothing is selected. It replaces
 * the edit box's context menu with Cut/Copy/Paste and forwards the edit box's text changes and key
 * presses through its own delegate events. OnApplyTemplate finds the template parts and wires the
 * handlers. UpdateNoSelection runs after template application, when NoSelectionText changes and
 * when the selection changes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace Braveren.AppFramework.WPF
{
	#region BraverenComboBox

	/// <summary>
	/// EditableComboBox
	/// </summary>
	[TemplatePart(Name = "PART_NoSelectionView", Type = typeof(TextBlock))]
	public class BraverenComboBox : ComboBox
	{
		#region 属性相关,
		#region NoSelectionText
		public static readonly DependencyProperty NoSelectionTextProperty = DependencyProperty.Register(
			"NoSelectionText", typeof(string), typeof(BraverenComboBox),

			new FrameworkPropertyMetadata(null, OnNoSelectionTextChanged));

		public string NoSelectionText
		{
			get { return (string)GetValue(NoSelectionTextProperty); }
			set { SetValue(NoSelectionTextProperty, value); }
		}
		private static void OnNoSelectionTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BraverenComboBox comboBox = d as BraverenComboBox;
			if (comboBox != null)
				comboBox.UpdateNoSelection();
		}

		/// <summary>
		/// The placeholder is visible only when its text is non-empty and there is no selected
		/// item. Before the template is applied, the part is null and nothing happens.
		/// </summary>
		protected void UpdateNoSelection()
		{
			if (_NoSelectionView == null)
				return;
			_NoSelectionView.Text = NoSelectionText;
			_NoSelectionView.Visibility = string.IsNullOrEmpty(_NoSelectionView.Text) || SelectedItem != null ? Visibility.Collapsed : Visibility.Visible;
		}
		#endregion
		#endregion

		#region 事件区域

		#region 依赖属性事件定义区域

		#region TextChanged
		/// <summary>
		/// Raised on every edit box change with the sender and the box's current text.
		/// </summary>
		public event TextChangedDelegate TextChanged;
		#endregion

		#region KeyDown
		/// <summary>
		/// Raised on every key down in the edit box, with true only for the Return key.
		/// </summary>
		public event KeyDownDelegate KeyDownHandler;
		#endregion
		#endregion
		#endregion

		#region 变量区域
		private TextBlock _NoSelectionView;
		private TextBox _textbox;

		/// <summary>
		/// Item container that raises the bubbling MouseDownOnBraverenComboBoxItem event after base
		/// mouse-down handling. GetContainerForItemOverride makes every item one of these.
		/// </summary>
		private class BraverenComboBoxItem : ComboBoxItem
		{
			#region 事件区域
			#region MouseDownOnBraverenComboBoxItem
			public static readonly RoutedEvent MouseDownOnBraverenComboBoxItemEvent = EventManager.RegisterRoutedEvent(
				"MouseDownOnBraverenComboBoxItem",
				RoutingStrategy.Bubble,
				typeof(RoutedEventHandler),
				typeof(BraverenComboBoxItem)
			);

			public event RoutedEventHandler MouseDownOnBraverenComboBoxItem
			{
				add
				{
					AddHandler(MouseDownOnBraverenComboBoxItemEvent, value);
				}
				remove
				{
					RemoveHandler(MouseDownOnBraverenComboBoxItemEvent, value);
				}
			}

			protected override void OnMouseDown(MouseButtonEventArgs e)
			{
				base.OnMouseDown(e);

				RoutedEventArgs args = new RoutedEventArgs(MouseDownOnBraverenComboBoxItemEvent);
				this.RaiseEvent(args);
			}
			#endregion
			#endregion
		}
		#endregion

		#region 构造函数
		public BraverenComboBox()
		{
			// IsEditable makes the template provide PART_EditableTextBox, and StaysOpenOnEdit
			// keeps the dropdown open while the user types.
			IsEditable = true;
			StaysOpenOnEdit = true;
		}
		#endregion

		protected override DependencyObject GetContainerForItemOverride()
		{
			return new BraverenComboBoxItem();
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// When the template is applied again, the handlers leave the old edit box before the
			// new one is looked up, so events are not handled twice.
			if (_textbox != null)
			{
				_textbox.TextChanged -= OnTextChanged;
				_textbox.KeyDown -= OnKeyDownHandler;
				_textbox.PreviewMouseLeftButtonDown -= _textbox_PreviewMouseLeftButtonDown;
			}
			_textbox = Template.FindName("PART_EditableTextBox", this) as TextBox;
			if (_textbox != null)
			{
				// Each template application gets a new menu instance for the new edit box.
				_textbox.ContextMenu = new EditorContextMenu();
				_textbox.TextChanged += OnTextChanged;
				_textbox.KeyDown += OnKeyDownHandler;
			}
 
			_NoSelectionView = Template.FindName("PART_NoSelectionView", this) as TextBlock;
			// Runs now because the placeholder part was null until the template was applied.
			UpdateNoSelection();
		}
		private void _textbox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
		{
		}

		#region 事件接受函数区域
		private void OnTextChanged(object sender, TextChangedEventArgs e)
		{
			if (TextChanged != null)
			{
				TextChanged(sender, _textbox.Text);
			}
		}

		private void OnKeyDownHandler(object sender, KeyEventArgs e)
		{
			if (KeyDownHandler != null)
			{
				KeyDownHandler(sender, e.Key == Key.Return);
			}
		}
		#endregion

		protected override void OnPreviewKeyDown(KeyEventArgs e)
		{
			// Escape closes the dropdown, and marking it handled keeps it from the base ComboBox
			// and from OnKeyDown.
			if (e.Key == Key.Escape)
			{
				IsDropDownOpen = false;
				e.Handled = true;
			}
			else
			{
				base.OnPreviewKeyDown(e);
			}
		}

		protected override void OnKeyDown(KeyEventArgs e)
		{
			// Escape is swallowed. Return is swallowed only while the dropdown is closed, and
			// every other key goes to base handling.
			if (e.Key == Key.Escape)
				e.Handled = true;
			else if (e.Key == Key.Return && !IsDropDownOpen)
				e.Handled = true;
			else
				base.OnKeyDown(e);
		}

		protected override void OnSelectionChanged(SelectionChangedEventArgs e)
		{
			base.OnSelectionChanged(e);
			// A new or cleared selection can hide or show the placeholder.
			UpdateNoSelection();
		}
	}
	#endregion

	#region EditorContextMenu

	/// <summary>
	/// Each item acts on PlacementTarget only when it is a TextBox. For any other target, the
	/// clicks do nothing.
	/// </summary>
	public class EditorContextMenu : ContextMenu
	{
		public EditorContextMenu()
		{
			//append item "cut", "copy", "paste"
			MenuItem cut = new MenuItem();
			cut.Header = "Cut";
			cut.ToolTip = "Cut";
			cut.Click += delegate(object sender, RoutedEventArgs e)
			{
				if (PlacementTarget is TextBox)
					((TextBox)PlacementTarget).Cut();
			};
			Items.Add(cut);

			MenuItem copy = new MenuItem();
			copy.Header = "Copy";
			copy.ToolTip = "Copy";
			copy.Click += delegate(object sender, RoutedEventArgs e)
			{
				if (PlacementTarget is TextBox)
					((TextBox)PlacementTarget).Copy();
			};
			Items.Add(copy);

			MenuItem paste = new MenuItem();
			paste.Header = "Paste";
			paste.ToolTip = "Paste";
			paste.Click += delegate(object sender, RoutedEventArgs e)
			{
				if (PlacementTarget is TextBox)
					((TextBox)PlacementTarget).Paste();
			};
			Items.Add(paste);
		}
	}
	#endregion
}
