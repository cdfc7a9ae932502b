/*
 * Initializes a volume and checks the result through the volume list. A wait for an array-offline
 * notification is begun before the compiled call, then awaited only when the call succeeds.
 * Success requires the volume to be found again by Id in the ArrayUninitialized state. A failed
 * call, or a null volume, gives false without any lookup.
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
    public class InitializeVolumeAction : BaseAction<IVolumeModel>
    {
        private Func<uint, uint> _action;
        private IEventAsyncAwaiter _eventAwaiter;
        private Func<IEnumerable<IVolumeModel>> _volumeModelsFunc;

        /// <summary>
        /// All three dependencies are checked once here, so InvokeAsyncCore relies on them being
        /// set.
        /// </summary>
        public InitializeVolumeAction(IActionInvoker invoker, Expression<Func<uint, uint>> actionExpression, IEventAsyncAwaiter eventAwaiter, Func<IEnumerable<IVolumeModel>> volumeModelsFunc) : base(invoker, actionExpression.Body)
        {
            _volumeModelsFunc = volumeModelsFunc;
            _eventAwaiter = eventAwaiter;
            _action = actionExpression.Compile();
            _volumeModelsFunc.ThrowOnNull(nameof(_volumeModelsFunc));
            _eventAwaiter.ThrowOnNull(nameof(_eventAwaiter));
            _action.ThrowOnNull(nameof(_action));
        }

        protected override async Task<bool> InvokeAsyncCore(IVolumeModel args)
        {
            if (args.IsNotNull())
            {
                // The notification awaited is the array-offline one, not a volume-specific event.
                // The state check that follows is what actually decides the result.
                var eventTask = _eventAwaiter.WaitOnEvent(RstEvents.RstArrayOfflineNotification, false, 5u);
                var result = await _invoker.TryInvokeAction(() => _action(args.Id));
                if (result)
                {
                    await eventTask;
                    var (volume, volumeFound) = _volumeModelsFunc().TrySingleOrDefault(x => x.Id == args.Id);
                    // A volume that is missing from the list, or in any state other than
                    // ArrayUninitialized, counts as failure even though the call itself succeeded.
                    return volumeFound && volume.State == VolumeStateEnum.ArrayUninitialized;
                }
            }
            return false;
        }
    }
}
