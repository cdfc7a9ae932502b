/*
 * A controller model is refreshed through Update from an IController, its IRaidType list and its
 * disk models. Most of its methods answer per-RAID-level questions: strip sizes, disk counts,
 * redundancy, size algorithm and allowed migrations. The Can checks of the volume and array models
 * can lean on these answers.
 */
using System;
using System.Collections.Generic;
using RST.Types;

namespace RstInterfaces.Components
{
    /// <summary>
    /// A storage controller and the RAID levels, strip sizes and features it supports.
    /// </summary>
    public interface IControllerModel : IDisposable
    {
        event EventHandler Updated;

        uint Id { get; }
        string Name { get; }
        uint ControllerScsiHost { get; }
        ControllerTypeEnum ControllerType { get; }
        uint TotalDisksSupported { get; }
        uint TotalVolumesSupported { get; }
        uint DisksPerArraySupported { get; }
        uint VolumesPerArraySupported { get; }
        /// <summary>
        /// The driver version is split into four ints: major, minor, hotfix and build.
        /// </summary>
        int MajorDriverVersion { get; }
        int MinorDriverVersion { get; }
        int HotFixDriverVersion { get; }
        int BuildDriverVersion { get; }
        IEnumerable<IDiskModel> DiskList { get; set; }
        /// <summary>
        /// Slot counts: the volume slots still free and the slots Optane needs, which
        /// IOptaneStatus.HasEnoughVolumeSlots can be compared against.
        /// </summary>
        uint RemainingVolumeSlots { get; }
        uint OptaneNeededVolumeSlots { get; }
        bool IsDisposed { get; }
        bool? ROHIEnabled { get; }
        ControllerFlagsEnum Mode { get; }

        void Update(IController data, IEnumerable<IRaidType> raidTypes, IEnumerable<IDiskModel> disks);
        IEnumerable<StripSizeEnum> GetSupportedStripSizes(RaidLevelEnum raidLevel);
        /// <summary>
        /// Unlike GetSupportedStripSizes, the default also depends on the chosen disks.
        /// </summary>
        StripSizeEnum GetDefaultStripSize(RaidLevelEnum raidLevel, IEnumerable<IDiskModel> diskList);
        IEnumerable<RaidLevelEnum> GetControllerSupportedRaidLevels();
        int GetMinimumDiskAmount(RaidLevelEnum raidLevel);
        int GetMaximumDiskAmount(RaidLevelEnum raidLevel);
        bool IsRaidRedundant(RaidLevelEnum raidLevel);
        RaidSizeAlgorithmEnum GetSizeAlgorithm(RaidLevelEnum raidLevel);
        IEnumerable<RaidLevelEnum> GetSupportedMigrations(RaidLevelEnum raidLevel);
        bool IsFeatureSupported(ControllerFeaturesEnum feature);
    }
}
