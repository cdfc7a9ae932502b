/*
 * Adds disks to an existing array through a compiled action that receives the array id and the
 * list of disk ids. Success has three conditions: the invoker reports success, the
 * ArrayParameterChanged event has been awaited, and a fresh read of the array models shows every
 * old and new disk id in the array.
 */
using RST.Event;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement.Actions
{
    public class AddDiskToArrayAction : BaseAction<(IArrayModel array, IEnumerable<IDiskModel> disksToAdd)>
    {
        #region Private Fields

        private Func<uint, List<uint>, uint> _action;

        private Func<IEnumerable<IArrayModel>> _arrayModelsFunc;

        private IEventAsyncAwaiter _eventAwaiter;

        #endregion

        #region Ctor

        public AddDiskToArrayAction(IActionInvoker invoker,
                                    IEventAsyncAwaiter eventAwaiter,
                                    Func<IEnumerable<IArrayModel>> arrayModelsFunc,
                                    System.Linq.Expressions.Expression<Func<uint, List<uint>, uint>> action)
            : base(invoker, action.Body)
        {
            _action = action.Compile();
            _eventAwaiter = eventAwaiter;
            _arrayModelsFunc = arrayModelsFunc;
            CheckFieldsForNull();
        }

        #endregion

        #region Private Methods

        protected override async Task<bool> InvokeAsyncCore((IArrayModel array, IEnumerable<IDiskModel> disksToAdd) args)
        {
            // A null array, or a null or empty disk list, returns false without calling the
            // action.
            if (args.array.IsNotNull() && args.disksToAdd.IsNotNull() && args.disksToAdd.Count() > 0)
            {
                // This lazy query is materialised with ToList inside the action lambda, and it is
                // enumerated again in the membership check below.
                var disksIds = args.disksToAdd.Select(x => x.Id);
                // The wait starts before the action runs, so the awaiter is subscribed before the
                // change can be reported. If the action fails, this task is never awaited and ends
                // through its own timeout.
                var eventWaitTask = _eventAwaiter.WaitOnEvent(RstEvents.ArrayParameterChanged, false);

                if (await _invoker.TryInvokeAction(() => _action.Invoke(args.array.Id, disksIds.ToList())))
                {
                    // Awaiting only bounds the delay. The bool result is ignored, so a timeout
                    // still falls through to the model check.
                    await eventWaitTask;

                    
                    // The arrays are read again after the event, because args.array is the model
                    // from before the change.
                    var (newModel, isModelPersistant) = _arrayModelsFunc.Invoke().TrySingleOrDefault(x => x.Id == args.array.Id);

                    if (isModelPersistant)
                    {
                        var arrayDisksIDs = newModel.Disks.Select(x => x.Id);
                        // For example, an array holding disks 1 and 2 with disk 3 added passes
                        // only if the new model's disk ids include 1, 2 and 3.
                        if (args.array.Disks.Select(x => x.Id).Union(disksIds).All(x => arrayDisksIDs.Contains(x)))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        private void CheckFieldsForNull()
        {
            _action.ThrowOnNull(nameof(_action));
            _arrayModelsFunc.ThrowOnNull(nameof(_arrayModelsFunc));
            _eventAwaiter.ThrowOnNull(nameof(_eventAwaiter));
        }

        #endregion
    }
}
