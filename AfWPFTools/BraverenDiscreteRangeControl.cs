/*
 * Draws a row of discrete steps for a numeric range and lets the pointer pick a value. The static
 * constructor binds a class-level command and hooks Minimum, Maximum and Value so their changes
 * reach UpdateItems, which rebuilds one item per step in the template panel, and UpdateValues,
 * which flags each item at or below Value. Pointer movement keeps a hover value in mMouseOverValue
 * and flags the items at or below it. Nothing is drawn until OnApplyTemplate supplies the panel,
 * because every update method does nothing while mPanel is null.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
	[TemplatePart(Name = "PART_Panel", Type = typeof(Panel))]
	[Localizability(LocalizationCategory.Ignore)]
	[DefaultEvent("ValueChanged")]
	[DefaultProperty("Value")]
	public class BraverenDiscreteRangeControl : RangeBase
	{
		#region Routed Command SetRangeValue
		/// <summary>
		/// ROUTED COMMAND: a simple routed command, bound at class level, that sets the
		/// <see cref="RangeBase.Value"/> of the control to the value passed as the command parameter.
		/// </summary>
		internal static RoutedCommand SetRangeValueCommand = null;
		#endregion

		#region Constructors
		/// <summary>
		/// Static Constructor for the <see cref="BraverenDiscreteRangeControl"/> class.
		/// </summary>
		static BraverenDiscreteRangeControl()
		{
			// Items execute this command with this control as the target, and the class-level
			// binding lets every instance handle it without its own binding.
			SetRangeValueCommand = new RoutedCommand("SetRangeValue", typeof(BraverenDiscreteRangeControl));
			CommandManager.RegisterClassCommandBinding(typeof(BraverenDiscreteRangeControl), new CommandBinding(SetRangeValueCommand, OnSetRangeValue));

			//This OverrideMetadata call tells the system that this element wants to provide
			//a style that is different than its base class
			FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(BraverenDiscreteRangeControl), new FrameworkPropertyMetadata(typeof(BraverenDiscreteRangeControl)));

			//Declare Range bounds properties.
			RangeBase.MinimumProperty.OverrideMetadata(typeof(BraverenDiscreteRangeControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure, OnMinMaxChanged));
			// Changing Minimum or Maximum rebuilds the items; with the defaults 0 and 5 the panel
			// holds six items, valued 0 to 5.
			RangeBase.MaximumProperty.OverrideMetadata(typeof(BraverenDiscreteRangeControl), new FrameworkPropertyMetadata(5.0, FrameworkPropertyMetadataOptions.AffectsMeasure, OnMinMaxChanged));

			// Value binds two-way by default so a value picked with the mouse is written back to a
			// bound source; each change refreshes the in-range flags.
			RangeBase.ValueProperty.OverrideMetadata(typeof(BraverenDiscreteRangeControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
		}
		#endregion

		#region Properties
		#region RangeControlItemStyle



		public static readonly DependencyProperty RangeControlItemStyleProperty = DependencyProperty.Register("RangeControlItemStyle", typeof(Style), typeof(BraverenDiscreteRangeControl), new FrameworkPropertyMetadata(null, OnItemStyleChanged));
		public Style RangeControlItemStyle
		{
			get { return (Style)GetValue(RangeControlItemStyleProperty); }
			set { SetValue(RangeControlItemStyleProperty, value); }
		}

		#endregion

		#region RangeControlItemStyleMinimum

		public static readonly DependencyProperty RangeControlItemStyleMinimumProperty = DependencyProperty.Register("RangeControlItemStyleMinimum", typeof(Style), typeof(BraverenDiscreteRangeControl), new FrameworkPropertyMetadata(null, OnItemStyleChanged));
		public Style RangeControlItemStyleMinimum
		{
			get { return (Style)GetValue(RangeControlItemStyleMinimumProperty); }
			set { SetValue(RangeControlItemStyleMinimumProperty, value); }
		}

		#endregion

		#region RangeControlItemStyleMaximum

		public static readonly DependencyProperty RangeControlItemStyleMaximumProperty = DependencyProperty.Register("RangeControlItemStyleMaximum", typeof(Style), typeof(BraverenDiscreteRangeControl), new FrameworkPropertyMetadata(null, OnItemStyleChanged));
		public Style RangeControlItemStyleMaximum
		{
			get { return (Style)GetValue(RangeControlItemStyleMaximumProperty); }
			set { SetValue(RangeControlItemStyleMaximumProperty, value); }
		}

		private static void OnItemStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BraverenDiscreteRangeControl control = (BraverenDiscreteRangeControl)d;
			control.UpdateItems();
			control.UpdateValues();
		}
		#endregion

		#region IsResetValueOnClick

		public static readonly DependencyProperty IsResetValueOnClickProperty = DependencyProperty.Register("IsResetValueOnClick", typeof(bool), typeof(BraverenDiscreteRangeControl), new UIPropertyMetadata(false));
		public bool IsResetValueOnClick
		{
			get { return (bool)GetValue(IsResetValueOnClickProperty); }
			set { SetValue(IsResetValueOnClickProperty, value); }
		}
		#endregion
		#endregion

		#region Overrides
		protected override Size MeasureOverride(Size constraint)
		{
			return base.MeasureOverride(constraint);
		}

		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			// The template must supply a Panel named PART_Panel; if it is missing, mPanel stays
			// null and the control shows no items.
			Panel = GetTemplateChild("PART_Panel") as Panel;

			// Items are first built here, because the Minimum, Maximum and style callbacks that
			// fire earlier find no panel.
			UpdateItems();
			UpdateValues();
		}

		protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
		{
			if (!IsFocused)
			{
				Focus();
			}

			base.OnPreviewMouseLeftButtonDown(e);
		}
		
		protected override void OnMouseEnter(MouseEventArgs e)
		{
			mMouseOverValue = double.NaN;
			base.OnMouseEnter(e);
		}

		protected override void OnMouseLeave(MouseEventArgs e)
		{
			// Resetting to NaN clears every hover flag, since any comparison with NaN is false,
			// and then the Value flags are reapplied.
			this.mMouseOverValue = double.NaN;
			UpdateMouseOverValues();
			UpdateValues();
			base.OnMouseLeave(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			// The hover flags are recomputed only when the pointer reaches an item with a
			// different RangeValue, not on every move.
			HitTestResult result = VisualTreeHelper.HitTest(this, e.GetPosition(this));
			if(result != null && result.VisualHit != null)
			{
				BraverenDiscreteRangeControlItem item = VisualTree.FindParent<BraverenDiscreteRangeControlItem>(result.VisualHit);
				if(item != null && item.RangeValue != mMouseOverValue)
				{
					this.mMouseOverValue = item.RangeValue;
					UpdateMouseOverValues();
				}
			}

			base.OnMouseMove(e);
		}
		#endregion

		#region Private Methods
		protected Panel Panel
		{
			get { return mPanel;  }
			set { mPanel = value; }
		}

		private static void OnSetRangeValue(object sender, ExecutedRoutedEventArgs e)
		{
			BraverenDiscreteRangeControl control = sender as BraverenDiscreteRangeControl;
			if (control != null)
			{
				// The parameter is unboxed straight to double, so the command must be executed
				// with a double, as the items do.
				control.Value = (double)e.Parameter;
			}
		}

		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BraverenDiscreteRangeControl control = d as BraverenDiscreteRangeControl;
			if (control != null)
			{
				control.UpdateValues();
			}
		}

		private static void OnMinMaxChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BraverenDiscreteRangeControl control = d as BraverenDiscreteRangeControl;
			if (control != null)
			{
				control.UpdateItems();
				control.UpdateValues();
			}
		}		

		private void UpdateItems()
		{
			if (mPanel != null)
			{
				// Old items are dropped first, so after a rebuild the panel holds only the items
				// added below.
				mPanel.Children.Clear();

				// Only the middle steps use the truncated bounds, while the end items keep the
				// exact values: Minimum 0.5 and Maximum 3.5 give items 0.5, 1, 2 and 3.5. If
				// Minimum equals Maximum the loop adds nothing and two items with the same value
				// are added.
				int min = (int)this.Minimum;
				int max = (int)this.Maximum;

				// add minimum
				BraverenDiscreteRangeControlItem item = new BraverenDiscreteRangeControlItem(this.Minimum);
				if (this.RangeControlItemStyleMinimum != null)
				{
					item.Style = this.RangeControlItemStyleMinimum;
				}
				mPanel.Children.Add(item);

				// add middle, minus the min and max
				for (int i = min + 1; i < max; i++)
				{
					item = new BraverenDiscreteRangeControlItem(i);
					if (this.RangeControlItemStyle != null)
					{
						item.Style = this.RangeControlItemStyle;
					}
					mPanel.Children.Add(item);
				}

				// add max
				item = new BraverenDiscreteRangeControlItem(this.Maximum);
				if (this.RangeControlItemStyleMaximum != null)
				{
					item.Style = this.RangeControlItemStyleMaximum;
				}
				mPanel.Children.Add(item);
			}
		}

		private void UpdateValues()
		{
			if (mPanel != null)
			{
				double value = this.Value;
				// With Value 2 and the default range, items 0, 1 and 2 are flagged and 3, 4 and 5
				// are not.
				foreach (BraverenDiscreteRangeControlItem item in mPanel.Children)
				{
					item.IsInRangeValue = (item.RangeValue <= value);
				}
			}
		}

		private void ClearValues()
		{
			if (mPanel != null)
			{
				foreach (BraverenDiscreteRangeControlItem item in mPanel.Children)
				{
					item.IsInRangeValue = false;
				}
			}
		}

		private void UpdateMouseOverValues()
		{
			if(mPanel != null)
			{
				foreach(BraverenDiscreteRangeControlItem item in mPanel.Children)
				{
					// Mirrors UpdateValues for the hovered value: hovering item 3 flags items 0 to
					// 3.
					item.IsInMouseOverRangeValue = (this.mMouseOverValue != double.NaN && item.RangeValue <= mMouseOverValue);
				}
			}
		}
		#endregion

		#region Private Members
		private Panel mPanel;
		/// <summary>
		/// NaN means no item is hovered; OnMouseEnter and OnMouseLeave set it and OnMouseMove
		/// replaces it with an item's RangeValue.
		/// </summary>
		private double mMouseOverValue = double.NaN;
		#endregion
	}
}
