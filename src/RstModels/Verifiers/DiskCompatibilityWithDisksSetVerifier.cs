/*
 * Decides whether one disk may join a set of disks, returning false with an InvalidOperation code
 * on most refusals. Validate first rejects a candidate whose preboot visibility is unknown, then
 * applies a size rule that differs for system or Elastic candidates versus ordinary ones, and
 * finally requires every disk in the set to match the candidate. The controller lookup and feature
 * check that decide whether external/internal placement must also match run once per call, before
 * the per-disk comparison. HasError and ErrorMessage are fixed, so results come only from the
 * return value and the errors output.
 */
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
    /// Verifier to check if disks can be in one array.
    /// </summary>
    /// <seealso cref="RstInterfaces.Verifiers.IVerifier{System.ValueTuple{RstInterfaces.Components.IDiskModel, System.Collections.Generic.IEnumerable{RstInterfaces.Components.IDiskModel}}}" />
    public class DiskCompatibilityWithDisksSetVerifier : IVerifier<(IDiskModel, IEnumerable<IDiskModel>)>
    {
        #region Private fields

        /// <summary>
        /// Supplies the controller list afresh on each invocation; read only to find the candidate
        /// disk's controller.
        /// </summary>
        private Func<IEnumerable<IControllerModel>> _controllersModelsFunc;

        /// <summary>
        /// Asked whether the candidate's controller supports the disk location feature.
        /// </summary>
        private IVerifier<(ControllerFeaturesEnum, uint)> _controllerFeatureVerifier;
        #endregion Private fields

        #region Constructor
        /// <summary>
        /// Initializes a new instance of the <see cref="DiskCompatibilityWithDisksSetVerifier"/> class.
        /// </summary>
        /// <param name="controllersModelsFunc">The controllers models function.</param>
        /// <param name="controllerFeatureVerifier">The controller feature verifier.</param>
        public DiskCompatibilityWithDisksSetVerifier(
            Func<IEnumerable<IControllerModel>> controllersModelsFunc,
            [KeyFilter(VerifiersEnum.ControllerFeatureVerifier)]IVerifier<(ControllerFeaturesEnum, uint)> controllerFeatureVerifier)
        {
            _controllersModelsFunc = controllersModelsFunc;
            _controllerFeatureVerifier = controllerFeatureVerifier;
        }
        #endregion

        #region IVerifier implementation

        /// <summary>
        /// Gets a value indicating whether this instance has error.
        /// </summary>
        /// <value>
        /// <c>true</c> if this instance has error; otherwise, <c>false</c>.
        /// </value>
        public bool HasError
        {
            get { return false; }
        }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        /// <value>
        /// The error message.
        /// </value>
        public string ErrorMessage
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// Validates the specified parameter.
        /// </summary>
        /// <param name="param">The parameter (DiskSet).</param>
        /// <param name="errors">Error codes if any.</param>
        /// <returns>
        ///   <c>true</c> if disk is valid, <c>false</c> if any errors.
        /// </returns>
        public bool Validate((IDiskModel, IEnumerable<IDiskModel>) param, out IEnumerable<ErrorCode> errors)
        {
            // Start with no errors so every true return leaves an empty list.
            errors = Enumerable.Empty<ErrorCode>();
            if (param.Item1.IsPrebootVisible == null)
            {
                // This refusal leaves the error list empty.
                return false;
            }

            // System or Elastic candidates and ordinary candidates face opposite size rules.
            if (param.Item1.IsSystemDisk || param.Item1.Usage == DiskUsageEnum.Elastic)
            {
                if (!CanAddSystemOrEnchancedDisk(param.Item1, param.Item2))
                {
                    errors = ErrorCode.InvalidOperation.ForSingle();
                    return false;
                }
            }
            else
            {
                // An ordinary disk must not be smaller than any system or Elastic disk already in
                // the set.
                if (!CanAddIfThereIsSystemOrEnchancedDisk(param.Item1, param.Item2))
                {
                    errors = ErrorCode.InvalidOperation.ForSingle();
                    return false;
                }
            }

            // Computed once here rather than inside the per-disk lambda.
            bool isCheckForPortLocationNeeded = IsDiskLocationNeedToBeChecked(param.Item1);

            // All over an empty set is true, so a candidate passing the earlier checks is accepted
            // against no disks.
            if (!param.Item2.All(x => CheckNextDiskCompatibility(x, param.Item1, isCheckForPortLocationNeeded)))
            {
                errors = ErrorCode.InvalidOperation.ForSingle();
                return false;
            }

            return true;
        }
        #endregion IVerifier implementation

        #region Private methods

        private bool CanAddSystemOrEnchancedDisk(IDiskModel diskModel, IEnumerable<IDiskModel> disksSet)
        {
            // Rejects if the set already holds a system or Elastic disk, or any disk smaller than
            // the candidate: a 500 GB system candidate with a 400 GB data disk in the set fails
            // because 400 < 500.
            return !disksSet.ContainsAny(x => x.Usage == DiskUsageEnum.Elastic || x.IsSystemDisk || x.TotalSize < diskModel.TotalSize);
        }

        private bool CanAddIfThereIsSystemOrEnchancedDisk(IDiskModel diskModel, IEnumerable<IDiskModel> disksSet)
        {
            // Rejects only when a system or Elastic disk in the set is larger: a 300 GB candidate
            // next to a 500 GB system disk fails, while equal sizes pass.
            return !disksSet.ContainsAny(x => (x.Usage == DiskUsageEnum.Elastic || x.IsSystemDisk) && x.TotalSize > diskModel.TotalSize);
        }

        private bool IsDiskLocationNeedToBeChecked(IDiskModel checkedDisk)
        {
            var controller = _controllersModelsFunc.Invoke().SingleOrDefault(x => x.Id == checkedDisk.ControllerId);
            // The result turns on the port location comparison in CheckNextDiskCompatibility.
            return _controllerFeatureVerifier.Validate((ControllerFeaturesEnum.DiskLocationColumn, controller.Id));
        }

        private bool CheckNextDiskCompatibility(IDiskModel diskModel, IDiskModel checkedDisk, bool isCheckForPortLocationNeeded)
        {
            // A set member with unknown preboot visibility fails the whole set.
            if (diskModel.IsPrebootVisible == null)
            {
                return false;
            }

            if (isCheckForPortLocationNeeded)
            {
                // Internal and external disks may not be mixed when the controller reports the
                // location feature.
                if (diskModel.IsExternal != checkedDisk.IsExternal)
                {
                    return false;
                }
            }

            // Members in the NonDisk state skip the type and preboot visibility comparisons below,
            // though the checks above still apply to them.
            if (diskModel.State != DiskStateEnum.NonDisk && diskModel.Type != checkedDisk.Type)
            {
                return false;
            }

            if (diskModel.State != DiskStateEnum.NonDisk && diskModel.IsPrebootVisible != checkedDisk.IsPrebootVisible)
            {
                return false;
            }

            return true;
        }
        #endregion Private methods
    }
}
