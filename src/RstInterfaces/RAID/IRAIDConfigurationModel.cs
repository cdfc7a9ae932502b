/*
 * Holds the working state of the volume-creation step. Disk selection, the preserved disk, size,
 * strip size, parity initialization and write-back cache are changed through setters. Flags report
 * which options are supported, enabled or checked and whether the disk count fits. GetConfig gives
 * the result as an IRAIDDataModel, and ResetConfig gives a reset one.
 */
using System.Collections.Generic;
using RST.Types;
using RstInterfaces.Components;

namespace RstInterfaces.RAID
{
    /// <summary>
    /// The second step of the RAID volume creation: disks, sizes and options.
    /// </summary>
    public interface IRAIDConfigurationModel
    {
        bool IsNotEnoughDisks { get; }
        bool IsMaxDisksNumberSelected { get; }
        bool IsSystemDiskSelected { get; }
        bool IsVolumeSizeChangeEnable { get; }
        bool IsStripSizeSupported { get; }
        bool IsStripSizeEnabled { get; }
        bool IsInitializationParityEnable { get; }
        bool IsInitializationParityChecked { get; }
        bool IsWriteBackCacheChecked { get; }
        bool IsWriteBackCacheSupported { get; }
        bool IsWriteBackCacheEnable { get; }
        bool IsDataPreservationEnabled { get; }
        bool IsInitializationParitySupported { get; }
        /// <summary>
        /// The chosen VolumeSize is set through SetVolumeSize and is read alongside these two
        /// limits.
        /// </summary>
        ulong MaxVolumeSize { get; }
        ulong MinVolumeSize { get; }
        ulong VolumeSize { get; }
        string VolumeName { get; }
        RaidLevelEnum SelectedRaidLevel { get; }
        /// <summary>
        /// Only one preserved disk is held; PreservableDisks and CanBePreserved give the
        /// candidates.
        /// </summary>
        IDiskModel PreservedDisk { get; }
        IEnumerable<IDiskModel> AvailableDisks { get; }
        IEnumerable<IDiskModel> SelectedDisks { get; }
        IEnumerable<IDiskModel> PreservableDisks { get; }
        IEnumerable<StripSizeEnum> AvailableStripSizes { get; }
        StripSizeEnum SelectedStripSize { get; }

        void SelectDisk(IDiskModel diskModel);
        void DeselectDisk(IDiskModel diskModel);
        bool CanBeSelected(IDiskModel diskModel);
        void SetPreservedDisk(IDiskModel diskModel);
        bool CanBePreserved(IDiskModel diskModel);
        void SetVolumeSize(ulong size);
        void SetStripSize(StripSizeEnum stripSize);
        /// <summary>
        /// Both setters take nullable bools, so null is also accepted.
        /// </summary>
        void SetVolumeInitialization(bool? state);
        void SetWriteBackCache(bool? state);
        IRAIDDataModel GetConfig();
        IRAIDDataModel ResetConfig();
        /// <summary>
        /// CanGetConfig is a separate check on whether GetConfig can produce a configuration.
        /// </summary>
        bool CanGetConfig();
        bool CanInitializeParity();
    }
}
