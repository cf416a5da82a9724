/*
 * State a clip control is bound to: the clip index, object id, track and its structure, sequence
 * model, view id, in-use flag and the parent's visible time window. Refresh takes the change
 * infos, a view change state and a force flag.
 */
using System.Collections.Generic;
using System.Windows;

using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public interface IBasicControlInfo 
  {


    uint ClipIndex { get; set; }
    ID ObjectId { get; set; }
    Braveren.NGStudio.Api.ITrackViewStructure TrackStructure { get; set; }
    ITrack Track { get; set; }
    bool IsUsed { get; set; }
    string GenericViewID { get; set; }
    SequenceModel SequenceModel { get; set; }

    double ParentVisibleStartTime { get; set; }
    double ParentVisibleTimespan { get; set; }


    void Refresh(System.Collections.Generic.IList<ObjectChangedInfo> changeInfos, Api.ViewChangeStates viewChangeState, bool bForceRefresh);

  }
}
