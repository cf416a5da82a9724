/*
 * Track view structure for one storyline track that keeps the track index given at construction
 * and sets IsActive from the constructor argument.
 */
using System;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Represents the structures view in one storyline track
    /// </summary>
    public class StorylineViewStructure : TrackViewStructure
    {
        UInt32 _trackIndex;
		public StorylineViewStructure( UInt32 trackIndex, bool isActive ) : base( false )
        {
            _trackIndex = trackIndex;
            IsActive = isActive;
        }

        public override UInt32 TrackIndex
        {
            get
            {
                return _trackIndex;
            }
        }
    }
}
