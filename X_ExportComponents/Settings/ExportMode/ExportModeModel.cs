using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.ExportMode
{
    /// <summary>
    /// Model of the export mode panel.
    /// </summary>
    public class ExportModeModel : Model
    {
        public string Description
        {
            get { return "Export mode model"; }
        }
    }

    /// <summary>
    /// View of the export mode panel.
    /// </summary>
    public class ExportModeView : View
    {
        private readonly ContentControl _userControl = new ContentControl();

        public override string ViewName
        {
            get { return "ExportModeView"; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }
    }
}
