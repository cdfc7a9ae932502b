using System;

namespace RstUtils
{
    public static class SystemMemoryInfo
    {
        /// <summary>
        /// The total physical memory that this process can see (a container's memory limit, where one is set),
        /// whether it could be read, and the error code when not.
        /// </summary>
        public static (ulong totalMemorySize, bool isSizeValid, int errCode) GetTotalSize()
        {
            long total = GC.GetGCMemoryInfo().TotalAvailableMemoryBytes;
            // A total of zero or less counts as unreadable and gives (0, false, -1).
            return total > 0 ? ((ulong)total, true, 0) : (0UL, false, -1);
        }
    }
}
