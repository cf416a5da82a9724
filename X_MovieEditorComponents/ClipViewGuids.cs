/*
 * Named view id strings; NAVIGATORVIEW equals the literal that the navigator clip factory compares
 * against.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  public static class ClipViewGuids
  {
    public const string TIMELINEVIEW = "TimelineView";
    public const string TIMELINESIMULATIONVIEW = "TimelineSimulationView";
    public const string STORYLINEVIEW = "StorylineView";
    public const string NAVIGATORVIEW = "NavigatorView";
  }
}
