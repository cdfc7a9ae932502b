/*
 * Adds to the busy status a parameterless disable and reboot, and an enable that takes the data
 * and fast disks.
 */
using RstInterfaces.Components;

namespace RstInterfaces.ActivityManagement
{
    public interface IOptaneActions : IActionsStatus
    {
        IAction DisableOptaneAction { get; }

        IAction<(IDiskModel dataDisk, IDiskModel fastDisk)> EnableOptaneAction { get; }

        IAction RebootAction { get; }
    }
}
