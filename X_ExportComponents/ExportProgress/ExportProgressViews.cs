using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Export.ExportProgress
{
    /// <summary>
    /// The progress bar and status of the running export.
    /// </summary>
    public class ExportProgressPreviewView : DataContextView<ExportProgressControl>
    {
        public override string ViewName
        {
            get { return "ExportProgressView"; }
        }
    }

    /// <summary>
    /// The area that shows the picture being exported.
    /// </summary>
    public class ExportPreviewView : View
    {
        private readonly Border _userControl = new Border();

        public override string ViewName
        {
            get { return "ExportPreviewView"; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }
    }
}
