/*
 * Enumerations shared by sequence commands: transition kinds and volume keyframe actions.
 */
namespace Braveren.TaltaNia.Commands.Sequence
{
  public enum TransitionType
  {
    None, FadeIn, FadeOut,
  }

  /// <summary>
  /// Values are set through the Action property of the volume keyframe command.
  /// </summary>
  public enum SequenceVolumeKeyframeAction
  {
    AddKey,
    DeleteAllKeys,
    DeleteKey,
    Level,
    Slip,
    Slide,
    Set,
    Move,
    LevelAll,
    SlipAll,
    Ramp
  }
}
