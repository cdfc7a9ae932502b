/*
 * Declares the pinning operations. Applications are pinned and unpinned one IPinnedItem at a time,
 * while files and folders are passed as batches of path strings. Both kinds can be listed as
 * IPinnedItem sequences.
 */
using System.Collections.Generic;
using RstInterfaces.Pinning;

namespace RstInterfaces.ActivityManagement
{
    /// <summary>
    /// Pins files, folders and applications in the Optane cache.
    /// </summary>
    public interface IPinningActions
    {
        void CheckPinningStatus();

        IEnumerable<IPinnedItem> GetPinnedApplications();

        void PinApplication(IPinnedItem application);

        void UnpinApplication(IPinnedItem application);

        IEnumerable<IPinnedItem> GetPinnedFilesAndDirs();

        void PinFilesOrDirs(IEnumerable<string> paths);

        void UnpinFilesOrDirs(IEnumerable<string> paths);
    }
}
