/*
 * Turns mouse drags on a templated part into a value between 0 and 1, and shows that value by
 * rotating the part. A press on the part picks a drag mode and records a start point. The mode is
 * the base mode, flipped while Alt is held. The part then captures the mouse, and each move turns
 * the pointer offset into a new Value until release. Linear mode maps vertical travel to a change
 * from the value at press time. Circular mode maps the pointer's direction around the part's
 * center to a position between MinAngle and MaxAngle, counted from ZeroAngle. Every Value change
 * is clamped by coercion and redrawn through UpdateRenderTransform, with all angles held as
 * fractions of a full turn.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace Braveren.AppFramework.WPF.Controls.AudioControls
{
	/// <summary>
	/// The template supplies the rotated part; without PART_KnobElement the control still holds a
	/// Value but handles no mouse input and draws no rotation.
	/// </summary>
	[TemplatePart(Name = "PART_KnobElement", Type = typeof(FrameworkElement))]
	public class Knob : Control
	{
		public Knob()
			:
			base()
		{
			// Centers the rotation origin of the control itself; the part gets its own centered
			// origin when it is assigned to KnobElement.
			RenderTransformOrigin = new Point(0.5, 0.5);
		}

		/// <summary>
		/// Pointer reference at press time, in this control's coordinates: the press point in
		/// linear mode, the part's center in circular mode.
		/// </summary>
		Point								_startDragBasePoint;
		/// <summary>
		/// Value at press time; only linear mode reads it, adding each move's offset to it.
		/// </summary>
		double								_startDragValue;
		/// <summary>
		/// Mode fixed at press time, so pressing or releasing Alt during a drag does not switch the
		/// calculation midway.
		/// </summary>
		bool								_startDragModeIsLinearMode;
		FrameworkElement					_knobElement;


		public override void OnApplyTemplate()
		{
			// A template without the named part, or with a part that is not a FrameworkElement,
			// leaves KnobElement null, which also detaches the handlers from any previous part.
			KnobElement = GetTemplateChild("PART_KnobElement") as FrameworkElement;

			// Applies the current Value to the newly found part, since OnValueChanged only runs on
			// later changes.
			UpdateRenderTransform(Value);
		}

		#region Public Properties

		public FrameworkElement KnobElement
		{
			get { return _knobElement; }
			set
			{
				// Unhooking before replacing stops an old template's part from still driving this
				// control, and stops a repeated assignment of the same element from doubling its
				// handlers.
				if (_knobElement != null)
				{
					_knobElement.MouseLeftButtonDown -= OnKnobElementMouseLeftButtonDown;
					_knobElement.MouseMove -= OnKnobElementMouseMove;
					_knobElement.MouseLeftButtonUp -= OnKnobElementMouseLeftButtonUp;
				}
				_knobElement = value;
				if (_knobElement != null)
				{
					_knobElement.MouseLeftButtonDown += OnKnobElementMouseLeftButtonDown;
					_knobElement.MouseMove += OnKnobElementMouseMove;
					_knobElement.MouseLeftButtonUp += OnKnobElementMouseLeftButtonUp;
					// Makes the rotation in UpdateRenderTransform turn about the part's middle.
					_knobElement.RenderTransformOrigin = new Point(0.5, 0.5);
				}
			}
		}

		public void OnKnobElementMouseLeftButtonDown(object sender, MouseButtonEventArgs e) 
		{
			// Alt is read at the moment of the press; see CurrentModeIsLinearMode.
			if (CurrentModeIsLinearMode)
			{
				_startDragModeIsLinearMode = true;

				// Linear drags are relative: later offsets from this point are added to the value
				// held now, so the press itself does not change Value.
				_startDragBasePoint = e.GetPosition(this);
				_startDragValue = Value;
			}
			else
			{
				_startDragModeIsLinearMode = false;

				// Circular drags are absolute: offsets are measured from the part's center,
				// converted into this control's coordinates to match e.GetPosition(this) in
				// GetValueFromMouse; Value stays as it is until the first move.
				_startDragBasePoint = KnobElement.TranslatePoint(
					new Point(KnobElement.ActualWidth / 2, KnobElement.ActualHeight / 2),
					this);
			}

			// Capture keeps move and release events coming to the part after the pointer leaves
			// it, and OnKnobElementMouseMove checks it to tell a drag from a hover.
			KnobElement.CaptureMouse();
		}

		void OnKnobElementMouseMove(object sender, MouseEventArgs e)
		{
			if (KnobElement.IsMouseCaptured)
			{
				double value = GetValueFromMouse(e, _startDragBasePoint);

				if (_startDragModeIsLinearMode)
				{
					// Example with the default sensitivity of 300: start value 0.2 and the pointer
					// 60 pixels above the press point give 0.2 + 60/300 = 0.4; results past 0 or 1
					// are clamped by coercion.
					Value = value + _startDragValue;
				}
				else
				{
					Value = value;
				}
			}
		}
		
		/// <summary>
		/// Once capture ends, later moves fail the IsMouseCaptured check, so the drag stops.
		/// </summary>
		void OnKnobElementMouseLeftButtonUp(object sender, MouseButtonEventArgs e) 
		{
			KnobElement.ReleaseMouseCapture();
		}

		/// <summary>
		/// Both points are in this control's coordinates, so their difference is a plain pixel
		/// offset.
		/// </summary>
		double GetValueFromMouse(MouseEventArgs e, Point startDragBasePoint)
		{
			Point loc = e.GetPosition(this);

			return GetValueFromDelta(loc.X - startDragBasePoint.X, loc.Y - startDragBasePoint.Y);
		}

		double GetValueFromDelta(double horizontalChange, double verticalChange)
		{
			if (_startDragModeIsLinearMode)
			{
				return GetLinearValueFromDelta(horizontalChange, verticalChange);
			}
			else
			{
				return GetCircularValueFromDelta(horizontalChange, verticalChange);
			}
		}

		public double GetLinearValueFromDelta(double horizontalChange, double verticalChange)
		{
			// Screen Y grows downward, so the sign flip makes upward motion raise the value;
			// horizontal motion is ignored. Coercion keeps LinearModeMouseSensivity positive.
			return (-verticalChange / LinearModeMouseSensivity);
		}

		public double GetCircularValueFromDelta(double horizontalChange, double verticalChange)
		{
			// Atan2 gives an angle in (−π, π] measured from the right-hand direction; because Y
			// points down, it grows clockwise on screen.
			double unnormalizedAngle = (horizontalChange == 0 ?
					Math.Sign(verticalChange) * Math.PI / 2 :
					Math.Atan2(verticalChange, horizontalChange));

			// Folds negative angles (pointer above the center) into [0, 2π); for example, straight
			// up gives −π/2 + 2π = 3π/2, three quarters of a turn.
			if (verticalChange < 0)
			{
				unnormalizedAngle += 2 * Math.PI;
			}

			// Converts to a fraction of a turn and measures it from ZeroAngle. With the default
			// 0.25, a pointer straight below the center gives 0.25 − 0.25 = 0, and a pointer to
			// the right gives 0 − 0.25 + 1 = 0.75.
			double absoluteAngle = RecalcRightmostBasedAngleComparativelyToOtherAngleBase(unnormalizedAngle / (2 * Math.PI), ZeroAngle);

			// Maps the position into the MinAngle..MaxAngle arc: with Min 0.1 and Max 0.9, an
			// absolute angle of 0.5 gives 0.5, while 0.95 gives 1.0625, which the Value coercion
			// clamps to 1.
			return (absoluteAngle - MinAngle) / (MaxAngle - MinAngle);
		}

		/// <summary>
		/// Re-measures a fraction of a turn taken from the right so that it counts from
		/// newAngleBase, wrapping into [0, 1) when both inputs lie in [0, 1).
		/// </summary>
		static double RecalcRightmostBasedAngleComparativelyToOtherAngleBase(double rightmostBasedAngle, double newAngleBase)
		{
			double result = rightmostBasedAngle - newAngleBase;
			if (result < 0)
			{
				result += 1;
			}
			return result;
		}

		double GetRenderAngle(double value)
		{
			// Reverse of the circular mapping, in turns: with ZeroAngle 0.25, MinAngle 0 and
			// MaxAngle 1, a Value of 0.5 gives 0.75, drawn as 270 degrees.
			return ZeroAngle + MinAngle + value * (MaxAngle - MinAngle);
		}

		void UpdateRenderTransform(double value)
		{
			if (KnobElement != null)
			{
				double absoluteAngle = GetRenderAngle(value);
				// RotateTransform takes clockwise degrees, which matches the clockwise angles
				// produced in GetCircularValueFromDelta; a new transform is assigned on each
				// update.
				KnobElement.RenderTransform = new RotateTransform(360 * absoluteAngle);
			}
		}

		/// <summary>
		/// Used by the coercion callbacks to hold values to [0, 1].
		/// </summary>
		public static double PutInZeroOneRange(double value)
		{
			return Math.Max(0, Math.Min(value, 1));
		}

		#region Mode calculation
		/// <summary>
		/// Holding either Alt key inverts BaseModeIsLinearMode for the press being handled.
		/// </summary>
		bool CurrentModeIsLinearMode
		{
			get
			{
				return Keyboard.IsKeyDown(Key.LeftAlt) || Keyboard.IsKeyDown(Key.RightAlt)
					? ! BaseModeIsLinearMode 
					: BaseModeIsLinearMode;
			}
		}
		#endregion Mode calculation

		#endregion Public Properties

		#region Dependency Properties

		/// <summary>
		/// Defaults to false, so drags are circular unless this is set or Alt is held.
		/// </summary>
		public bool BaseModeIsLinearMode
		{
			get { return (bool)GetValue(BaseModeIsLinearModeProperty); }
			set { SetValue(BaseModeIsLinearModeProperty, value); }
		}

		/// <summary>
		/// Using a DependencyProperty as the backing store for IsLinearMode.  This enables animation, styling, binding, etc...
		/// </summary>
		public static readonly DependencyProperty BaseModeIsLinearModeProperty = DependencyProperty.Register(
			"BaseModeIsLinearMode", 
			typeof(bool), 
			typeof(Knob), 
			new FrameworkPropertyMetadata(
				false, 
				FrameworkPropertyMetadataOptions.None,
				OnIsLinearModeChanged,
				CoerceIsLinearModeValue));


		private static void OnIsLinearModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Knob)d).OnIsLinearModeChanged(e);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the IsLinearMode property.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnIsLinearModeChanged(DependencyPropertyChangedEventArgs e)
		{
		}

		private static object CoerceIsLinearModeValue(DependencyObject d, object value)
		{
			return value;
		}

		/// <summary>
		/// Position as a fraction of the MinAngle..MaxAngle arc; each change is coerced into [0, 1]
		/// and redrawn.
		/// </summary>
		public double Value
		{
			get { return (double)GetValue(ValueProperty); }
			set { SetValue(ValueProperty, value); }
		}

		/// <summary>
		/// Using a DependencyProperty as the backing store for Value.  This enables animation, styling, binding, etc...
		/// </summary>
		public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
			"Value", 
			typeof(double), 
			typeof(Knob),
			new FrameworkPropertyMetadata(
				(double)0, 
				FrameworkPropertyMetadataOptions.None,
				OnValueChanged,
				CoerceValueValue));
		
		private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Knob)d).OnValueChanged(e);
		}

		protected virtual void OnValueChanged(DependencyPropertyChangedEventArgs e)
		{
			double newValue = (double)e.NewValue;
			UpdateRenderTransform(newValue);
		}

		private static object CoerceValueValue(DependencyObject d, object value)
		{
			return PutInZeroOneRange((double)value);
		}

		/// <summary>
		/// MinAngle and MaxAngle bound the arc in turns beyond ZeroAngle; both are clamped to [0,
		/// 1], and a change redraws at once.
		/// </summary>
		public double MinAngle
		{
			get { return (double)GetValue(MinAngleProperty); }
			set { SetValue(MinAngleProperty, value); }
		}

		/// <summary>
		/// Using a DependencyProperty as the backing store for MinAngle.  This enables animation, styling, binding, etc...
		/// </summary>
		public static readonly DependencyProperty MinAngleProperty = DependencyProperty.Register(
			"MinAngle", 
			typeof(double), 
			typeof(Knob), 
			new FrameworkPropertyMetadata(
				(double)0, 
				FrameworkPropertyMetadataOptions.None,
				OnMinAngleChanged,
				CoerceMinAngleValue));

		private static void OnMinAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Knob)d).OnMinAngleChanged(e);
		}

		protected virtual void OnMinAngleChanged(DependencyPropertyChangedEventArgs e)
		{
			UpdateRenderTransform(Value);
		}

		private static object CoerceMinAngleValue(DependencyObject d, object value)
		{
			return PutInZeroOneRange((double)value);
		}

		public double MaxAngle
		{
			get { return (double)GetValue(MaxAngleProperty); }
			set { SetValue(MaxAngleProperty, value); }
		}

		/// <summary>
		/// Using a DependencyProperty as the backing store for MaxAngle.  This enables animation, styling, binding, etc...
		/// </summary>
		public static readonly DependencyProperty MaxAngleProperty = DependencyProperty.Register(
			"MaxAngle", 
			typeof(double), 
			typeof(Knob),
			new FrameworkPropertyMetadata(
				(double)1,
				FrameworkPropertyMetadataOptions.None,
				OnMaxAngleChanged,
				CoerceMaxAngleValue));

		private static void OnMaxAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Knob)d).OnMaxAngleChanged(e);
		}

		protected virtual void OnMaxAngleChanged(DependencyPropertyChangedEventArgs e)
		{
			UpdateRenderTransform(Value);
		}

		private static object CoerceMaxAngleValue(DependencyObject d, object value)
		{
			return PutInZeroOneRange((double)value);
		}

		/// <summary>
		/// Start of the arc in turns from the right-hand direction; the default 0.25 puts it
		/// straight down on screen.
		/// </summary>
		public double ZeroAngle
		{
			get { return (double)GetValue(ZeroAngleProperty); }
			set { SetValue(ZeroAngleProperty, value); }
		}

		/// <summary>
		/// Using a DependencyProperty as the backing store for ZeroAngle.  This enables animation, styling, binding, etc...
		/// </summary>
		public static readonly DependencyProperty ZeroAngleProperty = DependencyProperty.Register(
			"ZeroAngle", 
			typeof(double), 
			typeof(Knob),
			new FrameworkPropertyMetadata(
				0.25,
				FrameworkPropertyMetadataOptions.None,
				OnZeroAngleChanged,
				CoerceZeroAngleValue));

		private static void OnZeroAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Knob)d).OnZeroAngleChanged(e);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the ZeroAngle property.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnZeroAngleChanged(DependencyPropertyChangedEventArgs e)
		{
		}

		private static object CoerceZeroAngleValue(DependencyObject d, object value)
		{
			return PutInZeroOneRange((double)value);
		}

		/// <summary>
		/// Pixels of vertical travel that move the value across its full 0..1 range in linear mode.
		/// </summary>
		public double LinearModeMouseSensivity
		{
			get { return (double)GetValue(LinearModeMouseSensivityProperty); }
			set { SetValue(LinearModeMouseSensivityProperty, value); }
		}

		/// <summary>
		/// Using a DependencyProperty as the backing store for LinearModeMouseSensivity.  This enables animation, styling, binding, etc...
		/// </summary>
		public static readonly DependencyProperty LinearModeMouseSensivityProperty = DependencyProperty.Register(
			"LinearModeMouseSensivity", 
			typeof(double), 
			typeof(Knob), 
			new FrameworkPropertyMetadata(
				(double)300,
				FrameworkPropertyMetadataOptions.None,
				OnLinearModeMouseSensivityChanged, 
				CoerceLinearModeMouseSensivityValue));


		private static void OnLinearModeMouseSensivityChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			((Knob)d).OnLinearModeMouseSensivityChanged(e);
		}

		/// <summary>
		/// Provides derived classes an opportunity to handle changes to the LinearModeMouseSensivity property.
		/// </summary>
		/// <param name="e"></param>
		protected virtual void OnLinearModeMouseSensivityChanged(DependencyPropertyChangedEventArgs e)
		{
		}

		private static object CoerceLinearModeMouseSensivityValue(DependencyObject d, object value)
		{
			// Zero or negative sensitivity falls back to the registered default of 300, so
			// GetLinearValueFromDelta never divides by zero or runs backwards.
			if ((double)value <= 0) 
			{ 
				return (LinearModeMouseSensivityProperty.DefaultMetadata.DefaultValue);
			}
			
			return value;
		}
		#endregion 
	}
}
