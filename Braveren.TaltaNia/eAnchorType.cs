/*
 * Lists anchor kinds: Chapter, Return or Mark.
 */
namespace Braveren.TaltaNia
{
    public enum eAnchorType
    {
        Chapter,
        Return,
        Mark,
    }
}
