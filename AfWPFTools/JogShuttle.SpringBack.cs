using System.Windows;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    public partial class JogShuttle
    {
        public static readonly DependencyProperty SpringMouseUpProperty = DependencyProperty.Register("SpringMouseUp", typeof(bool), typeof(JogShuttle), new UIPropertyMetadata(false));

        /// <summary>
        /// Whether the thumb springs back to the middle (speed zero) when the mouse lets it go.
        /// </summary>
        public bool SpringMouseUp
        {
            get { return (bool)GetValue(SpringMouseUpProperty); }
            set { SetValue(SpringMouseUpProperty, value); }
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            if (SpringMouseUp)
                Value = 0;
        }
    }
}
