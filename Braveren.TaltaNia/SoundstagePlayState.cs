/*
 * Lists two play states; Stopped is zero and so is the default.
 */
namespace Braveren.TaltaNia
{
    public enum SoundstagePlayState
    {
        Stopped,
        Playing,
    }
}
