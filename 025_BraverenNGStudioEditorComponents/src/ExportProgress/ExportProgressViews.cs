using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Export.ExportProgress
{
    /// <summary>
    /// The progress bar and status of the running export.
    /// </summary>
    public class ExportProgressPreviewView : View
    {
        private readonly ExportProgressControl _userControl = new ExportProgressControl();

        public override string ViewName
        {
            get { return "ExportProgressView"; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        public override void Initialize(MVCInfo info)
        {
            _userControl.DataContext = Model;
            base.Initialize(info);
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
