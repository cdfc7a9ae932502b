namespace RstInterfaces.Components
{
    /// <summary>
    /// How the Optane file cache is split between system, applications and user files.
    /// </summary>
    public interface ICacheDataStatisticsModel
    {
        bool IsStatisticsVisible { get; }
        ulong SystemFileMB { get; }
        ulong HardPinnedMB { get; }
        ulong AutoNgsaMB { get; }
        ulong UnallocatedMB { get; }
        ulong UserPinnedAppsAndSdkMB { get; }
        /// <summary>
        /// Unlike the other sizes, FileCacheSize has no MB suffix; check its unit before adding
        /// them together.
        /// </summary>
        ulong FileCacheSize { get; }
    }
}
