/*
 * Adds to the busy status one action that takes a controller model and a flag.
 */
using RstInterfaces.Components;

namespace RstInterfaces.ActivityManagement
{
    public interface IControllerActions : IActionsStatus
    {
        IAction<(IControllerModel, bool)> RebuildOnHotAction { get; }
    }
}
