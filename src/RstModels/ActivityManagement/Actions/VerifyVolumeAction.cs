/*
 * Starts verification of a volume through an invoked native call, then confirms it by waiting for
 * the verify event and checking the refreshed volume list for a verifying state. The repair flag
 * sent with the call is worked out from the volume's RAID level and flags, and success needs both
 * the call to succeed and the state check to pass.
 */
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstUtils;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using static RST.Event.RstEvents;
using RST.Types;

namespace RstModels.ActivityManagement.Actions
{
    /// <summary>
    /// Provides volume verification logic
    /// </summary>
    public class VerifyVolumeAction : BaseAction<IVolumeModel>
    {
        /// <summary>
        /// Takes the volume id and whether to repair; built by compiling the constructor's
        /// expression, whose body also goes to the base class.
        /// </summary>
        private Func<uint, bool, uint> _action;
        private IEventAsyncAwaiter _eventAwaiter;
        private Func<System.Collections.Generic.IEnumerable<IVolumeModel>> _volumeModelsFunc;

        /// <summary>
        /// Initializes a new instance of the <see cref="VerifyVolumeAction"/> class.
        /// </summary>
        /// <param name="invoker">The method invoker.</param>
        /// <param name="actionExpression">The expression containing method with parameters.</param>
        /// <param name="eventAwaiter">The event awaiter.</param>
        /// <param name="volumeModelsFunc">The function which return available volume models.</param>
        public VerifyVolumeAction(IActionInvoker invoker, Expression<Func<uint, bool, uint>> actionExpression,
            IEventAsyncAwaiter eventAwaiter,
            Func<System.Collections.Generic.IEnumerable<IVolumeModel>> volumeModelsFunc) :
            base(invoker, actionExpression.Body)
        {
            _action = actionExpression.Compile();
            _eventAwaiter = eventAwaiter;
            _volumeModelsFunc = volumeModelsFunc;

            _action.ThrowOnNull(nameof(_action));
            _eventAwaiter.ThrowOnNull(nameof(_eventAwaiter));
            _volumeModelsFunc.ThrowOnNull(nameof(_volumeModelsFunc));
        }

        /// <inheritdoc cref="BaseAction{T}.InvokeAsyncCore(T)"/>
        protected override async Task<bool> InvokeAsyncCore(IVolumeModel args)
        {
            if (args.IsNotNull())
            {
                // The wait starts before the call so an event raised while it runs is not missed;
                // it gives up after five seconds without throwing.
                Task<bool> awaitEventTask = _eventAwaiter.WaitOnEvent(HST_EVENT_VERIFY_VOLUME, throwOnTimeout: false, secondsTimeout: 5);

                var result = await _invoker.TryInvokeAction(() => _action(args.Id, CanRepair(args)));
                if (result)
                {
                    // The event's outcome is ignored; after a timeout the volume list is still
                    // checked.
                    await awaitEventTask;
                    var (volume, volumeFound) = _volumeModelsFunc().TrySingleOrDefault(x => x.Id == args.Id);
                    if (volumeFound && (volume.State == VolumeStateEnum.VOLUME_STATE_VERIFY || volume.State == VolumeStateEnum.VOLUME_STATE_VERIFY_AND_FIX))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True only for a supported RAID level that is not OEM reserved and is RAID 1, 10 or 5; a
        /// RAID 0 volume is therefore verified without repair.
        /// </summary>
        private bool CanRepair(IVolumeModel model)
        {
            if (model.IsRaidLevelSupported && !model.IsOemReservedVolume && CheckRaidLevel(model.RaidLevel))
            {
                return true;
            }

            return false;
        }

        private bool CheckRaidLevel(RaidLevelEnum volumeRaidLevel)
        {
            return volumeRaidLevel == RaidLevelEnum.RAID_LEVEL_1 ||
                   volumeRaidLevel == RaidLevelEnum.RAID_LEVEL_10 ||
                   volumeRaidLevel == RaidLevelEnum.RAID_LEVEL_5;
        }
    }
}
