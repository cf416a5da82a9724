/*
 * Code-behind for the toolbar user control. It sets the given model as the data context before
 * InitializeComponent, so bindings declared in the markup find the model from the start.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media.Animation;
using Braveren.NGStudio.EditorComponents.MovieEditorComponents;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// Interaction logic for DVDToolbarViewControl.xaml
    /// </summary> 
    public partial class DVDToolbarViewControl : UserControl
    {
        public DVDToolbarViewControl(IModel model)
        {
            DataContext = model; // The view model data context
            InitializeComponent();

        }
    }
}
