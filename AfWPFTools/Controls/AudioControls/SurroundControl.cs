/*
 * Implements a WPF surround-panning control that adds, on top of MiniSurroundControl, sliders and
 * text blocks for angle, left/right, front/back, spread, center and LFE, plus two rectangles that
 * mark the left and right sound sources. OnApplyTemplate pulls each named part from the template.
 * Each part property's setter detaches the previous part and attaches the new one. Angle, spread,
 * center and LFE sliders are two-way bound to their own dependency properties, while the position
 * sliders write Position through ValueChanged handlers and OnPositionChanged pushes Position back
 * into them. Every value has a paired Is*Active flag that is recomputed from the value and, when
 * set directly, moves the value to or from its default, and ArrangeSoundSorce places both sources
 * by casting rays from Position to the edge of the thumb field.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Braveren.AppFramework.WPF.Controls.AudioControls
{
	/// <summary>
	/// Every part is optional: a missing or wrongly typed part arrives as null, and each setter and
	/// handler below checks for null before touching it.
	/// </summary>
	[TemplatePart(Name = "PART_Thumb", Type = typeof(Thumb))]
	[TemplatePart(Name = "PART_LeftSoundSource", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_RightSoundSource", Type = typeof(Rectangle))]
	[TemplatePart(Name = "PART_AngleSlider", Type = typeof(RangeBase))]
	[TemplatePart(Name = "PART_AngleText", Type = typeof(TextBlock))]
	[TemplatePart(Name = "PART_LeftRightSlider", Type = typeof(RangeBase))]
	[TemplatePart(Name = "PART_LeftRightText", Type = typeof(TextBlock))]
	[TemplatePart(Name = "PART_FrontBackSlider", Type = typeof(RangeBase))]
	[TemplatePart(Name = "PART_FrontBackText", Type = typeof(TextBlock))]
	[TemplatePart(Name = "PART_HorizontalPositionSlider", Type = typeof(RangeBase))]
	[TemplatePart(Name = "PART_VerticalPositionSlider", Type = typeof(RangeBase))]
	[TemplatePart(Name = "PART_SpreadSlider", Type = typeof(RangeBase))]
	[TemplatePart(Name = "PART_SpreadText", Type = typeof(TextBlock))]
	[TemplatePart(Name = "PART_CenterSlider", Type = typeof(RangeBase))]
	[TemplatePart(Name = "PART_CenterText", Type = typeof(TextBlock))]
	[TemplatePart(Name = "PART_LfeSlider", Type = typeof(RangeBase))]
	[TemplatePart(Name = "PART_LfeText", Type = typeof(TextBlock))]
	[TemplatePart(Name = "PART_LFEonlyCheckBox", Type = typeof(CheckBox))]
	public class SurroundControl : MiniSurroundControl
    {

        #region Parts

        /// <summary>
        /// Backing field for AngleSlider; the setter needs the old instance to unhook its mouse
        /// handlers before replacing it.
        /// </summary>
        private RangeBase _angleSlider;
		/// <summary>
		/// Arranged directly by ArrangeSoundSorce; stays null when the template lacks the part,
		/// which disables source placement.
		/// </summary>
		private Rectangle LeftSoundSource { get; set; }

		private Rectangle RightSoundSource { get; set; }

		/// <summary>
		/// Range is forced to -180..180 to match CoerceAngleValue, so the slider cannot offer
		/// values that coercion would clip.
		/// </summary>
		private RangeBase AngleSlider {
			get { return this._angleSlider; }
			set
			{
				if (this._angleSlider != null)
					this.UnhookSliderMouseEvents(this._angleSlider);

				this._angleSlider = value;

				if (this._angleSlider != null)
				{
					this._angleSlider.Minimum = -180.0;
					this._angleSlider.Maximum = 180.0;
					// Two-way binding makes the slider a view of AngleValue, so changes from
					// either side reach OnAngleValueChanged and the layout.
					var binding = new Binding("AngleValue") { Source = this, Mode = BindingMode.TwoWay };
					this._angleSlider.SetBinding(RangeBase.ValueProperty, binding);

					this.HookSliderMouseEvents(this._angleSlider);
				}
			}
		}

		/// <summary>
		/// Double-clicking this text block resets AngleValue through OnMouseDoubleClick; the
		/// handler is moved with the instance so an old template's block stops reacting.
		/// </summary>
		public TextBlock AngleTextBlock {
			get { return this._angleTextBlock; }
			set
			{
				if (this._angleTextBlock != null)
					this._angleTextBlock.MouseLeftButtonDown -= this.OnMouseDoubleClick;

				this._angleTextBlock = value;

				if (this._angleTextBlock != null)
					this._angleTextBlock.MouseLeftButtonDown += this.OnMouseDoubleClick;
			}
		}

		private RangeBase _leftRightSlider;

		/// <summary>
		/// Shows Position.X rescaled to -1..1, with no binding; OnLeftRightScrollBarValueChanged
		/// and OnPositionChanged keep the two in step.
		/// </summary>
		private RangeBase LeftRightSlider {
			get { return this._leftRightSlider; }
			set
			{
				if (this._leftRightSlider != null)
					this.UnhookSliderMouseEvents(this._leftRightSlider);

				// Must run before the field is reassigned, because it unsubscribes from the old
				// slider held in the field.
				this.UnbindScrollBar(this._leftRightSlider, this.OnLeftRightScrollBarValueChanged);

				this._leftRightSlider = value;

				// Initial value maps X from 0..1 to -1..1, e.g. X = 0.25 gives 0.25 * 2 - 1 =
				// -0.5.
				this.InitScrollBar(this._leftRightSlider, -1, 1, this.Position.X * 2 - 1, this.OnLeftRightScrollBarValueChanged);

				if (this._leftRightSlider != null)
					this.HookSliderMouseEvents(this._leftRightSlider);
			}
		}

		public TextBlock LeftRightTextBlock {
			get { return this._leftRightTextBlock; }
			set
			{
				if (this._leftRightTextBlock != null)
					this._leftRightTextBlock.MouseLeftButtonDown -= this.OnMouseDoubleClick;
				this._leftRightTextBlock = value;
				if (this._leftRightTextBlock != null)
					this._leftRightTextBlock.MouseLeftButtonDown += this.OnMouseDoubleClick;
			}
		}

		private RangeBase _horizontalPositionSlider;

		/// <summary>
		/// Unlike the other slider setters, this one does nothing when the same instance is
		/// assigned again, so handlers are not re-added.
		/// </summary>
		private RangeBase HorizontalPositionSlider
		{
			get { return this._horizontalPositionSlider; }
			set
			{
				if (this._horizontalPositionSlider != value)
				{
					if (this._horizontalPositionSlider != null)
						this.UnhookSliderMouseEvents(this._horizontalPositionSlider);

					this.UnbindScrollBar(this._horizontalPositionSlider, this.OnHorizontalScrollBarValueChanged);

					this._horizontalPositionSlider = value;
					this.InitScrollBar(this._horizontalPositionSlider, 0.0, 1.0, this.Position.X, this.OnHorizontalScrollBarValueChanged);

					if (this._horizontalPositionSlider != null)
						this.HookSliderMouseEvents(this._horizontalPositionSlider);
				}
			}
		}

		private RangeBase _frontBackSlider;

		/// <summary>
		/// Shows Position.Y rescaled and inverted to -1..1, so a smaller Y gives a larger
		/// front/back value.
		/// </summary>
		private RangeBase FrontBackSlider {
			get { return this._frontBackSlider; }
			set
			{
				if (this._frontBackSlider != null)
					this.UnhookSliderMouseEvents(this._frontBackSlider);

				this.UnbindScrollBar(this._frontBackSlider, this.OnFrontBackScrollBarValueChanged);

				this._frontBackSlider = value;

				// E.g. Y = 0 gives (1 - 0) * 2 - 1 = 1, and Y = 1 gives -1.
				this.InitScrollBar(this._frontBackSlider, -1, 1, (1 - this.Position.Y) * 2 - 1, this.OnFrontBackScrollBarValueChanged);

				if (this._frontBackSlider != null)
					this.HookSliderMouseEvents(this._frontBackSlider);
			}
		}

		public TextBlock FrontBackTextBlock {
			get { return this._frontBackTextBlock; }
			set
			{
				if (this._frontBackTextBlock != null)
					this._frontBackTextBlock.MouseLeftButtonDown -= this.OnMouseDoubleClick;
				this._frontBackTextBlock = value;
				if (this._frontBackTextBlock != null)
					this._frontBackTextBlock.MouseLeftButtonDown += this.OnMouseDoubleClick;
			}
		}

		private RangeBase _verticalPositionSlider;

		/// <summary>
		/// Raw 0..1 view of Position.Y; its enabled state also follows IsVerticalShiftAllowed.
		/// </summary>
		private RangeBase VerticalPositionSlider
		{
			get { return this._verticalPositionSlider; }
			set
			{
				if (this._verticalPositionSlider != value)
				{
					if (this._verticalPositionSlider != null)
						this.UnhookSliderMouseEvents(this._verticalPositionSlider);

					this.UnbindScrollBar(this._verticalPositionSlider, this.OnVerticalScrollBarValueChanged);

					this._verticalPositionSlider = value;
					this.InitScrollBar(this._verticalPositionSlider, 0.0, 1.0, this.Position.Y, this.OnVerticalScrollBarValueChanged);

					// Applies the current IsVerticalShiftAllowed at attach time, because
					// OnIsVerticalShiftAllowedChanged only runs when that flag changes.
					if (this.VerticalPositionSlider != null)
						this.VerticalPositionSlider.IsEnabled = this.IsVerticalShiftAllowed;

					if (this._verticalPositionSlider != null)
						this.HookSliderMouseEvents(this._verticalPositionSlider);
				}
			}
		}

		private RangeBase _spreadSlider;

		/// <summary>
		/// Bound two-way to SpreadValue over 0..1, the same range CoerceSpreadValue keeps.
		/// </summary>
		private RangeBase SpreadSlider {
			get { return this._spreadSlider; }
			set
			{
				if (this._spreadSlider != null)
					this.UnhookSliderMouseEvents(this._spreadSlider);

				this._spreadSlider = value;

				if (this._spreadSlider != null)
				{
					this._spreadSlider.Minimum = 0;
					this._spreadSlider.Maximum = 1;
					var binding = new Binding("SpreadValue") { Source = this, Mode = BindingMode.TwoWay };
					this._spreadSlider.SetBinding(RangeBase.ValueProperty, binding);

					this.HookSliderMouseEvents(this._spreadSlider);
				}
			}
		}

		public TextBlock SpreadTextBlock {
			get { return this._spreadTextBlock; }
			set
			{
				if (this._spreadTextBlock != null)
					this._spreadTextBlock.MouseLeftButtonDown -= this.OnMouseDoubleClick;
				this._spreadTextBlock = value;
				if (this._spreadTextBlock != null)
					this._spreadTextBlock.MouseLeftButtonDown += this.OnMouseDoubleClick;
			}
		}

		private RangeBase _centerSlider;

		/// <summary>
		/// Bound two-way to CenterValue over 0..1, matching CoerceCenterValue.
		/// </summary>
		private RangeBase CenterSlider {
			get { return this._centerSlider; }
			set
			{
				if (this._centerSlider != null)
					this.UnhookSliderMouseEvents(this._centerSlider);

				this._centerSlider = value;

				if (this._centerSlider != null)
				{
					this._centerSlider.Minimum = 0;
					this._centerSlider.Maximum = 1;
					var binding = new Binding("CenterValue") { Source = this, Mode = BindingMode.TwoWay };
					this._centerSlider.SetBinding(RangeBase.ValueProperty, binding);

					this.HookSliderMouseEvents(this._centerSlider);
				}
			}
		}

		public TextBlock CenterTextBlock {
			get { return this._centerTextBlock; }
			set
			{
				if (this._centerTextBlock != null)
					this._centerTextBlock.MouseLeftButtonDown -= this.OnMouseDoubleClick;
				this._centerTextBlock = value;
				if (this._centerTextBlock != null)
					this._centerTextBlock.MouseLeftButtonDown += this.OnMouseDoubleClick;
			}
		}

		private RangeBase _lfeSlider;

		/// <summary>
		/// Bound two-way to LfeValue over 0..1; this slider is not among those OnIsOnlyLFEChanged
		/// disables.
		/// </summary>
		private RangeBase LfeSlider {
			get { return this._lfeSlider; }
			set
			{
				if (this._lfeSlider != null)
					this.UnhookSliderMouseEvents(this._lfeSlider);

				this._lfeSlider = value;

				if (this._lfeSlider != null)
				{
					this._lfeSlider.Minimum = 0;
					this._lfeSlider.Maximum = 1;
					var binding = new Binding("LfeValue") { Source = this, Mode = BindingMode.TwoWay, };
					this._lfeSlider.SetBinding(RangeBase.ValueProperty, binding);

					this.HookSliderMouseEvents(this._lfeSlider);
				}
			}
		}

		private CheckBox _LFEonlyCheckBox;

		private CheckBox LFEonlyCheckBox {
			get { return this._LFEonlyCheckBox; }
			set
			{
				this._LFEonlyCheckBox = value;

				// Binds IsChecked two-way to IsOnlyLFE, so toggling the box triggers
				// OnIsOnlyLFEChanged.
				if (this._LFEonlyCheckBox != null)
				{
					var binding = new Binding("IsOnlyLFE") { Source = this, Mode = BindingMode.TwoWay };
					this._LFEonlyCheckBox.SetBinding(ToggleButton.IsCheckedProperty, binding);
				}
			}
		}

		public TextBlock LfeTextBlock {
			get { return this._lfeTextBlock; }
			set
			{
				if (this._lfeTextBlock != null)
					this._lfeTextBlock.MouseLeftButtonDown -= this.OnMouseDoubleClick;
				this._lfeTextBlock = value;
				if (this._lfeTextBlock != null)
					this._lfeTextBlock.MouseLeftButtonDown += this.OnMouseDoubleClick;
			}
		}


		private TextBlock _angleTextBlock;

		private TextBlock _leftRightTextBlock;

		private TextBlock _frontBackTextBlock;

		private TextBlock _spreadTextBlock;

		private TextBlock _centerTextBlock;

		private TextBlock _lfeTextBlock;

		/// <summary>
		/// Calls base.OnApplyTemplate first, then assigns every part through its property so each
		/// setter's hook, bind and range logic runs against the new template.
		/// </summary>
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();

			this.LeftSoundSource = this.GetTemplateChild("PART_LeftSoundSource") as Rectangle;
			this.RightSoundSource = this.GetTemplateChild("PART_RightSoundSource") as Rectangle;
			this.AngleSlider = this.GetTemplateChild("PART_AngleSlider") as RangeBase;
			this.AngleTextBlock = this.GetTemplateChild("PART_AngleText") as TextBlock;
			this.LeftRightSlider = this.GetTemplateChild("PART_LeftRightSlider") as RangeBase;
			this.LeftRightTextBlock = this.GetTemplateChild("PART_LeftRightText") as TextBlock;
			this.HorizontalPositionSlider = this.GetTemplateChild("PART_HorizontalPositionSlider") as RangeBase;
			this.FrontBackSlider = this.GetTemplateChild("PART_FrontBackSlider") as RangeBase;
			this.FrontBackTextBlock = this.GetTemplateChild("PART_FrontBackText") as TextBlock;
			this.VerticalPositionSlider = this.GetTemplateChild("PART_VerticalPositionSlider") as RangeBase;
			this.SpreadSlider = this.GetTemplateChild("PART_SpreadSlider") as RangeBase;
			this.SpreadTextBlock = this.GetTemplateChild("PART_SpreadText") as TextBlock;
			this.CenterSlider = this.GetTemplateChild("PART_CenterSlider") as RangeBase;
			this.CenterTextBlock = this.GetTemplateChild("PART_CenterText") as TextBlock;
			this.LfeSlider = this.GetTemplateChild("PART_LfeSlider") as RangeBase;
			this.LfeTextBlock = this.GetTemplateChild("PART_LfeText") as TextBlock;
			this.LFEonlyCheckBox = this.GetTemplateChild("PART_LFEonlyCheckBox") as CheckBox;
		}

		/// <summary>
		/// Passing true registers the handlers even for events already marked handled, so a press
		/// or release that the slider's own parts consume still brackets the change.
		/// </summary>
		private void HookSliderMouseEvents(RangeBase slider)
		{
			slider.AddHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.OnSliderMouseDown), true);
			slider.AddHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(this.OnSliderMouseUp), true);
		}

		private void UnhookSliderMouseEvents(RangeBase slider)
		{
			// A fresh delegate removes the earlier registration because delegates compare equal by
			// target and method.
			slider.RemoveHandler(PreviewMouseLeftButtonDownEvent, new MouseButtonEventHandler(this.OnSliderMouseDown));
			slider.RemoveHandler(PreviewMouseLeftButtonUpEvent, new MouseButtonEventHandler(this.OnSliderMouseUp));
		}

		/// <summary>
		/// Pairs with OnSliderMouseUp so a drag is reported as one change session through the base
		/// class's start and stop calls.
		/// </summary>
		private void OnSliderMouseDown(object sender, MouseButtonEventArgs e)
		{// Start Changing Value
			this.SliderValueStartChangingInvoke();
		}

		private void OnSliderMouseUp(object sender, MouseButtonEventArgs e)
		{// Stop Changing Value
			this.SliderValueStopChangingInvoke();
		}


		#endregion

		#region PositionProperty

		/// <summary>
		/// Pushes the new Position into the position sliders; their ValueChanged handlers then
		/// write Position again with the value just derived from it.
		/// </summary>
		protected override void OnPositionChanged(DependencyPropertyChangedEventArgs e)
		{
			base.OnPositionChanged(e);

			if (this.HorizontalPositionSlider != null)
			{
				this.HorizontalPositionSlider.Value = ((Point) e.NewValue).X;
				// The left/right slider is refreshed here only when the template also supplies
				// PART_HorizontalPositionSlider; likewise front/back depends on
				// PART_VerticalPositionSlider.
				if (this.LeftRightSlider != null)
					this.LeftRightSlider.Value = ((Point) e.NewValue).X * 2 - 1;
			}

			if (this.VerticalPositionSlider != null)
			{
				this.VerticalPositionSlider.Value = ((Point) e.NewValue).Y;
				if (this.FrontBackSlider != null)
					this.FrontBackSlider.Value = (1 - ((Point) e.NewValue).Y) * 2 - 1;
			}

			// Each axis is active when it differs from the default Position by at least 1e-05, so
			// tiny rounding drift does not flip the flags.
			var defaultPosition = (Point) PositionProperty.DefaultMetadata.DefaultValue;
			this.IsLeftRightActive = Math.Abs(this.Position.X - defaultPosition.X) >= 1e-05;
			this.IsFrontBackActive = Math.Abs(this.Position.Y - defaultPosition.Y) >= 1e-05;
		}

		/// <summary>
		/// Returns false whatever value is requested.
		/// </summary>
		protected override bool CoerceIsStereoModeValue(bool value)
		{
			return false;
		}

		/// <summary>
		/// Null-tolerant so the setters can call it for a part that was never assigned.
		/// </summary>
		private void UnbindScrollBar(RangeBase scrollBar, RoutedPropertyChangedEventHandler<double> onScrollBarValueChanged)
		{
			if (scrollBar != null)
				scrollBar.ValueChanged -= onScrollBarValueChanged;
		}

		/// <summary>
		/// Value is set before subscribing, so this initial write does not run the handler and
		/// rewrite Position.
		/// </summary>
		private void InitScrollBar(RangeBase scrollBar, double min, double max, double value, RoutedPropertyChangedEventHandler<double> onScrollBarValueChanged)
		{
			if (scrollBar != null)
			{
				scrollBar.Minimum = min;
				scrollBar.Maximum = max;
				scrollBar.Value = value;

				scrollBar.ValueChanged += onScrollBarValueChanged;
			}
		}

		/// <summary>
		/// Inverse of the X * 2 - 1 mapping, e.g. -1 gives X = 0 and 0.5 gives X = 0.75; Y is kept
		/// unchanged.
		/// </summary>
		private void OnLeftRightScrollBarValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
		{
			this.Position = new Point((e.NewValue / 2) + 0.5, this.Position.Y);
		}

		private void OnHorizontalScrollBarValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
		{
			// Writes the raw 0..1 value straight into X, keeping Y.
			this.Position = new Point(e.NewValue, this.Position.Y);
		}

		private void OnFrontBackScrollBarValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
		{
			// Inverse of the front/back mapping, e.g. 1 gives Y = 0 and -1 gives Y = 1; X is kept
			// unchanged.
			this.Position = new Point(this.Position.X, (-e.NewValue / 2) + 0.5);
		}

		private void OnVerticalScrollBarValueChanged(Object sender, RoutedPropertyChangedEventArgs<Double> e)
		{
			this.Position = new Point(this.Position.X, e.NewValue);
		}

		/// <summary>
		/// Attached to MouseLeftButtonDown, so it only acts when ClickCount is 2; the sender
		/// identifies which text block was double-clicked and thus which value to reset.
		/// </summary>
		private void OnMouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			if (e.ClickCount == 2)
            {
				if (sender == this.AngleTextBlock)
					this.ResetAngle();
				else if (sender == this.LeftRightTextBlock)
					this.ResetLeftRight();
				else if (sender == this.FrontBackTextBlock)
					this.ResetFrontBack();
				else if (sender == this.SpreadTextBlock)
					this.ResetSpread();
				else if (sender == this.CenterTextBlock)
					this.ResetCenter();
				else if (sender == this.LfeTextBlock)
					this.ResetLfe();
			}
		}

		#endregion

		#region AngleValueProperty

		/// <summary>
		/// Defaults to 0; CoerceAngleValue runs before OnAngleValueChanged, so the handler only
		/// sees clipped values.
		/// </summary>
		public static readonly DependencyProperty AngleValueProperty = DependencyProperty.Register("AngleValue", typeof(Double), typeof(SurroundControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnAngleValueChanged, CoerceAngleValue));

		public Double AngleValue
		{
			get { return (Double) this.GetValue(AngleValueProperty); }
			set { this.SetValue(AngleValueProperty, value); }
		}

		private static void OnAngleValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SurroundControl) d).OnAngleValueChanged(e);
		}

		/// <summary>
		/// Sets IsAngleActive from the new value, e.g. 30 makes it true; OnIsAngleActiveChanged
		/// then finds a non-default value and an active flag, so neither of its branches runs and
		/// no loop occurs.
		/// </summary>
		protected virtual void OnAngleValueChanged(DependencyPropertyChangedEventArgs e)
		{
			var defaultValue = (Double) AngleValueProperty.DefaultMetadata.DefaultValue;
			this.IsAngleActive = Math.Abs(this.AngleValue - defaultValue) >= 1e-05;

			this.ArrangeSoundSorce();
		}

		/// <summary>
		/// E.g. 200 becomes 180 and -250 becomes -180.
		/// </summary>
		private static object CoerceAngleValue(DependencyObject d, object value)
		{
			// In order to keep it in the boundary
			return Math.Max(-180, Math.Min(180, (double) value));
		}

		#endregion

		#region IsAngleActiveProperty

		/// <summary>
		/// Defaults to false; writing it directly moves AngleValue, while OnAngleValueChanged also
		/// writes it, so the two stay in agreement.
		/// </summary>
		public static readonly DependencyProperty IsAngleActiveProperty = DependencyProperty.Register("IsAngleActive", typeof(Boolean), typeof(SurroundControl), new PropertyMetadata(false, OnIsAngleActiveChanged));

		public Boolean IsAngleActive
		{
			get { return (Boolean) this.GetValue(IsAngleActiveProperty); }
			set { this.SetValue(IsAngleActiveProperty, value); }
		}

		private static void OnIsAngleActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SurroundControl) d).OnIsAngleActiveChanged(e);
		}

		/// <summary>
		/// Setting the flag true while the angle is still at its default jumps it to 180, which
		/// reverses both sources; setting it false while the angle is off default resets it.
		/// </summary>
		private void OnIsAngleActiveChanged(DependencyPropertyChangedEventArgs e)
		{
			var defaultValue = (Double) AngleValueProperty.DefaultMetadata.DefaultValue;
			if (this.IsAngleActive && Math.Abs(this.AngleValue - defaultValue) < 1e-05)
			{
				this.SliderValueStartChangingInvoke();// Start Changing Value
				this.AngleValue = 180.0;

				this.SliderValueStopChangingInvoke();// Stop Changing Value
			}
			else if (!this.IsAngleActive && Math.Abs(this.AngleValue - defaultValue) >= 1e-05)
			{
				this.ResetAngle();
			}
		}

		/// <summary>
		/// Brackets the change with the start and stop calls so it is reported like a slider drag.
		/// </summary>
		private void ResetAngle()
		{
			var defaultValue = (Double) AngleValueProperty.DefaultMetadata.DefaultValue;
			this.SliderValueStartChangingInvoke();// Start Changing Value

			this.AngleValue = defaultValue;

			this.SliderValueStopChangingInvoke();// Stop Changing Value
		}

		#endregion

		#region IsLeftRightActiveProperty
		/// <summary>
		/// Mirrors whether Position.X differs from the default; OnPositionChanged keeps it current.
		/// </summary>
		public static readonly DependencyProperty IsLeftRightActiveProperty = DependencyProperty.Register("IsLeftRightActive", typeof(Boolean), typeof(SurroundControl), new PropertyMetadata(false, OnIsLeftRightActiveChanged));

		public Boolean IsLeftRightActive
		{
			get
			{ return (Boolean) this.GetValue(IsLeftRightActiveProperty); }
			set { this.SetValue(IsLeftRightActiveProperty, value); }
		}

		private static void OnIsLeftRightActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SurroundControl) d).OnIsLeftRightActiveChanged(e);
		}

		/// <summary>
		/// Turning the flag on while X is at its default moves X to 1.0, which the left/right
		/// slider shows as 1; turning it off resets X only.
		/// </summary>
		private void OnIsLeftRightActiveChanged(DependencyPropertyChangedEventArgs e)
		{
			var defaultPosition = (Point) PositionProperty.DefaultMetadata.DefaultValue;
			if (this.IsLeftRightActive)
			{
				if (Math.Abs(this.Position.X - defaultPosition.X) < 1e-05)
				{
					this.SliderValueStartChangingInvoke();// Start Changing Value
					this.Position = new Point(1.0, this.Position.Y);

					this.SliderValueStopChangingInvoke();// Stop Changing Value
				}
			}
			else if (!this.IsLeftRightActive)
			{
				if (Math.Abs(this.Position.X - defaultPosition.X) >= 1e-05)
				{
					this.ResetLeftRight();
				}
			}
		}

		/// <summary>
		/// Restores only X from the default Position, leaving Y as it is.
		/// </summary>
		private void ResetLeftRight()
		{
			var defaultPosition = (Point) PositionProperty.DefaultMetadata.DefaultValue;
			this.SliderValueStartChangingInvoke();// Start Changing Value

			this.Position = new Point(defaultPosition.X, this.Position.Y);

			this.SliderValueStopChangingInvoke();// Stop Changing Value
		}
		#endregion

		#region IsFrontBackActiveProperty

		public static readonly DependencyProperty IsFrontBackActiveProperty = DependencyProperty.Register("IsFrontBackActive", typeof(Boolean), typeof(SurroundControl), new PropertyMetadata(false, OnIsFrontBackActiveChanged));

		public Boolean IsFrontBackActive
		{
			get
			{ return (Boolean) this.GetValue(IsFrontBackActiveProperty); }
			set { this.SetValue(IsFrontBackActiveProperty, value); }
		}

		private static void OnIsFrontBackActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SurroundControl) d).OnIsFrontBackActiveChanged(e);
		}

		/// <summary>
		/// Turning the flag on while Y is at its default sets Y to 1.0, which the front/back slider
		/// shows as -1; turning it off resets Y only.
		/// </summary>
		private void OnIsFrontBackActiveChanged(DependencyPropertyChangedEventArgs e)
		{
			var defaultPosition = (Point) PositionProperty.DefaultMetadata.DefaultValue;
			if (this.IsFrontBackActive)
			{
				if (Math.Abs(this.Position.Y - defaultPosition.Y) < 1e-05)
				{
					this.SliderValueStartChangingInvoke();// Start Changing Value
					this.Position = new Point(this.Position.X, 1.0);

					this.SliderValueStopChangingInvoke();// Stop Changing Value
				}
			}
			else
			{
				if (Math.Abs(this.Position.Y - defaultPosition.Y) >= 1e-05)
				{
					this.ResetFrontBack();
				}
			}
		}

		/// <summary>
		/// Restores only Y from the default Position, leaving X as it is.
		/// </summary>
		private void ResetFrontBack()
		{
			var defaultPosition = (Point) PositionProperty.DefaultMetadata.DefaultValue;
			this.SliderValueStartChangingInvoke();// Start Changing Value

			this.Position = new Point(this.Position.X, defaultPosition.Y);

			this.SliderValueStopChangingInvoke();// Stop Changing Value
		}

		#endregion

		#region SpreadValueProperty

		/// <summary>
		/// Defaults to 1.0, where sources sit on the field edge; lower values pull them toward
		/// Position.
		/// </summary>
		public static readonly DependencyProperty SpreadValueProperty = DependencyProperty.Register("SpreadValue", typeof(Double), typeof(SurroundControl), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.None, OnSpreadValueChanged, CoerceSpreadValue));

		public Double SpreadValue
		{
			get { return (Double) this.GetValue(SpreadValueProperty); }
			set { this.SetValue(SpreadValueProperty, value); }
		}

		private static void OnSpreadValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SurroundControl) d).OnSpreadValueChanged(e);
		}

		/// <summary>
		/// Besides updating IsSpreadActive, re-places the sources, since spread scales their
		/// distance from Position.
		/// </summary>
		protected virtual void OnSpreadValueChanged(DependencyPropertyChangedEventArgs e)
		{
			var defaultValue = (Double) SpreadValueProperty.DefaultMetadata.DefaultValue;
			this.IsSpreadActive = Math.Abs(this.SpreadValue - defaultValue) >= 1e-05;
            
			this.ArrangeSoundSorce();
		}

		/// <summary>
		/// Clamps to 0..1, e.g. 1.4 becomes 1 and -0.2 becomes 0.
		/// </summary>
		private static object CoerceSpreadValue(DependencyObject d, object value)
		{
			// In order to keep it in the boundary
			return Math.Max(0, Math.Min(1, (double) value));
		}

		#endregion

		#region IsSpreadActiveProperty

		public static readonly DependencyProperty IsSpreadActiveProperty = DependencyProperty.Register("IsSpreadActive", typeof(Boolean), typeof(SurroundControl), new PropertyMetadata(false, OnIsSpreadActiveChanged));

		public Boolean IsSpreadActive
		{
			get
			{ return (Boolean) this.GetValue(IsSpreadActiveProperty); }
			set { this.SetValue(IsSpreadActiveProperty, value); }
		}

		private static void OnIsSpreadActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SurroundControl) d).OnIsSpreadActiveChanged(e);
		}

		/// <summary>
		/// Activating at the default sets spread to 0, which collapses both sources onto Position.
		/// </summary>
		private void OnIsSpreadActiveChanged(DependencyPropertyChangedEventArgs e)
		{
			var defaultValue = (Double) SpreadValueProperty.DefaultMetadata.DefaultValue;
			if (this.IsSpreadActive && Math.Abs(this.SpreadValue - defaultValue) < 1e-05)
			{
				this.SliderValueStartChangingInvoke();// Start Changing Value
				this.SpreadValue = 0.0;

				this.SliderValueStopChangingInvoke();// Stop Changing Value
			}
			else if(!this.IsSpreadActive && Math.Abs(this.SpreadValue - defaultValue) >= 1e-05)
			{
				this.ResetSpread();
			}
		}

		private void ResetSpread()
		{
			var defaultValue = (Double) SpreadValueProperty.DefaultMetadata.DefaultValue;
			this.SliderValueStartChangingInvoke();// Start Changing Value

			this.SpreadValue = defaultValue;

			this.SliderValueStopChangingInvoke();// Stop Changing Value
		}

		#endregion

		#region CenterValueProperty

		/// <summary>
		/// Defaults to 1.0; changes only update IsCenterActive and do not re-place the sound
		/// sources.
		/// </summary>
		public static readonly DependencyProperty CenterValueProperty = DependencyProperty.Register("CenterValue", typeof(Double), typeof(SurroundControl), new FrameworkPropertyMetadata(1.0, FrameworkPropertyMetadataOptions.None, OnCenterValueChanged, CoerceCenterValue));

		public Double CenterValue
		{
			get { return (Double) this.GetValue(CenterValueProperty); }
			set { this.SetValue(CenterValueProperty, value); }
		}

		private static void OnCenterValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SurroundControl) d).OnCenterValueChanged(e);
		}

		protected virtual void OnCenterValueChanged(DependencyPropertyChangedEventArgs e)
		{
			var defaultValue = (Double) CenterValueProperty.DefaultMetadata.DefaultValue;
			this.IsCenterActive = Math.Abs(this.CenterValue - defaultValue) >= 1e-05;
		}

		private static object CoerceCenterValue(DependencyObject d, object value)
		{
			// In order to keep it in the boundary
			return Math.Max(0, Math.Min(1, (double) value));
		}

		#endregion

		#region IsCenterActiveProperty

		public static readonly DependencyProperty IsCenterActiveProperty = DependencyProperty.Register("IsCenterActive", typeof(Boolean), typeof(SurroundControl), new PropertyMetadata(false, OnIsCenterActiveChanged));

		public Boolean IsCenterActive
		{
			get
			{ return (Boolean) this.GetValue(IsCenterActiveProperty); }
			set { this.SetValue(IsCenterActiveProperty, value); }
		}

		private static void OnIsCenterActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SurroundControl) d).OnIsCenterActiveChanged(e);
		}

		/// <summary>
		/// Activating at the default drops CenterValue to 0; deactivating while off default
		/// restores 1.0.
		/// </summary>
		private void OnIsCenterActiveChanged(DependencyPropertyChangedEventArgs e)
		{
			var defaultValue = (Double) CenterValueProperty.DefaultMetadata.DefaultValue;
			if (this.IsCenterActive && Math.Abs(this.CenterValue - defaultValue) < 1e-05)
			{
				this.SliderValueStartChangingInvoke();// Start Changing Value
				this.CenterValue = 0.0;

				this.SliderValueStopChangingInvoke();// Stop Changing Value
			}
			else if (!this.IsCenterActive && Math.Abs(this.CenterValue - defaultValue) >= 1e-05)
			{
				this.ResetCenter();
			}
		}

		private void ResetCenter()
		{
			var defaultValue = (Double) CenterValueProperty.DefaultMetadata.DefaultValue;
			this.SliderValueStartChangingInvoke();// Start Changing Value

			this.CenterValue = defaultValue;

			this.SliderValueStopChangingInvoke();// Stop Changing Value
		}

		#endregion

		#region LfeValueProperty

		/// <summary>
		/// Defaults to 0, so the LFE level counts as active once it rises above it.
		/// </summary>
		public static readonly DependencyProperty LfeValueProperty = DependencyProperty.Register("LfeValue", typeof(Double), typeof(SurroundControl), new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.None, OnLfeValueChanged, CoerceLfeSliderValue));

		public Double LfeValue
		{
			get { return (Double) this.GetValue(LfeValueProperty); }
			set { this.SetValue(LfeValueProperty, value); }
		}

		private static void OnLfeValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SurroundControl) d).OnLfeValueChanged(e);
		}

		protected virtual void OnLfeValueChanged(DependencyPropertyChangedEventArgs e)
		{
			var defaultValue = (Double) LfeValueProperty.DefaultMetadata.DefaultValue;
			this.IsLfeActive = Math.Abs(this.LfeValue - defaultValue) >= 1e-05;
		}

		/// <summary>
		/// Range limiting is delegated to the base class's CoerceToNormalRange.
		/// </summary>
		private static object CoerceLfeSliderValue(DependencyObject d, object value)
		{
			return MiniSurroundControl.CoerceToNormalRange((Double) value);
		}

		#endregion

		#region IsLfeActiveProperty

		public static readonly DependencyProperty IsLfeActiveProperty = DependencyProperty.Register("IsLfeActive", typeof(Boolean), typeof(SurroundControl), new PropertyMetadata(false, OnIsLfeActiveChanged));

		public Boolean IsLfeActive
		{
			get { return (Boolean) this.GetValue(IsLfeActiveProperty); }
			set { this.SetValue(IsLfeActiveProperty, value); }
		}

		private static void OnIsLfeActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((SurroundControl) d).OnIsLfeActiveChanged(e);
		}

		/// <summary>
		/// Activating at the default raises LfeValue to 1.0; deactivating while off default resets
		/// it to 0.
		/// </summary>
		private void OnIsLfeActiveChanged(DependencyPropertyChangedEventArgs e)
		{
			var defaultValue = (Double) LfeValueProperty.DefaultMetadata.DefaultValue;
			if (this.IsLfeActive && Math.Abs(this.LfeValue - defaultValue) < 1e-05)
			{
				this.SliderValueStartChangingInvoke();// Start Changing Value
				this.LfeValue = 1.0;

				this.SliderValueStopChangingInvoke();// Stop Changing Value
			}
			else if (!this.IsLfeActive && Math.Abs(this.LfeValue - defaultValue) >= 1e-05)
			{
				this.ResetLfe();
			}
		}

		private void ResetLfe()
		{
			var defaultValue = (Double) LfeValueProperty.DefaultMetadata.DefaultValue;
			this.SliderValueStartChangingInvoke();// Start Changing Value

			this.LfeValue = defaultValue;
			
			this.SliderValueStopChangingInvoke();// Stop Changing Value
		}

		#region LFE channel setting

		/// <summary>
		/// The callback lambda forwards to the virtual instance handler, in place of a named static
		/// method.
		/// </summary>
		public static readonly DependencyProperty IsOnlyLFEProperty = DependencyProperty.Register("IsOnlyLFE", typeof(Boolean), typeof(SurroundControl), new FrameworkPropertyMetadata(false, (d, e) => ((SurroundControl) d).OnIsOnlyLFEChanged(e)));

		public Boolean IsOnlyLFE
		{
			get { return (Boolean) this.GetValue(IsOnlyLFEProperty); }
			set { this.SetValue(IsOnlyLFEProperty, value); }
		}

		/// <summary>
		/// Disables every positioning slider and the thumb while only LFE is on; the LFE slider and
		/// check box stay enabled so the mode can be left again.
		/// </summary>
		protected virtual void OnIsOnlyLFEChanged(DependencyPropertyChangedEventArgs e)
		{
			var onlyLFE = (bool) e.NewValue;

			if (this.HorizontalPositionSlider != null)
				this.HorizontalPositionSlider.IsEnabled = !onlyLFE;

			if (this.VerticalPositionSlider != null)
				this.VerticalPositionSlider.IsEnabled = !onlyLFE;

			if (this.AngleSlider != null)
				this.AngleSlider.IsEnabled = !onlyLFE;

			if (this.LeftRightSlider != null)
				this.LeftRightSlider.IsEnabled = !onlyLFE;

			if (this.FrontBackSlider != null)
				this.FrontBackSlider.IsEnabled = !onlyLFE;

			if (this.SpreadSlider != null)
				this.SpreadSlider.IsEnabled = !onlyLFE;

			if (this.CenterSlider != null)
				this.CenterSlider.IsEnabled = !onlyLFE;

			this.IsEnabledThumb = !onlyLFE;
		}

		/// <summary>
		/// Shares the vertical slider's IsEnabled with OnIsOnlyLFEChanged, so whichever of the two
		/// ran last decides its state.
		/// </summary>
		protected override void OnIsVerticalShiftAllowedChanged(DependencyPropertyChangedEventArgs e)
		{
			var isVerticalShiftAllowed = (bool) e.NewValue;

			if (this.VerticalPositionSlider != null)
				this.VerticalPositionSlider.IsEnabled = isVerticalShiftAllowed;
		}

		#endregion

		#endregion

		#region Process

		/// <summary>
		/// Casts a ray from position along the angle to the field edge and returns the top-left
		/// point for the source. Point and Size are structs, so the edits to position and
		/// thumbFieldSize stay local.
		/// </summary>
		private Point PositionToSoundSourceLocation(Point position, Double angle, Double spread, Size thumbFieldSize, Size SoundSourceSize)
		{
			// In stereo mode the vertical position comes from VerticalContentAlignment rather than
			// Position.Y; Stretch is treated like Top.
			if (this.IsStereoMode)
			{
				switch (this.VerticalContentAlignment)
				{
					case VerticalAlignment.Top:
					case VerticalAlignment.Stretch:
						position.Y = 0.0;
						break;
					case VerticalAlignment.Center:
						position.Y = 0.5;
						break;
					case VerticalAlignment.Bottom:
						position.Y = 1.0;
						break;
				}
			}

			// Degrees to radians, with the direction inverted
			angle = -angle /180 * Math.PI;

			// In order to calculate the sunbject's (left/right) output location
			thumbFieldSize.Width  -= SoundSourceSize.Width;
			// Shrinks the field by the source size so a source placed on the edge still lies fully
			// inside it.
			thumbFieldSize.Height -= SoundSourceSize.Height;

			// Calculate the axis spread
			Func<Point, Point, Point> PerformAxisSpread = (Point origin ,Point location) => {

				// Scales the vector from origin toward location by spread, e.g. origin (100,50),
				// edge point (200,50) and spread 0.5 give (150,50).
				var offset = location - origin;
				offset *= spread;
				location = origin + offset;
				return location;
			};

			// Result
			var outputLocation = new Point();

			// Turns the normalized position into pixels in the shrunk field, e.g. (0.5,0.5) in
			// 200x100 gives (100,50).
			var originalLocation = new Point(position.X * thumbFieldSize.Width, position.Y * thumbFieldSize.Height);

			// Calculate the sound source location
			double cos = Math.Cos(angle);
			double sin = Math.Sin(angle);

			// First tries the top or bottom edge; skipped when the ray is nearly horizontal, since
			// dividing by sin would blow up.
			if (!DoubleUtil.AreClose(sin, 0.0))
			{
				// Screen Y grows downward, so positive sin aims at the bottom edge; e.g. angle 90
				// becomes -PI/2, sin is -1 and the ray hits the top.
				outputLocation.Y = (sin > 0) ? thumbFieldSize.Height : 0.0;
				double distanceY = outputLocation.Y - originalLocation.Y;
				double distanceX = distanceY / sin;
				outputLocation.X = originalLocation.X + distanceX * cos;

				// Accepts the hit only if it lands within the field's width; otherwise the ray
				// leaves through a side edge, handled next.
				if (DoubleUtil.GreaterThanOrClose(outputLocation.X, 0.0) && DoubleUtil.LessThanOrClose(outputLocation.X, thumbFieldSize.Width))
				{
					return PerformAxisSpread(originalLocation, outputLocation);
				}
			}

			// Side-edge case: e.g. angle 0 gives cos 1 and sin 0, so from (100,50) the hit is
			// (200,50) at the right edge.
			if (!DoubleUtil.AreClose(cos, 0.0))
			{
				outputLocation.X = (cos > 0) ? thumbFieldSize.Width : 0.0;
				double distanceX = outputLocation.X - originalLocation.X;
				double distanceY = distanceX * sin;
				outputLocation.Y = originalLocation.Y + distanceY / cos;

				if (DoubleUtil.GreaterThanOrClose(outputLocation.Y, 0.0) && DoubleUtil.LessThanOrClose(outputLocation.Y, thumbFieldSize.Height))
				{
					return PerformAxisSpread(originalLocation, outputLocation);
				}
			}

			// Reached only if neither hit fell inside the field; returns the last computed point
			// without spread applied.
			return outputLocation;
		}

		/// <summary>
		/// Does nothing until ThumbFieldRect is non-empty and both source rectangles exist; each
		/// source is sized to its own DesiredSize.
		/// </summary>
		private void ArrangeSoundSorce()
		{
			if (!this.ThumbFieldRect.IsEmpty && this.LeftSoundSource != null && this.RightSoundSource != null)
			{
				// The left source uses the opposite direction, angle + 180, so with angle 0 it
				// lands on the left edge while the right source lands on the right.
				var soundSourceLocation = this.PositionToSoundSourceLocation(this.Position, this.AngleValue + 180, this.SpreadValue, this.ThumbFieldRect.Size, this.LeftSoundSource.DesiredSize);
				this.LeftSoundSource.Arrange(new Rect(soundSourceLocation, this.LeftSoundSource.DesiredSize));

				soundSourceLocation = this.PositionToSoundSourceLocation(this.Position, this.AngleValue, this.SpreadValue, this.ThumbFieldRect.Size, this.RightSoundSource.DesiredSize);
				this.RightSoundSource.Arrange(new Rect(soundSourceLocation, this.RightSoundSource.DesiredSize));
			}
		}

		/// <summary>
		/// Re-places the sources after every layout pass, since they are positioned outside the
		/// template's own layout.
		/// </summary>
		protected override Size ArrangeOverride(Size arrangeBounds)
		{
			var value = base.ArrangeOverride(arrangeBounds);

			this.ArrangeSoundSorce();

			return value;
		}
		#endregion

    }
}
