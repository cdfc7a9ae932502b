/*
 * Checks how the manage model mirrors the service: the listing built from the layout, a reload
 * after an explicit rescan or after a service event, and a cache that keeps refreshing after a
 * failed snapshot. Reload counts go through Interlocked because the event may be raised on another
 * thread.
 */
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using RST.Data.SessionData;
using RST.Service;
using RST.Types;
using RstInterfaces.Manage;
using Xunit;

namespace RstModels.Tests
{
    public class StorageOverviewTests
    {
        [Fact]
        public void ManageModelListsTheLayoutsStorage()
        {
            using var storage = new TestStorage();
            var manage = storage.Resolve<IManageModel>();

            Assert.Equal(new uint[] { 7, 8, 9, 10, 11, 12, 13, 14 }, manage.DiskModels.Select(x => x.Id));
            // Volumes come out array by array in layout order, and the first array holds disks 1
            // and 2.
            Assert.Equal(new[] { "System", "Data", "Mirror", "Span" }, manage.ArrayModels.SelectMany(x => x.Volumes).Select(x => x.Name));
            Assert.Equal(new uint[] { 1, 2 }, manage.ArrayModels.First().Disks.Select(x => x.Id));
            Assert.Equal(new uint[] { 16, 17 }, manage.PortModels.Select(x => x.Id));
            Assert.Single(manage.ATAPIDeviceModels);
            Assert.Single(manage.OptaneControllerModels);
        }

        [Fact]
        public async Task RescanReadsTheServiceAgain()
        {
            using var storage = new TestStorage();
            var manage = storage.Resolve<IManageModel>();
            var reloads = 0;
            manage.Reload += (s, e) => Interlocked.Increment(ref reloads);

            storage.Service.SetLpmStatus(true); // raises no event
            // Until Rescan runs, the cache still shows LPM as off.
            Assert.False(storage.Cache.SystemInfoModels.Single().LPMStatus);
            manage.Rescan();

            Assert.True(await TestStorage.Eventually(() => reloads > 0 && storage.Cache.SystemInfoModels.Single().LPMStatus));
        }

        [Fact]
        public async Task AnEventFromTheServiceRefreshesTheModelsAndReloads()
        {
            using var storage = new TestStorage();
            var manage = storage.Resolve<IManageModel>();
            var reloads = 0;
            manage.Reload += (s, e) => Interlocked.Increment(ref reloads);

            // Calling the service directly, rather than the disk action, shows that the service's
            // event alone updates the models.
            storage.Service.MarkAsSpare(7);

            Assert.True(await TestStorage.Eventually(() => reloads > 0));
            Assert.Equal(DiskUsageEnum.Spare, manage.DiskModels.Single(x => x.Id == 7).Usage);
        }

        [Fact]
        public async Task ARefreshAskedWhileAFailingOneRunsLeavesTheCacheRefreshing()
        {
            var failingSnapshot = false;
            RstService service = null;
            // The replacement IRstData snapshot fails once while the flag is set: it clears the
            // flag, sleeps 500 ms and throws, so the next request gets real data. ExternallyOwned
            // keeps Autofac from disposing the snapshots it hands out.
            using var storage = new TestStorage(register: builder => builder.Register(c =>
            {
                if (failingSnapshot)
                {
                    failingSnapshot = false;
                    Thread.Sleep(500);
                    throw new IOException("The service did not answer.");
                }
                return service.GetData();
            }).As<IRstData>().ExternallyOwned());
            // The closure reads service only when a snapshot is requested, so service can be
            // filled in after the storage is built.
            service = storage.Service;
            var cache = storage.Cache;

            failingSnapshot = true;
            var failingRefresh = cache.TryRefreshData();
            // Waiting 100 ms places the second refresh inside the first refresh's 500 ms sleep.
            await Task.Delay(100);
            var askedMeanwhile = cache.TryRefreshData();
            Assert.False(await failingRefresh);
            await askedMeanwhile;
            // A later service event still has to update the cache; this check fails if the
            // overlapping failed refresh left the cache stuck.
            storage.Service.MarkAsSpare(7);

            Assert.True(await TestStorage.Eventually(() => storage.Disk(7).Usage == DiskUsageEnum.Spare));
        }
    }
}
