using System.Windows;
using System.Windows.Automation;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class StretchElement : FrameworkElement
    {
        /// <summary>
        /// Reports all the space offered as its desired size, so it fills its container.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
        {
            return availableSize;
        }
    }
}
