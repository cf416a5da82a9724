using System;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    using ICommand = System.Windows.Input.ICommand;

    /// <summary>
    /// Wraps the "custom parameter" that a trigger hands to its command.
    /// </summary>
    public class CommandParameter<TCustomParameter>
    {
        public TCustomParameter CustomParameter { get; private set; }

        public CommandParameter(TCustomParameter customParameter)
        {
            CustomParameter = customParameter;
        }

        /// <summary>
        /// Works only when the runtime object is a CommandParameter&lt;object&gt;, the type the
        /// triggers create.
        /// </summary>
        public static CommandParameter<TCustomParameter> Cast(object parameter)
        {
            var cast = parameter as CommandParameter<object>;

            if (cast == null)
            {
                throw new InvalidCastException(string.Format("Failed to case {0} to {1}", parameter.GetType(), typeof(CommandParameter<object>)));
            }

            return new CommandParameter<TCustomParameter>((TCustomParameter)cast.CustomParameter);
        }
    }

    /// <summary>
    /// Base of the triggers that CommandSource.Trigger attaches to an element: a derived trigger
    /// hooks the element in InitializeCore and calls ExecuteCommand when it fires.
    /// </summary>
    public abstract class CommandTrigger : Freezable, ICommandTrigger
    {
        public static readonly DependencyProperty CommandProperty =
                DependencyProperty.Register("Command", typeof(ICommand), typeof(CommandTrigger));

        public static readonly DependencyProperty CustomParameterProperty =
                DependencyProperty.Register("CustomParameter", typeof(object), typeof(CommandTrigger));

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public object CustomParameter
        {
            get { return GetValue(CustomParameterProperty); }
            set { SetValue(CustomParameterProperty, value); }
        }

        void ICommandTrigger.Initialize(FrameworkElement source)
        {
            InitializeCore(source);
        }

        protected abstract void InitializeCore(FrameworkElement source);

        /// <summary>
        /// Runs the command when there is one and it can execute with the parameter.
        /// </summary>
        protected void ExecuteCommand(object parameter)
        {
            ICommand command = Command;
            if (command != null && command.CanExecute(parameter))
            {
                command.Execute(parameter);
            }
        }
    }
}
