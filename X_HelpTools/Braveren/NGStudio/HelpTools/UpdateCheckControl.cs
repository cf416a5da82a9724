/*
 * User control that exposes the chosen update-check mode as the Result dependency property. Its
 * own XAML bindings use the control itself as their data context.
 */
namespace Braveren.NGStudio.HelpTools
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for UpdateCheck.xaml
    /// </summary>
    public partial class UpdateCheckControl : UserControl
    {
        public static readonly DependencyProperty ResultProperty = DependencyProperty.Register("Result",
            typeof(AutoUpdateCheckType), typeof(UpdateCheckControl), new UIPropertyMetadata(AutoUpdateCheckType.Auto));

        public UpdateCheckControl()
        {
            InitializeComponent();
            // Setting the DataContext to the control itself lets the control's XAML bind directly
            // to Result.
            this.DataContext = this;
            // Sets Auto as a local value, which matches the metadata default.
            this.Result = AutoUpdateCheckType.Auto;
        }

        public AutoUpdateCheckType Result
        {
            get { return (AutoUpdateCheckType)GetValue(ResultProperty); }
            set { SetValue(ResultProperty, value); }
        }
    }
}
