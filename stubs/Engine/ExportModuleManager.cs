// Stand-in for the native media engine, which is outside this code: its export module manager,
// which gives the export its disc writers and takes the system's drive notifications. The
// engine's disc writers are not in this code: the stand-in's device access finds none; the drive
// notifications are taken, with no writer to update.
using System;
using System.Collections.Generic;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class ExportModuleManager : IExportModuleManager
    {
        public event EventHandler<FeatureActivationEventArgs> FeatureActivation { add { } remove { } }

        public string Description
        {
            get { return "ExportModuleManager"; }
        }

        public IExportDeviceAccess GetDeviceAccess()
        {
            return new ExportDeviceAccess();
        }

        public IDeviceManagerControl GetManagerControl()
        {
            return new DeviceManagerControl();
        }

        public IOperatorTypeDescription GetOperatorTypeDescription(OperatorId ID) { throw new NotSupportedException(); }
        public IOperatorEditorDescription GetEditorDescription(OperatorId ID) { throw new NotSupportedException(); }
        public IOperatorProperty GetOperatorProperties(OperatorId ID) { throw new NotSupportedException(); }

        /// <summary>
        /// The disc writers the engine finds: none.
        /// </summary>
        private class ExportDeviceAccess : IExportDeviceAccess
        {
            private readonly List<IExportDeviceWriter> _writers = new List<IExportDeviceWriter>();

            public event EventHandler StateChanged;

            public IEnumerable<IExportDeviceWriter> DeviceWriters
            {
                get { return _writers; }
            }

            public void OnStateChanged()
            {
                if (StateChanged != null)
                    StateChanged(this, EventArgs.Empty);
            }

            public void Enumerate()
            {
                _writers.Clear();
            }

            public void Dispose()
            {
            }
        }

        /// <summary>
        /// Takes the drives' arrivals and removals and their media's; it has no writer to update.
        /// </summary>
        private class DeviceManagerControl : IDeviceManagerControl
        {
            public bool Rescan()
            {
                return true;
            }

            public bool NotifyDeviceChanged(NotifyReason eReason, string DevicePath)
            {
                return true;
            }

            public bool NotifyMediaChanged(NotifyReason eReason, string szDevicePath)
            {
                return true;
            }

            public void Dispose()
            {
            }
        }
    }
}
