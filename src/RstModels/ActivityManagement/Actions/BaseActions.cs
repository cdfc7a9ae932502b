/*
 * Exposes the shared invoker's busy state and status notifications, so action groups can be
 * watched without reaching the invoker itself. The event accessors and IsBusy forward through a
 * cast to IActionsStatus.
 */
using System;
using RstInterfaces.ActivityManagement;

namespace RstModels.ActivityManagement.Actions
{
    public abstract class BaseActions : IActionsStatus
    {
        #region Protected Fields

        protected IActionInvoker _actionInvoker;

        #endregion

        #region Ctor

        public BaseActions(IActionInvoker actionInvoker)
        {
            _actionInvoker = actionInvoker;
        }

        #endregion

        #region Events

        /// <summary>
        /// Handlers are attached directly to the invoker's event. The cast throws
        /// InvalidCastException if the invoker does not also implement IActionsStatus.
        /// </summary>
        public event EventHandler StatusChange
        {
            add
            {
                ((IActionsStatus)_actionInvoker).StatusChange += value;
            }

            remove
            {
                ((IActionsStatus)_actionInvoker).StatusChange -= value;
            }
        }

        #endregion

        #region Public Propierties

        /// <summary>
        /// Read live from the invoker on every access. The same cast rule applies as for the event.
        /// </summary>
        public bool IsBusy
        {
            get
            {
                return ((IActionsStatus)_actionInvoker).IsBusy;
            }
        }

        #endregion
    }
}
