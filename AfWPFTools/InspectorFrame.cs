using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Shows the ValuePropertyBag in its DataContext: one item per property, in the bag's order, and
	/// a nested frame in an expander for a bag in the bag. A property whose CustomizedControlType
	/// names a control (an assembly-qualified type name, or a short name of
	/// InspectorFrameHelper.GetControlTypeName) gets that control; the others get a plain editor of
	/// their value. Each item has its property as DataContext and follows its Visible, Enabled and
	/// Hint. The items are built again when the bag or its list changes.
	/// </summary>
	public class InspectorFrame : StackPanel
	{
		public InspectorFrame()
		{
			DataContextChanged += OnDataContextChanged;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			ValuePropertyBag oldBag = e.OldValue as ValuePropertyBag;
			if (oldBag != null)
				oldBag.ValuePropertyList.CollectionChanged -= OnListChanged;

			ValuePropertyBag bag = e.NewValue as ValuePropertyBag;
			if (bag != null)
				bag.ValuePropertyList.CollectionChanged += OnListChanged;

			Build();
		}

		private void OnListChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			Build();
		}

		private void Build()
		{
			Children.Clear();

			ValuePropertyBag bag = DataContext as ValuePropertyBag;
			if (bag == null)
				return;

			foreach (ValuePropertyBase property in bag.ValuePropertyList)
			{
				FrameworkElement item = CreateItem(property);
				item.DataContext = property;
				item.SetBinding(VisibilityProperty, new Binding("Visible") { Converter = new BooleanToVisibilityConverter() });
				item.SetBinding(IsEnabledProperty, "Enabled");
				item.SetBinding(ToolTipProperty, "Hint");
				Children.Add(item);
			}
		}

		private static FrameworkElement CreateItem(ValuePropertyBase property)
		{
			Type controlType = string.IsNullOrEmpty(property.CustomizedControlType) ? null : Type.GetType(InspectorFrameHelper.GetControlTypeName(property.CustomizedControlType));
			if (controlType != null && typeof(FrameworkElement).IsAssignableFrom(controlType))
				return (FrameworkElement)Activator.CreateInstance(controlType);

			if (property is ValuePropertyBag)
			{
				Expander expander = new Expander { Content = new InspectorFrame() };
				expander.SetBinding(HeaderedContentControl.HeaderProperty, "Name");
				expander.SetBinding(Expander.IsExpandedProperty, "IsExpanded");
				return expander;
			}

			if (property is ValuePropertyBool)
			{
				CheckBox checkBox = new CheckBox();
				checkBox.SetBinding(ContentControl.ContentProperty, "Name");
				checkBox.SetBinding(System.Windows.Controls.Primitives.ToggleButton.IsCheckedProperty, "Value");
				return checkBox;
			}

			if (property is ValuePropertyTrigger)
			{
				Button button = new Button { HorizontalAlignment = HorizontalAlignment.Left };
				button.SetBinding(ContentControl.ContentProperty, "Value");
				button.Click += delegate { ((ValuePropertyTrigger)property).Trigger(); };
				return button;
			}

			if (property is ValuePropertyLabel)
			{
				TextBlock label = new TextBlock { TextWrapping = TextWrapping.Wrap };
				label.SetBinding(TextBlock.TextProperty, "Value");
				return label;
			}

			FrameworkElement editor;
			if (property is ValuePropertyItemList)
			{
				ComboBox comboBox = new ComboBox();
				comboBox.SetBinding(ItemsControl.ItemsSourceProperty, "Items");
				comboBox.SetBinding(System.Windows.Controls.Primitives.Selector.SelectedIndexProperty, "SelectedItem");
				editor = comboBox;
			}
			else
			{
				TextBox textBox = new TextBox();
				textBox.SetBinding(TextBox.TextProperty, new Binding("Value") { UpdateSourceTrigger = UpdateSourceTrigger.LostFocus });
				editor = textBox;
			}

			// caption left of the editor
			TextBlock caption = new TextBlock { Width = 160, VerticalAlignment = VerticalAlignment.Center };
			caption.SetBinding(TextBlock.TextProperty, "Name");
			DockPanel.SetDock(caption, Dock.Left);

			DockPanel row = new DockPanel();
			row.Children.Add(caption);
			row.Children.Add(editor);
			return row;
		}
	}

	/// <summary>
	/// The inspector's label: a property names this type as its customized control type to be shown
	/// as a label.
	/// </summary>
	public class InspectorItemLabel : Control
	{
		static InspectorItemLabel()
		{
			DefaultStyleKeyProperty.OverrideMetadata(typeof(InspectorItemLabel), new FrameworkPropertyMetadata(typeof(InspectorItemLabel)));
		}
	}

	/// <summary>
	/// Sets what the inspector shows of a property.
	/// </summary>
	public static class InspectorFrameHelper
	{
		/// <summary>
		/// The controls that properties name by a short name: the name, then the control's
		/// assembly-qualified type name.
		/// </summary>
		private static readonly Dictionary<string, string> ControlTypeNames = new Dictionary<string, string>
		{
			{ "WhiteBalance", "Braveren.NGStudio.EditorComponents.Util.WhiteBalanceControl, X_EditorComponentsUtil" },
			{ "InspectorItemFillClip", "Braveren.NGStudio.EditorComponents.TitleEditorComponents.InspectorItemFillClip, X_TitleEditorComponents" },
		};

		/// <summary>
		/// The type name of the control that a property's CustomizedControlType names: the control
		/// of a short name, else the name itself (an assembly-qualified type name, or a name with no
		/// control, which keeps the plain editor).
		/// </summary>
		public static string GetControlTypeName(string customizedControlType)
		{
			string typeName;
			return customizedControlType != null && ControlTypeNames.TryGetValue(customizedControlType, out typeName) ? typeName : customizedControlType;
		}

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
