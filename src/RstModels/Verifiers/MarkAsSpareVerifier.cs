/*
 * Decides whether a disk may be marked as a hot spare. Validate first rejects disks over 2 TiB on
 * controllers without RAID support. It then requires the disk and the system to pass a chain of
 * checks. These use the injected controller-feature verifier and the port, disk and controller
 * providers, each invoked on every call so that current data is used. The last check counts the
 * other storage ports, limited to the same internal or external side when the controller supports
 * RAID over SAS.
 */
using Autofac.Features.AttributeFilters;
using System;
using System.Collections.Generic;
using System.Linq;
using RST.Types;
using RstInterfaces.Components;
using RstInterfaces.Exceptions;
using RstInterfaces.Verifiers;
using RstUtils;
using RstUtils.Verifiers;
using static RST.Types.ControllerFeaturesEnum;
using static RST.Types.DiskStateEnum;
using static RST.Types.DiskUsageEnum;
using static RST.Types.PhyDeviceTypeEnum;
using static RstInterfaces.Verifiers.VerifiersEnum;

namespace RstModels.Verifiers
{
    public class MarkAsSpareVerifier : IVerifier<IDiskModel>
    {

        private bool _hasError;
        private string _errorMessage;
        private IVerifier<(ControllerFeaturesEnum, uint)> _featuresVerifier;
        private Func<IEnumerable<IPortModel>> _portsCreationFunc;
        private Func<IEnumerable<IDiskModel>> _disksCreationFunc;
        private Func<IEnumerable<IControllerModel>> _controllersCreationFunc;

        public MarkAsSpareVerifier(Func<IEnumerable<IPortModel>> portsCreationFunc,
                                  Func<IEnumerable<IDiskModel>> disksCreationFunc,
                                  Func<IEnumerable<IControllerModel>> controllersCreationFunc,
                                  [KeyFilter(VerifiersEnum.ControllerFeatureVerifier)] IVerifier<(ControllerFeaturesEnum, uint)> featuresVerifier)
        {
            _portsCreationFunc = portsCreationFunc;
            _disksCreationFunc = disksCreationFunc;
            _controllersCreationFunc = controllersCreationFunc;
            _featuresVerifier = featuresVerifier;
        }

        public bool HasError
        {
            get { return _hasError; }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
        }

        public bool Validate(IDiskModel param, out IEnumerable<ErrorCode> errors)
        {
            // _hasError is set to true up front and cleared only on the success path;
            // _errorMessage is not assigned anywhere in this class.
            errors = ErrorCode.VolumeOperationFailed.ForSingle();
            _hasError = true;
            // A disk larger than RstModelsConstants.TwoTiB fails immediately when its controller
            // lacks the Raid feature.
            if (param.TotalSize > RstModelsConstants.TwoTiB && !_featuresVerifier.Validate((Raid, param.ControllerId)))
            {
                return false;
            }

            // The conditions short-circuit, so the collection-wide counts and the port scan run
            // only after the per-disk feature checks pass. At most two disks may already be
            // spares: with two existing spares GetNumberOfSpareDisks returns 2 and the check
            // fails. A disk with no hybrid NVMe type, or with the Raid type, qualifies.
            if (!param.IsSystemDisk &&
                _featuresVerifier.Validate((HotSpare, param.ControllerId)) &&
                _featuresVerifier.Validate((MarkAsSpare, param.ControllerId)) &&
                GetMaxRaidDisksOnControllers() > 2 &&
                GetNumberOfSpareDisks() < 2 &&
                param.State == Normal &&
                param.Usage == DiskUsageEnum.Available &&
                (param.HybridNvmeDiskType.IsNull() || param.HybridNvmeDiskType == HybridNvmeDiskType.Raid) &&
                CheckIfEnoughPortsForSpare(param))
            {
                errors = Enumerable.Empty<ErrorCode>();
                _hasError = false;
                return true;
            }

            return false;
        }

        private UInt32 GetMaxRaidDisksOnControllers()
        {
            // Returns the largest TotalDisksSupported across all controllers; Max throws
            // InvalidOperationException if the provider returns no controllers.
            return _controllersCreationFunc.Invoke().Max((x) => x.TotalDisksSupported);
        }

        private int GetNumberOfSpareDisks()
        {
            // Counts spares across every disk the provider returns, not only the disks on this
            // disk's controller.
            return _disksCreationFunc.Invoke().Count((x) => x.Usage == Spare);
        }

        private bool CheckIfEnoughPortsForSpare(IDiskModel disk)
        {
            // Selects the storage ports other than the disk's own port.
            var allStoragePorts = _portsCreationFunc
                .Invoke()
                .Where(
                x => x.Id != disk.PortModelId &&
                x.DeviceType == Storage);

            // With RAID over SAS, only ports on the same external or internal side count. Example:
            // for an internal disk whose other storage ports are two internal and one external,
            // the count is 2 with the feature and 3 without; both reach the threshold of 2.
            return _featuresVerifier.Validate((ControllerFeaturesEnum.SupportForRaidOverSas, disk.ControllerId)) ?
                allStoragePorts.Count(x => x.IsExternal == disk.IsExternal) >= 2 :
                allStoragePorts.Count() >= 2;
        }
    }
}
