/*
 * Exposes the rebuild-on-hot action, whose argument pairs a controller model with a flag,
 * alongside the action invoker handed to the BaseActions base class.
 */
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using System.Linq.Expressions;

namespace RstModels.ActivityManagement.Actions
{
    public class ControllerActions : BaseActions, IControllerActions
    {
        public ControllerActions(
            IAction<(IControllerModel, bool)> rebuildOnHotAction,
            IActionInvoker actionInvoker) : base(actionInvoker)
        {
            RebuildOnHotAction = rebuildOnHotAction;
        }

        public IAction<(IControllerModel, bool)> RebuildOnHotAction { get; }
    }
}
