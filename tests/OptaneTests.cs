/*
 * Drives the Optane model through enabling, disabling and switching its two member disks to NVMe
 * against the test storage, watching status changes and disk state. Enabling needs the status set
 * to ReadyForEnabled and the disks named through PrepareEnabling before EnableOptane is called;
 * the EnabledOptane helper packages that sequence. Status is read through Eventually rather than
 * straight after each call.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstInterfaces.Exceptions;
using RstInterfaces.Optane.Models;
using Xunit;

namespace RstModels.Tests
{
    public class OptaneTests
    {
        [Fact]
        public async Task OptaneIsEnabledThenDisabledWithRisingProgress()
        {
            using var storage = new TestStorage();
            var optane = storage.Resolve<IOptaneModel>();
            // Events are collected in a ConcurrentQueue so that handlers raised on other threads
            // can enqueue while the test later reads the queue.
            var changes = new ConcurrentQueue<IOptaneStatusChangedEventArgs>();
            optane.StatusChanged += (_, e) => changes.Enqueue(e);

            optane.Status = OptaneStatusEnum.ReadyForEnabled;
            // Disks 13 and 14 form the hybrid pair, and the next two checks confirm that both
            // start in RAID mode.
            optane.PrepareEnabling(13, 14);
            Assert.True(optane.IsHybrid);
            Assert.True(optane.AreBothHybridPartsInRaid);
            Assert.True(optane.CanTurnSafeDeviceRemovalOn);
            await optane.EnableOptane();
            Assert.True(await TestStorage.Eventually(() => optane.IsOptaneEnabled && optane.Status == OptaneStatusEnum.Enabled));
            Assert.True(optane.OptaneStatus.IsRestartRequired);

            optane.DisableOptane();
            Assert.True(await TestStorage.Eventually(() => optane.Status == OptaneStatusEnum.Migration));
            Assert.True(await TestStorage.Eventually(() => optane.Status == OptaneStatusEnum.NotEnabledRestartRequired));
            Assert.False(optane.IsOptaneEnabled);
            Assert.True(await TestStorage.Eventually(() => optane.Progress == 100));

            // Only events from the first Migration onward are kept. The first of them must report
            // a running, indeterminate process. Their progress values must never fall and must
            // take more than three distinct values, as a sequence such as 0, 40, 80, 100 would.
            var migration = changes.SkipWhile(x => x.NewStatus != OptaneStatusEnum.Migration).ToList();
            Assert.True(migration[0].IsProcessInProgress && migration[0].IsProcessIndeterminate);
            var progress = migration.Select(x => x.Progress).ToList();
            Assert.Equal(progress.OrderBy(x => x), progress);
            Assert.True(progress.Distinct().Count() > 3);
        }

        [Fact]
        public async Task DataLossWarningShowsOnceAPartLeavesRaidMode()
        {
            using var storage = new TestStorage();
            var optane = await EnabledOptane(storage);
            Assert.False(optane.ShowDataLossProtectionWarning);

            Assert.True(await storage.Resolve<IDiskActions>().SafeDeviceRemoval.InvokeAsyc(storage.Disk(13)));
            // Taking disk 13 out of RAID mode splits the pair, which turns the warning on; safe
            // device removal can still be turned on.
            Assert.True(optane.ShowDataLossProtectionWarning);
            Assert.False(optane.AreBothHybridPartsInRaid);
            Assert.True(optane.CanTurnSafeDeviceRemovalOn);
        }

        [Fact]
        public async Task DisablingWithSwitchToNvmeSwitchesBothParts()
        {
            using var storage = new TestStorage();
            var optane = await EnabledOptane(storage);

            optane.DisableOptane(switchToNvme: true);
            Assert.True(await TestStorage.Eventually(() => optane.Status == OptaneStatusEnum.NotEnabledRestartRequired));
            var results = await optane.SwitchToNvme();

            // The switch returns disk 14 before disk 13, each paired with a true success flag and
            // now out of RAID mode. With nothing left to switch, a second call returns an empty
            // list.
            Assert.Equal(new uint[] { 14, 13 }, results.Select(x => x.Item1.Id));
            Assert.All(results, x => Assert.Equal((false, true), (x.Item1.HDRaidSubClassCodeInRaid, x.Item2)));
            Assert.Empty(await optane.SwitchToNvme());
        }

        private static async Task<IOptaneModel> EnabledOptane(TestStorage storage)
        {
            var optane = storage.Resolve<IOptaneModel>();
            optane.Status = OptaneStatusEnum.ReadyForEnabled;
            optane.PrepareEnabling(13, 14);
            await optane.EnableOptane();
            Assert.True(await TestStorage.Eventually(() => optane.IsOptaneEnabled));
            return optane;
        }

        [Fact]
        public async Task EnablingWithoutPreparedDisksFailsToItsCaller()
        {
            using var storage = new TestStorage();
            var optane = storage.Resolve<IOptaneModel>();

            // Without PrepareEnabling the call fails with OptanePreparationFailedCode, and the
            // exception reaches the awaiting caller.
            var error = await Assert.ThrowsAnyAsync<HsaExceptionBase>(() => optane.EnableOptane());

            Assert.Equal(ErrorCode.OptanePreparationFailedCode, error.ErrorCode);
        }

        [Fact]
        public void SafeDeviceRemovalStateIsReadWhenTheCacheDiskIsNotListed()
        {
            // Regex.Replace with a count of 1 rewrites only the first fastDiskHandle of 13 to 99,
            // so the layout points at a cache disk that is not listed; the controller still
            // reports safe device removal as supported and not off.
            var layout = TestStorage.LayoutWith(text => new Regex("\"fastDiskHandle\": 13").Replace(text, "\"fastDiskHandle\": 99", 1));
            using var storage = new TestStorage(layout);
            var controller = storage.Resolve<IOptaneModel>().OptaneControllerModel;

            Assert.True(controller.IsSafeDeviceRemovalSupported);
            Assert.False(controller.IsSafeDeviceRemovalOff);
        }
    }
}
