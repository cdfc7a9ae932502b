/*
 * Creates a volume on an existing array through a compiled action, using the controller's default
 * strip size for the requested RAID level. The action passes the volume name, a size of 0, the
 * array id, the RAID level and that strip size. It then waits for VolumeCreated and re-reads the
 * arrays. Success means the array now holds a volume with the requested name and RAID level.
 */
using RST.Event;
using RST.Types;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstUtils;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement.Actions
{
    public class AddVolumeToArrayAction : BaseAction<(IArrayModel array, RaidLevelEnum RaidLevel, string volume_name)>
    {
        #region Private Fields

        private Func<IEnumerable<IControllerModel>> _controllersModelsFunc;

        private Func<IEnumerable<IArrayModel>> _arrayModelsFunc;

        private Func<string, ulong, uint, RaidLevelEnum, StripSizeEnum, uint> _action;

        private IEventAsyncAwaiter _eventAwaiter;

        #endregion

        #region Ctor

        public AddVolumeToArrayAction(IActionInvoker invoker,
            System.Linq.Expressions.Expression<Func<string, ulong, uint, RaidLevelEnum, StripSizeEnum, uint>>
            actionExpression, IEventAsyncAwaiter eventAwaiter, Func<IEnumerable<IArrayModel>> arrayModelsFunc,
            Func<IEnumerable<IControllerModel>> controllersModelsFunc) :
            base(invoker, actionExpression.Body)
        {
            _action = actionExpression.Compile();
            _controllersModelsFunc = controllersModelsFunc;
            _arrayModelsFunc = arrayModelsFunc;
            _eventAwaiter = eventAwaiter;
            _action.ThrowOnNull(nameof(_action));
            _controllersModelsFunc.ThrowOnNull(nameof(_controllersModelsFunc));
            _arrayModelsFunc.ThrowOnNull(nameof(_arrayModelsFunc));
            _eventAwaiter.ThrowOnNull(nameof(_eventAwaiter));
        }

        #endregion

        #region Protected Methods

        protected override async Task<bool> InvokeAsyncCore((IArrayModel array, RaidLevelEnum RaidLevel,
            string volume_name) args)
        {
            // A null array or a null name returns false without calling the action.
            if (args.array.IsNotNull() && args.volume_name.IsNotNull())
            {
                // The controller is looked up by the array's ControllerId. If TrySingleOrDefault's
                // flag is false, the action is not attempted.
                var (newController, isControllerPersistant) = _controllersModelsFunc.Invoke().
                    TrySingleOrDefault(x => x.Id == args.array.ControllerId);

                if (isControllerPersistant)
                {
                    // The strip size comes from the controller's default for this RAID level over
                    // the array's current disks, not from the caller.
                    var stripSize = newController.GetDefaultStripSize(args.RaidLevel, args.array.Disks);
                    // Subscribing before the action runs means a VolumeCreated event raised during
                    // the call is still collected. On failure this task is left to time out.
                    var eventWaitTask = _eventAwaiter.WaitOnEvent(RstEvents.VolumeCreated, false);

                    // Size is passed as 0, the same value CreateVolumeAction sends when the
                    // requested size equals the maximum.
                    if (await _invoker.TryInvokeAction(() => _action.Invoke(args.volume_name, 0, args.array.Id,
                        args.RaidLevel, stripSize)))
                    {
                        // Only the wait is awaited here. Its bool result is not checked, so
                        // success is judged by the model read below.
                        await eventWaitTask;

                        var (newModel, isModelPersistant) = _arrayModelsFunc.Invoke().TrySingleOrDefault(x => x.Id == args.array.Id);

                        // Success needs the freshly read array and a ContainsUnique match on both
                        // RAID level and name.
                        if (isModelPersistant && newModel.Volumes.ContainsUnique(x => x.RaidLevel == args.RaidLevel &&
                         x.Name == args.volume_name))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        #endregion
    }
}
