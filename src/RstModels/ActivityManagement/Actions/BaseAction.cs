/*
 * Provides the two action bases. Each inherits the support check from SupportedAction and refuses
 * to run when the invoker reports the action unsupported. The generic base leaves the work to
 * InvokeAsyncCore in subclasses. The parameterless one compiles a Func<uint> expression and runs
 * it through the invoker's TryInvokeAction.
 */
using RstInterfaces.ActivityManagement;
using RstUtils;
using System.Threading.Tasks;

namespace RstModels.ActivityManagement.Actions
{
    public abstract class BaseAction<T> : SupportedAction, IAction<T>
    {
        #region Ctor

        protected abstract Task<bool> InvokeAsyncCore(T args);

        /// <summary>
        /// The expression body defaults to null, in which case IsSupported is always false and
        /// InvokeAsyc never reaches InvokeAsyncCore.
        /// </summary>
        public BaseAction(IActionInvoker invoker, System.Linq.Expressions.Expression actionBody = null) 
            : base(invoker, actionBody)
        {
            _invoker = invoker;
            _invoker.ThrowOnNull(nameof(_invoker));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// The &amp;&amp; short-circuits, so an unsupported action returns false without touching
        /// the device.
        /// </summary>
        public async Task<bool> InvokeAsyc(T args)
        {
            return IsSupported && await InvokeAsyncCore(args);
        }

        #endregion
    }

    public class BaseAction : SupportedAction, IAction
    {
        #region Private Fields

        private System.Func<uint> _action;

        #endregion

        #region Ctor

        public BaseAction(IActionInvoker invoker, 
                          System.Linq.Expressions.Expression<System.Func<uint>> actionExpression)
            : base(invoker, actionExpression.Body)
        {
            actionExpression.ThrowOnNull("actionExpression");

            // Compiled once here. The body of the same expression is kept by SupportedAction for
            // the support check.
            _action = actionExpression.Compile();

            _action.ThrowOnNull("_action");
        }

        #endregion

        #region Public Methods

        public async Task<bool> InvokeAsync()
        {
            // Success is exactly TryInvokeAction's result, with no event wait or model re-check.
            return IsSupported && await _invoker.TryInvokeAction(() => _action.Invoke());
        }

        #endregion
    }
}
