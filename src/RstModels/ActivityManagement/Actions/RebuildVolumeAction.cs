/*
 * Starts a rebuild of a volume onto a given disk by passing both Ids to the compiled call through
 * the invoker. It neither waits for an event nor re-reads state, so success means only that the
 * call was accepted.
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
    public class RebuildVolumeAction : BaseAction<(IVolumeModel volume, IDiskModel disk)>
    {
        private Func<uint, uint, uint> _action;

        public RebuildVolumeAction(IActionInvoker invoker, Expression<Func<uint, uint, uint>> actionExpression) : base(invoker, actionExpression.Body)
        {
            _action = actionExpression.Compile();
            _action.ThrowOnNull(nameof(_action));
        }

        protected override async Task<bool> InvokeAsyncCore((IVolumeModel volume, IDiskModel disk) args)
        {
            // Either argument being null short-circuits to false before the invoker is used. Ids
            // are passed volume first, then disk.
            return args.volume.IsNotNull() && args.disk.IsNotNull() && await _invoker.TryInvokeAction(() => _action(args.volume.Id, args.disk.Id));
        }
    }
}
