/*
 * Accepts a RAID level for an array only if several conditions hold: the array's controller can be
 * found, it supports the level, and the array's current disk count lies within that controller's
 * minimum and maximum for the level. Otherwise it returns InvalidRstSetup. ErrorMessage is always
 * empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RST.Types;
using RstInterfaces.Components;
using RstInterfaces.Exceptions;
using RstInterfaces.Verifiers;
using RstUtils;

namespace RstModels.Verifiers
{
    public class RaidToArrayCompatibilityVerifier : IVerifier<(IArrayModel arrayModel, RaidLevelEnum raidLevel)>
    {
        private readonly Func<IEnumerable<IControllerModel>> _controllerModelsFunc;

        public RaidToArrayCompatibilityVerifier(Func<IEnumerable<IControllerModel>> controllerModelsFunc)
        {
            _controllerModelsFunc = controllerModelsFunc;
        }

        public bool HasError { get; private set; }

        public string ErrorMessage => string.Empty;

        public bool Validate((IArrayModel arrayModel, RaidLevelEnum raidLevel) param, out IEnumerable<ErrorCode> errors)
        {
            var controllerModel = GetController(param.arrayModel);
            var numberOfDisks = param.arrayModel.Disks.Count();

            // A missing controller, including one turned into null by GetController, fails the
            // check.
            if (controllerModel != null &&
                controllerModel.GetControllerSupportedRaidLevels().Contains(param.raidLevel) &&
                controllerModel.GetMaximumDiskAmount(param.raidLevel) >= numberOfDisks &&
                controllerModel.GetMinimumDiskAmount(param.raidLevel) <= numberOfDisks)
            {
                HasError = false;
                errors = Enumerable.Empty<ErrorCode>();
                return true;
            }

            HasError = true;
            errors = ErrorCode.InvalidRstSetup.ForSingle();

            return false;
        }

        /// <summary>
        /// SingleOrDefault throws when two controllers share the id. The catch turns that, or any
        /// exception from the delegate, into null.
        /// </summary>
        private IControllerModel GetController(IArrayModel array)
        {
            try
            {
                return _controllerModelsFunc().SingleOrDefault(x => x.Id == array.ControllerId);
            }
            catch
            {
                return null;
            }
        }        
    }
}
