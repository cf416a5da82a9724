namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
    /// <summary>
    /// The theme settings zone: the theme list and the current theme's settings.
    /// </summary>
    public partial class SettingsControl : TabSelectionControl, IToolObserver
    {
        public SettingsControl()
        {
            InitializeComponent();
        }

        public void Opening()
        {
            themeSelector.Opening();
        }

        public void Closing()
        {
            themeSelector.Closing();
        }
    }
}
