using Braveren.AppFramework;


namespace Braveren.TaltaNia
{
    // <summary>
    // Definition of the interface, which allows access to objects geometry.
    // </summary>
    public interface IObjectGeometry
    {
        /// <summary>
        /// With RightBottom, spans the rectangle.
        /// </summary>
        double LeftTopX { get; }

        /// <summary>
        /// Top coordinate.
        /// </summary>
        double LeftTopY { get; }

        /// <summary>
        /// Right coordinate.
        /// </summary>
        double RightBottomX { get; }

        /// <summary>
        /// Bottom coordinate.
        /// </summary>
        double RightBottomY { get; }
    }
}
