using System;

namespace RstInterfaces.ActivityManagement
{
    /// <summary>
    /// Tells whether an action is running.
    /// </summary>
    public interface IActionsStatus
    {
        /// <summary>
        /// Raised when IsBusy may have changed; read IsBusy again inside the handler.
        /// </summary>
        event EventHandler StatusChange;

        bool IsBusy { get; }
    }
}
