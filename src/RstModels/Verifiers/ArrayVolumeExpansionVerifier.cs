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
    /// Verifier of the ability to add Volume to Array.
    /// </summary>
    /// <seealso cref="RstInterfaces.Verifiers.IVerifier{RstInterfaces.Components.IArrayModel}" />
    public class ArrayVolumeExpansionVerifier : IVerifier<IArrayModel>
    {
        #region Private fields

        private IVerifier<(IArrayModel, RaidLevelEnum)> _raidToArrayVerifier;

        private Func<IEnumerable<IControllerModel>> _controllerModelsFunc;

        #endregion Private fields

        #region Public Constructor

        /// <summary>
        /// Initializes a new instance of the <see cref="ArrayVolumeExpansionVerifier" /> class.
        /// </summary>
        /// <param name="controllerModelsFunc">The controller models function.</param>
        /// <param name="raidToArrayVerifier">The RAID to array verifier.</param>
        public ArrayVolumeExpansionVerifier(
            Func<IEnumerable<IControllerModel>> controllerModelsFunc,
            [KeyFilter(VerifiersEnum.RaidToArrayCompatibilityVerifier)]IVerifier<(IArrayModel, RaidLevelEnum)> raidToArrayVerifier)
        {
            _controllerModelsFunc = controllerModelsFunc;
            _raidToArrayVerifier = raidToArrayVerifier;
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
        /// <param name="param">The parameter (Array).</param>
        /// <param name="errors">Error codes if any.</param>
        /// <returns>
        ///   <c>true</c> if array is valid, <c>false</c> if any errors.
        /// </returns>
        public bool Validate(IArrayModel param, out IEnumerable<ErrorCode> errors)
        {
            // A missing controller, a duplicate Id or a failing controller source all come back as
            // null here, and that makes validation fail.
            var controller = GetController(param);

            // All checks must hold. Free size must be strictly above 2147483648 (1UL << 31), so
            // exactly that value fails. The volume limit is strict too: with 2 volumes per array
            // supported, an array holding 1 volume passes and one holding 2 fails.
            if (controller != null && controller.RemainingVolumeSlots > 0 
                && controller.VolumesPerArraySupported > param.NumberOfVolumes
                && param.FreeSize > 2147483648UL
                && CheckIfAnyVolumeToAdd(controller, param))
            {
                HasError = false;
                errors = Enumerable.Empty<ErrorCode>();
                return true;
            }

            // ErrorMessage is never set, so callers get only the InvalidOperation code.
            HasError = true;
            errors = ErrorCode.InvalidOperation.ForSingle();
            return false;
        }
        #endregion IVerifier implementation

        #region Private methods

        private IControllerModel GetController(IArrayModel array)
        {
            try
            {
                // SingleOrDefault throws when two controllers share the Id; the catch below turns
                // that, and any failure of the source, into null.
                return _controllerModelsFunc.Invoke().SingleOrDefault(x => x.Id == array.ControllerId);
            }
            catch
            {
                return null;
            }
        }

        private bool CheckIfAnyVolumeToAdd(IControllerModel controller, IArrayModel array)
        {
            // Passes if the RAID-to-array verifier accepts at least one RAID level the controller
            // supports. It stops at the first accepted level and fails on an empty list.
            return controller.GetControllerSupportedRaidLevels().Any(x => _raidToArrayVerifier.Validate((array, x)));
        }
        #endregion Private methods
    }
}
