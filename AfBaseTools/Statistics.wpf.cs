namespace Braveren.AppFramework
{
    /// <summary>
    /// The state of the process's virtual address space, in bytes, as IStatistics.GetMemoryInfo
    /// reports it.
    /// </summary>
    public struct MemoryInfo
    {
        public ulong virtTotalFree;
        public ulong virtFreeBlocks;
        public ulong virtLargestBlock;
    }
}
