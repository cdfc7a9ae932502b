/*
 * Model of an Optane memory setup on one controller. Update looks up the fast and slow disk models
 * by the handle ids in the info, copies the volume state and sector sizes, stores the feature
 * verifier and raises Updated. The safe-device-removal properties are computed on every read, from
 * the verifier and from the two disks' HDRaid flags. IsControllerInAhci reads the live Mode of the
 * controller model given to the constructor.
 */
using System.Collections.Generic;
using System.Linq;
using RST.Types;
using RstInterfaces.Components;
using RstInterfaces.Verifiers;
using RstUtils;
using RstUtils.Verifiers;
using IVerifier = RstInterfaces.Verifiers.IVerifier<(RST.Types.ControllerFeaturesEnum, uint)>;
using Autofac.Features.AttributeFilters;

namespace RstModels.Components
{
    public class OptaneControllerModel : IOptaneControllerModel
    {
        private IVerifier _controllerFeatureVerifier;
        /// <summary>
        /// Set once in the constructor and not replaced by Update, so IsControllerInAhci follows
        /// that controller model's current Mode.
        /// </summary>
        private IControllerModel _controllerModel;

        public OptaneControllerModel(IOptaneInfo optaneInfo,
            IControllerModel controllerModel,
            IEnumerable<IOptaneDiskPairModel> pairs,
            IEnumerable<IDiskModel> disks,
            IOptaneStatus optaneStatus,
            [KeyFilter(VerifiersEnum.ControllerFeatureVerifier)] IVerifier controllerFeatureVerifier)
        {
            _controllerModel = controllerModel;
            // Update also stores the verifier, so it must run before any safe-device-removal
            // property is read.
            Update(optaneInfo, pairs, disks, optaneStatus, controllerFeatureVerifier);
        }

        public event System.EventHandler Updated;

        public uint ControllerId { get; private set; }
        public IEnumerable<IOptaneDiskPairModel> DiskPairsModel { get; private set; }
        public IOptaneStatus OptaneStatus { get; private set; }
        public IDiskModel FastDisk { get; private set; }
        public IDiskModel SlowDisk { get; private set; }
        public OptaneVolumeConcatStateEnum OptaneVolumeConcatState { get; private set; }
        public bool? IsSystemVolume { get; private set; }
        public uint? PhysicalSectorSize { get; private set; }
        public uint? LogicalSectorSize { get; private set; }
        public OptaneInitialDataLocationEnum InitialDataLocation { get; private set; }

        public bool IsSafeDeviceRemovalSupported
        {
            get
            {
                // Asks the verifier on every read whether OptaneSdr is available for this
                // controller id.
                return _controllerFeatureVerifier.Validate((ControllerFeaturesEnum.OptaneSdr, ControllerId));
            }
        }

        public bool IsControllerInAhci
        {
            get
            {
                return _controllerModel.Mode == ControllerFlagsEnum.AHCI_Device;
            }
        }

        public bool IsSafeDeviceRemovalOff
        {
            get
            {
                if (IsSafeDeviceRemovalSupported)
                {
                    // True when either disk reports HDRaidSubClassCodeInRaid as exactly false. A
                    // missing disk or a null flag does not count. For example, fast null and slow
                    // false gives true, while both null gives false.
                    return FastDisk?.HDRaidSubClassCodeInRaid == false //if raid is off
                           || SlowDisk?.HDRaidSubClassCodeInRaid == false;
                }

                return false;
            }
        }

        public void Update(IOptaneInfo optaneInfo,
            IEnumerable<IOptaneDiskPairModel> pairs,
            IEnumerable<IDiskModel> disks,
            IOptaneStatus optaneStatus,
            IVerifier controllerFeatureVerifier)
        {
            DiskPairsModel = pairs;
            ControllerId = optaneInfo.ControllerID;
            OptaneStatus = optaneStatus;
            // If no disk id matches a handle, FastDisk or SlowDisk is null, and the properties
            // above treat that disk as not off.
            FastDisk = disks.FirstOrDefault(d => d.Id == optaneInfo?.FastDiskHandle);
            SlowDisk = disks.FirstOrDefault(d => d.Id == optaneInfo?.AcceleratedDiskHandle);
            OptaneVolumeConcatState = optaneInfo.VolumeConcatState;
            IsSystemVolume = optaneInfo.IsSystemVolume;
            PhysicalSectorSize = optaneInfo.PhysicalSectorSize;
            LogicalSectorSize = optaneInfo.LogicalSectorSize;
            InitialDataLocation = optaneInfo.InitialDataLocation;
            // The verifier is replaced on each Update, so later reads use the newest one.
            _controllerFeatureVerifier = controllerFeatureVerifier;
            OnUpdated();
        }

        private void OnUpdated()
        {
            Updated?.Invoke(this, new System.EventArgs());
        }
    }
}
