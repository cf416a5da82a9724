using System.Windows;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    public partial class Screen
    {
        /// <summary>
        /// A point given relative to the visual, on the screen in device-independent units, as
        /// window positions (Left, Top) take it. A visual not shown on a screen gives the point
        /// unchanged.
        /// </summary>
        public static Point PointToNormalizedScreen(Visual visual, Point point)
        {
            PresentationSource source = visual == null ? null : PresentationSource.FromVisual(visual);
            if (source == null || source.CompositionTarget == null)
                return point;
            return source.CompositionTarget.TransformFromDevice.Transform(visual.PointToScreen(point));
        }
    }
}
