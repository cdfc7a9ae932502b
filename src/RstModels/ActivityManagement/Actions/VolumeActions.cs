using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using System.Collections.Generic;
using RST.Types;

namespace RstModels.ActivityManagement.Actions
{
    /// <summary>
    /// Provides access to actions invoked on RAID volumes.
    /// </summary>
    public class VolumeActions : BaseActions, IVolumeActions
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="VolumeActions"/> class.
        /// </summary>
        /// <param name="actionInvoker">The <see cref="IActionInvoker"/> responsible for executing actions.</param>
        /// <param name="deleteVolumeAction">The <see cref="IAction{T}"/>, responsible for executing Delete Volume action.</param>
        /// <param name="initializeVolumeAction">The <see cref="IAction{T}"/>, responsible for executing Initialize Volume action.</param>
        /// <param name="renameVolumeAction">The <see cref="IAction{T}"/>, responsible for executing Rename Volume action.</param>
        /// <param name="setVolumeCachePolicyAction">The <see cref="IAction{T}"/>, responsible for executing Set Volume Cache Policy action.</param>
        /// <param name="verifyVolumeAction">The <see cref="IAction{T}"/>, responsible for executing Verify Volume action.</param>
        /// <param name="volumeExpandAction">The <see cref="IAction{T}"/>, responsible for executing Expand Volume action.</param>
        /// <param name="setVolumeWindowFlushingAction">The <see cref="IAction{T}"/>, responsible for executing Set Volume Window Flushing action.</param>
        /// <param name="cancelVolumeAction">The <see cref="IAction{T}"/>, responsible for executing Cancel Volume action.</param>
        /// <param name="markAsNormalVolumeAction">The <see cref="IAction{T}"/>, responsible for marking volume as normal.</param>
        /// <param name="volumeRaidChangeAction">The <see cref="IAction{T}"/>, responsible for changing raid level on volume.</param>
        /// <param name="rebuildVolumeAction">The <see cref="IAction{T}"/>, responsible for rebuilding a volume.</param>
        public VolumeActions(
            IActionInvoker actionInvoker,
            IAction<IVolumeModel> deleteVolumeAction,
            IAction<IVolumeModel> initializeVolumeAction,
            IAction<(IVolumeModel, string)> renameVolumeAction,
            IAction<(IVolumeModel, VolumeCachePolicyEnum)> setVolumeCachePolicyAction,
            IAction<IVolumeModel> verifyVolumeAction,
            IAction<IVolumeModel> volumeExpandAction,
            IAction<(IVolumeModel, bool)> setVolumeWindowFlushingAction,
            IAction<IVolumeModel> cancelVolumeAction,
            IAction<IVolumeModel> markAsNormalVolumeAction,
            IAction<(IVolumeModel volume, StripSizeEnum stripSize, RaidLevelEnum raidLevel, IEnumerable<IDiskModel> disks)> volumeRaidChangeAction,
            IAction<(IVolumeModel, IDiskModel)> rebuildVolumeAction) :
            base(actionInvoker)
        {
            // Every action is stored exactly as passed, with no null checks.
            DeleteVolumeAction = deleteVolumeAction;
            InitializeVolumeAction = initializeVolumeAction;
            RenameVolumeAction = renameVolumeAction;
            SetVolumeCachePolicyAction = setVolumeCachePolicyAction;
            VerifyVolumeAction = verifyVolumeAction;
            VolumeExpandAction = volumeExpandAction;
            SetVolumeWindowFlushingAction = setVolumeWindowFlushingAction;
            CancelVolumeAction = cancelVolumeAction;
            // The constructor's markAsNormalVolumeAction backs MarkAsNormalAction; the property
            // name drops "Volume".
            MarkAsNormalAction = markAsNormalVolumeAction;
            VolumeRaidChangeAction = volumeRaidChangeAction;
            RebuildVolumeAction = rebuildVolumeAction;
        }

        /// <summary>
        /// Single-argument actions act on the volume alone. The tuple-typed ones carry extra input
        /// alongside it.
        /// </summary>
        public IAction<IVolumeModel> DeleteVolumeAction { get; }

        public IAction<IVolumeModel> InitializeVolumeAction { get; }

        /// <summary>
        /// The string travels with the volume to the rename action.
        /// </summary>
        public IAction<(IVolumeModel, string)> RenameVolumeAction { get; }

        public IAction<(IVolumeModel, VolumeCachePolicyEnum)> SetVolumeCachePolicyAction { get; }

        public IAction<IVolumeModel> VerifyVolumeAction { get; }

        public IAction<IVolumeModel> VolumeExpandAction { get; }

        /// <summary>
        /// The bool travels with the volume to the window flushing action.
        /// </summary>
        public IAction<(IVolumeModel, bool)> SetVolumeWindowFlushingAction { get; }

        public IAction<IVolumeModel> MarkAsNormalAction { get; }

        public IAction<IVolumeModel> CancelVolumeAction { get; }

        /// <summary>
        /// Element names allow volume, stripSize, raidLevel and disks access. This is the same
        /// tuple type VolumeRaidLevelChangeAction is built on.
        /// </summary>
        public IAction<(IVolumeModel volume, StripSizeEnum stripSize, RaidLevelEnum raidLevel, IEnumerable<IDiskModel> disks)> VolumeRaidChangeAction { get; }

        /// <summary>
        /// The disk travels with the volume to the rebuild action.
        /// </summary>
        public IAction<(IVolumeModel, IDiskModel)> RebuildVolumeAction { get; }
    }
}
