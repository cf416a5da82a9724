namespace Braveren.TaltaNia
{
    /// <summary>
    /// The handle of a title object that the mouse is on, or the position to align objects to.
    /// </summary>
    public enum HandleTypes
    {
        HandleTypeNone,
        HandleTypeToBeDetected,
        HandleTypeMove,
        HandleTypeRotate,
        HandleTypeResizeTopLeft,
        HandleTypeResizeTopRight,
        HandleTypeResizebottomLeft,
        HandleTypeResizeBottomRight,
        HandleTypeHorzResizeMiddleTop,
        HandleTypeHorzResizeMiddleBottom,
        HandleTypeVertResizeMiddleLeft,
        HandleTypeVertResizeMiddleRight,
        HandleTypeVertResizeElement
    }
}
