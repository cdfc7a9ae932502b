// Stand-in for the Intel RST service library's session data (RST.Data.SessionData):
// a snapshot of the storage system as the service reports it when the snapshot is made.
using System;
using System.Collections.Generic;
using RST.Types;

namespace RST.Data.SessionData
{
    public interface IRstData : IDisposable
    {
        IEnumerable<IDisk> DiskList { get; }
        IEnumerable<IVolume> VolumeList { get; }
        IEnumerable<IRaidArray> RaidArrayList { get; }
        IEnumerable<IController> ControllerList { get; }
        IEnumerable<IRaidType> RaidTypeList { get; }
        IEnumerable<IPhysicalInterface> PhysicalInterfaceList { get; }
        IEnumerable<ISystemInfo> SystemInfoList { get; }
        IEnumerable<IOptaneInfo> OptaneInfoList { get; }
        IEnumerable<IOptaneDiskPair> OptaneDiskPairList { get; }
        IEnumerable<IVolumeVolatile> VolumeVolatileList { get; }
        IEnumerable<IVolatileOptaneMigrationProgress> OptaneMigrationProgressList { get; }
        IEnumerable<IOptaneOptimizationInfo> OptaneOptimizationInfoList { get; }
    }
}
