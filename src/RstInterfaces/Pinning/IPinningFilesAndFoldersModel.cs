/*
 * Works with IPinnedItem sequences, unlike IPinningActions, which takes path strings; the Try
 * methods return bools, and HasError and ErrorMessage hold the error state.
 */
using System.Collections.Generic;

namespace RstInterfaces.Pinning
{
    public interface IPinningFilesAndFoldersModel
    {
        string ErrorMessage { get; }
        bool HasError { get; }

        bool TryPinItems(IEnumerable<IPinnedItem> items);
        bool TryUnpin(IEnumerable<IPinnedItem> items);
        bool TryGetPinnedFilesAndFolders(out IEnumerable<IPinnedItem> pinnedItems);
    }
}
