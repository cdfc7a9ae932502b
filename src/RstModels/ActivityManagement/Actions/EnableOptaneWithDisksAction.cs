/*
 * Asks the storage stack to enable caching that pairs a data disk with a fast disk, then waits for
 * a cache notification once the call succeeds. The result is the invoker's success flag alone. No
 * disk state is read back afterwards, so a successful call counts as success even if the
 * notification never arrives.
 */
using RST.Event;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstUtils;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement.Actions
{
    public class EnableOptaneWithDisksAction : BaseAction<(IDiskModel dataDisk, IDiskModel fastDisk)>
    {
        private Func<uint, uint, uint> _action;
        private IEventAsyncAwaiter _eventAwaiter;

        /// <summary>
        /// The base receives only the expression body. The compiled delegate is what actually runs,
        /// with the two disk Ids in data-then-fast order.
        /// </summary>
        public EnableOptaneWithDisksAction(IActionInvoker invoker, Expression<Func<uint, uint, uint>> actionExpression, IEventAsyncAwaiter eventAwaiter) : base(invoker, actionExpression.Body)
        {
            _action = actionExpression.Compile();
            _eventAwaiter = eventAwaiter;
        }

        protected override async Task<bool> InvokeAsyncCore((IDiskModel dataDisk, IDiskModel fastDisk) args)
        {
            if (args.dataDisk.IsNotNull() && args.fastDisk.IsNotNull())
            {
                // The wait is started before the call so that a notification raised while the call
                // is running can still complete it.
                var eventWaitTask = _eventAwaiter.WaitOnEvent(RstEvents.RstCacheNotification, false, 5u);
                var result = await _invoker.TryInvokeAction(() => _action(args.dataDisk.Id, args.fastDisk.Id));
                if (result)
                {
                    await eventWaitTask;
                }
                return result;
            }
            return false;
        }
    }
}
