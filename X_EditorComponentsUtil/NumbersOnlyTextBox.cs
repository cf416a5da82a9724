using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// Fixed-width digit box in overwrite mode: InputsCount digits, default 2 with a maximum of 99.
    /// Each typed digit replaces the character under the caret. The box shows DefaultChar repeated
    /// until a value is typed.
    /// </summary>
    public class NumbersOnlyTextBox : TextBox
    {
        string _newText;
        bool _isInternalChange;
        Brush _defaultBackground;
        Brush _focusBrush;

        public NumbersOnlyTextBox()
        {
            this.Loaded += OnLoaded;
        }

        #region Events
        /// <summary>
        /// Occours when value of text box is changed.
        /// </summary>
        public event EventHandler ValueChanged;
        #endregion //Events

        #region Properties

        /// <summary>
        /// Gets or sets value.
        /// </summary>
        public int Value
        {
            // Text that is not an integer, such as the placeholder, reads as 0.
            get
            {
                int out_value = 0;
                int.TryParse(Text, out out_value);
                return out_value;
            }

            set
            {
                SetValue(value);
            }
        }

        public static readonly RoutedEvent TextBoxFocusChangedEvent = EventManager.RegisterRoutedEvent(
            "TextBoxFocusChanged", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(NumbersOnlyTextBox));

        public event RoutedEventHandler TextBoxFocusChanged
        {
            add { AddHandler(TextBoxFocusChangedEvent, value); }
            remove { RemoveHandler(TextBoxFocusChangedEvent, value); }
        }

        /// <summary>
        /// Default character. This is used when we don't have and value for text box (exemple: "--").
        /// </summary>
        public string DefaultChar
        {
            get { return (string)GetValue(DefaultCharProperty); }
            set { SetValue(DefaultCharProperty, value); }
        }

        /// <summary>
        /// Only the first character of DefaultChar and of DefaultDigit is used, so neither may be
        /// empty.
        /// </summary>
        public static readonly DependencyProperty DefaultCharProperty =
            DependencyProperty.Register("DefaultChar", typeof(string), typeof(NumbersOnlyTextBox),
            new FrameworkPropertyMetadata("-"));

        /// <summary>
        /// Default character which will be replaced with first key pressed.
        /// </summary>
        public string DefaultDigit
        {
            get { return (string)GetValue(DefaultDigitProperty); }
            set { SetValue(DefaultDigitProperty, value); }
        }

        public static readonly DependencyProperty DefaultDigitProperty =
            DependencyProperty.Register("DefaultDigit", typeof(string), typeof(NumbersOnlyTextBox),
            new FrameworkPropertyMetadata("0"));

        /// <summary>
        /// Number of values for this text box.
        /// </summary>
        public int InputsCount
        {
            get { return (int)GetValue(InputsCountProperty); }
            set { SetValue(InputsCountProperty, value); }
        }

        public static readonly DependencyProperty InputsCountProperty =
            DependencyProperty.Register("InputsCount", typeof(int), typeof(NumbersOnlyTextBox),
            new FrameworkPropertyMetadata(2, new PropertyChangedCallback(OnInputsCountChanged)));

        /// <summary>
        /// Max number for this text box.
        /// </summary>
        public int MaxNumber
        {
            get { return (int)GetValue(MaxNumberProperty); }
            set { SetValue(MaxNumberProperty, value); }
        }

        public static readonly DependencyProperty MaxNumberProperty =
            DependencyProperty.Register("MaxNumber", typeof(int), typeof(NumbersOnlyTextBox),
            new FrameworkPropertyMetadata(99,
                (d, e) => ((NumbersOnlyTextBox)d).OnMaxNumberChanged(e)));

        /// <summary>
        /// The digit count follows the maximum: 59 gives 2 and 999 gives 3. The InputsCount
        /// callback runs only if the count actually changes.
        /// </summary>
        void OnMaxNumberChanged(DependencyPropertyChangedEventArgs e)
        {
            InputsCount = MaxNumber.ToString().Length;
        }

        /// <summary>
        /// Checks if the text box is in the default state.
        /// </summary>
        public bool IsInDefaultState
        {
            get
            {
                bool inState = true;
                if (!string.IsNullOrEmpty(Text))
                {
                    string defaultState = new string(DefaultChar[0], Text.Length);
                    inState = Text.Equals(defaultState);
                }

                return inState;
            }
        }

        public NumbersOnlyTextBox LeftTexBox { get; set; }
        public NumbersOnlyTextBox RightTexBox { get; set; }

        #endregion //Properties

        #region Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            string pendingText = _newText;
            ResetToDefaultText();
            if (!IsLoaded)
            {
                _newText = pendingText;
            }

            // FindResource throws when this key is missing from application resources.
            _focusBrush = Application.Current.FindResource("SkinMenuTextLightBrush") as Brush;
            _defaultBackground = this.Background;

            this.AllowDrop = false;

            this.GotMouseCapture += OnGotMouseCapture;
            this.GotFocus += OnGotFocus;
            this.LostFocus += OnLostFocus;
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            // prevent enter key down if the parent has a cancel command
            if (e.Key == Key.Return || e.Key == Key.Escape)
            {
                e.Handled = true;
            }

            base.OnKeyDown(e);
        }

        protected override void OnPreviewTextInput(TextCompositionEventArgs e)
        {
            // The assignment inside the condition marks rejected input as handled, which keeps the
            // TextBox from inserting it.
            if (e.Handled = !IsInputValid(e.Text))
            {
                return;
            }

            // The resulting text is computed before the base inserts the character. OnTextChanged
            // then replaces whatever the TextBox produced with _newText.
            PrepareStringValue(e.Text);

            base.OnPreviewTextInput(e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);

            // Programmatic changes set _isInternalChange, which skips the overwrite logic and
            // ValueChanged.
            if (!_isInternalChange)
            {
                // The caret is saved because assigning Text moves it back to the start.
                int caretIndexPos = CaretIndex;
                if (string.IsNullOrEmpty(_newText))
                {
                    // With no pending text, the box falls back to DefaultDigit padded to width:
                    // "0" with 2 inputs gives "00".
                    _newText = int.Parse(DefaultDigit).ToString("D" + InputsCount);
                }

                if (Text != _newText)
                {
                    Text = _newText;
                    CaretIndex = caretIndexPos;

                    // jump to next text box
                    if (CaretIndex > InputsCount - 1)
                    {
                        // Focus moves right once the caret is past the last index, after the last
                        // typed character.
                        JumpToRightTextBox();
                    }
                   
                    // notify that value was changed
                    if (ValueChanged != null)
                    {
                        ValueChanged(this, EventArgs.Empty);
                    }
                }
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            // Some events on TimeRange are interfering with input on this control. Disable them from reaching him
            e.Handled = true;
            base.OnPreviewMouseMove(e);
        }

        public void SetValue(int value)
        {
            _isInternalChange = true;
            // Zero-padded to InputsCount: 7 gives "07". Before loading, the string is kept in
            // _newText for OnLoaded.
            string strValue = value.ToString("D" + InputsCount);

            if (IsLoaded)
            {
                Text = strValue;
            }
            else
            {
                _newText = strValue;
            }

            _isInternalChange = false;
        }

        /// <summary>
        /// Sets this text box to the default character and clears the pending value.
        /// </summary>
        public void ResetToDefaultText()
        {
            SetAllChars(DefaultChar[0]);
            _newText = null;
        }

        /// <summary>
        /// Setes this text box to use DefaultDigit as defaul caracter. This is used whern we have to 
        /// clean his content, but the text box already had some value.
        /// </summary>
        public void ResetToDefaultDigits()
        {
            SetAllChars(DefaultDigit[0]);
        }

        #region FocusJump Methods
        /// <summary>
        /// Move the focus to the left text box and sets his caret to the end.
        /// </summary>
        public void JumpToLeftTextBox()
        {
            if (LeftTexBox == null)
            {
                return;
            }

            Keyboard.Focus(LeftTexBox);
            // The caret goes to the end here and to the start in JumpToRightTextBox, so typing
            // continues in reading order.
            LeftTexBox.CaretIndex = LeftTexBox.Text.Length;
        }

        /// <summary>
        /// Move the focus to the right textbox and sets his caret to the start.
        /// </summary>
        public void JumpToRightTextBox()
        {
            if (RightTexBox == null)
            {
                return;
            }

            Keyboard.Focus(RightTexBox);
            RightTexBox.CaretIndex = 0;
        }
        #endregion //FocusJump Methods

        /// <summary>
        /// Sets entire content of this text box to specific character.
        /// </summary>
        /// <param name="c"></param>
        void SetAllChars(char c)
        {
            _isInternalChange = true;
            Text = new string(c, InputsCount);
            _isInternalChange = false;
        }

        #region Event Handlers

        void OnGotFocus(object sender, RoutedEventArgs e)
        {
            this.Background = _focusBrush;
            this.RaiseEvent(new RoutedEventArgs(TextBoxFocusChangedEvent));
        }
        
        void OnLostFocus(object sender, RoutedEventArgs e)
        {
            this.Background = _defaultBackground;
            this.RaiseEvent(new RoutedEventArgs(TextBoxFocusChangedEvent));
        }

        void OnGotMouseCapture(object sender, RoutedEventArgs e)
        {
            CaretIndex = 0;
        }

        static void OnInputsCountChanged(DependencyObject sender, DependencyPropertyChangedEventArgs e)
        {
            NumbersOnlyTextBox company = sender as NumbersOnlyTextBox;
            if (company == null)
            {
                return;
            }

            // Example: 3 inputs give a MaxNumber of 999 unless the current maximum already has 3
            // digits. That triggers OnMaxNumberChanged, which yields the same count, so the pair settles.
            if (company.MaxNumber.ToString().Length != company.InputsCount)
            {
                company.MaxNumber = (int)Math.Pow(10, company.InputsCount) - 1;
            }
        }
        #endregion //Event Handlers

        bool IsInputValid(string input)
        {
            int numVal;
            bool result = int.TryParse(input, out numVal);

            // Digits typed past the last position skip the range check. PrepareStringValue then
            // keeps the old text, so they are discarded.
            if (result && (CaretIndex < InputsCount))
            {
                // Starting from padded DefaultDigit in the default state keeps the placeholder
                // from ever being parsed.
                string temp = int.Parse(DefaultDigit).ToString("D" + InputsCount);
                if (!IsInDefaultState)
                {
                    temp = Text;
                }

                // Example: MaxNumber 59, text "30", caret 0; typing 7 gives "70", which is
                // rejected.
                temp = temp.Remove(CaretIndex, 1).Insert(CaretIndex, input);
                numVal = int.Parse(temp);
                result = numVal <= MaxNumber;
            }

            return result;
        }

        void PrepareStringValue(string input)
        {
            // prepare input
            _newText = Text;
            if (CaretIndex < InputsCount)
            {
                _newText = Text.Remove(CaretIndex, input.Length);
                _newText = _newText.Insert(CaretIndex, input);
                // Remaining placeholders become DefaultDigit: "--" with 5 typed at index 0 gives
                // "5-", then "50".
                _newText = _newText.Replace(DefaultChar, DefaultDigit);
            }
        }

        #endregion //Methods

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            if(_newText != null)
            {
                Text = _newText;
            }
        }
    }
}
