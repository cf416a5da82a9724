/*
 * A media clip snapshot split into sub clips by numeric ID and into scenes by start time, with
 * access to its master source.
 */
using System.Collections.Generic;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    public interface IMediaClipCollection : IObjectSnapshot
    {
        IBaseClip GetSubClip(uint SubId);
        SubClipInfo GetSubClipInfo(uint subId);
        List<uint> GetSubClipIds();
        ISource GetMasterSource();
        SceneInfo GetSceneInfo(MTime start);
        List<MTime> GetScenes();
    }
}
