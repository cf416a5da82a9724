/*
 * Bit flags choosing which parts of a browser layout appear; values combine with OR.
 */
using System;

namespace Braveren.NGStudio.Api
{
    [Flags]
    public enum BrowserLayoutParts
    {
        None = 0,
        FilterPanel = 0x01,
        SearchBox = 0x02,
        Menus = 0x04,
        ZoomSlider = 0x08,
        StatusText = 0x10,
        PropertyPanel = 0x20,
        /// <summary>
        /// All is 0xff, eight bits, covering the six named parts plus 0x40 and 0x80, which have no
        /// name.
        /// </summary>
        All = 0xff
    }
}
