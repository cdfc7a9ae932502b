/*
 * Exposes the action that creates a RAID volume from an IRAIDDataModel.
 */
using RstInterfaces.ActivityManagement;

namespace RstInterfaces.RAID
{
    public interface IRAIDActions : IActionsStatus
    {
        IAction<IRAIDDataModel> CreateVolumeAction { get; }
    }
}
