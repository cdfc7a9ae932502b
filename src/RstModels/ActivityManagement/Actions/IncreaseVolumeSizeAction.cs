/*
 * Grows a volume and confirms the growth by reading the volume list again. A wait for a
 * volume-size notification is started first, and then the compiled call runs through the invoker.
 * Only after a successful call is the wait awaited and the volume looked up again by Id. The
 * outcome rests on the re-read size, not on the call's own success flag.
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
    public class IncreaseVolumeSizeAction : BaseAction<IVolumeModel>
    {
        private Func<uint, uint> _action;
        private IEventAsyncAwaiter _eventAwaiter;
        private Func<IEnumerable<IVolumeModel>> _volumeModelsFunc;

        /// <summary>
        /// Null dependencies are rejected here, which is why InvokeAsyncCore does not check them
        /// again.
        /// </summary>
        public IncreaseVolumeSizeAction(IActionInvoker invoker, Expression<Func<uint, uint>> actionExpression, IEventAsyncAwaiter eventAwaiter, Func<IEnumerable<IVolumeModel>> volumeModelsFunc) : base(invoker, actionExpression.Body)
        {
            _eventAwaiter = eventAwaiter;
            _volumeModelsFunc = volumeModelsFunc;
            _action = actionExpression.Compile();
            _eventAwaiter.ThrowOnNull(nameof(_eventAwaiter));
            _volumeModelsFunc.ThrowOnNull(nameof(_volumeModelsFunc));
            _action.ThrowOnNull(nameof(_action));
        }

        protected override async Task<bool> InvokeAsyncCore(IVolumeModel args)
        {
            if (args.IsNotNull())
            {
                // Starting the wait before the call keeps a notification that is raised during the
                // call from being missed.
                var eventAwaitTask = _eventAwaiter.WaitOnEvent(RstEvents.RstVolumeSizeChangeNotification, false, 5u);
                var result = await _invoker.TryInvokeAction(() => _action(args.Id));
                if (result)
                {
                    await eventAwaitTask;
                    // The list comes from the delegate at this moment, after the notification, so
                    // it reflects the state the notification announced.
                    var (volume, volumeFound) = _volumeModelsFunc().TrySingleOrDefault(x => x.Id == args.Id);

                    // The size must be strictly larger. For example, a size of 100 in args that
                    // reads 150 afterwards gives true, while 100 both times, or a volume that is
                    // no longer listed, gives false.
                    return volumeFound && volume.TotalSize > args.TotalSize;
                }
            }
            return false;
        }
    }
}
