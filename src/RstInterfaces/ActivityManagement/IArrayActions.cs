/*
 * Exposes two array actions: adding disks to an array, and adding a volume with a RAID level and a
 * name.
 */
using System.Collections.Generic;
using RST.Types;
using RstInterfaces.Components;

namespace RstInterfaces.ActivityManagement
{
    public interface IArrayActions : IActionsStatus
    {
        IAction<(IArrayModel, IEnumerable<IDiskModel>)> AddDiskToArrayAction { get; }

        IAction<(IArrayModel, RaidLevelEnum, string)> AddVolumeToArrayAction { get; }
    }
}
