/*
 * Adds to the busy status a single action that takes a boolean.
 */
namespace RstInterfaces.ActivityManagement
{
    public interface IPerformanceActions : IActionsStatus
    {
        IAction<bool> SetLPMAction { get; }
    }
}
