/*
 * Holds one enumerable per model kind: arrays, controllers, disks, Optane controllers, pairs and
 * statuses, volumes, ports, system info and ATAPI devices. A consumer reads every model from one
 * object. Because the set is IDisposable, its owner can release them together.
 */
using System;
using System.Collections.Generic;
using RstInterfaces.Components;

namespace RstInterfaces.ActivityManagement
{
    /// <summary>
    /// The models made from one snapshot of the storage system.
    /// </summary>
    public interface IModelsSet : IDisposable
    {
        IEnumerable<IArrayModel> ArrayModels { get; }
        IEnumerable<IControllerModel> ControllerModels { get; }
        IEnumerable<IDiskModel> DiskModels { get; }
        IEnumerable<IOptaneControllerModel> OptaneControllerModels { get; }
        IEnumerable<IOptaneDiskPairModel> OptaneDiskPairModels { get; }
        IEnumerable<IOptaneStatus> OptaneStatusModels { get; }
        IEnumerable<IVolumeModel> VolumeModels { get; }
        IEnumerable<IPortModel> PortModels { get; }
        IEnumerable<ISystemInfoModel> SystemInfoModels { get; }
        IEnumerable<IATAPIDeviceModel> ATAPIDeviceModels { get; }
    }
}
