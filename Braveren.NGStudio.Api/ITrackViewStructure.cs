/*
 * Tree of track view nodes: each node is itself a list of child nodes, links back to its parent
 * through ParentTrack, and reports property changes through OnChange and ChangeEvent.
 */
using System.Collections;
using System.Collections.Generic;
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
    public delegate void TrackViewStructureChangeEventHandler(ITrackViewStructure sender, string propertyName);

    public interface ITrackViewStructure : IList<ITrackViewStructure>
    {
        event TrackViewStructureChangeEventHandler ChangeEvent;
        ITrackViewStructure ParentTrack { get; set; }
        ValuePropertyBag PropertyBag { get; set; }
        uint TrackIndex { get;}
        bool IsActive { get; set; }
        bool IsNode { get; }
        void OnChange(ITrackViewStructure sender, string propertyName);
    }
}
