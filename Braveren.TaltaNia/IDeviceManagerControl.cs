using System;
using Braveren.AppFramework;


namespace Braveren.TaltaNia
{
    /// <summary>
    /// This interface is used by the device manager, uesd to notify about device and media
    /// changes.
    /// </summary>
    public interface IDeviceManagerControl : IDisposable
    {
        /// <summary>
        /// The bool results report success; what false means is left to the implementation.
        /// </summary>
        bool Rescan();

        /// <summary>
        /// eReason tells whether the device was mounted, removed, changed or destroyed.
        /// </summary>
        bool NotifyDeviceChanged(NotifyReason eReason, string DevicePath);
        
        bool NotifyMediaChanged(NotifyReason eReason, string szDevicePath);
    }
}
