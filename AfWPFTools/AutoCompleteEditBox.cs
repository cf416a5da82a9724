/*
 * Extends a text box so that each edit is first checked against an optional regular expression and
 * then matched against a list of strings, with the matches shown in a popup list box taken from
 * the control template. Typing rebuilds the list in OnTextChanged. PreviewKeyDown lets the arrow
 * keys move the highlight, lets Tab or Enter copy the highlighted string into the text, and lets
 * Enter or Escape raise TextAccepted or TextRejected. A mouse click on a list entry follows the
 * same copy, hide and accept path as Enter. The template parts are looked up in OnApplyTemplate,
 * and each method that uses them does nothing when a part is missing, while _verifiedText holds
 * the last text that passed the check so a rejected edit can be rolled back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Text.RegularExpressions;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Text box with available items auto substitution.
    /// </summary>
    public class AutoCompleteEditBox : BraverenInfoTextBox
    {
        #region Fields

        #region Template Fields

        /// <summary>
        /// Template parts found by name in OnApplyTemplate; each stays null when the template lacks
        /// that part or it has a different type.
        /// </summary>
        private ScrollViewer _scrollViewer;
        private ListBox _itemsHost;
        private Popup _popup;

        #endregion
        /// <summary>
        /// Last Text value that passed VerifyText, starting empty; OnTextChanged restores it when
        /// an edit fails the check.
        /// </summary>
        private string _verifiedText = string.Empty;

        #endregion

        #region Reflection Members

        #region Events

        #region TextAccepted
        /// <summary>
        /// Bubbling event raised by AcceptText, which runs from Enter or from a click on a
        /// suggestion.
        /// </summary>
        public static readonly RoutedEvent TextAcceptedEvent =
            EventManager.RegisterRoutedEvent(
            "TextAccepted", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteEditBox));

        public event RoutedEventHandler TextAccepted
        {
            add { AddHandler(TextAcceptedEvent, value); }
            remove { RemoveHandler(TextAcceptedEvent, value); }
        }
        #endregion
        #region TextRejected
        /// <summary>
        /// Bubbling event raised by RejectText, which runs only when Escape is pressed with the
        /// popup closed and ClearTextOnEsc is true.
        /// </summary>
        public static readonly RoutedEvent TextRejectedEvent =
            EventManager.RegisterRoutedEvent(
            "TextRejected", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(AutoCompleteEditBox));

        public event RoutedEventHandler TextRejected
        {
            add { AddHandler(TextRejectedEvent, value); }
            remove { RemoveHandler(TextRejectedEvent, value); }
        }
        #endregion
        #region StartBlinking
        /// <summary>
        /// Direct routing, so only handlers on this control receive it; in this class it is raised
        /// only by RaiseStartBlinking.
        /// </summary>
        public static readonly RoutedEvent StartBlinkingEvent =
            EventManager.RegisterRoutedEvent(
            "StartBlinking", RoutingStrategy.Direct, typeof(RoutedEventHandler), typeof(AutoCompleteEditBox));

        public event RoutedEventHandler StartBlinking
        {
            add { AddHandler(StartBlinkingEvent, value); }
            remove { RemoveHandler(StartBlinkingEvent, value); }
        }
        #endregion

        #endregion
        #region Properties

        #region MaxDropDownHeight
        public static readonly DependencyProperty MaxDropDownHeightProperty =
            DependencyProperty.Register(
            "MaxDropDownHeight", typeof(double), typeof(AutoCompleteEditBox),
            new FrameworkPropertyMetadata(double.PositiveInfinity));

        public double MaxDropDownHeight
        {
            get { return (double)GetValue(MaxDropDownHeightProperty); }
            set { SetValue(MaxDropDownHeightProperty, value); }
        }
        #endregion
        #region IsBlinking
        public static readonly DependencyProperty IsBlinkingProperty =
            DependencyProperty.Register(
            "IsBlinking", typeof(bool), typeof(AutoCompleteEditBox), new UIPropertyMetadata(false));

        public bool IsBlinking
        {
            get { return (bool)GetValue(IsBlinkingProperty); }
            set { SetValue(IsBlinkingProperty, value); }
        }

        #endregion
        #region ClearTextOnLostFocus
        public static readonly DependencyProperty ClearTextOnLostFocusProperty =
            DependencyProperty.Register(
            "ClearTextOnLostFocus", typeof(bool), typeof(AutoCompleteEditBox),
            new FrameworkPropertyMetadata(false));

        public bool ClearTextOnLostFocus
        {
            get { return (bool)GetValue(ClearTextOnLostFocusProperty); }
            set { SetValue(ClearTextOnLostFocusProperty, value); }
        }
        #endregion
        #region ItemListBoxStyle
        public static readonly DependencyProperty ItemListBoxStyleProperty =
            DependencyProperty.Register(
            "ItemListBoxStyle", typeof(Style), typeof(AutoCompleteEditBox), new FrameworkPropertyMetadata(null));

        public Style ItemListBoxStyle
        {
            get { return (Style)GetValue(ItemListBoxStyleProperty); }
            set { SetValue(ItemListBoxStyleProperty, value); }
        }
        #endregion
        #region ItemListBoxItemTemplate
        public static readonly DependencyProperty ItemListBoxItemTemplateProperty =
            DependencyProperty.Register(
            "ItemListBoxItemTemplate", typeof(DataTemplate),
            typeof(AutoCompleteEditBox), new FrameworkPropertyMetadata(null));

        public DataTemplate ItemListBoxItemTemplate
        {
            get { return (DataTemplate)GetValue(ItemListBoxItemTemplateProperty); }
            set { SetValue(ItemListBoxItemTemplateProperty, value); }
        }
        #endregion
        #region TextExpression
        /// <summary>
        /// Regular expression that each new Text must satisfy. Regex.IsMatch succeeds on a match
        /// anywhere in the text unless the pattern is anchored, and an empty value turns the check
        /// off.
        /// </summary>
        public static readonly DependencyProperty TextExpressionProperty =
            DependencyProperty.Register(
            "TextExpression", typeof(string), typeof(AutoCompleteEditBox),
            new FrameworkPropertyMetadata(string.Empty));

        public string TextExpression
        {
            get { return (string)GetValue(TextExpressionProperty); }
            set { SetValue(TextExpressionProperty, value); }
        }
        #endregion
        #region AcceptTextIfPopupOpened
        /// <summary>
        /// When true, which is the default, choosing a suggestion with Enter or a click also raises
        /// TextAccepted. When false, choosing only copies the suggestion into the text, and Enter
        /// with nothing highlighted still accepts.
        /// </summary>
        public static readonly DependencyProperty AcceptTextIfPopupOpenedProperty =
            DependencyProperty.Register(
            "AcceptTextIfPopupOpened", typeof(bool), typeof(AutoCompleteEditBox),
            new FrameworkPropertyMetadata(true));

        public bool AcceptTextIfPopupOpened
        {
            get { return (bool)GetValue(AcceptTextIfPopupOpenedProperty); }
            set { SetValue(AcceptTextIfPopupOpenedProperty, value); }
        }
        #endregion
        #region ClearTextOnEsc
        /// <summary>
        /// When true, Escape with the popup closed empties the text and raises TextRejected.
        /// </summary>
        public static readonly DependencyProperty ClearTextOnEscProperty =
            DependencyProperty.Register(
            "ClearTextOnEsc", typeof(bool), typeof(AutoCompleteEditBox),
            new FrameworkPropertyMetadata(false));

        public bool ClearTextOnEsc
        {
            get { return (bool)GetValue(ClearTextOnEscProperty); }
            set { SetValue(ClearTextOnEscProperty, value); }
        }
        #endregion
        #region IsInsensetiveCase
        /// <summary>
        /// Makes AddMatchingItems search with InvariantCultureIgnoreCase instead of
        /// InvariantCulture.
        /// </summary>
        public static readonly DependencyProperty IsInsensetiveCaseProperty =
            DependencyProperty.Register(
            "IsInsensetiveCase", typeof(bool), typeof(AutoCompleteEditBox),
            new FrameworkPropertyMetadata(false));

        public bool IsInsensetiveCase
        {
            get { return (bool)GetValue(IsInsensetiveCaseProperty); }
            set { SetValue(IsInsensetiveCaseProperty, value); }
        }
        #endregion
        #region AvailableItems
        /// <summary>
        /// Source strings searched on every verified edit; their order decides the order within the
        /// prefix and substring groups built by AddMatchingItems.
        /// </summary>
        public static readonly DependencyProperty AvailableItemsProperty =
            DependencyProperty.Register(
            "AvailableItems", typeof(IList<string>), typeof(AutoCompleteEditBox),
            new FrameworkPropertyMetadata(new List<string>()));

        public IList<string> AvailableItems
        {
            get { return (IList<string>)GetValue(AvailableItemsProperty); }
            set { SetValue(AvailableItemsProperty, value); }
        }
        #endregion
        #region DropDown open
        /// <summary>
        /// Reports false whenever the template supplied no popup.
        /// </summary>
        public bool IsDropDownOpen
        {
            get { return (_popup != null && _popup.IsOpen); }
        }
        #endregion

        #endregion

        #endregion

        #region Construction/Destruction

        /// <summary>
        /// Uses PreviewKeyDown so Enter, Tab, Escape and the arrows are seen before the base text
        /// box processes them.
        /// </summary>
        public AutoCompleteEditBox()
            : base()
        {
            LostKeyboardFocus += OnLostFocus;
            TextChanged += OnTextChanged;
            PreviewKeyDown += OnKeyDown;
        }

        #endregion

        #region Protected Methods

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _scrollViewer = Template.FindName("PART_scrollViewer", this) as ScrollViewer;
            _itemsHost = Template.FindName("PART_items", this) as ListBox;
            _popup = Template.FindName("PART_popup", this) as Popup;

            if (_itemsHost != null)
            {
                // The preview phase lets the click be taken before the ListBox's own mouse
                // handling; see OnListBoxPreMouseDown.
                _itemsHost.PreviewMouseLeftButtonDown += new MouseButtonEventHandler(OnListBoxPreMouseDown);
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// HideSuggestions also closes the popup when Text was already empty, because assigning an
        /// unchanged value raises no TextChanged.
        /// </summary>
        public void Clear()
        {
            Text = "";
            HideSuggestions();
        }
        public void RaiseStartBlinking()
        {
            RaiseEvent(new RoutedEventArgs(StartBlinkingEvent));
        }

        #endregion

        #region Event & Message handlers

        /// <summary>
        /// The results of Enter and Escape depend on whether the popup is open. Up and Down are not
        /// marked handled, so those key events keep routing.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            switch (e.Key)
            {
                case Key.Return: // when autocomplete suggestions list is displayed, enter will accept the selected item. if no item is selected - we call accept on text box
                    if (IsDropDownOpen)
                    {
                        // CopySuggestion sets Text, which runs OnTextChanged and reopens the popup
                        // with matches for the copied string, so the hide must come after the
                        // copy.
                        bool bWasSuggestionSelected = CopySuggestion();
                        HideSuggestions();
                        // Example: with AcceptTextIfPopupOpened false and an entry highlighted,
                        // Enter only fills in the entry; with nothing highlighted, it accepts the
                        // typed text.
                        if (AcceptTextIfPopupOpened || !bWasSuggestionSelected)
                            AcceptText();
                    }
                    else
                    {
                        AcceptText();
                    }
                    // Enter is consumed on every path, so the base text box never receives it.
                    e.Handled = true;
                    break;
                case Key.Tab: 
                    // Tab is consumed only when a highlighted suggestion was copied; otherwise it
                    // reaches the base text box unhandled.
                    if (CopySuggestion())
                    {
                        HideSuggestions();
                        e.Handled = true;
                    }
                    break;
                case Key.Escape: // when autocomplete suggestions list is displayed, esc will hide the suggestions
                    if (IsDropDownOpen)
                    {
                        HideSuggestions();
                    }
                    else if (ClearTextOnEsc)
                    {
                        // Clear empties the text and closes the popup before TextRejected is
                        // raised.
                        Clear();
                        RejectText();
                    }
                    break;
                case Key.Up:
                    SelectPrevItem();
                    break;
                case Key.Down:
                    SelectNextItem();
                    break;
            }
        }

        /// <summary>
        /// Up from no selection jumps to the last entry, and at the first entry it stays put with
        /// no wrap. With an empty list, Count - 1 is -1, which leaves nothing selected.
        /// </summary>
        private void SelectPrevItem()
        {
            if (_itemsHost == null)
                return;

            if (_itemsHost.SelectedIndex < 0)
            {
                _itemsHost.SelectedIndex = _itemsHost.Items.Count - 1;
                _itemsHost.ScrollIntoView(_itemsHost.SelectedItem);
            }
            else if (_itemsHost.SelectedIndex > 0)
            {
                _itemsHost.SelectedIndex--;
                _itemsHost.ScrollIntoView(_itemsHost.SelectedItem);
            }
        }

        /// <summary>
        /// Down from no selection goes to the first entry and stops at the last one.
        /// DisplaySuggestions resets the selection to -1 on every rebuild, so the first Down after
        /// typing lands on entry 0.
        /// </summary>
        private void SelectNextItem()
        {
            if (_itemsHost == null)
                return;

            if (_itemsHost.SelectedIndex < 0)
            {
                _itemsHost.SelectedIndex = 0;
                _itemsHost.ScrollIntoView(_itemsHost.SelectedItem);
            }
            else if (_itemsHost.SelectedIndex < _itemsHost.Items.Count - 1)
            {
                _itemsHost.SelectedIndex++;
                _itemsHost.ScrollIntoView(_itemsHost.SelectedItem);
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e)
        {
            // Text that passes becomes the new rollback point and refreshes the list.
            if (VerifyText())
            {
                _verifiedText = Text;

                DisplaySuggestions();
            }
            else
            {
                // Assigning Text moves the caret, so its prior position is saved and put back, and
                // the assignment raises TextChanged again for _verifiedText. Example: with
                // TextExpression ^[0-9]*$ and text 12, typing a gives 12a, which fails, so Text
                // returns to 12.
                int iCaretIndex = SelectionStart;
                Text = _verifiedText;
                SelectionStart = iCaretIndex;
            }
        }

        private bool VerifyText()
        {
            var ret = true;

            if (!string.IsNullOrEmpty(TextExpression))
                ret = Regex.IsMatch(Text, TextExpression);

            return ret;
        }


        /// <summary>
        /// Copies the highlighted entry only when the popup is open and something is selected, then
        /// puts the caret at the end of the copied string. The returned flag tells Enter and Tab
        /// whether a copy happened.
        /// </summary>
        private bool CopySuggestion()
        {
            if (IsDropDownOpen && _itemsHost != null && _itemsHost.SelectedItem != null)
            {
                Text = _itemsHost.SelectedItem as string;
                CaretIndex = Text.Length;
                return true;
            }

            return false;
        }

        private void AcceptText()
        {
            // Select all text in order not to add more chars
            SelectAll();
            HideSuggestions();
            // Raised after the popup has closed, so handlers see IsDropDownOpen as false.
            RaiseEvent(new RoutedEventArgs(AutoCompleteEditBox.TextAcceptedEvent));
        }
        private void RejectText()
        {
            HideSuggestions();
            RaiseEvent(new RoutedEventArgs(AutoCompleteEditBox.TextRejectedEvent));
        }


        private void HideSuggestions()
        {
            ClosePopup();
        }

        /// <summary>
        /// Rebuilds the list from scratch on every verified edit, and empty text or no matches
        /// closes the popup. Otherwise nothing is preselected, so Enter right after typing accepts
        /// the typed text rather than an entry, and the popup opens scrolled to its start.
        /// </summary>
        private void DisplaySuggestions()
        {
            if (_itemsHost == null)
                return;

            _itemsHost.Items.Clear();

            if (Text.Length == 0)
            {
                HideSuggestions();
                return;
            }

            AddMatchingItems(Text, _itemsHost.Items);

            if (!_itemsHost.HasItems)
            {
                HideSuggestions();
                return;
            }

            _itemsHost.SelectedIndex = -1;

            OpenPopup();
        }

        /// <summary>
        /// Entries that start with pattern are inserted at the front, entries that contain it later
        /// are appended, and entries without it (index -1) are skipped; Contains drops duplicates.
        /// Example: for cat over cat, scatter and catalog, the list becomes catalog, cat, scatter,
        /// so prefix matches appear in reverse source order ahead of the rest.
        /// </summary>
        private void AddMatchingItems(string pattern, ItemCollection matches)
        {
            foreach (string item in AvailableItems)
            {
                int matchIndex = IsInsensetiveCase ? item.IndexOf(pattern, StringComparison.InvariantCultureIgnoreCase) : item.IndexOf(pattern, StringComparison.InvariantCulture);
                if (!matches.Contains(item))
                {
                    if (matchIndex == 0)
                        matches.Insert(0, item);
                    if (matchIndex > 0)
                        matches.Add(item);
                }
            }
        }

        /// <summary>
        /// Resets both scroll axes so a reopened list starts at its first entry.
        /// </summary>
        private void OpenPopup()
        {
            if (_scrollViewer != null)
            {
                _scrollViewer.ScrollToHome();
                _scrollViewer.ScrollToTop();
            }

            if (_popup != null)
                _popup.IsOpen = true;
        }

        private void ClosePopup()
        {
            if (_popup != null)
                _popup.IsOpen = false;
        }

        private void OnLostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Acts only when focus has left this element and all of its descendants.
            if (!IsKeyboardFocusWithin)
            {
                HideSuggestions();
                if(ClearTextOnLostFocus)
                    Clear();
            }
        }

        private void OnListBoxPreMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Detects the item on which the user clicked.
            if (_itemsHost == null)
                return;

            // Hit-tests at the pointer position and climbs to the enclosing ListBoxItem. A press
            // where no item is found returns unhandled, leaving it to the ListBox.
            Point hitPoint = Mouse.GetPosition(_itemsHost);
            HitTestResult hitResult = VisualTreeHelper.HitTest(_itemsHost, hitPoint);
            ListBoxItem hitItem = hitResult != null ? VisualTree.FindAncestorOrSelf<ListBoxItem>(hitResult.VisualHit) : null;
            if (hitItem == null)
                return;

            // Selecting the item first gives CopySuggestion something to copy. The popup is still
            // open at this point, which CopySuggestion requires.
            hitItem.IsSelected = true;
            CopySuggestion();
            HideSuggestions();
            
            if (AcceptTextIfPopupOpened)
                AcceptText();

            // Marking the press handled keeps the ListBox's own mouse-down handling from running
            // for it.
            e.Handled = true;
        }
        #endregion
    }
}
