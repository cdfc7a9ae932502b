/*
 * Clears a disk's metadata by calling a compiled action with the disk id through the invoker.
 * There is no event wait or model re-check afterwards.
 */
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstUtils;
using System;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement.Actions
{
    public class ClearDiskMetadataAction : BaseAction<IDiskModel>
    {
        #region Private Fields

        private Func<uint, uint> _action;

        #endregion

        #region Ctor

        public ClearDiskMetadataAction(IActionInvoker invoker, 
                                        System.Linq.Expressions.Expression<Func<uint, uint>> actionExpression)
            : base(invoker, actionExpression.Body)
        {
            _action = actionExpression.Compile();
        }

        #endregion

        #region Private Methods

        protected override async Task<bool> InvokeAsyncCore(IDiskModel args)
        {
            // A null disk returns false without invoking anything. Otherwise the result is
            // whatever TryInvokeAction reports.
            return args.IsNotNull() && _action.IsNotNull() && await _invoker.TryInvokeAction(() => _action.Invoke(args.Id));
        }

        #endregion
    }
}
