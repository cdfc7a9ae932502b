/*
 * Builds a set of models from one IRstData snapshot by resolving each model from an Autofac
 * lifetime scope, supplying the raw data entry and already-built related models as
 * TypedParameters. The constructor runs the resolve steps in a fixed order because later steps
 * read lists filled by earlier ones, so reordering them would leave a list unassigned when it is
 * queried. Models are linked by matching ids: ports to disks, disks and volumes to arrays, disks
 * to controllers and disk pairs, and pairs and controllers to Optane statuses and Optane
 * controllers. The lists are exposed as IEnumerable views, and Dispose releases the items of five
 * of them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using RST.Data.SessionData;
using RST.Types;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstUtils;

namespace RstModels.ActivityManagement
{
    public class ModelsSet : IModelsSet, IDisposable
    {
        /// <summary>
        /// Source for every model this class creates; each Resolve call passes per-call
        /// TypedParameters that Autofac matches to constructor arguments by type.
        /// </summary>
        private ILifetimeScope _scope;
        private List<IDiskModel> _diskModels;
        private List<IVolumeModel> _volumeModels;
        private List<IArrayModel> _arrayModels;
        private List<IControllerModel> _controllerModels;
        private List<IOptaneDiskPairModel> _optaneDiskPairModels;
        private List<IOptaneStatus> _optaneStatusModels;
        private List<IOptaneControllerModel> _optaneControllerModels;
        private List<IPortModel> _portModels;
        private List<ISystemInfoModel> _systemInfoModels;
        private List<IATAPIDeviceModel> _atapiDeviceModels;

        /// <summary>
        /// Order matters: ports before disks (port lookup), system info before volumes, disks and
        /// volumes before arrays, disks before controllers and pairs, pairs and controllers before
        /// statuses, and statuses before Optane controllers.
        /// </summary>
        public ModelsSet(IRstData data, ILifetimeScope scope)
        {
            _scope = scope;
            ResolveSystemInfo(data);
            ResolvePortModels(data);
            ResolveDiskModels(data);
            ResolveVolumeModels(data);
            ResolveArrayModels(data);
            ResolveControllerModels(data);
            ResolveOptaneDiskPairModels(data);
            ResolveOptaneStatuses(data);
            ResolveOptaneControllers(data);
        }
        public IEnumerable<IArrayModel> ArrayModels => _arrayModels;
        public IEnumerable<IControllerModel> ControllerModels => _controllerModels;
        public IEnumerable<IDiskModel> DiskModels => _diskModels;
        public IEnumerable<IOptaneControllerModel> OptaneControllerModels => _optaneControllerModels;
        public IEnumerable<IOptaneDiskPairModel> OptaneDiskPairModels => _optaneDiskPairModels;
        public IEnumerable<IOptaneStatus> OptaneStatusModels => _optaneStatusModels;
        public IEnumerable<IVolumeModel> VolumeModels => _volumeModels;
        public IEnumerable<IPortModel> PortModels => _portModels;
        public IEnumerable<ISystemInfoModel> SystemInfoModels => _systemInfoModels;
        public IEnumerable<IATAPIDeviceModel> ATAPIDeviceModels => _atapiDeviceModels;

        /// <summary>
        /// Calls DisposeItems on the disk, volume, array, controller and disk-pair lists only; the
        /// port, system info, ATAPI, Optane status and Optane controller lists are not touched
        /// here.
        /// </summary>
        public void Dispose()
        {
            _diskModels.DisposeItems();
            _volumeModels.DisposeItems();
            _arrayModels.DisposeItems();
            _controllerModels.DisposeItems();
            _optaneDiskPairModels.DisposeItems();
        }

        #region helpers

        /// <summary>
        /// Splits the disk list by DeviceType; this method also creates the ATAPI list, so
        /// ATAPIDeviceModels depends on it running.
        /// </summary>
        private void ResolveDiskModels(IRstData data)
        {
            _diskModels = new List<IDiskModel>();
            _atapiDeviceModels = new List<IATAPIDeviceModel>();

            foreach (IDisk disk in data.DiskList)
            {
                // The first port whose DeviceId equals the disk id is used; if none matches,
                // portModel is null and is still passed to the model.
                IPortModel portModel = _portModels.Where(x => x.DeviceId == disk.Id).FirstOrDefault();

                switch (disk.DeviceType)
                {
                    case DeviceTypeEnum.DT_HARD_DISK:
                        IDiskModel diskModel = _scope.Resolve<IDiskModel>(
                            new TypedParameter(typeof(IDisk), disk),
                            new TypedParameter(typeof(IPortModel), portModel));
                        _diskModels.Add(diskModel);
                        break;
                    case DeviceTypeEnum.DT_CD_ROM:
                        IATAPIDeviceModel atapiDeviceModel = _scope.Resolve<IATAPIDeviceModel>(
                            new TypedParameter(typeof(IDisk), disk),
                            new TypedParameter(typeof(IPortModel), portModel));
                        _atapiDeviceModels.Add(atapiDeviceModel);
                        break;
                    // Any other device type gets no model and is left out of both lists.
                    default:
                        break;
                }

            }
        }

        private void ResolveVolumeModels(IRstData data)
        {
            // One IVolumeActions instance is resolved and shared by every volume model built in
            // this call.
            IVolumeActions volumeActions = _scope.Resolve<IVolumeActions>();
            _volumeModels = new List<IVolumeModel>();
            // Only the first system info model is used; it is null when SystemInfoList is empty.
            ISystemInfoModel systemInfo = _systemInfoModels.FirstOrDefault();
            foreach (IVolume volume in data.VolumeList)
            {
                // AHCI-level entries get no volume model, which also keeps them out of the array
                // step that follows.
                if (volume.RaidLevel == RaidLevelEnum.AT_LEVEL_AHCI)
                {
                    continue;
                }

                IVolumeModel volumeModel = _scope.Resolve<IVolumeModel>(
                    new TypedParameter(typeof(IVolumeActions), volumeActions),
                    new TypedParameter(typeof(IVolume), volume),
                    new TypedParameter(typeof(ISystemInfoModel), systemInfo));
                _volumeModels.Add(volumeModel);
            }
        }

        private void ResolveArrayModels(IRstData data)
        {
            _arrayModels = new List<IArrayModel>();
            foreach (IRaidArray array in data.RaidArrayList)
            {
                // Both filters are deferred queries over the internal lists rather than copies, so
                // they are evaluated whenever enumerated.
                IEnumerable<IDiskModel> disks = _diskModels.Where(x => x.ArrayId == array.Id);
                IEnumerable<IVolumeModel> volumes = _volumeModels.Where(x => x.ArrayId == array.Id);
                // An array whose volumes were all skipped gets no model; for example an array
                // whose only volume is AHCI-level is dropped here.
                if (volumes.Count() <= 0)
                {
                    continue;
                }

                IArrayModel arrayModel = _scope.Resolve<IArrayModel>(
                    new TypedParameter(typeof(IRaidArray), array),
                    new TypedParameter(typeof(IEnumerable<IDiskModel>), disks),
                    new TypedParameter(typeof(IEnumerable<IVolumeModel>), volumes));
                _arrayModels.Add(arrayModel);
            }
        }

        private void ResolveControllerModels(IRstData data)
        {
            _controllerModels = new List<IControllerModel>();
            // Every controller gets a model, even one with no matching disks, and each receives
            // the whole RaidTypeList.
            foreach (IController controller in data.ControllerList)
            {
                IEnumerable<IDiskModel> disks = _diskModels.Where(x => x.ControllerId == controller.Id);
                IControllerModel controllerModel = _scope.Resolve<IControllerModel>(
                    new TypedParameter(typeof(IController), controller),
                    new TypedParameter(typeof(IEnumerable<IRaidType>), data.RaidTypeList),
                    new TypedParameter(typeof(IEnumerable<IDiskModel>), disks));
                _controllerModels.Add(controllerModel);
            }
        }

        private void ResolveOptaneDiskPairModels(IRstData data)
        {
            _optaneDiskPairModels = new List<IOptaneDiskPairModel>();
            foreach (IOptaneDiskPair diskPair in data.OptaneDiskPairList)
            {
                // Pair handles are matched against disk model ids, so a pair whose disk was not a
                // hard disk finds no model here.
                IDiskModel slowDisk = _diskModels.FirstOrDefault(d => d.Id == diskPair.SlowDiskHandle);
                IDiskModel fastDisk = _diskModels.FirstOrDefault(d => d.Id == diskPair.FastDiskHandle);

                // A pair is kept only when both disks exist and are different disks.
                if (slowDisk != null && fastDisk != null && slowDisk.Id != fastDisk.Id)
                {
                    // A null IsOptaneModule counts as not an Optane module, so the pair is
                    // skipped.
                    if ((fastDisk.IsOptaneModule != null) && fastDisk.IsOptaneModule.Value)
                    {
                        IOptaneDiskPairModel optanePairModel = _scope.Resolve<IOptaneDiskPairModel>(
                                                               new TypedParameter(typeof(IOptaneDiskPair), diskPair),
                                                               new TypedParameter(typeof(IDiskModel), slowDisk),
                                                               new TypedParameter(typeof(IDiskModel), fastDisk));
                        if (optanePairModel != null)
                        {
                            _optaneDiskPairModels.Add(optanePairModel);
                        }
                    }
                }
            }
        }

        private void ResolveOptaneStatuses(IRstData data)
        {
            _optaneStatusModels = new List<IOptaneStatus>();
            // Builds one status per Optane info entry from two checks passed as a Tuple.
            foreach (IOptaneInfo optaneInfo in data.OptaneInfoList)
            {
                // True when at least one valid pair has both its fast and slow disk on this
                // controller.
                bool hasSupportedDiskPairs = _optaneDiskPairModels.Any
                    (dp => dp.IsValid && dp.FastDisk.ControllerId == optaneInfo.ControllerID
                                    && dp.SlowDisk.ControllerId == optaneInfo.ControllerID);

                IControllerModel controller = _controllerModels.FirstOrDefault(c => c.Id == optaneInfo.ControllerID);
                // For example 1 needed slot and 2 remaining gives true; 2 needed and 1 remaining
                // gives false.
                bool hasEnoughVolumeSlots = controller.OptaneNeededVolumeSlots <= controller.RemainingVolumeSlots;
                // Item1 is the disk-pair check and Item2 the slot check; the status model receives
                // the tuple by its type alone.
                var optaneStatusResult = Tuple.Create(hasSupportedDiskPairs, hasEnoughVolumeSlots);

                IOptaneStatus optaneStatusModel =
                    _scope.Resolve<IOptaneStatus>(
                        new TypedParameter(typeof(IOptaneInfo), optaneInfo),
                        new TypedParameter(typeof(Tuple<bool, bool>), optaneStatusResult));
                _optaneStatusModels.Add(optaneStatusModel);
            }
        }

        private void ResolveOptaneControllers(IRstData data)
        {
            _optaneControllerModels = new List<IOptaneControllerModel>();
            // Only controllers of type ATAPI_AHCI take part in the join below.
            var ahciControllers = _controllerModels.Where(c => c.ControllerType == ControllerTypeEnum.ATAPI_AHCI);

            // Keeps each Optane info whose ControllerID matches an AHCI controller id, once per
            // matching controller.
            var ahciOptaneInfos = data.OptaneInfoList.Join(ahciControllers,
                optaneInfo => optaneInfo.ControllerID,
                ahciController => ahciController.Id,
                (info, ahciController) => info);

            foreach (IOptaneInfo optaneInfo in ahciOptaneInfos)
            {
                // Selects disks on this controller whose id is the accelerated or the fast disk
                // handle, so at most those two ids appear.
                var disks = _diskModels.Where(d => d.ControllerId == optaneInfo.ControllerID
                                               && (d.Id == optaneInfo.AcceleratedDiskHandle || d.Id == optaneInfo.FastDiskHandle));

                // The first status for this controller is used; without one, no Optane controller
                // model is made.
                IOptaneStatus optaneStatus = _optaneStatusModels.FirstOrDefault(s => s.ControllerId == optaneInfo.ControllerID);
                IControllerModel controllerModel = _controllerModels.FirstOrDefault(x => x.Id == optaneInfo.ControllerID);

                if (optaneStatus != null)
                {
                    // The full disk-pair list is passed, not only the pairs on this controller.
                    IOptaneControllerModel optaneController = _scope.Resolve<IOptaneControllerModel>(
                                    new TypedParameter(typeof(IOptaneInfo), optaneInfo),
                                    new TypedParameter(typeof(IControllerModel), controllerModel),
                                    new TypedParameter(typeof(IEnumerable<IOptaneDiskPairModel>), _optaneDiskPairModels),
                                    new TypedParameter(typeof(IEnumerable<IDiskModel>), disks),
                                    new TypedParameter(typeof(IOptaneStatus), optaneStatus));
                    _optaneControllerModels.Add(optaneController);
                }
            }
        }

        private void ResolvePortModels(IRstData data)
        {
            _portModels = new List<IPortModel>();
            // Each physical interface gets exactly one port model, with no filtering.
            foreach (IPhysicalInterface physicalInterface in data.PhysicalInterfaceList)
            {
                IPortModel portModel = _scope.Resolve<IPortModel>(
                    new TypedParameter(typeof(IPhysicalInterface), physicalInterface));
                _portModels.Add(portModel);
            }
        }

        private void ResolveSystemInfo(IRstData data)
        {
            _systemInfoModels = new List<ISystemInfoModel>();
            // One model per entry; only the first is later used by the volume step.
            foreach (ISystemInfo systemInfoEntry in data.SystemInfoList)
            {
                ISystemInfoModel systemInfoModel = _scope.Resolve<ISystemInfoModel>(
                    new TypedParameter(typeof(ISystemInfo), systemInfoEntry));
                _systemInfoModels.Add(systemInfoModel);
            }
        }
        #endregion
    }
}
