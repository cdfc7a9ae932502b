/*
 * Turns rebuild-on-hot-insert on or off for a controller by passing the controller's Id and the
 * flag to the compiled call. The result is the invoker's success flag, with no event wait or
 * read-back.
 */
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstUtils;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement.Actions
{
    public class RebuildOnHotInsertSetStateAction : BaseAction<(IControllerModel controller, bool enable)>
    {
        private Func<uint, bool, uint> _action;

        public RebuildOnHotInsertSetStateAction(IActionInvoker invoker, Expression<Func<uint, bool, uint>> actionExpression) : base(invoker, actionExpression.Body)
        {
            _action = actionExpression.Compile();
        }

        protected override async Task<bool> InvokeAsyncCore((IControllerModel controller, bool enable) args)
        {
            // Short-circuiting means a null controller returns false without running the call.
            return args.controller.IsNotNull() && await _invoker.TryInvokeAction(() => _action.Invoke(args.controller.Id, args.enable));
        }
    }
}
