/*
 * Handles choosing a volume name, bus type and RAID level and writes them back to the shared data
 * model. The constructor restores earlier choices from that model, or picks defaults, in this
 * order: name, then bus, then level. The order matters because the level check counts disks on the
 * chosen BusType. A bus or level is offered only when the controller passes the RAID-capacity
 * verifier and has enough suitable disks. UpdateConfig copies the three choices back and needs a
 * level to be selected.
 */
using RstInterfaces.Verifiers;
using RstInterfaces.Components;
using RstInterfaces.RAID;
using RST.Types;
using System.Collections.Generic;
using System.Linq;
using RstUtils.Verifiers;
using Autofac.Features.AttributeFilters;
using System;

namespace RstModels.RAID
{
    public class RAIDSelectionModel : IRAIDSelectionModel
    {
        private IRAIDDataModel _config;
        private IControllerModel _controllerModel;
        private IEnumerable<IVolumeModel> _volumeModels;
        private IVerifier<IControllerModel> _raidCapacityVerifier;
        private IVerifier<IDiskModel> _diskForRaidVerifier;

        public RAIDSelectionModel(IRAIDDataModel config,
                       [KeyFilter(VerifiersEnum.RAIDCreationVerifier)] IVerifier<IControllerModel> raidCapacityVerifier,
                       [KeyFilter(VerifiersEnum.DiskForRaidVerifier)] IVerifier<IDiskModel> diskForRaidVerifier,
                       IEnumerable<IVolumeModel> volumeModels)
        {
            _config = config;
            _controllerModel = config.ControllerModel;
            _volumeModels = volumeModels;
            _raidCapacityVerifier = raidCapacityVerifier;
            _diskForRaidVerifier = diskForRaidVerifier;

            AvailableBuses = new List<DiskTypeEnum>()
            {
                DiskTypeEnum.SATA,
                DiskTypeEnum.NVME
            };

            SupportedRaidLevels = _controllerModel.GetControllerSupportedRaidLevels();

            InitVolumeName();
            InitBusType();
            InitSelectedRaid();
        }

        public IEnumerable<DiskTypeEnum> AvailableBuses { get; }
        public IEnumerable<RaidLevelEnum> SupportedRaidLevels { get; }
        public string VolumeName { get; set; }
        public RaidLevelEnum? SelectedRaidLevel { get; set; }
        public DiskTypeEnum? BusType { get; set; }
        
        private bool HasRaidCapacity => _raidCapacityVerifier.Validate(_controllerModel);

        /// <summary>
        /// A bus qualifies when at least one disk of that type has ArrayId 0 and the controller
        /// passes the capacity verifier. HasRaidCapacity runs the verifier again on every call.
        /// </summary>
        public bool IsBusSupported(DiskTypeEnum busType) => _controllerModel.DiskList
                                                            .Any(x => x.Type == busType && x.ArrayId == 0) &&
                                                          HasRaidCapacity;

        /// <summary>
        /// Counts the disks on the current BusType that pass the disk verifier and compares that
        /// number with the controller's minimum for the level. For example, with SATA selected and
        /// three SATA disks that pass, a level needing 3 disks is enabled but one needing 4 is not.
        /// </summary>
        public bool IsRaidEnable(RaidLevelEnum raidLevel)
        {
            var diskAmount = _controllerModel.DiskList
                              .Where(x => x.Type == BusType && _diskForRaidVerifier.Validate(x))
                              .Count();

            var minDisks = _controllerModel.GetMinimumDiskAmount(raidLevel);

            return diskAmount >= minDisks && HasRaidCapacity;
        }

        public IRAIDDataModel UpdateConfig()
        {
            // Without a level the data model is left untouched and the call throws, so callers
            // must make sure SelectedRaidLevel is set first.
            if (SelectedRaidLevel != null)
            {
                _config.RaidLevel = SelectedRaidLevel;
                _config.BusType = BusType;
                _config.VolumeName = VolumeName;
                return _config;
            }
            else
            {
                throw new InvalidOperationException("Unexpected raid configuraiton");
            }
        }

        private void InitVolumeName()
        {
            // A name already stored on the data model is kept as it is, and a name is generated
            // only when none is stored.
            if (_config.VolumeName != null)
            {
                VolumeName = _config.VolumeName;
                return;
            }
            SetDefaultName();
        }

        /// <summary>
        /// Starts from the number of existing volumes and raises the number until no existing
        /// volume has that name. Example: with volumes "volume_0000" and "volume_0002", the count 2
        /// gives "volume_0002", which is taken, so the result is "volume_0003".
        /// </summary>
        private void SetDefaultName()
        {
            int volNum = _volumeModels.Count();
            string name = "volume_" + volNum.ToString("D4");

            while (_volumeModels.Select(x => x.Name).Contains(name))
            {
                volNum++;
                name = "volume_" + volNum.ToString("D4");
            }
            VolumeName = name;
        }

        private void InitBusType()
        {
            if (_config.BusType != null)
            {
                // The earlier bus is restored only if it is still supported. Otherwise BusType
                // becomes null and no other bus is chosen in its place. The cast to nullable lets
                // FirstOrDefault return null when nothing matches, not the enum's default value.
                BusType = AvailableBuses.Cast<DiskTypeEnum?>()
                        .FirstOrDefault(x => (x == _config.BusType) && IsBusSupported(x.Value));
            }
            else
            {
                // With no earlier choice, the first supported bus in list order is taken, SATA
                // before NVME.
                BusType = AvailableBuses.Cast<DiskTypeEnum?>().FirstOrDefault(x => IsBusSupported(x.Value));
            }
        }

        private void InitSelectedRaid()
        {
            if (_config.RaidLevel != null)
            {
                // The earlier level is kept only if the controller still supports it and it is
                // still enabled for the current bus. Otherwise SelectedRaidLevel stays null.
                SelectedRaidLevel = SupportedRaidLevels.Cast<RaidLevelEnum?>().FirstOrDefault(x => x == _config.RaidLevel &&
                                                                  IsRaidEnable(x.Value));
            }
            else
            {
                // With no earlier choice, the first enabled level in the controller's own order is
                // selected. If none is enabled, it stays null.
                SelectedRaidLevel = SupportedRaidLevels.Cast<RaidLevelEnum?>().FirstOrDefault(x => IsRaidEnable(x.Value));
            }
        }
    }
}
