using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;

namespace RstModels.ActivityManagement.Actions
{
    /// <summary>
    /// The optane actions.
    /// </summary>
    public class OptaneActions : BaseActions, IOptaneActions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OptaneActions"/> class.
        /// </summary>
        /// <param name="disableOptaneAction">The action that disables the optane.</param>
        /// <param name="enableOptaneAction">The action that enables the optane.</param>
        /// <param name="rebootAction">The action that invokes the reboot.</param>
        /// <param name="actionInvoker">The action invoker.</param>
        public OptaneActions(
            IAction disableOptaneAction,
            IAction<(IDiskModel dataDisk, IDiskModel fastDisk)> enableOptaneAction,
            IAction rebootAction,
            IActionInvoker actionInvoker) : base(actionInvoker)
        {
            // Stored without null checks. Enable takes the data disk first and the fast disk
            // second. Both are IDiskModel, so swapped arguments compile unnoticed.
            DisableOptaneAction = disableOptaneAction;
            EnableOptaneAction = enableOptaneAction;
            RebootAction = rebootAction;
        }

        /// <inheritdoc/>
        public IAction DisableOptaneAction { get; }

        /// <inheritdoc/>
        public IAction<(IDiskModel dataDisk, IDiskModel fastDisk)> EnableOptaneAction { get; }

        /// <inheritdoc/>
        public IAction RebootAction { get; }
    }
}
