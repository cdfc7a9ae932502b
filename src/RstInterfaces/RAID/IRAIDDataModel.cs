/*
 * Describes the settings collected for a new RAID volume; most members are nullable so they can
 * stay unset.
 */
using System.Collections.Generic;
using RST.Types;
using RstInterfaces.Components;

namespace RstInterfaces.RAID
{
    /// <summary>
    /// The configuration of a RAID volume being created.
    /// </summary>
    public interface IRAIDDataModel
    {
        RaidLevelEnum? RaidLevel { get; set; }
        DiskTypeEnum? BusType { get; set; }
        string VolumeName { get; set; }
        IEnumerable<IDiskModel> SelectedDisks { get; set; }
        ulong? VolumeSize { get; set; }
        ulong? MaxVolumeSize { get; set; }
        StripSizeEnum? StripSize { get; set; }
        bool? EnableWriteBackCache { get; set; }
        /// <summary>
        /// The only member without a setter, so this interface cannot replace the controller.
        /// </summary>
        IControllerModel ControllerModel { get; }
        IArrayModel SelectedArray { get; set; }
        IDiskModel PreservationDisk { get; set; }
        bool? InitializeParity { get; set; }
    }
}
