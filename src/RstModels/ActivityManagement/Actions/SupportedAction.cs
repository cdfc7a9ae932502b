/*
 * Base for every action. It keeps the expression body of the device call and answers IsSupported
 * by passing that body to the invoker's CheckActionSupport.
 */
using RstInterfaces.ActivityManagement;
using RstUtils;
using System.Linq.Expressions;

namespace RstModels.ActivityManagement.Actions
{
    public abstract class SupportedAction : ISupportedAction
    {
        #region Protected Fields

        protected IActionInvoker _invoker;

        protected Expression _actionBody;

        #endregion
        #region Ctor

        public SupportedAction(IActionInvoker invoker, Expression actionBody = null)
        {
            _actionBody = actionBody;

            _invoker = invoker;
            _invoker.ThrowOnNull(nameof(_invoker));
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Recomputed on each get, so it follows the current system model rather than the state at
        /// construction. A null body is always unsupported.
        /// </summary>
        public virtual bool IsSupported
        {
           get
           {
                return !_actionBody.IsNull() && _invoker.CheckActionSupport(_actionBody);
           }
        }

        #endregion
    }
}
