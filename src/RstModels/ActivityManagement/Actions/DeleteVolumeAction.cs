/*
 * Deletes a volume by id through the invoker, waits for VolumeDestroyed, and then confirms on a
 * fresh read of the volume models that no volume with that id remains.
 */
using RST.Event;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstUtils;
using System;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement.Actions
{
    public class DeleteVolumeAction : BaseAction<IVolumeModel>
    {
        #region Private Fields

        private Func<uint, uint> _action;

        private IEventAsyncAwaiter _eventAwaiter;

        private Func<System.Collections.Generic.IEnumerable<IVolumeModel>> _volumeModelsFunc;

        #endregion

        #region Ctor

        public DeleteVolumeAction(IActionInvoker invoker,
            System.Linq.Expressions.Expression<Func<uint, uint>> actionExpression, IEventAsyncAwaiter eventAwaiter,
            Func<System.Collections.Generic.IEnumerable<IVolumeModel>> volumeModelsFunc)
            : base(invoker, actionExpression.Body)
        {
            _eventAwaiter = eventAwaiter;
            _volumeModelsFunc = volumeModelsFunc;
            _action = actionExpression.Compile();
            _eventAwaiter.ThrowOnNull(nameof(_eventAwaiter));
            _volumeModelsFunc.ThrowOnNull(nameof(_volumeModelsFunc));
            _action.ThrowOnNull(nameof(_action));
        }

        #endregion

        #region Private Fields

        protected override async Task<bool> InvokeAsyncCore(IVolumeModel args)
        {
            // A null volume returns false without calling the action.
            if(args.IsNotNull())
            {
                // The wait starts first, so the awaiter is already listening while the action
                // runs.
                var eventTask = _eventAwaiter.WaitOnEvent(RstEvents.VolumeDestroyed, false);

                if(await _invoker.TryInvokeAction(() => _action.Invoke(args.Id)))
                {
                    // Only the delay matters here. A timeout still falls through to the presence
                    // check.
                    await eventTask;

                    // Success means the id is gone from the current volume list, not merely that
                    // the action returned without error.
                    if(!_volumeModelsFunc.Invoke().ContainsAny(x => args.Id == x.Id))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        #endregion
    }
}
