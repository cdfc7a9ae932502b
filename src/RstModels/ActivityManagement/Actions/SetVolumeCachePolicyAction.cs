/*
 * Sets a volume's cache policy and confirms it by refreshing data and reading the volume back. It
 * waits for no event: the refresh after a successful call takes that role. Success requires the
 * volume to be found by Id with a CachePolicy equal to the one requested.
 */
using RST.Event;
using RST.Types;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstModels.ActivityManagement;
using RstUtils;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement.Actions
{
    public class SetVolumeCachePolicyAction : BaseAction<(IVolumeModel volume, VolumeCachePolicyEnum policy)>
    {
        private Func<uint, VolumeCachePolicyEnum, uint> _action;
        private Func<IRefreshAction> _refreshActionFunc;
        private Func<IEnumerable<IVolumeModel>> _volumeModelsFunc;

        /// <summary>
        /// The refresh delegate, the compiled call and the models delegate are all checked here,
        /// but the refresh action each of them produces is checked per call.
        /// </summary>
        public SetVolumeCachePolicyAction(IActionInvoker invoker, Expression<Func<uint, VolumeCachePolicyEnum, uint>> actionExpression, Func<IRefreshAction> refreshActionFunc, Func<IEnumerable<IVolumeModel>> volumeModelsFunc) : base(invoker, actionExpression.Body)
        {
            _refreshActionFunc = refreshActionFunc;
            _volumeModelsFunc = volumeModelsFunc;
            _action = actionExpression.Compile();
            _refreshActionFunc.ThrowOnNull(nameof(_refreshActionFunc));
            _action.ThrowOnNull(nameof(_action));
            _volumeModelsFunc.ThrowOnNull(nameof(_volumeModelsFunc));
        }

        protected override async Task<bool> InvokeAsyncCore((IVolumeModel volume, VolumeCachePolicyEnum policy) args)
        {
            // The refresh action is fetched before the argument check. A null result, or a null
            // volume, returns false without running the call.
            var refreshAction = _refreshActionFunc();
            if (args.volume.IsNotNull() && refreshAction.IsNotNull())
            {
                if (await _invoker.TryInvokeAction(() => _action(args.volume.Id, args.policy)))
                {
                    // The refresh runs before the lookup so that the list can show the new policy.
                    // Without it, the read-back could still hold the old value.
                    await refreshAction.TryRefreshData();
                    var (volume, volumeFound) = _volumeModelsFunc().TrySingleOrDefault(x => x.Id == args.volume.Id);
                    // For example, requesting a policy that the volume lists as some other value
                    // after the refresh gives false, even though the call succeeded.
                    return volumeFound && volume.CachePolicy == args.policy;
                }
            }
            return false;
        }
    }
}
