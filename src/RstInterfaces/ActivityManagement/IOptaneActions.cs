using RstInterfaces.Components;

namespace RstInterfaces.ActivityManagement
{
    public interface IOptaneActions : IActionsStatus
    {
        IAction DisableOptaneAction { get; }

        IAction<(IDiskModel ssd, IDiskModel hdd)> EnableOptaneAction { get; }

        IAction RebootAction { get; }
    }
}
