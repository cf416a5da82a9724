using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Model of the connector drawn between the storyline and the timeline.
    /// </summary>
    public interface IStorylineConnectorModel : IModel
    {
    }
}
