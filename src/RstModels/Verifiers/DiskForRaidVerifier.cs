namespace RstModels.Verifiers
{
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
    /// Verifier of the disk (if can be used in the arrays).
    /// </summary>
    public class DiskForRaidVerifier : IVerifier<IDiskModel>
    {
        #region Private fields

        private IVerifier<(ControllerFeaturesEnum, uint)> _featureVerifier;
        #endregion Private fields

        #region Public Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="DiskForRaidVerifier"/> class.
        /// </summary>
        /// <param name="featureVerifier">The feature verifier.</param>
        public DiskForRaidVerifier([KeyFilter(VerifiersEnum.ControllerFeatureVerifier)]IVerifier<(ControllerFeaturesEnum, uint)> featureVerifier)
        {
            HasError = false;
            _featureVerifier = featureVerifier;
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
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Validates the specified parameter.
        /// </summary>
        /// <param name="param">The parameter (Disk).</param>
        /// <param name="errors">Error codes if any.</param>
        /// <returns>
        ///   <c>true</c> if disk is valid, <c>false</c> if any errors.
        /// </returns>
        public bool Validate(IDiskModel param, out IEnumerable<ErrorCode> errors)
        {
            errors = Enumerable.Empty<ErrorCode>();
            // Reset on every call, so the result reflects only this disk.
            HasError = false;

            // A disk is refused if it already belongs to an array (ArrayId not 0), is not
            // Available, has a usage other than Data, fails the large-disk rule, or is one of the
            // two TetonGlacier cache-memory hybrid types.
            if (param.ArrayId != 0
                || param.State != DiskStateEnum.Available
                || param.Usage != DiskUsageEnum.Data
                || !CheckTwoTBDiskSupport(param)
                || this.IsTetonGlacier(param))
            {
                errors = ErrorCode.InvalidOperation.ForSingle();
                HasError = true;
            }

            // The return value is always the inverse of HasError.
            return !HasError;
        }
        #endregion IVerifier implementation

        #region Private methods
        private bool CheckTwoTBDiskSupport(IDiskModel model)
        {
            // Applies only to disks strictly larger than TwoTiB; a disk of exactly that size needs
            // no feature.
            if (model.TotalSize > RstModelsConstants.TwoTiB)
            {
                // Large disks need large-metadata support on their controller, and system disks
                // also need cross-metadata support.
                if (!_featureVerifier.Validate((ControllerFeaturesEnum.DiskLargerThenTwoTiBLargeMetadata, model.ControllerId)))
                {
                    return false;
                }

                if (model.IsSystemDisk && !_featureVerifier.Validate((ControllerFeaturesEnum.DiskLargerThenTwoTiBCrossMetadata, model.ControllerId)))
                {
                    return false;
                }
            }

            return true;
        }

        private bool IsTetonGlacier(IDiskModel disk)
        {
            return disk.HybridNvmeDiskType == HybridNvmeDiskType.TetonGlacierTlcCacheMemory || disk.HybridNvmeDiskType == HybridNvmeDiskType.TetonGlacierSlcCacheMemory;
        }
        #endregion Private methods
    }
}
