/*
 * Exercises the actions on volume models against a TestStorage loaded from the shipped layout,
 * with a fresh container for each test. A test acts on a model taken from the cache, then looks
 * the volume up again by name. After a refresh the cache hands out new model objects, while the
 * old object keeps its earlier values, as the size check after growing shows. Changes made
 * straight through the service, or whose effect shows only after a refresh, are awaited with
 * Eventually. Two tests replace IRstData to slow down or fail the data reads.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using RST.Data.SessionData;
using RST.Service;
using RST.Types;
using RstInterfaces.ActivityManagement;
using RstInterfaces.Components;
using RstInterfaces.Manage;
using RstInterfaces.Verifiers;
using RstUtils.Verifiers;
using Xunit;

namespace RstModels.Tests
{
    public class VolumeTests
    {
        [Fact]
        public async Task RenameShowsTheNewName()
        {
            using var storage = new TestStorage();
            var data = storage.Volume("Data");
            Assert.True(data.CanRename());

            Assert.True(await data.Rename("Renamed"));

            // The renamed volume keeps id 2, showing that the existing volume was renamed rather
            // than replaced.
            Assert.Equal(2u, storage.Volume("Renamed").Id);
        }

        [Fact]
        public async Task DeleteFreesTheArrayAndDisksButNotForTheSystemVolume()
        {
            using var storage = new TestStorage();
            // The System volume can't be deleted, while Data can.
            Assert.False(storage.Volume("System").CanDelete());
            var data = storage.Volume("Data");
            Assert.True(data.CanDelete());

            Assert.True(await data.Delete());

            Assert.DoesNotContain(storage.Cache.VolumeModels, x => x.Name == "Data");
            // ArrayId is read from the model fetched before deletion, which still holds the
            // removed array's id.
            Assert.DoesNotContain(storage.Cache.ArrayModels, x => x.Id == data.ArrayId);
            // Disks 3 and 4, which made up Data's array, are listed by the manage model once the
            // volume is gone.
            Assert.Contains(storage.Resolve<IManageModel>().DiskModels, x => x.Id == 3);
            Assert.Contains(storage.Resolve<IManageModel>().DiskModels, x => x.Id == 4);
        }

        [Fact]
        public async Task VerifyRepairsARaid1Volume()
        {
            using var storage = new TestStorage();
            var system = storage.Volume("System");
            Assert.True(system.CanVerify());

            Assert.True(await system.Verify());

            // Verify on this RAID1 volume enters the verify-and-fix state as soon as the call
            // returns, unlike the plain verify state that the RAID0 Data volume gets below.
            Assert.Equal(VolumeStateEnum.VOLUME_STATE_VERIFY_AND_FIX, storage.Volume("System").State);
            Assert.True(await TestStorage.Eventually(() => storage.Volume("System").State == VolumeStateEnum.Normal));
        }

        [Fact]
        public async Task VerifyOfARaid0VolumeCanBeCancelled()
        {
            using var storage = new TestStorage();

            Assert.True(await storage.Volume("Data").Verify());
            var verifying = storage.Volume("Data");
            Assert.Equal(VolumeStateEnum.VOLUME_STATE_VERIFY, verifying.State);
            Assert.True(verifying.CanCancel());
            verifying.Cancel();

            Assert.True(await TestStorage.Eventually(() => storage.Volume("Data").State == VolumeStateEnum.Normal));
            // Volatile model 2 is Data; progress below 100 shows that the verify stopped before
            // finishing.
            Assert.True(storage.Cache.VolumeVolatileModels.Single(x => x.Id == 2).Progress < 100);
        }

        [Fact]
        public async Task InitializeRunsUntilTheVolumeIsInitialized()
        {
            using var storage = new TestStorage();
            // Created through the service from disks 7 and 8, so the new volume appears in the
            // cache only after a refresh.
            storage.Service.VolumeCreateFromDisks("Fresh", 0, new List<uint> { 7, 8 }, 0, RaidLevelEnum.RAIDLEVEL1, StripSizeEnum.STRIPSIZE_64KB);
            Assert.True(await TestStorage.Eventually(() => storage.Cache.VolumeModels.Any(x => x.Name == "Fresh")));
            Assert.False(storage.Volume("Fresh").IsInitialized);

            Assert.True(await storage.Volume("Fresh").Initialize());

            // The Initializing state is set when the call returns; the initialized flag and Normal
            // state follow later.
            Assert.Equal(VolumeStateEnum.Initializing, storage.Volume("Fresh").State);
            Assert.True(await TestStorage.Eventually(() => storage.Volume("Fresh").IsInitialized && storage.Volume("Fresh").State == VolumeStateEnum.Normal));
        }

        [Fact]
        public async Task IncreaseSizeTakesTheArraysFreeSpace()
        {
            using var storage = new TestStorage();
            Assert.False(storage.Volume("Mirror").CanIncreaseSize());
            var data = storage.Volume("Data");
            Assert.True(data.CanIncreaseSize());

            Assert.True(await data.IncreaseVolumeSize());

            var grown = storage.Volume("Data");
            Assert.Equal(storage.ArrayOf("Data").TotalSize, grown.TotalSize);
            // data is the model from before the call and still holds the old size, so this
            // compares the size before and after.
            Assert.True(grown.TotalSize > data.TotalSize);
            // The volume now fills its array, so no further growth is offered.
            Assert.False(grown.CanIncreaseSize());
        }

        [Fact]
        public async Task MarkAsNormalEndsARebuildingMirror()
        {
            using var storage = new TestStorage();
            Assert.False(storage.Volume("Mirror").CanMarkAsNormal());
            // Starts a rebuild through the service of volume 3 onto disk 7; the wait shows that
            // volume 3 is Mirror.
            storage.Service.VolumeRebuild(3, 7);
            Assert.True(await TestStorage.Eventually(() => storage.Volume("Mirror").State == VolumeStateEnum.Rebuild));
            var mirror = storage.Volume("Mirror");
            Assert.True(mirror.CanMarkAsNormal());

            Assert.True(await mirror.MarkAsNormal());

            // Marking as normal takes effect at once, so no wait is needed.
            Assert.Equal(VolumeStateEnum.Normal, storage.Volume("Mirror").State);
        }

        [Fact]
        public async Task CachePolicyIsSet()
        {
            using var storage = new TestStorage();
            var data = storage.Volume("Data");
            Assert.True(data.CanSetCachePolicy());

            Assert.True(await data.SetCachePolicy(VolumeCachePolicyEnum.WriteBack));

            // The new policy shows only after a refresh, so the test waits for it.
            Assert.True(await TestStorage.Eventually(() => storage.Volume("Data").CachePolicy == VolumeCachePolicyEnum.WriteBack));
        }

        [Fact]
        public async Task WriteCacheBufferFlushingIsSwitched()
        {
            using var storage = new TestStorage();
            Assert.True(storage.Volume("Data").WindowsFlushingEnabled);

            Assert.True(await storage.Volume("Data").SetWindowsFlushingStatus(false));

            // As with the cache policy, the switch is read back only after a refresh.
            Assert.True(await TestStorage.Eventually(() => storage.Volume("Data").WindowsFlushingEnabled == false));
        }

        [Fact]
        public async Task Raid0ChangesToRaid5WithOneMoreDisk()
        {
            using var storage = new TestStorage();
            var data = storage.Volume("Data");
            Assert.True(data.CanChangeRaidType());

            Assert.True(await data.ChangeRaidType(StripSizeEnum.STRIPSIZE_64KB, RaidLevelEnum.RAIDLEVEL5, 0, new[] { storage.Disk(7) }));

            Assert.Equal(RaidLevelEnum.RAIDLEVEL5, storage.Volume("Data").RaidLevel);
            // Disk 7 joins after the existing disks 3 and 4. The new level is reported right away,
            // while progress reaches 100 later.
            Assert.Equal(new uint[] { 3, 4, 7 }, storage.ArrayOf("Data").Disks.Select(x => x.Id));
            Assert.True(await TestStorage.Eventually(() => storage.Cache.VolumeVolatileModels.Single(x => x.Id == 2).Progress == 100));
        }

        [Fact]
        public async Task PollingFollowsAnOperationUntil100()
        {
            using var storage = new TestStorage();
            // A verify is started first, so there is an operation whose progress polling can
            // follow.
            Assert.True(await storage.Volume("Data").Verify());
            var data = storage.Volume("Data");
            var updates = 0;
            // Interlocked, so increments from whichever thread raises Updated are not lost.
            data.Updated += (s, e) => Interlocked.Increment(ref updates);

            data.StartPolling();

            Assert.True(data.IsPollingRunning);
            Assert.True(await TestStorage.Eventually(() => data.OperationProgress == 100));
            Assert.True(updates > 0);
            data.StopPolling();
            // Stopping takes effect immediately.
            Assert.False(data.IsPollingRunning);
        }

        [Fact]
        public async Task PollingStopsWhenTheProgressCannotBeRead()
        {
            var failingRead = false;
            RstService service = null;
            using var storage = new TestStorage(register: builder => builder.Register(c =>
                failingRead ? throw new IOException("The service did not answer.") : service.GetData()).As<IRstData>().ExternallyOwned());
            service = storage.Service;
            var data = storage.Volume("Data");

            failingRead = true;
            data.StartPolling();

            // Polling has to end by itself once reading the progress fails.
            Assert.True(await TestStorage.Eventually(() => !data.IsPollingRunning));
        }

        [Fact]
        public async Task DegradedMirrorIsRebuiltOntoAFreeDisk()
        {
            using var storage = new TestStorage();
            var mirror = storage.Volume("Mirror");
            // Mirror passes the rebuild check with an empty error list.
            Assert.True(storage.Container.ResolveKeyed<IVerifier<IVolumeModel>>(VerifiersEnum.VolumeRebuildVerifier).Validate(mirror, out var errors));
            Assert.Empty(errors);
            var diskVerifier = storage.Container.ResolveKeyed<IVerifier<(IDiskModel, IVolumeModel)>>(VerifiersEnum.DiskForVolumeRebuildVerifier);
            // Disks 10 and 12 are refused as rebuild targets and disk 7 is accepted; only the
            // accepted disk is used below.
            Assert.False(diskVerifier.Validate((storage.Disk(10), mirror)));
            Assert.False(diskVerifier.Validate((storage.Disk(12), mirror)));
            Assert.True(diskVerifier.Validate((storage.Disk(7), mirror)));

            Assert.True(await storage.Resolve<IVolumeActions>().RebuildVolumeAction.InvokeAsyc((mirror, storage.Disk(7))));

            Assert.True(await TestStorage.Eventually(() => storage.Volume("Mirror").State == VolumeStateEnum.Rebuild));
            // The array then holds disk 5 and the new disk 7.
            Assert.Equal(new uint[] { 5, 7 }, storage.ArrayOf("Mirror").Disks.Select(x => x.Id));
            Assert.True(await TestStorage.Eventually(() => storage.Volume("Mirror").State == VolumeStateEnum.Normal));
        }

        [Fact]
        public void AnExternalDiskIsRefusedForAnInternalMirrorWhereTypesDoNotMix()
        {
            // Edits the first object where "deviceId": 7 precedes "isExternal": false, turning
            // that disk external; [^}]* keeps the match inside one object.
            var layout = TestStorage.LayoutWith(text => new Regex("(\"deviceId\": 7,[^}]*\"isExternal\": )false").Replace(text, "${1}true", 1));
            using var storage = new TestStorage(layout);
            var diskVerifier = storage.Container.ResolveKeyed<IVerifier<(IDiskModel, IVolumeModel)>>(VerifiersEnum.DiskForVolumeRebuildVerifier);

            Assert.False(diskVerifier.Validate((storage.Disk(7), storage.Volume("Mirror"))));
            // Disk 8, left internal, is still accepted, so the refusal of disk 7 follows from the
            // edit.
            Assert.True(diskVerifier.Validate((storage.Disk(8), storage.Volume("Mirror"))));
        }
    }
}
