// Stand-in for the native media engine, which is outside this code: its configuration, of which
// the desktop's project settings page reads only the identity of the project settings.
using System;
using System.Collections.Generic;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class Configuration : IConfiguration
    {
        private static readonly Guid _projectSettingsId = new Guid("5d0b7a64-2f1e-4c8e-9a37-0c6f4e1b8d21");

        public string Description
        {
            get { return "Configuration"; }
        }

        public Guid ProjectSettings_Id
        {
            get { return _projectSettingsId; }
        }

        public string RootSettingsTag_ControlPanel { get { throw new NotSupportedException(); } }
        public string ProjectSettings_InspectorModel { get { throw new NotSupportedException(); } }
        public string ProjectSettings_Description { get { throw new NotSupportedException(); } }
        public IList<VideoSourceInfo> VideoFormatPresets { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
        public bool SetBackGroundRenderMode(BackgroundRenderOption option) { throw new NotSupportedException(); }
        public bool SetHardwareAccelerationMode(HardwareAccelerationOption option) { throw new NotSupportedException(); }
        public bool SetPreviewResolutionMode(PreviewResolutionOption option) { throw new NotSupportedException(); }
        public HardwareAccelerationOption HardwareAccelerationMode { get { throw new NotSupportedException(); } }
        public PreviewResolutionOption PreviewResolutionMode { get { throw new NotSupportedException(); } }
        public long AvailableMemory { get { throw new NotSupportedException(); } }
    }
}
