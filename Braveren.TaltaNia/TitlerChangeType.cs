/*
 * Lists change sources: interactive, object model, or both together.
 */
namespace Braveren.TaltaNia
{
    public enum TitlerChangeType
    {
        Interactive,
        ObjectModel,
        InteractiveAndObjectModel,
    }
}
