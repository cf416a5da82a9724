using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Scene detection result for a clip.
    /// </summary>
    public interface ISceneList : IObjectSnapshot
    {
        /// <summary>
        /// Queries the minimum and maximum linear timecodes represented by this provider.
        /// These are the in and out points of all clips grouped by this provider. 
        /// </summary>
        /// <param name="inTime">Returns the minimum linear timecode or unset time</param>
        /// <param name="outTime">Returns the maximum linear timecode or unset time</param>
        /// <returns>If the operation is supported by the provider true is returned. All specified out parameters have always a defined value set.</returns>
        bool GetLinearRange(out MTime inTime, out MTime outTime);

        // A list of the detected scene boundaries. The boundaries are in timeline coordinates where the first boundary can either be at timecode 0 or begin on the first timecode of the first scene. The timecodes are ascending.
        IList<SceneBoundary> Scenes { get; }

        // Hidden scenes enabled.
        bool HiddenScenesEnabled { get; }
    }
}
