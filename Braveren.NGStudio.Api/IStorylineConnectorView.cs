using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// View that connects the range shown by the storyline (top) with the timeline (bottom).
    /// </summary>
    public interface IStorylineConnectorView
    {
        void SetConnectionPins(IViewRangeConnectionPin<MTime> storylinePin, IViewRangeConnectionPin<MTime> timelinePin);
    }
}
