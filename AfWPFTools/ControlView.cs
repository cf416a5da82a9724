using System.Windows;
using System.Windows.Data;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A view that shows its model in one control: the model is the control's DataContext.
    /// Shutdown clears the control's bindings and DataContext and lets the control go.
    /// </summary>
    public abstract class ControlView<T> : View where T : FrameworkElement
    {
        protected T _control;

        protected ControlView(T control)
        {
            _control = control;
        }

        public override FrameworkElement UIElement
        {
            get { return _control; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                _control.DataContext = value;
            }
        }

        public override void Shutdown()
        {
            if (_control != null)
            {
                BindingOperations.ClearAllBindings(_control);
                _control.DataContext = null;
                _control = null;
            }
            base.Shutdown();
        }
    }
}
