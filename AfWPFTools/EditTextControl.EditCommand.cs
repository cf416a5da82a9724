using System.Windows;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    using ICommand = System.Windows.Input.ICommand;

    public partial class EditTextControl
    {
        /// <summary>
        /// Width of the control while it is in edit mode; NaN (the default) keeps the width.
        /// </summary>
        public static readonly DependencyProperty WidthForEditProperty =
            DependencyProperty.Register("WidthForEdit", typeof(double), typeof(EditTextControl), new FrameworkPropertyMetadata(double.NaN));

        /// <summary>
        /// The edited value as an object: setting it shows its text, and an ended edit writes the
        /// new text back to it.
        /// </summary>
        public static readonly DependencyProperty TextObjectProperty =
            DependencyProperty.Register("TextObject", typeof(object), typeof(EditTextControl),
                new FrameworkPropertyMetadata(null, (d, e) => ((EditTextControl)d).Text = (e.NewValue != null) ? e.NewValue.ToString() : null));

        /// <summary>
        /// Run with EditCommandParameter (routed commands on EditCommandTarget) when an edit ends
        /// with changed text.
        /// </summary>
        public static readonly DependencyProperty EditCommandProperty =
            DependencyProperty.Register("EditCommand", typeof(ICommand), typeof(EditTextControl));

        public static readonly DependencyProperty EditCommandParameterProperty =
            DependencyProperty.Register("EditCommandParameter", typeof(object), typeof(EditTextControl));

        public static readonly DependencyProperty EditCommandTargetProperty =
            DependencyProperty.Register("EditCommandTarget", typeof(IInputElement), typeof(EditTextControl));

        public double WidthForEdit
        {
            get { return (double)GetValue(WidthForEditProperty); }
            set { SetValue(WidthForEditProperty, value); }
        }

        public object TextObject
        {
            get { return GetValue(TextObjectProperty); }
            set { SetValue(TextObjectProperty, value); }
        }

        public ICommand EditCommand
        {
            get { return (ICommand)GetValue(EditCommandProperty); }
            set { SetValue(EditCommandProperty, value); }
        }

        public object EditCommandParameter
        {
            get { return GetValue(EditCommandParameterProperty); }
            set { SetValue(EditCommandParameterProperty, value); }
        }

        public IInputElement EditCommandTarget
        {
            get { return (IInputElement)GetValue(EditCommandTargetProperty); }
            set { SetValue(EditCommandTargetProperty, value); }
        }

        /// <summary>
        /// This stays NaN until the first edit with a WidthForEdit. Restoring NaN returns the
        /// control to automatic width.
        /// </summary>
        private double m_WidthBeforeEdit = double.NaN;

        /// <summary>
        /// Entering edit mode remembers Width and applies WidthForEdit, and leaving restores the
        /// remembered value. A NaN WidthForEdit leaves Width alone both ways.
        /// </summary>
        private void ApplyWidthForEdit(bool isInEditMode)
        {
            if (double.IsNaN(WidthForEdit))
            {
                return;
            }

            if (isInEditMode)
            {
                m_WidthBeforeEdit = Width;
                Width = WidthForEdit;
            }
            else
            {
                Width = m_WidthBeforeEdit;
            }
        }

        private void OnEditEnded(string newText)
        {
            // Through the TextObject callback this also sets Text, and the edited object is
            // replaced by the plain string.
            TextObject = newText;

            ICommand command = EditCommand;
            if (command == null)
            {
                return;
            }

            // A routed command is raised from EditCommandTarget, or from this control when none is
            // set, so the command bindings on that element's route handle it.
            RoutedCommand routedCommand = command as RoutedCommand;
            if (routedCommand != null)
            {
                routedCommand.Execute(EditCommandParameter, EditCommandTarget ?? this);
            }
            else if (command.CanExecute(EditCommandParameter))
            {
                // A plain command runs only when CanExecute allows it for the same parameter.
                command.Execute(EditCommandParameter);
            }
        }
    }
}
