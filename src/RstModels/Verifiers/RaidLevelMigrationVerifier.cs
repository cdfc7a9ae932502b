/*
 * Decides whether a volume may migrate to a given RAID level. Validate first resolves the volume's
 * array and that array's controller into fields, and the helpers read those fields. It then builds
 * the list of reachable levels and checks membership. A level is reachable only if several
 * conditions hold: the array holds exactly one volume, and the controller lists the level as a
 * migration from the current one. The level must also differ from the current one, and enough
 * disks, as judged by the injected add-to-array verifier, must be available for the computed
 * requirement. PPL has further size and volume-count conditions. Concurrent Validate calls would
 * share the array and controller fields.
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

namespace RstModels.Verifiers
{
    internal class RaidLevelMigrationVerifier : IVerifier<(IVolumeModel volumeModel,RaidLevelEnum raidLevel)>
    {
        private readonly Func<IEnumerable<IArrayModel>> _arraysCreationFunc;
        private readonly Func<IEnumerable<IControllerModel>> _controllerCreationFunc;
        private readonly IVerifier<(IArrayModel arrayModel, IDiskModel diskModel)> _diskAddToArrayVerifier;

        private IArrayModel _arrayModel;
        private IControllerModel _controllerModel;

        public bool HasError { get; private set; }
        public string ErrorMessage { get; private set; }

        public RaidLevelMigrationVerifier(Func<IEnumerable<IArrayModel>> arraysCreationFunc,
                                          Func<IEnumerable<IControllerModel>> controllersCreationFunc,
                                          [KeyFilter(VerifiersEnum.DiskAddToArrayVerifier)] IVerifier<(IArrayModel arrayModel, IDiskModel diskModel)> diskAddToArrayVerifier)
        {
            _arraysCreationFunc = arraysCreationFunc;
            _controllerCreationFunc = controllersCreationFunc;
            _diskAddToArrayVerifier = diskAddToArrayVerifier;
        }

        public bool Validate((IVolumeModel volumeModel, RaidLevelEnum raidLevel) param, out IEnumerable<ErrorCode> errors)
        {
            errors = ErrorCode.InvalidRstSetup.ForSingle();

            // First throws InvalidOperationException when no array or controller matches the id,
            // and that exception leaves Validate.
            _arrayModel = GetArrayModel(param.volumeModel);
            _controllerModel = GetControllerModel(_arrayModel);

            if (GetPossibleVolumeTypes(param.volumeModel).Contains(param.raidLevel))
            {
                HasError = false;
                errors = Enumerable.Empty<ErrorCode>();
                return true;
            }

            HasError = true;
            errors = ErrorCode.InvalidRstSetup.ForSingle();
            return false;
        }

        private IArrayModel GetArrayModel(IVolumeModel volume) => _arraysCreationFunc().Where(x => x.Id == volume.ArrayId).First();
        private IControllerModel GetControllerModel(IArrayModel array) => _controllerCreationFunc().Where(x => x.Id == array.ControllerId).First();

        private IEnumerable<RaidLevelEnum> GetPossibleVolumeTypes(IVolumeModel volumeModel)
        {
            var possibleRaidLevels = _controllerModel.GetSupportedMigrations(volumeModel.RaidLevel);
            var result = new List<RaidLevelEnum>();

            // Arrays with zero or several volumes yield an empty list, so every target level is
            // rejected.
            if (_arrayModel.Volumes.Count() != 1)
            {
                return result;
            }

            foreach (var raidLevel in possibleRaidLevels)
            {
                var numberOfRequiredDisks = GetNumberOfDisksRequiredForMigration(volumeModel.RaidLevel, raidLevel, _arrayModel.Disks.Count());
                // Available disks are recounted for each candidate level. An unhandled algorithm
                // pair yields Int32.MaxValue and is always skipped here.
                if (raidLevel == volumeModel.RaidLevel || numberOfRequiredDisks > DisksAvailableToAdd().Count())
                {
                    continue;
                }

                // PPL also needs four things: the array's smallest disk below the fixed limit, a
                // volume at least that size, and at most one volume already in use on the
                // controller. Finally, the array must have no disks, or its first disk must not be
                // an SSD.
                if (raidLevel == RaidLevelEnum.PPL)
                {
                    if (! (_arrayModel.MinDiskSize < 1376256000000ul
                        && volumeModel.TotalSize >= _arrayModel.MinDiskSize
                        && _controllerModel.TotalVolumesSupported - _controllerModel.RemainingVolumeSlots <= 1
                        && (_arrayModel.Disks.Count() == 0
                        || _arrayModel.Disks.First().Type != DiskTypeEnum.SSD)))
                    {
                        continue;
                    }
                }

                // Guards against a level listed twice by the controller.
                if (!result.Contains(raidLevel))
                {
                    result.Add(raidLevel);
                }
            }

            return result;
        }

        /// <summary>
        /// Counts every controller disk the add-to-array verifier accepts for the current array.
        /// </summary>
        private IEnumerable<IDiskModel> DisksAvailableToAdd()
        {
            var result = new List<IDiskModel>();

            foreach (var item in _controllerModel.DiskList.Where(x => _diskAddToArrayVerifier.Validate((_arrayModel, x))))
            {
                result.Add(item);
            }

            return result;
        }

        /// <summary>
        /// Takes the larger of the algorithm-based count and the shortfall to the target's minimum.
        /// For example, going from one disk Simple to Parity with a minimum of 3 gives Max(1, 2) =
        /// 2.
        /// </summary>
        private int GetNumberOfDisksRequiredForMigration(RaidLevelEnum fromRaidType, RaidLevelEnum toRaidType, int originalDiskCount)
        {
            var result = GetNumberOfDisksRequiredForMigration(_controllerModel.GetSizeAlgorithm(fromRaidType), _controllerModel.GetSizeAlgorithm(toRaidType), originalDiskCount);

            if(originalDiskCount < _controllerModel.GetMinimumDiskAmount(toRaidType))
            {
                return Math.Max(result, _controllerModel.GetMinimumDiskAmount(toRaidType) - originalDiskCount);
            }

            return result;
        }

        /// <summary>
        /// Maps a pair of size algorithms to the number of extra disks needed. Any pair not handled
        /// falls through to Int32.MaxValue.
        /// </summary>
        private int GetNumberOfDisksRequiredForMigration(RaidSizeAlgorithmEnum fromRaidAlgorithm, RaidSizeAlgorithmEnum toRaidAlgorithm, int originalDiskCount)
        {
            switch (fromRaidAlgorithm)
            {
                case RaidSizeAlgorithmEnum.Simple:
                    switch (toRaidAlgorithm)
                    {
                        case RaidSizeAlgorithmEnum.Simple:
                            return 0;
                        case RaidSizeAlgorithmEnum.Mirror:
                            // Mirroring doubles the disks, so two existing disks need two more.
                            return originalDiskCount;
                        case RaidSizeAlgorithmEnum.Parity:
                            return 1;
                        case RaidSizeAlgorithmEnum.StripeOnMirrors:
                            return 2;
                        default:
                            break;
                    }
                    break;
                case RaidSizeAlgorithmEnum.Mirror:
                    if (toRaidAlgorithm == RaidSizeAlgorithmEnum.Simple || toRaidAlgorithm == RaidSizeAlgorithmEnum.Mirror || toRaidAlgorithm == RaidSizeAlgorithmEnum.Parity)
                    {
                        return 0;
                    }

                    if (toRaidAlgorithm != RaidSizeAlgorithmEnum.StripeOnMirrors)
                    {
                        break;
                    }

                    // One disk needs 2 more, two or three disks need 1 more, and four or more need
                    // none.
                    if(originalDiskCount < 2)
                    {
                        return 2;
                    }
                    else if(originalDiskCount < 4)
                    {
                        return 1;
                    }
                    else
                    {
                        return 0;
                    }
                case RaidSizeAlgorithmEnum.Parity:
                    switch (toRaidAlgorithm)
                    {
                        case RaidSizeAlgorithmEnum.Simple:
                        case RaidSizeAlgorithmEnum.Parity:
                            return 0;
                        case RaidSizeAlgorithmEnum.Mirror:
                            // This simplifies to n - 2: three disks need 1 more and four need 2.
                            // With one disk it gives -1, which always passes the count check.
                            return ((originalDiskCount - 1)*2) - (originalDiskCount);
                        case RaidSizeAlgorithmEnum.StripeOnMirrors:
                            return 1;
                        default:
                            break;
                    }
                    break;
                case RaidSizeAlgorithmEnum.StripeOnMirrors:
                    switch (toRaidAlgorithm)
                    {
                        case RaidSizeAlgorithmEnum.Simple:
                        case RaidSizeAlgorithmEnum.Parity:
                        case RaidSizeAlgorithmEnum.StripeOnMirrors:
                            return 0;
                        case RaidSizeAlgorithmEnum.Mirror:
                            // This simplifies to n - 4: four disks need none and six need 2.
                            return ((originalDiskCount - 2) * 2) - originalDiskCount;
                        default:
                            break;
                    } 
                    break;
                default:
                    break;
            }

            return Int32.MaxValue;
        }
    }
}
