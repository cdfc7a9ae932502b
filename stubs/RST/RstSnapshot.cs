// Stand-in for the Intel RST service and driver (which cannot run here): the snapshot that
// RstService.GetData() hands out. It holds copies, so later changes to the service do not alter it.
using System.Collections.Generic;
using RST.Data.SessionData;
using RST.Types;

namespace RST.Service
{
    public class RstSnapshot : IRstData
    {
        public IEnumerable<IDisk> DiskList { get; init; }
        public IEnumerable<IVolume> VolumeList { get; init; }
        public IEnumerable<IRaidArray> RaidArrayList { get; init; }
        public IEnumerable<IController> ControllerList { get; init; }
        public IEnumerable<IRaidType> RaidTypeList { get; init; }
        public IEnumerable<IPhysicalInterface> PhysicalInterfaceList { get; init; }
        public IEnumerable<ISystemInfo> SystemInfoList { get; init; }
        public IEnumerable<IOptaneInfo> OptaneInfoList { get; init; }
        public IEnumerable<IOptaneDiskPair> OptaneDiskPairList { get; init; }
        public IEnumerable<IVolumeVolatile> VolumeVolatileList { get; init; }
        public IEnumerable<IVolatileOptaneMigrationProgress> OptaneMigrationProgressList { get; init; }
        public IEnumerable<IOptaneOptimizationInfo> OptaneOptimizationInfoList { get; init; }

        /// <summary>Nothing to release: the snapshot only holds copies.</summary>
        public void Dispose()
        {
        }
    }

    public record RstVolumeVolatile(uint Id, uint ArrayId, uint? MigrationProgress) : IVolumeVolatile;

    public record RstOptaneMigrationProgress(
        uint ControllerScsiHost,
        uint InitialMigrationProgress,
        uint InitialBlockMigrationProgress,
        uint InitialBootOptimizationProgress) : IVolatileOptaneMigrationProgress;

    public record RstOptaneOptimizationInfo(
        long LastOptimizationStart,
        long LastOptimizationEnd,
        long OptimizationStart,
        bool IsMigrationInProgress) : IOptaneOptimizationInfo;
}
