/*
 * Routed event arguments carrying a track's new width; the routed event itself is passed to the
 * base class.
 */
using System.Windows;
using AF = Braveren.AppFramework;
using AM = Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    public class TrackWidthChangedEventArgs : RoutedEventArgs
    {
        public TrackWidthChangedEventArgs(RoutedEvent e, double width) : base(e)
        {
            _newWidth = width;
        }

        public double NewWidth { get { return _newWidth; } }

        private double _newWidth;
    }
}
