/*
 * Adds a volume to a named array. It offers a default name, a name check that returns a flag and
 * an error message, and the supported levels. The add and check calls take a nullable RAID level,
 * so no level may be chosen yet.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RST.Types;

namespace RstInterfaces.Manage
{
    public interface IAddVolumeToArrayModel
    {
        string ArrayName { get; }

        string GetVolumeDefaultName();
        (bool isVerified, string errorMessage) CheckVolumeName(string name);
        IEnumerable<RaidLevelEnum> GetSupportedRaidLevels();
        Task<bool> AddVolumeToArray(RaidLevelEnum? raidLevel, string name);
        bool CanVolumeBeAdded(RaidLevelEnum? raidLevel, string name);
    }
}
