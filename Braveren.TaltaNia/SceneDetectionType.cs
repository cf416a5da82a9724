/*
 * Lists scene detection modes, used by IVideoSceneDetector.SceneType.
 */
namespace Braveren.TaltaNia
{
    public enum SceneDetectionType
    {
        None,
        Content,
        DateAndTime,
        Interval
    }
}
