/*
 * A color wheel control that stores the picked colour as CenterPt, a point in 0..1 coordinates of
 * the wheel grid, plus a separate Brightness value. Clicks on the wheel image or ellipse and drags
 * of the thumb go through DealDrag, which moves CenterPt, clamps it into the circle with
 * AlignPoint and raises the bubbling ValueChanged event. The constructor hooks ValueChanged to
 * SyncToTextBox, which writes hue, saturation and brightness into three text boxes. Editing those
 * boxes runs the other way through SyncColorWheel when a box loses focus. IsActive tells whether
 * the wheel point counts: GetHue and GetSaturation return 0 while it is false. The reset paths set
 * IsActive false, put the point back at the centre and stamp _doubleClickTime, which makes the
 * drag handlers ignore events for the next 100 ms.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using Braveren.AppFramework;
using System.Windows.Media.Animation;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// BraverenColorWheel.xaml 的交互逻辑
	/// </summary>
	public partial class BraverenColorWheel : UserControl, INotifyPropertyChanged
	{
		#region private
		/// <summary>
		/// Detects a second click on the name TextBlock: while this timer is enabled, a
		/// left-button-up counts as a double click. StartDoubleClick creates it lazily, and
		/// StopDoubleClick discards it when it ticks.
		/// </summary>
		private DispatcherTimer _nameDoubleClickTimer = null;
		#endregion

		#region event
		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Used mainly to announce IsShowResetButton, which is computed from other properties and
		/// is not a dependency property.
		/// </summary>
		private void OnPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
			}
		}
		#endregion

		#region public
		#region IsActiveDependencyProperty
		public static readonly DependencyProperty IsActiveProperty
			= DependencyProperty.Register(
				"IsActive",
				typeof(bool),
				typeof(BraverenColorWheel), new PropertyMetadata(false));

		/// <summary>
		/// The setter notifies IsShowResetButton because that property reads IsActive. WPF bindings
		/// and direct SetValue calls skip this CLR wrapper, so only code that uses the setter sends
		/// the notification.
		/// </summary>
		public bool IsActive
		{
			get { return (bool)GetValue(IsActiveProperty); }
			set
			{
				this.SetValue(IsActiveProperty, value);
				OnPropertyChanged("IsShowResetButton");
			}
		}
		#endregion

		#region CenterPtDependencyProperty
		/// <summary>
		/// Normalized position of the picked point in the grid. (0.5, 0.5) is the centre, which
		/// means zero saturation, and AlignPoint keeps the point within radius 0.5 of it.
		/// </summary>
		public static readonly DependencyProperty CenterPtProperty
			= DependencyProperty.Register(
				"CenterPt",
				typeof(Point),
				typeof(BraverenColorWheel), new PropertyMetadata(new Point(0.5, 0.5)));

		public Point CenterPt
		{
			get { return (Point)GetValue(CenterPtProperty); }
			set { this.SetValue(CenterPtProperty, value); }
		}
		#endregion

		#region DisplayNameDependencyProperty
		public static readonly DependencyProperty DisplayNameProperty
			= DependencyProperty.Register(
				"DisplayName",
				typeof(string),
				typeof(BraverenColorWheel), new PropertyMetadata(string.Empty));

		public string DisplayName
		{
			get { return (string)GetValue(DisplayNameProperty); }
			set { this.SetValue(DisplayNameProperty, value); }
		}
		#endregion

		#region DisplayToolTipDependencyProperty
		public static readonly DependencyProperty DisplayToolTipProperty
			= DependencyProperty.Register(
				"DisplayToolTip",
				typeof(string),
				typeof(BraverenColorWheel), new PropertyMetadata(string.Empty));

		public string DisplayToolTip
		{
			get { return (string)GetValue(DisplayToolTipProperty); }
			set { this.SetValue(DisplayToolTipProperty, value); }
		}
		#endregion

		#region BrightnessDependencyProperty
		/// <summary>
		/// The text box shows (100 - Brightness) / 2. Brightness 0 shows as 50.0, and the allowed
		/// text range 0..100 maps to Brightness 100..-100.
		/// </summary>
		public static readonly DependencyProperty BrightnessProperty
			= DependencyProperty.Register(
				"Brightness",
				typeof(double),
				typeof(BraverenColorWheel), new UIPropertyMetadata(0.0, OnBrightnessChanged));

		public double Brightness
		{
			get { return (double)GetValue(BrightnessProperty); }
			set
			{
				this.SetValue(BrightnessProperty, value);
				OnPropertyChanged("IsShowResetButton");
			}
		}
		/// <summary>
		/// Runs only when the value actually changes. It forwards to the instance method, which
		/// refreshes the reset-button state and raises ValueChanged.
		/// </summary>
		private static void OnBrightnessChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BraverenColorWheel self = d as BraverenColorWheel;
			if (self != null)
				self.OnBrightnessChanged();
		}
		#endregion

		#region IsChaningDependencyProperty
		public static readonly DependencyProperty IsChaningProperty
			= DependencyProperty.Register(
				"IsChaning",
				typeof(bool),
				typeof(BraverenColorWheel),
				new PropertyMetadata(false));
		public bool IsChaning
		{
			get { return (bool)GetValue(IsChaningProperty); }
			set
			{
				this.SetValue(IsChaningProperty, value);
			}
		}
		#endregion
		#endregion

		#region event
		/// <summary>
		/// Raised after every user change of CenterPt or Brightness. It bubbles, so parents can
		/// listen without a reference to this control.
		/// </summary>
		public static readonly RoutedEvent ValueChangedEvent
			= EventManager.RegisterRoutedEvent(
				"ValueChangedEvent",
				RoutingStrategy.Bubble,
				typeof(RoutedEventHandler),
				typeof(BraverenColorWheel));

		public event RoutedEventHandler ValueChanged
		{
			add { AddHandler(ValueChangedEvent, value); }
			remove { RemoveHandler(ValueChangedEvent, value); }
		}
		#endregion

		/// <summary>
		/// Time of the last click on the wheel image or ellipse. dragBt_MouseDoubleClick ignores a
		/// double click that comes within the system double-click time after it.
		/// </summary>
		private DateTime _imageOrEllipseButtonDownTime = DateTime.MinValue;
		/// <summary>
		/// Time of the last reset. The three Thumb drag handlers return early for 100 ms after it,
		/// so the reset gesture does not start a drag that reactivates the wheel.
		/// </summary>
		private DateTime _doubleClickTime = DateTime.MinValue;
		public BraverenColorWheel()
		{
			InitializeComponent();

			WheelHueText.LostFocus += OnWheelTextLostFocus;
			WheelSaturationText.LostFocus += OnWheelTextLostFocus;
			WheelBrightnessText.LostFocus += OnWheelTextLostFocus;

			// Keeps the text boxes current after every change, whatever raised ValueChanged.
			this.ValueChanged += SyncToTextBox;
		}

		#region Hue change with the point
		/// <summary>
		/// Mouse position in grid pixels when the gesture began.
		/// </summary>
		Point _startPt;
		/// <summary>
		/// Normalized CenterPt at gesture start. DealDrag adds the normalized mouse movement to
		/// this origin.
		/// </summary>
		Point _origionPt;
		/// <summary>
		/// The double-click window has elapsed, so the timer is discarded and the next click starts
		/// a fresh wait.
		/// </summary>
		void TriggerDoubleClick(object sender, EventArgs e)
		{
			StopDoubleClick();
		}

		void StartDoubleClick()
		{
			if (_nameDoubleClickTimer == null)
			{
				_nameDoubleClickTimer = new DispatcherTimer();
				// Uses the system double-click interval, so the name TextBlock follows the user's
				// mouse settings.
				_nameDoubleClickTimer.Interval = TimeSpan.FromMilliseconds(System.Windows.Forms.SystemInformation.DoubleClickTime);
				_nameDoubleClickTimer.Tick += new EventHandler(TriggerDoubleClick);
			}
			_nameDoubleClickTimer.Start();
		}

		void StopDoubleClick()
		{
			if (_nameDoubleClickTimer != null)
			{
				_nameDoubleClickTimer.Stop();
				_nameDoubleClickTimer = null;
			}
		}

		private void Thumb_DragStarted(object sender, DragStartedEventArgs e)
		{
			if ((DateTime.Now - _doubleClickTime).TotalMilliseconds < 100) return;
			this.IsChaning = true;
			this.IsActive = true;
			// Capturing the mouse on the thumb keeps the drag going when the pointer leaves the
			// wheel.
			Mouse.Capture(dragBt);
			_startPt = Mouse.GetPosition(grid);
			// The drag is relative to the current point, so the thumb moves by the mouse delta
			// instead of jumping to the cursor.
			_origionPt = this.CenterPt;
		}

		private void Thumb_DragDelta(object sender, DragDeltaEventArgs e)
		{
			if ((DateTime.Now - _doubleClickTime).TotalMilliseconds < 100) return;
			DealDrag();
		}

		private void Thumb_DragCompleted(object sender, DragCompletedEventArgs e)
		{
			if ((DateTime.Now - _doubleClickTime).TotalMilliseconds < 100) return;
			IsChaning = false;
			// Applies the final pointer position before capture is released.
			DealDrag();
			this.dragBt.ReleaseMouseCapture();
		}

		private void Image_MouseLeftButtonDown(object sender, MouseEventArgs e)
		{
			this.IsActive = true;
			_startPt = Mouse.GetPosition(grid);
			// The origin is the click point itself, so DealDrag sees a zero offset and puts
			// CenterPt at the click. For example, a click at (150, 50) in a 200x200 grid gives
			// (0.75, 0.25).
			_origionPt = new Point(_startPt.X / this.grid.ActualWidth, _startPt.Y / this.grid.ActualHeight);
			DealDrag();
			e.Handled = true;
			// Recorded so that a quick follow-up double click on the thumb is not taken as a
			// reset.
			this._imageOrEllipseButtonDownTime = DateTime.Now;

		}

		private void Ellipse_MouseLeftButtonDown(object sender, MouseEventArgs e)
		{
			this.IsChaning = true;
			this.IsActive = true;
			_startPt = Mouse.GetPosition(grid);
			_origionPt = new Point(_startPt.X / this.grid.ActualWidth, _startPt.Y / this.grid.ActualHeight);

			this.IsChaning = false;

			DealDrag();
			e.Handled = true;
			this._imageOrEllipseButtonDownTime = DateTime.Now;
		}

		/// <summary>
		/// Turns the mouse movement since _startPt into fractions of the grid size and adds them to
		/// _origionPt. For example, moving 40 px right in a 200 px grid from (0.5, 0.5) gives (0.7,
		/// 0.5) before clamping.
		/// </summary>
		private void DealDrag()
		{
			Point endPt = Mouse.GetPosition(grid);

			double xOffset = (endPt.X - _startPt.X) / this.grid.ActualWidth;
			double yOffset = (endPt.Y - _startPt.Y) / this.grid.ActualHeight;

			endPt = new Point(_origionPt.X + xOffset, _origionPt.Y + yOffset);

			this.CenterPt = AlignPoint(endPt);
			this.RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
		}

		private void OnBrightnessChanged()
		{
			OnPropertyChanged("IsShowResetButton");
			this.RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
		}

		/// <summary>
		/// Shifts the point to be relative to the centre. If its squared distance exceeds 0.25
		/// (radius 0.5), it is scaled back onto the rim. For example, (1.0, 1.0) becomes (0.5,
		/// 0.5), len2 is 0.5 and scale is about 0.707, giving about (0.854, 0.854). Points inside
		/// the circle are returned unchanged.
		/// </summary>
		private Point AlignPoint(Point pt)
		{
			pt = new Point(pt.X - 0.5, pt.Y - 0.5);

			Double len2 = pt.X * pt.X + pt.Y * pt.Y;
			if (len2 > 0.25)
			{
				Double scale = 0.5 / Math.Sqrt(len2);
				pt = new Point(pt.X * scale, pt.Y * scale);
			}

			return new Point(pt.X + 0.5, pt.Y + 0.5);
		}

		/// <summary>
		/// Inverse of GetHue and GetSaturation. The angle is -h - 90 degrees, wrapped into 0..360,
		/// and the radius is s/100 * 0.5. For example, h=0 and s=100 give 270 degrees, i.e. (0,
		/// -0.5), so CenterPt is (0.5, 0), the top of the wheel, since screen Y grows downward. It
		/// updates the text boxes directly and does not raise ValueChanged.
		/// </summary>
		public void SetCenterPoint(int h, int s)
		{
			double angle = -h - 90;
			while (angle < 0) angle += 360;
			while (angle > 360) angle -= 360;
			angle = angle / 180 * Math.PI;
			double len = s / 100.0 * 0.5;
			Point pt = new Point(len * Math.Cos(angle), len * Math.Sin(angle));
			this.CenterPt = new Point(pt.X + 0.5, pt.Y + 0.5);

			SyncToTextBox();
		}

		/// <summary>
		/// Hue is 0 at the top and grows toward the left, then the bottom, then the right: left is
		/// 90, bottom 180, right 270. The axis branches cover exact zero components, including the
		/// centre, which gives 0.
		/// </summary>
		public int GetHue()
		{
			if (!this.IsActive) return 0;

			Point pt = new Point(CenterPt.X - 0.5, CenterPt.Y - 0.5);
			if (pt.X == 0)
			{
				if (pt.Y > 0) return 180;
				if (pt.Y < 0) return 0;
				return 0;
			}
			if (pt.Y == 0)
			{
				if (pt.X > 0) return 270;
				if (pt.X < 0) return 90;
				return 0;
			}

			// Converts atan2 to degrees, then negates and rotates so the top is 0. For example,
			// (-0.1, -0.1) gives atan2 of -135, and -90 + 135 = 45. Convert.ToInt32 rounds to
			// nearest, so 359.6 becomes 360.
			double angle = Math.Atan2(pt.Y, pt.X) / 2 / Math.PI * 360;
			angle = -90 - angle;
			while (angle < 0) angle += 360;
			while (angle > 360) angle -= 360;

			return (Convert.ToInt32(angle));
		}

		/// <summary>
		/// Distance from the centre divided by the radius 0.5, times 100. For example, CenterPt
		/// (0.75, 0.5) gives 50. Because AlignPoint clamps the point, the value stays at most 100.
		/// </summary>
		public int GetSaturation()
		{
			if (!this.IsActive) return 0;

			Point pt = new Point(CenterPt.X - 0.5, CenterPt.Y - 0.5);

			return Convert.ToInt32(Math.Sqrt(Math.Pow(pt.X, 2) + Math.Pow(pt.Y, 2)) / 0.5 * 100);
		}

		/// <summary>
		/// Losing capture ends a brightness drag. IsChaning is cleared and listeners get a final
		/// ValueChanged.
		/// </summary>
		private void ScrollBar_LostMouseCapture(object sender, MouseEventArgs e)
		{
			this.IsChaning = false;
			RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
		}
		#endregion

		private void dragBt_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			// Skipped when it comes within the system double-click time of a wheel image or
			// ellipse click, so a quick click on the wheel followed by one on the thumb does not
			// reset it.
			if (System.Windows.Forms.SystemInformation.DoubleClickTime >= (DateTime.Now - this._imageOrEllipseButtonDownTime).TotalMilliseconds)
				return;

			this.IsChaning = false;
			// This reset keeps Brightness. The name double click and the reset button clear it
			// too.
			this.IsActive = false;

			this.CenterPt = new Point(0.5, 0.5);
			// The IsActive setter only announces IsShowResetButton, so IsActive itself is
			// announced here.
			OnPropertyChanged("IsActive");

			this._doubleClickTime = DateTime.Now;
			RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
		}

		private void ScrollBar_MouseDoubleClick(object sender, MouseButtonEventArgs e)
		{
			Point p = e.GetPosition(this);
			HitTestResult hit = VisualTreeHelper.HitTest(this, p);
			if (hit == null || hit.VisualHit == null)
				return;

			// Brightness is reset only when the double click lands on the scrollbar's Thumb or one
			// of its descendants, not on the track.
			Thumb thumb = VisualTree.FindParent<Thumb>(hit.VisualHit);
			if (thumb != null)
			{
				IsChaning = false;
				Brightness = 0;
				RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
			}
		}

		private void TextBlock_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
		{
			// A left-button-up while the timer is still running is the second click: it resets
			// both the wheel and the brightness. Otherwise the first click starts the timer.
			if (this._nameDoubleClickTimer != null && this._nameDoubleClickTimer.IsEnabled)
			{
				this.IsChaning = false;
				this.Brightness = 0;

				this.IsActive = false;

				this.CenterPt = new Point(0.5, 0.5);
				OnPropertyChanged("IsActive");

				this._doubleClickTime = DateTime.Now;
				RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
			}
			else
			{
				StartDoubleClick();
			}
		}

		private void OnResetButtonClick(object sender, RoutedEventArgs e)
		{
			this.IsChaning = false;

			this.IsActive = false;

			this.CenterPt = new Point(0.5, 0.5);
			OnPropertyChanged("IsActive");

			this.Brightness = 0;

			this._doubleClickTime = DateTime.Now;
			RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
		}

		#region ToolTip Text
		/// <summary>
		/// True whenever anything differs from the defaults, that is, a nonzero brightness or an
		/// active wheel point.
		/// </summary>
		public bool IsShowResetButton
		{
			get
			{
				if (this.Brightness != 0 || this.IsActive)
					return true;
				return false;
			}
		}

		public void OnWheelTextLostFocus(object sender, RoutedEventArgs e)
		{
			this.SyncColorWheel();
		}

		public void OnWheelTextPreviewMouseLeftButtonUp(object sender, RoutedEventArgs e)
		{
			var src = e.OriginalSource as TextBox;
			if (src != null)
				src.SelectAll();
			e.Handled = true;         //预览mouse事件Handled = true，就不会以传统的鼠标单击事件方式传递事件，即使窗口重新获得焦点也不会选中文本，只选择我们需要的
		}

		public void SyncToTextBox(object sender, RoutedEventArgs e)
		{
			this.SyncToTextBox();
		}

		/// <summary>
		/// Brightness is shown with one decimal: Brightness 20 shows as 40.0. Hue and saturation
		/// show 0 while the wheel is inactive.
		/// </summary>
		public void SyncToTextBox()
		{
			this.WheelHueText.Text = GetHue().ToString();
			this.WheelSaturationText.Text = GetSaturation().ToString();
			this.WheelBrightnessText.Text = string.Format("{0:0.0}", (100 - this.Brightness) / 2);
		}

		public void SyncColorWheel()
		{
			//检查
			double h;
			double s;
			double b;
			// double.TryParse uses the current culture. Any unparsable or out-of-range box makes
			// all three boxes show the current state again, and nothing changes.
			if (!double.TryParse(this.WheelHueText.Text, out h)
				|| !double.TryParse(this.WheelSaturationText.Text, out s)
				|| !double.TryParse(this.WheelBrightnessText.Text, out b)
				|| h < 0 || h > 360
				|| s < 0 || s > 100
				|| b < 0 || b > 100)
			{
				SyncToTextBox();
				return;
			}

			// Rounds to the one decimal the display uses. b = 40.0 then gives Brightness 100 - 80
			// = 20.
			b = Math.Round(b, 1);

			// IsActive must be set first, because SetCenterPoint calls SyncToTextBox, which would
			// otherwise write 0 for hue and saturation. The casts truncate, so 12.9 becomes 12.
			this.IsActive = true;
			this.SetCenterPoint((int)h, (int)s);
			this.Brightness = 100 - (b * 2);

			// The dependency property callback fires only when Brightness changes, so this
			// explicit raise also reports changes made only to hue or saturation.
			this.RaiseEvent(new RoutedEventArgs(ValueChangedEvent));
		}

		public void OnColorWheelTextBoxKeyDown(object sender, KeyEventArgs e)
		{
			// Enter moves focus to the next element. The resulting LostFocus runs SyncColorWheel
			// and commits the typed value.
			if (e.Key == Key.Return)
			{
				var uiElement = sender as UIElement;
				if (uiElement != null)
				{
					uiElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
				}
			}
		}
		#endregion
	}
}
