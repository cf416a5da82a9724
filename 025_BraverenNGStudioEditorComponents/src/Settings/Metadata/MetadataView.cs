using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.Metadata
{
    /// <summary>
    /// View of the export's metadata.
    /// </summary>
    public class MetadataView : View
    {
        private readonly MetadataControl _userControl = new MetadataControl();

        public override string ViewName
        {
            get { return "MetadataView"; }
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
}
