using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using System;
using System.Linq.Expressions;
using System.Threading.Tasks;
using RST.Types;

namespace RstModels.ActivityManagement.Actions
{
    /// <summary>
    /// Provides volume action logic
    /// </summary>
    public class VolumeAction : BaseAction<IVolumeModel>
    {
        private Func<uint, uint> _action;

        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeAction"/> class.
        /// </summary>
        /// <param name="invoker">The method invoker.</param>
        /// <param name="actionExpression">The expression containing method with parameters.</param>
        public VolumeAction(
            IActionInvoker invoker,
            Expression<Func<uint, uint>> actionExpression) :
            base(invoker, actionExpression.Body)
        {
            // The expression Body goes to the base class; only the compiled delegate is called
            // here.
            _action = actionExpression.Compile();
        }

        /// <inheritdoc cref="BaseAction{T}.InvokeAsyncCore(T)"/>
        protected override async Task<bool> InvokeAsyncCore(IVolumeModel args)
        {
            // Returns false without calling the invoker when the delegate is null. No event is
            // awaited, so true means only that the invoker reported success.
            return _action != null &&
                   await _invoker.TryInvokeAction(() => _action(args.Id));
        }
    }
}
