/*
 * Decides whether a volume can be rebuilt. Three things must hold: its RAID level is supported,
 * its state is one of the listed degraded, write, or verify states, and at least one disk passes
 * the injected disk-for-rebuild verifier for this volume. On failure it sets HasError and returns
 * InvalidRstSetup. Both are reset at the start of every call.
 */
using Autofac.Features.AttributeFilters;
using RST.Types;
using RstInterfaces.Components;
using RstInterfaces.Exceptions;
using RstInterfaces.Verifiers;
using RstUtils;
using RstUtils.Verifiers;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RstModels.Verifiers
{
    public class VolumeRebuildVerifier : IVerifier<IVolumeModel>
    {
        private readonly Func<IEnumerable<IDiskModel>> _diskModelsFunc;
        private readonly IVerifier<(IDiskModel diskModel, IVolumeModel volumeModel)> _diskForVolumeRebuildVerifier;

        public VolumeRebuildVerifier([KeyFilter(VerifiersEnum.DiskForVolumeRebuildVerifier)] IVerifier<(IDiskModel diskModel, IVolumeModel volumeModel)> diskForVolumeRebuildVerifier,
                                     Func<IEnumerable<IDiskModel>> diskModelsFunc)
        {
            _diskModelsFunc = diskModelsFunc;
            _diskForVolumeRebuildVerifier = diskForVolumeRebuildVerifier;

            HasError = false;
        }

        public bool HasError { get; private set; }
        public string ErrorMessage { get; private set; }

        public bool Validate(IVolumeModel volume, out IEnumerable<ErrorCode> errors)
        {
            errors = Enumerable.Empty<ErrorCode>();

            // Reset so a failure from an earlier call does not carry over.
            HasError = false;

            var isVolumeRedundant = false;
            // Both groups set the same flag; any state not listed leaves it false, so the volume
            // is rejected.
            switch (volume.State)
            {
                case VolumeStateEnum.Degraded:
                case VolumeStateEnum.DegradedVerifying:
                case VolumeStateEnum.WriteDegradedNeedBackup:
                case VolumeStateEnum.WritePassthrough:
                case VolumeStateEnum.WriteThrough:
                case VolumeStateEnum.WriteThroughDegradedVerify:
                    isVolumeRedundant = true;
                    break;

                case VolumeStateEnum.Verify:
                case VolumeStateEnum.VerifyNeedBackup:
                case VolumeStateEnum.VerifyPassthrough:
                case VolumeStateEnum.VerifyPassthrough2Disk:
                case VolumeStateEnum.VerifyWriteDegradedNeedBackup:
                case VolumeStateEnum.VerifyWriteThrough:
                    isVolumeRedundant = true;
                    break;
                default:
                    break;
            }

            // Because && short-circuits, the disk scan runs only when the level is supported and
            // the state is listed.
            var result = volume.IsRaidLevelSupported && isVolumeRedundant &&
                GetDisksAvailableToRebuildTo(volume).Count() > 0;

            if (!result)
            {
                errors = ErrorCode.InvalidRstSetup.ForSingle();
                HasError = true;
            }

            return result;
        }

        /// <summary>
        /// The query is lazy; each enumeration calls the disk delegate and the per-disk verifier
        /// again.
        /// </summary>
        private IEnumerable<IDiskModel> GetDisksAvailableToRebuildTo(IVolumeModel volume)
        {
            return _diskModelsFunc().Where(d => _diskForVolumeRebuildVerifier.Validate((d,volume)));
        }
    }
}
