using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Export.BurnImage
{
    /// <summary>
    /// The burn dialog's content.
    /// </summary>
    public class BurnImageView : View
    {
        private readonly BurnImageControl _userControl = new BurnImageControl();

        public override string ViewName
        {
            get { return "BurnImageView"; }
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
