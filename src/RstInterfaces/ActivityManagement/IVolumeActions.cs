/*
 * Exposes one IAction per volume operation. Each is typed by the arguments it needs: the volume
 * alone, or a tuple that adds a name, cache policy, flushing flag or rebuild disk.
 */
using System.Collections.Generic;
using RST.Types;
using RstInterfaces.Components;

namespace RstInterfaces.ActivityManagement
{
    public interface IVolumeActions : IActionsStatus
    {
        IAction<IVolumeModel> DeleteVolumeAction { get; }

        IAction<IVolumeModel> InitializeVolumeAction { get; }

        IAction<(IVolumeModel, string)> RenameVolumeAction { get; }

        IAction<(IVolumeModel, VolumeCachePolicyEnum)> SetVolumeCachePolicyAction { get; }

        IAction<IVolumeModel> VerifyVolumeAction { get; }

        IAction<IVolumeModel> VolumeExpandAction { get; }

        IAction<(IVolumeModel, bool)> SetVolumeWindowFlushingAction { get; }

        IAction<IVolumeModel> MarkAsNormalAction { get; }

        IAction<IVolumeModel> CancelVolumeAction { get; }

        /// <summary>
        /// The tuple carries the target strip size, the RAID level and the disks, but no size.
        /// </summary>
        IAction<(IVolumeModel volume, StripSizeEnum stripSize, RaidLevelEnum raidLevel, IEnumerable<IDiskModel> disks)> VolumeRaidChangeAction { get; }

        IAction<(IVolumeModel, IDiskModel)> RebuildVolumeAction { get; }
    }
}
