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
    /// Verifier of the ability to change RAID type.
    /// </summary>
    class ChangeRaidTypeVerifier : IVerifier<IVolumeModel>
    {
        #region Private fields

        private IVerifier<(IVolumeModel, RaidLevelEnum)> _raidLevelMigrationVerifier;
        private Func<IEnumerable<IArrayModel>> _arraysCreationFunc;
        private Func<IEnumerable<IControllerModel>> _controllerCreationFunc;
        #endregion

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="ChangeRaidTypeVerifier"/> class.
        /// </summary>
        /// <param name="arraysCreationFunc">The arrays creation function.</param>
        /// <param name="controllersCreationFunc">The controllers creation function.</param>
        /// <param name="raidLevelMigrationVerifier">The RAID level migration verifier.</param>
        public ChangeRaidTypeVerifier(
            Func<IEnumerable<IArrayModel>> arraysCreationFunc,
            Func<IEnumerable<IControllerModel>> controllersCreationFunc,
            [KeyFilter(VerifiersEnum.RaidLevelMigrationVerifier)]IVerifier<(IVolumeModel, RaidLevelEnum)> raidLevelMigrationVerifier)
        {
            _arraysCreationFunc = arraysCreationFunc;
            _controllerCreationFunc = controllersCreationFunc;
            _raidLevelMigrationVerifier = raidLevelMigrationVerifier;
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
        public string ErrorMessage { get; private set; }

        /// <summary>
        /// Validates the specified parameter.
        /// </summary>
        /// <param name="param">The parameter (Volume).</param>
        /// <param name="errors">Error codes if any.</param>
        /// <returns>
        ///   <c>true</c> if volume is valid, <c>false</c> if any errors.
        /// </returns>
        public bool Validate(IVolumeModel param, out IEnumerable<ErrorCode> errors)
        {
            // Errors start as InvalidOperation so every failing path returns it; only the success
            // path below replaces it with an empty set.
            errors = ErrorCode.InvalidOperation.ForSingle();
            HasError = false;
            // Both lookups use First, which throws InvalidOperationException when nothing matches.
            // The volume's array and that array's controller must therefore be present. The
            // lookups run before the state check, even for volumes rejected below.
            var array = GetArrayModel(param);
            var controller = GetControllerModel(array);

            // Migration targets are taken from the volume's current RAID level.
            var raidMigrations = controller.GetSupportedMigrations(param.RaidLevel);

            // Only a Normal, non-OEM-reserved volume with a supported RAID level and no pending
            // action may change type.
            if (param.State == VolumeStateEnum.Normal && !param.IsOemReservedVolume && param.IsRaidLevelSupported && !param.IsActionPending)
            {
                // Succeeds on the first target the migration verifier accepts; an empty target
                // list falls through to failure.
                foreach (var raidType in raidMigrations)
                {
                    if (_raidLevelMigrationVerifier.Validate((param, raidType)))
                    {
                        errors = Enumerable.Empty<ErrorCode>();
                        return true;
                    }
                }
            }

            HasError = true;
            return false;
        }

        #endregion IVerifier implementation

        #region Private methods

        private IArrayModel GetArrayModel(IVolumeModel volume)
        {
            return _arraysCreationFunc.Invoke().Where(x => x.Id == volume.ArrayId).First();
        }

        private IControllerModel GetControllerModel(IArrayModel array)
        {
            return _controllerCreationFunc.Invoke().Where(x => x.Id == array.ControllerId).First();
        }

        #endregion Private methods
    }
}
