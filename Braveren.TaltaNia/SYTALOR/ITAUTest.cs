/*
 * Describes a test by its Name and its TAUTestGroup.
 */
namespace SYTALOR
{
    public interface ITAUTest
    {
        string Name { get; }
        TAUTestGroup Group { get; }
    }
}
