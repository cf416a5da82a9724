using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// Interaction logic for EditorBottomBarControl.xaml
    /// </summary>
    public partial class EditorBottomBarControl : UserControl
    {
        /// <summary>
        /// Layout only. The navigator column (*) takes whatever width the plugin panels leave.
        /// </summary>
        public EditorBottomBarControl()
        {
            InitializeComponent();
            Grid.SetColumn(NavigatorButton, 2);
            NavigatorPanel.Children.Add(NavigatorButton);
        }

        /// <summary>
        /// The button that opens and closes the navigator, in the third column.
        /// </summary>
        public NavigatorButtonControl NavigatorButton { get; } = new NavigatorButtonControl();

        /// <summary>
        /// A state button whose State tells whether the navigator is hidden, collapsed or expanded.
        /// </summary>
        public class NavigatorButtonControl : StateButton
        {
            public enum NavigatorButtonState
            {
                Hidden,
                Collapsed,
                Expanded
            }

            public new NavigatorButtonState State
            {
                get { return (NavigatorButtonState)base.State; }
                set { base.State = (int)value; }
            }
        }
    }
}
