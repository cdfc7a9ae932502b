/*
 * A volume model is refreshed through Update from an IVolume and raises Updated. Most operations
 * come as a synchronous Can check paired with an async call that returns a bool. Progress is
 * tracked by StartPolling and StopPolling together with IsPollingRunning and OperationProgress.
 * IsExpandable, HasPartition and IsRaidLevelSupported are settable from outside.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RST.Types;

namespace RstInterfaces.Components
{
    /// <summary>
    /// A RAID volume, with the actions that can be taken on it.
    /// </summary>
    public interface IVolumeModel : IDisposable
    {
        event EventHandler Updated;

        string Name { get; }
        ulong TotalSize { get; }
        uint Id { get; }
        uint ArrayId { get; }
        VolumeStateEnum State { get; }
        RaidLevelEnum RaidLevel { get; }
        bool IsSystemVolume { get; }
        bool? WindowsFlushingEnabled { get; }
        uint? PhysicalSectorSize { get; }
        uint? LogicalSectorSize { get; }
        uint? BadBlocks { get; }
        VolumeCachePolicyEnum CachePolicy { get; }
        StripSizeEnum StripSize { get; }
        bool IsInitialized { get; }
        bool IsOemReservedVolume { get; }
        bool IsExpandable { get; set; }
        bool HasPartition { get; set; }
        bool IsRaidLevelSupported { get; set; }
        /// <summary>
        /// These show whether polling is running, whether an action is pending, and the last
        /// progress value.
        /// </summary>
        bool IsPollingRunning { get; }
        bool IsActionPending { get; }
        uint OperationProgress { get; }
        bool? IsAccelerated { get; }
        bool IsDisposed { get; }
        uint? DeviceNumber { get; }

        void Update(IVolume data);
        void StartPolling();
        void StopPolling();
        bool CanRename();
        bool CanRepair();
        Task<bool> Rename(string newName);
        bool CanDelete();
        Task<bool> Delete();
        Task<bool> Initialize();
        Task<bool> Verify();
        bool CanVerify();
        /// <summary>
        /// Cancel is the only operation that returns void instead of Task&lt;bool&gt;.
        /// </summary>
        void Cancel();
        bool CanCancel();
        Task<bool> IncreaseVolumeSize();
        bool CanIncreaseSize();
        Task<bool> MarkAsNormal();
        bool CanMarkAsNormal();
        bool CanSetCachePolicy();
        Task<bool> SetCachePolicy(VolumeCachePolicyEnum policy);
        Task<bool> SetWindowsFlushingStatus(bool status);
        /// <summary>
        /// Unlike the VolumeRaidChangeAction tuple, this call also takes the new size in bytes.
        /// </summary>
        Task<bool> ChangeRaidType(StripSizeEnum newStripSize, RaidLevelEnum newRaidLevel, ulong newSizeInBytes, IEnumerable<IDiskModel> disks);
        bool CanChangeRaidType();
    }
}
