using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Export
{
    /// <summary>
    /// A view on one control, whose DataContext becomes the model when the view is initialized.
    /// </summary>
    public abstract class DataContextView<T> : View where T : FrameworkElement, new()
    {
        private readonly T _userControl = new T();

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
