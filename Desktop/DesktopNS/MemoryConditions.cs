using System;
using Braveren.AppFramework;

namespace DesktopNS
{
    public static class MemoryConditions
    {

        // systems will pass that can have a lot memory and still fail because of block limitation in C#
        public static long MaxManagedTotalMemMB = 400;

        public static uint MinAvarageFreeKB = 250;

        // This is the proper measurement to tell whether the system is in a usable state
        public static uint MinBiggestBlockFreeMB = 20;

        public static uint MinTotalFreeMB = 200;


        /// <summary>
        /// Returns false, with all outputs 0, when no IStatistics service is available. Otherwise
        /// all four limits must hold for the check to pass.
        /// </summary>
        public static bool IsMemoryOK(out uint total, out uint largest, out uint average, out long managedused)
        {
            total = 0;
            largest = 0;
            average = 0;
            managedused = 0;

            var statistics = PublicInterface.Get<IStatistics>();
            if (statistics != null)
            {
                var memoryInfo = statistics.GetMemoryInfo();

                // Average free block in KB, using integer division. For example, 400 MB free in
                // 100 blocks gives 4096 KB.
                average = (uint)(memoryInfo.virtTotalFree / memoryInfo.virtFreeBlocks / 1024);
                largest = (uint)(memoryInfo.virtLargestBlock / 1024 / 1024);
                // When the largest block is over 100 MB, the average is doubled. A 200 KB average
                // then counts as 400 KB and passes the 250 KB limit.
                if (largest > 100)
                {
                    average = average * 2;
                }
                total = (uint)(memoryInfo.virtTotalFree / 1024 / 1024);
            }
            else
            {
                // can't do a real test
                return false;
            }

            // Passing false does not force a collection, so this figure can include garbage not
            // yet collected.
            managedused = GC.GetTotalMemory(false)/ (1024*1024);


            bool ok =
                ((managedused < MaxManagedTotalMemMB)
                     && (average > MinAvarageFreeKB)
                     && (largest > MinBiggestBlockFreeMB)
                     && (total > MinTotalFreeMB));

            return ok;

        }

    }
}
