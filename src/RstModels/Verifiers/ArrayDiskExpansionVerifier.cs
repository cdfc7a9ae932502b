namespace RstModels.Verifiers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using global::Autofac.Features.AttributeFilters;
    using RST.Types;
    using RstInterfaces.Components;
    using RstInterfaces.Exceptions;
    using RstInterfaces.Verifiers;
    using RstUtils;
    using RstUtils.Verifiers;

    /// <summary>
    /// Verifier of the ability to add Disk to Array.
    /// </summary>
    /// <seealso cref="IVerifierBase" />
    /// <seealso cref="RstInterfaces.Verifiers.IVerifier{RstInterfaces.Components.IArrayModel}" />
    public class ArrayDiskExpansionVerifier : IVerifier<IArrayModel>
    {
        #region Private fields

        private IVerifier<(IArrayModel, IDiskModel)> _diskAddToArrayVerifier;

        private Func<IEnumerable<IControllerModel>> _controllersModelsFunc;

        private Func<IEnumerable<IDiskModel>> _disksModelsFunc;
        #endregion Private fields

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayDiskExpansionVerifier"/> class.
        /// </summary>
        /// <param name="controllersModelsFunc">The controllers models function.</param>
        /// <param name="disksModelsFunc">The disks models function.</param>
        /// <param name="diskAddToArrayVerifier">The disk add to array verifier.</param>
        public ArrayDiskExpansionVerifier(
            Func<IEnumerable<IControllerModel>> controllersModelsFunc,
            Func<IEnumerable<IDiskModel>> disksModelsFunc,
            [KeyFilter(VerifiersEnum.DiskAddToArrayVerifier)]IVerifier<(IArrayModel, IDiskModel)> diskAddToArrayVerifier)
        {
            _controllersModelsFunc = controllersModelsFunc;
            _disksModelsFunc = disksModelsFunc;
            _diskAddToArrayVerifier = diskAddToArrayVerifier;
        }
        #endregion Constructor

        #region IVerifier implementation

        /// <summary>
        /// Gets a value indicating whether this instance has error.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has error; otherwise, <c>false</c>.
        /// </value>
        public bool HasError { get; private set; }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage
        {
            // Always empty; failures are reported through the errors output of Validate.
            get { return string.Empty; }
        }

        /// <summary>
        /// Validates the specified parameter.
        /// </summary>
        /// <param name="param">The parameter (Array).</param>
        /// <param name="errors">Error codes if any.</param>
        /// <returns>
        ///   <c>true</c> if array is valid, <c>false</c> if any errors.
        /// </returns>
        public bool Validate(IArrayModel param, out IEnumerable<ErrorCode> errors)
        {
            errors = Enumerable.Empty<ErrorCode>();
            // State is reset on each call because one instance serves many arrays.
            HasError = false;
            var controller = _controllersModelsFunc.Invoke().FindUnique(x => x.Id == param.ControllerId);
            var diskCount = param.Disks.Count();

            // The array is full when its disk count reaches the controller's per-array limit.
            // Example: limit 6 with 6 disks is rejected.
            if (controller.DisksPerArraySupported <= diskCount)
            {
                errors = ErrorCode.InvalidOperation.ForSingle();
                HasError = true;
                return false;
            }

            // An array without volumes passes this check.
            if (!CheckIfAllVolumesCanBeExpandedWithDisks(param.Volumes, controller, diskCount))
            {
                errors = ErrorCode.InvalidOperation.ForSingle();
                HasError = true;
                return false;
            }

            // Needs at least one disk that the pair verifier accepts for this array.
            if (!CheckIfAnyDiskToAdd(param))
            {
                HasError = true;
                errors = ErrorCode.InvalidOperation.ForSingle();
                return false;
            }

            // HasError is false on this path, so this returns true.
            return !this.HasError;
        }
        #endregion IVerifier implementation

        #region Private methods

        /// <summary>
        /// diskCout is the array's current disk count. Each volume must be Normal, not OEM
        /// reserved, Raid1 or Volume, and below its level's maximum. Example: a level maximum of 2
        /// with 2 disks blocks expansion.
        /// </summary>
        private bool CheckIfAllVolumesCanBeExpandedWithDisks(
            IEnumerable<IVolumeModel> volumes,
            IControllerModel controller,
            int diskCout)
        {
            foreach (var volume in volumes)
            {
                if (volume.State != VolumeStateEnum.Normal
                    || volume.IsOemReservedVolume
                    || !CheckIfRaidLevelCanBeExpandedWithDisk(volume.RaidLevel)
                    || controller.GetMaximumDiskAmount(volume.RaidLevel) <= diskCout)
                {
                    return false;
                }
            }

            return true;
        }

        private bool CheckIfAnyDiskToAdd(IArrayModel array)
        {
            return _disksModelsFunc.Invoke().Any(x => _diskAddToArrayVerifier.Validate((array, x)));
        }

        private bool CheckIfRaidLevelCanBeExpandedWithDisk(RaidLevelEnum raidLevel)
        {
            // Only these two levels can take another disk.
            return raidLevel == RaidLevelEnum.Raid1 || raidLevel == RaidLevelEnum.Volume;
        }
        #endregion Private methods
    }
}
