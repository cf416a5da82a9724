using System.Windows;
using System.Windows.Automation;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class StretchElement : FrameworkElement
    {
        /// <summary>
        /// Reports all the finite space offered as its desired size, so it fills its container.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            return new Size(double.IsInfinity(availableSize.Width) ? 0 : availableSize.Width,
                            double.IsInfinity(availableSize.Height) ? 0 : availableSize.Height);
        }
    }
}
