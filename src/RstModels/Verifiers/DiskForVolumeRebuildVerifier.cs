/*
 * Decides whether a disk can be used to rebuild a given volume. Validate looks up the volume's
 * array through the injected array provider. The disk must then pass a chain of state, size, usage
 * and controller-feature checks. The last of these is IsDiskCompatibleWithArray, which compares
 * the candidate with every disk already in that array. The shared controller-feature verifier
 * answers both the RAID check and the question of whether internal and external disks may be
 * mixed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac.Features.AttributeFilters;
using RST.Types;
using RstInterfaces.Components;
using RstInterfaces.Exceptions;
using RstInterfaces.Verifiers;
using RstUtils;
using RstUtils.Verifiers;
using static RST.Types.ControllerFeaturesEnum;
using static RST.Types.DeviceTypeEnum;
using static RST.Types.DiskStateEnum;
using static RST.Types.DiskUsageEnum;
using static RstInterfaces.Verifiers.VerifiersEnum;

namespace RstModels.Verifiers
{
    public class DiskForVolumeRebuildVerifier : IVerifier<(IDiskModel, IVolumeModel)>
    {
        private IVerifier<(ControllerFeaturesEnum, uint)> _featureVerifier;
        private Func<IEnumerable<IArrayModel>> _arrayModelsFunc;

        /// <summary>
        /// The KeyFilter attribute makes Autofac inject the feature verifier registered under the
        /// ControllerFeatureVerifier key.
        /// </summary>
        public DiskForVolumeRebuildVerifier([KeyFilter(VerifiersEnum.ControllerFeatureVerifier)] IVerifier<(ControllerFeaturesEnum, uint)> featureVerifier,
                                            Func<IEnumerable<IArrayModel>> arrayModelsFunc)
        {
            HasError = false;
            _featureVerifier = featureVerifier;
            _arrayModelsFunc = arrayModelsFunc;
        }

        public bool HasError { get; private set; }

        public string ErrorMessage { get; private set; }

        // disk: usage & state, size on FS bigger or equal 2 GB,
        public bool Validate((IDiskModel, IVolumeModel) param, out IEnumerable<ErrorCode> errors)
        {
            // Errors start as the failure code and become an empty sequence only on success.
            // HasError is reset so that a failure from an earlier call does not persist.
            errors = ErrorCode.VolumeOperationFailed.ForSingle();
            HasError = false;
            var disk = param.Item1;
            var volume = param.Item2;

            // The provider is invoked on every call, so the current array list is used. When no
            // array matches, the result is null, and the IsNotNull test below rejects it before
            // the compatibility check would dereference it.
            var array = _arrayModelsFunc.Invoke().FirstOrDefault((a) => a.Id == volume.ArrayId);

            // 1UL << 31 is 2,147,483,648 bytes (2 GiB), so a disk of exactly that size passes. The
            // conditions short-circuit left to right, so the feature verifier and the array
            // comparison run only when the cheaper checks pass.
            if (disk.DeviceType != Physical &&
               disk.TotalSize >= (1UL << 31) &&
               disk.State == Normal &&
               disk.Usage == DiskUsageEnum.Available &&
               (disk.HybridNvmeDiskType == HybridNvmeDiskType.Raid ||
                disk.HybridNvmeDiskType == HybridNvmeDiskType.Global) &&
               _featureVerifier.Validate((Raid, disk.ControllerId)) &&
               !disk.IsSystemDisk &&
               array.IsNotNull() &&
               IsDiskCompatibleWithArray(disk, array, volume.RaidLevel))
            {
                errors = Enumerable.Empty<ErrorCode>();
                return true;
            }

            HasError = true;
            return false;
        }

        /// <summary>
        /// Returns false at the first member disk that conflicts with the candidate, and true when
        /// none does, including for an array with no disks.
        /// </summary>
        private bool IsDiskCompatibleWithArray(IDiskModel disk, IArrayModel parentArray, RST.Types.RaidLevelEnum raidLevel)
        {
            // Mixing external and internal disks is allowed when the controller supports RAID over
            // SAS or when the volume is Matrix RAID.
            var allowMixedTypes = _featureVerifier.Validate((SupportForRaidOverSas, disk.ControllerId))
                                  || raidLevel == RST.Types.RaidLevelEnum.MatrixRaid;

            foreach(var d in parentArray.Disks)
            {
                var isDataDisk = d.IsSystemDisk || d.Usage == Data;
                if (isDataDisk)
                {
                    // The candidate must be at least as large as every data-bearing member. For
                    // example, a 480 GB candidate is rejected against a 500 GB data disk. A
                    // member's size is ignored when it is neither a system disk nor in Data use.
                    if (disk.TotalSize < d.TotalSize)
                    {
                        return false;
                    }
                }

                // The external/internal comparison applies only when both disks have a port model.
                if(d.PortModelId.IsNotNull() && disk.PortModelId.IsNotNull() && !allowMixedTypes && d.IsExternal != disk.IsExternal)
                {
                    return false;
                }

                // Members in the Old state are exempt from the type and preboot-visibility
                // matching.
                if (d.State != Old)
                {
                    if (disk.Type != d.Type)
                    {
                        return false;
                    }

                    if (disk.IsPrebootVisible != d.IsPrebootVisible)
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
