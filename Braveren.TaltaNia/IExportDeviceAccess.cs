using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Interface for device access that is used by the object handling the device selection part of export.
    /// </summary>
    public interface IExportDeviceAccess : IDisposable
    {
        /// <summary>
        /// <see cref="IEnumerable&lt;IExportDeviceWriter&gt;"/> that allows to enumerate all available disc writer.
        /// </summary>
        IEnumerable<IExportDeviceWriter> DeviceWriters { get; }

        /// <summary>
        /// Triggered when the state of any device writer changed.
        /// </summary>
        event EventHandler StateChanged;

        /// <summary>
        /// Called to forward a StateChanged event call to <see cref="StateChanged"/>.
        /// </summary>
        void OnStateChanged();

        /// <summary>
        /// A call to this method enumerates all device writers belonging to this interface.
        /// </summary>
        void Enumerate();        
    }
}
