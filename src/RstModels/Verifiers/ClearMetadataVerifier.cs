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
    /// Verifier of the ability to clear metadata on disk.
    /// </summary>
    /// <seealso cref="RstInterfaces.Verifiers.IVerifier{RstInterfaces.Components.IDiskModel}" />
    public class ClearMetadataVerifier : IVerifier<IDiskModel>
    {
        #region Private fields

        private bool _hasError;

        private IVerifier<(ControllerFeaturesEnum, uint)> _featuresVerifier;

        private string _errorMessage = string.Empty;
        #endregion Private fields

        #region Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ClearMetadataVerifier"/> class.
        /// </summary>
        /// <param name="featuresVerifier">The features verifier.</param>
        public ClearMetadataVerifier([KeyFilter(VerifiersEnum.ControllerFeatureVerifier)]IVerifier<(ControllerFeaturesEnum, uint)> featuresVerifier)
        {
            _featuresVerifier = featuresVerifier;
        }
        #endregion Constructor

        #region IVerifier implementation

        /// <summary>
        /// Gets a value indicating whether this instance has error.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has error; otherwise, <c>false</c>.
        /// </value>
        public bool HasError
        {
            get { return _hasError; }
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        /// <summary>
        /// Validates the specified disk.
        /// </summary>
        /// <param name="disk">The disk.</param>
        /// <param name="errors">The errors.</param>
        public bool Validate(IDiskModel disk, out IEnumerable<ErrorCode> errors)
        {
            errors = Enumerable.Empty<ErrorCode>();
            _hasError = false;
            // Without the OemIatVmdDdfClear feature on the disk's controller, clearing is refused
            // whatever the disk state.
            if (_featuresVerifier.Validate((ControllerFeaturesEnum.OemIatVmdDdfClear, disk.ControllerId)))
            {
                // Any one condition is enough, so a Ghost disk passes even when it is locked.
                bool isValid = disk.State == DiskStateEnum.Ghost || IsNotLocked(disk) || IsArrayMissing(disk);

                if (!isValid)
                {
                    errors = ErrorCode.InvalidOperation.ForSingle();
                    _hasError = true;
                }

                return isValid;
            }

            errors = ErrorCode.InvalidOperation.ForSingle();
            _hasError = true;
            return false;
        }

        private bool IsArrayMissing(IDiskModel disk)
        {
            // Only the Locked state is excluded here. LockedFailed and LockedOld disks with no
            // array Id and a missing RAID 0 or RAID 1 array still pass.
            return disk.ArrayId == 0 && (disk.Usage == DiskUsageEnum.MissingRaid0Array || disk.Usage == DiskUsageEnum.MissingRaid1Array) && !(disk.State == DiskStateEnum.Locked);
        }

        private bool IsNotLocked(IDiskModel disk)
        {
            // Requires usage Unknown and none of the three locked states.
            return (disk.State != DiskStateEnum.Locked && disk.State != DiskStateEnum.LockedFailed && disk.State != DiskStateEnum.LockedOld && ((disk.Usage == DiskUsageEnum.Unknown)));
        }
        #endregion IVerifier implementation
    }
}
