using System;
using System.Threading.Tasks;

namespace RstInterfaces.ActivityManagement
{
    /// <summary>
    /// Reads the storage system again and tells when the models have been refreshed.
    /// </summary>
    public interface IRefreshAction
    {
        event EventHandler DataRefreshed;

        /// <summary>
        /// False when the refresh failed and the error has already been shown.
        /// </summary>
        Task<bool> TryRefreshData();
    }
}
