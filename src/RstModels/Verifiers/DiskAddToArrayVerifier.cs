namespace RstModels.Verifiers
{
    using System.Collections.Generic;
    using global::Autofac.Features.AttributeFilters;
    using RstInterfaces.Components;
    using RstInterfaces.Exceptions;
    using RstInterfaces.Verifiers;
    using RstUtils;
    using RstUtils.Verifiers;
    using System.Linq;

    /// <summary>
    /// Verifier of the ability to add Disk to Array.
    /// </summary>
    /// <seealso cref="RstInterfaces.Verifiers.IVerifier{System.ValueTuple{RstInterfaces.Components.IArrayModel, RstInterfaces.Components.IDiskModel}}" />
    public class DiskAddToArrayVerifier : IVerifier<(IArrayModel, IDiskModel)>
    {
        #region Private fields

        private IVerifier<IDiskModel> _diskForRaidVerifier;

        private IVerifier<(IDiskModel, IEnumerable<IDiskModel>)> _diskCompatibilityWithDiskSetVerifier;
        #endregion Private filds

        #region Public Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DiskAddToArrayVerifier"/> class.
        /// </summary>
        /// <param name="diskForRaidVerifier">The disk for RAID verifier.</param>
        /// <param name="diskCompatibilityWithDiskSetVerifier">The disk compatibility with disk set verifier.</param>
        public DiskAddToArrayVerifier(
            [KeyFilter(VerifiersEnum.DiskForRaidVerifier)]IVerifier<IDiskModel> diskForRaidVerifier,
            [KeyFilter(VerifiersEnum.DiskCompatibilityWithDisksSetVerifier)]IVerifier<(IDiskModel, IEnumerable<IDiskModel>)> diskCompatibilityWithDiskSetVerifier)
        {
            _diskForRaidVerifier = diskForRaidVerifier;
            _diskCompatibilityWithDiskSetVerifier = diskCompatibilityWithDiskSetVerifier;
        }


        #endregion Public Constructor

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
            // Always empty; failures are reported only through HasError and the error code.
            get { return string.Empty; }
        }

        /// <summary>
        /// Validates the specified parameter.
        /// </summary>
        /// <param name="param">The parameter (Array, Disk).</param>
        /// <param name="errors">Error codes if any.</param>
        /// <returns>
        ///   <c>true</c> if disk is valid, <c>false</c> if any errors.
        /// </returns>
        public bool Validate((IArrayModel, IDiskModel) param, out IEnumerable<ErrorCode> errors)
        {
            errors = Enumerable.Empty<ErrorCode>();
            HasError = false;

            // System disks are refused before either nested verifier runs. After that the disk is
            // checked on its own, then against the array's current disks, then against the array's
            // size and controller, and last against its volumes.
            if (!param.Item2.IsSystemDisk
                && _diskForRaidVerifier.Validate(param.Item2)
                && _diskCompatibilityWithDiskSetVerifier.Validate((param.Item2, param.Item1.Disks))
                && CheckArrayCompatibility(param.Item1, param.Item2)
                && CheckVolumeAcceleration(param.Item1.Volumes, param.Item2))
            {
                return true;
            }

            HasError = true;
            errors = ErrorCode.InvalidOperation.ForSingle();
            return false;
        }
        #endregion IVerifier implementation

        #region Private methods

        private bool CheckVolumeAcceleration(IEnumerable<IVolumeModel> volumes, IDiskModel disk)
        {
            // A non-SSD disk always passes, and an array without volumes passes for any disk.
            foreach (var volume in volumes)
            {
                if (disk.IsSsd)
                {
                    // An SSD is refused when any volume is accelerated or its acceleration is
                    // unknown (null). It is accepted only if every volume reports false.
                    if (volume.IsAccelerated == null || volume.IsAccelerated.Value)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private bool CheckArrayCompatibility(IArrayModel array, IDiskModel disk)
        {
            // The disk must be at least the array's minimum disk size and sit on the same
            // controller; a 500 disk for a MinDiskSize of 500 passes.
            return disk.TotalSize >= array.MinDiskSize && disk.ControllerId == array.ControllerId;
        }
        #endregion Private methods
    }
}
