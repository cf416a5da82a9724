/*
 * Pairs an old and a new element id, as used in ListElementChangeInfo.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    public struct UInt32Vector
    {
        public uint OldElementId;

        public uint NewElementId;
    }
}
