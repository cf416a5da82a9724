using Braveren.AppFramework;
using System;
using System.Windows;

namespace Braveren.TaltaNia
{
    // Interface for Players to write to WPF Visuals
    public delegate void WPFSurfaceHandler(IntPtr Direct3DSurface);
}
