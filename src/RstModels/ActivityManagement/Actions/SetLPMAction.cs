/*
 * Sets the LPM flag by passing the bool straight to the compiled call. The result is the invoker's
 * success flag, with no verification afterwards.
 */
using RST.Event;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstUtils;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement.Actions
{
    public class SetLPMAction : BaseAction<bool>
    {
        private Func<bool, uint> _action;

        public SetLPMAction(IActionInvoker invoker, Expression<Func<bool, uint>> actionExpression) : base(invoker, actionExpression.Body)
        {
            _action = actionExpression.Compile();
        }

        protected override async Task<bool> InvokeAsyncCore(bool args)
        {
            // The delegate is checked at call time, and a null one returns false before the
            // invoker is used.
            return _action.IsNotNull() && await _invoker.TryInvokeAction(() => _action(args));
        }
    }
}
