/*
 * Creates a volume from an IRAIDDataModel once every required field is present. It translates a
 * missing preservation disk to id 0 and a maximum-size request to size 0, then calls the compiled
 * action through the invoker. After the VolumeCreated wait, it re-reads the volumes. Success means
 * exactly one volume matches the requested name, RAID level and strip size, as
 * TrySingleOrDefault's flag reports.
 */
using RST.Event;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstInterfaces.RAID;
using RST.Types;
using RstUtils;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement.Actions
{
    public class CreateVolumeAction : BaseAction<IRAIDDataModel>
    {
        #region Private Fields

        private IEventAsyncAwaiter _eventAwaiter;

        private Func<string, ulong, System.Collections.Generic.List<uint>, uint, RaidLevelEnum,
            StripSizeEnum, uint> _action;

        private Func<System.Collections.Generic.IEnumerable<IVolumeModel>> _volumeModelsFunc;

        #endregion

        #region Ctor

        public CreateVolumeAction(IActionInvoker invoker,
            IEventAsyncAwaiter eventAwaiter, 
            System.Linq.Expressions.Expression<Func<string, ulong, System.Collections.Generic
            .List<uint>, uint, RaidLevelEnum, StripSizeEnum, uint>> actionExpression,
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

        protected override async Task<bool> InvokeAsyncCore(IRAIDDataModel args)
        {
            if( CanCreateVolume(args) )
            {
                // Without a preservation disk, id 0 is sent.
                var preservedDiskId = 0u;
                var size = args.VolumeSize.Value;

                if(args.PreservationDisk != null)
                {
                    preservedDiskId = args.PreservationDisk.Id;
                }

                // A request for the full available size is sent as 0. For example, a VolumeSize of
                // 500 with a MaxVolumeSize of 500 sends 0, while 300 sends 300.
                if(args.VolumeSize.Value == args.MaxVolumeSize.Value)
                {
                    size = 0;
                }

                // Subscribing before the action means a VolumeCreated raised during the call is
                // still caught. If the action fails, the wait task is left to time out.
                var eventAwaitTask = _eventAwaiter.WaitOnEvent(RstEvents.VolumeCreated, false);

                if(await _invoker.TryInvokeAction(() => _action(args.VolumeName, size, args.SelectedDisks.Select(x => x.Id).ToList(),
                    preservedDiskId, args.RaidLevel.Value, args.StripSize.Value)))
                {
                    // The wait's bool is not checked, so a timeout still proceeds to the volume
                    // lookup.
                    await eventAwaitTask;

                    // The lookup runs on a fresh read, because the created volume has no id in
                    // args to match on.
                    var (newModel, isModelPersistant) = _volumeModelsFunc.Invoke().TrySingleOrDefault(x =>
                    x.Name == args.VolumeName && x.RaidLevel == args.RaidLevel &&
                    x.StripSize == args.StripSize);

                    return isModelPersistant;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns true only when the model, VolumeSize, MaxVolumeSize, VolumeName, StripSize, a
        /// non-empty SelectedDisks and RaidLevel are all present. These are exactly the values
        /// read, with .Value and without further checks, in InvokeAsyncCore.
        /// </summary>
        private bool CanCreateVolume(IRAIDDataModel model)
        {
            if( model.IsNotNull() )
            {
                if( model.VolumeSize.HasValue )
                {
                    if( model.MaxVolumeSize.HasValue && model.VolumeName.IsNotNull() )
                    {
                        if( model.StripSize.HasValue && model.SelectedDisks.IsNotNull() &&
                            model.SelectedDisks.Count() > 0 )
                        {
                            if( model.RaidLevel.HasValue )
                            {
                                return true;
                            }
                        }
                    }
                }
            }

            return false;
        }

        #endregion
    }
}
