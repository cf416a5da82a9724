/*
 * Lists change kinds for one list element, including the combined MovedModified.
 */
namespace Braveren.TaltaNia
{
    public enum ListElementChangeType
    {
        None,
        Added,
        Removed,
        Moved,
        Modified,
        MovedModified
    }
}
