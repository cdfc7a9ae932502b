/*
 * Requests safe removal of a disk, then refreshes data and checks that the disk is no longer
 * reported as in a RAID. Unlike most event-backed actions, this one waits for no notification:
 * after a successful call it always refreshes explicitly, and then looks the disk up again by Id.
 */
using RST.Event;
using RST.Types;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstUtils;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement.Actions
{
    public class SafeDeviceRemovalAction : BaseAction<IDiskModel>
    {
        private Func<uint, uint> _action;
        private Func<IEnumerable<IDiskModel>> _diskModelsFunc;
        private IEventAsyncAwaiter _eventAwaiter;
        private Func<IRefreshAction> _refreshActionFunc;

        /// <summary>
        /// The refresh delegate is stored here, but unlike the other dependencies it is not passed
        /// to ThrowOnNull.
        /// </summary>
        public SafeDeviceRemovalAction(IActionInvoker invoker, Expression<Func<uint, uint>> actionExpression, Func<IEnumerable<IDiskModel>> diskModelsFunc, Func<IRefreshAction> refreshActionFunc, IEventAsyncAwaiter eventAwaiter) : base(invoker, actionExpression.Body)
        {
            _refreshActionFunc = refreshActionFunc;
            _eventAwaiter = eventAwaiter;
            _diskModelsFunc = diskModelsFunc;
            _action = actionExpression.Compile();
            _eventAwaiter.ThrowOnNull(nameof(_eventAwaiter));
            _diskModelsFunc.ThrowOnNull(nameof(_diskModelsFunc));
            _action.ThrowOnNull(nameof(_action));
        }

        protected override async Task<bool> InvokeAsyncCore(IDiskModel args)
        {
            if (args.IsNotNull())
            {
                // The refresh action is created before the call, so a null delegate or a null
                // result would surface here or at the refresh.
                var refreshAction = _refreshActionFunc();
                var result = await _invoker.TryInvokeAction(() => _action(args.Id));
                if (result)
                {
                    await refreshAction.TryRefreshData();
                    var (disk, diskFound) = _diskModelsFunc().TrySingleOrDefault(x => x.Id == args.Id);

                    // Success needs the disk to still be listed after the refresh, with
                    // HDRaidSubClassCodeInRaid equal to false. A disk missing from the list gives
                    // false.
                    return diskFound && disk.HDRaidSubClassCodeInRaid == false;
                }
            }
            return false;
        }
    }
}
