using System.Collections.Generic;
using RST.Types;

namespace RstInterfaces.RAID
{
    /// <summary>
    /// The first step of the RAID volume creation: bus, RAID level and name.
    /// </summary>
    public interface IRAIDSelectionModel
    {
        IEnumerable<DiskTypeEnum> AvailableBuses { get; }
        IEnumerable<RaidLevelEnum> SupportedRaidLevels { get; }
        string VolumeName { get; set; }
        RaidLevelEnum? SelectedRaidLevel { get; set; }
        DiskTypeEnum? BusType { get; set; }

        bool IsBusSupported(DiskTypeEnum busType);
        bool IsRaidEnable(RaidLevelEnum raidLevel);
        /// <summary>
        /// Reads the current selections, so set BusType, SelectedRaidLevel and VolumeName before
        /// calling; the first two are nullable.
        /// </summary>
        IRAIDDataModel UpdateConfig();
    }
}
