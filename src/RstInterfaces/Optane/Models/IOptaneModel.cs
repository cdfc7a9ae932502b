/*
 * Exposes the Optane state to callers: the controller, the fast and slow disks, the disk pairs and
 * the system info. StatusChanged carries the old and new status with progress. DisksChanged
 * carries no data, so handlers re-read the disk properties. Enabling takes two calls:
 * PrepareEnabling receives the fast disk and data drive ids, and EnableOptane takes no arguments.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using RstInterfaces.Components;

namespace RstInterfaces.Optane.Models
{
    /// <summary>
    /// Optane memory: its status, enabling and disabling.
    /// </summary>
    public interface IOptaneModel
    {
        event EventHandler<IOptaneStatusChangedEventArgs> StatusChanged;
        event EventHandler DisksChanged;

        IOptaneControllerModel OptaneControllerModel { get; }
        IOptaneStatus OptaneStatus { get; }
        IDiskModel FastDisk { get; }
        IDiskModel SlowDisk { get; }
        /// <summary>
        /// Status and Progress have public setters, so callers can change them directly, beside the
        /// values reported through StatusChanged.
        /// </summary>
        OptaneStatusEnum Status { get; set; }
        uint Progress { get; set; }
        bool IsOptaneEnabled { get; }
        IEnumerable<IOptaneDiskPairModel> OptaneDiskPairsModel { get; }
        bool ShowDataLossProtectionWarning { get; }
        ISystemInfoModel SystemInfoModel { get; }
        bool IsHybrid { get; }
        bool AreBothHybridPartsInRaid { get; }
        bool CanTurnSafeDeviceRemovalOn { get; }

        void PrepareEnabling(uint fastDiskId, uint dataDriveId);
        Task EnableOptane();
        void DisableOptane(bool switchToNvme = false);
        Task<IList<(IDiskModel, bool?)>> SwitchToNvme();
        void Reboot();
        Task RefreshModel();
    }
}
