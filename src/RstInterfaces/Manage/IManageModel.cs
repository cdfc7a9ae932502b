using System;
using System.Collections.Generic;
using RstInterfaces.Components;

namespace RstInterfaces.Manage
{
    /// <summary>
    /// The storage overview: free disks, arrays, empty ports, Optane controllers and ATAPI devices.
    /// </summary>
    public interface IManageModel
    {
        event EventHandler Reload;

        IEnumerable<IDiskModel> DiskModels { get; }
        IEnumerable<IArrayModel> ArrayModels { get; }
        IEnumerable<IPortModel> PortModels { get; }
        IEnumerable<IOptaneControllerModel> OptaneControllerModels { get; }
        IEnumerable<IATAPIDeviceModel> ATAPIDeviceModels { get; }

        void Rescan();
    }
}
