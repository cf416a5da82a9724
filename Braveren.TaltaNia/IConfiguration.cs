using System;
using System.Collections.Generic;
using Braveren.AppFramework; // IPublicInterface

namespace Braveren.TaltaNia
{
	#region Structure

  /// <summary>
  /// Values are explicit, so persisted settings keep their meaning.
  /// </summary>
  public enum PreviewResolutionOption
  {
    /// <summary>
    /// Preview Resolution option one
    /// </summary>
    PRO_Half = 0,
    /// <summary>
    /// Preview Resolution option two
    /// </summary>
    PRO_Full = 1,
    /// <summary>
    /// Preview Resolution option three
    /// </summary>
    PRO_HD = 2,
    /// <summary>
    /// Preview Resolution option four
    /// </summary>
    PRO_Native = 3
  }

  /// <summary>
  /// None is zero and is distinct from Off, so an unset option can be told apart from an explicit
  /// choice.
  /// </summary>
  public enum BackgroundRenderOption
  {
    None = 0,
    On = 1,
    Off = 2
  }
 
  public enum HardwareAccelerationOption
  {
    None = 0,
    On = 1,
    Off = 2
  }

	#endregion

  /// <summary>
  /// The Set methods return false when the option could not be applied, and the matching getter
  /// then keeps its previous value.
  /// </summary>
  public interface IConfiguration : IPublicInterface
  {
    string RootSettingsTag_ControlPanel { get; }
    string ProjectSettings_InspectorModel { get; }
    string ProjectSettings_Description { get; }
    Guid ProjectSettings_Id { get; }

    // typed list of video source info ( = corresponds to media formats)
    IList<VideoSourceInfo> VideoFormatPresets { get; set; }

    bool SetBackGroundRenderMode( BackgroundRenderOption option );

    bool SetHardwareAccelerationMode( HardwareAccelerationOption option );

    bool SetPreviewResolutionMode( PreviewResolutionOption option );

    HardwareAccelerationOption HardwareAccelerationMode { get; }

    PreviewResolutionOption PreviewResolutionMode { get; }

    /// <summary>
    /// Signed long, so callers should not assume the value is never negative.
    /// </summary>
    long AvailableMemory { get; }
  }

}
