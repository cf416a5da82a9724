/*
 * Lists magnetic point kinds: Default, Markers or ClipMarkers.
 */
using System.Xml.XPath;

namespace Braveren.TaltaNia
{
    public enum MagneticPointType
    {
        Default,
        Markers,
        ClipMarkers
    }
}
