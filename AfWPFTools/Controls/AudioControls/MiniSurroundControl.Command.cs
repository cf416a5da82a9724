using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF.Controls.AudioControls
{
    public partial class MiniSurroundControl
    {
        #region SurroundDataModel Dependency Property
        /// <summary>
        /// The surround data the control stands for; it is handed to Command as its parameter.
        /// </summary>
        public static readonly DependencyProperty SurroundDataModelProperty =
            DependencyProperty.Register("SurroundDataModel", typeof(object), typeof(MiniSurroundControl), new FrameworkPropertyMetadata(null));

        public object SurroundDataModel
        {
            get { return GetValue(SurroundDataModelProperty); }
            set { SetValue(SurroundDataModelProperty, value); }
        }
        #endregion

        #region Command Dependency Property
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.Register("Command", typeof(System.Windows.Input.ICommand), typeof(MiniSurroundControl), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Run with SurroundDataModel when the control is clicked outside its thumb (a thumb drag
        /// handles its own mouse input).
        /// </summary>
        public System.Windows.Input.ICommand Command
        {
            get { return (System.Windows.Input.ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }
        #endregion

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (Command != null && Command.CanExecute(SurroundDataModel))
            {
                Command.Execute(SurroundDataModel);
                e.Handled = true;
            }
        }
    }
}
