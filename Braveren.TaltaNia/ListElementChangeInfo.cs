/*
 * Describes one element's change in a list by id, old and new index and change type. It nests
 * changes to child lists and carries pairs of old and new ids.
 */
namespace Braveren.TaltaNia
{
    public struct ListElementChangeInfo
    {
        public uint ElementId;

        public uint OldIndex;

        public uint NewIndex;

        public ListElementChangeType ChangeType;

        public ListElementChangeInfo[] ChildListChanges;

        public UInt32Vector[] ElementIdSubstitutions;
    }
}
