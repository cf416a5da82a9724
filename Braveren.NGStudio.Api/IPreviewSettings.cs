using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Preview settings of the control panel.
    /// </summary>
    public interface IPreviewSettings : IPublicInterface
    {
        /// <summary>
        /// The monitor that the full screen preview goes to.
        /// </summary>
        ShowVideoPreviewMode GetVideoPreviewMode();
    }
}
