/*
 * A content control whose template supplies two RepeatButtons that forward their clicks to
 * UpCommand and DownCommand, both with CommandParameter. The static constructor registers the
 * three properties and sets the default style key, so a theme style keyed by this type supplies
 * the template. OnApplyTemplate finds the buttons by part name and wires their Click events.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    using ICommand = System.Windows.Input.ICommand;
    /// <summary>
    /// Both parts are optional; a missing part, or one that is not a RepeatButton, is simply left
    /// unwired.
    /// </summary>
    [TemplatePart(Name = "PART_UpButton", Type = typeof(RepeatButton))]
    [TemplatePart(Name = "PART_DownButton", Type = typeof(RepeatButton))]
    public class UpDownControl : ContentControl
    {
        public static readonly DependencyProperty UpCommandProperty;
        public static readonly DependencyProperty DownCommandProperty;
        public static readonly DependencyProperty CommandParameterProperty;

        static UpDownControl()
        {
            UpCommandProperty = DependencyProperty.Register("UpCommand", typeof(ICommand), typeof(UpDownControl));
            DownCommandProperty = DependencyProperty.Register("DownCommand", typeof(ICommand), typeof(UpDownControl));
            CommandParameterProperty = DependencyProperty.Register("CommandParameter", typeof(object), typeof(UpDownControl));

            // Makes the control look up its default style under its own type key rather than
            // ContentControl's.
            FrameworkElement.DefaultStyleKeyProperty.OverrideMetadata(typeof(UpDownControl), new FrameworkPropertyMetadata(typeof(UpDownControl)));
        }

        public ICommand UpCommand
        {
            get { return (ICommand)GetValue(UpCommandProperty); }
            set { SetValue(UpCommandProperty, value); }
        }

        public ICommand DownCommand
        {
            get { return (ICommand)GetValue(DownCommandProperty); }
            set { SetValue(DownCommandProperty, value); }
        }

        public object CommandParameter
        {
            get { return GetValue(CommandParameterProperty); }
            set { SetValue(CommandParameterProperty, value); }
        }

        /// <summary>
        /// Looks up parts by name in the applied template after the base class has applied it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var upButton = Template.FindName("PART_UpButton", this);
            if (upButton is RepeatButton)
            {
                (upButton as RepeatButton).Click += OnUpButton_Click;
            }

            var downButton = Template.FindName("PART_DownButton", this);
            if (downButton is RepeatButton)
            {
                (downButton as RepeatButton).Click += OnDownButton_Click;
            }
        }

        /// <summary>
        /// A RoutedCommand is executed with this control as its target, so it routes from here
        /// through the element tree. Any other ICommand is executed directly, and null is skipped.
        /// </summary>
        void OnUpButton_Click(object sender, RoutedEventArgs e)
        {
            if (UpCommand is RoutedCommand)
            {
                (UpCommand as RoutedCommand).Execute(this.CommandParameter, this);
            }
            else if (UpCommand != null)
            {
                // Does nothing if no command is bound.
                UpCommand.Execute(this.CommandParameter);
            }
        }

        /// <summary>
        /// Mirrors the up handler for DownCommand.
        /// </summary>
        void OnDownButton_Click(object sender, RoutedEventArgs e)
        {
            if (DownCommand is RoutedCommand)
            {
                (DownCommand as RoutedCommand).Execute(this.CommandParameter, this);
            }
            else if (DownCommand != null)
            {
                DownCommand.Execute(this.CommandParameter);
            }
        }
    }
}
