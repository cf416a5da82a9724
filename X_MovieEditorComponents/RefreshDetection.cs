using System.Collections.Generic;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Tells from the change list of a document change whether an object a view shows was
    /// touched, so that a view refreshes only when its own objects changed. No change list means
    /// that everything may have changed.
    /// </summary>
    public static class RefreshDetection
    {
        public static bool IsSequenceInChangedInfos(ISequence sequence, IList<ObjectChangedInfo> changeInfos)
        {
            if (sequence == null)
                return false;
            return changeInfos == null || Contains(changeInfos, sequence.ObjectId);
        }

        /// <summary>
        /// True when the track, or with includeClips one of its clips, is in the change list.
        /// </summary>
        public static bool IsTrackInChangedInfos(ISequence sequence, IList<ObjectChangedInfo> changeInfos, uint trackIndex, bool includeClips)
        {
            if (sequence == null || trackIndex >= sequence.GetTrackCount())
                return false;
            if (changeInfos == null)
                return true;
            if (Contains(changeInfos, sequence.GetTrackId(trackIndex)))
                return true;
            if (includeClips)
            {
                ITrack track = sequence.GetTrack(trackIndex);
                for (uint c = 0; track != null && c < track.GetClipCount(); c++)
                {
                    if (Contains(changeInfos, track.GetClipId(c)))
                        return true;
                }
            }
            return false;
        }

        public static bool IsTrackInChangedInfos(ISequence sequence, IList<ObjectChangedInfo> changeInfos, uint trackIndex)
        {
            return IsTrackInChangedInfos(sequence, changeInfos, trackIndex, true);
        }

        public static bool IsTrackInChangedInfos(ISequence sequence, IList<ObjectChangedInfo> changeInfos, ITrackViewStructure trackStructure, bool includeClips)
        {
            return trackStructure != null && IsTrackInChangedInfos(sequence, changeInfos, trackStructure.TrackIndex, includeClips);
        }

        /// <summary>
        /// True when the clip object itself was modified.
        /// </summary>
        public static bool IsClipModified(IList<ObjectChangedInfo> changeInfos, ID clipObjectId)
        {
            if (clipObjectId == null)
                return false;
            if (changeInfos == null)
                return true;
            foreach (ObjectChangedInfo info in changeInfos)
            {
                if (info.ObjectId == clipObjectId && info.ChangeType == ObjectChangeType.Modified)
                    return true;
            }
            return false;
        }

        private static bool Contains(IList<ObjectChangedInfo> changeInfos, ID id)
        {
            if (id == null)
                return false;
            foreach (ObjectChangedInfo info in changeInfos)
            {
                if (info.ObjectId == id)
                    return true;
            }
            return false;
        }
    }
}
