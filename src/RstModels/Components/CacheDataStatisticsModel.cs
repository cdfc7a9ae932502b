/*
 * Splits the file cache size reported by the pinning service into system, app, hard-pinned,
 * automatic and unallocated shares, computed once at construction. Each share is capped by what
 * remains of the cache, so on success the five shares add up to FileCacheSize. An exception from
 * the service clears IsStatisticsVisible instead.
 */
using Intel.Optane.Pinning;
using RstInterfaces.Components;
using System;

namespace RstModels.Components
{

    public class CacheDataStatisticsModel: ICacheDataStatisticsModel
    {
        private IPinningServiceApi _pinningServiceApi;

        public CacheDataStatisticsModel(IPinningServiceApi pinningApi)
        {
            _pinningServiceApi = pinningApi;
            GetCacheStatistics();
        }

        public bool IsStatisticsVisible { get; private set; }

        public ulong SystemFileMB { get; private set; }
        public ulong HardPinnedMB { get; private set; }
        public ulong AutoNgsaMB { get; private set; }
        public ulong UnallocatedMB { get; private set; }
        public ulong UserPinnedAppsAndSdkMB { get; private set; }
        public ulong FileCacheSize { get; private set; }

        private void GetCacheStatistics()
        {
            try
            {
                // The flag is set first, so it ends up true only when nothing below throws.
                IsStatisticsVisible = true;

                FileCacheStatus cacheStatus = _pinningServiceApi.GetFileCacheStatus();
                FileCacheSize = cacheStatus.FileCacheSizeMB;

                ulong availableMB = FileCacheSize;

                SystemFileMB = Math.Min(cacheStatus.SizeSystemCachedFilesMB, availableMB);
                availableMB = availableMB - SystemFileMB;

                UserPinnedAppsAndSdkMB = Math.Min(cacheStatus.SizeAppCachedFilesMB, availableMB);
                availableMB = availableMB - UserPinnedAppsAndSdkMB;

                HardPinnedMB = Math.Min(cacheStatus.SizeUserCachedFilesMB + cacheStatus.SizeUserUnCachedFilesMB,
                    availableMB);
                availableMB = availableMB - HardPinnedMB;

                // The subtraction is guarded because a ulong would wrap below zero. Example: cache
                // 1000, system 300, app 200, user 100+50 and auto 500 give Hard 150, then Auto
                // min(500-300, 350) = 200 and Unallocated 150.
                AutoNgsaMB = cacheStatus.SizeAutoCacheFilesMB > SystemFileMB
                    ? cacheStatus.SizeAutoCacheFilesMB - SystemFileMB
                    : 0;
                AutoNgsaMB = Math.Min(AutoNgsaMB, availableMB);
                availableMB = availableMB - AutoNgsaMB;

                UnallocatedMB = availableMB;
            }
            catch
            {
                // Shares assigned before the failure keep their values, and only this flag signals
                // that they are not valid.
                IsStatisticsVisible = false;
            }
        }

    }
}
