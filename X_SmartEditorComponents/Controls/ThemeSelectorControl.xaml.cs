/*
 * Lets the user pick a theme from the model's list, writes the chosen index back to the model, and
 * hosts a demo preview of the theme. Opening sets the transformer to the movie or slideshow target
 * according to the model's mode and refills the list. It hooks selection changes only after
 * setting the current index, so that loading the index does not write back to the model. Closing
 * removes the hook and passes the call on to the preview.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
    /// <summary>
    /// Interaction logic for ThemeSelectorControl.xaml
    /// </summary>
    public partial class ThemeSelectorControl : TabSelectionControl, IToolObserver
    {
        #region Smart Model

        private SmartModel SmartModel
        {
            get
            {
                if (DataContext != null)
                    return DataContext as SmartModel;
                return null;
            }
        }

        #endregion

        #region Constructor

        public ThemeSelectorControl()
        {
            InitializeComponent();
        }

        #endregion

        #region UI EventHandlers

        private void ThemeListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When nothing is selected, SelectedIndex is -1, and that value is written as it
            // stands.
            SmartModel.ThemeCurrentIndex = themeListBox.SelectedIndex;
        }

        #endregion 

        #region IToolObserver Members

        public void Opening()
        {
            // Any mode other than SmartMovie gets the slideshow target.
            if (SmartModel.Mode == BarTool.Mode.SmartMovie)
            {
                SmartModel.TransformerService.TargetType = Braveren.TaltaNia.SmartGeneratorDefines.MovieTarget;
            }
            else
            {
                SmartModel.TransformerService.TargetType = Braveren.TaltaNia.SmartGeneratorDefines.SlideshowTarget;
            }

            // Clearing first stops repeated Opening calls from duplicating the entries.
            themeListBox.Items.Clear();
            for(int i = 0; i < SmartModel.ThemeItems.Count; ++i)
            {
                themeListBox.Items.Add(SmartModel.ThemeItems[i]);
            }

            themeListBox.SelectedIndex = SmartModel.ThemeCurrentIndex;
			themeListBox.SelectionChanged += ThemeListBox_SelectionChanged;

            // The preview opens after the index is set, so its first image load uses the current
            // theme.
            demoPreview.Opening();

            // Force focus here, because tabcontrol cannot shift focus well
            themeListBox.Focus();
        }

        public void Closing()
        {
            themeListBox.SelectionChanged -= ThemeListBox_SelectionChanged;
            demoPreview.Closing();
        }

        #endregion

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Force focus here, because tabcontrol cannot shift focus well.
            themeListBox.Focus(); 
        }
    }
}
