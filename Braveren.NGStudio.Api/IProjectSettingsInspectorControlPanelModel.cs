using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Project defaults of the control panel: video format preset, first-clip detection, default
    /// durations (in seconds) and the trim mode. Published by the desktop's project settings page.
    /// </summary>
    public interface IProjectSettingsInspectorControlPanelModel : IPublicInterface, IApplyCancel, INotifyPropertyChanged
    {
        bool IsUseFirstClipSettings { get; }
        int SelectedPresetNumber { get; }
        VideoFormat DefaultVideoFormat { get; }
        /// <summary>
        /// Setting it selects the matching preset; it is stored by ApplyChanges.
        /// </summary>
        bool IsHighDefinition { get; set; }
        double DefaultTitleDuration { get; }
        double DefaultStillsDuration { get; }
        double DefaultTransitionsDuration { get; }
        bool IsDynamicTrimMode { get; }
    }
}
