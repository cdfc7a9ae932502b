using System;
using System.Threading.Tasks;
using RstInterfaces.Components;

namespace RstInterfaces.RAID
{
    /// <summary>
    /// The last step of the RAID volume creation: create it, then initialize it and set its cache.
    /// </summary>
    public interface IRAIDConfirmationModel
    {
        event EventHandler RefreshRaised;

        bool CanCreateVolume();
        Task<(bool, IVolumeModel)> InitializeParity();
        Task<(bool, IVolumeModel)> SetWriteBackCache();
        void SetCreatedVolume();
        Task<(bool, IVolumeModel)> CreateVolume();
    }
}
