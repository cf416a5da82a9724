using System;
using System.Collections.Generic; // List<>

namespace Braveren.TaltaNia
{
  #region Configuration Service

  #region CustomOptions

  /// <summary>
  /// Settings for Render target
  /// </summary>
  /// <remarks>
  /// This defines the initial state and visibilty
  /// of a group in the render settings control panel page.
  /// All settings are optional, if not defined default values will be used
  /// </remarks>
  public enum GroupInitialState
  {
    /// <summary>
    /// whether the group is expanded or collapsed in the control panel (default is expanded)
    /// </summary>
    Expanded = 0,
    /// <summary>
    /// whether the group is expanded or collapsed in the control panel (default is expanded)
    /// </summary>
    Collapsed = 1
  }

  #endregion

  #region DiskSpaceEstimation

  /// <summary>
  /// Type of disk space estimation.
  /// </summary>
  public enum DiscSpaceEstimationType
  {
    /// <summary>
    /// Just export some files, like MPEG4 or WMV.
    /// </summary>
    ExportFiles = 0,
    /// <summary>
    /// Generate files that are no yet the final ones.
    /// E.g. generating MPEG2 files that will be part of a DVD.
    /// </summary>
    RenderFiles = 1,
    /// <summary>
    /// Finally create the target media. E.g. creating a DVD.
    /// </summary>
    TargetMedia = 2,
    /// <summary>
    /// The exported file's audio and video data, and its container's own data.
    /// </summary>
    discSpaceType_EssenceData = 3,
    discSpaceType_ContainerData = 4
  }

  /// <summary>
  /// Disk space estimation
  /// </summary>
  public interface IDiskSpaceEstimation
  {
    /// <summary>
    /// Sizes are unsigned 64-bit, so values above 4 GB fit; a difference between two of them must
    /// not be taken when the result could be negative.
    /// </summary>
    ulong        SpaceNeeded { get; }
    ulong        SpaceUsedTemporal { get; }
    ulong        SpaceUsedFinal { get; }
    ulong        MediaSize { get; }
    /// <summary>
    /// Play times are unsigned 32-bit; the time unit is not fixed by this contract.
    /// </summary>
    uint         MediaSizePlayTime { get; }
    uint         UsedPlayTime { get; }
    uint         Quality { get; }
    /// <summary>
    /// Lets callers abort before a long render when the target cannot hold the output.
    /// </summary>
    bool         IsEnoughSpace { get; }
  }

  #endregion

  #endregion
}
