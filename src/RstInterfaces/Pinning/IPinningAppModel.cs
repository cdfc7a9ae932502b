/*
 * Lists, pins and unpins applications through bool-returning Try methods; HasError and
 * ErrorMessage expose the error state.
 */
using System.Collections.Generic;

namespace RstInterfaces.Pinning
{
    public interface IPinningAppModel
    {
        bool HasError { get; }
        string ErrorMessage { get; }

        bool TryGetPinnedApplication(out IEnumerable<IPinnedItem> pinnedApps);
        bool TryPinApplication(IPinnedItem appInfo);
        bool TryUnpinApplication(IPinnedItem appInfo);
    }
}
