/*
 * Returns a volume to the Normal state and confirms it through the volume list. A
 * volume-notification wait is started before the compiled call and awaited after a successful one.
 * Success is then a single lookup that matches both the Id and the Normal state.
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
    public class MarkVolumeAsNormalAction : BaseAction<IVolumeModel>
    {
        private Func<uint, uint> _action;
        private IEventAsyncAwaiter _eventAwaiter;
        private Func<IEnumerable<IVolumeModel>> _volumeModelsFunc;

        /// <summary>
        /// The null-conditional lets a null expression get past the base call and reach the
        /// explicit check on the next line. The base accepts a null body, as
        /// SetVolumeWindowsFlushingAction shows.
        /// </summary>
        public MarkVolumeAsNormalAction(IActionInvoker invoker, Expression<Func<uint, uint>> actionExpression, IEventAsyncAwaiter eventAwaiter, Func<IEnumerable<IVolumeModel>> volumeModelsFunc) : base(invoker, actionExpression?.Body)
        {
            actionExpression.ThrowOnNull(nameof(actionExpression));
            _eventAwaiter = eventAwaiter;
            _volumeModelsFunc = volumeModelsFunc;
            _action = actionExpression.Compile();
            _eventAwaiter.ThrowOnNull(nameof(_eventAwaiter));
            _action.ThrowOnNull(nameof(_action));
            _volumeModelsFunc.ThrowOnNull(nameof(_volumeModelsFunc));
        }

        protected override async Task<bool> InvokeAsyncCore(IVolumeModel args)
        {
            if (args.IsNotNull())
            {
                // Unlike the other actions, this one passes true as the second argument of
                // WaitOnEvent.
                var awaitedEvent = _eventAwaiter.WaitOnEvent(RstEvents.RstVolumeNotification, true, 5u);
                var result = await _invoker.TryInvokeAction(() => _action(args.Id));
                if (result)
                {
                    await awaitedEvent;
                    // The Id and the state are matched in one predicate. A volume that exists but
                    // is not Normal is therefore treated the same as a missing one.
                    return _volumeModelsFunc().TrySingleOrDefault(x => x.Id == args.Id && x.State == VolumeStateEnum.Normal).Success;
                }
            }
            return false;
        }
    }
}
