/*
 * Code-behind of a ContentControl whose look comes entirely from its XAML; the constructor only
 * loads that markup.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class StorylineConnectorViewControl : ContentControl
    {
        public StorylineConnectorViewControl()
        {
            InitializeComponent();
        }
    }
}
