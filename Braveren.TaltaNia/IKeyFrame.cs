using System.Collections.Generic;


namespace Braveren.TaltaNia
{
    #region public interface

    /// <summary>
    /// Definition of the base interface for key frames. Each operator can specify its own
    /// types of key frames. Predefined key frame types exist for specifying discrete properties
    /// like menus, rendermodes, etc.
    /// </summary>
    public interface IKeyFrame
    {
        /// <summary>
        /// Get the position of the key frame.
        /// </summary>
        MTime Position { get; }

        /// <summary>
        /// Get the name of the key frame.
        /// </summary>
        string Property { get; }
    }

    /// <summary>
    /// Definition of the key frame list interface
    /// </summary>
    public interface IKeyFrameList : IList<IKeyFrame> 
    { 
        /// <summary>
        /// Obtain the index of the first key frame at or after the specified time.
        /// </summary>
        uint FindIndex(MTime time);
    }

    #endregion // public interface
}
