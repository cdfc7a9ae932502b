/*
 * Decides whether a RAID 1 volume in the Rebuild state may be marked normal. Validate finds the
 * volume's array through the injected provider. It passes only when the array exists, the RAID
 * level is supported and the volume is not OEM-reserved. Every disk in the array must also be in
 * the Normal disk state.
 */
using RstInterfaces.Components;
using RstInterfaces.Exceptions;
using RstInterfaces.Verifiers;
using RstUtils;
using System;
using System.Collections.Generic;
using System.Linq;
using static RST.Types.DiskStateEnum;
using static RST.Types.RaidLevelEnum;
using static RST.Types.VolumeStateEnum;

namespace RstModels.Verifiers
{
    public class MarkVolumeAsNormalVerifier : IVerifier<IVolumeModel>
    {
        private bool _hasError;
        private string _errorMessage;
        private Func<IEnumerable<IArrayModel>> _arrayCreationFunc;

        public MarkVolumeAsNormalVerifier(Func<IEnumerable<IArrayModel>> arrayCreationFunc)
        {
            _arrayCreationFunc = arrayCreationFunc;
        }

        public bool HasError
        {
            get { return _hasError; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        public bool Validate(IVolumeModel param, out IEnumerable<ErrorCode> errors)
        {
            // Errors start empty and become the failure code on either failing path. An array with
            // no disks passes the loop and returns true.
            errors = Enumerable.Empty<ErrorCode>();

            var array = GetArrayModel(param);
            if (array.IsNotNull() &&
                param.RaidLevel == Raid1 &&
                param.IsRaidLevelSupported &&
                param.State == Rebuild &&
                !param.IsOemReservedVolume)
            {
                foreach (var disk in array.Disks)
                {
                    // The enum is qualified because DiskStateEnum and VolumeStateEnum are both
                    // statically imported and both define Normal, so the bare name would be
                    // ambiguous.
                    if (disk.State != RST.Types.DiskStateEnum.Normal)
                    {
                        errors = ErrorCode.VolumeOperationFailed.ForSingle();
                        return false;
                    }
                }
                return true;
            }

            errors = ErrorCode.VolumeOperationFailed.ForSingle();
            return false;
        }

        /// <summary>
        /// Returns the matching array when TrySingleOrDefault reports success, and null otherwise;
        /// Validate's first condition turns null into a failure.
        /// </summary>
        private IArrayModel GetArrayModel(IVolumeModel volume)
        {
            var trySingleResult = _arrayCreationFunc
                .Invoke()
                .TrySingleOrDefault((x) => x.Id == volume.ArrayId);

            if (trySingleResult.Success)
            {
                return trySingleResult.Item1;
            }

            return null;
        }
    }
}
