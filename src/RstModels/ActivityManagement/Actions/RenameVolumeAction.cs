/*
 * Renames a volume and confirms the new name through the volume list. A wait for a long-process
 * progress notification is started before the compiled call, and it is awaited only when the call
 * succeeds. Success requires one lookup matching both the volume Id and the requested label.
 */
using RST.Event;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstUtils;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement.Actions
{
    public class RenameVolumeAction : BaseAction<(IVolumeModel volume, string label)>
    {
        private Func<uint, string, uint> _action;
        private IEventAsyncAwaiter _eventAwaiter;
        private Func<IEnumerable<IVolumeModel>> _volumeModelsFunc;

        /// <summary>
        /// Null dependencies are rejected here, so InvokeAsyncCore checks only its arguments.
        /// </summary>
        public RenameVolumeAction(IActionInvoker invoker, Expression<Func<uint, string, uint>> actionExpression, IEventAsyncAwaiter eventAwaiter, Func<IEnumerable<IVolumeModel>> volumeModelsFunc) : base(invoker, actionExpression.Body)
        {
            _action = actionExpression.Compile();
            _eventAwaiter = eventAwaiter;
            _volumeModelsFunc = volumeModelsFunc;
            _eventAwaiter.ThrowOnNull(nameof(_eventAwaiter));
            _volumeModelsFunc.ThrowOnNull(nameof(_volumeModelsFunc));
            _action.ThrowOnNull(nameof(_action));
        }

        protected override async Task<bool> InvokeAsyncCore((IVolumeModel volume, string label) args)
        {
            // A null label is refused up front, so the call never runs with a null name.
            if (args.volume.IsNotNull() && args.label.IsNotNull())
            {
                // The notification awaited is the long-process progress one rather than a volume
                // notification.
                var eventTask = _eventAwaiter.WaitOnEvent(RstEvents.RstLongProcessProgressNotification, false, 5u);
                var result = await _invoker.TryInvokeAction(() => _action(args.volume.Id, args.label));
                if (result)
                {
                    await eventTask;
                    // Name is compared to the label with ordinary string equality. For example, a
                    // volume renamed to "Data" does not match a requested "data".
                    return _volumeModelsFunc().TrySingleOrDefault(x => x.Id == args.volume.Id && x.Name == args.label).Success;
                }
            }
            return false;
        }
    }
}
