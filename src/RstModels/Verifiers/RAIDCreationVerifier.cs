/*
 * Decides whether a new RAID volume can be created on a controller. It estimates how many disks
 * the controller already uses and compares that with the controller's disk capacity, also
 * requiring at least one remaining volume slot.
 */
using RstInterfaces.Components;
using RstInterfaces.Exceptions;
using RstInterfaces.Verifiers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RstModels.Verifiers
{
    public class RAIDCreationVerifier : IVerifier<IControllerModel>
    {
        private Func<IEnumerable<IArrayModel>> _arrayModelsFunc;
        private Func<IEnumerable<IOptaneControllerModel>> _optaneControllerFunc;

        public RAIDCreationVerifier(Func<IEnumerable<IArrayModel>> arrayModelsFunc, Func<IEnumerable<IOptaneControllerModel>> optaneControllersFunc)
        {
            _arrayModelsFunc = arrayModelsFunc;
            _optaneControllerFunc = optaneControllersFunc;
        }

        public bool HasError { get; private set; }

        public string ErrorMessage { get; private set; }

        public bool Validate(IControllerModel param, out IEnumerable<ErrorCode> errors)
        {
            var arrayModels = _arrayModelsFunc.Invoke().Where(x => x.ControllerId == param.Id);
            // Each Optane-enabled entry on this controller counts as two disks.
            var optaneArraysCount = _optaneControllerFunc.Invoke().Where(x => x.ControllerId == param.Id && x.OptaneStatus.IsOptaneEnabled).Count() * 2;
            // Sums the member disks across all of this controller's arrays.
            var physicalDisksInController = arrayModels.Select((array) => array.Disks.Count()).Sum();
            var currentDiskCount = optaneArraysCount + physicalDisksInController;

            // Example: arrays with 3 and 2 disks plus one Optane-enabled entry give 5 + 2 = 7.
            // That passes when TotalDisksSupported is 8 but fails when it is 7, and zero remaining
            // volume slots fails regardless.
            if (param.RemainingVolumeSlots > 0 && currentDiskCount < param.TotalDisksSupported)
            {
                HasError = false;
                errors = Enumerable.Empty<ErrorCode>();
                return true;
            }

            HasError = true;
            errors = ErrorCode.VolumeOperationFailed.ForSingle();
            return false;
        }
    }
}
