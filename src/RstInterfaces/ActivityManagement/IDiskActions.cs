/*
 * Groups the disk actions, each taking a disk model, and an argument-less reboot, behind the
 * shared busy status and its change event.
 */
using RstInterfaces.Components;

namespace RstInterfaces.ActivityManagement
{
    public interface IDiskActions : IActionsStatus
    {
        IAction<IDiskModel> MarkAsAvailable { get; }

        IAction<IDiskModel> MarkAsSpare { get; }

        IAction<IDiskModel> ClearMetadata { get; }

        IAction<IDiskModel> SuppressSmart { get; }

        IAction<IDiskModel> SafeDeviceRemoval { get; }

        IAction Reboot { get; }
    }
}
