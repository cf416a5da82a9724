/*
 * Lists search directions: up, down, closest or exact.
 */
namespace Braveren.TaltaNia
{
    public enum SearchDirection
    {
        Up,
        Down,
        Closest,
        Exact
    }
}
