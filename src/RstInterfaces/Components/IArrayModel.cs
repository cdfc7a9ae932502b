/*
 * An array model is refreshed through Update, which takes an IRaidArray together with the disk and
 * volume models that belong to it, and it raises Updated. Each add operation pairs a synchronous
 * Can check with an async call that returns a bool. Disks and Volumes are also settable directly.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RST.Types;

namespace RstInterfaces.Components
{
    /// <summary>
    /// A RAID array: its disks and volumes, and what can be added to it.
    /// </summary>
    public interface IArrayModel : IDisposable
    {
        event EventHandler Updated;

        string Name { get; }
        uint Id { get; }
        ArrayStateEnum State { get; }
        ulong TotalSize { get; }
        ulong FreeSize { get; }
        WriteCachePolicyEnum IsWriteCacheEnabled { get; }
        ulong MinDiskSize { get; }
        /// <summary>
        /// Nullable, unlike the Disks and Volumes collections, so these counts may be absent.
        /// </summary>
        uint? NumberOfDisks { get; }
        uint? NumberOfVolumes { get; }
        uint ControllerId { get; }
        IEnumerable<IDiskModel> Disks { get; set; }
        IEnumerable<IVolumeModel> Volumes { get; set; }
        bool IsDisposed { get; }

        void Update(IRaidArray data, IEnumerable<IDiskModel> diskModels, IEnumerable<IVolumeModel> volumeModels);
        Task<bool> AddDiskToArray(IEnumerable<IDiskModel> disks);
        bool CanAddDiskToArray();
        Task<bool> AddVolumeToArray(RaidLevelEnum raidLevel, string volumeName);
        bool CanAddVolumeToArray();
    }
}
