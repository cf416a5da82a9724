/*
 * Inline text editor built around a template text box named PART_TextBox. Entering edit mode
 * records Text as the original value. Return or losing focus then ends the edit and Escape cancels
 * it. Ending with changed text raises the bubbling EditTextChanged event and runs
 * EditTextChangedCommand with the new text. A handler that marks the event handled keeps the
 * control in edit mode and skips OnEditEnded. EditTextControlFlags selects which user actions
 * start editing, and IsReadOnly forces IsInEditMode back to false whenever that property is set.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    using ICommand = System.Windows.Input.ICommand;
    /// <summary>
    /// The control's template MUST have one part named PART_TextBox type TextBox, if not, nothing will happen
    /// </summary>
    [TemplatePart(Name = "PART_TextBox", Type = typeof(TextBox))]
    public partial class EditTextControl : ContentControl
    {
        /// <summary>
        /// Assigned in the static constructor, so the event is registered once for the type before
        /// any instance exists.
        /// </summary>
        public static readonly RoutedEvent EditTextChangedEvent;
        public static readonly DependencyProperty EditTextChangedCommandProperty;

        /// <summary>
        /// Set this to true to enter edit mode. Edit mode can be entered programatically or by user actions depending
        /// on the EditTextControlFlags
        /// </summary>
        public static readonly DependencyProperty IsInEditModeProperty;

        /// <summary>
        /// Use only the editable control maintain the display of the current value while allowing editing. Default
        /// is false, where the display text gest hidden and editable text is used for both display and edit
        /// </summary>
        public static readonly DependencyProperty IsUseEditableTemplateOnlyProperty;

        /// <summary>
        /// If the control is read-only, don't allow entering edit mode
        /// </summary>
        public static readonly DependencyProperty IsReadOnlyProperty;

        /// <summary>
        /// border brush used if the control is showing an editable control and IsUseEditableTemplateOnly is false
        /// </summary>
        public static readonly DependencyProperty EditModeBorderBrushProperty;

        /// <summary>
        /// foreground used for display text when IsUseEditableTemplateOnly is false
        /// </summary>
        public static readonly DependencyProperty EditModeForegroundProperty;

        public static readonly DependencyProperty TextProperty;

        /// <summary>
        /// Use standard wpf text trimming or more advanced path ellipsis if needed
        /// </summary>
        public static readonly DependencyProperty ExtendedTextTrimmingProperty;

        /// <summary>
        /// If true, CancelEdit() is called, otherwise EndEdit() is called.  Default is false
        /// </summary>
        public static readonly DependencyProperty IsCancelOnLostFocusProperty;

        /// <summary>
        /// Static constructor
        /// </summary>
        static EditTextControl()
        {
            // Bubble routing lets ancestors of the control handle the edit result too.
            EditTextChangedEvent = EventManager.RegisterRoutedEvent("EditTextChanged", RoutingStrategy.Bubble,
                                                                    typeof (EditTextChangedEventHandler),
                                                                    typeof (EditTextControl));

            EditTextChangedCommandProperty = DependencyProperty.Register("EditTextChangedCommand",
                                                                         typeof (ICommand), typeof (EditTextControl));

            // The coerce callback turns any attempt to enter edit mode into false while IsReadOnly
            // is true. IsReadOnly has no change callback, so switching it on during an edit does
            // not by itself leave edit mode.
            IsInEditModeProperty = DependencyProperty.Register("IsInEditMode", typeof (bool),
                                                               typeof (EditTextControl),
                                                               new PropertyMetadata(false,
                                                                                    OnIsInEditModeChanged,
                                                                                    OnCoerceIsInEditMode));

            IsUseEditableTemplateOnlyProperty = DependencyProperty.Register("IsUseEditableTemplateOnly", typeof(bool),
                                                              typeof(EditTextControl), new PropertyMetadata(false));

            // The default brush instance in metadata is shared by every control that does not set
            // its own.
            EditModeBorderBrushProperty = DependencyProperty.Register("EditModeBorderBrush", typeof (Brush),
                                                                      typeof (EditTextControl),
                                                                      new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Blue)));

            EditModeForegroundProperty = DependencyProperty.Register("EditModeForeground", typeof (Brush),
                                                                     typeof (EditTextControl),
                                                                     new FrameworkPropertyMetadata(new SolidColorBrush(Colors.Blue)));

            IsReadOnlyProperty = DependencyProperty.Register("IsReadOnly", typeof(bool),
                                                  typeof(EditTextControl), new PropertyMetadata(false));

            TextProperty = DependencyProperty.Register("Text", typeof(string),
                                                    typeof(EditTextControl), new PropertyMetadata(null, null));

            ExtendedTextTrimmingProperty = DependencyProperty.Register("ExtendedTextTrimming", typeof (ExtendedTextTrimming),
                                                                       typeof (EditTextControl),
                                                                       new FrameworkPropertyMetadata(ExtendedTextTrimming.None));

            IsCancelOnLostFocusProperty = DependencyProperty.Register("IsCancelOnLostFocus", typeof (bool),
                                                                      typeof (EditTextControl),
                                                                      new PropertyMetadata(false));

            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(EditTextControl), new FrameworkPropertyMetadata(typeof(EditTextControl)));
        }

        public EditTextControl()
        {
            // EditTextControlFlags is a plain CLR property, so styles and bindings cannot set it;
            // it must be assigned in code.
            EditTextControlFlags = EditTextControlFlags.Default;
        }

        public event EditTextChangedEventHandler EditTextChanged
        {
            add { AddHandler(EditTextChangedEvent, value); }
            remove { RemoveHandler(EditTextChangedEvent, value); }
        }

        public ICommand EditTextChangedCommand
        {
            get { return (ICommand) GetValue(EditTextChangedCommandProperty); }
            set { SetValue(EditTextChangedCommandProperty, value); }
        }

        public bool IsInEditMode
        {
            get { return (bool) GetValue(IsInEditModeProperty); }
            set { SetValue(IsInEditModeProperty, value); }
        }

        public bool IsUseEditableTemplateOnly
        {
            get { return (bool) GetValue(IsUseEditableTemplateOnlyProperty); }
            set { SetValue(IsUseEditableTemplateOnlyProperty, value); }
        }

        public Brush EditModeBorderBrush
        {
            get { return (Brush) GetValue(EditModeBorderBrushProperty); }
            set { SetValue(EditModeBorderBrushProperty, value); }
        }

        public Brush EditModeForeground
        {
            get { return (Brush) GetValue(EditModeForegroundProperty); }
            set { SetValue(EditModeForegroundProperty, value); }
        }

        public bool IsReadOnly
        {
            get { return (bool) GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public string Text
        {
            get { return (string) GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public ExtendedTextTrimming ExtendedTextTrimming
        {
            get { return (ExtendedTextTrimming) GetValue(ExtendedTextTrimmingProperty); }
            set { SetValue(ExtendedTextTrimmingProperty, value); }
        }

        public bool IsCancelOnLostFocus
        {
            get { return (bool) GetValue(IsCancelOnLostFocusProperty); }
            set { SetValue(IsCancelOnLostFocusProperty, value); }
        }

        public EditTextControlFlags EditTextControlFlags { get; set; }

        public void FocusTextBox()
        {
            if (m_TextBox != null)
            {
                m_TextBox.Focus();
            }
        }

        public void CancelEdit()
        {
            // Puts the text box back to the value captured when edit mode began. No event or
            // command runs on cancel.
            if (m_TextBox != null && m_TextBox.Text != m_OriginalText)
            {
                m_TextBox.Text = m_OriginalText;
            }

            // Edit mode is left even when there is no template text box.
            IsInEditMode = false;
        }

        public void EndEdit()
        {
            // Unchanged text leaves edit mode quietly. For example, original "a.txt" edited to
            // "b.txt" raises the event with NewText "b.txt".
            if (m_TextBox != null && m_TextBox.Text != m_OriginalText)
            {
                var e = new EditTextChangedEventArgs(EditTextChangedEvent, m_TextBox.Text);

                OnEditTextChanged(e);

                // if anyone wants to handle this themselves, let them
                if (e.Handled)
                {
                    // Returning here skips the IsInEditMode reset below, so a handler that marks
                    // the event handled must leave edit mode itself.
                    return;
                }

                OnEditEnded(m_TextBox.Text);
            }

            IsInEditMode = false;
        }

        protected virtual void OnEditTextChanged(EditTextChangedEventArgs e)
        {
            // The event is raised first, and the command runs afterwards even if a handler marked
            // the event handled.
            RaiseEvent(e);

            if (EditTextChangedCommand == null)
            {
                return;
            }

            // A RoutedCommand is executed with this control as its target, so command routing
            // starts here rather than at the focused element.
            if (EditTextChangedCommand is RoutedCommand)
            {
                (EditTextChangedCommand as RoutedCommand).Execute(e.NewText, this);
            }
            else
            {
                EditTextChangedCommand.Execute(e.NewText);
            }
        }

        private static object OnCoerceIsInEditMode(DependencyObject d, object baseValue)
        {
            var editText = (EditTextControl)d;
            if (editText.IsReadOnly)
            {
                // Read-only wins: any requested true becomes false, while false passes through
                // unchanged.
                return false;
            }

            return baseValue;
        }

        private static void OnIsInEditModeChanged(DependencyObject depObj, DependencyPropertyChangedEventArgs e)
        {
            var editTextControl = (EditTextControl)depObj;
            if ((bool)e.NewValue)
            {
                // The original text is captured only on the change to true, and later cancel and
                // change checks compare against it.
                editTextControl.m_OriginalText = editTextControl.Text;
            }
            editTextControl.ApplyWidthForEdit((bool)e.NewValue);

            // When edit mode ends while focus is still inside the template, focus moves to the
            // control itself rather than staying on the text box.
            if (!editTextControl.IsInEditMode &&
                editTextControl.IsKeyboardFocusWithin)
            {
                editTextControl.Focus();
            }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Without the part this stays null, and FocusTextBox, CancelEdit and EndEdit then skip
            // all text box work.
            m_TextBox = GetTemplateChild("PART_TextBox") as TextBox;
            if (m_TextBox != null)
            {
                // Seeded from Text each time a template is applied, and that value also becomes
                // the baseline for change detection.
                m_TextBox.Text = Text;
                m_OriginalText = Text;

                // Handlers are attached to the text box of each newly applied template.
                m_TextBox.Loaded += OnTextBoxLoaded;
                m_TextBox.PreviewLostKeyboardFocus += OnTextBoxLostKeyboardFocus;
                m_TextBox.KeyDown += OnTextBoxKeyDown;
                // The lost-focus handler treats focus moving into this menu as still editing.
                m_TextBox.ContextMenu = new EditorContextMenu();
            }
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            if (e.Key == Key.Return &&
                ((EditTextControlFlags & EditTextControlFlags.StartEditOnEnter) != 0) ||
                (e.Key == Key.F2 && ((EditTextControlFlags & EditTextControlFlags.StartEditOnF2) != 0)))
            {
                IsInEditMode = true;
                // Marked handled so the key does not go on to other handlers once editing starts.
                e.Handled = true;
            }
            else
            {
                base.OnKeyDown(e);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            if (!IsReadOnly)
            {
                // ClickCount tells single from double clicks: with only StartEditOnDoubleClick
                // set, the first click does nothing and the second enters edit mode.
                if (((EditTextControlFlags & EditTextControlFlags.StartEditOnClick) != 0 && e.ClickCount == 1) ||
                    ((EditTextControlFlags & EditTextControlFlags.StartEditOnDoubleClick) != 0 && e.ClickCount == 2))
                {
                    IsInEditMode = true;
                    e.Handled = true;
                }
            }
        }

        /// <summary>
        /// Focus arriving inside the template while in edit mode (the text box taking focus) keeps
        /// edit mode. Otherwise every call writes IsInEditMode: true with StartEditOnGotFocus set,
        /// otherwise false, which leaves edit mode without EndEdit or CancelEdit.
        /// </summary>
        protected override void OnGotFocus(RoutedEventArgs e)
        {
            // See the summary above for how focus arrival sets edit mode.
            base.OnGotFocus(e);

            if (IsInEditMode && e.OriginalSource != this)
            {
                return;
            }

            IsInEditMode = (EditTextControlFlags & EditTextControlFlags.StartEditOnGotFocus) != 0;
        }

        private void OnTextBoxLoaded(object sender, RoutedEventArgs e)
        {
            TextBox textBox = sender as TextBox;

            // Skipping focus and selection keeps a display-only text box from scrolling or taking
            // the caret when it first appears.
            if (IsUseEditableTemplateOnly)
            {
                // since we are using the actual editable control to display the content, we don't
                // want to do anything that would cause the control to scroll or go to edit when 
                // clicking directly on it
                return;
            }

            // Loaded runs when the text box enters the visual tree, so focus goes to it as soon as
            // it is shown.
            textBox.Focus();

            // set cursor to where the user clicked, otherwise select all
            if ((EditTextControlFlags & EditTextControlFlags.SetCursorToClickPosition) != 0)
            {
                Point position = MouseUtil.GetPosition(this);
                // The click position is taken relative to this control and shifted by the text
                // box's left margin. For example, a click at X 50 with a margin of 4 is looked up
                // at X 46.
                position.X = position.X - textBox.Margin.Left;

                // With snapping on, this returns the nearest character index, or -1 when none
                // applies, in which case the selection is left as it is.
                int cursorPosition = textBox.GetCharacterIndexFromPoint(position, true);
                if (cursorPosition > -1)
                {
                    textBox.SelectionStart = cursorPosition;
                }
            }
            else if ((EditTextControlFlags & EditTextControlFlags) != 0)
            {
                textBox.SelectAll();
            }
        }

        private void OnTextBoxKeyDown(object sender, KeyEventArgs e)
        {
            // Return ends and Escape cancels; marking the key handled stops the text box from
            // processing it further.
            if (e.Key == Key.Return)
            {
                EndEdit();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                CancelEdit();
                e.Handled = true;
            }
        }

        private void OnTextBoxLostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus moving to the text box's own context menu keeps the edit open.
            if (m_TextBox != null && e.NewFocus == m_TextBox.ContextMenu)
            {
                return;
            }

            // Queued on the dispatcher, so the edit ends after the current focus-change handling
            // returns rather than in the middle of it.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, (EventHandlerT)(() =>
                {
                    if (IsCancelOnLostFocus)
                    {
                        CancelEdit();
                    }
                    else
                    {
                        EndEdit();
                    }
                }));
        }

        /// <summary>
        /// Set from the template in OnApplyTemplate and null when the template lacks PART_TextBox.
        /// </summary>
        private TextBox m_TextBox;

        /// <summary>
        /// The baseline that CancelEdit restores and that EndEdit compares against to decide
        /// whether anything changed.
        /// </summary>
        private string m_OriginalText;
    }
}
