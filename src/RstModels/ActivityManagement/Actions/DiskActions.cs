using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;

namespace RstModels.ActivityManagement.Actions
{
    /// <summary>
    ///     Provides access to actions invoked to physical disks.
    /// </summary>
    public class DiskActions : BaseActions, IDiskActions
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="DiskActions" /> class.
        /// </summary>
        /// <param name="markAsAvailable">The <see cref="IAction" /> responsible for executing Mark As Available action.</param>
        /// <param name="markAsSpare">The <see cref="IAction" /> responsible for executing Mark As Spare action.</param>
        /// <param name="clearMetadata">The <see cref="IAction" /> responsible for executing Clear Metadata action.</param>
        /// <param name="suppressSmart">The <see cref="IAction" /> responsible for executing Suppress SMART action.</param>
        /// <param name="safeDeviceRemoval">The <see cref="IAction" /> responsible for executing Safe Device Removal action.</param>
        /// <param name="rebootAction">The <see cref="IAction" /> responsible for executing Reboot System action.</param>
        /// <param name="actionInvoker">The <see cref="IActionInvoker" /> responsible for executing actions.</param>
        public DiskActions(
            IAction<IDiskModel> markAsAvailable,
            IAction<IDiskModel> markAsSpare,
            IAction<IDiskModel> clearMetadata,
            IAction<IDiskModel> suppressSmart,
            IAction<IDiskModel> safeDeviceRemoval,
            IAction rebootAction,
            IActionInvoker actionInvoker) : base(actionInvoker)
        {
            // Actions are stored as passed, with no null checks. A missing one shows up only as a
            // null property.
            MarkAsAvailable = markAsAvailable;
            MarkAsSpare = markAsSpare;
            ClearMetadata = clearMetadata;
            SuppressSmart = suppressSmart;
            SafeDeviceRemoval = safeDeviceRemoval;
            // Reboot takes no disk argument, unlike the per-disk actions above.
            Reboot = rebootAction;
        }

        /// <inheritdoc />
        public IAction<IDiskModel> MarkAsAvailable { get; }

        /// <inheritdoc />
        public IAction<IDiskModel> MarkAsSpare { get; }

        /// <inheritdoc />
        public IAction<IDiskModel> ClearMetadata { get; }

        /// <inheritdoc />
        public IAction<IDiskModel> SuppressSmart { get; }

        /// <inheritdoc />
        public IAction<IDiskModel> SafeDeviceRemoval { get; }

        /// <inheritdoc />
        public IAction Reboot { get; }
    }
}
