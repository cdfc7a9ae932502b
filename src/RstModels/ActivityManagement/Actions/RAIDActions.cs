using RstInterfaces.ActivityManagement;
using RstInterfaces.RAID;

namespace RstModels.ActivityManagement.Actions
{
    /// <summary>
    ///     Provides access to RAID actions.
    /// </summary>
    public class RAIDActions : BaseActions, IRAIDActions
    {
        /// <summary>
        ///     Initializes a new instance of the <see cref="RAIDActions" /> class.
        /// </summary>
        /// <param name="createVolumeAction">The <see cref="CreateVolumeAction" /> responsible for creation of the new RAID Volume .</param>
        /// <param name="actionInvoker">The <see cref="IActionInvoker" /> responsible for executing actions.</param>
        public RAIDActions(
            IAction<IRAIDDataModel> createVolumeAction,
            IActionInvoker actionInvoker) : base(actionInvoker)
        {
            // Stored without a null check. The invoker goes to BaseActions, like every other
            // action set here.
            CreateVolumeAction = createVolumeAction;
        }

        /// <inheritdoc />
        public IAction<IRAIDDataModel> CreateVolumeAction { get; }
    }
}
