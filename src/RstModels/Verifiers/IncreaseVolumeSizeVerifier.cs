/*
 * Decides whether a volume's size can be increased. Validate first resolves the volume's array and
 * that array's controller from the injected providers. The volume must be expandable, have no
 * pending action, be in the Normal state, not be OEM-reserved and have a concrete RAID level. Its
 * array must also have more than 32 MiB free. Arrays larger than 2 TiB add a rule for system
 * volumes that depends on a controller feature.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using RstInterfaces.Components;
using RstInterfaces.Exceptions;
using RstInterfaces.Verifiers;
using RstUtils;
using static RST.Types.ControllerFeaturesEnum;
using static RST.Types.RaidLevelEnum;
using static RST.Types.VolumeStateEnum;

namespace RstModels.Verifiers
{
    class IncreaseVolumeSizeVerifier : IVerifier<IVolumeModel>
    {
        private Func<IEnumerable<IArrayModel>> _arraysCreationFunc;
        private Func<IEnumerable<IControllerModel>> _controllerCreationFunc;
        public IncreaseVolumeSizeVerifier(Func<IEnumerable<IArrayModel>> arraysCreationFunc,
                                          Func<IEnumerable<IControllerModel>> controllersCreationFunc)
        {
            _arraysCreationFunc = arraysCreationFunc;
            _controllerCreationFunc = controllersCreationFunc;
        }

        /// <summary>
        /// 32 MiB is 33,554,432 bytes and 2 TiB is 2,199,023,255,552 bytes.
        /// </summary>
        private const uint _32MB = 32 * 1024 * 1024;
        private const ulong _2TB = 2 * 1024UL * 1024 * 1024 * 1024;

        public bool HasError { get; private set; }

        public string ErrorMessage { get; private set; }

        public bool Validate(IVolumeModel param, out IEnumerable<ErrorCode> errors)
        {
            errors = ErrorCode.VolumeOperationFailed.ForSingle();
            var isValid = false;

            // HasError starts true and errors start as the failure code; both are cleared only on
            // the two success paths.
            HasError = true;
            // Both lookups run before any condition is checked, so every validated volume needs a
            // matching array and controller.
            var array = GetArrayModel(param);
            var controller = GetControllerModel(array);

            if (param.IsExpandable &&
                !param.IsActionPending &&
                param.State == Normal &&
                !param.IsOemReservedVolume &&
                param.RaidLevel != Matrix &&
                param.RaidLevel != _Unknown &&
                param.RaidLevel != MatrixRaid &&
                array.FreeSize > _32MB)
            {
                // Above 2 TiB, a system volume passes only if the controller supports OROM
                // system-volume migration. A non-system volume passes at this point whatever its
                // size.
                if (array.TotalSize > _2TB)
                {
                    if(!param.IsSystemVolume || controller.IsFeatureSupported(OROMSupportForSystemVolumeMigration))
                    {
                        errors = Enumerable.Empty<ErrorCode>();
                        HasError = false;
                        isValid = true;
                    }
                }
                else
                {
                    errors = Enumerable.Empty<ErrorCode>();
                    HasError = false;
                    isValid = true;
                }
            }

            return isValid;
        }

        /// <summary>
        /// First throws InvalidOperationException when no array has the volume's ArrayId.
        /// </summary>
        private IArrayModel GetArrayModel(IVolumeModel volume)
        {
            return _arraysCreationFunc
                .Invoke()
                .Where(x => x.Id == volume.ArrayId)
                .First();
        }

        /// <summary>
        /// First throws InvalidOperationException when no controller has the array's ControllerId.
        /// </summary>
        private IControllerModel GetControllerModel(IArrayModel array)
        {
            return _controllerCreationFunc
                .Invoke()
                .Where((x) => x.Id == array.ControllerId)
                .First();
        }
    }
}
