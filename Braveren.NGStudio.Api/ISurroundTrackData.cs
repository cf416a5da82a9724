using System;
using System.ComponentModel;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Surround panner data of one timeline track.
    /// </summary>
    public interface ISurroundTrackData : INotifyPropertyChanged
    {
        UInt32 TrackIndex { get; }
    }
}
