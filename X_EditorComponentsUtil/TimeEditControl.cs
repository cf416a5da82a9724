/*
 * Provides a timecode editor made of four two-digit number boxes for hours, minutes, seconds and
 * frames, bound to a Text string of the form HH:MM:SS.FF. On load, the text is split into the
 * boxes. On Return, or when focus leaves all four boxes, the box values are normalised and written
 * back to Text and TimeAccepted fires; Escape fires TimeRejected instead. The boxes are chained
 * left to right, so typing past the end of one box or backing past its start moves to the
 * neighbouring box. The _ignoreFocus flag stops a second accept after an accept or reject, until
 * the control is loaded again.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EditorComponents.Util
{
	/// <summary>
	/// Interaction logic for TimeEditControl.xaml
	/// </summary>
	public partial class TimeEditControl : UserControl
	{
		public event EventHandler TimeAccepted;
		public event EventHandler TimeRejected;

		/// <summary>
		/// Set when an accept or reject has been raised, so the focus loss that follows does not
		/// raise TimeAccepted again; cleared on Loaded.
		/// </summary>
		private bool _ignoreFocus;

		#region Dependency Properties

		public String Text
		{
			set { SetValue(TextProperty, value); }
			get { return (String)GetValue(TextProperty); }
		}
		public static readonly DependencyProperty TextProperty =
			DependencyProperty.Register("Text", typeof(String), typeof(TimeEditControl), new FrameworkPropertyMetadata(String.Empty) );

		public bool IsEditable
		{
			set { SetValue(IsEditableProperty, value); }
			get { return (bool)GetValue(IsEditableProperty); }
		}
		public static readonly DependencyProperty IsEditableProperty =
			DependencyProperty.Register("IsEditable", typeof(bool), typeof(TimeEditControl), new FrameworkPropertyMetadata(true) );

		public bool IgnoreLostFocusAcceptEvent
		{
			set { SetValue(IgnoreLostFocusAcceptEventProperty, value); }
			get { return (bool)GetValue(IgnoreLostFocusAcceptEventProperty); }
		}
		public static readonly DependencyProperty IgnoreLostFocusAcceptEventProperty =
			DependencyProperty.Register("IgnoreLostFocusAcceptEvent", typeof(bool), typeof(TimeEditControl), new FrameworkPropertyMetadata(false));

		public Visibility NavigationVisibility
		{
			set { SetValue(NavigationVisibilityProperty, value); }
			get { return (Visibility)GetValue(NavigationVisibilityProperty); }
		}
		public static readonly DependencyProperty NavigationVisibilityProperty =
			DependencyProperty.Register("NavigationVisibility", typeof(Visibility), typeof(TimeEditControl), new FrameworkPropertyMetadata(Visibility.Collapsed) );

		public bool ShowSecondsAndLess
		{
			set { SetValue(ShowSecondsAndLessProperty, value); }
			get { return (bool)GetValue(ShowSecondsAndLessProperty); }
		}
		public static readonly DependencyProperty ShowSecondsAndLessProperty =
			DependencyProperty.Register("ShowSecondsAndLess", typeof(bool), typeof(TimeEditControl), 
				new PropertyMetadata(false, (d, e)=>((TimeEditControl)d).ShowSecondsAndLessPropertyChanged(e)));
		private void ShowSecondsAndLessPropertyChanged(DependencyPropertyChangedEventArgs e)
		{
			ShowSecondsAndLessChanged();
		}
		public void ShowSecondsAndLessChanged()
		{
			// Seconds-only mode hides the hours and minutes boxes and widens the remaining two
			// across the freed columns. It also unlinks the seconds box from the hidden minutes
			// box, so moving left stops at the seconds box.
			if ( ShowSecondsAndLess )
			{
				TextBox1.Visibility = Visibility.Collapsed;
				Label1.Visibility = Visibility.Collapsed;
				TextBox2.Visibility = Visibility.Collapsed;
				Label2.Visibility = Visibility.Collapsed;
				TextBox3.SetValue( Grid.ColumnProperty, 0 );
				TextBox3.SetValue( Grid.ColumnSpanProperty, 3 );
				TextBox4.SetValue( Grid.ColumnProperty, 4 );
				TextBox4.SetValue( Grid.ColumnSpanProperty, 3 );
				GetTextBox(2).LeftTexBox = null;
			}
			else
			{
				TextBox1.Visibility = Visibility.Visible;
				Label1.Visibility = Visibility.Visible;
				TextBox2.Visibility = Visibility.Visible;
				Label2.Visibility = Visibility.Visible;
				TextBox3.SetValue( Grid.ColumnProperty, 4 );
				TextBox3.SetValue( Grid.ColumnSpanProperty, 1 );
				TextBox4.SetValue( Grid.ColumnProperty, 6 );
				TextBox4.SetValue( Grid.ColumnSpanProperty, 1 );
				GetTextBox(2).LeftTexBox = GetTextBox(1);
			}
		}

		public double FrameRate
		{
			set { SetValue(FrameRateProperty, value); }
			get { return (double)GetValue(FrameRateProperty); }
		}
		public static readonly DependencyProperty FrameRateProperty =
			DependencyProperty.Register("FrameRate", typeof(double), typeof(TimeEditControl), new PropertyMetadata(0.0));
		
		public int EditModeClickItem
		{
			set { SetValue(EditModeClickItemProperty, value); }
			get { return (int)GetValue(EditModeClickItemProperty); }
		}
		public static readonly DependencyProperty EditModeClickItemProperty =
			DependencyProperty.Register("EditModeClickItem", typeof(int), typeof(TimeEditControl), new PropertyMetadata(0));

		#endregion

		public bool IsDefaultState
		{
			get
			{
				// True if any one of the four boxes is in its default state, not only when all of
				// them are.
				for (int i = 0; i < 4; ++i)
				{
					if ( GetTextBox(i).IsInDefaultState )
					{
						return true;
					}
				}
				return false;
			}
		}

		public bool IsTimecodeFocused
		{
			get
			{
				for (int i = 0; i < 4; ++i)
				{
					if (GetTextBox(i).IsFocused)
					{
						return true;
					}
				}
				return false;
			}
		}

		public TimeEditControl()
		{
			InitializeComponent();
			for ( int i = 0; i < 4; ++i )
			{
				// GetTextBox returns null for -1 and 4, so the first box has no left neighbour and
				// the last has none on the right.
				GetTextBox(i).LeftTexBox    = GetTextBox(i - 1);
				GetTextBox(i).RightTexBox   = GetTextBox(i + 1);
				GetTextBox(i).MaxNumber     = 99;
			}
			this.Loaded += TimeEditControlLoaded;
		}

		void TimeEditControlLoaded(object sender, RoutedEventArgs e)
		{
			UpdateFromText();

			// Focuses the box named by EditModeClickItem, counting from 0 for hours; values of 4
			// or more leave focus where it is.
			if ( EditModeClickItem < 4 )
			{
				Keyboard.Focus(GetTextBox(EditModeClickItem));
			}
			_ignoreFocus = false;
		}

		private void UpdateFromText()
		{
			// Fields are assigned from the end, so short text fills the low fields. For example,
			// "12.05" splits into two parts, giving seconds 12 and frames 5, with hours and
			// minutes left at 0. Parts beyond the fourth from the end are ignored, and a part that
			// fails to parse becomes 0.
			string[] textList = Text.Split( ':', '.' );
			int hours = 0;
			int minutes = 0;
			int seconds = 0;
			int frames = 0;
			for ( int fromEnd = textList.Length - 1, index = 0; fromEnd >= 0; --fromEnd, ++index )
			{
				switch ( fromEnd )
				{
					case 0:     int.TryParse( textList[index], out frames ); break;
					case 1:     int.TryParse( textList[index], out seconds ); break;
					case 2:     int.TryParse( textList[index], out minutes ); break;
					case 3:     int.TryParse( textList[index], out hours ); break;
				}
			}
			TextBox1.Value = hours;
			TextBox2.Value = minutes;
			TextBox3.Value = seconds;
			TextBox4.Value = frames;
		}

		private void UpdateFromTextBoxes()
		{
			int hours = TextBox1.Value;
			int minutes = TextBox2.Value;
			int seconds = TextBox3.Value;
			int frames = TextBox4.Value;
			// A zero frame rate is replaced by 30 when the default standard is NTSC, or 25
			// otherwise, and the value is stored back into FrameRate.
			if ( FrameRate == 0.0 )
			{
				FrameRate = VideoStandard.Default == VideoStandard.NTSC ? 30.0 : 25.0;
			}
			// Rounds to whole frames, so 29.97 becomes 30. Carries then cascade upward: at 25 fps,
			// boxes 00:59:59.30 give frames 5 and seconds 60, then seconds 0 and minutes 60, then
			// minutes 0 and hours 1, so Text becomes 01:00:00.05.
			int framesPerSecond = (int)(FrameRate + 0.5);
			seconds += frames / framesPerSecond;
			frames %= framesPerSecond;
			minutes += seconds / 60;
			seconds %= 60;
			hours += minutes / 60;
			minutes %= 60;
			// Hours are clamped rather than carried, which keeps the two-digit format.
			if ( hours > 99 )
			{
				hours = 99;
			}
			this.Text = String.Format("{0:D02}:{1:D02}:{2:D02}.{3:D02}", hours, minutes, seconds, frames);
		}

		private void UpdateTextBoxes()
		{
			if ( TextBox1.IsInDefaultState )
			{
				TextBox1.ResetToDefaultDigits();
			}
			if ( TextBox2.IsInDefaultState )
			{
				TextBox2.ResetToDefaultDigits();
			}
			if ( TextBox3.IsInDefaultState )
			{
				TextBox3.ResetToDefaultDigits();
			}
			if ( TextBox4.IsInDefaultState )
			{
				TextBox4.ResetToDefaultDigits();
			}
		}

		private void PanelPreviewKeyDown(object sender, KeyEventArgs e)
		{
			if ( CurrentTextBox != null )
			{
				// When the caret sits past the box's last digit, any key other than backspace,
				// clear or left arrow is consumed and focus moves to the next box.
				if ( CurrentTextBox.CaretIndex == CurrentTextBox.InputsCount &&
					e.Key != Key.Back && e.Key != Key.Clear && e.Key != Key.Left)
				{
					e.Handled = true;
					CurrentTextBox.JumpToRightTextBox();
				}
				// CurrentTextBox is read again after a possible jump, so this tests the box that
				// now has focus.
				if ( CurrentTextBox.CaretIndex == 0 )
				{
					if ( e.Key == Key.Back || e.Key == Key.Clear || e.Key == Key.Left )
					{
						e.Handled = true;
						CurrentTextBox.JumpToLeftTextBox();
					}
				}
			}
			if ( e.Key == Key.Escape )
			{
				e.Handled = true;
				if (TimeRejected != null)
				{
					_ignoreFocus = true;
					TimeRejected(this, new EventArgs());
				}
			}
			else if (e.Key == Key.Return)
			{
				e.Handled = true;
				// Text is written before TimeAccepted fires, so handlers read the committed value.
				UpdateFromTextBoxes();
				if (TimeAccepted != null)
				{
					_ignoreFocus = true;
					TimeAccepted(this, new EventArgs());
				}
			}
		}

		private NumbersOnlyTextBox CurrentTextBox
		{
			get
			{
				UIElement element = Keyboard.FocusedElement as UIElement;
				return element as NumbersOnlyTextBox;
			}
		}

		private NumbersOnlyTextBox GetTextBox(int index)
		{
			switch( index )
			{
				case 0:     return TextBox1;
				case 1:     return TextBox2;
				case 2:     return TextBox3;
				case 3:     return TextBox4;
			}
			return null;
		}

		private void OnTextBoxValueChanged(object sender, EventArgs e)
		{
			// Boxes in their default state are reset to default digits on each value change, but
			// only once the control is loaded.
			if ( IsLoaded )
			{
				UpdateTextBoxes();
			}
		}
		private void OnLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
		{
			if ( !_ignoreFocus )
			{
				// Moving between the four boxes is not a commit; only focus leaving the group
				// writes Text. Text is written even when IgnoreLostFocusAcceptEvent suppresses the
				// event.
				if (e.NewFocus != TextBox1 &&
					e.NewFocus != TextBox2 &&
					e.NewFocus != TextBox3 &&
					e.NewFocus != TextBox4)
				{
					e.Handled = true;
					UpdateFromTextBoxes();
					if (TimeAccepted != null && !IgnoreLostFocusAcceptEvent)
					{
						_ignoreFocus = true;
						TimeAccepted(this, new EventArgs());
					}
				}
			}
		}
	}
}
