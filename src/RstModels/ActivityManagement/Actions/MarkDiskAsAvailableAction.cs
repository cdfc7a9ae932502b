/*
 * Takes a disk out of spare use and confirms the change by reading the disk list again. A
 * disk-notification wait is started before the compiled call, and that wait is awaited only when
 * the call succeeds. Success means the disk is found by Id and its Usage is anything other than
 * Spare.
 */
using RST.Event;
using RST.Types;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstModels.ActivityManagement;
using RstUtils;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement.Actions
{
    public class MarkDiskAsAvailableAction : BaseAction<IDiskModel>
    {
        private Func<uint, uint> _action;
        private Func<IEnumerable<IDiskModel>> _diskModelsFunc;
        private IEventAsyncAwaiter _eventAwaiter;

        /// <summary>
        /// The event awaiter comes last in this constructor's parameter order, unlike the volume
        /// actions, which take it before the models delegate.
        /// </summary>
        public MarkDiskAsAvailableAction(IActionInvoker invoker, Expression<Func<uint, uint>> actionExpression, Func<IEnumerable<IDiskModel>> diskModelsFunc, IEventAsyncAwaiter eventAwaiter) : base(invoker, actionExpression.Body)
        {
            _eventAwaiter = eventAwaiter;
            _diskModelsFunc = diskModelsFunc;
            _action = actionExpression.Compile();
            _eventAwaiter.ThrowOnNull(nameof(_eventAwaiter));
            _diskModelsFunc.ThrowOnNull(nameof(_diskModelsFunc));
            _action.ThrowOnNull(nameof(_action));
        }

        protected override async Task<bool> InvokeAsyncCore(IDiskModel args)
        {
            // Passed as the third argument of WaitOnEvent, and named here as a limit in seconds.
            const int maxTimeoutInSeconds = 5;
            // Besides the disk, the fields are checked again at call time. If any of them is null,
            // the method returns false without starting a wait.
            if (args.IsNotNull() && _action.IsNotNull() && _eventAwaiter.IsNotNull() && _diskModelsFunc.IsNotNull())
            {
                var eventWaitTask = _eventAwaiter.WaitOnEvent(RstEvents.RstDiskNotification, false, maxTimeoutInSeconds);
                var result = await _invoker.TryInvokeAction(() => _action(args.Id));
                if (result)
                {
                    await eventWaitTask;
                    var (disk, diskFound) = _diskModelsFunc().TrySingleOrDefault(x => x.Id == args.Id);
                    // Any usage other than Spare is accepted, so the check proves only that the
                    // disk left spare use, not which usage it now has.
                    return diskFound && disk.Usage != DiskUsageEnum.Spare;
                }
            }
            return false;
        }
    }
}
