/*
 * Migrates a volume to a new RAID level and strip size over a given disk set, then confirms the
 * change from the refreshed array list. It starts waiting for the migrate event, invokes the
 * compiled native call with the volume id and disk ids, and on success waits for the event before
 * looking up the volume's array.
 */
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using static RST.Event.RstEvents;
using RST.Types;

namespace RstModels.ActivityManagement.Actions
{
    /// <summary>
    /// Provides change raid level action logic
    /// </summary>
    public class VolumeRaidLevelChangeAction : BaseAction<(IVolumeModel volume, StripSizeEnum stripSize, RaidLevelEnum raidLevel, IEnumerable<IDiskModel> disks)>
    {
        private Func<uint, StripSizeEnum, RaidLevelEnum, List<uint>, uint> _action;
        private Func<IEnumerable<IArrayModel>> _arraysModelsFunc;
        private IEventAsyncAwaiter _eventAwaiter;

        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeRaidLevelChangeAction"/> class.
        /// </summary>
        /// <param name="invoker">The method invoker.</param>
        /// <param name="actionExpression">The expression containing method with parameters.</param>
        /// <param name="eventAwaiter">The event awaiter</param>
        /// <param name="arrayModelsFunc">The function which return array models.</param>
        public VolumeRaidLevelChangeAction(IActionInvoker invoker,
            Expression<Func<uint, StripSizeEnum, RaidLevelEnum, List<uint>, uint>> actionExpression,
            IEventAsyncAwaiter eventAwaiter,
            Func<IEnumerable<IArrayModel>> arrayModelsFunc) : base(invoker, actionExpression?.Body)
        {
            // The base call reads ?.Body, so a null expression survives to this check instead of
            // failing while the base arguments are built.
            actionExpression.ThrowOnNull(nameof(actionExpression));
            _arraysModelsFunc = arrayModelsFunc;
            _eventAwaiter = eventAwaiter;
            _action = actionExpression.Compile();

            _arraysModelsFunc.ThrowOnNull(nameof(_arraysModelsFunc));
            _eventAwaiter.ThrowOnNull(nameof(_eventAwaiter));
            _action.ThrowOnNull(nameof(_action));
        }

        /// <inheritdoc cref="BaseAction{T}.InvokeAsyncCore(T)"/>
        protected override async Task<bool> InvokeAsyncCore((IVolumeModel volume, StripSizeEnum stripSize, RaidLevelEnum raidLevel, IEnumerable<IDiskModel> disks) args)
        {
            if (args.volume.IsNotNull() && args.disks.IsNotNull())
            {
                Task<bool> eventAwatiTask = _eventAwaiter.WaitOnEvent(HST_EVENT_MIGRATE, throwOnTimeout: false, secondsTimeout: 5);
                // Ids are materialized once so the same list goes to the native call and to the
                // membership check afterwards.
                var disksIds = args.disks.Select(x => x.Id).ToList();
                var result = await _invoker.TryInvokeAction(() => _action(args.volume.Id, args.stripSize, args.raidLevel, disksIds));
                if (result)
                {
                    await eventAwatiTask;
                    // The array is found by the volume's ArrayId as passed in, not by the new disk
                    // set.
                    var (array, arrayFound) = _arraysModelsFunc().TrySingleOrDefault(x => x.Id == args.volume.ArrayId);

                    if (arrayFound)
                    {
                        var (volume, volumeFound) = array.Volumes.TrySingleOrDefault(x => x.Id == args.volume.Id);
                        // A null disk collection on the array yields null here and the action
                        // reports false.
                        var arrayDisks = array.Disks?.Select(x => x.Id);
                        if (arrayDisks.IsNotNull())
                        {
                            // Every requested disk must belong to the array: asking for disks 1
                            // and 4 when the array holds 1, 2 and 3 fails.
                            bool areDisksFound = disksIds.All(x => arrayDisks.Contains(x));
                            if (volumeFound && areDisksFound)
                            {
                                // Success means the refreshed volume now reports the requested
                                // strip size and RAID level.
                                return volume.StripSize == args.stripSize &&
                                       volume.RaidLevel == args.raidLevel;
                            }
                        }
                    }
                }
            }

            return false;
        }
    }
}
