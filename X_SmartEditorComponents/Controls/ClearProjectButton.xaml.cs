namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
    /// <summary>
    /// The clear zone: a click clears the smart project (handled by the smart control).
    /// </summary>
    public partial class ClearProjectButton : TabSelectionControl
    {
        public ClearProjectButton()
        {
            InitializeComponent();
        }
    }
}
