/*
 * Exposes the action that sets LPM from a boolean, and hands the invoker to BaseActions while also
 * storing it in _actionInvoker.
 */
using RstInterfaces.ActivityManagement;

namespace RstModels.ActivityManagement.Actions
{
    public class PerformanceActions : BaseActions, IPerformanceActions
    {
        public PerformanceActions(IAction<bool> setLPMAction, IActionInvoker actionInvoker) 
            : base(actionInvoker)
        {
            _actionInvoker = actionInvoker;
            SetLPMAction = setLPMAction;
        }

        public IAction<bool> SetLPMAction { get;  }
    }
}
